/*
 * Names three phrase categories. ALL is pinned to 0, so it is also the enum's default value.
 */
namespace Lantedor.ITS.DMS.Common.Communication
{
    using ITSCommon.Communication.Base;
    using ITSCommon.Serialization;

    public enum DmsPhraseType
    {
        ALL = 0,
        BLACK_LIST,
        WHITE_LIST
    }
}

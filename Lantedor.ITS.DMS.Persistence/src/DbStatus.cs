/*
 * Defines two database status values, Ready and Error.
 */
namespace Lantedor.ITS.DMS.Persistence
{
    public enum DbStatus { Ready, Error };
}

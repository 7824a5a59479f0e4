namespace Lantedor.ITS.Common.ITSCommon.GPS
{
    /// <summary>
    /// The kind of a unit's input, as reported by GpsInputStatus.InputType.
    /// </summary>
    public enum GpsInputType
    {
        Discrete,
        Analog
    }
}

namespace DMSComms
{
    /// <summary>
    /// Values of the NTCIP 1203 dmsSWReset object: writing All resets the controller, which reads
    /// back NoAction once the reset is done.
    /// </summary>
    public enum DMSResetType
    {
        NoAction = 0,
        All = 1
    }
}

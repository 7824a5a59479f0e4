namespace DMSComms.Graphics
{
    /// <summary>
    /// Whether a page image shows the sign's beacons lit (Pass1) or not at all.
    /// </summary>
    public enum BeaconDrawState
    {
        Never,
        Pass1
    }
}

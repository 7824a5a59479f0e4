namespace DMSComms.MULTI
{
    /// <summary>
    /// Page justification with the MULTI [jp] values. Default stands for [jp1] (other) and for a
    /// tag without a known value: text starts at the top. Invalid (0) marks no justification
    /// found.
    /// </summary>
    public enum MultiPageJustification
    {
        Invalid = 0,
        Default = 1,
        Top = 2,
        Middle = 3,
        Bottom = 4
    }
}

namespace DMSComms.MULTI
{
    /// <summary>
    /// Line justification with the MULTI [jl] values. Default stands for [jl1] (other) and for a
    /// tag without a known value: the sign's default. Invalid (0) marks no justification found.
    /// </summary>
    public enum MultiJustification
    {
        Invalid = 0,
        Default = 1,
        Left = 2,
        Center = 3,
        Right = 4
    }
}

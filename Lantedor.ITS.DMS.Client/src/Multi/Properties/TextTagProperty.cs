namespace Lantedor.ITS.DMS.Client.Multi.Properties
{
    /// <summary>
    /// A free text typed by the user.
    /// </summary>
    public class TextTagProperty : TagProperty
    {
        public string Value { get; set; } = string.Empty;

        public override bool HasValue => !string.IsNullOrEmpty(Value);
    }
}

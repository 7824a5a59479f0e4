namespace Lantedor.ITS.DMS.Client.Multi.Properties
{
    /// <summary>
    /// A value offered in a list under a display name.
    /// </summary>
    public class ListItem
    {
        public string Name { get; set; }

        public object Value { get; set; }
    }
}

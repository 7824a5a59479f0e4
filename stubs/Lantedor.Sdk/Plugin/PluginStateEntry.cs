// Stand-in for the platform SDK (Lantedor.Sdk): one line of a plug-in's state as the platform shows it.
namespace Lantedor.Sdk.Plugin
{
    public class PluginStateEntry
    {
        /// <summary>
        /// source names what the entry is about; a later entry of the same source replaces it.
        /// </summary>
        public PluginStateEntry(string source, string message)
        {
            Source = source;
            Message = message;
        }

        public string Source { get; }

        public string Message { get; }

        public string Details { get; set; } = string.Empty;

        public bool IsWarning { get; set; }

        public override string ToString()
        {
            return $"{(IsWarning ? "Warning" : "Info")} {Source}: {Message}" + (string.IsNullOrEmpty(Details) ? string.Empty : $" ({Details})");
        }
    }
}

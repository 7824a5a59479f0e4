/*
 * Carries the library message chosen when a message selection changes, for handlers of that event.
 */
using Lantedor.ITS.DMS.Common.Dms;

namespace Lantedor.ITS.DMS.Client.TileWidgets.ViewModel
{
    public class MessageSelectionChangedEventArgs
    {
        public DMSLibraryMsg LibraryMsg { get; }

        public MessageSelectionChangedEventArgs(DMSLibraryMsg message)
        {
            LibraryMsg = message;
        }
    }
}

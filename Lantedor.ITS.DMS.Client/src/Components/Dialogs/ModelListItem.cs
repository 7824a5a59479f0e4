/*
 * Pairs a display name with a DmsModel value.
 */
using Lantedor.ITS.DMS.Common.Dms;

namespace Lantedor.ITS.DMS.Client.Components.Dialogs
{
    public class ModelListItem
    {
        public string Name { get; set; }

        public DmsModel Value { get; set; }
    }
}

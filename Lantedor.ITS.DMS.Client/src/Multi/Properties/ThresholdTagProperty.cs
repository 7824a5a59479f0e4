using System.Collections.ObjectModel;
using Lantedor.ITS.DMS.Common.Multi.Util;

namespace Lantedor.ITS.DMS.Client.Multi.Properties
{
    /// <summary>
    /// Availability thresholds, each added through the threshold dialog: at or below its
    /// availability, the value is shown in its colour, or its message instead.
    /// </summary>
    public class ThresholdTagProperty : TagProperty
    {
        public ObservableCollection<ThresholdTagHolder> Thresholds { get; } = new ObservableCollection<ThresholdTagHolder>();

        public override bool HasValue => Thresholds.Count > 0;
    }
}

/*
 * Custom filter for the DMS message history report. A view model holds the filter state, a view
 * displays it, and the filter text is the model's filter data in serialized form. Each property
 * change on the model marks the filter as modified.
 */
using ITSCommon.Serialization;

using Lantedor.ITS.DMS.Client.Properties;
using Lantedor.ITS.DMS.Common.Reports;
using Lantedor.Sdk.Workspace.Pages;

namespace Lantedor.ITS.DMS.Client.Reports
{
    public class DmsMessageHistoryReportFilter : ReportFilter
    {
        protected override string FilterName
        {
            get { return Resources.STE_LABEL_MESSAGE_FILTER; }
        }

        protected override void Initialize()
        {
            Model.Initialize();
        }

        public DmsMessageHistoryReportViewModel Model { get; set; }

        protected override bool IsStateValid => true;

        /// <summary>
        /// Public path to the protected FilterData, used by the report page to save and restore the
        /// filter.
        /// </summary>
        public string FilterDataProxy
        {
            get { return FilterData; }
            set { FilterData = value; }
        }
        
        protected override string FilterData
        {
            get { return SerializationHelper.Serialize(Model.FilterData); }
            set
            {
                // Empty text, or text that does not deserialize, leaves the current filter data in
                // place.
                if (string.IsNullOrEmpty(value)) return;
                var filterData = SerializationHelper.Deserialize<DmsMessageHistoryFilterData>(value);
                if (filterData == null)
                    return;

                Model.FilterData = filterData;
            }
        }

        public DmsMessageHistoryReportFilter()
        {
            Model = new DmsMessageHistoryReportViewModel();
            Model.PropertyChanged += (s, e) => OnModified();
            Content = new DmsMessageHistoryReportFilterView(Model);
            // Marks the new filter as modified once up front, before any edit.
            OnModified();
        }
        
    }
}

/*
 * Keeps a search string and a DmsMessageHistoryFilterData in step: typed text goes into the
 * filter's Search, and a newly assigned filter's Search comes back. Changes raise PropertyChanged
 * for binding, and Initialize supplies the first filter and the logger.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Lantedor.ITS.DMS.Client.Annotations;
using Lantedor.ITS.DMS.Common.Reports;
using Lantedor.Sdk.Diagnostics.Logging.Core;


namespace Lantedor.ITS.DMS.Client.Reports
{
    public class DmsMessageHistoryReportViewModel:INotifyPropertyChanged
    {
        #region Private Properties

        string m_msgSearch = string.Empty;
        DmsMessageHistoryFilterData m_filterData;
        Logger m_logger;
        #endregion

        #region Public Properties

        public string MsgSearch
        {
            get { return m_msgSearch; }
            set
            {
                // Unchanged text writes nothing to the filter and raises no event.
                if (value == m_msgSearch) return;
                m_msgSearch = value;
                // Initialize or the FilterData setter may not have run yet; a null FilterData
                // is skipped here.
                if (FilterData != null) FilterData.Search = value;
                OnPropertyChanged();
            }
        }


        public void Initialize()
        {
            try
            {
                // Set on the field, not the property, so no PropertyChanged is raised for the
                // first filter.
                m_filterData = new DmsMessageHistoryFilterData();
                m_logger = Logger.CreateInstanceLogger(this);
                m_logger.TraceDebug($"Constructing {GetType()}...");

            }
            catch (Exception e)
            {
                m_logger.TraceError(e, e.Message);
            }
           
        }

        public DmsMessageHistoryFilterData FilterData
        {
            get { return m_filterData; }
            set
            {
                // Only compares identity, so reassigning the same instance after its Search
                // changed leaves m_msgSearch as it was.
                if (ReferenceEquals(m_filterData, value)) return;
                m_filterData = value;
                // Set on the field so MsgSearch's setter does not copy the value back into the
                // filter. A null filter gives an empty search.
                m_msgSearch = value?.Search ?? string.Empty;
                // An empty property name tells bound views that every property changed.
                OnPropertyChanged(string.Empty);
            }
        }
        #endregion

        #region public events

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // The logger stays null until Initialize runs.
            m_logger?.TraceDebug("PropertyChanged");

            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}

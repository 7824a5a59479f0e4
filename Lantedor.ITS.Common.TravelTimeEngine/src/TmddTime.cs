/*
 * Holds a date string (yyyyMMdd) and a time string (HHmmss) and keeps DateTime in step with them.
 * Each setter stores its text and then re-parses the combined pair. DateTime stays at new
 * DateTime(0) until one of the setters runs.
 */
using System;
using System.Linq;
using System.Globalization;

namespace Lantedor.ITS.Common.TravelTimeEngine
{
    public class TmddTime
    {
        #region Private Members
        /// <summary>
        /// The logger for this class.
        /// </summary>
        private static readonly global::Common.Logging.ILog Logger = global::Common.Logging.LogManager.GetLogger(typeof(TmddTime));

        /// <summary>
        /// Default date text, used until Date is set.
        /// </summary>
        private string m_dateStr = "19700101";
        #endregion

        #region Public Properties

        //YYYYMMDD
        public DateTime DateTime { get; private set; } = new DateTime(0);

        public string Date
        {
            get { return m_dateStr; }
            set
            {
                m_dateStr = value;
                // Each setter re-parses at once, so setting Date before Time briefly gives a
                // DateTime that combines the new date with the old time.
                UpdateDateTime();
            }
        }

        //HHMMSS

        public string TimeStr = "000000";

        public string Time
        {
            get { return TimeStr; }
            set
            {
                TimeStr = value;
                UpdateDateTime();
            }
        }
        #endregion
        #region Private Methods

        private void UpdateDateTime()
        {
            DateTime dateTime;
            // A space joins the two parts to match the yyyyMMdd HHmmss pattern; a time of 143000
            // reads as 14:30:00.
            string dateTimeStr = m_dateStr + ' ' + TimeStr;
            try
            {
                // AssumeUniversal reads the text as UTC. If parsing fails, the out value is
                // default(DateTime) and is assigned, so bad Date or Time text resets DateTime.
                DateTime.TryParseExact(dateTimeStr, "yyyyMMdd HHmmss", null, DateTimeStyles.AssumeUniversal, out dateTime);
                DateTime = dateTime;
            }
            catch (Exception e)
            {
                Logger.Error("Error parsing date from string '" + dateTimeStr + "': " + e.ToString(), e);
            }
        }
        #endregion
    }
}

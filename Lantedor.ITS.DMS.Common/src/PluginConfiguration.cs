/*
 * Holds the plugin's settings, most with defaults set by their initializers, and a dictionary of
 * SimpleText placeholders keyed by each placeholder's Guid. GetDefaultConfiguration builds an
 * instance whose two alarm guids come from alarm entities it creates through the engine. The add,
 * edit, get, list and remove methods for placeholders each take the same private lock before
 * touching the dictionary, so calls from different threads on one instance run one at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Logging;
using Lantedor.ITS.DMS.Common.DataSources;
using Lantedor.ITS.DMS.Common.Properties;
using Lantedor.Sdk;
using Lantedor.Sdk.Entities;

namespace Lantedor.ITS.DMS.Common
{
    public class PluginConfiguration
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(PluginConfiguration));

        /// <summary>
        /// One lock per instance, taken by every placeholder method of this class around its
        /// dictionary access.
        /// </summary>
        private readonly object m_lock = new object();

        public bool RestApiEnabled { get; set; } = true;

        public int RestApiPort { get; set; } = 443;

        public Guid DmsBlackListedAlarmGuid { get; set; }

        public Guid DmsHsStatusAlarmGuid { get; set; }

        public bool ExternalControlEnabled { get; set; }

        public ExternalControlEncodingType ExternalControlEncodingType { get; set; }

        public string ExternalControlFileName { get; set; } = "DMSControlOutput";

        public string ExternalControlFilePath { get; set; }

        public ExternalControlFileType ExternalControlFileType { get; set; }

        public ExternalControlMessageTextFormat ExternalControlMessageTextFormat { get; set; }

        public int ExternalControlUpdateIntervalSec { get; set; } = 30;

        public List<SimpleTextDataSourceConfig> SimpleTextDataSources { get; set; } =
            new List<SimpleTextDataSourceConfig>();

        /// <summary>
        /// Keys are SimpleText.Guid values, as AddSimpleText stores them.
        /// </summary>
        public IDictionary<Guid, SimpleText> Placeholders { get; } = new Dictionary<Guid, SimpleText>();

        public bool IsDirectModeAllowed { get; set; } = true;

        public bool FreeFlowParkingEnabled { get; set; } = true;

        public int PollingMaxInProgress { get; set; } = 10;

        public bool IsPollingQueueLoggingEnabled { get; set; } = false;

        public TimeSpan PollingQueueLoggingInterval { get; set; } = TimeSpan.FromSeconds(10);

        public string AuthenticationHost { get; set; } = "localhost";

        public int AuthenticationPort { get; set; } = 443;

        public bool LogMessageChangesToDb { get; set; } = true;

        /// <summary>
        /// Each call creates two new alarm entities, so two calls create four; a failed creation
        /// leaves that guid as Guid.Empty. Every other setting keeps its initializer value, for
        /// example RestApiPort 443 and ExternalControlUpdateIntervalSec 30.
        /// </summary>
        public static PluginConfiguration GetDefaultConfiguration(IEngine engine)
        {
            var dmsHSStatusAlarmGuid = GetAlarmGuid(engine, Resources.STE_EVENT_HARDWARE_STATUS_ALARM);
            var dmsBlackListedAlarmGuid = GetAlarmGuid(engine, Resources.STE_EVENT_BLACK_LISTED_ALARM);

            return new PluginConfiguration
            {
                DmsHsStatusAlarmGuid = dmsHSStatusAlarmGuid,
                DmsBlackListedAlarmGuid = dmsBlackListedAlarmGuid
            };
        }

        /// <summary>
        /// Dictionary.Add throws ArgumentException when a placeholder with the same Guid is already
        /// stored, and the dictionary is left unchanged.
        /// </summary>
        public void AddSimpleText(SimpleText simpleText)
        {
            if (simpleText == null)
                throw new ArgumentNullException(nameof(simpleText));

            lock (m_lock)
            {
                Placeholders.Add(simpleText.Guid, simpleText);
            }
        }

        /// <summary>
        /// An unknown guid returns silently with no change. A null name keeps the current name,
        /// while an empty string does replace it; LastUpdate is set to local time.
        /// </summary>
        public void EditSimpleText(Guid messageGuid, string value, string name = null)
        {
            lock (m_lock)
            {
                Placeholders.TryGetValue(messageGuid, out var simpleText);

                if (simpleText == null)
                    return;

                simpleText.CurrentContent = value;
                simpleText.LastUpdate = DateTime.Now;

                if (name != null)
                    simpleText.Name = name;
            }
        }

        /// <summary>
        /// Returns null when no placeholder has that guid; otherwise the stored instance itself, so
        /// setting its properties changes the placeholder.
        /// </summary>
        public SimpleText GetSimpleTextPlaceholder(Guid messageGuid)
        {
            SimpleText placeHolder;
            lock (m_lock)
            {
                Placeholders.TryGetValue(messageGuid, out placeHolder);
            }

            return placeHolder;
        }

        /// <summary>
        /// Sorted by Name with the default string comparer, which puts null names first.
        /// </summary>
        public IEnumerable<SimpleText> GetSimpleTextPlaceholders()
        {
            lock (m_lock)
            {
                // The ordered list is built while the lock is held, so the caller gets a snapshot
                // rather than a view of the live dictionary.
                return Placeholders.Values.OrderBy(simpleTextPlaceholder => simpleTextPlaceholder.Name).ToList();
            }
        }

        /// <summary>
        /// Returns false when the guid is not present.
        /// </summary>
        public bool RemoveSimpleText(Guid id)
        {
            lock (m_lock)
            {
                return Placeholders.Remove(id);
            }
        }

        /// <summary>
        /// Creates an alarm named by the given text, with a null name passed as an empty string,
        /// and returns its guid.
        /// </summary>
        private static Guid GetAlarmGuid(IEngine engine, string name)
        {
            Logger.Debug("Creating Alarm " + name);
            var alarm = engine.CreateEntity(name ?? "", EntityType.Alarm) as Alarm;
            // The result is cast with as, so anything that is not an Alarm gives an error log and
            // Guid.Empty.
            if (alarm == null)
            {
                Logger.Error("Could not create alarm entity! " + name);
                return System.Guid.Empty;
            }

            alarm.ReactivationThreshold = TimeSpan.Zero;
            alarm.RunningState = State.RunningDefault;

            // Administrators are added as a recipient with a TimeSpan.Zero value.
            alarm.Recipients.Add(SdkGuids.Administrators, TimeSpan.Zero);

            var alarmGuid = alarm.Guid;
            Logger.Debug(alarmGuid.ToString());

            return alarmGuid;
        }
    }
}

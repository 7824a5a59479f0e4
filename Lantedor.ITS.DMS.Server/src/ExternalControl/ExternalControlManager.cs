/*
 * Periodically exports the current message of every externally controlled sign to a file.
 * UpdateConfiguration stores the plugin configuration and starts, re-times or stops a timer. On
 * each tick, OnTimerFired collects the flagged signs from the entity manager and builds one DMS
 * entry for each. Each entry holds the engine name, message text as MULTI or plain text, UTC start
 * and end times, and the culture language. The data is then serialized as JSON or XML and written
 * to the configured path. A lock guards the configuration and timer. The tick copies its settings
 * under that lock but reads the entities outside it. Failures are logged, not thrown.
 */
using System.IO;
using System.Text;
using System.Threading;
using System.Xml.Serialization;
using Common.Logging;
using ITSCommon.Serialization;
using Lantedor.ITS.DMS.Common;
using Lantedor.ITS.DMS.Server.Contracts;
using Lantedor.Sdk;
using System;
using System.Globalization;
using System.Linq;
using DMSComms.MULTI;

namespace Lantedor.ITS.DMS.Server.ExternalControl
{
    public sealed class ExternalControlManager : IExternalControlManager, IDisposable
    {
        private readonly IEngine _engine;
        private readonly IEntityManager _entityManager;
        /// <summary>
        /// Null while export is disabled or before the first enabling configuration arrives.
        /// </summary>
        private Timer _timer;
        /// <summary>
        /// The period the timer was last armed with, so ManageTimer calls Change only when the
        /// configured seconds actually differ.
        /// </summary>
        private int _timerInterval;
        private PluginConfiguration _pluginConfiguration;
        private readonly object _lock = new object();
        private readonly ILog Logger = LogManager.GetLogger(typeof(ExternalControlManager));
       
        public ExternalControlManager(IEngine engine, IEntityManager entityMgr)
        {
            Logger.Debug("DMS external control manager created.");
            _engine = engine;
            _entityManager = entityMgr;
        }

        /// <summary>
        /// The configuration must not be null, because ManageTimer dereferences it straight away.
        /// </summary>
        public void UpdateConfiguration(PluginConfiguration config)
        {
            lock (_lock)
            {            
                Logger.Debug("DMS external control manager configuration updated.");

                _pluginConfiguration = config;

                ManageTimer();
            }
        }

        public void Shutdown()
        {
            lock (_lock)
            {
                Logger.Debug("DMS external control manager shut down.");
                _timer?.Dispose();
            }
        }

        /// <summary>
        /// Handles three cases. With no timer and export enabled, it creates one whose first tick
        /// comes after one full interval: an interval of 30 writes the first file 30 s after
        /// enabling. With a timer and export disabled, it stops and drops the timer. With a timer
        /// and a new interval, it reschedules. Any other combination leaves the timer as it is.
        /// </summary>
        private void ManageTimer()
        {
            if (_timer == null && _pluginConfiguration.ExternalControlEnabled == true)
            {
                Logger.Debug("DMS external control manager starting timer.");

                _timerInterval = _pluginConfiguration.ExternalControlUpdateIntervalSec;
                _timer = new Timer(OnTimerFired, null, TimeSpan.FromSeconds(_pluginConfiguration.ExternalControlUpdateIntervalSec), TimeSpan.FromSeconds(_pluginConfiguration.ExternalControlUpdateIntervalSec));
            }
            else if(_timer != null)
            {
                if(_pluginConfiguration.ExternalControlEnabled == false)
                {
                    Logger.Debug("DMS external control manager stopping timer.");
                    // Pushing both due time and period to Int32.MaxValue ms (about 24.8 days)
                    // stops further scheduling before Dispose. A callback already running can
                    // still finish.
                    _timer.Change(TimeSpan.FromMilliseconds(Int32.MaxValue), TimeSpan.FromMilliseconds(Int32.MaxValue));
                    _timer.Dispose();
                    _timer = null;
                }
                else if (_timerInterval != _pluginConfiguration.ExternalControlUpdateIntervalSec)
                {
                    Logger.Debug("DMS external control manager updating timer.");

                    _timerInterval = _pluginConfiguration.ExternalControlUpdateIntervalSec;
                    // Change restarts the countdown, so the next file is written one full new
                    // interval from now, not at the old schedule.
                    _timer.Change(TimeSpan.FromSeconds(_pluginConfiguration.ExternalControlUpdateIntervalSec), TimeSpan.FromSeconds(_pluginConfiguration.ExternalControlUpdateIntervalSec));
                }
            }
        }

        /// <summary>
        /// This runs on a timer thread. The outer try keeps any exception from escaping into the
        /// thread pool.
        /// </summary>
        private void OnTimerFired(object state)
        {
            try
            {
                Logger.Debug("DMS external control file creation begin.");

                var dmsList = _entityManager.EntityDictionary.Values.Where(dms => dms.IsExternallyControlled).ToList();

                Logger.Debug($"Found {dmsList.Count} externally controlled DMSs");

                ExternalControlFileType fileType;
                ExternalControlMessageTextFormat textFormat;
                ExternalControlEncodingType encodingType;
                string path;
                string fileName;

                // Copying every setting under the lock gives one export a consistent set even if
                // UpdateConfiguration replaces the configuration mid-tick.
                lock (_lock)
                {
                    fileType = _pluginConfiguration.ExternalControlFileType;
                    encodingType = _pluginConfiguration.ExternalControlEncodingType;
                    textFormat = _pluginConfiguration.ExternalControlMessageTextFormat;
                    path = _pluginConfiguration.ExternalControlFilePath;
                    fileName = _pluginConfiguration.ExternalControlFileName;
                }

                var language = GetLanguage();

                var externalControlData = new ExternalControlData();
                foreach (var dms in dmsList)
                {
                    var name = GetDmsName(dms);
                    var text = GetDmsMessageText(dms, textFormat);
                    var start = GetTimeStamp(dms.Status.LastMsgUpdateTime);

                    string end = null;
                    // A DurationMins of ushort.MaxValue (65535) leaves the end time null. Any
                    // smaller value adds that many minutes to the update time: an update at 10:00
                    // local with 30 minutes gives an end at 10:30 local, written in UTC.
                    if (dms.Status.Msg.DurationMins < ushort.MaxValue)
                        end = GetTimeStamp(dms.Status.LastMsgUpdateTime + TimeSpan.FromMinutes(dms.Status.Msg.DurationMins));

                    externalControlData.Add(new DMS { ID = dms.Configuration.ExternalId, Guid = dms.Id, Name = name, Text = text, BroadcastStartTime = start, BroadcastEndTime = end, Language = language});
                }

                string fileData;
                // JSON text ignores the encoding setting here; encoding only affects how
                // WriteToFile stores the bytes.
                if (fileType == ExternalControlFileType.Json)
                    fileData = SerializationHelper.Serialize(externalControlData);
                else
                {
                    try
                    {
                        // XmlSerializer writes the writer's Encoding into the XML declaration.
                        // StringWriter8 makes it say utf-8, and a plain StringWriter makes it say
                        // utf-16, matching the Encoding.Unicode that WriteToFile uses for that
                        // case.
                        var stringWriter = encodingType == ExternalControlEncodingType.Utf8 ? (StringWriter)new StringWriter8() : new StringWriter();
                        var xmlSerializer = new XmlSerializer(typeof(ExternalControlData));
                        xmlSerializer.Serialize(stringWriter, externalControlData);
                        fileData = stringWriter.ToString();
                    }
                    catch(Exception ex)
                    {
                        Logger.Error("Unable to serialize the data to an XML file...", ex);
                        // Returning here skips the write, so the previous file on disk stays as it
                        // was.
                        return;
                    }
                }

                Logger.Debug("DMS external control data: " + fileData);
                WriteToFile(path, fileName, fileType, encodingType, fileData);
                
                Logger.Debug("DMS external control file creation end.");
            }
            catch (Exception ex)
            {
                Logger.Error("Error writing DMS external control file.", ex);
            }
        }

        /// <summary>
        /// Adds the extension only when it is missing, compared case-insensitively: "status"
        /// becomes "status.xml" and "status.XML" is kept. FileMode.Create overwrites any existing
        /// file. Encoding.UTF8 and Encoding.Unicode both emit a byte order mark, and WriteLine adds
        /// a trailing newline. Errors are logged here, so the caller still logs its end message.
        /// </summary>
        private void WriteToFile(string path, string fileName, ExternalControlFileType fileType, ExternalControlEncodingType encodingType, string content)
        {
            try
            {
                var extension = fileType == ExternalControlFileType.Json ? "json" : "xml";
                if(!fileName.EndsWith($".{extension}", StringComparison.OrdinalIgnoreCase))
                    fileName += $".{extension}";

                var fullFileName = Path.Combine(path, fileName);

                var encoding = encodingType == ExternalControlEncodingType.Utf8 ? Encoding.UTF8 : Encoding.Unicode;

                Logger.Debug("Writing DMS external control file " + fullFileName);

                using (var stream = new StreamWriter(new FileStream(fullFileName, FileMode.Create, FileAccess.Write), encoding))
                {
                    stream.WriteLine(content);
                }

            }
            catch (Exception ex)
            {
                Logger.Error("Error writing DMS external control file.", ex);
            }
        }

        /// <summary>
        /// Falls back to an empty string when the engine has no entity for the sign or its name is
        /// null.
        /// </summary>
        private string GetDmsName(Server.DMS dms)
        {
            var name = _engine.GetEntity(dms.Id)?.Name;
            return name ?? "";
        }

        /// <summary>
        /// A blank message gives an empty string. The Multi format returns the raw MULTI string.
        /// Otherwise the MULTI is parsed and the listener's plain text is returned. A parse error
        /// is logged and also yields an empty string.
        /// </summary>
        private string GetDmsMessageText(Server.DMS dms, ExternalControlMessageTextFormat format)
        {
            if (dms.Status.Msg.IsBlank() == false)
            {
                if (format == ExternalControlMessageTextFormat.Multi)
                    return dms.Status.Msg.Multi;

                var listener = new MultiPlainTextParseListener();
                var parser = new DMSComms.MULTI.MultiParser();
                parser.Listeners.Add(listener);

                try
                {
                    parser.Parse(dms.Status.Msg.Multi);
                    return listener.PlainText;
                }
                catch (Exception e)
                {
                    Logger.Error("Error getting current message for DMS", e);
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// DateTimes of Unspecified kind are treated as local by ToUniversalTime. Format "s" has no
        /// offset, hence the literal Z. For example, 14:05:00 local at UTC+2 becomes
        /// "...T12:05:00Z".
        /// </summary>
        private static string GetTimeStamp(DateTime timestamp)
        {
            // Convert time to UTC w/format = yyyy-MM-ddTHH:mm:ssZ
            var timeUtc = timestamp.ToUniversalTime().ToString("s", CultureInfo.InvariantCulture) + "Z";
            return timeUtc;
        }

        /// <summary>
        /// Upper-cases the current culture's two-letter code, for example "en" to "EN". It is read
        /// once per export and shared by every entry.
        /// </summary>
        private static string GetLanguage()
        {
            var currentLanguage = CultureInfo.CurrentCulture.TwoLetterISOLanguageName.ToUpper(CultureInfo.CurrentCulture);
            return currentLanguage;
        }
        #region IDisposable Members

        /// <summary>
        /// Disposes the timer without taking _lock, unlike Shutdown.
        /// </summary>
        public void Dispose()
        {
            _timer?.Dispose();
        }

        #endregion
    }
}

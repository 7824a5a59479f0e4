/*
 * Holds the live state of one sign and carries out every operation on it. The constructor and
 * UpdateConfiguration build the connection and font dictionary through CreateComms. Requests to
 * change the message (SetMessage, BlankSign, library selection) end in EvaluateQueueNow. There,
 * Evaluate works out the message to show, fills in its tags, writes it through Comms if the sign
 * may be written to, records it in Status, and a status-changed event follows. Polling goes
 * NeedsPoll, then PollNow, then ReadSign, and afterwards the message is reconciled and hardware
 * alarms are checked. Each call on Comms is serialized by m_commsLock; the graphics list and the
 * pixel tests are each guarded by their own collection.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Common.Logging;
using DMSComms;
using DMSComms.Contracts;
using DMSComms.Graphics;
using DMSComms.Michat;
using DMSComms.MULTI;
using DMSComms.NTCIP;
using ITSCommon.Serialization;
using Lantedor.ITS.DMS.Common;
using Lantedor.ITS.DMS.Common.CustomEvents;
using Lantedor.ITS.DMS.Common.CustomEvents.Payloads;
using Lantedor.ITS.DMS.Common.Dms;
using Lantedor.ITS.DMS.Common.Extensions;
using Lantedor.ITS.DMS.Common.Multi;
using Lantedor.ITS.DMS.Persistence.Contracts;
using Lantedor.ITS.DMS.Persistence.Models;
using Lantedor.ITS.DMS.Server.Composition;
using Lantedor.ITS.DMS.Server.Contracts;
using Lantedor.ITS.DMS.Server.ExternalControl;
using Lantedor.ITS.DMS.Server.FontUtils;
using Lantedor.ITS.DMS.Server.Util;
using Lantedor.Sdk;
using Lantedor.Sdk.Entities;

namespace Lantedor.ITS.DMS.Server
{
    /// <summary>
    /// One sign: its configuration, status, library, fonts and graphics. It drives the sign through
    /// IDMSComms (NTCIP, or Michat for Michat models) at the configured address and port; a sign at
    /// the simulation address has no device and keeps its state here only. What the sign should show
    /// is the highest of its selected library messages and its custom message; it is written to the
    /// sign when the sign is online or in maintenance. Status changes are raised as custom events,
    /// which the entity manager stores.
    /// </summary>
    public class DMS
    {
        /// <summary>
        /// One logger shared by all signs.
        /// </summary>
        private static readonly ILog m_logger = LogManager.GetLogger(typeof(DMS));

        /// <summary>
        /// Each hardware fault, whether the sign's alarm configuration raises it, and its name.
        /// </summary>
        private static readonly Tuple<Func<HWStatus, bool>, Func<DmsHardwareAlarmConfig, bool>, string>[] HardwareFaults =
        {
            Fault(s => s.CentralCommError, c => c.AlarmOnCentralCommError, "central communication error"),
            Fault(s => s.PowerError, c => c.AlarmOnPowerError, "power error"),
            Fault(s => s.AttachedDeviceError, c => c.AlarmOnAttachedDeviceError, "attached device error"),
            Fault(s => s.LampError, c => c.AlarmOnLampError, "lamp error"),
            Fault(s => s.PixelError, c => c.AlarmOnPixelError, "pixel error"),
            Fault(s => s.PhotoCellError, c => c.AlarmOnPhotoCellError, "photocell error"),
            Fault(s => s.MessageError, c => c.AlarmOnMessageError, "message error"),
            Fault(s => s.ControllerError, c => c.AlarmOnControllerError, "controller error"),
            Fault(s => s.TemperatureWarning, c => c.AlarmOnTemperatureWarning, "temperature warning"),
            Fault(s => s.ClimateControlError, c => c.AlarmOnClimateControlError, "climate control error"),
            Fault(s => s.CriticalTemperatureError, c => c.AlarmOnCriticalTemperatureError, "critical temperature error"),
            Fault(s => s.DrumSignRotorError, c => c.AlarmOnDrumSignRotorError, "drum sign rotor error"),
            Fault(s => s.DoorOpenWarning, c => c.AlarmOnDoorOpenWarning, "door open warning"),
            Fault(s => s.HumidityWarning, c => c.AlarmOnHumidityWarning, "humidity warning")
        };

        /// <summary>
        /// Packs a fault row: Item1 tests the status, Item2 tests the alarm flag and Item3 is the
        /// text. The order of the table rows is the order the names appear in the alarm text.
        /// </summary>
        private static Tuple<Func<HWStatus, bool>, Func<DmsHardwareAlarmConfig, bool>, string> Fault(Func<HWStatus, bool> isFault, Func<DmsHardwareAlarmConfig, bool> raisesAlarm, string name)
        {
            return Tuple.Create(isFault, raisesAlarm, name);
        }

        /// <summary>
        /// Held for each call on Comms and for changes to the font dictionary, so only one request
        /// reaches the device at a time; CreateComms also holds it while it swaps both out.
        /// </summary>
        private readonly object m_commsLock = new object();
        private readonly IDbManager m_dbManager;
        private readonly IFontManager m_fontManager;
        private readonly IAlarmManager m_alarmManager;
        private readonly IPhraseManager m_phraseManager;
        private readonly ICustomEventsManager m_customEventsManager;
        /// <summary>
        /// The sign's graphics as last read or stored, also saved as JSON. Code locks the list
        /// itself before touching it.
        /// </summary>
        private readonly List<DMSGraphics> m_storedGraphics = new List<DMSGraphics>();
        /// <summary>
        /// Pixel tests keyed by test guid, guarded by locking the dictionary itself.
        /// </summary>
        private readonly Dictionary<Guid, PixelTestInfo> m_pixelTests = new Dictionary<Guid, PixelTestInfo>();
        private List<CategoryFilter> m_categoryFilters = new List<CategoryFilter>();
        /// <summary>
        /// Replaced by InitializeConfigFromDb, then refreshed in place by GetDbDms, so fields the
        /// database set on it stay.
        /// </summary>
        private Persistence.Models.Dms m_dbDms = new Persistence.Models.Dms();
        /// <summary>
        /// Replaced by InitializeStatusFromDb and refreshed in place by GetDbStatus.
        /// </summary>
        private DmsStatus m_dbStatus = new DmsStatus();
        /// <summary>
        /// Null for a simulated or invalid sign; the Comms property throws in that case.
        /// </summary>
        private IDMSComms m_comms;
        /// <summary>
        /// May be null; GetFontProvider then falls back to the font manager's default font.
        /// </summary>
        private Font m_font;
        /// <summary>
        /// Starting at MinValue makes the first NeedsPoll check true for any interval.
        /// </summary>
        private DateTime m_lastPollTime = DateTime.MinValue;
        /// <summary>
        /// The fault text last raised as an alarm; empty while no alarmed fault is active.
        /// </summary>
        private string m_hardwareAlarmText = string.Empty;
        /// <summary>
        /// Both limits stay zero until RefreshGraphicsList reads them from the sign.
        /// </summary>
        private int m_maxStoredGraphics;
        private int m_maxStoredGraphicSizeBytes;

        /// <summary>
        /// CreateComms runs last because it reads Configuration and the font manager set above.
        /// </summary>
        public DMS(Guid id, DMSConfiguration configuration, Font font)
        {
            Id = id;
            Configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
            m_font = font;
            m_dbManager = IoC.GetInstance<IDbManager>();
            m_fontManager = IoC.GetInstance<IFontManager>();
            m_alarmManager = IoC.GetInstance<IAlarmManager>();
            m_phraseManager = IoC.GetInstance<IPhraseManager>();
            m_customEventsManager = IoC.GetInstance<ICustomEventsManager>();
            CreateComms();
        }

        public Guid Id { get; }

        public DMSConfiguration Configuration { get; private set; }

        public DMSStatus Status { get; } = new DMSStatus();

        public Library Library { get; } = new Library();

        public IDmsFontDictionary FontDictionary { get; private set; }

        /// <summary>
        /// The instance of the sign's active hardware alarm; -1 when there is none.
        /// </summary>
        public int AlarmInstanceId { get; set; } = -1;

        public bool IsOnline => Status.Mode == DMSMode.Online;

        /// <summary>
        /// A sign at the simulation address has no device.
        /// </summary>
        public bool IsSimulated => Configuration.IPAddress == Constants.SimulationIPAddress;

        /// <summary>
        /// A device sign needs an IP address and a port.
        /// </summary>
        public bool IsValid => IsSimulated || (IPAddress.TryParse(Configuration.IPAddress, out _) && int.TryParse(Configuration.Port, out var port) && port > 0 && port <= ushort.MaxValue);

        public bool IsDirectControlled => Configuration.ControlMode == ControlMode.Direct;

        /// <summary>
        /// Every control mode other than Direct counts as external control.
        /// </summary>
        public bool IsExternallyControlled => !IsDirectControlled;

        /// <summary>
        /// Only a device the external system can reach is offered to it.
        /// </summary>
        public bool ExternalApiEligible => IsValid && !IsSimulated;

        /// <summary>
        /// Every model except Michat is driven over NTCIP.
        /// </summary>
        private DmsCommsProtocol Protocol => Configuration.Model == DmsModel.Michat ? DmsCommsProtocol.Michat : DmsCommsProtocol.Ntcip;

        /// <summary>
        /// Offline and passive signs are never written to; Evaluate returns false for them.
        /// </summary>
        private bool CanWriteToSign => IsOnline || Status.Mode == DMSMode.Maintenance;

        /// <summary>
        /// Reached only when a device is needed. Callers that skip simulated signs avoid the
        /// exception for those, but an invalid address still ends here.
        /// </summary>
        private IDMSComms Comms => m_comms ?? throw new InvalidOperationException($"Sign {this} has no device to talk to: check its address and port.");

        public override string ToString()
        {
            return $"{Configuration.Location} ({Id})";
        }

        #region Platform entity

        public static void UpdateEntityState(CustomEntity entity, State state, string stateExtra)
        {
            entity.RunningState = state;
            entity.StateExtra = stateExtra;
        }

        /// <summary>
        /// Online and passive signs run, unless the sign cannot be reached; the others do not.
        /// </summary>
        public State ComputeRunningState()
        {
            // An invalid configuration gives Error in any mode.
            if (!IsValid)
            {
                return State.Error;
            }

            // A failed link counts as Error only in these two modes; a maintained or offline sign
            // reports NotRunning even when its link failed.
            if (IsOnline || Status.Mode == DMSMode.Passive)
            {
                return Status.CommStatus == DMSCommStatus.Failed ? State.Error : State.Running;
            }

            return State.NotRunning;
        }

        #endregion

        #region Configuration and persistence

        /// <summary>
        /// A new configuration gets a new connection to the sign.
        /// </summary>
        public void UpdateConfiguration(DMSConfiguration configuration)
        {
            // Keeps the earlier font when the font manager does not know the new FontGuid.
            Configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
            m_font = m_fontManager.GetFont(configuration.FontGuid) ?? m_font;
            // Builds a new connection and font dictionary from the new address, port and protocol
            // settings.
            CreateComms();
        }

        public void UpdateFilters(IEnumerable<CategoryFilter> filters)
        {
            // Null becomes an empty list, and ToList copies the items so later changes to the
            // caller's sequence have no effect here.
            m_categoryFilters = (filters ?? Enumerable.Empty<CategoryFilter>()).ToList();
        }

        /// <summary>
        /// The sign's database record; the same instance each time, so an id stored on it stays.
        /// </summary>
        public Persistence.Models.Dms GetDbDms()
        {
            // Only these fields are overwritten from Configuration; the rest of the record, such
            // as its key, stays as loaded.
            m_dbDms.DmsEntityGuid = Id;
            m_dbDms.DmsLocation = Configuration.Location;
            m_dbDms.DmsHeightPixels = Configuration.HeightPixels;
            m_dbDms.DmsWidthPixels = Configuration.WidthPixels;
            m_dbDms.DmsFontGuid = Configuration.FontGuid;
            return m_dbDms;
        }

        /// <summary>
        /// The sign's status record; the same instance each time, so an id stored on it stays.
        /// </summary>
        public DmsStatus GetDbStatus()
        {
            m_dbStatus.DmsEntityGuid = Id;
            m_dbStatus.DmsCurrentMode = (int)Status.Mode;
            m_dbStatus.DmsLastCommTime = Status.LastCommTime;
            m_dbStatus.DmsCurrentMsgMulti = Status.Msg.Multi;
            m_dbStatus.DmsCustomMsgMulti = Status.CustomMsg.Msg?.Multi;
            // With no custom message, the record stores priority 0 and no beacons.
            m_dbStatus.DmsCustomMsgPriority = Status.CustomMsg.Msg?.Priority ?? 0;
            m_dbStatus.DmsCustomMsgBeacons = Status.CustomMsg.Msg?.BeaconsActive ?? false;
            m_dbStatus.DmsCustomMsgSelected = Status.CustomMsg.Selected;
            return m_dbStatus;
        }

        public void InitializeConfigFromDb(Persistence.Models.Dms dms)
        {
            m_dbDms = dms ?? throw new ArgumentNullException(nameof(dms));
        }

        /// <summary>
        /// toOffline puts the sign offline whatever mode was stored.
        /// </summary>
        public void InitializeStatusFromDb(DmsStatus status, bool toOffline)
        {
            m_dbStatus = status ?? throw new ArgumentNullException(nameof(status));
            // When toOffline is set the stored mode is ignored, but the stored messages are still
            // loaded.
            Status.Mode = toOffline ? DMSMode.Offline : (DMSMode)status.DmsCurrentMode;
            Status.LastCommTime = status.DmsLastCommTime;
            // A stored null MULTI becomes an empty message with no beacons and no owner.
            Status.Msg = new DMSMessage(status.DmsCurrentMsgMulti ?? string.Empty, false, string.Empty);
            Status.CustomMsg.Msg = new DMSMessage(status.DmsCustomMsgMulti ?? string.Empty, status.DmsCustomMsgBeacons, string.Empty)
            {
                Priority = status.DmsCustomMsgPriority
            };
            Status.CustomMsg.Selected = status.DmsCustomMsgSelected;
        }

        public void InitializeGraphicsFromDb()
        {
            try
            {
                // Every record is deserialized before the lock is taken, so if any record fails,
                // the list keeps its previous contents.
                var graphics = m_dbManager.GetDmsGraphicsList(Id).Select(g => SerializationHelper.Deserialize<DMSGraphics>(g.DmsGraphicsJson)).ToList();
                lock (m_storedGraphics)
                {
                    m_storedGraphics.Clear();
                    m_storedGraphics.AddRange(graphics);
                }
            }
            catch (Exception ex)
            {
                m_logger.Error($"Unable to read the graphics of sign {this} from the database.", ex);
            }
        }

        public DMSInfo GetInfo()
        {
            // Status, Library and Configuration are handed over as the objects this sign holds.
            var info = new DMSInfo(Id, Configuration.Location)
            {
                Config = Configuration,
                Status = Status,
                Font = m_font,
                Library = Library,
                MaxStoredGraphics = m_maxStoredGraphics,
                MaxStoredGraphicSizeBytes = m_maxStoredGraphicSizeBytes
            };
            // The graphics list is copied under its lock, so the caller's list does not change
            // with later refreshes.
            lock (m_storedGraphics)
            {
                info.StoredGraphics.AddRange(m_storedGraphics);
            }

            info.CategoryFilters.AddRange(m_categoryFilters);
            return info;
        }

        /// <summary>
        /// Null for a sign the external system cannot reach.
        /// </summary>
        public ExternalControlConfig GetExternalControlConfig()
        {
            if (!ExternalApiEligible)
            {
                return null;
            }

            // ExternalApiEligible already required Port to parse as 1 to 65535.
            var port = int.Parse(Configuration.Port);
            // A Michat sign needs only address and port; an NTCIP sign also gets its community,
            // SNMP version and message-index setting.
            var config = Protocol == DmsCommsProtocol.Michat
                ? new DmsCommsConfig { IpAddress = Configuration.IPAddress, Port = port }
                : new NtcipDmsCommsConfig { IpAddress = Configuration.IPAddress, Port = port, Community = Configuration.Community, SnmpVersion = (int)Configuration.SnmpVersion, UseMsgIndex = Configuration.UseMessageIndex };
            return new ExternalControlConfig { Protocol = Protocol, Id = Id, Name = Configuration.Location, Config = config };
        }

        private void CreateComms()
        {
            lock (m_commsLock)
            {
                // The old dictionary is disposed before it is replaced.
                FontDictionary?.Dispose();
                // Cleared first, so a sign that is now simulated or invalid keeps no old
                // connection.
                m_comms = null;
                if (IsSimulated)
                {
                    // A simulated sign gets fonts from the font manager only, with no connection.
                    FontDictionary = new SimulatedDmsFontDictionary(m_fontManager);
                    return;
                }

                // An invalid, non-simulated sign skips this, so the DmsFontDictionary below gets a
                // null connection.
                if (IsValid)
                {
                    var port = int.Parse(Configuration.Port);
                    m_comms = Protocol == DmsCommsProtocol.Michat
                        ? (IDMSComms)new MichatDmsComms(Configuration.IPAddress, port, Configuration.DropAddress)
                        : new NtcipDmsComms(Configuration.IPAddress, port, Configuration.Community, (int)Configuration.SnmpVersion, Configuration.IsUnicode,
                            Configuration.Username, Configuration.AuthKey, Configuration.PrivKey,
                            DmsCommProtocolName.GetAuthProtocol(Configuration.AuthProtocol), DmsCommProtocolName.GetPrivProtocol(Configuration.PrivProtocol))
                        {
                            UseMsgIndex = Configuration.UseMessageIndex
                        };
                    // Seconds become milliseconds; for example, 5 becomes 5000.
                    m_comms.CommTimeoutMillis = Configuration.CommTimeoutSeconds * 1000;
                    m_comms.MaxRetries = Configuration.MaxCommRetries;
                }

                FontDictionary = new DmsFontDictionary(Id, m_comms, m_dbManager, Configuration.SkipFontUpload);
            }
        }

        #endregion

        #region Messages

        public DMSMessage GetCurrentMessage()
        {
            return Status.Msg;
        }

        /// <summary>
        /// Shows msg as the sign's custom message, unless it has a blacklisted phrase: then the
        /// blacklist alarm is raised and the message refused.
        /// </summary>
        public void SetMessage(DMSLibraryMsg msg, UserInfo user)
        {
            // A null message and a message with no Msg are both rejected before anything changes.
            if (msg?.Msg == null)
            {
                throw new ArgumentNullException(nameof(msg));
            }

            // The check comes before any state change, so a refused message leaves Status as it
            // was.
            if (m_phraseManager.CheckBlackList(msg.Msg))
            {
                m_alarmManager.RaiseBlackListedAlarm(msg.Msg, Id);
                throw new WarningException($"The message '{msg.Msg.Multi}' contains a blacklisted phrase.");
            }

            // Marked as selected so NextMessage takes it into account.
            msg.Selected = true;
            Status.CustomMsg = msg;
            // forceSend writes the message even when the sign already shows the same text.
            EvaluateQueueNow(user, true);
        }

        public void ActivateTestMessage(UserInfo user)
        {
            // Each test message gets a new id and priority, so it competes like any custom
            // message.
            SetMessage(new DMSLibraryMsg(Guid.NewGuid(), "Test")
            {
                Msg = new DMSMessage(Configuration.TestMessageMULTI ?? string.Empty, false, user?.Name ?? string.Empty),
                Priority = true
            }, user);
        }

        /// <summary>
        /// Deselects every message and blanks the sign.
        /// </summary>
        public void BlankSign(UserInfo user)
        {
            // With the custom message and every library message deselected, NextMessage returns a
            // blank message, which Evaluate then writes.
            Status.CustomMsg.Selected = false;
            Library.SelectAllMessages(false);
            EvaluateQueueNow(user, true);
        }

        public void ResetSign()
        {
            lock (m_commsLock)
            {
                // Throws when the sign has no connection. The poll below then refreshes the status
                // after the reset.
                Comms.Reset();
            }

            PollNow(null);
        }

        /// <summary>
        /// Writes what the sign should show when it differs from what it shows, or always with
        /// forceSend.
        /// </summary>
        public void EvaluateQueueNow(UserInfo user, bool forceSend)
        {
            // The status-changed event is raised only when Evaluate decided to write or record a
            // message.
            if (Evaluate(forceSend))
            {
                RaiseStatusChanged(true, user);
            }
        }

        /// <summary>
        /// Queues a poll of an online sign whose message, with its tags' current values, is not
        /// the one it shows; the poll writes it.
        /// </summary>
        public void PerformPeriodicMessageCheck(IActionQueue queue)
        {
            if (!IsOnline)
            {
                return;
            }

            try
            {
                // Only the MULTI text is compared here, after tag replacement, so a tag whose
                // value changed is also detected.
                if (ReplaceTags(NextMessage()).Multi != Status.Msg.Multi)
                {
                    // The write is left to the queued poll, whose Evaluate call decides what to
                    // send.
                    queue.Enqueue(new DmsPollAction(this, null));
                }
            }
            catch (Exception ex)
            {
                m_logger.Error($"Message check of sign {this} failed.", ex);
            }
        }

        /// <summary>
        /// The highest of the selected library messages and the selected custom message; blank
        /// when none is selected.
        /// </summary>
        private DMSMessage NextMessage()
        {
            // Library entries without a Msg are skipped.
            var candidates = Library.SelectedMessages.Where(m => m.Msg != null).ToList();
            if (Status.CustomMsg.Selected && Status.CustomMsg.Msg != null)
            {
                // The custom message takes part only while it is selected.
                candidates.Add(Status.CustomMsg);
            }

            // Sorted by the messages' own comparison, and the first one wins; with no candidates
            // the result is a new, blank DMSMessage.
            candidates.Sort();
            return candidates.FirstOrDefault()?.Msg ?? new DMSMessage();
        }

        /// <summary>
        /// The product's own tags (travel times, parking, simple text...) get their current values.
        /// </summary>
        private DMSMessage ReplaceTags(DMSMessage msg)
        {
            // The same instance comes back unchanged when the message is blank, when the
            // registered listener is not a CustomTagsReplacementListener, or when there are no
            // custom tags.
            if (msg.IsBlank() || !(IoC.GetInstance<MultiParseListener>() is CustomTagsReplacementListener listener) || !listener.HasCustomTags(msg))
            {
                return msg;
            }

            // A new message is built so the stored library or custom message keeps its tags.
            // Beacons, owner, priority, duration and owner IP are carried over.
            return new DMSMessage(listener.ReplaceCustomTags(msg.Multi, Configuration.DefaultFontColor), msg.BeaconsActive, msg.Owner)
            {
                Priority = msg.Priority,
                DurationMins = msg.DurationMins,
                OwnerIP = msg.OwnerIP
            };
        }

        private bool Evaluate(bool forceSend)
        {
            var next = ReplaceTags(NextMessage());
            // Example: on an online sign, if next matches Status.Msg in both MULTI and beacons and
            // forceSend is false, nothing is written and false is returned. On an offline or
            // passive sign it returns false even with forceSend.
            if (!CanWriteToSign || (!forceSend && next.Multi == Status.Msg.Multi && next.BeaconsActive == Status.Msg.BeaconsActive))
            {
                return false;
            }

            if (!IsSimulated)
            {
                lock (m_commsLock)
                {
                    // A blank message reaches the sign in one of two ways: as a single space on
                    // signs configured for it, or otherwise through the Blank command.
                    if (!next.IsBlank())
                    {
                        Comms.SetMessage(next);
                    }
                    else if (Configuration.RequiresSpaceWhenBlanking)
                    {
                        Comms.SetMessage(new DMSMessage(" ", false, next.Owner));
                    }
                    else
                    {
                        Comms.Blank();
                    }
                }

                // Set only after the write returned. If the write throws, the exception reaches
                // the caller and Status.Msg keeps its old value.
                Status.CommStatus = DMSCommStatus.OK;
                Status.LastCommTime = DateTime.Now;
            }

            // A simulated sign just records the message as shown.
            Status.Msg = next;
            return true;
        }

        private void RaiseStatusChanged(bool msgChanged, UserInfo user)
        {
            // Each event carries a new GetInfo snapshot.
            m_customEventsManager.RaiseStatusChangedEvent(msgChanged, Id, GetInfo(), user);
        }

        #endregion

        #region Library

        public void AddLibraryMessage(DMSLibraryMsg msg)
        {
            Library.AddMessage(msg);
        }

        public void DeleteLibraryMessage(Guid msgId)
        {
            // Deletes by rebuilding the library from every message except msgId; an unknown id
            // leaves the same set.
            Library.Update(Library.GetMessages().Where(m => m.Id != msgId), false);
        }

        public void UpdateLibrary(IEnumerable<DMSLibraryMsg> msgs, bool isStartup)
        {
            Library.Update(msgs ?? Enumerable.Empty<DMSLibraryMsg>(), isStartup);
        }

        #endregion

        #region Modes

        /// <summary>
        /// The sign must answer before it is online; then it gets what it should show.
        /// </summary>
        public void PutOnline()
        {
            // ReadSign throws when the device does not answer, so the mode stays as it was and no
            // event is raised.
            if (!IsSimulated)
            {
                ReadSign();
            }

            Status.Mode = DMSMode.Online;
            // The message is always written here, and the event below reports a message change
            // whatever Evaluate returned.
            Evaluate(true);
            RaiseStatusChanged(true, null);
        }

        public void TakeOffline(UserInfo user)
        {
            ChangeMode(DMSMode.Offline, user);
        }

        /// <summary>
        /// Offline because its configuration may no longer be used.
        /// </summary>
        public void ForceOffline()
        {
            ChangeMode(DMSMode.Offline, null);
        }

        public void PutInMaintMode(UserInfo user)
        {
            ChangeMode(DMSMode.Maintenance, user);
        }

        public void EnterPassiveMode()
        {
            ChangeMode(DMSMode.Passive, null);
        }

        /// <summary>
        /// A mode change by itself writes nothing to the sign and reports no message change.
        /// </summary>
        private void ChangeMode(DMSMode mode, UserInfo user)
        {
            Status.Mode = mode;
            RaiseStatusChanged(false, user);
        }

        #endregion

        #region Polling

        /// <summary>
        /// Signs that are not offline are polled every PollIntervalSeconds; a simulated one never.
        /// </summary>
        public bool NeedsPoll()
        {
            // Example: with PollIntervalSeconds 30, a sign polled 20 s ago is not due; at 30 s it
            // is due.
            return !IsSimulated && Status.Mode != DMSMode.Offline && DateTime.Now - m_lastPollTime >= TimeSpan.FromSeconds(Configuration.PollIntervalSeconds);
        }

        public Task PollNowAsync(UserInfo user)
        {
            // Runs the poll on a thread-pool thread; device access is still serialized by
            // m_commsLock.
            return Task.Run(() => PollNow(user));
        }

        /// <summary>
        /// Reads the sign's message, hardware status and brightness. A passive or maintained sign's
        /// message is taken as it is; an online sign that shows another message than it should gets
        /// it again (a discrepancy, raised as an event when the check is on), and so does every poll
        /// with PushMessageOnEveryPoll. A hardware fault the configuration alarms on raises the
        /// hardware alarm.
        /// </summary>
        public void PollNow(UserInfo user)
        {
            // Stamped before the checks, so even a call that does nothing restarts the interval.
            m_lastPollTime = DateTime.Now;
            if (IsSimulated || Status.Mode == DMSMode.Offline)
            {
                return;
            }

            DMSMessage onSign;
            try
            {
                onSign = ReadSign();
            }
            catch (Exception ex)
            {
                // The event is raised only when the link first becomes Failed, so repeated
                // failures do not repeat it. The message and alarm checks are skipped.
                m_logger.Warn($"Unable to poll sign {this}: {ex.Message}");
                if (Status.CommStatus != DMSCommStatus.Failed)
                {
                    Status.CommStatus = DMSCommStatus.Failed;
                    RaiseStatusChanged(false, user);
                }

                return;
            }

            var msgChanged = false;
            try
            {
                // A polled sign that is not online (offline ones returned above) shows whatever is
                // on it, and the server adopts that as its message.
                if (!IsOnline)
                {
                    msgChanged = onSign.Multi != Status.Msg.Multi;
                    if (msgChanged)
                    {
                        Status.Msg = onSign;
                    }
                }
                else
                {
                    // A discrepancy forces a write. Otherwise Evaluate writes only when the wanted
                    // message differs from the recorded Status.Msg, or when PushMessageOnEveryPoll
                    // is set.
                    var discrepancy = Configuration.IsMessageDiscrepancyCheckEnabled && onSign.Multi != Status.Msg.Multi;
                    if (discrepancy)
                    {
                        m_customEventsManager.RaiseMessageDiscrepancyEvent(onSign, Status.Msg, Id, user);
                    }

                    msgChanged = Evaluate(discrepancy || Configuration.PushMessageOnEveryPoll);
                }
            }
            catch (Exception ex)
            {
                // A failed write is only logged; the hardware check and the status event below
                // still run.
                m_logger.Warn($"Unable to write the message of sign {this}: {ex.Message}");
            }

            CheckHardwareAlarm(Status.HwStatus);
            RaiseStatusChanged(msgChanged, user);
        }

        /// <summary>
        /// Throws when the sign does not answer.
        /// </summary>
        private DMSMessage ReadSign()
        {
            DMSMessage onSign;
            lock (m_commsLock)
            {
                // All three reads share one lock. If any of them throws, the exception reaches the
                // caller before CommStatus is set to OK.
                onSign = Comms.GetCurrentMessage();
                Status.HwStatus = Comms.GetHWStatus();
                Status.CurrentBrightnessStatus = Comms.GetBrightnessStatus();
            }

            Status.CommStatus = DMSCommStatus.OK;
            Status.LastCommTime = DateTime.Now;
            return onSign;
        }

        /// <summary>
        /// Raised once for each new set of faults.
        /// </summary>
        private void CheckHardwareAlarm(HWStatus hwStatus)
        {
            // With no alarm configuration, a default instance decides which faults raise alarms.
            var alarmConfig = Configuration.HardwareAlarmConfig ?? new DmsHardwareAlarmConfig();
            // Example: lamp and pixel faults, both alarmed, give "lamp error, pixel error", in
            // table order.
            var text = string.Join(", ", HardwareFaults.Where(f => f.Item1(hwStatus) && f.Item2(alarmConfig)).Select(f => f.Item3));
            // The same set of faults as last time raises nothing new. When the faults clear, the
            // empty text is stored without an alarm, so the next fault set raises again.
            if (text == m_hardwareAlarmText)
            {
                return;
            }

            m_hardwareAlarmText = text;
            if (text.Length > 0)
            {
                m_alarmManager.RaiseHardwareAlarm(this, text);
            }
        }

        #endregion

        #region Device settings

        /// <summary>
        /// errString is always empty and the return value is always true whenever this method
        /// returns.
        /// </summary>
        public bool SetBrightness(BrightnessMode mode, int level, out string errString)
        {
            errString = string.Empty;
            lock (m_commsLock)
            {
                Comms.SetBrightness(mode, level);
                // Brightness is read back after it is set, so Status holds the value the device
                // reports.
                Status.CurrentBrightnessStatus = Comms.GetBrightnessStatus();
            }

            RaiseStatusChanged(false, null);
            return true;
        }

        public DisplayInfo GetDisplayInfo()
        {
            // A simulated sign describes its display from the configuration alone.
            if (IsSimulated)
            {
                return new DisplayInfo
                {
                    SignType = Configuration.SignType,
                    SignHeightPixels = Configuration.HeightPixels,
                    SignWidthPixels = Configuration.WidthPixels,
                    ColorScheme = Configuration.ColorScheme,
                    DefaultForegroundColor = Configuration.DefaultFontColor,
                    HasBeacons = Configuration.HasBeacons
                };
            }

            lock (m_commsLock)
            {
                return Comms.GetDisplayInfo();
            }
        }

        #endregion

        #region Fonts

        public IFontProvider GetFontProvider()
        {
            // Combines the fonts in the sign's dictionary with the sign's font, or the manager's
            // default font when the sign has none.
            return new DefaultFontProvider(m_font ?? m_fontManager.DefaultFont(), FontDictionary.GetFonts());
        }

        /// <summary>
        /// Puts a font of the font manager on the sign at index.
        /// </summary>
        public void AddFont(int index, Guid fontGuid)
        {
            // An unknown guid throws before the dictionary is touched.
            var font = m_fontManager.GetFont(fontGuid) ?? throw new ArgumentException($"Unknown font {fontGuid}");
            lock (m_commsLock)
            {
                FontDictionary.AddFont(font.Copy(index), index);
            }
        }

        public void DeleteFont(int index)
        {
            lock (m_commsLock)
            {
                FontDictionary.RemoveFont(index);
            }
        }

        public IEnumerable<FontEntry> GetFontList(bool getFromSign = false)
        {
            lock (m_commsLock)
            {
                // ToList runs inside the lock, so the entries are fully read before the lock is
                // released.
                return FontDictionary.GetFontEntries(getFromSign).ToList();
            }
        }

        public Font GetFontForSign(int index)
        {
            return FontDictionary.GetFont(index);
        }

        /// <summary>
        /// Writes the sign's font at index as XML to filePath.
        /// </summary>
        public void SaveFontToFileFromSign(string filePath, int index)
        {
            Font font;
            lock (m_commsLock)
            {
                // The font is read from the device, not from the font dictionary.
                font = Comms.GetFont(index, false);
            }

            // The XML declares UTF-16, the encoding of the string it was written to.
            File.WriteAllText(filePath, font.GetXmlString(), Encoding.Unicode);
        }

        #endregion

        #region Graphics

        public bool RefreshGraphicsList(out string errString)
        {
            if (!Configuration.SupportsGraphics)
            {
                errString = $"Sign {this} does not support graphics.";
                return false;
            }

            List<DMSGraphics> graphics;
            lock (m_commsLock)
            {
                // The graphics list and both limits come from the sign in one locked step; the
                // cached list is then replaced as a whole.
                graphics = Comms.GetStoredGraphics().ToList();
                m_maxStoredGraphics = Comms.GetMaxGraphics();
                m_maxStoredGraphicSizeBytes = Comms.GetMaxGraphicSizeBytes();
            }

            lock (m_storedGraphics)
            {
                m_storedGraphics.Clear();
                m_storedGraphics.AddRange(graphics);
            }

            errString = string.Empty;
            // SaveGraphics writes the whole list, replacing the sign's records in the database.
            SaveGraphics();
            return true;
        }

        public bool StoreGraphic(DMSGraphics graphic, UserInfo user, out string errString)
        {
            if (!Configuration.SupportsGraphics)
            {
                errString = $"Sign {this} does not support graphics.";
                return false;
            }

            lock (m_commsLock)
            {
                Comms.StoreGraphic(graphic);
            }

            lock (m_storedGraphics)
            {
                // A graphic at the same index replaces the one already cached.
                m_storedGraphics.RemoveAll(g => g.Index == graphic.Index);
                m_storedGraphics.Add(graphic);
            }

            errString = string.Empty;
            SaveGraphics();
            return true;
        }

        public bool DeleteGraphic(int graphicIndex, UserInfo user, out string errString)
        {
            lock (m_commsLock)
            {
                // Deleted on the device first; if that throws, the cached list and the database
                // stay unchanged.
                Comms.DeleteGraphic(graphicIndex);
            }

            lock (m_storedGraphics)
            {
                m_storedGraphics.RemoveAll(g => g.Index == graphicIndex);
            }

            errString = string.Empty;
            try
            {
                // A database failure is only logged, and the method still returns true.
                m_dbManager.DeleteDmsGraphic(Id, graphicIndex);
            }
            catch (Exception ex)
            {
                m_logger.Error($"Unable to delete graphic {graphicIndex} of sign {this} from the database.", ex);
            }

            return true;
        }

        private void SaveGraphics()
        {
            try
            {
                List<DmsGraphic> records;
                lock (m_storedGraphics)
                {
                    // Records are built under the list's lock; the database write happens after
                    // the lock is released.
                    records = m_storedGraphics.Select(g => new DmsGraphic { DmsEntityGuid = Id, GraphicIndex = g.Index, DmsGraphicsJson = SerializationHelper.Serialize(g) }).ToList();
                }

                m_dbManager.UpdateDmsGraphics(Id, records);
            }
            catch (Exception ex)
            {
                m_logger.Error($"Unable to save the graphics of sign {this} in the database.", ex);
            }
        }

        #endregion

        #region Pixel tests

        public PixelTestInfo StartNewPixelTest()
        {
            PixelTestInfo info;
            lock (m_commsLock)
            {
                // Starts the test and reads its first results in the same locked step.
                info = PixelTestInfo.GetPixelTestInfo(Comms.GetPixelTestResults(Comms.PerformPixelTest()));
            }

            lock (m_pixelTests)
            {
                // A test with the same guid replaces the earlier entry.
                m_pixelTests[info.Guid] = info;
            }

            return info;
        }

        public PixelTestResults GetPixelTestResults(Guid testGuid)
        {
            lock (m_commsLock)
            {
                return Comms.GetPixelTestResults(testGuid);
            }
        }

        /// <summary>
        /// The sign's tests as they stand; tests found complete since the last call are raised
        /// as the pixel tests completed event.
        /// </summary>
        public IEnumerable<PixelTestInfo> GetPixelTestList()
        {
            var completed = new DmsPixelTestsCompletedEventPayload();
            List<PixelTestInfo> tests;
            lock (m_pixelTests)
            {
                // Only unfinished tests are read again. While m_pixelTests is held,
                // GetPixelTestResults also takes m_commsLock.
                foreach (var test in m_pixelTests.Values.Where(t => !t.IsComplete))
                {
                    var results = GetPixelTestResults(test.Guid);
                    // Null results leave the test as it was.
                    if (results != null)
                    {
                        test.Update(PixelTestInfo.GetPixelTestInfo(results));
                        if (test.IsComplete)
                        {
                            // A test joins the payload only in the call where it becomes complete;
                            // after that it is skipped, so it is reported once.
                            completed.RecentlyCompletedTests.Add(test);
                        }
                    }
                }

                tests = m_pixelTests.Values.ToList();
            }

            if (completed.RecentlyCompletedTests.Any())
            {
                // The event is raised after the lock is released, with the completed tests
                // serialized as the payload.
                m_customEventsManager.RaiseEvent(Id, Constants.DmsPixelTestsCompletedEventName, SerializationHelper.Serialize(completed));
            }

            return tests;
        }

        #endregion
    }
}

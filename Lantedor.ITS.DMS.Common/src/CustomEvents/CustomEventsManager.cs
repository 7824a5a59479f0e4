/*
 * Registers DMS custom event definitions with the engine and raises those events. Each typed Raise
 * method serializes a payload object with SerializationHelper and passes the string to the private
 * RaiseEvent. That method builds a CustomEvent instance through the engine's ActionManager, sets
 * its numeric id, group and message, raises it, and then notifies local RaisedCustomEvent
 * handlers. Before raising, the status and config methods queue a write of serialized data onto
 * the matching CustomEntity. SubscribeEvents adds seven custom event definitions in one
 * transaction and then creates the pixel-tests event through EventUtil.
 */
using System;
using System.Collections.Generic;
using Common.Logging;
using Lantedor.ITS.Common.ITSCommon;
using Lantedor.ITS.Common.ITSCommon.Events;
using Lantedor.Sdk;
using Lantedor.Sdk.Entities;
using Lantedor.Sdk.Entities.CustomEvents;
using Lantedor.Sdk.Events;
using ITSCommon.Serialization;
using Sdk = Lantedor.Sdk;

namespace Lantedor.ITS.DMS.Common.CustomEvents
{

	public class CustomEventsManager : ICustomEventsManager
	{
		private static readonly ILog Logger = LogManager.GetLogger(typeof(CustomEventsManager));
		/// <summary>
		/// Engine handle shared by every method, used for entity lookup, queued entity updates, the
		/// ActionManager and transactions.
		/// </summary>
		private readonly IEngine m_engine;

		public CustomEventsManager(Sdk.IEngine engine)
		{
			m_engine = engine;
		}

		/// <summary>
		/// Raised after the engine has raised the event; the sender argument is the boxed entity
		/// Guid, not this manager.
		/// </summary>
		public event EventHandler<CustomEventInstance> RaisedCustomEvent;

		/// <summary>
		///     Raise a custom event
		/// </summary>
		/// <param name="type"></param>
		/// <param name="entityGuid"></param>
		/// <param name="json"></param>
		/// <param name="groupId"></param>
		private void RaiseEvent(Lantedor.ITS.Common.ITSCommon.CustomEvents type, Guid entityGuid, string json,
			Guid groupId)
		{
			Logger.Debug($"Starting RaiseEvent {type}");

			// The explicit cast throws InvalidCastException if BuildEvent returns any other event
			// type.
			Lantedor.Sdk.Events.CustomEventInstance instance = (CustomEventInstance) m_engine.ActionManager.BuildEvent(
				Lantedor.Sdk.EventType.CustomEvent,
				entityGuid);

			// Uses the enum's numeric value, which is the same id SubscribeEvents registers
			// through AddCustomEvent, so raised instances match their definitions.
			instance.Id = new CustomEventId((int) type);
			instance.GroupId = groupId;
			instance.Message = json;

			Logger.Debug(
				$"Raising event {type}:\n {json}");

			m_engine.ActionManager.RaiseEvent(instance);
			RaisedCustomEvent?.Invoke(entityGuid, instance);
		}

		#region Public Methods

		/// <summary>
		///     Raise the status changed event
		/// </summary>
		/// <param name="msgChanged"></param>
		/// <param name="entityGuid"></param>
		/// <param name="dmsInfo"></param>
		/// <param name="initiatedBy"></param>
		public void RaiseStatusChangedEvent(bool msgChanged, Guid entityGuid, Dms.DMSInfo dmsInfo,
			UserInfo initiatedBy)
		{
			// Checked outside the try, so a null dmsInfo still reaches the caller as an exception;
			// every later failure is only logged.
			if (dmsInfo == null) throw new ArgumentNullException(nameof(dmsInfo));

			try
			{
				// Entity state is written only when the Guid resolves to a CustomEntity; the event
				// below is raised in either case.
				if (m_engine.GetEntity(entityGuid) is CustomEntity ent)
				{
					// Do quick parse to find the used drawing numbers
					var msg = dmsInfo.Status.Msg.Multi;
					// The listener records which graphic numbers the MULTI text references, and
					// only those stored graphics are kept. For example, if it reports 1 and 3 as
					// used and stored graphics are 1, 2 and 3, then graphics 1 and 3 are kept.
					var listener = new Multi.Util.GraphicsInUseListener();
					var parse = new DMSComms.MULTI.MultiParser {Listeners = {listener}};
					parse.Parse(msg);

					var msgFonts = new List<DMSComms.Graphics.DMSGraphics>();
					foreach (var g in dmsInfo.StoredGraphics)
						if (listener.IsGraphicUsed(g.Number))
							msgFonts.Add(g);

					// Assign the font
					if (!dmsInfo.Status.Msg.IsBlank())
						dmsInfo.Status.MsgData.MsgFont = dmsInfo.Font;
					else
						dmsInfo.Status.MsgData.MsgFont = new DMSComms.Font();
					dmsInfo.Status.MsgData.MsgGraphics = msgFonts;

					// Store the status on the entity
					var state = SerializationHelper.Serialize(dmsInfo.Status);
					// State is serialized first so the queued lambda captures a fixed string; the
					// assignment to ent.State runs later on the engine's update queue.
					m_engine.QueueUpdate(() => { ent.State = state; });
				}

				var jsonTemp = SerializationHelper.Serialize(new Payloads.DmsStatusChangedEventPayload
				{
					EntityGuid = entityGuid,
					HasMsgChanged = msgChanged,
					Status = dmsInfo.Status,
					InitiatedBy = initiatedBy
				});

				RaiseEvent(Lantedor.ITS.Common.ITSCommon.CustomEvents.DMSStatusChanged, entityGuid, jsonTemp,
					CustomEventConstants.DMSStatusChangedGroupId);
			}
			catch (Exception e)
			{
				// Any exception, including a failure to raise the event, is logged at Warn and not
				// rethrown, so callers never see it.
				Logger.Warn("Unable to raise event", e);
			}
		}

		public void RaiseMessageDiscrepancyEvent(DMSComms.DMSMessage msgOnSign, DMSComms.DMSMessage expectedMessage,
			Guid entityGuid, UserInfo initiatedBy)
		{
			// Unlike the status method, there is no try block here, so serialization or raise
			// failures propagate to the caller.
			var jsonTemp = SerializationHelper.Serialize(new Payloads.DmsMessageDiscrepancyEventPayload()
			{
				EntityGuid = entityGuid,
				MsgOnSign = msgOnSign,
				ExpectedMsg = expectedMessage,
				InitiatedBy = initiatedBy
			});

			RaiseEvent(Lantedor.ITS.Common.ITSCommon.CustomEvents.DMSMessageDiscrepancy, entityGuid, jsonTemp,
				CustomEventConstants.DMSMessageDiscrepancyGroupId);
		}

		/// <summary>
		///     Raise the config changed event
		/// </summary>
		/// <param name="entityGuid"></param>
		/// <param name="dmsInfo"></param>
		public void RaiseConfigChangedEvent(Guid entityGuid, Dms.DMSInfo dmsInfo)
		{
			if (dmsInfo == null) throw new ArgumentNullException(nameof(dmsInfo));

			if (m_engine.GetEntity(entityGuid) is CustomEntity ent)
			{
				// The config is serialized and written to the entity's Xml property through a
				// queued update; there is no exception handling here, so failures propagate.
				var jsonTemp = SerializationHelper.Serialize(dmsInfo.Config);
				m_engine.QueueUpdate(() => { ent.Xml = jsonTemp; });
			}

			var json = SerializationHelper.Serialize(new Payloads.DmsConfigChangedEventPayload
			{
				EntityGuid = entityGuid,
				Info = dmsInfo
			});
			RaiseEvent(Lantedor.ITS.Common.ITSCommon.CustomEvents.DMSConfigurationChanged, entityGuid, json,
				CustomEventConstants.DMSConfigChangedGroupId);
		}

		/// <summary>
		///     Raise a command failure event
		/// </summary>
		/// <param name="entityGuid"></param>
		/// <param name="dateTime"></param>
		/// <param name="msg"></param>
		public void RaiseCmdFailureEvent(Guid entityGuid, DateTime dateTime, string msg)
		{
			// msg goes out unchanged as the event message, with no payload wrapper.
			RaiseEvent(Lantedor.ITS.Common.ITSCommon.CustomEvents.DMSCommandFailed, entityGuid, msg,
				CustomEventConstants.DMSCmdFailedGroupId);
		}

		/// <summary>
		///     Raise the update sign library event
		/// </summary>
		/// <param name="entityGuid"></param>
		/// <param name="msgs"></param>
		/// <param name="userGuid"></param>
		public void RaiseUpdateSignLibraryEvent(Guid entityGuid, IEnumerable<Dms.DMSLibraryMsg> msgs, Guid userGuid)
		{
			var json = SerializationHelper.Serialize(new Payloads.DmsUpdateSignLibraryEventPayload()
			{
				Library = msgs,
				EntityGuid = entityGuid,
				UserGuid = userGuid
			});
			RaiseEvent(Lantedor.ITS.Common.ITSCommon.CustomEvents.DMSUpdateSignLibrary, entityGuid, json,
				CustomEventConstants.DMSUpdateSignLibraryGroupId);
		}

		#endregion Public Methods

		#region Private Methods

		/// <summary>
		/// Ids already present in the CustomEventService are skipped, so repeated calls add no
		/// duplicates; new definitions are bound to the CustomEntity type.
		/// </summary>
		private void AddCustomEvent(int id, string name)
		{
			var sysConfig = m_engine.GetEntity(SystemConfiguration.SystemConfigurationGuid) as SystemConfiguration;

			if (sysConfig.CustomEventService.Contains(id)) return;

			var builder = sysConfig.CustomEventService.CreateCustomEventBuilder();
			builder.SetId(id);
			builder.SetName(name);
			builder.SetEntityType(EntityType.CustomEntity);
			var eventConfig = builder.Build();

			sysConfig.CustomEventService.Add(eventConfig);
		}

		#endregion Private Methods

		#region Public Methods

		/// <summary>
		///     Add the Custom Event configurations
		/// </summary>
		public void SubscribeEvents()
		{
			// All seven registrations share one transaction; any exception rolls all of them back
			// and is swallowed without logging.
			m_engine.TransactionManager.CreateTransaction();
			try
			{
				AddCustomEvent((int) Lantedor.ITS.Common.ITSCommon.CustomEvents.DMSStatusChanged,
					Properties.Resources.STE_EVENT_DMS_STATUS_CHANGED);

				AddCustomEvent((int) Lantedor.ITS.Common.ITSCommon.CustomEvents.DMSConfigurationChanged,
					Properties.Resources.STE_EVENT_DMS_CONFIGURATION_CHANGED);

				AddCustomEvent((int) Lantedor.ITS.Common.ITSCommon.CustomEvents.DMSCommandFailed,
					Properties.Resources.STE_EVENT_DMS_COMMAND_FAILURE);

				AddCustomEvent((int) Lantedor.ITS.Common.ITSCommon.CustomEvents.DMSUpdateSignLibrary,
					Properties.Resources.STE_EVENT_DMS_UPDATE_SIGN_LIBRARY);

				AddCustomEvent((int) Lantedor.ITS.Common.ITSCommon.CustomEvents.DMSTagTrigger,
					Properties.Resources.STE_EVENT_DMS_TAG_TRIGGER);

				AddCustomEvent((int) Lantedor.ITS.Common.ITSCommon.CustomEvents.DMSMessageDiscrepancy,
					Properties.Resources.STE_EVENT_DMS_MESSAGE_DISCREPANCY);

				AddCustomEvent((int) Lantedor.ITS.Common.ITSCommon.CustomEvents.DMSSimpleText,
					Properties.Resources.STE_EVENT_DMS_SIMPLE_TEXT);

				m_engine.TransactionManager.CommitTransaction();
			}
			catch (Exception)
			{
				m_engine.TransactionManager.RollbackTransaction();
			}

			// Runs after the transaction, even when it rolled back; wasCreated reports whether the
			// event type was new.
			EventUtil.CreateEventIfNeeded(m_engine, "Dms pixel tests completed event", out var eventType,
				out var wasCreated);
			if (wasCreated)
				Logger.Debug($"Created event type {"Dms pixel tests completed event"} with id {eventType}");
		}

		/// <summary>
		///     Raise an event of the specified type
		///     Design - Events always have the same payload name
		///     the contents of payload is different
		/// </summary>
		/// <param name="entityGuid">The entity this event is for</param>
		/// <param name="eventName"></param>
		/// <param name="payloadStr">The payload, formatted for the alarm message</param>
		public void RaiseEvent(Guid entityGuid, string eventName, string payloadStr)
		{
			// Name-based path through EventUtil; unlike the typed methods, it does not fire
			// RaisedCustomEvent.
			if (m_engine == null)
			{
				Logger.Error("Attempting to raise an event, but the engine is null?");
				return;
			}

			EventUtil.RaiseEvent(m_engine, entityGuid, eventName, payloadStr);
		}

		#endregion Public Methods
	}
}

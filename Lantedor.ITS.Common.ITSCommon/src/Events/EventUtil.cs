/*
 * Looks up, creates and raises named custom events through the engine's system configuration
 * entity. Each method first fetches the SystemConfiguration entity by its Guid and then its
 * CustomEventService, and returns early with an error log when either is null. CreateEventIfNeeded
 * finds an event by name or adds it and gives back its numeric Id; RaiseEvent builds a custom
 * event instance for an entity and hands it to the action manager; GetCustomEventId only reads the
 * Id. CreateEventIfNeeded and RaiseEvent log and swallow every exception, so their callers learn
 * of failure only through the return value or the log.
 */
using Lantedor.Sdk;
using Lantedor.Sdk.Entities;
using Lantedor.Sdk.Entities.CustomEvents;
using Lantedor.Sdk.Events;
using Lantedor.Sdk.Diagnostics.Logging.Core;
using System;

namespace Lantedor.ITS.Common.ITSCommon.Events
{
    public static class EventUtil
    {
        private static Logger _logger = Logger.CreateClassLogger(typeof(EventUtil));

        /// <summary>
        /// Returns true when the event was found or added. On any failure eventId stays -1 and
        /// created stays false, so callers must check the return value before using eventId.
        /// </summary>
        public static bool CreateEventIfNeeded(IEngine engine, string eventName, out int eventId, out bool created)
        {
            bool foundEvent = false;
            eventId = -1;
            created = false;

            try
            {
                var system = (SystemConfiguration)engine.GetEntity(SystemConfiguration.SystemConfigurationGuid);
                if (system == null)
                {
                    _logger.TraceError($"Error getting or creating event '{eventName}': System configuration not found.");
                    return false;
                }

                var eventService = system.CustomEventService;
                if (eventService == null)
                {
                    _logger.TraceError($"Error getting or creating event '{eventName}': Custom event service not found.");
                    return false;
                }

                // If this call succeeds, it means the event already exists
                // If not, a CustomEventNotFoundException exception will be thrown
                try
                {
                    var customEvent = eventService.GetCustomEvent(eventName);

                    _logger.TraceDebug($"Found custom event '{eventName}', Id = {customEvent.Id}");
                    foundEvent = true;
                    created = false;
                    eventId = customEvent.Id;
                }
                catch (Exception eventFindEx)
                {
                    // Any exception from GetCustomEvent, not only a not-found one, leads here and
                    // starts an attempt to add the event.
                    _logger.TraceDebug($"Custom event '{eventName}' not found. Creating it. (Exception: {eventFindEx.Message})");

                    var newEventBuilder = eventService.CreateCustomEventBuilder();
                    newEventBuilder.SetEntityType(EntityType.CustomEvent);
                    newEventBuilder.SetName(eventName);
                    var gpsEvent = newEventBuilder.Build();

                    // When Add returns a result without Success, foundEvent stays false and
                    // eventId stays -1; an exception thrown by Add instead goes to the outer
                    // catch.
                    var result = eventService.Add(gpsEvent);
                    if (result.Success)
                    {
                        foundEvent = true;
                        created = true;
                        eventId = result.Id;
                        _logger.TraceDebug($"Created custom event '{eventName}', Id = {result.Id}");
                    }
                    else
                    {
                        _logger.TraceError($"Failed to create custom event '{eventName}', Add returned false.");
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.TraceError(ex, $"Error getting or creating event '{eventName}'");
            }

            return foundEvent;
        }

        /// <summary>
        /// Only looks the event up by name and never creates it, so the event must already exist,
        /// for example through CreateEventIfNeeded, or the call just logs an error.
        /// </summary>
        public static void RaiseEvent(IEngine engine, Guid entityGuid, string eventName, string message)
        {
            try
            {
                var system = (SystemConfiguration)engine.GetEntity(SystemConfiguration.SystemConfigurationGuid);
                if (system == null)
                {
                    _logger.TraceError($"Could not raise event '{eventName}' with message '{message}' because the SystemConfiguration could not be found.");
                    return;
                }

                var eventService = system.CustomEventService;
                if (eventService == null)
                {
                    _logger.TraceError($"Could not raise event '{eventName}' with message '{message}' because the CustomEventService could not be found.");
                    return;
                }

                var ev = eventService.GetCustomEvent(eventName);
                if (ev == null)
                {
                    _logger.TraceError($"Could not raise event '{eventName}' with message '{message}' because a custom event with name '{eventName}' could not be found.");
                    return;
                }

                _logger.TraceDebug($"Raising event '{eventName}' with Message '{message}'");

                // The numeric Id copied from the definition ties this instance to the named event,
                // and entityGuid names the entity the event is raised for.
                var gpsEvent = (CustomEventInstance)engine.ActionManager.BuildEvent(EventType.CustomEvent, entityGuid);
                gpsEvent.Id = new CustomEventId(ev.Id);
                gpsEvent.Message = message;
                engine.ActionManager.RaiseEvent((Event)gpsEvent);
            }
            catch (Exception ex)
            {
                _logger.TraceError(ex, $"Error raising event '{eventName}' with message '{message}'.");
            }
        }

        /// <summary>
        /// Unlike the other two methods, the entity and service lookups here sit outside the try,
        /// so an exception from GetEntity reaches the caller. Only a failing GetCustomEvent is
        /// caught, which leaves eventId at -1 and returns false.
        /// </summary>
        public static bool GetCustomEventId(IEngine engine, string eventName, out int eventId)
        {
            var success = false;
            eventId = -1;

            var system = (SystemConfiguration)engine.GetEntity(SystemConfiguration.SystemConfigurationGuid);
            if (system == null)
            {
                _logger.TraceError($"Error getting custom event id for {eventName}: System configuration not found.");
                return false;
            }

            var eventService = system.CustomEventService;
            if (eventService == null)
            {
                _logger.TraceError($"Error getting custom event id for {eventName}: Custom event service not found.");
                return false;
            }

            try
            {
                var customEvent = eventService.GetCustomEvent(eventName);
                eventId = customEvent.Id;
                success = true;
                _logger.TraceDebug($"{eventName} ID = {eventId}");
            }
            catch (Exception ex)
            {
                _logger.TraceError(ex, $"Error finding custom event id for {eventName}.");
            }

            return success;
        }
    }
}

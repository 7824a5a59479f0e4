namespace Lantedor.ITS.DMS.Common.CustomEvents
{
    using Lantedor.ITS.DMS.Common.Dms;
    using Lantedor.Sdk.Events;
    using System;
    using System.Collections.Generic;
    using DMSComms;

    /// <summary>
    /// Publishes CustomEventInstance values through one event. Its raise methods cover command
    /// failures, configuration and status changes, library updates and message discrepancies, plus
    /// a generic RaiseEvent that takes a name and a payload string. SubscribeEvents is a separate
    /// explicit call.
    /// </summary>
    public interface ICustomEventsManager
    {
        event EventHandler<CustomEventInstance> RaisedCustomEvent;

        void RaiseCmdFailureEvent(Guid entityGuid, DateTime dateTime, string msg);

        void RaiseConfigChangedEvent(Guid entityGuid, DMSInfo dmsInfo);

        /// <summary>
        /// msgChanged is passed apart from the DMSInfo, so the caller decides whether the message
        /// changed.
        /// </summary>
        void RaiseStatusChangedEvent(bool msgChanged, Guid entityGuid, DMSInfo dmsInfo, UserInfo initiatedBy);

        void RaiseUpdateSignLibraryEvent(Guid entityGuid, IEnumerable<DMSLibraryMsg> msgs, Guid userGuid);

        void SubscribeEvents();

        void RaiseMessageDiscrepancyEvent(DMSMessage msgOnSign, DMSMessage expectedMessage, Guid entityGuid, UserInfo initiatedBy);

        void RaiseEvent(Guid entityGuid, string eventName, string payloadStr);
    }
}

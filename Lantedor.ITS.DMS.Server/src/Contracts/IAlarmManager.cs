/*
 * Contract for raising hardware alarms for a sign and blacklist alarms for a message tied to an
 * entity Guid, configured from PluginConfiguration.
 */
using System;

using DMSComms;

using Lantedor.ITS.DMS.Common;

namespace Lantedor.ITS.DMS.Server.Contracts
{
    public interface IAlarmManager
    {
        void UpdateConfiguration(PluginConfiguration pluginConfiguration);

        void RaiseHardwareAlarm(DMS sign, string alarmText);

        void RaiseBlackListedAlarm(DMSMessage msg, Guid entityGuid);
    }
}

using System;
using Lantedor.ITS.DMS.Client.Contents;
using Lantedor.ITS.DMS.Common.Dms;
using Lantedor.Sdk.Workspace;
using Lantedor.Sdk.Workspace.Pages.Contents;

namespace Lantedor.ITS.DMS.Client.ContentGroups
{
    /// <summary>
    /// Tile content for one sign. A group built from a message-history report row carries that
    /// row's logged message; actions and widgets are not offered on it.
    /// </summary>
    public class DMSContentGroup : ContentGroup
    {
        public DMSContentGroup(Guid dmsGuid, DMSInfo dmsInfo)
            : this(dmsGuid, dmsInfo, Tuple.Create(false, (MessageLogContent)null))
        {
        }

        /// <summary>
        /// report tells whether the group comes from a report row, and gives that row's content.
        /// </summary>
        public DMSContentGroup(Guid dmsGuid, DMSInfo dmsInfo, Tuple<bool, MessageLogContent> report)
        {
            DMSGuid = dmsGuid;
            DMSInfo = dmsInfo;
            IsReport = report?.Item1 ?? false;
            MessageLog = report?.Item2;
        }

        public Guid DMSGuid { get; }

        public DMSInfo DMSInfo { get; }

        public bool IsReport { get; }

        /// <summary>
        /// The logged message of a report row; null for a live sign.
        /// </summary>
        public MessageLogContent MessageLog { get; }

        /// <summary>
        /// The report row's content joins the group once it has the workspace.
        /// </summary>
        public override void Initialize(Workspace workspace)
        {
            base.Initialize(workspace);

            if (MessageLog != null && !Contents.Contains(MessageLog))
            {
                MessageLog.Initialize(workspace);
                Contents.Add(MessageLog);
            }
        }
    }
}

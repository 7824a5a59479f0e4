/*
 * Builds the workspace content group for a DMS entity. It reads the entity id from the context
 * fields, loads the custom entity, and deserializes its configuration and status XML into a
 * DMSInfo, which it wraps with a graphic message content. When the context marks a report row, the
 * logged message is set up on the DMSInfo before the group is created. Any missing piece makes the
 * builder return null.
 */
using System;
using System.Windows;
using ITSCommon.Serialization;
using Lantedor.ITS.DMS.Client.ContentGroups;
using Lantedor.ITS.DMS.Client.Contents;
using Lantedor.ITS.DMS.Common;
using Lantedor.ITS.DMS.Common.Dms;
using Lantedor.Sdk.Entities;
using Lantedor.Sdk.Workspace.Components.ContentBuilder;
using Lantedor.Sdk.Workspace.Pages.Contents;
using Constants = Lantedor.ITS.DMS.Common.Constants;
using System.Drawing;

namespace Lantedor.ITS.DMS.Client.ContentBuilders
{
    public sealed class DMSContentBuilder : ContentBuilder
    {
        public override string Name => "ITS DMS ContentBuilder";
        public override int Priority => 20;
        public override Guid UniqueId => new Guid("ab6f5fe1-c6a0-4277-8b97-1699a6b71ddd");

        public override ContentGroup BuildContentGroup(ContentBuilderContext context)
        {
            if (context == null)
                throw new ArgumentNullException(nameof(context));

            // A missing Id field yields Guid.Empty, which is rejected below.
            Guid entityGuid = context.Fields.GetValueOrDefault("Id", Guid.Empty);
            // A context carrying only the Id field (Count of 1) has no row data, so nothing is
            // built.
            if (entityGuid == Guid.Empty || context.Fields.Count <= 1)
                return null;
            // Entities that are absent or are not custom entities stop here.
            if (!(Workspace.Sdk.GetEntity(entityGuid) is CustomEntity entity))
                return null;

            // Only custom entities of the DMS type go on.
            if (entity?.CustomEntityType != Constants.DmsEntityTypeIdentifier)
                return null;

            var dmsInfo = new DMSInfo(entity.Guid, entity.Name)
            {
                Config = SerializationHelper.Deserialize<DMSConfiguration>(entity.Xml),
                Status = SerializationHelper.Deserialize<DMSStatus>(entity.State)
            };
            var msgData = dmsInfo.Status.MsgData;

            // Without message data there is nothing to render, so no group is built.
            if (msgData == null)
                return null;

            dmsInfo.Font = msgData.MsgFont;
            // Cleared first so that the stored graphics are only those of the current message
            // data.
            dmsInfo.StoredGraphics.Clear();
            dmsInfo.StoredGraphics.AddRange(msgData.MsgGraphics);

            // Runs before the group is created, so the logged message is already passed to
            // dmsInfo.MsgReportSetup when the group receives dmsInfo.
            var isReport = ReportContentSetUp(dmsInfo, context);
            var contentGroup = new DMSContentGroup(entityGuid, dmsInfo, isReport);
            contentGroup.Initialize(Workspace);
            contentGroup.Title = entity.Name;
            contentGroup.Icon = entity.GetIcon(false);
            var graphicMsgContent = new GraphicMsgContent(contentGroup);
            graphicMsgContent.Initialize(Workspace);
            contentGroup.Contents.Add(graphicMsgContent);
            return contentGroup;
        }

        /// <summary>
        /// Returns the IsReport flag (false when the field is absent) together with the log
        /// content, which stays null unless the flag is set.
        /// </summary>
        private static Tuple<bool, MessageLogContent> ReportContentSetUp(DMSInfo dmsInfo, ContentBuilderContext context)
        {
            bool isReport = context.Fields.GetValueOrDefault("IsReport", false);
            MessageLogContent messageLogContent = null;
            if (isReport)
            {
                messageLogContent = new MessageLogContent(context, dmsInfo);
                dmsInfo.MsgReportSetup(messageLogContent.Msg);
            }
            return Tuple.Create(isReport, messageLogContent);
        }

        /// <summary>
        /// Single contents are not built here; only whole groups are.
        /// </summary>
        public override Lantedor.Sdk.Workspace.Pages.Contents.Content BuildContent(ContentBuilderContext context)
        {
            return null;
        }
    }
}

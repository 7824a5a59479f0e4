/*
 * Builds one report row from its field dictionary. Each field falls back to a default (0,
 * DateTime.MinValue, empty text or false) when the row lacks it, so a partial row still yields
 * content. The DMSMessage is rebuilt from the MultiMsg text, the Beacons flag and the initiator.
 */
using System;
using System.Collections.Generic;
using DMSComms;
using ITSCommon.Serialization;
using Lantedor.ITS.DMS.Common;
using Lantedor.ITS.DMS.Common.Dms;
using Lantedor.Sdk.Workspace.Components.ContentBuilder;
using Lantedor.Sdk.Workspace.Pages.Contents;

namespace Lantedor.ITS.DMS.Client.Contents
{
    /// <summary>
    /// One row of the message-history report: the message a sign was given, when and by whom.
    /// </summary>
    public class MessageLogContent : Content
    {
        public MessageLogContent(ContentBuilderContext context, DMSInfo dmsInfo)
        {
            // A null context is refused. A null dmsInfo is allowed and leaves Title null.
            if (context == null)
                throw new ArgumentNullException(nameof(context));

            SignInfo = dmsInfo;
            LogId = context.Fields.GetValueOrDefault(Fields.LogId, 0);
            Timestamp = context.Fields.GetValueOrDefault(Fields.Timestamp, DateTime.MinValue);
            Initiator = context.Fields.GetValueOrDefault(Fields.Initiator, string.Empty);
            PlainText = context.Fields.GetValueOrDefault(Fields.PlainMsg, string.Empty);
            Msg = new DMSMessage(context.Fields.GetValueOrDefault(Fields.MultiMsg, string.Empty),
                context.Fields.GetValueOrDefault(Fields.Beacons, false), Initiator);

            // The row holds the page ids as serialized text.
            var pageImageIds = context.Fields.GetValueOrDefault(Fields.PageImageIds, string.Empty);
            // An empty field skips deserializing. A null result keeps the empty default list, so
            // PageImageIds is never null.
            if (!string.IsNullOrEmpty(pageImageIds))
            {
                PageImageIds = SerializationHelper.Deserialize<List<int>>(pageImageIds) ?? PageImageIds;
            }

            Title = dmsInfo?.Name;
        }

        public DMSInfo SignInfo { get; }

        public int LogId { get; }

        public DMSMessage Msg { get; }

        public string PlainText { get; }

        public DateTime Timestamp { get; }

        public string Initiator { get; }

        /// <summary>
        /// Initialized before the constructor body runs, so a row with no stored ids gets this
        /// empty list.
        /// </summary>
        public List<int> PageImageIds { get; } = new List<int>();
    }
}

using System;
using System.Collections.Generic;
using DMSComms.Contracts;
using DMSComms.Graphics;
using Lantedor.ITS.DMS.Client.Composition;
using Lantedor.ITS.DMS.Client.ContentGroups;
using Lantedor.ITS.DMS.Client.Contracts;
using Lantedor.ITS.DMS.Client.Helpers;
using Lantedor.ITS.DMS.Common.Dms;
using Lantedor.ITS.DMS.Common.Helpers;
using Lantedor.Sdk.Diagnostics.Logging.Core;
using Lantedor.Sdk.Workspace.Pages.Contents;

namespace Lantedor.ITS.DMS.Client.Contents
{
    /// <summary>
    /// The picture of a sign's message in a tile: the pages of the message its group's sign
    /// information holds (the live message, or the logged one of a report row).
    /// </summary>
    public class GraphicMsgContent : Content
    {
        private static readonly Logger m_logger = Logger.CreateClassLogger(typeof(GraphicMsgContent));

        private readonly DMSContentGroup m_group;

        private IFontProvider m_fontProvider;

        private DMSStatus m_drawnStatus;

        private DMSConfiguration m_drawnConfig;

        public GraphicMsgContent(DMSContentGroup group)
        {
            m_group = group ?? throw new ArgumentNullException(nameof(group));
            Title = group.Title;
            Icon = group.Icon;
        }

        public Guid SignId => m_group.DMSGuid;

        public DMSInfo SignInfo => m_group.DMSInfo;

        public bool IsReport => m_group.IsReport;

        /// <summary>
        /// The pages as last drawn; empty until UpdateMsg has drawn them.
        /// </summary>
        public IList<PageImage> Pages { get; private set; } = new List<PageImage>();

        /// <summary>
        /// Draws the pages again when the sign's status or configuration was replaced since they
        /// were last drawn. True when the pages changed.
        /// </summary>
        public bool UpdateMsg()
        {
            var status = SignInfo?.Status;
            var config = SignInfo?.Config;
            if (status?.Msg == null || config == null)
            {
                return false;
            }

            if (ReferenceEquals(status, m_drawnStatus) && ReferenceEquals(config, m_drawnConfig))
            {
                return false;
            }

            try
            {
                if (m_fontProvider == null)
                {
                    m_fontProvider = FontHelper.CreateFontProvider(SignInfo, IoC.GetInstance<IDMSControlService>());
                }

                Pages = new List<PageImage>(ImageHelper.CreatePageImagesFromMessage(status.Msg, SignInfo, m_fontProvider));
                m_drawnStatus = status;
                m_drawnConfig = config;
                return true;
            }
            catch (Exception e)
            {
                m_logger.TraceError(e, $"Cannot draw the message of sign {SignId}");
                return false;
            }
        }
    }
}

/*
 * Defines the DMS message history report page and its descriptor. The page lists the columns each
 * result row carries and restricts the report to the DMS entity type. It shows entity and
 * time-range filters beside its own message filter and orders rows newest first. Its saved state
 * is the custom filter's text, turned into bytes and back with the system default encoding. The
 * descriptor gives the report its name, icons, type and category, and keeps it from running
 * offline.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using Lantedor.ITS.DMS.Client.Properties;
using Lantedor.ITS.DMS.Common;
using Lantedor.Sdk;
using Lantedor.Sdk.Workspace.Pages;

namespace Lantedor.ITS.DMS.Client.Reports
{
    /// <summary>
    /// Links this page to the descriptor below, which supplies its name, icons and type.
    /// </summary>
    [Page(typeof(DmsMessageHistoryReportDescriptor))]
    public class DmsMessageHistoryReport : ReportPage
    {
        /// <summary>
        /// Created on first use, whether by the filter panel or by saving or loading the page, so
        /// all of them share one filter instance.
        /// </summary>
        private readonly Lazy<DmsMessageHistoryReportFilter> m_reportFilter = new Lazy<DmsMessageHistoryReportFilter>();

        /// <summary>
        /// Used for Designer and Tabs (The fields used to group the Report)
        /// </summary>
        public override List<ReportField> Fields
        {
            get
            {
                // A new list is built on each read. Hidden fields such as LogId, PlainMultiMsg,
                // IsReport and PageImageIds stay in the row data without being shown as columns;
                // DMSContentBuilder reads the Id and IsReport fields from that data.
                return new List<ReportField>
                {
                    new ReportField
                    {
                        Type = ReportFieldType.Guid,
                        Name = "LogId",
                        DisplayName = Resources.STE_LABEL_LOG_ID,
                        IsVisible = false
                    },
                    new ReportField
                    {
                        Type = ReportFieldType.Entity,
                        Name = "Id",
                        DisplayName = Resources.STE_LABEL_DMS,
                        IsSource = true
                    },
                    new ReportField
                    {
                        Type = ReportFieldType.Text,
                        Name = "Msg",
                        DisplayName = Resources.STE_LABEL_MESSAGE
                    },
                    new ReportField
                    {
                        Type = ReportFieldType.DateTime,
                        Name = "Timestamp",
                        DisplayName = Resources.STE_LABEL_TIMESTAMP,
                        IsSource = true
                    },
                    new ReportField
                    {
                        Type = ReportFieldType.Text,
                        Name = "Initiator",
                        DisplayName = Resources.STE_LABEL_INITIATOR
                    },
                    new ReportField
                    {
                        Type = ReportFieldType.Int,
                        Name = "Beacons",
                        DisplayName = Resources.STE_LABEL_BEACONS
                    },
                    new ReportField
                    {
                        Type = ReportFieldType.Text,
                        Name = "PlainMultiMsg",
                        DisplayName = Resources.STE_LABEL_MULTI_MSG,
                        IsVisible = false
                    },
                    new ReportField
                    {
                        Type = ReportFieldType.Int,
                        Name = "IsReport",
                        DisplayName = Resources.STE_LABEL_IS_REPORT,
                        IsVisible = false
                    },
                    new ReportField
                    {
                        Type = ReportFieldType.Text,
                        Name = "PageImageIds",
                        IsVisible = false
                    }
                };
            }
        }

        protected override ReportFilter CustomFilter => m_reportFilter.Value;

        protected override bool DisplayEntityFilter => true;
        
        protected override bool DisplayTimeRangeFilter => true;

        protected override List<EntityType> EntityTypes
        {
            // Restricts the report to the DMS entity type.
            get { return new List<EntityType> { Constants.DmsInfoEntityType }; }
        }

        protected override void Deserialize(byte[] data)
        {
            // Decodes with the same default encoding that Serialize uses, so a saved filter reads
            // back unchanged on a machine with the same code page.
            m_reportFilter.Value.FilterDataProxy = Encoding.Default.GetString(data);
        }

        protected override byte[] Serialize()
        {
            return Encoding.Default.GetBytes(m_reportFilter.Value.FilterDataProxy);
        }

        /// <summary>
        /// Newest messages come first.
        /// </summary>
        protected override SortDescriptionCollection CustomSortDescriptionCollection => new SortDescriptionCollection
        {
            new SortDescription("Timestamp", ListSortDirection.Descending)
        };
    }

    public class DmsMessageHistoryReportDescriptor : PageDescriptor
    {
        /// <summary>
        /// Loaded once per type from the assembly's resources through pack URIs and shared by every
        /// descriptor instance.
        /// </summary>
        private static readonly BitmapImage ReportThumbnail = new BitmapImage(new Uri("pack://application:,,,/Lantedor.ITS.DMS.Client;Component/Resources/dms-large.png", UriKind.RelativeOrAbsolute));
        private static readonly BitmapImage ReportIcon = new BitmapImage(new Uri("pack://application:,,,/Lantedor.ITS.DMS.Client;Component/Resources/dms-small.png", UriKind.RelativeOrAbsolute));
        public override ImageSource Thumbnail => ReportThumbnail;

        public override ImageSource Icon => ReportIcon;

        public override bool AllowOfflineExecution => false;

        public override string Name => Resources.STE_TITLE_DMS_MESSAGE_REPORT;

        public override Guid Type => Constants.DmsMessageHistoryReportType;

        public override Guid CategoryId => new Guid("{789E8929-5211-47bc-B834-2F27513D332C}");
    }
}

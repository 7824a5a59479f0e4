using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ITSCommon.Serialization;
using Lantedor.ITS.DMS.Client.Properties;
using Lantedor.ITS.DMS.Client.Utils;
using Lantedor.ITS.DMS.Common;
using Lantedor.ITS.DMS.Common.Dms;
using Lantedor.Sdk;
using Lantedor.Sdk.Diagnostics.Logging.Core;
using Lantedor.Sdk.Entities;
using Lantedor.Sdk.Workspace.Pages;

namespace Lantedor.ITS.DMS.Client.ConfigPages
{
    /// <summary>
    /// Config page of a sign's location text and the direction of travel it faces, kept in the
    /// sign's configuration XML.
    /// </summary>
    public sealed class DMSLocationConfigPage : ConfigPage
    {
        private static readonly Logger m_logger = Logger.CreateClassLogger(typeof(DMSLocationConfigPage));
        private Guid m_dmsGuid;
        private string m_location = string.Empty;
        private DMSDirection m_direction;

        protected override string Name => Resources.STE_TITLE_LOCATION;

        protected override EntityType EntityType => EntityType.CustomEntity;

        protected override ImageSource Image => new BitmapImage(new Uri("pack://application:,,,/Lantedor.ITS.DMS.Client;Component/Resources/dms-small.png"));

        protected override Guid Entity
        {
            set
            {
                var entity = Workspace.Sdk.GetEntity(value) as CustomEntity;
                IsVisible = entity != null && entity.CustomEntityType == Constants.DmsEntityTypeIdentifier;
                if (IsVisible)
                    m_dmsGuid = value;
            }
        }

        /// <summary>
        /// Each direction with the text it is shown as.
        /// </summary>
        public List<KeyValuePair<DMSDirection, string>> Directions { get; } = Enum.GetValues(typeof(DMSDirection)).Cast<DMSDirection>()
            .Select(d => new KeyValuePair<DMSDirection, string>(d, EnumToString.Format(d))).ToList();

        public string Location
        {
            get { return m_location; }
            set
            {
                if (value == m_location)
                    return;
                m_location = value;
                IsDirty = true;
                OnPropertyChanged(nameof(Location));
            }
        }

        public DMSDirection Direction
        {
            get { return m_direction; }
            set
            {
                if (value == m_direction)
                    return;
                m_direction = value;
                IsDirty = true;
                OnPropertyChanged(nameof(Direction));
            }
        }

        protected override void Initialize()
        {
            View = new DMSLocationConfigPageView { DataContext = this };
        }

        protected override void Refresh()
        {
            var entity = Workspace.Sdk.GetEntity(m_dmsGuid) as CustomEntity;
            if (entity == null)
            {
                m_logger.TraceError("Cannot get custom entity in Refresh");
                return;
            }

            var config = string.IsNullOrEmpty(entity.Xml) ? new DMSConfiguration() : SerializationHelper.Deserialize<DMSConfiguration>(entity.Xml);
            m_location = config.Location;
            m_direction = config.Direction;
            IsDirty = false;
            OnPropertyChanged(string.Empty);
        }

        /// <summary>
        /// The stored XML is read again and only the location and direction are overwritten.
        /// </summary>
        protected override void Save()
        {
            var entity = Workspace.Sdk.GetEntity(m_dmsGuid) as CustomEntity;
            if (entity == null)
            {
                m_logger.TraceError("Cannot get custom entity in Save");
                return;
            }

            var config = string.IsNullOrEmpty(entity.Xml) ? new DMSConfiguration() : SerializationHelper.Deserialize<DMSConfiguration>(entity.Xml);
            config.Location = Location;
            config.Direction = Direction;
            Workspace.Sdk.QueueUpdateAndWait(delegate
            {
                entity.Xml = SerializationHelper.Serialize(config);
            });
            IsDirty = false;
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Lantedor.ITS.DMS.Client.Properties;
using Lantedor.ITS.DMS.Client.Utils;
using Lantedor.ITS.DMS.Common.Dms;

namespace Lantedor.ITS.DMS.Client.ConfigPages
{
    /// <summary>
    /// Config page of a sign's location text and the direction of travel it faces, kept in the
    /// sign's configuration XML.
    /// </summary>
    public sealed class DMSLocationConfigPage : DmsEntityConfigPage
    {
        private string m_location = string.Empty;
        private DMSDirection m_direction;

        protected override string Name => Resources.STE_TITLE_LOCATION;

        protected override ImageSource Image => new BitmapImage(new Uri("pack://application:,,,/Lantedor.ITS.DMS.Client;Component/Resources/dms-small.png"));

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
            var config = ReadConfiguration();
            if (config == null)
                return;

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
            SaveConfiguration(config =>
            {
                config.Location = Location;
                config.Direction = Direction;
            });
        }
    }
}

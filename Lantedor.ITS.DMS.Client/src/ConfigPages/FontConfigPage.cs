/*
 * Presents a plugin role's font library as a configuration page. The Entity setter shows the page
 * only for this DMS plugin's roles and remembers the role Guid. Refresh then loads the known fonts
 * and the default font from the IDMSControlService, and Save writes both back. Edits come from the
 * view through UpdateFonts, which replaces the dictionary and marks the page dirty. The dictionary
 * is keyed by font Guid, and each entry's status decides whether the list shows it and what the
 * service is asked to add or remove.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Lantedor.ITS.DMS.Client.Composition;
using Lantedor.ITS.DMS.Client.Contracts;
using Lantedor.ITS.DMS.Client.Properties;
using Lantedor.ITS.DMS.Common;
using Lantedor.ITS.DMS.Common.Dms;
using Lantedor.Sdk;
using Lantedor.Sdk.Diagnostics.Logging.Core;
using Lantedor.Sdk.Entities;
using Lantedor.Sdk.Workspace.Pages;

namespace Lantedor.ITS.DMS.Client.ConfigPages
{
    public sealed class FontConfigPage : ConfigPage
    {
        #region Private members

        private static readonly Logger m_logger = Logger.CreateClassLogger(typeof(FontConfigPage));
        /// <summary>
        /// Set only by the Entity setter; every service call keys on it, so Refresh and Save act on
        /// the plugin role that was last accepted.
        /// </summary>
        private Guid m_pluginGuid;
        private Dictionary<Guid, FontInfo> m_fonts;
        /// <summary>
        /// Stays Guid.Empty until Refresh reads the stored default.
        /// </summary>
        private Guid m_defaultFontGuid = Guid.Empty;
        private readonly IDMSControlService m_service;

        #endregion

        #region Constructor

        public FontConfigPage()
        {
            m_service = IoC.GetInstance<IDMSControlService>();
        }

        #endregion

        #region Public properties

        public Guid PluginGuid => m_pluginGuid;

        /// <summary>
        /// Reassigning marks the page dirty and notifies bindings; Refresh writes m_fonts directly
        /// instead, so a reload does not count as an edit.
        /// </summary>
        public Dictionary<Guid, FontInfo> Fonts
        {
            get => m_fonts;
            private set
            {
                m_fonts = value;
                IsDirty = true;
                OnPropertyChanged();
            }
        }

        #endregion

        protected override void Initialize()
        {
            View = new FontConfigPageView { DataContext = this, WorkSpace = Workspace };
        }

        protected override string Name => Resources.STE_TITLE_FONT_LIST;

        protected override ImageSource Image => new BitmapImage(new Uri("pack://application:,,,/Lantedor.ITS.DMS.Client;Component/Resources/Font.png"));

        protected override EntityType EntityType => EntityType.Role;

        /// <summary>
        /// The page is shown only for a Role of type Plugin whose SubType matches this plugin's
        /// identifier; any other entity, or a Guid that resolves to no Role, hides it and leaves
        /// m_pluginGuid unchanged.
        /// </summary>
        protected override Guid Entity
        {
            set
            {
                if (Workspace.Sdk.GetEntity(value) is Role entity)
                {
                    if (entity.Type == RoleType.Plugin && entity.SubType == Common.Constants.PluginIdentifier)
                    {
                        IsVisible = true;
                        m_pluginGuid = value;

                        if (Workspace.Sdk.GetEntity(m_pluginGuid) as Role == null)
                        {
                            m_logger.TraceError("Plugin role is null");
                        }
                    }
                    else
                    {
                        IsVisible = false;
                    }
                }
                else
                {
                    IsVisible = false;
                }
            }
        }

        /// <summary>
        /// Rebuilt on every read, so each binding gets fresh items whose Tag holds the font Guid;
        /// fonts marked ToDelete stay in Fonts for Save but are left out here.
        /// </summary>
        public List<ListBoxItem> FontLibraryList
        {
            get
            {
                var result = new List<ListBoxItem>();

                if (Fonts != null)
                {
                    result.AddRange(Fonts
                        .Where(entry => entry.Value.Status != InfoStatus.ToDelete)
                        .Select(entry => new ListBoxItem
                        {
                            Content = entry.Value.Name,
                            Tag = entry.Key
                        }));
                }

                return result;
            }
            // The value is ignored; assigning only marks the page dirty and tells bindings to
            // reread the getter.
            private set
            {
                IsDirty = true;
                OnPropertyChanged();
            }
        }

        protected override void Save()
        {
            // The full dictionary is sent, including ToAdd and ToDelete entries, so the service sees
            // every status change; m_fonts must have been loaded by Refresh first.
            m_service.UpdateFontList(m_pluginGuid, m_fonts.Values.ToList());
            m_service.SetDefaultFont(m_pluginGuid, DefaultFontGuid);
        }

        public Guid DefaultFontGuid
        {
            get => m_defaultFontGuid;
            set
            {
                // Re-selecting the current default returns early, so it does not dirty the page;
                // no change notification is raised either way.
                if (m_defaultFontGuid == value)
                    return;

                m_defaultFontGuid = value;
                IsDirty = true;
            }
        }

        private void SetupFonts(IDMSControlService service)
        {
            m_fonts = service.GetKnownFontsDictionaryForPlugin(m_pluginGuid);
        }

        protected override void Refresh()
        {
            // Without a resolvable plugin role nothing is loaded, so Fonts and the default font
            // keep their previous values.
            if (Workspace.Sdk.GetEntity(m_pluginGuid) as Role == null)
            {
                m_logger.TraceError("Plugin role is null");
                return;
            }

            // Fields are written directly rather than through the setters, so loading does not
            // mark the page dirty.
            m_defaultFontGuid = m_service.GetDefaultFontGuid(m_pluginGuid);

            SetupFonts(m_service);

            // An empty property name tells WPF bindings that every property changed, so
            // FontLibraryList is rebuilt from the new dictionary.
            OnPropertyChanged(string.Empty);
        }

        public void UpdateFonts(Dictionary<Guid, FontInfo> newDictionary)
        {
            Fonts = newDictionary;
            // The self-assignment runs the private setter only for its side effects: IsDirty and a
            // change notification for the list.
            FontLibraryList = FontLibraryList;
            OnPropertyChanged(string.Empty);
        }
    }
}

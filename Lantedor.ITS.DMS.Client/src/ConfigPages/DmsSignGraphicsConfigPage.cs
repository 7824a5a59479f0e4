using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using DMSComms.Graphics;
using GalaSoft.MvvmLight.CommandWpf;
using Lantedor.ITS.DMS.Client.Composition;
using Lantedor.ITS.DMS.Client.ConfigPages.Dialogs;
using Lantedor.ITS.DMS.Client.Contracts;
using Lantedor.ITS.DMS.Client.Properties;
using Lantedor.ITS.DMS.Common;
using Lantedor.Plugins.CommonEx.WPF;

namespace Lantedor.ITS.DMS.Client.ConfigPages
{
    /// <summary>
    /// Config page of a sign that supports graphics: lists the graphics the server keeps for the
    /// sign; adding, deleting and reading them again from the sign take effect at once, so the
    /// page has nothing to save.
    /// </summary>
    public sealed class DmsSignGraphicsConfigPage : DmsEntityConfigPage
    {
        private IDMSControlService m_service;
        private ICommand m_addCommand;
        private ICommand m_deleteCommand;
        private ICommand m_refreshCommand;

        protected override string Name => Resources.STE_LABEL_GRAPHICS;

        public ObservableCollection<DMSGraphics> Graphics { get; } = new ObservableCollection<DMSGraphics>();

        public DMSGraphics SelectedGraphic { get; set; }

        protected override Guid Entity
        {
            set
            {
                base.Entity = value;
                // The server refuses graphics for a sign whose configuration does not support them.
                IsVisible = IsVisible && ReadConfiguration().SupportsGraphics;
            }
        }

        protected override void Initialize()
        {
            View = new DmsSignGraphicsConfigPageView { DataContext = this };
            m_service = IoC.GetInstance<IDMSControlService>();
        }

        protected override void Refresh()
        {
            Graphics.Clear();
            var info = m_service.GetDms(m_dmsGuid);
            if (info == null)
                return;

            foreach (var graphic in info.StoredGraphics)
            {
                Graphics.Add(graphic);
            }
        }

        public ICommand AddCommand => m_addCommand ?? (m_addCommand = new RelayCommand(ExecuteAddCommand));

        public void ExecuteAddCommand()
        {
            if (AddGraphicDialog.ShowDialog(Workspace, m_dmsGuid, out var graphic))
                Graphics.Add(graphic);
        }

        public ICommand DeleteCommand => m_deleteCommand ?? (m_deleteCommand = new RelayCommand(ExecuteDeleteCommand, () => SelectedGraphic != null));

        public void ExecuteDeleteCommand()
        {
            var graphic = SelectedGraphic;
            if (EmoMessageBox.Show(Resources.STE_TITLE_DELETE_GRAPHIC, Resources.STE_CONFIRM_DELETE_GRAPHIC, Resources.STE_BUTTON_YES, null, Resources.STE_BUTTON_NO).SelectedInput != Input.Ok)
                return;

            if (m_service.DeleteGraphic(m_dmsGuid, GetUserInfo(), graphic.Index, out var errorMsg))
                Graphics.Remove(graphic);
            else
                EmoMessageBox.Show(Resources.STE_TITLE_ERROR, Resources.STE_ERROR_DELETING_GRAPHIC + " " + errorMsg, Resources.STE_BUTTON_OK);
        }

        public ICommand RefreshCommand => m_refreshCommand ?? (m_refreshCommand = new RelayCommand(ExecuteRefreshCommand));

        /// <summary>
        /// The sign is read on a worker thread, as its request may wait a minute; the list is then
        /// loaded again on the UI thread.
        /// </summary>
        public void ExecuteRefreshCommand()
        {
            var user = GetUserInfo();
            Task.Run(() =>
            {
                var refreshed = m_service.RefreshGraphicsList(m_dmsGuid, user, out var errorMsg);
                Dispatcher.Invoke(() =>
                {
                    if (!refreshed)
                        EmoMessageBox.Show(Resources.STE_TITLE_ERROR, Resources.STE_ERROR_REFRESHING_GRAPHICS_LIST + " " + errorMsg, Resources.STE_BUTTON_OK);
                    Refresh();
                });
            });
        }
    }
}

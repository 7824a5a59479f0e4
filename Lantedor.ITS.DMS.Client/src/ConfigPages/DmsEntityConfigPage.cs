using System;
using ITSCommon.Serialization;
using Lantedor.ITS.DMS.Common;
using Lantedor.ITS.DMS.Common.Dms;
using Lantedor.Sdk;
using Lantedor.Sdk.Diagnostics.Logging.Core;
using Lantedor.Sdk.Entities;
using Lantedor.Sdk.Workspace.Pages;

namespace Lantedor.ITS.DMS.Client.ConfigPages
{
    /// <summary>
    /// Base of a sign's config pages: shown for the sign's custom entity only, with the sign's
    /// configuration XML read and saved for the page.
    /// </summary>
    public abstract class DmsEntityConfigPage : ConfigPage
    {
        private static readonly Logger m_logger = Logger.CreateClassLogger(typeof(DmsEntityConfigPage));
        protected Guid m_dmsGuid;

        protected override EntityType EntityType => EntityType.CustomEntity;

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
        /// The sign's stored configuration; null when its entity cannot be found.
        /// </summary>
        protected DMSConfiguration ReadConfiguration()
        {
            var entity = Workspace.Sdk.GetEntity(m_dmsGuid) as CustomEntity;
            if (entity == null)
            {
                m_logger.TraceError("Cannot get custom entity in Refresh");
                return null;
            }

            return Deserialize(entity);
        }

        /// <summary>
        /// The stored XML is read again and only what apply sets is overwritten, so what the
        /// sign's other pages saved is kept.
        /// </summary>
        protected void SaveConfiguration(Action<DMSConfiguration> apply)
        {
            var entity = Workspace.Sdk.GetEntity(m_dmsGuid) as CustomEntity;
            if (entity == null)
            {
                m_logger.TraceError("Cannot get custom entity in Save");
                return;
            }

            var config = Deserialize(entity);
            apply(config);
            Workspace.Sdk.QueueUpdateAndWait(delegate
            {
                entity.Xml = SerializationHelper.Serialize(config);
            });
            IsDirty = false;
        }

        /// <summary>
        /// The logged-in user, as the sign's requests name who sent them.
        /// </summary>
        protected UserInfo GetUserInfo()
        {
            return new UserInfo { Guid = Workspace.Sdk.LoggedUser.Guid, Name = Workspace.Sdk.LoggedUser.Name };
        }

        private static DMSConfiguration Deserialize(CustomEntity entity)
        {
            return string.IsNullOrEmpty(entity.Xml) ? new DMSConfiguration() : SerializationHelper.Deserialize<DMSConfiguration>(entity.Xml);
        }
    }
}

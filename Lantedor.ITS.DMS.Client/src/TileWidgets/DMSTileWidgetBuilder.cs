/*
 * Supplies the DMS tile to the workspace. IsSupported reads an entity id from a DMS or entity
 * content group and looks that entity up through Workspace.Sdk. CreateView builds the tile bound
 * to the builder's Workspace.
 */
using System;
using Lantedor.ITS.DMS.Common;
using Lantedor.ITS.DMS.Client.ContentGroups;
using Lantedor.ITS.DMS.Client.TileWidgets;
using Lantedor.Sdk.Entities;
using Lantedor.Sdk.Workspace.Components.TileWidget;
using Lantedor.Sdk.Workspace.Components;
using Lantedor.Sdk.Workspace.Pages.Contents;

namespace Lantedor.ITS.DMS.Client.TileWidgets
{
    public sealed class DMSTileWidgetBuilder : TileWidgetBuilder
    {
        public override string Name => "ITS DMSTileWidgetBuilder";

        public override Guid UniqueId
        {
            get { return new Guid("f982a879-00c3-4e5d-b272-e9f3f8bb8f74"); }
        }

        public override string Title => "DMS";

        public override TileWidget CreateView()
        {
            var dmsTileWidget = new DMSTileWidget();
            // The tile gets the builder's Workspace before it is returned.
            dmsTileWidget.Initialize(Workspace);
            return dmsTileWidget;
        }

        public override bool IsSupported(TilePluginContext context)
        {
            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }

            // Guid.Empty means no id was found, as with a null or unrecognized content group, so
            // the method returns false.
            var dmsGuid = Guid.Empty;
            var isReport = false;
            if (context.ContentGroup is DMSContentGroup)
            {
                var contentGroup = context.ContentGroup as DMSContentGroup;
                if (contentGroup != null)
                {
                    dmsGuid = contentGroup.DMSGuid;
                    isReport = contentGroup.IsReport;
                }
            }
            else if (context.ContentGroup is EntityContentGroup)
            {
                var contentGroup = context.ContentGroup as EntityContentGroup;
                if (contentGroup != null) dmsGuid = contentGroup.EntityId;
            }

            // A DMS content group flagged as a report is rejected even when it has a valid id.
            if (dmsGuid != Guid.Empty && !isReport)
            {
                var dmsEntity = Workspace.Sdk.GetEntity(dmsGuid) as CustomEntity;

                // Only a custom entity of the DMS type whose owner role isn't Client qualifies; a
                // missing entity or another type gives false.
                if (dmsEntity != null && dmsEntity.CustomEntityType == Constants.DmsEntityTypeIdentifier && dmsEntity.OwnerRoleType != Sdk.RoleType.Client) return true;
            }

            return false;
        }
    }
}

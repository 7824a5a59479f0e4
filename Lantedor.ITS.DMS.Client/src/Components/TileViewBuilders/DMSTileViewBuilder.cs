/*
 * Tile view builder that tells the workspace which tiles the DMS view can show and creates a
 * DMSTileView bound to the builder's workspace. IsSupported accepts a context whose content is
 * already a GraphicMsgContent, or whose content group names a custom entity of the DMS entity
 * type.
 */
namespace Lantedor.ITS.DMS.Client.Components.TileViewBuilders
{
    using Lantedor.ITS.DMS.Client.Contents;
    using Lantedor.ITS.DMS.Common;
    using Lantedor.Sdk.Workspace.Components;
    using Lantedor.Sdk.Workspace.Components.TileView;
    using Lantedor.Sdk.Workspace.Pages;
    using Lantedor.Sdk.Workspace.Pages.Contents;

    using System;

    public class DMSTileViewBuilder : TileViewBuilder
    {
        public override string Name => "ITS TT ChartTileViewBuilder";

        public override int Priority => 1;
#pragma warning disable CS0618 // Type or member is obsolete
        public override Guid UniqueId =>
            new Guid("{59E7ED89-1BDC-41B3-9C5E-6B9D0C998895}");
#pragma warning restore CS0618 // Type or member is obsolete

        public override TileView CreateView()
        {
            return new DMSTileView(Workspace);
        }

        /// <summary>
        /// Support depends on the entity type alone, while DMSTileView.Update also needs non-empty
        /// state and configuration plus message data, so a supported tile can still show nothing.
        /// </summary>
        public override bool IsSupported(TilePluginContext context)
        {
            if (context == null)
            {
                // A null context throws here, whereas DMSTileView.Update returns quietly on null.
                throw new ArgumentNullException("context");
            }

            bool recognizedState = false;

            if (context.Content is GraphicMsgContent)
            {
                recognizedState = true;
            }
            else if (context.ContentGroup is EntityContentGroup)
            {
                var recordContentGroup = context.ContentGroup as EntityContentGroup;

                if (recordContentGroup != null)
                {
                    Guid entityId = recordContentGroup.EntityId;
                    var customEvent = Workspace.Sdk.GetEntity(entityId) as Lantedor.Sdk.Entities.CustomEntity;

                    if (customEvent != null && customEvent.CustomEntityType == Constants.DmsEntityTypeIdentifier)
                    {
                        recognizedState = true;
                    }
                }
            }

            return recognizedState;
        }
    }
}

/*
 * Contextual menu commands that reset or poll a DMS sign from a workspace tile or from the entity
 * browser. DMSMenuItem finds the sign's id in the action context. In CanExecute it enables the
 * command only for a DMS custom entity that is not owned through a sharing role and whose
 * deserialized status mode is in the subclass's allowed list. Execute builds a UserInfo for the
 * logged-in user and passes it, with the sign id and a control service from IoC, to the subclass's
 * DoExecute. ResetSignMenu and PollSignMenu each add a privilege check ahead of the base test and
 * call a single control service method.
 */
using System;
using System.Collections.Generic;
using Lantedor.ITS.DMS.Client.Composition;
using Lantedor.ITS.DMS.Client.Contracts;
using Lantedor.ITS.DMS.Client.ContentGroups;
using Lantedor.ITS.DMS.Common;
using Lantedor.ITS.DMS.Common.Dms;
using Lantedor.Sdk;
using Lantedor.Sdk.Diagnostics.Logging.Core;
using Lantedor.Sdk.Entities;
using Lantedor.Sdk.Workspace.ContextualAction;
using Lantedor.Sdk.Workspace.Pages.Contents;
using ITSCommon.Serialization;

namespace Lantedor.ITS.DMS.Client.Components
{
    public class ResetSignMenu : DMSMenuItem
    {
        /// <summary>
        /// Fixed id handed to the base constructor and exposed through Id, so the workspace can
        /// tell this action apart from the poll action.
        /// </summary>
        public static readonly Guid Identifier = new Guid("{17d687b6-3428-46e5-b5b3-95b7b65fb781}");

        /// <summary>
        /// Reset is offered only online or in maintenance, not in passive mode, unlike poll.
        /// </summary>
        private static readonly List<DMSMode> AllowedModes = new List<DMSMode>{DMSMode.Online, DMSMode.Maintenance};

        public ResetSignMenu() 
            : base(Identifier, AllowedModes)
        {
            Name = Properties.Resources.STE_MENU_CMD_RESET_SIGN;
        }

        /// <summary>
        /// The privilege test runs first, so users without the reset privilege never reach the base
        /// class's entity lookup and status deserialization.
        /// </summary>
        public override bool CanExecute(ContextualActionContext context)
        {
            if (!Workspace.Sdk.SecurityManager.IsPrivilegeGranted(Constants.PrivilegeResetDms))
            {
                return false;
            }

            return base.CanExecute(context);
        }

        /// <summary>
        /// Called by the base Execute once the sign id is resolved; the null guard only matters
        /// when it is called directly.
        /// </summary>
        public override void DoExecute(ContextualActionContext context, IDMSControlService service, Guid dmsId, UserInfo user)
        {
            if (service == null)
                throw new ArgumentNullException("service");

            // Sends the reset for the resolved sign, tagged with the user who requested it.
            service.Reset(dmsId, user);
        }
    }

    public class PollSignMenu : DMSMenuItem
    {
        /// <summary>
        /// Fixed id handed to the base constructor and exposed through Id, so the workspace can
        /// tell this action apart from the reset action.
        /// </summary>
        public static readonly Guid Identifier = new Guid("{b4c5b421-bbf3-4c3b-803c-283d71a3db95}");

        /// <summary>
        /// Poll is also offered in passive mode, so a passive sign can still be queried.
        /// </summary>
        private static readonly List<DMSMode> AllowedModes = new List<DMSMode> {DMSMode.Online, DMSMode.Maintenance, DMSMode.Passive};

        public PollSignMenu()
            : base(Identifier, AllowedModes)
        {
            Name = Properties.Resources.STE_MENU_CMD_POLL_SIGN;
        }

        /// <summary>
        /// Same order as reset, but with the poll privilege; a user may be allowed to poll without
        /// being allowed to reset.
        /// </summary>
        public override bool CanExecute(ContextualActionContext context)
        {
            if (!Workspace.Sdk.SecurityManager.IsPrivilegeGranted(Constants.PrivilegePollDms))
            {
                return false;
            }

            return base.CanExecute(context);
        }

        public override void DoExecute(ContextualActionContext context, IDMSControlService service, Guid dmsId, UserInfo user)
        {
            if (service == null)
                throw new ArgumentNullException("service");

            // Asks the service for an immediate poll of the sign on behalf of the user.
            service.PollNow(dmsId, user);
        }
    }

    /// <summary>
    /// Base class
    /// </summary>
    public abstract class DMSMenuItem : ContextualAction
    {
        /// <summary>
        /// Logger
        /// </summary>
        private readonly Logger m_logger = Logger.CreateClassLogger(typeof(DMSMenuItem));
        /// <summary>
        /// Static list supplied by the subclass and kept by reference; CanExecute tests the sign's
        /// current mode against it.
        /// </summary>
        private readonly List<DMSMode> m_allowedModes; 

        /// <summary>
        /// Get-only auto property, assigned once in the constructor.
        /// </summary>
        public override Guid Id
        {
            get; 
        }

        protected DMSMenuItem(Guid id, List<DMSMode> allowedModes)
        {
            Id = id;
            m_allowedModes = allowedModes;
        }

        /// <summary>
        /// Returns true only when the context resolves to a DMS entity whose status mode is
        /// allowed. For example, a PollSignMenu on a tile showing a passive, non-report sign
        /// returns true, while a ResetSignMenu on the same tile returns false.
        /// </summary>
        public override bool CanExecute(ContextualActionContext context)
        {
            var result = false;

            var tileContext = context as TileContextualActionContext;
            if (tileContext != null)
            {
                var guid = Guid.Empty;
                var isReport = false;
                // DMS content supplies both the sign guid and the report flag; report content
                // never enables the command.
                if (tileContext.State.Content is DMSContentGroup)
                {
                    var dmsContent = tileContext.State.Content as DMSContentGroup;
                    if (dmsContent != null)
                    {
                        guid = dmsContent.DMSGuid;
                        isReport = dmsContent.IsReport;
                    }
                }
                // Checked after the DMS group, so if this branch matches, its entity id replaces
                // any guid set above.
                if (tileContext.State.Content is EntityContentGroup)
                {
                    var entityGroup = tileContext.State.Content as EntityContentGroup;
                    if (entityGroup != null)
                    {
                        guid = entityGroup.EntityId;
                    }
                }
                // An empty guid means the tile content matched neither group type.
                if (guid != Guid.Empty && isReport == false)
                {
                    var entity  = Workspace.Sdk.GetEntity(guid) as CustomEntity;
                    // Entities owned through a sharing role are excluded, so the command is only
                    // offered on the owning side.
                    if (entity != null && entity.CustomEntityType == Constants.DmsEntityTypeIdentifier && entity.OwnerRoleType != RoleType.Sharing)
                    {
                        // The entity's State string holds a serialized DMSStatus; if it
                        // deserializes to null, the command stays disabled.
                        var status = SerializationHelper.Deserialize<DMSStatus>(entity.State);
                        if (status != null && m_allowedModes.Contains(status.Mode))
                        {
                            result = true;
                        }
                    }
                }
            }
            else
            {
                var entityContext = context as EntityBrowserContextualActionContext;
                // Only the first selected entity is examined; with an empty selection the result
                // stays false.
                if (entityContext != null && entityContext.SelectedEntities.Count > 0)
                {
                    var entity = Workspace.Sdk.GetEntity(entityContext.SelectedEntities[0])  as CustomEntity;
                    if (entity != null && entity.CustomEntityType == Constants.DmsEntityTypeIdentifier && entity.OwnerRoleType != RoleType.Sharing)
                    {
                        var status = SerializationHelper.Deserialize<DMSStatus>(entity.State);
                        if (status != null && m_allowedModes.Contains(status.Mode))
                        {
                            result = true;
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Returns false only when an exception is caught; if the context or service does not
        /// resolve, nothing is sent and true is still returned.
        /// </summary>
        public override bool Execute(ContextualActionContext context)
        {
            var result = true;
            try
            {
                var tileContext = context as TileContextualActionContext;
                if (tileContext != null)
                {
                    var guid = Guid.Empty;
                    var isReport = false;
                    if (tileContext.State.Content is DMSContentGroup)
                    {
                        var dmsContent = tileContext.State.Content as DMSContentGroup;
                        if (dmsContent != null)
                        {
                            guid = dmsContent.DMSGuid;
                            isReport = dmsContent.IsReport;
                        }
                    }
                    if (tileContext.State.Content is EntityContentGroup)
                    {
                        var entityGroup = tileContext.State.Content as EntityContentGroup;
                        if (entityGroup != null)
                        {
                            guid = entityGroup.EntityId;
                        }
                    }
                    // Same gate as CanExecute: no id or report content means no call to the
                    // service.
                    if (guid != Guid.Empty && isReport == false)
                    {
                        // Resolved on each execution; a null service silently skips the command.
                        var svc = IoC.GetInstance<IDMSControlService>();
                        if (svc != null)
                        {
                            // Captures the logged-in user's guid and name so the service can
                            // attribute the command.
                            var user = new UserInfo
                            {
                                Guid = Workspace.Sdk.LoggedUser.Guid, 
                                Name = Workspace.Sdk.LoggedUser.Name
                            };
                            DoExecute(context, svc, guid, user);
                        }
                    }
                }
                else
                {
                    var entityContext = context as EntityBrowserContextualActionContext;
                    if (entityContext != null)
                    {
                        // Takes the first selected entity and checks its type before passing the
                        // entity's own Guid to DoExecute.
                        var entity = Workspace.Sdk.GetEntity(entityContext.SelectedEntities[0]) as CustomEntity;
                        if (entity != null && entity.CustomEntityType == Constants.DmsEntityTypeIdentifier)
                        {
                            var id = entity.Guid;
                            var svc = IoC.GetInstance<IDMSControlService>();
                            if (svc != null)
                            {
                                var user = new UserInfo
                                {
                                    Guid = Workspace.Sdk.LoggedUser.Guid,
                                    Name = Workspace.Sdk.LoggedUser.Name
                                };
                                DoExecute(context, svc, id, user);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception, from the lookup or from the service call in DoExecute, is logged
                // here and reported as false instead of reaching the workspace.
                result = false;

                m_logger.TraceError(e, "Exception occured during execution of menu");
            }

            return result;
        }

        /// <summary>
        /// Execute command menu
        /// </summary>
        /// <param name="context"></param>
        /// <param name="service"></param>
        public abstract void DoExecute(ContextualActionContext context, IDMSControlService service, Guid dmsId, UserInfo user);
    }
}

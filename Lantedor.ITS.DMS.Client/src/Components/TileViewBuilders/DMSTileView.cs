/*
 * Tile view that renders the current graphic message of one DMS and keeps it current. Update
 * resolves the tile context to an existing GraphicMsgContent, or, for a DMS custom entity, to new
 * content built from the entity's serialized configuration and status. It then starts a 500 ms
 * polling timer and subscribes to the SDK's entity invalidation event. The invalidation handler
 * copies newer status, configuration, font and graphics into the shared content's SignInfo. The
 * timer, marshalled onto the dispatcher captured at construction, asks the content to refresh and
 * redraws the viewer when it reports a change.
 */
namespace Lantedor.ITS.DMS.Client.Components.TileViewBuilders
{
    using ITSCommon.Serialization;
    using Lantedor.ITS.DMS.Client.ContentGroups;
    using Lantedor.ITS.DMS.Client.Contents;
    using Lantedor.ITS.DMS.Common;
    using Lantedor.ITS.DMS.Common.Dms;
    using Lantedor.Sdk;
    using Lantedor.Sdk.Diagnostics.Logging.Core;
    using Lantedor.Sdk.Entities;
    using Lantedor.Sdk.Workspace;
    using Lantedor.Sdk.Workspace.Components;
    using Lantedor.Sdk.Workspace.Components.TileView;
    using Lantedor.Sdk.Workspace.Pages.Contents;

    using Lantedor.Shared.Client.Controls;

    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Reactive.Linq;
    using System.Windows;
    using System.Windows.Threading;

    using DMSMessage = DMSComms.DMSMessage;

    public sealed class DMSTileView : TileView
    {
        private readonly DMSTileViewer m_view;

        private readonly Workspace m_workspace;

        /// <summary>
        /// Rx subscription that drives polling; StartTimer replaces it and StopTimer disposes it,
        /// but the reference is kept afterwards.
        /// </summary>
        private IDisposable m_timer;

        /// <summary>
        /// Content shared by the timer callback and the invalidation handler; it is null until
        /// Update resolves a supported context and keeps its old value when Update returns early.
        /// </summary>
        private GraphicMsgContent m_content;

        /// <summary>
        /// Guards against attaching the invalidation handler twice, which would make each event be
        /// processed twice.
        /// </summary>
        private bool m_registered;

        /// <summary>
        /// Dispatcher of the thread that constructs the tile; the interval timer ticks off that
        /// thread, so UpdateContent is sent back through it.
        /// </summary>
        private readonly Dispatcher m_dispatcher;

        private readonly Logger m_logger = Logger.CreateClassLogger(typeof(DMSTileView));

        /// <summary>
        /// Taken only by the invalidation handler; UpdateContent does not take it.
        /// </summary>
        private readonly object m_lock = new object();

        public override UIElement View => m_view;

        public DMSTileView(Workspace workspace)
        {
            m_workspace = workspace ?? throw new ArgumentNullException("workspace");
            m_view = new DMSTileViewer();
            m_dispatcher = Dispatcher.CurrentDispatcher;
        }

        public void StartTimer()
        {
            // Stopping first keeps at most one interval subscription alive, since Update restarts
            // the timer on every context change.
            StopTimer();
            m_timer = Observable.Interval(TimeSpan.FromMilliseconds(500)).Subscribe(
                x =>
                    {
                        // Invoke is synchronous, so each timer callback waits until UpdateContent
                        // has finished on the dispatcher thread.
                        m_dispatcher.Invoke(UpdateContent);
                    });
        }

        public void StopTimer()
        {
            m_timer?.Dispose();
        }

        private void UpdateContent()
        {
            if (m_content == null)
            {
                return;
            }

            // UpdateMsg reports whether the message changed, and the viewer is redrawn only when
            // it returns true.
            if (!m_content.UpdateMsg())
            {
                return;
            }

            m_view.Update(m_content);
        }

        private void EntitiesInvalidated(object sender, EntitiesInvalidatedEventArgs e)
        {
            lock (m_lock)
            {
                foreach (EntityUpdateInfo entity in e.Entities)
                {
                    // Invalidations for other entities, and any that arrive before a content
                    // exists, are skipped.
                    if (m_content == null || entity.EntityGuid != m_content.SignId)
                    {
                        continue;
                    }

                    m_logger.TraceInformation("Our sign has been invalidated.");
                    var customEvent = m_workspace.Sdk.GetEntity(entity.EntityGuid) as CustomEntity;

                    if (customEvent == null)
                    {
                        continue;
                    }

                    m_logger.TraceDebug("We have the entity!");

                    // A null status, message, message data or configuration skips this entity and
                    // leaves the content untouched.
                    var changedState = SerializationHelper.Deserialize<DMSStatus>(customEvent.State);
                    if (changedState == null)
                    {
                        continue;
                    }

                    if (changedState.Msg == null)
                    {
                        continue;
                    }

                    var changedMsgData = changedState.MsgData;
                    if (changedMsgData == null)
                    {
                        continue;
                    }

                    m_logger.TraceDebug("We have the state!");

                    m_logger.TraceDebug("CurMessage: " + changedState.Msg.Multi);

                    var changedConfiguration = SerializationHelper.Deserialize<DMSConfiguration>(customEvent.Xml);

                    if (changedConfiguration == null)
                    {
                        continue;
                    }

                    var configDifferent = false;
                    // A configuration change is detected by re-serializing the content's
                    // configuration and comparing the text with the entity's Xml, so any textual
                    // difference counts.
                    if (m_content?.SignInfo != null)
                    {
                        var contentConfigXml = SerializationHelper.Serialize(m_content.SignInfo.Config);
                        if (contentConfigXml != customEvent.Xml)
                        {
                            configDifferent = true;
                        }
                    }

                    m_logger.TraceDebug("We have the config!");

                    var newDate = changedState.LastMsgUpdateTime;
                    // With no current status the content date stays DateTime.MinValue, so any real
                    // time counts as newer. For example, a new 10:00:05 against a stored 10:00:00
                    // gives Compare > 0 and triggers the copy, while an equal time with matching
                    // config XML leaves the content as it is.
                    var contentDate = DateTime.MinValue;
                    if (m_content?.SignInfo?.Status != null)
                        contentDate = m_content.SignInfo.Status.LastMsgUpdateTime;

                    if (DateTime.Compare(newDate, contentDate) > 0 || configDifferent)
                    {
                        // Status, configuration and font are reassigned, while the stored graphics
                        // list is cleared and refilled in place.
                        m_content.SignInfo.Status = changedState;
                        m_content.SignInfo.Config = changedConfiguration;
                        m_content.SignInfo.Font = changedMsgData.MsgFont;
                        m_content.SignInfo.StoredGraphics.Clear();
                        m_content.SignInfo.StoredGraphics.AddRange(changedMsgData.MsgGraphics);
                    }
                }
            }
        }

        private void RegisterForEvents(Workspace workspace)
        {
            try
            {
                if (m_registered)
                {
                    return;
                }

                // The flag is set before subscribing, so if subscribing throws, the tile still
                // counts as registered and later calls will not retry.
                m_registered = true;
                Lantedor.Sdk.IEngine engine = workspace.Sdk;
                engine.EntitiesInvalidated += EntitiesInvalidated;
                engine.ClearEventFilter();
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, so Update carries on even when registration
                // fails.
                m_logger.TraceError(ex, "Error occured while registering to SDK events");
            }
        }

        private void UnregisterForEvents(Workspace workspace)
        {
            try
            {
                if (!m_registered)
                {
                    return;
                }

                m_registered = false;
                workspace.Sdk.EntitiesInvalidated -= EntitiesInvalidated;
            }
            catch (Exception ex)
            {
                // An unregistration failure is only logged, and by then the flag has already been
                // cleared.
                m_logger.TraceError(ex, "Error occured while unregistering to SDK events");
            }
        }

        public override void Update(TilePluginContext context)
        {
            // Each update first tears down the timer and the event subscription, so every early
            // return below leaves the tile with neither.
            StopTimer();
            UnregisterForEvents(m_workspace);

            if (context == null)
            {
                return;
            }

            // An existing GraphicMsgContent is used directly, and its sign data is not rebuilt
            // here.
            if (context.Content is GraphicMsgContent)
            {
                m_content = context.Content as GraphicMsgContent;
                if (m_content == null)
                {
                    return;
                }
                StartTimer();
                m_view.Update(m_content);
            }
            else if (context.ContentGroup is EntityContentGroup)
            {
                var recordContentGroup = context.ContentGroup as EntityContentGroup;

                if (recordContentGroup != null)
                {
                    Guid entityId = recordContentGroup.EntityId;
                    var customEvent = m_workspace.Sdk.GetEntity(entityId) as CustomEntity;

                    // Only custom entities of the DMS entity type, with both serialized state and
                    // configuration present, become content.
                    if (customEvent == null || customEvent.CustomEntityType != Constants.DmsEntityTypeIdentifier)
                    {
                        return;
                    }

                    if (string.IsNullOrEmpty(customEvent.State) || string.IsNullOrEmpty(customEvent.Xml))
                    {
                        return;
                    }
                    var dmsInfo = new DMSInfo(
                        entityId,
                        customEvent.Name)
                    {
                        Config = SerializationHelper.Deserialize<DMSConfiguration>(customEvent.Xml),
                        Status = SerializationHelper.Deserialize<DMSStatus>(customEvent.State)
                    };
                    // Without message data there is nothing to draw, so the tile stays without
                    // timer or events.
                    if (dmsInfo.Status.MsgData == null)
                    {
                        return;
                    }

                    var curMsgData = dmsInfo.Status.MsgData;
                    // Font and stored graphics are copied from the message data into DMSInfo, in
                    // the same way the invalidation handler copies them for later updates.
                    dmsInfo.Font = curMsgData.MsgFont;
                    dmsInfo.StoredGraphics.Clear();
                    dmsInfo.StoredGraphics.AddRange(curMsgData.MsgGraphics);

                    // A new content group is built and initialized with the workspace, then the
                    // content is created from it and added to its Contents.
                    var customGroup = new DMSContentGroup(entityId, dmsInfo);
                    customGroup.Initialize(m_workspace);
                    customGroup.Title = customEvent.Name;
                    customGroup.Icon = customEvent.GetIcon(false);

                    var newContent = new GraphicMsgContent(customGroup);

                    newContent.Initialize(m_workspace);
                    customGroup.Contents.Add(newContent);

                    m_content = newContent;
                    StartTimer();
                    m_view.Update(m_content);
                }
            }
            // Registration happens at the end of every Update that did not return early, including
            // one whose context matched neither branch.
            RegisterForEvents(m_workspace);
        }
    }
}

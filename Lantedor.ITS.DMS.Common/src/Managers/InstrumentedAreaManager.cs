/*
 * Keeps an in-memory cache of instrumented-area custom entities, keyed by guid, holding each
 * area's name and the status deserialized from the entity's State. A full reload pages through an
 * entity-configuration report into a staging dictionary, then swaps that dictionary into the live
 * cache once the last page arrives. The timer starts a reload when the cache is empty or stale,
 * and entity-added events start one too. Between reloads, invalidated, added and removed engine
 * events patch the live cache. Only one reload runs at a time: m_fetching gates it, and a request
 * that arrives meanwhile is recorded in m_fetchPending and rerun once the current reload finishes.
 */
using Common.Logging;
using Lantedor.ITS.DMS.Common.Contracts;
using Lantedor.ITS.DMS.Common.Models;
using Lantedor.Sdk;
using Lantedor.Sdk.Diagnostics.Logging.Core;
using Lantedor.Sdk.Entities;
using Lantedor.Sdk.Queries;
using Lantedor.Sdk.WeakEventManagers;
using ITSCommon.Serialization;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using Logger = Lantedor.Sdk.Diagnostics.Logging.Core.Logger;

namespace Lantedor.ITS.DMS.Common.Managers
{
    public sealed class InstrumentedAreaManager : IInstrumentedAreaManager, IDisposable
    {
        /// <summary>
        /// Supplies the report query, entity lookups by guid and the three entity events; the
        /// constructor rejects null.
        /// </summary>
        private readonly IEngine m_engine;
        private readonly Logger m_logger = Logger.CreateClassLogger(typeof(InstrumentedAreaManager));

        /// <summary>
        /// Instrumented areas cache. Key is the guid and Value is the instrumented area.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, InstrumentedAreaModel> m_instrumentedAreas = new ConcurrentDictionary<Guid, InstrumentedAreaModel>();

        /// <summary>
        /// Holds the event subscriptions made by SubscribeEvents, so Dispose can detach them from
        /// the engine.
        /// </summary>
        private readonly List<IDisposable> m_disposables = new List<IDisposable>();

        /// <summary>
        /// Instrumented area cache used during the populating process.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, InstrumentedAreaModel> m_loadingInstrumentedAreas = new ConcurrentDictionary<Guid, InstrumentedAreaModel>();

        /// <summary>
        /// Fires UpdateInstrumentedAreas 20 seconds after construction and then every 5 minutes on
        /// a thread-pool thread.
        /// </summary>
        private readonly Timer m_updateTimer;
        /// <summary>
        /// Age in minutes after which a timer tick reloads the cache.
        /// </summary>
        private readonly int m_updateIntervalMinutes = 30;
        /// <summary>
        /// Starting at MinValue gives the first tick a huge age, so it reloads; the value is set
        /// only when a report page returns rows.
        /// </summary>
        private DateTime m_lastUpdateTime = DateTime.MinValue;
        /// <summary>
        /// 1 while a reload's page chain is in flight and 0 otherwise; it is switched with
        /// Interlocked because the timer, event handlers and query callbacks can race on it.
        /// </summary>
        private int m_fetching;
        /// <summary>
        /// Set to 1 when a reload is requested during another one; the callback's finally block
        /// consumes it, so several such requests collapse into a single rerun.
        /// </summary>
        private int m_fetchPending;

        public InstrumentedAreaManager(IEngine engine)
        {
            m_engine = engine ?? throw new ArgumentNullException(nameof(engine));
            SubscribeEvents();

            // Start a timer that checks every 5 minutes whether the instrumented areas are older than 30 minutes
            m_updateTimer = new Timer(UpdateInstrumentedAreas, null, TimeSpan.FromSeconds(20), TimeSpan.FromMinutes(5));
        }


        /// <summary>
        /// Timer callback; exceptions are logged here because an exception escaping a thread-pool
        /// timer callback would end the process.
        /// </summary>
        private void UpdateInstrumentedAreas(object state)
        {
            try
            {
                // Reloads when the last page with rows is older than 30 minutes or the cache is
                // empty; with the 5-minute period, a refresh can start up to about 35 minutes
                // after the previous one.
                if (DateTime.Now - m_lastUpdateTime > TimeSpan.FromMinutes(m_updateIntervalMinutes) || m_instrumentedAreas.Count == 0)
                {
                    m_logger.TraceDebug("Refreshing instrumented areas...");
                    FetchInstrumentedAreas();
                }
            }
            catch (Exception e)
            {
                m_logger.TraceError(e, "Error updating instrumented areas: " + e.Message);
            }
        }
        /// <summary>
        /// Starts an asynchronous reload from page 1 and returns before any data arrives; if a
        /// reload is already running, it only records a pending request.
        /// </summary>
        public void FetchInstrumentedAreas()
        {
            var query = m_engine.ReportManager.CreateReportQuery(ReportType.EntityConfiguration) as EntityConfigurationQuery;
            // A null query, which includes a query of another type, is logged and the reload is
            // skipped without touching the gate flags.
            if (query == null)
            {
                m_logger.TraceError("Unable to create query.");
                return;
            }

            query.EntityTypeFilter.Add(EntityType.CustomEntity);
            query.DownloadAllRelatedData = true;
            // Pages hold 500 rows and cover custom entities only; the callback narrows them to
            // instrumented areas by custom entity type.
            query.PageSize = 500;
            query.Page = 1;

            // Takes the gate atomically: only the caller that changes m_fetching from 0 to 1
            // proceeds, and any other caller sets m_fetchPending and leaves so the running reload
            // can start the next one.
            if (Interlocked.CompareExchange(ref m_fetching, 1, 0) != 0)
            {
                Interlocked.Exchange(ref m_fetchPending, 1);
                return;
            }
            // The staging dictionary is emptied only after the gate is held, so a reload in
            // progress never loses the pages it has gathered.
            m_loadingInstrumentedAreas.Clear();
            try
            {
                // Passing the query as async state lets the callback read the page number and
                // request the next page on the same object.
                query.BeginQuery(OnFetchInstrumentedAreasQueryReceived, query);
            }
            catch
            {
                // If BeginQuery throws synchronously, no callback will run, so the gate is
                // released here before rethrowing; if it stayed set, every later reload would only
                // mark itself pending.
                Interlocked.Exchange(ref m_fetching, 0);
                throw;
            }
        }

        /// <summary>
        /// Handles one page: copies matching rows into the staging dictionary, then either requests
        /// the next page or, on the last page, swaps the staging dictionary into the live cache.
        /// </summary>
        private void OnFetchInstrumentedAreasQueryReceived(IAsyncResult ar)
        {
            // Stays false unless another page was requested; the finally block releases the gate
            // only in that case, so the gate covers the whole page chain.
            var pageRequested = false;
            try
            {
                var query = ar.AsyncState as EntityConfigurationQuery;
                var result = query?.EndQuery(ar);
                var lastPage = false;

                if (result != null)
                {
                    // NoData and LimitedData results go on to row counting; any other failure ends
                    // this reload and leaves the live cache as it was.
                    if (!result.Success && (result.Error != ReportError.NoData) && (result.Error != ReportError.LimitedData))
                    {
                        // report query failed, Ignore for this occassion, Continue
                        m_logger.TraceWarning($"OnFetchInstrumentedAreasQueryReceived was unsuccessful - Error encountered {result.Error}");
                        return;
                    }

                    var totalRecordCount = result.Data.Rows.Count;
                    // An empty page also ends the reload without a swap, so an empty result never
                    // clears the live cache.
                    if (totalRecordCount < 1)
                    {
                        return;
                    }

                    m_lastUpdateTime = DateTime.Now;

                    //  setup iteration count based on totalRecordCount and pageSize
                    int iterationCount;
                    // More rows than PageSize means more pages follow. With 500 per page, 501 rows
                    // gives 500 processed and page 2 requested, while 500 rows or fewer are all
                    // processed and end the chain.
                    if (totalRecordCount > query.PageSize)
                    {
                        iterationCount = query.PageSize;
                    }
                    else
                    {
                        iterationCount = totalRecordCount;
                        lastPage = true;
                    }


                    // loop thru all the rows
                    // add to cache
                    for (var i = 0; i < iterationCount; i++)
                    {
                        try
                        {
                            var entityGuid = (Guid)result.Data.Rows[i]["Guid"];

                            // Skips entities that cannot be resolved, are not custom entities, or
                            // were already staged from an earlier page.
                            if (!(m_engine.GetEntity(entityGuid) is CustomEntity instrumentedArea) || m_loadingInstrumentedAreas.ContainsKey(entityGuid))
                            {
                                continue;
                            }

                            // filter for instrumented areas
                            if (instrumentedArea.CustomEntityType == Constants.InstrumentedAreaEntity)
                            {
                                // An empty State gives a default status instead of being
                                // deserialized.
                                m_loadingInstrumentedAreas.TryAdd(entityGuid, new InstrumentedAreaModel
                                {
                                    Guid = entityGuid,
                                    Name = instrumentedArea.Name,
                                    Status = string.IsNullOrEmpty(instrumentedArea.State)
                                        ? new InstrumentedAreaStatus()
                                        : SerializationHelper.Deserialize<InstrumentedAreaStatus>(instrumentedArea.State)
                                });
                            }
                        }
                        catch (Exception ex)
                        {
                            // A bad row, such as a failed Guid cast or a failed status
                            // deserialization, is logged and skipped so the rest of the page still
                            // loads.
                            m_logger.TraceError(ex);
                        }
                    }
                }

                if (lastPage)
                {
                    // A reload that staged no instrumented areas keeps the old live cache rather
                    // than emptying it.
                    if (m_loadingInstrumentedAreas.Count > 0)
                    {
                        // need to clear this every round or it will accumulate duplicates
                        m_instrumentedAreas.Clear();

                        foreach (var instrumentedArea in m_loadingInstrumentedAreas)
                        {
                            m_instrumentedAreas.TryAdd(instrumentedArea.Key, instrumentedArea.Value);
                        }
                    }

                    m_logger.TraceDebug($"Page [{query.Page}] was the last.");
                }
                else
                {
                    // query is null only when the async state was not an EntityConfigurationQuery;
                    // returning here lets the finally block release the gate.
                    if (query == null)
                    {
                        return;
                    }

                    // Reuses the same query object, so only the page number changes between
                    // requests.
                    query.Page++;
                    m_logger.TraceDebug($"Querying page [{query.Page}]");
                    query.BeginQuery(OnFetchInstrumentedAreasQueryReceived, query);
                    pageRequested = true;
                }
            }
            catch (Exception exp)
            {
                m_logger.TraceError(exp);
            }
            finally
            {
                if (!pageRequested)
                {
                    // Releases the gate before checking the pending flag, so the nested
                    // FetchInstrumentedAreas call can take the gate again.
                    Interlocked.Exchange(ref m_fetching, 0);
                    if (Interlocked.Exchange(ref m_fetchPending, 0) == 1) FetchInstrumentedAreas();
                }
            }
        }


        /// <summary>
        /// Subscribe to EntitiesInvalidated/EntitiesAdded/EntitiesRemoved events.
        /// </summary>
        private void SubscribeEvents()
        {
            // Each subscription returns an IDisposable that unhooks the engine handler, and these
            // are kept for Dispose. The Where filters are lazy and run only when a handler
            // enumerates them.
            m_disposables.Add(Observable
                .FromEventPattern<EntitiesInvalidatedEventArgs>(evt => m_engine.EntitiesInvalidated += evt, evt => m_engine.EntitiesInvalidated -= evt)
                .Select(x => x.EventArgs.Entities.Where(IsInstrumentedAreaEntity))
                .Subscribe(OnInstrumentedAreasInvalidated));
            m_disposables.Add(Observable
                .FromEventPattern<EntitiesAddedEventArgs>(evt => m_engine.EntitiesAdded += evt, evt => m_engine.EntitiesAdded -= evt)
                .Select(x => x.EventArgs.Entities.Where(IsInstrumentedAreaEntity))
                .Subscribe(OnInstrumentedAreasAdded));
            // Removals are filtered by presence in the live cache rather than by entity type.
            m_disposables.Add(Observable
                .FromEventPattern<EntitiesRemovedEventArgs>(evt => m_engine.EntitiesRemoved += evt, evt => m_engine.EntitiesRemoved -= evt)
                .Select(x => x.EventArgs.Entities.Where(e => m_instrumentedAreas.ContainsKey(e.EntityGuid)))
                .Subscribe(OnInstrumentedAreasRemoved));
        }

        /// <summary>
        /// Called when the status of one or many instrumented areas has changed.
        /// </summary>
        /// <param name="entities">The updated entities.</param>
        private void OnInstrumentedAreasInvalidated(IEnumerable<EntityUpdateInfo> entities)
        {
            // Updates name and status on the cached model object in place, so models already
            // returned by the getters see the change; areas not in the cache are not added.
            foreach (var entityUpdateInfo in entities)
            {
                var instrumentedArea = m_engine.GetEntity(entityUpdateInfo.EntityGuid) as CustomEntity;
                if (instrumentedArea == null)
                {
                    m_logger.TraceError($"Unable to retrieve InstrumentedArea with guid [{entityUpdateInfo.EntityGuid}]");
                    continue;
                }

                try
                {
                    // Update the cached status
                    var name = instrumentedArea.Name;
                    var status = SerializationHelper.Deserialize<InstrumentedAreaStatus>(instrumentedArea.State);
                    m_logger.TraceDebug("Instrumented Area: " + name + " invalidated.  capacity: " + status.Capacity + " occupancy: " + status.CurrentCount);

                    var instrumentedAreaInCache = GetInstrumentedArea(instrumentedArea.Guid);
                    if (instrumentedAreaInCache != null)
                    {
                        instrumentedAreaInCache.Name = name;
                        instrumentedAreaInCache.Status = status;
                    }
                }
                catch (Exception ex)
                {
                    m_logger.TraceError("Error handling InstrumentedAreasInvalidated event: " + ex.Message, ex);
                }
            }
        }

        private void OnInstrumentedAreasAdded(IEnumerable<EntityUpdateInfo> entities)
        {
            var entityCount = 0;
            foreach (var entityUpdateInfo in entities)
            {
                try
                {
                    // Entities that pass the type filter are cached straight away, so callers see
                    // the area before the next reload completes.
                    if (!(m_engine.GetEntity(entityUpdateInfo.EntityGuid) is CustomEntity instrumentedArea))
                    {
                        m_logger.TraceError($"Unable to retrieve InstrumentedArea with guid [{entityUpdateInfo.EntityGuid}]");
                        continue;
                    }

                    // If an instrumented area is added that already exists in the cache, keep the cached one.
                    if (m_instrumentedAreas.ContainsKey(instrumentedArea.Guid))
                    {
                        m_logger.TraceWarning(
                            $"Unable to add InstrumentedArea with guid [{entityUpdateInfo.EntityGuid}] to cache. An entity with the same guid already exists");
                    }
                    else
                    {
                        // Counts only areas new to the cache; if any were added, a full reload is
                        // requested afterwards, deferred through m_fetchPending when one is
                        // already running.
                        entityCount++;
                        m_instrumentedAreas.TryAdd(instrumentedArea.Guid, new InstrumentedAreaModel
                        {
                            Guid = instrumentedArea.Guid,
                            Name = instrumentedArea.Name,
                            Status = string.IsNullOrEmpty(instrumentedArea.State)
                                ? new InstrumentedAreaStatus()
                                : SerializationHelper.Deserialize<InstrumentedAreaStatus>(instrumentedArea.State)
                        });
                    }
                }
                catch (Exception ex)
                {
                    m_logger.TraceError("Error handling InstrumentedArea event: " + ex.Message, ex);
                }
            }

            // No need to refetch if some couldnt be added that alredy exist
            if (entityCount > 0) FetchInstrumentedAreas();
        }

        private void OnInstrumentedAreasRemoved(IEnumerable<EntityUpdateInfo> entities)
        {
            try
            {
                foreach (var entityUpdateInfo in entities)
                {
                    // A guid missing from the cache is only warned about, and the remaining guids
                    // are still processed.
                    if (!m_instrumentedAreas.TryRemove(entityUpdateInfo.EntityGuid, out var _))
                    {
                        m_logger.TraceWarning($"Unable to remove InstrumentedArea with guid [{entityUpdateInfo.EntityGuid}] from cache");
                    }
                }
            }
            catch (Exception ex)
            {
                m_logger.TraceError("Error handling InstrumentedArea event: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Resolves the entity through the engine; unknown guids and non-custom entities do not
        /// count as instrumented areas.
        /// </summary>
        private bool IsInstrumentedAreaEntity(EntityUpdateInfo entityUpdateInfo)
        {
            var entity = m_engine.GetEntity(entityUpdateInfo.EntityGuid) as CustomEntity;
            return entity != null && entity.CustomEntityType == Constants.InstrumentedAreaEntity;
        }

        /// <summary>
        /// Get information about specific instrumented area
        /// </summary>
        /// <param name="instrumentedArea">Instrumented area</param>
        public InstrumentedAreaModel GetInstrumentedArea(Guid instrumentedArea)
        {
            // Returns the cached instance itself, not a copy, and null when the guid is not
            // cached.
            if (!m_instrumentedAreas.TryGetValue(instrumentedArea, out var instrumentedAreaModel))
            {
                return null;
            }
            return instrumentedAreaModel;
        }

        /// <summary>
        /// Gets information about all instrumented areas
        /// </summary>
        public IEnumerable<InstrumentedAreaModel> GetInstrumentedAreas()
        {
            // ToList snapshots which models are cached at the time of the call, but the models
            // stay shared with the cache and can still change through invalidation events.
            return m_instrumentedAreas.Values.ToList();
        }

        /// <summary>
        /// The timer is stopped first so no new periodic reload starts; clearing the list means a
        /// second call disposes no subscription twice.
        /// </summary>
        public void Dispose()
        {
            // Stop the timer
            m_updateTimer.Dispose();

            // Clear the events
            foreach (var disposable in m_disposables)
            {
                disposable?.Dispose();
            }
            m_disposables.Clear();
        }
    }
}

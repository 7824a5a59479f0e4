/*
 * Keeps thread-shared caches of parking zones and parking permits, with every cache read and write
 * guarded by m_lock. Zones enter the cache from engine add, invalidate and remove events filtered
 * to parking zones, and from a paged entity configuration query. Permits come from the permit
 * source and are merged by id. A timer ticks every 5 seconds: it first evicts entries not updated
 * for 10 minutes (checked at most once a minute), then refreshes permits every 15 seconds while
 * free flow parking is enabled and zones every 5 minutes. Dispose unhooks the event subscriptions
 * and stops the timer.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading;
using Lantedor.ITS.DMS.Common.Contracts;
using Lantedor.ITS.DMS.Common.Models;
using Lantedor.ITS.DMS.Common.Parking;
using Lantedor.Sdk;
using Lantedor.Sdk.Entities;
using Lantedor.Sdk.Queries;
using Lantedor.Sdk.Diagnostics.Logging.Core;
using Lantedor.Sdk.WeakEventManagers;

namespace Lantedor.ITS.DMS.Common.Managers
{
	public class ParkingZoneManager : IParkingZoneManager, IDisposable
	{
		/// <summary>
		/// Minimum gap between permit refreshes on timer ticks; forced fetches ignore it.
		/// </summary>
		private static readonly TimeSpan PARKING_PERMIT_REFRESH_RATE = TimeSpan.FromSeconds(15.0);

		private static readonly TimeSpan PARKING_ZONE_REFRESH_RATE = TimeSpan.FromMinutes(5.0);

		/// <summary>
		/// Zones and permits whose last update is older than this are evicted by
		/// CleanExpiredPermitsAndZones.
		/// </summary>
		private static readonly TimeSpan STALE_DATA_TIME_SPAN = TimeSpan.FromMinutes(10.0);

		/// <summary>
		/// Event subscriptions created by SubscribeEvents; disposing them detaches the handlers
		/// from the engine.
		/// </summary>
		private readonly List<IDisposable> m_disposables = new List<IDisposable>();

		private readonly IEngine m_engine;

		private readonly object m_lock = new object();

		private readonly Logger m_logger = Logger.CreateClassLogger(typeof(ParkingZoneManager));

		private readonly IParkingPermitSource m_permitSource;

		private readonly Dictionary<Guid, ParkingZoneModel> m_parkingZones = new Dictionary<Guid, ParkingZoneModel>();

		private readonly Dictionary<Guid, ParkingPermitModel> m_permits = new Dictionary<Guid, ParkingPermitModel>();

		private bool m_disposed;

		/// <summary>
		/// Set at construction, so the first stale cleanup runs no sooner than one minute after
		/// construction.
		/// </summary>
		private DateTime m_lastCleanupTimeUtc = DateTime.UtcNow;

		/// <summary>
		/// MinValue makes the first timer tick refresh both permits and zones.
		/// </summary>
		private DateTime m_lastParkingPermitUpdateUTC = DateTime.MinValue;

		private DateTime m_lastParkingZoneUpdateUTC = DateTime.MinValue;

		private Timer m_updateTimer;

		/// <summary>
		/// When false, permits are neither fetched nor refreshed; cached ones stay until stale
		/// cleanup evicts them.
		/// </summary>
		private bool m_freeFlowParkingEnabled = true;

		public ParkingZoneManager(IEngine engine)
		{
			m_engine = engine ?? throw new ArgumentNullException("engine");
			m_permitSource = ParkingPermitSourceFactory.CreateParkingPermitSource(engine);
			// Subscriptions are made before the timer starts; the first tick comes 5 seconds after
			// construction, then every 5 seconds.
			SubscribeEvents();
			m_updateTimer = new Timer(UpdateParkingData, null, TimeSpan.FromSeconds(5.0), TimeSpan.FromSeconds(5.0));
		}

		public void Dispose()
		{
			Dispose(disposing: true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Repeated calls do nothing. Only the disposing path releases subscriptions and the timer;
		/// the finalizer path just sets the flag.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (m_disposed)
			{
				return;
			}
			if (disposing)
			{
				foreach (IDisposable m_disposable in m_disposables)
				{
					m_disposable?.Dispose();
				}
				m_disposables.Clear();
				m_updateTimer?.Dispose();
			}
			m_disposed = true;
		}

		~ParkingZoneManager()
		{
			Dispose(disposing: false);
		}

		/// <summary>
		/// Handles one page of the zone query and requests the next page until done. A result with
		/// more rows than PageSize means more pages exist: with PageSize 500, 501 rows means read
		/// 500 and query page 2, while 320 rows means read all and stop. Existing zone models are
		/// updated in place and new ones are added; rows whose entity is not a ParkingZone are
		/// skipped.
		/// </summary>
		private void OnFetchParkingZonesQueryReceived(IAsyncResult ar)
		{
			try
			{
				if (!(ar.AsyncState is EntityConfigurationQuery entityConfigurationQuery))
				{
					return;
				}
				ReportQuery reportQuery = entityConfigurationQuery;
				QueryCompletedEventArgs queryCompletedEventArgs = reportQuery.EndQuery(ar);
				bool isLastPage = false;
				if (queryCompletedEventArgs != null)
				{
					// Truncated and NoRecordIn2WayComm results are still read as data; any other
					// failure ends paging without touching the cache.
					if (!queryCompletedEventArgs.Success && queryCompletedEventArgs.Error != ReportError.Truncated && queryCompletedEventArgs.Error != ReportError.NoRecordIn2WayComm)
					{
						m_logger.TraceWarning($"OnFetchParkingZonesQueryReceived was unsuccessful - Error encountered {queryCompletedEventArgs.Error}");
						return;
					}
					lock (m_lock)
					{
						int count = queryCompletedEventArgs.Data.Rows.Count;
						int rowsToRead;
						if (count > entityConfigurationQuery.PageSize)
						{
							rowsToRead = entityConfigurationQuery.PageSize;
						}
						else
						{
							rowsToRead = count;
							isLastPage = true;
						}
						for (int i = 0; i < rowsToRead; i++)
						{
							Guid guid = (Guid)queryCompletedEventArgs.Data.Rows[i]["Guid"];
							if (!(m_engine.GetEntity(guid) is ParkingZone parkingZone))
							{
								continue;
							}
							if (m_parkingZones.TryGetValue(guid, out var value))
							{
								value.Update(parkingZone.Name, Convert.ToInt32(parkingZone.Capacity), parkingZone.Occupancy.Vehicles);
								continue;
							}
							value = new ParkingZoneModel(guid, parkingZone.Name, Convert.ToInt32(parkingZone.Capacity), parkingZone.Occupancy.Vehicles);
							m_parkingZones.Add(guid, value);
						}
					}
				}
				if (isLastPage)
				{
					m_logger.TraceDebug($"Page [{entityConfigurationQuery.Page}] was the last.");
					return;
				}
				entityConfigurationQuery.Page++;
				m_logger.TraceDebug($"Querying page [{entityConfigurationQuery.Page}]");
				// The same query object is reused with its Page incremented, and this method is
				// its callback again.
				reportQuery.BeginQuery(OnFetchParkingZonesQueryReceived, entityConfigurationQuery);
			}
			catch (Exception ex)
			{
				// An exception ends paging for this query; the next scheduled or forced fetch
				// starts again from page 1.
				m_logger.TraceError(ex);
			}
		}

		/// <summary>
		/// Adds newly created zones that are not cached yet, then forces a full zone and permit
		/// fetch if at least one was added. Each entity has its own try, so one failure does not
		/// skip the rest.
		/// </summary>
		private void OnParkingZonesAdded(IEnumerable<EntityUpdateInfo> entities)
		{
			int addedCount = 0;
			foreach (EntityUpdateInfo entity in entities)
			{
				try
				{
					lock (m_lock)
					{
						if (!(m_engine.GetEntity(entity.EntityGuid) is ParkingZone parkingZone))
						{
							m_logger.TraceError($"Unable to retrieve ParkingZone with guid [{entity.EntityGuid}]");
							continue;
						}
						if (m_parkingZones.ContainsKey(parkingZone.Guid))
						{
							m_logger.TraceWarning($"Unable to add ParkingZone with guid [{entity.EntityGuid}] to cache. An entity with the same guid already exists");
							continue;
						}
						addedCount++;
						m_parkingZones.Add(parkingZone.Guid, new ParkingZoneModel(parkingZone.Guid, parkingZone.Name, Convert.ToInt32(parkingZone.Capacity), parkingZone.Occupancy.Vehicles));
					}
				}
				catch (Exception ex)
				{
					m_logger.TraceError("Error handling ParkingZoneAdded event: " + ex.Message, ex);
				}
			}
			if (addedCount > 0)
			{
				// Runs outside the lock; it starts the asynchronous zone query and reads the
				// permit source on this event thread.
				FetchParkingZonesAndPermits();
			}
		}

		/// <summary>
		/// Refreshes each invalidated zone from the engine's current entity, adding it to the cache
		/// if it was missing. Each entity has its own try.
		/// </summary>
		private void OnParkingZonesInvalidated(IEnumerable<EntityUpdateInfo> entities)
		{
			foreach (EntityUpdateInfo entity in entities)
			{
				try
				{
					lock (m_lock)
					{
						if (!(m_engine.GetEntity(entity.EntityGuid) is ParkingZone parkingZone))
						{
							m_logger.TraceError($"Unable to retrieve ParkingZone with guid [{entity.EntityGuid}]");
							continue;
						}
						string name = parkingZone.Name;
						int capacity = parkingZone.Occupancy.Capacity;
						int vehicles = parkingZone.Occupancy.Vehicles;
						m_logger.TraceDebug("Parking zone: " + name + " invalidated.  capacity: " + capacity + " occupancy: " + vehicles);
						// GetParkingZone takes m_lock again; Monitor locks are reentrant, so this
						// does not block.
						ParkingZoneModel parkingZoneModel = GetParkingZone(parkingZone.Guid);
						if (parkingZoneModel == null)
						{
							parkingZoneModel = new ParkingZoneModel(parkingZone.Guid, parkingZone.Name, Convert.ToInt32(parkingZone.Capacity), parkingZone.Occupancy.Vehicles);
							m_parkingZones.Add(parkingZone.Guid, parkingZoneModel);
						}
						parkingZoneModel.Update(name, Convert.ToInt32(capacity), vehicles);
					}
				}
				catch (Exception ex)
				{
					m_logger.TraceError("Error handling ParkingZoneInvalidated event: " + ex.Message, ex);
				}
			}
		}

		/// <summary>
		/// A single try surrounds the whole loop, so an exception skips the remaining entities;
		/// unknown guids are only logged.
		/// </summary>
		private void OnParkingZonesRemoved(IEnumerable<EntityUpdateInfo> entities)
		{
			try
			{
				foreach (EntityUpdateInfo entity in entities)
				{
					lock (m_lock)
					{
						if (!m_parkingZones.Remove(entity.EntityGuid))
						{
							m_logger.TraceWarning($"Unable to remove ParkingZone with guid [{entity.EntityGuid}] from cache");
						}
					}
				}
			}
			catch (Exception ex)
			{
				m_logger.TraceError("Error handling ParkingZoneRemoved event: " + ex.Message, ex);
			}
		}

		/// <summary>
		/// Public refresh that bypasses both refresh intervals.
		/// </summary>
		public void FetchParkingZonesAndPermits()
		{
			FetchParkingZonesAndPermits(force: true);
		}

		public ParkingPermitModel GetParkingPermit(Guid parkingPermit)
		{
			lock (m_lock)
			{
				// Returns null when the permit is not cached.
				m_permits.TryGetValue(parkingPermit, out var value);
				return value;
			}
		}

		public IEnumerable<ParkingPermitModel> GetParkingPermits()
		{
			lock (m_lock)
			{
				// Copies the values under the lock before sorting by permit name, so callers
				// enumerate a snapshot.
				return m_permits.Values.ToList().OrderBy((ParkingPermitModel parkingPermit) => parkingPermit.PermitName);
			}
		}

		/// <summary>
		/// Null when the zone is not cached.
		/// </summary>
		public ParkingZoneModel GetParkingZone(Guid parkingZone)
		{
			lock (m_lock)
			{
				if (m_parkingZones.TryGetValue(parkingZone, out var value))
				{
					return value;
				}
				return null;
			}
		}

		public IEnumerable<ParkingZoneModel> GetParkingZones()
		{
			lock (m_lock)
			{
				// Sorted into a list under the lock, so callers enumerate a snapshot.
				return m_parkingZones.Values.OrderBy((ParkingZoneModel parkingZone) => parkingZone.Name).ToList();
			}
		}

		/// <summary>
		/// Throws on null and logs only a change of the flag. The new value takes effect at the
		/// next timer tick or forced fetch.
		/// </summary>
		public void UpdateFreeFlowParking(PluginConfiguration pluginConfiguration)
		{
			if (pluginConfiguration == null)
			{
				throw new ArgumentNullException("pluginConfiguration");
			}
			if (pluginConfiguration.FreeFlowParkingEnabled != m_freeFlowParkingEnabled)
			{
				m_freeFlowParkingEnabled = pluginConfiguration.FreeFlowParkingEnabled;
				m_logger.TraceDebug("FreeFlow parking toggled.");
			}
		}

		private static bool IsParkingZoneEntity(EntityUpdateInfo entityUpdateInfo)
		{
			return entityUpdateInfo.EntityType == EntityType.ParkingZone;
		}

		/// <summary>
		/// Existing models are updated in place, so references already handed out see the new
		/// values; unknown ids store the given object itself.
		/// </summary>
		private void AddOrUpdatePermitModel(ParkingPermitModel permit)
		{
			lock (m_lock)
			{
				if (m_permits.TryGetValue(permit.PermitId, out var value))
				{
					m_logger.TraceDebug($"Updating permit {permit.PermitName} ({permit.PermitId})");
					value.Update(permit.PermitName, permit.Allocated, permit.Usage);
				}
				else
				{
					m_logger.TraceDebug($"Adding permit {permit.PermitName} ({permit.PermitId})");
					m_permits.Add(permit.PermitId, permit);
				}
			}
		}

		/// <summary>
		/// Runs at most once per minute. With the 10-minute limit, a zone last updated 10 min 30 s
		/// ago is removed, while one updated 9 minutes ago stays.
		/// </summary>
		private void CleanExpiredPermitsAndZones()
		{
			lock (m_lock)
			{
				DateTime utcNow = DateTime.UtcNow;
				if (utcNow - m_lastCleanupTimeUtc > TimeSpan.FromMinutes(1.0))
				{
					// GetParkingZones already snapshots with ToList, so removing from
					// m_parkingZones here is allowed.
					foreach (ParkingZoneModel item in GetParkingZones())
					{
						if (DateTime.UtcNow - item.LastUpdateTimeUtc > STALE_DATA_TIME_SPAN)
						{
							m_logger.TraceWarning($"Removing stale zone {item.Name} with id {item.Guid} because it has not been updated since {item.LastUpdateTimeUtc}");
							m_parkingZones.Remove(item.Guid);
						}
					}
					// GetParkingPermits copies the values with ToList before OrderBy, so removing
					// from m_permits during this loop is allowed.
					foreach (ParkingPermitModel parkingPermit in GetParkingPermits())
					{
						if (DateTime.UtcNow - parkingPermit.LastUpdateUtc > STALE_DATA_TIME_SPAN)
						{
							m_logger.TraceWarning($"Removing stale permit {parkingPermit.PermitName} with id {parkingPermit.PermitId} because it has not been updated since {parkingPermit.LastUpdateUtc}");
							m_permits.Remove(parkingPermit.PermitId);
						}
					}
					m_lastCleanupTimeUtc = utcNow;
				}
			}
		}

		/// <summary>
		/// Starts page 1 of an asynchronous query for all parking zone entities; results arrive in
		/// OnFetchParkingZonesQueryReceived.
		/// </summary>
		private void FetchParkingZones()
		{
			m_logger.TraceDebug("Starting query for parking zones.");
			if (!(m_engine.ReportManager.CreateReportQuery(ReportType.EntityConfiguration) is EntityConfigurationQuery entityConfigurationQuery))
			{
				m_logger.TraceError("Unable to create query.");
				return;
			}
			entityConfigurationQuery.EntityTypeFilter.Add(EntityType.ParkingZone, Array.Empty<byte>());
			entityConfigurationQuery.DownloadAllRelatedData = true;
			entityConfigurationQuery.PageSize = 500;
			entityConfigurationQuery.Page = 1;
			entityConfigurationQuery.BeginQuery(OnFetchParkingZonesQueryReceived, entityConfigurationQuery);
		}

		/// <summary>
		/// force skips the interval checks, but permits are still skipped while free flow parking
		/// is disabled. For example, 20 seconds since the last permit refresh exceeds 15, so
		/// permits refresh; 3 minutes since the last zone query is under 5, so zones wait.
		/// </summary>
		private void FetchParkingZonesAndPermits(bool force)
		{
			DateTime utcNow = DateTime.UtcNow;
			if (m_freeFlowParkingEnabled && (force || utcNow - m_lastParkingPermitUpdateUTC > PARKING_PERMIT_REFRESH_RATE))
			{
				foreach (ParkingPermitModel parkingPermit in m_permitSource.GetParkingPermits())
				{
					AddOrUpdatePermitModel(parkingPermit);
				}
				m_lastParkingPermitUpdateUTC = DateTime.UtcNow;
			}
			if (force || utcNow - m_lastParkingZoneUpdateUTC > PARKING_ZONE_REFRESH_RATE)
			{
				FetchParkingZones();
				// Records when the query was started, not when its pages finished.
				m_lastParkingZoneUpdateUTC = DateTime.UtcNow;
			}
		}

		/// <summary>
		/// Each engine event becomes an observable that is filtered to parking zone entries and
		/// routed to its handler. The casts to INotifyEntityInvalidated and INotifyEntityRemoved
		/// run when each subscription attaches its handler.
		/// </summary>
		private void SubscribeEvents()
		{
			m_disposables.Add(Observable.FromEventPattern((EventHandler<EntitiesInvalidatedEventArgs> evt) => ((INotifyEntityInvalidated)m_engine).EntitiesInvalidated += evt, delegate(EventHandler<EntitiesInvalidatedEventArgs> evt)
			{
				((INotifyEntityInvalidated)m_engine).EntitiesInvalidated -= evt;
			}).Select(delegate(EventPattern<EntitiesInvalidatedEventArgs> x)
			{
				EntitiesInvalidatedEventArgs eventArgs = x.EventArgs;
				return eventArgs.Entities.Where(IsParkingZoneEntity);
			}).Subscribe(OnParkingZonesInvalidated));
			m_disposables.Add(Observable.FromEventPattern((EventHandler<EntitiesAddedEventArgs> evt) => m_engine.EntitiesAdded += evt, delegate(EventHandler<EntitiesAddedEventArgs> evt)
			{
				m_engine.EntitiesAdded -= evt;
			}).Select(delegate(EventPattern<EntitiesAddedEventArgs> x)
			{
				EntitiesAddedEventArgs eventArgs = x.EventArgs;
				return eventArgs.Entities.Where(IsParkingZoneEntity);
			}).Subscribe(OnParkingZonesAdded));
			m_disposables.Add(Observable.FromEventPattern((EventHandler<EntitiesRemovedEventArgs> evt) => ((INotifyEntityRemoved)m_engine).EntitiesRemoved += evt, delegate(EventHandler<EntitiesRemovedEventArgs> evt)
			{
				((INotifyEntityRemoved)m_engine).EntitiesRemoved -= evt;
			}).Select(delegate(EventPattern<EntitiesRemovedEventArgs> x)
			{
				EntitiesRemovedEventArgs eventArgs = x.EventArgs;
				return eventArgs.Entities.Where(IsParkingZoneEntity);
			}).Subscribe(OnParkingZonesRemoved));
		}

		/// <summary>
		/// Timer callback on a thread-pool thread. Exceptions are caught here because an unhandled
		/// exception in a System.Threading.Timer callback ends the process. Cleanup runs before the
		/// throttled fetch.
		/// </summary>
		private void UpdateParkingData(object state)
		{
			try
			{
				CleanExpiredPermitsAndZones();
				FetchParkingZonesAndPermits(force: false);
			}
			catch (Exception ex)
			{
				m_logger.TraceError(ex, "Error updating parking data: " + ex.Message);
			}
		}
	}
}

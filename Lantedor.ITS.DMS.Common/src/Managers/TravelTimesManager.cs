/*
 * Caches travel-time routes gathered from roles whose SubType equals the travel time plugin
 * identifier. After Initialize, a timer runs 15 seconds later and then every 30 seconds. Each run
 * queries Role entities, sends a Request to each matching role, and merges the returned routes
 * into m_routes by their id. Routes are added or replaced but never removed here, and m_routes
 * itself is the lock for every read and write.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Lantedor.ITS.Common.ITSCommon;
using Lantedor.ITS.Common.TravelTimeEngine;
using static Lantedor.ITS.Common.TravelTimeEngine.Public.RequestModels.GetTtEntities;
using Lantedor.ITS.DMS.Common.Contracts;
using Lantedor.Sdk;
using Lantedor.Sdk.Entities;
using Lantedor.Sdk.Queries;
using Common.Logging;

namespace Lantedor.ITS.DMS.Common.Managers
{
	public class TravelTimesManager : ITravelTimesManager, IDisposable
	{
		private bool m_disposed;

		private readonly IEngine m_engine;

		private static readonly ILog Logger = LogManager.GetLogger(typeof(TravelTimesManager));

		private readonly Dictionary<Guid, Route> m_routes = new Dictionary<Guid, Route>();

		private Timer m_updateTimer;

		public TravelTimesManager(IEngine engine)
		{
			m_engine = engine;
		}

		/// <summary>
		/// Returns a name-sorted copy, so callers can enumerate it without the lock.
		/// </summary>
		public IEnumerable<Route> GetRoutes()
		{
			lock (m_routes)
			{
				return m_routes.Values.OrderBy((Route route) => route.RouteName).ToList();
			}
		}

		public Route GetRoute(Guid routeId)
		{
			Route value;
			lock (m_routes)
			{
				m_routes.TryGetValue(routeId, out value);
			}
			return value;
		}

		/// <summary>
		/// A string that is not a GUID is hashed with MD5 over its Encoding.Default bytes, and the
		/// 16-byte hash becomes the Guid key, so the same string maps to the same key each time.
		/// </summary>
		public Route GetRoute(string routeId)
		{
			if (!Guid.TryParse(routeId, out var result))
			{
				using (MD5 mD = MD5.Create())
				{
					byte[] inputBytes = mD.ComputeHash(Encoding.Default.GetBytes(routeId));
					result = new Guid(inputBytes);
				}
			}
			Route value;
			lock (m_routes)
			{
				m_routes.TryGetValue(result, out value);
			}
			return value;
		}

		public void Initialize()
		{
			// Until this is called no updates run, and GetRoutes returns an empty list.
			m_updateTimer = new Timer(UpdateTravelTimes, null, TimeSpan.FromSeconds(15.0), TimeSpan.FromSeconds(30.0));
		}

		private void UpdateTravelTimes(object state)
		{
			Logger.Debug("Starting travel times manager update.");
			LoadConfigs();
			Logger.Debug("Completed travel times manager update.");
		}

		private void LoadConfigs()
		{
			try
			{
				if (!(m_engine.ReportManager.CreateReportQuery(ReportType.EntityConfiguration) is EntityConfigurationQuery entityConfigurationQuery))
				{
					Logger.Error("Could not create entity configuration query");
					return;
				}
				entityConfigurationQuery.EntityTypeFilter.Add(EntityType.Role, Array.Empty<byte>());
				entityConfigurationQuery.BeginQuery(OnGetRolesQueryReceived, entityConfigurationQuery);
			}
			catch (Exception ex)
			{
				Logger.Warn("Error running Roles query: " + ex.Message);
			}
		}

		private void OnGetRolesQueryReceived(IAsyncResult ar)
		{
			try
			{
				if (!(ar.AsyncState is EntityConfigurationQuery entityConfigurationQuery))
				{
					return;
				}
				foreach (DataRow row in entityConfigurationQuery.EndQuery(ar).Data.Rows)
				{
					// Only roles whose SubType equals the travel time plugin identifier get a
					// request. Each reply is handled on its own callback with its own try, so one
					// failed reply does not affect the others.
					if (m_engine.GetEntity((Guid)row[0]) is Role role && !(role.SubType != Constants.TravelTimePluginIdentifier))
					{
						Request request = new Request();
						m_engine.RequestManager.BeginSendRequest(role.Guid, request, delegate(IAsyncResult ar2)
						{
							try
							{
								Response response = m_engine.RequestManager.EndSendRequest<Response>(ar2);
								// Unsuccessful responses are ignored, leaving the cached routes as
								// they were.
								if (response.Success)
								{
									int count;
									lock (m_routes)
									{
										foreach (Route route in response.Routes)
										{
											// The indexer overwrites a route with the same id, so
											// repeated updates replace it rather than adding a
											// duplicate.
											m_routes[route.GetId()] = route;
										}
										count = m_routes.Count;
									}
									Logger.Info("Route count is now: " + count);
								}
							}
							catch (Exception ex3)
							{
								Logger.Error("Error occurred during response handling", ex3);
							}
						}, null);
					}
				}
			}
			catch (Exception ex2)
			{
				Logger.Error(ex2);
			}
		}

		/// <summary>
		/// Only the timer is released; cached routes stay. The null-conditional covers Initialize
		/// never having been called.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (!m_disposed)
			{
				if (disposing)
				{
					m_updateTimer?.Dispose();
				}
				m_disposed = true;
			}
		}

		public void Dispose()
		{
			Dispose(disposing: true);
			GC.SuppressFinalize(this);
		}

		 ~TravelTimesManager()
		{
			Dispose(disposing: false);
		}
	}
}

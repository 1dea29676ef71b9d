/*
 * Keeps one WCF client proxy per session id in a single static container, along with the caller's
 * host address. The session id is taken from the last segment of the request URL. Callers get a
 * proxy through Client, which creates one on first use and replaces a faulted one; CloseClient,
 * KickClient and ClearClientSession queue their teardown on the thread pool. A one-shot timer
 * sweeps idle entries: each tick closes the ids not fetched since the previous tick, then marks
 * every current id for the next tick. Map access is guarded by locking _map, while proxy Close
 * calls and database deletes run outside the lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using System.Web;
using System.ServiceModel;

using Beldevo.Brabetra.Client.Contract;
using System.Data;
using Beldevo.Brabetra.Client.Common;
using Dapper;
using Beldevo.Brabetra.Web;

namespace Beldevo.Brabetra.Client
{
	public static class ClientSession
	{
		private class SessionContainer
		{
			/// <summary>
			/// Sweep interval in milliseconds. An entry left idle is closed on the second tick
			/// after its last Fetch, so after one to two minutes.
			/// </summary>
			private const int CleanPeriod = 60 * 1000;
			Dictionary<string, ElecrocClientClient> _map;
			Dictionary<string, string> _ipMap;
			/// <summary>
			/// Ids marked at the last tick. Fetch removes an id from this set, so whatever is still
			/// here at the next tick was not used in between.
			/// </summary>
			HashSet<string> _watched;
			Timer _cleanTimer;

			public SessionContainer()
			{
				StringComparer comp = StringComparer.OrdinalIgnoreCase;
				_map = new Dictionary<string, ElecrocClientClient>(comp);
				_ipMap = new Dictionary<string, string>(comp);
				_watched = new HashSet<string>(comp);
				_cleanTimer = new Timer(state =>
				{
					ClearDead();

					lock (_map)
					{
						_watched.UnionWith(_map.Keys);
					}

					// The timer has period 0 and is re-armed only here, after the sweep ends, so
					// two sweeps never overlap.
					_cleanTimer.Change(CleanPeriod, 0);
				});
				_cleanTimer.Change(CleanPeriod, 0);
			}

			void ClearDead()
			{
				List<string> corpses;
				lock (_map)
				{
					if (_watched.Count == 0)
						return;
					corpses = _watched.ToList();

					_watched.Clear();
				}

				foreach (string id in corpses)
				{
					this.Close(id);
				}
			}

			public ElecrocClientClient Fetch(string id)
			{
				ElecrocClientClient cln;
				lock (_map)
				{
					if (_map.TryGetValue(id, out cln))
					{
						_watched.Remove(id);
					}
					else
					{
						_map[id] = cln = new ElecrocClientClient();
						// Reads HttpContext.Current, so a new entry can only be created on a
						// request thread.
						_ipMap[id] = HttpContext.Current.Request.UserHostAddress;
					}
				}

				// 避免卡在失效的WCF客户端上
				if (cln.State == CommunicationState.Faulted)
				{
					this.Close(id);
					// The recursive call creates a fresh proxy under the same id. Close has
					// already deleted the id's row from the Client table.
					return this.Fetch(id);
				}

				return cln;
			}
			/// <summary>
			/// Unlike Close, this drops the proxy without deleting the id's row from the Client
			/// table.
			/// </summary>
			public void Kick(string id)
			{
				ElecrocClientClient cls;
				lock (_map)
				{
					if (_map.TryGetValue(id, out cls))
					{
						_map.Remove(id);
						_ipMap.Remove(id);
					}
				}

				if (cls == null)
					return;

				try
				{
					cls.Close();
				}
				catch
				{
					cls.Abort();
				}
			}

			public void Close(string id)
			{
				ElecrocClientClient cls;
				lock (_map)
				{
					if (_map.TryGetValue(id, out cls))
					{
						_map.Remove(id);
						_ipMap.Remove(id);
					}
				}

				// The database row is removed even when no proxy is held for the id.
				if (cls == null)
				{
					//DB中记录客户端
					ClearClientRecord(id);
					return;
				}

				try
				{
					// If Close throws, the proxy is aborted in the catch and the Client row stays.
					cls.Close();
					//DB中记录客户端
					ClearClientRecord(id);
				}
				catch
				{
					cls.Abort();
				}
			}

			/// <summary>
			/// 存入DB中的客户端记录的处理
			/// </summary>
			/// <param name="guid">客户端guid</param>
			/// <returns>存入DB受影响的行数</returns>
			private int ClearClientRecord(string guid)
			{
				//数据库中删除客户端记录
				using (IDbConnection conn = DBConfig.OpenConnection())
				{
					try
					{
						// dapper中的SQL语句Parameter为 @paramName
						IDbTransaction trans = conn.BeginTransaction();
						// The parameterised Dapper delete returns the number of rows removed,
						// which is 0 when no row has this guid.
						int row = conn.Execute("DELETE FROM Client  WHERE guid = @guid",
						   new { guid = guid }, trans);
						trans.Commit();
						return row;
					}
					finally
					{
						conn.Close();
					}
				}
			}

			public int GetContainSize()
			{
				return _map.Count();
			}

			public string getClientList()
			{
				string retStr = "";
				lock (_map)
				foreach (string guid in _ipMap.Keys)
				{
					// Each address is followed by "@", so two sessions give "A@B@"; no sessions
					// give an empty string.
					retStr += _ipMap[guid] + "@";
				}
				return retStr;
			}

			public List<string> getLoginedClients()
			{
				List<string> lists;
				lock (_map) lists = new List<string>(_ipMap.Keys);

				return lists;
			}
		}

		static SessionContainer _container = new SessionContainer();

		public static string SessionID()
		{
			var urls = HttpContext.Current.Request.Url.Segments;
			var url = urls[urls.Length - 1];
			// Example: the path "/svc/ab%20c/" has the last segment "ab%20c/", which gives the id
			// "ab c".
			string id = Uri.UnescapeDataString(url.Trim('/'));

			return id;
		}

		public static IElecrocClient Client(string sessionID)
		{
			return _container.Fetch(sessionID);
		}
		public static IElecrocClient Client()
		{
			return Client(SessionID());
		}

		public static void CloseClient()
		{			
			// The id is read here on the request thread, because the queued work item has no HTTP
			// context.
			string id = SessionID();
			ThreadPool.UnsafeQueueUserWorkItem(s => _container.Close(id), null);
		}

		public static void KickClient(string id)
		{
			ThreadPool.UnsafeQueueUserWorkItem(s => _container.Kick(id), null);
		}
		
		public static void ClearClientSession(string id)
		{
			ThreadPool.UnsafeQueueUserWorkItem(s => _container.Close(id), null);
		}

		/*GetLoginedNumber 获取登录客户端数量*/
		public static int GetLoginedNumber()
		{
			return _container.GetContainSize();
		}

		/*GetLoginedName 获取客户端的机器名*/
		public static string GetLoginedName()
		{
			return _container.getClientList();
		}

		/*GetLoginedClients 获取登陆客户端列表，即其IP地址*/
		public static List<string> getLoginedClients()
		{
			return _container.getLoginedClients();
		}
	}
}

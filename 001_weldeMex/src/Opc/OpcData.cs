/*
 * Keeps a list of OPC server connections, each found by ProgID, and passes their item data on
 * through one DataChange event. SetActiveState is the entry point: it creates and connects servers
 * on first use, counts how many VT entries use each item, and switches items and monitoring on or
 * off to match. A one-second timer drives two background jobs. One re-reads items whose values are
 * old, and the other reconnects servers that dropped. Each job starts only when its counter
 * reaches its interval and no earlier run of it is still going. Server machine names come from
 * opcServers.ini next to the executable.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using weldeMex.Opc;
using weldeMex.KS;
using System.Windows.Forms;
using System.IO;

namespace weldeMex.Opc
{
	public class OpcData : List<ksOpcServer>, IDisposable
	{
		/// <summary>
		/// Every OpcData created adds itself here, and the finalizer removes it again.
		/// </summary>
		public static List<OpcData> opcDatas;
		public event EventHandler OnOldItemsThreadStart;
		public event EventHandler OnOldItemsThreadStop;
		public event EventHandler OnCheckConnectionsThreadStart;
		public event EventHandler OnCheckConnectionsThreadStop;
		public event EventHandler OnServerAdd;
		public event DataChangeEventHandler DataChange;
		private int _oldTimeSpan = 10;

		private System.Timers.Timer _timer;
		private int _oldCount;
		private Thread _oldItemsThread;
		private Thread _checkConnectionsThread;
		private int _checkConnectionCount;
		private int _oldItemsCheckInterval = 30;
		private int _connectionsCheckInterval = 10;

		private int _updateRate = 3000;

		public OpcData()
		{
			Enabled = true;
			if (opcDatas == null)
			{
				opcDatas = new List<OpcData>();
			}
			opcDatas.Add(this);

			_opcServersINI = new OpcServersINI();

			_timer = new System.Timers.Timer();
			_timer.Interval = 1000;
			_timer.Enabled = true;
			// The handler runs once per second, so each counter counts seconds: with the defaults
			// the old-items read starts on the 30th tick and the connection check on the 10th. The
			// counter is incremented even while the earlier thread still runs, so it stays at or
			// above the interval and the next run starts on the first tick after the worker clears
			// its field.
			_timer.Elapsed += (sender, e) =>
				{
					if (++_oldCount >= _oldItemsCheckInterval && _oldItemsThread == null)
					{
						_oldCount = 0;
						_oldItemsThread = new Thread(ReadOldItems);
						_oldItemsThread.Start();
					}
					if (++_checkConnectionCount >= _connectionsCheckInterval && _checkConnectionsThread == null)
					{
						_checkConnectionCount = 0;
						_checkConnectionsThread = new Thread(CheckConnections);
						_checkConnectionsThread.Start();
					}
				};
		}

		~OpcData()
		{
			foreach (ksOpcServer srv in this)
			{
				srv.Disconnect();
			}
			opcDatas.Remove(this);
		}

		/// <summary>
		/// Получает или задает флаг, указывающий, обрабатывать ли входящие события OPC-серверов
		/// </summary>
		public bool Enabled { get; set; }

		public int UpdateRate
		{
			get { return _updateRate; }
			set
			{
				_updateRate = value;
				// New servers take _updateRate when they are created; this loop pushes a changed
				// rate to the servers already in the list.
				foreach (ksOpcServer srv in this)
				{
					srv.UpdateRate = value;
				}
			}
		}

		/// <summary>
		/// Получает или задает интервал проверки старых значений (сек).
		/// Значение по умолчанию: 30
		/// </summary>
		public int OldItemsCheckInterval
		{
			get { return _oldItemsCheckInterval; }
			set { _oldItemsCheckInterval = value; }
		}

		/// <summary>
		/// Получает или задает интервал времени, в течении которого считывание данных считается успешным (сек).
		/// Значение по умолчанию: 10
		/// </summary>
		public int OldItemsTimeSpan { get { return _oldTimeSpan; } set { _oldTimeSpan = value; } }

		/// <summary>
		/// Получает или задает интервал проверки соединений (сек).
		/// Значение по умолчанию: 10
		/// </summary>
		public int ConnectionsCheckInterval
		{
			get { return _connectionsCheckInterval; }
			set { _connectionsCheckInterval = value; }
		}

		class OpcServersINI
		{
			string INIFILE = Application.StartupPath + @"\opcServers.ini";

			/// <summary>
			/// Each non-empty line has the form "ProgID: host1; host2, host3". Lines without a
			/// colon are skipped. The text before the first colon names the server, and the rest is
			/// split on ';' or ',' with blank names dropped, giving machines host1, host2 and
			/// host3.
			/// </summary>
			public OpcServersINI()
			{
				_servers = new List<ServerMachines>();
				if (File.Exists(INIFILE))
				{
					string[] lines = File.ReadAllLines(INIFILE);
					foreach (string line in lines)
					{
						string str = line.Trim();
						if (str == "")
							continue;
						int index = str.IndexOf(':');
						if (index == -1)
							continue;
						string server = str.Substring(0, index);
						str = str.Substring(index + 1);
						string[] machines = str.Split(new char[] { ';', ',', '\n' });
						ServerMachines srvMachs = new ServerMachines();
						srvMachs.server = server;
						foreach (string m in machines)
						{
							string mach = m.Trim();
							if (mach != "")
								srvMachs.Add(mach);
						}
						_servers.Add(srvMachs);
					}
				}
			}

			private List<ServerMachines> _servers;

			/// <summary>
			/// Returns the machines of the first entry whose name equals the ProgID exactly and
			/// that lists at least one machine; otherwise returns null.
			/// </summary>
			public string[] GetServerMachines(string server)
			{
				foreach (ServerMachines m in _servers)
				{
					if (m.server == server && m.Count > 0)
					{
						return m.ToArray();
					}
				}
				return null;
			}

			class ServerMachines : List<string>
			{
				public string server;

				public ServerMachines() {}
			}
		}
		private OpcServersINI _opcServersINI;

		/// <summary>
		/// The timer is stopped first so that no new worker thread can start while the running ones
		/// are aborted and the servers disposed.
		/// </summary>
		public void Dispose()
		{
			_timer.Enabled = false;
			_timer.Dispose();
			if (_oldItemsThread != null)
			{
				_oldItemsThread.Abort();
			}
			if (_checkConnectionsThread != null)
			{
				_checkConnectionsThread.Abort();
			}
			foreach (ksOpcServer srv in this)
			{
				srv.Dispose();
			}
		}

		public int IndexOf(string ProgID)
		{
			for (int i = 0; i < Count; i++)
			{
				if (this[i].ProgID == ProgID)
					return i;
			}
			return -1;
		}

		/// <summary>
		/// Returns null when the ProgID is unknown or the server has no sorted item list yet.
		/// </summary>
		public OpcItem GetItem(string progID, string itemID)
		{
			int index = IndexOf(progID);
			if (index != -1 && this[index].SortedItems != null)
				return this[index].SortedItems[itemID];
			return null;
		}

		/// <summary>
		/// First adjusts use counts, creating servers as needed. Then, for each server, it collects
		/// the items whose active flag no longer matches their count (count above zero but inactive
		/// when activating, count zero but active when deactivating) and sends them to the server
		/// in one call.
		/// </summary>
		public void SetActiveState(VT[] list, bool state)
		{
			foreach (VT vt in list)
			{
				SetActiveState(vt, state);
			}

			for (int i = 0; i < Count; i++)
			{
				ksOpcServer srv = this[i];
				if (srv.Items == null)
					continue;
				List<OpcItem> itemsToActivate = new List<OpcItem>();
				foreach (OpcItem item in srv.Items)
				{
					if (state)
					{
						if (item.useCount > 0 && !item.active)
							itemsToActivate.Add(item);
					}
					else
					{
						if (item.useCount == 0 && item.active)
							itemsToActivate.Add(item);
					}
				}
				if (itemsToActivate.Count > 0)
				{
					if (srv.IsConnected && srv.Items != null && srv.Items.Count > 0)
					{
						try
						{
							srv.SetActiveState(itemsToActivate.ToArray(), state);
							if (state)
							{
								if (srv.CancelAsyncID == 0)
								{
									// Monitoring starts only if none is running; i is the list
									// index, the same number the server was constructed with.
									srv.StartMonitor(i);
								}
							}
							else if (!srv.ContainsActiveItems())
							{
								srv.StopMonitor();
							}
						}
						catch
						{
							// On failure the server is disconnected and its failure count raised,
							// which leaves it for CheckConnections to reconnect.
							srv.Disconnect();
							srv.unsuccess++;
						}
					}
				}
			}
		}

		void SetActiveState(VT v, bool state)
		{
			ksOpcServer srv;
			int index = IndexOf(v.ProgID);
			if (index == -1)
			{
				// The constructor gets Count, which is the index the server takes once it is added
				// just below.
				srv = new ksOpcServer(Count) { ProgID = v.ProgID, UpdateRate = _updateRate };
				srv.DataChange += DataChanged;
				Add(srv);
				if (OnServerAdd != null)
				{
					OnServerAdd(srv, EventArgs.Empty);
				}
				Activate(srv, true);
			}
			else
			{
				srv = this[index];
			}
			// Without a sorted item list the use is not counted and no node is recorded.
			if (srv.SortedItems == null)
				return;

			OpcItem item = srv.SortedItems[v.ItemID];
			item.useCount += state ? 1 : -1;
			if (item.nodes == null)
			{
				item.nodes = new List<ksNode>();
			}
			item.nodes.Add(v.Node);
		}

		/// <summary>
		/// Connects to the first machine listed for the ProgID in the ini file, or leaves
		/// MachineName unchanged when none is listed. Connect errors are swallowed, and IsConnected
		/// decides the rest. Browsing rebuilds the item list and resets every item to inactive with
		/// a zero count, so callers ask for it only for a new server or one with no items.
		/// </summary>
		void Activate(ksOpcServer server, bool doBrowse)
		{
			server.machines = _opcServersINI.GetServerMachines(server.ProgID);
			if (server.machines != null)
			{
				server.MachineName = server.machines[0];
			}
			try
			{
				server.Connect();
			}
			catch
			{
			}

			if (server.IsConnected)
			{
				try
				{
					if (doBrowse)
					{
						Thread.Sleep(100);
						server.Browse();
						foreach (OpcItem item in server.Items)
						{
							item.active = false;
							item.useCount = 0;
						}
					}
					if (server.Items.Count > 0)
					{
						server.CreateItems(server.Items, server.UpdateRate);
					}
					try
					{
						// A failure to subscribe to shutdown notices does not count as a failed
						// activation.
						server.AdviseShutdown();
					}
					catch { }
				}
				catch
				{
					server.Disconnect();
					server.unsuccess++;
				}
			}
		}

		/// <summary>
		/// Forwards server data to subscribers only while Enabled is set.
		/// </summary>
		void DataChanged(object sender, DataChangeEventArgs e)
		{
			if (Enabled && DataChange != null)
			{
				DataChange(sender, e);
			}
		}

		void ReadOldItems()
		{
			if (OnOldItemsThreadStart != null)
			{
				OnOldItemsThreadStart(this, EventArgs.Empty);
			}
			// ToArray takes a snapshot, so servers added by SetActiveState during the loop do not
			// disturb the enumeration.
			foreach (ksOpcServer srv in ToArray())
			{
				try
				{
					srv.ReadOldItems(TimeSpan.FromSeconds(_oldTimeSpan));
				}
				catch
				{
					srv.Disconnect();
				}
			}
			// Clearing the field lets the timer start the next run; this happens before the stop
			// event is raised.
			_oldItemsThread = null;
			if (OnOldItemsThreadStop != null)
			{
				OnOldItemsThreadStop(this, EventArgs.Empty);
			}
		}

		void CheckConnections()
		{
			if (OnCheckConnectionsThreadStart != null)
			{
				OnCheckConnectionsThreadStart(this, EventArgs.Empty);
			}
			int i = 0;
			foreach (ksOpcServer srv in ToArray())
			{
				if (!srv.IsConnected)
				{
					// Browses only when the server has no items, so the use counts of known items
					// survive a reconnect and are used below to restore which items are active.
					Activate(srv, srv.Items == null || srv.Items.Count == 0);
					if (srv.IsConnected)
					{
						try
						{
							srv.UpdateRate = UpdateRate;
							foreach (OpcItem item in srv.Items)
							{
								item.active = item.useCount > 0;
							}
							srv.StartMonitor(i);
						}
						catch
						{
							srv.Disconnect();
							srv.unsuccess++;
						}
					}
				}
				// i counts every server, connected or not, so it stays equal to the server's list
				// position.
				i++;
			}
			_checkConnectionsThread = null;
			if (OnCheckConnectionsThreadStop != null)
			{
				OnCheckConnectionsThreadStop(this, EventArgs.Empty);
			}
		}
	}
}

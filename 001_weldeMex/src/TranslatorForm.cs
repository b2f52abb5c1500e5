/*
 * Reads a tree of devices and OPC tags from a binary stream, subscribes to those tags, and
 * forwards each batch of value changes as compressed packets, either over UDP or to one accepted
 * TCP client. The constructor builds the tree and grid, reads the configuration, starts a
 * background transmit thread, and then activates OPC polling. OPC data-change callbacks group the
 * changed items by the root node of their tree nodes and serialize each group with createPacket.
 * Each packet is queued in _datagrams, and the transmit thread drains that queue in order,
 * recording send times in _send and _deviceSend. A one-second UI timer trims those records to the
 * last hour and shows them. Free tears down the network objects, the thread and the OPC data, and
 * it is the only way the form actually closes; a user close only hides it.
 */
namespace weldeMex
{
	using System;
	using System.Windows.Forms;
	using System.ComponentModel;
	using System.Drawing;
	using System.Net;
	using System.Net.Sockets;
	using System.Threading;
	using System.Collections.Generic;
	using System.IO;

	using KS;
	using Device;

	using Opc;
	using ItemsList = System.Collections.Generic.List<Opc.OpcItem>;

	using Microsoft.Win32;

	public class TranslatorForm : Form, IOnFirstShow, IFree
	{
		TranslatorData _config;

		weldeMexTree _tree = null;
		ksGrid _grid = null;

		List<string> _types = null;

		/// <summary>
		/// A packet waiting to be sent, together with the root tree node it was built for, so that
		/// a successful send can be counted against that node's index in _deviceSend.
		/// </summary>
		class Datagram
		{
			internal string ip;
			internal int port;
			internal int tag;
			internal byte[] buffer;
			internal ksNode node;

			public Datagram(string ip, byte[] buffer, int port, int tag, ksNode node)
			{
				this.ip = ip;
				this.port = port;
				this.buffer = buffer;
				this.tag = tag;
				this.node = node;
			}
		}

		/// <summary>
		/// Queue shared between the OPC callback thread, which appends, and the transmit thread,
		/// which removes from the front; both sides change it only while holding a lock on the list
		/// itself.
		/// </summary>
		List<Datagram> _datagrams = new List<Datagram>();

		/// <summary>
		/// Time of every successful send; the timer cuts it to the last hour and shows its count in
		/// sendLabel2.
		/// </summary>
		List<DateTime> _send = new List<DateTime>();
		/// <summary>
		/// One list of send times per top-level tree node, matched by node index; the constructor
		/// sizes it after the tree is read, and PostPaint and getStr index into it.
		/// </summary>
		List<List<DateTime>> _deviceSend = new List<List<DateTime>>();

		OpcData _opcData = null;

		Thread _transmitThread = null;

		TcpListener _tcpListener = null;

		UdpClient _udpClient = null;

		/// <summary>
		/// Makes OnFirstShow do its work only once.
		/// </summary>
		bool _isUpdated = false;

		/// <summary>
		/// Set only by Free; until then, a user close is turned into Hide in
		/// TranslatorForm_FormClosing.
		/// </summary>
		bool _allowExit = false;

		System.Windows.Forms.Timer _timer;

		IContainer components = null;
		Button closeButton;
		Panel panel1;
		Label sendLabel;
		Label sendLabel2;
		Label label17;
		Label label18;

		/// <summary>Конструктор</summary>
		public TranslatorForm(BinaryReader reader)
		{
			// The tree must exist before readConfig fills it, and _deviceSend must be sized to the
			// read tree before the transmit thread and the OPC callbacks can use node indexes.
			InitializeComponent();
			label17.Text = DateTime.Now.ToString();

			init();
			readConfig(reader);

			foreach (ksNode node in _tree.Nodes)
				_deviceSend.Add(new List<DateTime>());

			if (_config.Protocol == Protocol.Udp)
				_transmitThread = new Thread(transmitUdp);
			else
				_transmitThread = new Thread(transmitTcp);

			_transmitThread.Start();

			// OPC polling starts last, after the transmit thread is already running, so the first
			// queued packets are picked up at once.
			createOpcData();
		}

		/// <summary>Корректное закрытие формы</summary>
		public void Free()
		{
			// Teardown order: network objects first, then the transmit thread, then OPC data, and
			// only then _allowExit, so the final Close is not cancelled by the FormClosing
			// handler.
			addLog(string.Format("{0}: Ликвидация формы...", _config.name));

			clearTcpListener();
			clearUdpClient();

			if (_transmitThread != null)
			{
				_transmitThread.Abort();
				_transmitThread = null;

				addLog(string.Format("{0}: Остановлен передающий поток.", _config.name));
			}

			if (_opcData != null)
				_opcData.Dispose();

			_allowExit = true;

			// If calling Close directly throws, for example when Free runs off the form's thread,
			// the call is repeated through Invoke on the form's thread.
			try { doClose(); }
			catch { Invoke(new InvokeDelegate(doClose)); }
		}

		/// <summary>Обработчик первой отрисовки окна</summary>
		public void OnFirstShow()
		{
			// Makes the top-level rows visible and row-selectable, then starts a one-second UI
			// timer. Each tick trims the statistics to one hour, updates the packet count and
			// repaints the tree and grid, so send counts and live tag values refresh without any
			// event from the worker threads.
			if (!_isUpdated)
			{
				// перерисовка дерева
				_tree.BeginUpdate();
				ksNode n;
				for (n = _tree.Nodes.First; n != null; n = n.Next)
				{
					n.Visible = n.RowSelect = true;
				}
				_tree.EndUpdate();

				_timer = new System.Windows.Forms.Timer();

				_timer.Interval = 1000;
				_timer.Enabled = true;
				_timer.Tick += delegate
				{
					trimStatistic();

					sendLabel2.Text = _send.Count.ToString();

					_tree.Invalidate();
					_grid.Invalidate();
				};

				_isUpdated = true;
			}
		}

		void init()
		{
			ksContainer2 container = new ksContainer2();
			container.Parent = panel1;
			container.Dock = DockStyle.Fill;
			container.SplitterDistance = 300; // ВАЖНО: после Parent
			container.CaptionHeight = 26;

			_tree = (weldeMexTree)container.Tree;
			_grid = container.AddGrid(100, 100);

			InitGrid();
			InitTypes();

			// отображать количество отправленных пакетов
			_tree.PostPaint += delegate(object sender, PaintEventArgs e)
			{
				for (int i = 0; i < _tree.Nodes.Count; i++)
				{
					ksNode n = _tree.Nodes[i];
					NodeGeometry g = n.GetGeometry();
					e.Graphics.DrawString(string.Format("({0})", _deviceSend[i].Count), _tree.Font, n.Focused ? Brushes.White : Brushes.Silver, g.Text.Right, g.Text.Top);
				}
			};
		}

		void InitGrid()
		{
			_grid.AddColumn(1, 50, "ID");
			_grid.AddColumn(2, 70, "Тип");
			_grid.AddColumn(3, 70, "Значение");
			_grid.AddColumn(4, 55, "Качество");
			_grid.AddColumn(5, 50, "Время");
			_grid.AddColumn(6, 65, "Дата");

			_grid.AllowColumnSize = true;
			_grid.CellPaint += new CellPaintEventHandler(grid_CellPaint);
		}

		/// <summary>
		/// getStr indexes this list with the number GetTypeIndex gave each tag in node.Tag, so the
		/// order of these names decides which name is shown for each index.
		/// </summary>
		void InitTypes()
		{
			_types = new List<string>();
			_types.AddRange(new string[] { "Boolean", "Byte", "SByte", "UInt16", "UInt32", "UInt64",
				"Int16", "Int32", "Int64", "Decimal", "Single", "Double", "String", "DateTime" });
		}

		void closeButton_Click(object sender, EventArgs e)
		{
			Hide();
		}

		/// <summary>
		/// A user close only hides the form, because the transmit thread and OPC subscriptions stay
		/// alive until Free runs.
		/// </summary>
		void TranslatorForm_FormClosing(object sender, FormClosingEventArgs e)
		{
			if (e.CloseReason == CloseReason.UserClosing && !_allowExit)
			{
				e.Cancel = true; // защита от закрытия формы пользователем
				Hide();
			}
		}

		/// <summary>Получить настройки и древовидную конфигурацию</summary>
		void readConfig(BinaryReader reader)
		{
			reader.ReadString(); // пропуск идентификатора

			// получение общих настроек
			_config = (TranslatorData)NodeData.Read(reader);
			Text = _config.name;

			int count = reader.ReadInt32();
			while (count-- > 0)
			{
				ksNode n = _tree.Nodes.Add();
				readNode(reader, n);
			}
		}

		/// <summary>Прочитать дерево</summary>
		void readNode(BinaryReader reader, ksNode node)
		{
			node.ImageIndex = reader.ReadInt32();
			NodeData data = NodeData.create(node.ImageIndex);
			node.Data = data;

			ItemData itemData = data as ItemData;
			if (itemData != null) // тег - лист
			{
				itemData.translatorRead(reader);
				node.ID = itemData.id;
				node.Text = itemData.name;
				// The type index stored in Tag is what getStr uses to look up a name in _types.
				node.Tag = OpcDevice.GetTypeIndex(itemData.id);
			}
			else
			{
				DeviceData device = data as DeviceData;
				if (device != null)
				{
					((DeviceData)data).translatorRead(reader);
					node.ID = device.id;
					node.Text = device.name;
				}
				else
				{
					FolderData folder = (FolderData)data;
					((FolderData)data).translatorRead(reader);
					node.Text = folder.name;
				}

				int count = reader.ReadInt32();
				while (count-- > 0)
				{
					ksNode n = node.Children.Add();
					readNode(reader, n);
				}
			}
		}

		/// <summary>
		/// Text is white when both the row and the column are focused, silver on top-level rows,
		/// and black otherwise; a null from getStr leaves the cell empty.
		/// </summary>
		void grid_CellPaint(object sender, CellPaintEventArgs e)
		{
			string s = getStr(e.Node, e.Column);
			if (s != null)
				_grid.DrawString(s, e.Rect, ContentAlignment.MiddleRight, true, _grid.Font, e.Node.Focused && e.Column.Focused ? Brushes.White : (e.Node.Level == 0 ? Brushes.Silver : Brushes.Black), e.Graphics);
		}

		/// <summary>
		/// Returns null wherever a cell should stay blank. Column 1 shows the ID except on server
		/// and folder nodes, and column 2 shows the type name for item nodes. For logic devices,
		/// columns 5 and 6 show the time and date of their latest send. For OPC tags, columns 3 to
		/// 6 show the current value, quality, time and date from the OPC cache.
		/// </summary>
		string getStr(ksNode node, GridColumn column)
		{
			if (node != null)
			{
				switch (column.ID)
				{
					case 1: // id
						{
							if (weldeMexTree.IsOpcServer(node) || weldeMexTree.IsFolder(node))
								return null;

							return node.ID.ToString();
						}

					case 2: // тип
						if (node.Data is ItemData)
							return _types[node.Tag];
						break;

					default:
						if (weldeMexTree.IsLogicDevice(node))
							switch (column.ID)
							{
								case 5:
								case 6:
									{
										// The list is still appended by the transmit thread while
										// the grid reads it here; if it is empty, the cells stay
										// blank.
										List<DateTime> list = _deviceSend[node.Index];
										if (list.Count == 0)
											return null;

										DateTime dt = list[list.Count - 1];

										switch (column.ID)
										{
											case 5: return dt.ToLongTimeString();
											case 6: return dt.ToShortDateString();
										}
										break;
									}
							}
						else if (weldeMexTree.IsOpcTag(node))
						{
							OpcItem item = getOpcItem(node);
							if (item != null)
								switch (column.ID)
								{
									case 3: if (item.value != null) return item.value.ToString(); break;
									case 4: return item.quality.ToString();
									case 5: return item.time.ToLongTimeString();
									case 6: return item.time.ToShortDateString();
								}
						}
						break;
				}
			}

			return null;
		}

		/// <summary>
		/// Finds the OPC server by the tag's progID and then the item by itemID in that server's
		/// sorted items; returns null when no server with that progID exists.
		/// </summary>
		OpcItem getOpcItem(ksNode node)
		{
			ItemData item = (ItemData)node.Data;
			int index = _opcData.IndexOf(item.progID);
			if (index != -1)
			{
				ksOpcServer server = _opcData[index];
				return server.SortedItems[item.itemID];
			}

			return null;
		}

		/// <summary>
		/// Collects every tag node reached from Nodes.First through Next as a progID/itemID pair
		/// and creates the OPC data with rates from the config, where interval is in seconds and 5
		/// becomes an UpdateRate of 5000. Logging is switched on before the tags are activated, so
		/// servers that appear from then on get their handlers through OnServerAdd. Each configured
		/// time span goes to the first server whose ProgID matches it, and a span with no match is
		/// ignored.
		/// </summary>
		void createOpcData()
		{
			List<VT> list = new List<VT>();
			for (ksNode node = _tree.Nodes.First; node != null; node = node.Next)
			{
				if (weldeMexTree.IsOpcTag(node))
				{
					ItemData item = (ItemData)node.Data;
					list.Add(new VT() { ProgID = item.progID, ItemID = item.itemID, Node = node });
				}
			}

			_opcData = new OpcData()
			{
				UpdateRate = _config.interval * 1000,
				OldItemsCheckInterval = _config.oldInterval,
				OldItemsTimeSpan = _config.oldAgeSpan,
				ConnectionsCheckInterval = _config.connectionInterval
			};

			_opcData.DataChange += new DataChangeEventHandler(opcData_DataChange);

			turnOpcDataLogging(true);

			// ставим на опрос
			_opcData.SetActiveState(list.ToArray(), true);

			// устанавливаем timeSpan'ы
			foreach (TimeSpanData t in _config.timeSpans)
			{
				foreach (ksOpcServer s in _opcData)
				{
					if (s.ProgID == t.progID)
					{
						s.TimeSpan = t.timeSpan;
						break;
					}
				}
			}
		}

		/// <summary>
		/// Builds one group per distinct root node. Every changed item is added to the group of
		/// each root its nodes fall under, at most once per group. Example: two items under device
		/// A and one under device B give two packets, one with two items for A and one with one
		/// item for B.
		/// </summary>
		void opcData_DataChange(object sender, DataChangeEventArgs e)
		{
			ksOpcServer server = _opcData[e.groupHandleClient];
			List<ksNode> nodes = new List<ksNode>();
			List<ItemsList> items = new List<ItemsList>();

			foreach (OPCItemState state in e.itemStates)
			{
				OpcItem item = server.Items[state.HandleClient];
				foreach (ksNode node in item.nodes)
				{
					int index = nodes.IndexOf(node.Root);

					if (index == -1)
					{
						nodes.Add(node.Root);
						index = nodes.Count - 1;
						items.Add(new ItemsList());
					}

					if (items[index].IndexOf(item) == -1)
						items[index].Add(item);
				}
			}

			for (int i = 0; i < nodes.Count; i++)
				send(nodes[i], items[i]);
		}

		/// <summary>
		/// The node ID is cast to a byte for the packet header, so only its low 8 bits are kept; an
		/// ID of 300 goes out as 44.
		/// </summary>
		void send(ksNode node, ItemsList items)
		{
			byte[] buffer = createPacket((byte)node.ID, items);

			lock (_datagrams)
			{
				_datagrams.Add(new Datagram(_config.udpIP, buffer, _config.udpPort, 0, node));
			}
		}

		/// <summary>
		/// The packet is built in two passes. The first pass writes the record body, and each
		/// record is a UInt16 node ID, the value in the format of its type, then the quality and
		/// the time as DateTime.ToBinary. The second pass prefixes the body with the OPC packet
		/// type, the device byte and a UInt16 record count, writes the body as raw bytes and
		/// compresses the whole buffer with Zip.zip. An item is written once for each of its nodes,
		/// so count can exceed items.Count.
		/// </summary>
		byte[] createPacket(byte device, ItemsList items)
		{
			byte[] data;
			ushort count = 0;
			using (MemoryStream stream = new MemoryStream())
			{
				using (BinaryWriter writer = new BinaryWriter(stream))
				{
					int i = -1;
					long mark = 0;
					while (true)
					{
						try
						{
							// The inner loop resumes at the next item after an exception, because
							// i is not reset; an item whose value fails to convert or write is
							// skipped, and bytes already written for its unfinished record are cut
							// from the stream, so count matches the records kept.
							while (++i < items.Count)
							{
								OpcItem item = items[i];

								if (item.time != DateTime.MinValue)
									foreach (ksNode node in item.nodes)
									{
										ushort nodeID = (ushort)node.ID;
										byte T = OpcDevice.GetTypeIndex(nodeID);
										object V = OpcDevice.checkValue(T, item.value);

										writer.Write(nodeID);
										OpcDevice.writeValue(writer, V, T);
										writer.Write(item.quality);
										writer.Write(item.time.ToBinary());
										count++;
										// mark moves only after a whole record is written, which
										// is the point the catch block truncates back to.
										mark = stream.Position;
									}
								else
									MessageBox.Show("Translator. Item.time == DateTime.MinValue");
							}

							break;
						}
						catch
						{
							writer.Flush();
							stream.SetLength(mark);
						}
					}

					data = stream.ToArray();
				}
			}

			using (var stream = new MemoryStream())
			{
				using (var writer = new BinaryWriter(stream))
				{
					writer.Write(OpcDevice.PACKET_TYPE_OPC);
					writer.Write(device);
					writer.Write(count);
					writer.Write(data);
					return Zip.zip(stream.ToArray());
				}
			}
		}

		/// <summary>
		/// Works through the queue in order. Each datagram is removed under the lock and sent to
		/// the configured UDP address, and send times are recorded only when Send returns. A send
		/// that throws is dropped without retry. When the queue is empty, the thread sleeps 1 ms
		/// between checks. The finally block closes the client once the loop ends, which happens
		/// when Free aborts the thread.
		/// </summary>
		void transmitUdp()
		{
			_udpClient = new UdpClient();

			addLog(string.Format("{0}: Создан UdpClient {1}.", _config.name, _config.udpPort));

			try
			{
				while (true)
				{
					if (_datagrams.Count != 0) // если есть что отправлять...
						while (_datagrams.Count > 0) // ...то выгребаем всё подчистую
						{
							Datagram dgram = null;

							lock (_datagrams)
							{
								dgram = _datagrams[0];
								_datagrams.RemoveAt(0);
							}

							try
							{
								_udpClient.Send(dgram.buffer, dgram.buffer.Length, _config.udpIP, _config.udpPort);
								lock (_send)
								{
									_send.Add(DateTime.Now);
									_deviceSend[dgram.node.Index].Add(DateTime.Now);
								}
							}
							catch
							{
							}
						}
					else
						Thread.Sleep(1);
				}
			}
			finally
			{
				clearUdpClient();
			}
		}

		/// <summary>
		/// Listens on the configured TCP endpoint and serves one client at a time. The thread
		/// blocks in AcceptTcpClient only once a packet is waiting and no client is connected. A
		/// packet that fails to write has already been removed from the queue and is lost; the
		/// client is closed, and the next packet waits for a new connection. An abort through Free
		/// is not logged as an error.
		/// </summary>
		void transmitTcp()
		{
			TcpClient client = null;

			try
			{
				IPAddress ip = ksTcpClient.getIP(_config.tcpIP);
				IPEndPoint endPoint = new IPEndPoint(ip, _config.tcpPort);

				_tcpListener = new TcpListener(endPoint);
				_tcpListener.Start();

				addLog(string.Format("{0}: Создан TcpListener ({1}).", _config.name, endPoint));

				while (true)
				{
					if (_datagrams.Count != 0) // если есть что отправлять...
						while (_datagrams.Count > 0) // ...то выгребаем всё подчистую
						{
							if ((client == null) || !client.Connected)
							{
								client = _tcpListener.AcceptTcpClient();
								addLog(string.Format("{0}: Подключился TCP-клиент {1}.", _config.name, client.Client.RemoteEndPoint));
							}

							Datagram dgram = null;

							lock (_datagrams)
							{
								dgram = _datagrams[0];
								_datagrams.RemoveAt(0);
							}

							try
							{
								// отправляем пакет
								NetworkStream stream = client.GetStream();
								ksTcpClient.writeBytes(stream, dgram.buffer);
								lock (_send)
								{
									_send.Add(DateTime.Now);
									_deviceSend[dgram.node.Index].Add(DateTime.Now);
								}
							}
							catch
							{
								client.Close();
								client = null;
								addLog(string.Format("{0}: Отключился TCP-клиент.", _config.name));
							}
						}
					else
						Thread.Sleep(1);
				}
			}
			catch (Exception ex)
			{
				if (!(ex is ThreadAbortException))
					addLog(string.Format("{0}: Ошибка передающего потока: {1}", _config.name, ex.Message));
			}
			finally
			{
				if (client != null)
					client.Close();

				clearTcpListener();

				// Clearing the field here keeps Free from aborting a thread that has already ended
				// after an error.
				_transmitThread = null;
			}
		}

		void clearUdpClient()
		{
			if (_udpClient != null)
			{
				_udpClient.Close();
				addLog(string.Format("{0}: Ликвидирован UdpClient.", _config.name));
			}
		}

		void clearTcpListener()
		{
			if (_tcpListener != null)
			{
				_tcpListener.Stop();
				_tcpListener = null;
				addLog(string.Format("{0}: Ликвидирован TcpListener.", _config.name));
			}
		}

		void trimStatistic()
		{
			// The cutoff is one hour before now, which matches the "last hour" caption; the lock
			// keeps the transmit thread from appending to the same lists during trimming.
			DateTime tenMinutes = DateTime.Now - new TimeSpan(1, 0, 0);

			lock (_send)
			{
				trim(_send, tenMinutes);

				foreach (List<DateTime> dates in _deviceSend)
					trim(dates, tenMinutes);
			}
		}

		/// <summary>
		/// The lists are appended with DateTime.Now, so they are in time order; everything before
		/// the first entry newer than time is removed, and the whole list is cleared if no entry is
		/// newer. Example: with entries 10:00, 10:30 and 11:15 and a cutoff of 10:20, the loop
		/// stops at i = 1 and removes only 10:00.
		/// </summary>
		void trim(List<DateTime> list, DateTime time)
		{
			for (int i = 0; i < list.Count; i++)
			{
				if (list[i] > time)
				{
					if (i > 0)
						list.RemoveRange(0, i);
					return;
				}
			}

			list.Clear();
		}

		void doClose()
		{
			Close();
			addLog(string.Format("{0}: Ликвидация формы OK.", _config.name));
		}

		/// <summary>
		/// Switching on attaches the per-server log handlers to servers that already exist and,
		/// through OnServerAdd, to servers added later. Switching off removes them with new
		/// delegate instances, which works because delegates compare equal by target and method.
		/// </summary>
		void turnOpcDataLogging(bool on)
		{
			if (on)
			{
				if (_opcData.Count > 0)
					foreach (ksOpcServer server in _opcData)
						setServerHandlers(server, true);

				_opcData.OnServerAdd += new EventHandler(onServerAdd);

				_opcData.OnOldItemsThreadStart += new EventHandler(onOldItemsThreadStart);
				_opcData.OnOldItemsThreadStop += new EventHandler(onOldItemsThreadStop);

				_opcData.OnCheckConnectionsThreadStart += new EventHandler(onCheckConnectionsThreadStart);
				_opcData.OnCheckConnectionsThreadStop += new EventHandler(onCheckConnectionsThreadStop);
			}
			else
			{
				foreach (ksOpcServer server in _opcData)
					setServerHandlers(server, false);

				_opcData.OnServerAdd -= new EventHandler(onServerAdd);
				_opcData.OnOldItemsThreadStart -= new EventHandler(onOldItemsThreadStart);
				_opcData.OnOldItemsThreadStop -= new EventHandler(onOldItemsThreadStop);

				_opcData.OnCheckConnectionsThreadStart -= new EventHandler(onCheckConnectionsThreadStart);
				_opcData.OnCheckConnectionsThreadStop -= new EventHandler(onCheckConnectionsThreadStop);
			}
		}

		void setServerHandlers(ksOpcServer server, bool on)
		{
			if (on)
			{
				server.OnPreConnect += new EventHandler(preServerConnect);
				server.OnConnect += new EventHandler(postServerConnect);
				server.OnDisconnect += new EventHandler(onServerDisconnect);
				server.OnStartMonitor += new EventHandler(onServerStartMonitor);
				server.OnStopMonitor += new EventHandler(onServerStopMonitor);
				server.OnGroupAdd += new EventHandler(onServerGroupAdd);
				server.OnGroupRemove += new EventHandler(onServerGroupRemove);
				server.OnItemsAdd += new EventHandler(onServerItemsAdd);
			}
			else
			{
				server.OnPreConnect -= new EventHandler(preServerConnect);
				server.OnConnect -= new EventHandler(postServerConnect);
				server.OnDisconnect -= new EventHandler(onServerDisconnect);
				server.OnStartMonitor -= new EventHandler(onServerStartMonitor);
				server.OnStopMonitor -= new EventHandler(onServerStopMonitor);
				server.OnGroupAdd -= new EventHandler(onServerGroupAdd);
				server.OnGroupRemove -= new EventHandler(onServerGroupRemove);
				server.OnItemsAdd -= new EventHandler(onServerItemsAdd);
			}
		}

		void onServerAdd(object sender, EventArgs e)
		{
			setServerHandlers((ksOpcServer)sender, true);
		}

		void preServerConnect(object sender, EventArgs e)
		{
			addLog(string.Format("{0}: Подключение к серверу {1}...", _config.name, ((ksOpcServer)sender).ProgID));
		}

		void postServerConnect(object sender, EventArgs e)
		{
			addLog(string.Format("{0}: Подключение к серверу {1} OK.", _config.name, ((ksOpcServer)sender).ProgID));
		}

		void onServerDisconnect(object sender, EventArgs e)
		{
			addLog(string.Format("{0}: Отключение от сервера {1}.", _config.name, ((ksOpcServer)sender).ProgID));
		}

		void onServerStartMonitor(object sender, EventArgs e)
		{
			addLog(string.Format("{0}: Начат мониторинг состояний тегов {1}.", _config.name, ((ksOpcServer)sender).ProgID));
		}

		void onServerStopMonitor(object sender, EventArgs e)
		{
			addLog(string.Format("{0}: Окончен мониторинг состояний тегов {1}.", _config.name, ((ksOpcServer)sender).ProgID));
		}

		void onServerGroupAdd(object sender, EventArgs e)
		{
			addLog(string.Format("{0}: Создана группа тегов {1}.", _config.name, ((ksOpcServer)sender).ProgID));
		}

		void onServerGroupRemove(object sender, EventArgs e)
		{
			addLog(string.Format("{0}: Ликвидирована группа тегов {1}.", _config.name, ((ksOpcServer)sender).ProgID));
		}

		void onServerItemsAdd(object sender, EventArgs e)
		{
			addLog(string.Format("{0}: Создан набор тегов {1}.", _config.name, ((ksOpcServer)sender).ProgID));
		}

		void onOldItemsThreadStart(object sender, EventArgs e)
		{
			addLog(string.Format("{0}: Запрос состояний устаревших тегов...", _config.name));
		}

		void onOldItemsThreadStop(object sender, EventArgs e)
		{
			addLog(string.Format("{0}: Запрос состояний устаревших тегов OK.", _config.name));
		}

		void onCheckConnectionsThreadStart(object sender, EventArgs e)
		{
			addLog(string.Format("{0}: Проверка соединений с OPC-серверами...", _config.name));
		}

		void onCheckConnectionsThreadStop(object sender, EventArgs e)
		{
			addLog(string.Format("{0}: Проверка соединений с OPC-серверами OK.", _config.name));
		}

		/// <summary>
		/// Every log line goes to the main form's shared instance, whatever thread raises it.
		/// </summary>
		void addLog(string s)
		{
			weldeMexForm.Instance.addLogLine(s);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
				components.Dispose();

			base.Dispose(disposing);
		}

		/// <summary>
		/// Builds the form's layout; label17's text is replaced with the session start time in the
		/// constructor.
		/// </summary>
		void InitializeComponent()
		{
			this.closeButton = new Button();
			this.panel1 = new Panel();
			this.sendLabel = new Label();
			this.sendLabel2 = new Label();
			this.label17 = new Label();
			this.label18 = new Label();
			this.SuspendLayout();
			// 
			// closeButton
			// 
			this.closeButton.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
			this.closeButton.Location = new Point(584, 569);
			this.closeButton.Name = "closeButton";
			this.closeButton.Size = new Size(75, 23);
			this.closeButton.TabIndex = 0;
			this.closeButton.Text = "Закрыть";
			this.closeButton.UseVisualStyleBackColor = true;
			this.closeButton.Click += new EventHandler(this.closeButton_Click);
			// 
			// panel1
			// 
			this.panel1.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom)
				| AnchorStyles.Left)
				| AnchorStyles.Right)));
			this.panel1.Location = new Point(2, 2);
			this.panel1.Name = "panel1";
			this.panel1.Size = new Size(666, 538);
			this.panel1.TabIndex = 1;
			// 
			// sendLabel
			// 
			this.sendLabel.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Left)));
			this.sendLabel.AutoSize = true;
			this.sendLabel.Location = new Point(12, 575);
			this.sendLabel.Name = "sendLabel";
			this.sendLabel.Size = new Size(207, 13);
			this.sendLabel.TabIndex = 9;
			this.sendLabel.Text = "Отправлено пакетов за последний час:";
			// 
			// sendLabel2
			// 
			this.sendLabel2.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Left)));
			this.sendLabel2.AutoSize = true;
			this.sendLabel2.Location = new Point(219, 575);
			this.sendLabel2.Name = "sendLabel2";
			this.sendLabel2.Size = new Size(13, 13);
			this.sendLabel2.TabIndex = 10;
			this.sendLabel2.Text = "0";
			// 
			// label17
			// 
			this.label17.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Left)));
			this.label17.AutoSize = true;
			this.label17.Location = new Point(104, 552);
			this.label17.Name = "label17";
			this.label17.Size = new Size(86, 13);
			this.label17.TabIndex = 18;
			this.label17.Text = "Начало сессии:";
			// 
			// label18
			// 
			this.label18.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Left)));
			this.label18.AutoSize = true;
			this.label18.Location = new Point(12, 552);
			this.label18.Name = "label18";
			this.label18.Size = new Size(86, 13);
			this.label18.TabIndex = 17;
			this.label18.Text = "Начало сессии:";
			// 
			// TranslatorForm
			// 
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.ClientSize = new Size(669, 601);
			this.Controls.Add(this.label17);
			this.Controls.Add(this.label18);
			this.Controls.Add(this.sendLabel2);
			this.Controls.Add(this.sendLabel);
			this.Controls.Add(this.panel1);
			this.Controls.Add(this.closeButton);
			this.MinimizeBox = false;
			this.Name = "TranslatorForm";
			this.Text = "Транслирование OPC тегов в пакеты UDP";
			this.FormClosing += new FormClosingEventHandler(this.TranslatorForm_FormClosing);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}

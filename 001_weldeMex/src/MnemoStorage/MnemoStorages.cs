        /*
         * Keeps one process-wide list of mnemo storage descriptions and, in a parallel list at
         * matching indices, the live storage objects built from them on first request.
         * Descriptions come in through add, read or update, and find rejects duplicates by
         * comparing only the fields that matter for each format and access mode. getStorage builds
         * the live object lazily: an SQL storage that connects at once, a file controller over a
         * directory, or a UDP or TCP client followed by a half-second pause. Clear and delete
         * dispose live objects before dropping their entries. Static helpers parse history and
         * structure byte arrays and collect distinct IDs from a nested structure.
         */
        using System;
        using System.Collections.Generic;
        using System.Net;
        using System.IO;
        using System.Threading;
        using weldeMex.KS;
        using weldeMex.ProjectControl;
        
        namespace weldeMex.MnemoStorage
        {
        
        	/// <summary>
        	/// The base list holds descriptions and _storages holds live objects, and the two must
        	/// stay the same length with entry i of each describing the same storage.
        	/// </summary>
        	public class MnemoStorages : List<MnemoStorageData>
        	{
        		#region Singleton
        
        		/// <summary>
        		/// Created on the first read of Instance and reused after that.
        		/// </summary>
        		private static MnemoStorages _instance;
        
        		public static MnemoStorages Instance
        		{
        			get
        			{
        				if (_instance == null)
        					_instance = new MnemoStorages();
        
        				return _instance;
        			}
        		}
        
        		#endregion
        
        		// Имя хоста
        		private String _host = Dns.GetHostName();
        		// Динамические библиотеки
        		private List<IMnemoStorage> _storages;
        		// События
        		private void addLog(String s)
        		{
        			// Logging goes through the main form's instance, so that form must exist
        			// before any log event fires.
        			weldeMexForm.Instance.addLogLine(s);
        		}
        
        		private MnemoStorages()
        		{
        			// Starts empty, and add appends one null slot for each description.
        			_storages = new List<IMnemoStorage>();
        		}
        		
        		public void write(BinaryWriter writer)
        		{
        			// The layout is an Int32 count followed by each description's own write
        			// output, which is exactly what read consumes.
        			writer.Write(Count);
        			foreach (MnemoStorageData d in this)
        				d.write(writer);
        		}
        		
        		public void read(BinaryReader reader)
        		{
        			// Clear disposes every live storage first, so reading replaces the whole set
        			// and drops open connections.
        			Clear();
        			
        			int count = reader.ReadInt32();
        			// Each entry passes through add, so duplicates in the stream are dropped and
        			// Count can end up smaller than the stored count.
        			while (count-- > 0)
        				add((MnemoStorageData)NodeData.Read(reader));
        		}
        		
        		public void add(MnemoStorageData storage)
        		{
        			// An equal description, as judged by find, leaves the list unchanged, so
        			// adding the same storage twice keeps one entry.
        			if (find(storage) == -1)
        			{
        				// Stores the result of Clone, not the caller's object.
        				Add((MnemoStorageData)storage.Clone());
        				// The null slot keeps both lists aligned, and the live object is created
        				// later by getStorage.
        				_storages.Add(null);
        			}
        		}
        
        		public void delete(MnemoStorageData storage)
        		{
        			// Ищем хранилище
        			int index = find(storage);
        
        			// A description with no match is ignored.
        			if (index != -1)
        			{
        				// Ликвидируем хранилища мнемосхем
        				if (_storages[index] != null)
        					_storages[index].Dispose();
        
        				// The index is taken before either removal, so both lists lose the same
        				// position and stay aligned.
        				_storages.RemoveAt(index);
        				RemoveAt(index);
        			}
        		}
        
        		public void update(ModulesTree tree)
        		{
        			// Rebuilds from the tree: everything is disposed and removed, then every mnemo
        			// storage node is re-added, and connections are recreated on the next
        			// getStorage.
        			Clear();
        			
        			foreach (ksNode node in tree.getMnemoStorages())
        				add((MnemoStorageData)node.Data);
        		}
        		
        		/// <summary>
        		/// This is declared with new, so a call through a List&lt;MnemoStorageData&gt;
        		/// reference runs the base Clear and skips disposal.
        		/// </summary>
        		public new void Clear()
        		{
        			Dispose();
        			base.Clear();
        			_storages.Clear();
        		}
        
        		/// <summary>
        		/// Entries stay in both lists, and Clear calls this and then empties them.
        		/// </summary>
        		public void Dispose()
        		{
        			// Ликвидировать хранилища мнемосхем
        			foreach (IMnemoStorage storage in _storages)
        			{
        				if (storage != null)
        					storage.Dispose();
        			}
        		}
        
        		public IMnemoStorage getStorage(MnemoStorageData storage)
        		{
        			// Поиск хранилища
        			int index = find(storage);
        
        			// Если хранилище не найдено, создаем его
        			if (index == -1)
        			{
        				add(storage);
        				// find returned -1, so add really appended, and the new entry is last;
        				// with 3 entries the new one gets index 3.
        				index = Count - 1;
        			}
        
        			return getStorage(index);
        		}
        
        		/// <summary>
        		/// The index must be in range, or the List indexer throws
        		/// ArgumentOutOfRangeException. An object created once is returned on later calls,
        		/// but for a combination createStorage does not handle, the slot stays null and
        		/// null is returned each time.
        		/// </summary>
        		public IMnemoStorage getStorage(int index)
        		{
        			// Если хранилище не проинстанцировано, создадим его
        			if (_storages[index] == null)
        				createStorage(index);
        
        			return _storages[index];
        		}
        
        		public static HistoryItem[] parseHistory(byte[] bytes)
        		{
        			List<HistoryItem> list = new List<HistoryItem>();
        
        			// Records are read back to back until the stream ends, so each read must
        			// consume exactly one record; an empty array gives an empty result.
        			using (MemoryStream s = new MemoryStream(bytes))
        			using (BinaryReader reader = new BinaryReader(s))
        				while (s.Position < s.Length)
        					list.Add(HistoryItem.read(reader));
        
        			return list.ToArray();
        		}
        
        		public static StructureItem[] parseStructure(byte[] bytes)
        		{
        			List<StructureItem> list = new List<StructureItem>();
        
        			using (MemoryStream s = new MemoryStream(bytes))
        			using (BinaryReader reader = new BinaryReader(s))
        				while (s.Position < s.Length)
        					list.Add(StructureItem.read(reader));
        
        			return list.ToArray();
        		}
        		
        		internal static int[] extractDraftIDs(byte[] structure)
        		{
        			// Массив идентификаторов
        			List<int> list = new List<int>();

        			// Разбираем структуру
        			using (MemoryStream s = new MemoryStream(structure))
        			using (BinaryReader reader = new BinaryReader(s))
        			{
        				// The structure begins with an Int32 count of top-level nodes, and each
        				// node is read recursively.
        				int count = reader.ReadInt32();
        		
        				while (count-- > 0)
        					readNode(reader, list);
        			}

        			return list.ToArray();
        		}
        		
        		/// <summary>
        		/// Node layout is a string name, Int32 type and Int32 flags; a folder then has a
        		/// UInt64 time, an Int32 child count and its children, while any other type has a
        		/// UInt64 time, an Int32 id and a string path. Every field is read even when
        		/// unused, to keep the stream position right.
        		/// </summary>
        		private static void readNode(BinaryReader reader, List<int> list)
        		{
        			// Имя
        			reader.ReadString();
        			// Тип
        			int type = reader.ReadInt32();
        			// Флаги
        			reader.ReadInt32();

        			if (type == (int)ProjectImage.folderClosed)
        			{
        				// Время создания
        				reader.ReadUInt64();
        				// Узлы
        				int count = reader.ReadInt32();

        				while(count-- > 0)
        					readNode(reader, list);
        			}
        			else
        			{
        				// Время создания
        				reader.ReadUInt64();
        				// Идентификатор
        				int id = reader.ReadInt32();
        				
        				// Each ID is kept once, in first-seen order, so IDs 5, 7, 5 give [5, 7].
        				if (!list.Contains(id))
        					list.Add(id);
        				
        				// Путь
        				reader.ReadString();
        			}
        		}
        
        		#region Вспомогательные методы: createStorage, find
        
        		private void createStorage(int index)
        		{
        			MnemoStorageData data = this[index];
        			
        			// A format other than Sql or File, or File with another access mode, leaves
        			// the slot null.
        			switch (data.Format)
        			{
        				case ArchiveFormat.Sql:
        				{
        					SqlMnemoStorage s = new SqlMnemoStorage(data);
        					_storages[index] = s;
        					// Handlers are attached before Connect so events raised while
        					// connecting reach the log.
        					setLogEvents(s, true);
        					s.Connect();
        				break;
        				}
        				
        				case ArchiveFormat.File:
        				switch (data.Access)
        				{
        					case ArchiveAccess.File:
        						// File access depends only on the directory.
        						_storages[index] = new FileMnemoStorageController(data.dir);
        					break;
        				
        					case ArchiveAccess.Client:
        					{
        						if (data.Protocol == Protocol.Udp)
        						{
        							// The UDP client also gets the local host name and a transmit
        							// port, sets up its own logging, and is started with Run
        							// before it is stored.
        							MnemoStorageUdpClient c = new MnemoStorageUdpClient(
        								data.name, data.host, data.udpPort, _host, data.udpTransmitPort);
        							c.setLogEvents(true, data.name);
        							c.Run();
        							_storages[index] = c;
        						}
        						else
        						{
        							// The TCP client is not started here; only log handlers are
        							// attached.
        							MnemoStorageTcpClient c = new MnemoStorageTcpClient(
        								data.name, data.host, data.tcpPort);
        							_storages[index] = c;
        							setLogEvents(c, true);
        						}
        						
        						// Немного подождем, чтобы дать возможность
        						// установиться соединению с сервером
        						Thread.Sleep(500);
        					// The pause covers both client kinds and blocks the calling thread for
        					// 500 ms for each client created.
        					break;
        					}
        				}
        				break;
        			}
        		}
        
        		/// <summary>
        		/// Returns the first index with the same format and matching key fields, or -1;
        		/// names are never compared.
        		/// </summary>
        		internal int find(MnemoStorageData storage)
        		{
        			for (int i = 0; i < Count; ++i)
        			{
        				MnemoStorageData m = this[i];
        				
        				if (storage.Format == m.Format)
        				{
        					switch (storage.Format)
        					{
        						case ArchiveFormat.Sql:
        							// SQL storages match on connection string and database name.
        							if (m.connectionString == storage.connectionString &&
        							    m.dbName == storage.dbName)
        								return i;
        						break;
        
        						case ArchiveFormat.File:
        							if (storage.Access == m.Access)
        								switch (storage.Access)
        								{
        									case ArchiveAccess.File:
        										if (storage.dir == m.dir)
        											return i;
        									break;
        								
        									case ArchiveAccess.Client:
        										if (storage.Protocol == m.Protocol)
        											switch (storage.Protocol)
        											{
        												case Protocol.Udp:
        													// UDP clients match on both ports only, so
        													// descriptions that differ only in host count as the
        													// same storage.
        													if (m.udpPort == storage.udpPort &&
        													    m.udpTransmitPort == storage.udpTransmitPort)
        														return i;
        												break;
        											
        												case Protocol.Tcp:
        													// TCP clients match on port and tcpIP.
        													if (m.tcpPort == storage.tcpPort &&
        													    m.tcpIP == storage.tcpIP)
        														return i;
        												break;
        											}
        									break;
        								}
        						break;
        					}
        				}
        			}
        
        			return -1;
        		}
        
        		#endregion
        
        		#region События
        
        		/// <summary>
        		/// Removal works with new delegate instances because delegates compare equal by
        		/// target and method.
        		/// </summary>
        		private void setLogEvents(SqlMnemoStorage storage, Boolean on)
        		{
        			if (on)
        			{
        				storage.OnCreateConnection += new EventHandler(onSqlCreateConnection);
        				storage.OnConnectionClose += new EventHandler(onSqlCloseConnection);
        			}
        			else
        			{
        				storage.OnCreateConnection -= new EventHandler(onSqlCreateConnection);
        				storage.OnConnectionClose -= new EventHandler(onSqlCloseConnection);
        			}
        		}
        
        		void onSqlCreateConnection(Object sender, EventArgs e)
        		{
        			SqlMnemoStorage storage = sender as SqlMnemoStorage;
        			// The sender is cast with as, and its name labels the log line.
        			addLog(String.Format("{0}: Создано соединение с SQL-сервером.", storage.name));
        		}
        
        		void onSqlCloseConnection(Object sender, EventArgs e)
        		{
        			SqlMnemoStorage storage = sender as SqlMnemoStorage;
        			addLog(String.Format("{0}: Ликвидировано соединение с SQL-сервером.", storage.name));
        		}
        
        		void onSqlCreateConnectionError(Object sender, ErrorEventArgs e)
        		{
        			SqlMnemoStorage storage = sender as SqlMnemoStorage;
        			addLog(String.Format("{0}: Ошибка при подключении к SQL-серверу: {1}",
        				storage.name, e.GetException().Message));
        		}
        
        		private void setLogEvents(MnemoStorageTcpClient storage, Boolean on)
        		{
        			if (on)
        			{
        				// All four TCP client lifecycle events are routed to the log.
        				storage.OnClientCreate += new EventHandler(OnTcpCreate);
        				storage.OnConnect += new EventHandler(OnTcpConnect);
        				storage.OnConnectError += new EventHandler(OnTcpConnectError);
        				storage.OnClientClose += new EventHandler(OnTcpClose);
        			}
        			else
        			{
        				storage.OnClientCreate -= new EventHandler(OnTcpCreate);
        				storage.OnConnect -= new EventHandler(OnTcpConnect);
        				storage.OnConnectError -= new EventHandler(OnTcpConnectError);
        				storage.OnClientClose -= new EventHandler(OnTcpClose);
        			}
        		}
        
        		void OnTcpCreate(Object sender, EventArgs e)
        		{
        			MnemoStorageTcpClient storage = sender as MnemoStorageTcpClient;
        			// The TCP client's _name field labels the log line.
        			addLog(String.Format("{0}: Создан клиент приема данных от TCP-архива.", storage._name));
        		}
        
        		void OnTcpConnect(Object sender, EventArgs e)
        		{
        			MnemoStorageTcpClient storage = sender as MnemoStorageTcpClient;
        			addLog(String.Format("{0}: Подключение к серверу данных TCP-архива.", storage._name));
        		}
        
        		void OnTcpConnectError(Object sender, EventArgs e)
        		{
        			MnemoStorageTcpClient storage = sender as MnemoStorageTcpClient;
        			addLog(String.Format("{0}: Ошибка при подключении к серверу данных TCP-архива.", storage._name));
        		}
        
        		void OnTcpClose(Object sender, EventArgs e)
        		{
        			MnemoStorageTcpClient storage = sender as MnemoStorageTcpClient;
        			addLog(String.Format("{0}: Ликвидирован клиент приема данных от TCP-архива.", storage._name));
        		}
        
        		#endregion
        	}
        }

/*
 * Keeps one application-wide list of configured project storages and presents them as a single
 * IProjectStorage. Each ProjectStorageData entry is paired by index with a backend (SQL, file, UDP
 * or TCP client) that is created on first use in a parallel list. Reads go through getInfo, which
 * asks the current backend and moves on to the next one on an error or empty answer, remembering
 * where it stopped. Writes go through saveInfo, which repeats the operation on every active
 * backend and collects failures. read and update clear and dispose earlier backends before
 * refilling the list, and every step is written to the main form's log.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using weldeMex.ProjectControl;
using weldeMex.MnemoStorage;

namespace weldeMex.ProjectStorage
{
    /// <summary>
    /// Managea for ProjectStorages
    /// </summary>
    class Storages : List<ProjectStorageData>, IProjectStorage
    {
        #region Singleton

        /// <summary>
        /// Created on first access; the private constructor leaves the storage list empty until
        /// read, update or add fill it.
        /// </summary>
        public static Storages Instance
        {
            get
            {
                if ( _instance == null )
                {
                    _instance = new Storages();
                }

                return _instance;
            }
        }

        static Storages _instance;

        #endregion

        #region Properties

        /// <summary>
        /// Null unless a caller assigns a list; saveInfo then appends one "name: message" entry per
        /// failed backend, and nothing in this class clears it.
        /// </summary>
        public List<string> Errors { get; set; }

        #endregion

        #region Fields

        /// <summary>
        /// Local machine name, taken once at construction and passed to each UDP client as its own
        /// host.
        /// </summary>
        string _host = Dns.GetHostName();

        /// <summary>
        /// Backends paired by index with the ProjectStorageData entries of this list; a null slot
        /// means that entry's backend is not created yet, and add keeps both lists the same length.
        /// </summary>
        IList<IProjectStorage> _storages;

        /// <summary>
        /// Index of the backend getInfo asks first; it moves only when a read fails, so a working
        /// backend stays current for later calls.
        /// </summary>
        int _currentStorage;

        /// <summary>
        /// Log captions: entries 0 to 10 belong to read modes 1 to 11 (index mode-1) and entries 11
        /// to 15 to save modes 1 to 5 (index mode+10), so a new mode needs a caption at the
        /// matching place.
        /// </summary>
        string[] _logLines = new[]
            {
                "Запрос конфигурации",
                "Запрос конфигурации хоста",
                "getFile",
                "Запрос состояния ОТКАЗ-РЕМОНТ",
                "Запрос истории изменения проекта",
                "Запрос истории изменения ОТКАЗ-РЕМОНТ",
                "getFreeID",
                "getHostMaxID",
                "Проверка версии конфигурации хоста",
                "getFileTime",
                "Проверка состояния ОТКАЗ-РЕМОНТ",
                "Сохранение конфигурации проекта",
                "Сохранение конфигурации хоста",
                "Сохранение состояния ОТКАЗ-РЕМОНТ",
                "Урезание истории",
                "Отткат истории"
            };

        #endregion

        #region Creation

        private Storages()
        {
            _storages = new List<IProjectStorage>();
        }

        #endregion

        #region IProjectStorage implementation

        /// <summary>
        /// Unlike the other reads, ping has no failover: it goes straight to the backend at index
        /// id, creating it if needed.
        /// </summary>
        public bool ping( int id )
        {
            return getStorage( id ).ping( id );
        }

        /// <summary>
        /// Each getter forwards a fixed mode number to getInfo and casts the object back; the
        /// numbers must match the switch there and the caption order in _logLines.
        /// </summary>
        public Byte[] getConfig( int id )
        {
            return (Byte[])getInfo( 1, id );
        }

        public Byte[] getHostConfig( int id )
        {
            return (Byte[])getInfo( 2, id );
        }

        public Byte[] getFile( int id )
        {
            return (Byte[])getInfo( 3, id );
        }

        public Byte[] getFaultRepair()
        {
            return (Byte[])getInfo( 4, 0 );
        }

        public HistoryData getHistory()
        {
            return (HistoryData)getInfo( 5, 0 );
        }

        public FaultRepairItems[] getFaultRepairHistory()
        {
            return (FaultRepairItems[])getInfo( 6, 0 );
        }

        /// <summary>
        /// When every backend fails, getInfo returns null, and unboxing it here or in the int and
        /// DateTime getters below throws NullReferenceException instead of returning a value.
        /// </summary>
        public int getFreeID()
        {
            return (Int32)getInfo( 7, 0 );
        }

        public int getHostMaxID()
        {
            return (int)getInfo( 8, 0 );
        }

        public DateTime getHostConfigTime( int id )
        {
            return (DateTime)getInfo( 9, id );
        }

        public DateTime getFileTime( int id )
        {
            return (DateTime)getInfo( 10, id );
        }

        public DateTime getFaultRepairTime()
        {
            return (DateTime)getInfo( 11, 0 );
        }

        /// <summary>
        /// The save methods pack their arguments into one object because saveInfo takes a single
        /// payload; modes 1 to 5 must match its switch and casts.
        /// </summary>
        public void saveConfig( DateTime time, string user, string comment, Byte[] config, FileData[] files, ComputerData[] hosts )
        {
            saveInfo( 1, new SaveConfigInfo() { time = time, user = user, comment = comment, config = config, files = files, hosts = hosts } );
        }

        public void saveHost( int id, string host, DateTime time, Byte[] bytes )
        {
            saveInfo( 2, new SaveHostInfo() { id = id, host = host, time = time, bytes = bytes } );
        }

        public void saveFaultRepair( FaultRepairItems items )
        {
            saveInfo( 3, items );
        }

        public void trimHistory( int id )
        {
            saveInfo( 4, id );
        }

        public void deleteHistory( int id )
        {
            saveInfo( 5, id );
        }
        
        #endregion

        #region Debug

        public bool dbExists()
        {
            throw new Exception();
        }

        public void createDB()
        {
            throw new Exception();
        }

        public void dropDB()
        {
            throw new Exception();
        }

        public void copy( IProjectStorage source )
        {
            throw new Exception();
        }

        #endregion

        #region Serializable override

        /// <summary>
        /// Disposes every backend created so far and skips slots that are still null; the slots
        /// stay filled, so getStorage would hand back the disposed objects until Clear empties the
        /// list.
        /// </summary>
        public new void Dispose()
        {
            for ( int i = 0; i < _storages.Count; i++ )
            {
                if ( _storages[i] != null )
                {
                    _storages[i].Dispose();
                }
            }
        }

        /// <summary>
        /// Declared with new, so it runs only through a Storages reference. Order matters: backends
        /// are disposed while _storages still holds them, then both parallel lists are emptied
        /// together and getInfo restarts from the first entry.
        /// </summary>
        public new void Clear()
        {
            Dispose();
            base.Clear();
            _storages.Clear();
            _currentStorage = 0;
        }

        /// <summary>
        /// Writes the entry count followed by each entry's own serialization, which is the layout
        /// read expects; only settings are written, not backends.
        /// </summary>
        public void write( BinaryWriter writer )
        {
            writer.Write( Count );
            foreach ( var s in this )
                s.write( writer );
        }

        /// <summary>
        /// Clear first disposes the backends of the previous settings; each entry read must be a
        /// ProjectStorageData or the cast throws, leaving the entries read so far in place.
        /// </summary>
        public void read( BinaryReader reader )
        {
            Clear();
            var count = reader.ReadInt32();
            while ( count-- > 0 )
                add( (ProjectStorageData)NodeData.Read( reader ) );
        }

        /// <summary>
        /// Rebuilds the list from the storage nodes of a ModulesTree in the order getStorages
        /// returns them, and that order becomes the failover order used by getInfo.
        /// </summary>
        public void update( ModulesTree tree )
        {
            Clear();

            foreach ( var node in tree.getStorages() )
            {
                add( (ProjectStorageData)node.Data );
            }
        }

        /// <summary>
        /// The null placeholder keeps slot n of _storages paired with entry n; getStorage builds
        /// the backend on first use.
        /// </summary>
        public void add( ProjectStorageData storage )
        {
            // Добавить хранилище в свой список
            Add( storage );
            // Добавить порожденее хранилище в список наших
            _storages.Add( null );
        }
        
        #endregion

        #region Implementation

        /// <summary>
        /// Index must be within Count or the list indexer throws. If creation throws before its
        /// slot is assigned, the slot stays null and the next call tries again.
        /// </summary>
        public IProjectStorage getStorage( int index )
        {
            // Если еще не создавали, создаем и подключаем
            if ( _storages[index] == null )
                createStorage( index );

            return _storages[index];
        }

        /// <summary>
        /// Picks the backend in priority order: an SQL format wins over everything; otherwise file
        /// access uses the entry's directory; otherwise Udp gives a UDP client and any other
        /// protocol a TCP client. For example, Format Sql with Access File still yields
        /// SqlProjectStorage.
        /// </summary>
        void createStorage( int index )
        {
            var data = this[index];
            IProjectStorage storage = null;

            switch ( data.Format )
            {
                case ArchiveFormat.Sql:
                {
                    var sqlStorage = new SqlProjectStorage( data );
                    storage = sqlStorage;
                    // Log handlers are attached before Connect so that a connection event raised
                    // by Connect can reach the log.
                    setLogEvents( sqlStorage, true );
                    sqlStorage.Connect();
                    break;
                }
                default:
                    
                    switch ( data.Access )
                    {
                        case ArchiveAccess.File:
                            storage = new FileProjectStorageController( data.dir );
                            break;

                        default:
                            
                            switch ( data.Protocol )
                            {
                                case Protocol.Udp:
                                {
                                    // The UDP client gets the remote host and ports plus the local
                                    // host name; it is started with Run and logs through its own
                                    // setLogEvents, not through this class's handlers.
                                    var client = new ProjectStorageUdpClient( data.name, data.host, data.udpPort, _host, data.udpTransmitPort );

                                    client.setLogEvents( true, data.name );                                    
                                    client.Run();

                                    storage = client;

                                    // Together with the second pause below, creating a network
                                    // client blocks the calling thread for about 1.5 seconds; SQL
                                    // and file backends skip both pauses.
                                    System.Threading.Thread.Sleep( 500 );

                                    break;
                                }
                                default:
                                {
                                    var client = new ProjectStorageTcpClient( data.name, data.host, data.tcpPort );
                                    
                                    setLogEvents( client, true );

                                    storage = client;

                                    System.Threading.Thread.Sleep( 500 );

                                    break;
                                }
                            }

                            break;
                    }
                    
                    break;
            }

            // The slot is filled before dbExists runs, so if that call throws, the backend stays
            // cached and is not created again.
            _storages[index] = storage;

            if ( storage is ProjectStorageTcpClient || storage is ProjectStorageUdpClient )
            {
                // Дать указанному хранилищу чуть больше времени.
                System.Threading.Thread.Sleep( 1000 );
            }

            storage.dbExists();
        }

        /// <summary>
        /// Reads from the current storage. On an exception or an empty answer it logs, advances to
        /// the next index with wrap-around (with 3 storages: 2 goes to 0), and retries. When every
        /// storage has been tried, the loop ends and returns null.
        /// </summary>
        object getInfo( int mode, int id )
        {
            object info = null;
            // first marks where this call started, so each backend is tried at most once per call;
            // with 3 backends and current 1, the order is 1, 2, 0, and the loop stops when it
            // would come back to 1.
            int current, first = _currentStorage;

            while(true)
            {
                current = _currentStorage;

                try
                {
                    var storage = getStorage( current );
                    
                    // The caption index is mode-1, so mode 1 logs entry 0 and mode 11 logs entry
                    // 10.
                    addLog( string.Format("{0}: {1}...", this[current].name, _logLines[mode-1]) );

                    switch ( mode )
                    {
                        case 1:
                            info = storage.getConfig( id );
                            break;
                        case 2:
                            info = storage.getHostConfig( id );
                            break;
                        case 3:
                            info = storage.getFile( id );
                            break;
                        case 4:
                            info = storage.getFaultRepair();
                            break;
                        case 5:
                            info = storage.getHistory();
                            break;
                        case 6:
                            info = storage.getFaultRepairHistory();
                            break;
                        case 7:
                            info = storage.getFreeID();
                            break;
                        case 8:
                            info = storage.getHostMaxID();
                            break;
                        case 9:
                            info = storage.getHostConfigTime( id );
                            break;
                        case 10:
                            info = storage.getFileTime( id );
                            break;
                        case 11:
                            info = storage.getFaultRepairTime();
                            break;
                    }

                    // break leaves the loop with _currentStorage still on this backend, so the
                    // next call starts here.
                    if ( info != null )
                        break;
                    throw new Exception( "Нет данных." );
                }
                catch (Exception e)
                {
                    addLog( string.Format( "{0}: {1}", this[current].name, e.Message ) );

                    // _currentStorage follows only while another backend remains; with 3 backends
                    // starting at 1 and all failing, it is left at 0, where the next call begins.
                    if ( ( current = ( current + 1 ) ) >= Count )
                        current = 0;

                    if ( current == first )
                        break;

                    _currentStorage = current;
                }
            }

            return info;
        }

        /// <summary>
        /// Unlike getInfo, writes go to every active entry in turn. A failure on one backend is
        /// logged and, when Errors is set, recorded, and the loop continues. Inactive entries are
        /// skipped without creating their backends, and the method does not report whether any
        /// write succeeded.
        /// </summary>
        void saveInfo( int mode, object obj )
        {
            for ( int n = 0; n < Count; n++ )
            {
                try
                {
                    if ( !this[n].active )
                        continue;

                    var storage = getStorage( n );

                    // A missing database is created before the write, so a new backend can accept
                    // it.
                    if ( !storage.dbExists() )
                        storage.createDB();

                    // The caption index is mode+10: save mode 1 uses entry 11 and mode 5 uses
                    // entry 15.
                    addLog( string.Format( "{0}: {1}...", this[n].name, _logLines[mode + 10] ) );

                    switch ( mode )
                    {
                        case 1:
                            var sci = (SaveConfigInfo)obj;
                            storage.saveConfig( sci.time, sci.user, sci.comment, sci.config, sci.files, sci.hosts );
                            break;
                        case 2:
                            var shi = (SaveHostInfo)obj;
                            storage.saveHost( shi.id, shi.host, shi.time, shi.bytes );
                            break;
                        case 3:
                            storage.saveFaultRepair( (FaultRepairItems)obj );
                            break;
                        case 4:
                            storage.trimHistory( (Int32)obj );
                            break;
                        case 5:
                            storage.deleteHistory( (Int32)obj );
                            break;
                    }

                    // The OK line is logged only when the write returned without an exception.
                    addLog( string.Format( "{0}: {1} OK.", this[n].name, _logLines[mode + 10] ) );
                }
                catch ( Exception e )
                {
                    addLog( string.Format("{0}: {1}: {2}", this[n].name, _logLines[mode + 10], e.Message) );
                    
                    if ( Errors != null )
                        Errors.Add( string.Format( "{0}: {1}", this[n].name, e.Message ) );
                }
            }
        }
        
        #endregion

        #region Log

        /// <summary>
        /// Every log line goes to the main form's log through its singleton instance.
        /// </summary>
        void addLog( string s )
        {
            weldeMexForm.Instance.addLogLine( s );
        }

        /// <summary>
        /// Passing false detaches the same handlers; createStorage only ever attaches them.
        /// </summary>
        void setLogEvents( SqlProjectStorage storage, bool on )
        {
            if ( on )
            {
                storage.OnCreateConnection += onSqlCreateConnection;
                storage.OnConnectionClose += onSqlCloseConnection;
            }
            else
            {
                storage.OnCreateConnection -= onSqlCreateConnection;
                storage.OnConnectionClose -= onSqlCloseConnection;
            }
        }

        /// <summary>
        /// The SQL handlers read name from the sender and count on being attached only to
        /// SqlProjectStorage instances.
        /// </summary>
        void onSqlCreateConnection( object sender, EventArgs e )
        {
            var storage = sender as SqlProjectStorage;

            addLog( string.Format( "{0}: Соединение с SQL-сервером.", storage.name ) );
        }

        void onSqlCloseConnection( object sender, EventArgs e )
        {
            var storage = sender as SqlProjectStorage;

            addLog( string.Format( "{0}: Ликвидировано соединение с SQL-сервером.", storage.name ) );
        }

        void onSqlCreateConnectionError( object sender, ErrorEventArgs e )
        {
            var conn = sender as SqlProjectStorage;

            addLog( string.Format( "{0}: Ошибка при подключении к SQL-серверу: {1}", conn.name, e.GetException().Message ) );
        }

        /// <summary>
        /// Same pattern for TCP clients, covering creation, connection, connection error and close.
        /// </summary>
        void setLogEvents( ProjectStorageTcpClient storage, bool on )
        {
            if ( on )
            {
                storage.OnClientCreate += OnTcpCreate;
                storage.OnConnect += OnTcpConnect;
                storage.OnConnectError += OnTcpConnectError;
                storage.OnClientClose += OnTcpClose;
            }
            else
            {
                storage.OnClientCreate -= OnTcpCreate;
                storage.OnConnect -= OnTcpConnect;
                storage.OnConnectError -= OnTcpConnectError;
                storage.OnClientClose -= OnTcpClose;
            }
        }

        /// <summary>
        /// The TCP handlers read the client's _name field.
        /// </summary>
        void OnTcpCreate( object sender, EventArgs e )
        {
            var storage = sender as ProjectStorageTcpClient;

            addLog( string.Format( "{0}: Создан клиент приема данных (TCP).", storage._name ) );
        }

        void OnTcpConnect( object sender, EventArgs e )
        {
            var storage = sender as ProjectStorageTcpClient;

            addLog( string.Format( "{0}: Подключение к серверу (TCP).", storage._name ) );
        }

        void OnTcpConnectError( object sender, EventArgs e )
        {
            var storage = sender as ProjectStorageTcpClient;

            addLog( string.Format( "{0}: Ошибка при подключении к серверу (TCP).", storage._name ) );
        }

        void OnTcpClose( object sender, EventArgs e )
        {
            var storage = sender as ProjectStorageTcpClient;

            addLog( string.Format( "{0}: Ликвидирован клиент приема данных (TCP).", storage._name ) );
        }

        #endregion

        #region Classes

        /// <summary>
        /// Argument bundle for save mode 1, unpacked field by field in saveInfo.
        /// </summary>
        class SaveConfigInfo
        {
            public DateTime time;
            public string user;
            public string comment;
            public Byte[] config;
            public FileData[] files;
            public ComputerData[] hosts;
        }

        /// <summary>
        /// Argument bundle for save mode 2, unpacked field by field in saveInfo.
        /// </summary>
        class SaveHostInfo
        {
            public int id;
            public string host;
            public DateTime time;
            public Byte[] bytes;
        }

        #endregion
    }
}

/*
 * Collects device data frames from one of several sources and keeps the latest value per device: a
 * UDP port, one or more TCP servers, a rotation of SQL or file archives, or one reader thread per
 * archived item. The constructor that is called picks the mode and starts its background threads.
 * UDP and TCP threads unzip each frame, raise OnReceive and, when storage is on, append it to the
 * shared _datagrams queue. The store thread drains that queue in arrival order and routes each
 * frame to a slot of the 256-entry Devices array, which getDevice fills lazily; the archive
 * readers write items into Devices directly instead. Dispose aborts the threads and closes the
 * sockets and connections.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SqlClient;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using weldeMex.Archivator;

namespace weldeMex.Device
{
   /// <summary>
   /// The loops this class starts run until a socket error ends them or Dispose aborts them, so
   /// each instance has to be disposed.
   /// </summary>
   public class UdpData : IDisposable, Items
   {
     /// <summary>
     /// Handlers receive the unzipped payload; the sender is this instance in the single-socket
     /// modes and a TcpThread in route mode.
     /// </summary>
     public delegate void ReceivedEventHandler(object sender, ReceivedEventArgs e);
     public event ReceivedEventHandler OnReceive;
     public event StoreItemEventHandler OnStoreItem;
     /// <summary>
     /// The archive thread raises this with every current item; each text-message thread raises it
     /// with a one-element array whose item may be null.
     /// </summary>
     public event PostRequestEventHandler PostDataRequest;
     /// <summary>
     /// Raised after every drain pass of the store thread, including idle passes that follow the 1
     /// ms sleep, so it fires about once a millisecond even when no data arrives.
     /// </summary>
     public event EventHandler PostStore;
     public event PostTcpConnectEventHandler PostTcpConnect;
     public event EventHandler OnUdpListenThreadStart;
     public event EventHandler OnUdpListenThreadStop;
     public event EventHandler OnTcpListenThreadStart;
     public event EventHandler OnTcpListenThreadStop;
     public event EventHandler OnStoreThreadStart;
     public event EventHandler OnStoreThreadStop;
     public event EventHandler OnUdpClientCreate;
     public event EventHandler OnUdpClientClose;
     public event EventHandler OnTcpClientCreate;
     public event EventHandler OnTcpClientClose;
     public event EventHandler OnReadArchiveThreadStart;
     public event EventHandler OnReadArchiveThreadStop;
     public event EventHandler OnArchiveConnectionOpen;
     public event EventHandler OnArchiveConnectionClose;
     public event EventHandler OnNextArchive;
     public event EventHandler OnTextMessageThreadStart;
     public event EventHandler OnTextMessageThreadStop;
     public event EventHandler OnTextMessageConnectionOpen;
     public event EventHandler OnTextMessageConnectionClose;

     /// <summary>
     /// Prefix for every log line; set by setUdpDataLogEvents.
     /// </summary>
     string _module;
     internal string _ip;
     /// <summary>
     /// The listen port in UDP mode and the server port in single-TCP mode.
     /// </summary>
     internal int _port;
     /// <summary>
     /// FIFO shared by every receiving thread, including the TcpThread instances, and the store
     /// thread; adds and removals lock on the list itself.
     /// </summary>
     List<byte[]> _datagrams = new List<byte[]>();
     bool _isDataStorage;
     bool _isBroadcast;
     Routes _routes;
     /// <summary>
     /// Holds the UDP, TCP or archive thread, depending on the constructor; ListenTcp sets it to
     /// null when it exits.
     /// </summary>
     public Thread _listenThread;
     Thread _storeThread;
     UdpClient _udpClient;
     internal TcpClient _tcpClient;
     List<TcpThread> _tcpThreads;
     /// <summary>
     /// Seconds between archive polls; readArchive turns it into 100 ms sleep steps.
     /// </summary>
     int _archiveInterval = 5;
     ReadTextMessagesReader _textMessagesReader;

     ArchivatorData[] _archives;
     weldeMex.Archivator.IArchive[] _iArchives;
     /// <summary>
     /// Created lazily by the archive thread and released by clearCurrentArchive.
     /// </summary>
     CurrentArchive _currentArchive;

     /// <summary>
     /// Indexed by the byte device ID, so 256 slots cover every ID; a null slot means no data for
     /// that device yet. It stays null in the UDP and TCP modes when storage is off.
     /// </summary>
     public UdpDevice[] Devices { get; private set; }

     /// <summary>
     /// UDP mode: listens on every interface at the given port, with broadcast reception set by the
     /// flag. The store thread starts before the listener, so the queue has a consumer from the
     /// first frame on.
     /// </summary>
     public UdpData(int port, bool broadcast, bool isDataStorage)
     {
       _port = port;
       _isBroadcast = broadcast;
       _isDataStorage = isDataStorage;

       if (isDataStorage)
       {
         Devices = new UdpDevice[256];
         _storeThread = new Thread(Store);
         _storeThread.Start();
       }

       _listenThread = new Thread(ListenUdp);
       _listenThread.Start();
     }

     /// <summary>
     /// Single-TCP mode: keeps connecting to ip:port and reads frames from that server. The 100 ms
     /// sleep at the start of ListenTcp delays the first events, but handlers attached later still
     /// miss anything raised before they are attached.
     /// </summary>
     public UdpData(string ip, int port, bool isDataStorage)
     {
       _ip = ip;
       _port = port;
       _isDataStorage = isDataStorage;

       if (isDataStorage)
       {
         Devices = new UdpDevice[256];
         _storeThread = new Thread(Store);
         _storeThread.Start();
       }

       _listenThread = new Thread(ListenTcp);
       _listenThread.Start();
     }

     /// <summary>
     /// Route mode: each RouteItem gets its own TcpThread, which starts inside its constructor. All
     /// of them share this instance's queue and events. _listenThread stays null in this mode.
     /// </summary>
     public UdpData(Routes routes, bool isDataStorage)
     {
       _routes = routes;
       _isDataStorage = isDataStorage;

       if (isDataStorage)
       {
         Devices = new UdpDevice[256];
         _storeThread = new Thread(Store);
         _storeThread.Start();
       }

       _tcpThreads = new List<TcpThread>();
       foreach(RouteItem item in routes)
         _tcpThreads.Add(new TcpThread(item.ip, item.port, this));
     }

     /// <summary>
     /// Archive mode: no store thread runs; readArchive writes items straight into Devices.
     /// archiveReadInterval is in seconds.
     /// </summary>
     public UdpData(ArchivatorData[] archives, int archiveReadInterval)
     {
       _archives = archives;
       _archiveInterval = archiveReadInterval;
       _iArchives = new weldeMex.Archivator.IArchive[archives.Length];
       Devices = new UdpDevice[256];

       _listenThread = new Thread(readArchive);
       _listenThread.Start();
     }

     /// <summary>
     /// Text-message mode: the reader starts one polling thread per item, and those threads fill
     /// Devices directly.
     /// </summary>
     public UdpData(TextMessageItem[] archives)
     {
       Devices = new UdpDevice[256];
       _textMessagesReader = new ReadTextMessagesReader(archives, this);
     }

     /// <summary>
     /// Releases the UDP socket and the archive connection first, then aborts the route and listen
     /// threads. The TCP client is closed only after its thread is aborted, and the store and
     /// text-message threads go last. None of these steps waits for a thread to finish.
     /// </summary>
     public void Dispose()
     {
       clearUdpClient();
       clearCurrentArchive();

       if (_tcpThreads != null)
       {
         foreach (TcpThread tcpThread in _tcpThreads)
           tcpThread.Abort();
         _tcpThreads.Clear();
         _tcpThreads = null;
       }

       if (_listenThread != null)
       {
         _listenThread.Abort();
         _listenThread = null;
       }
       // The TCP client is closed after its thread is aborted: Mono 6.8 ends the process when it aborts a
       // thread whose read a close has just broken off.
       clearTcpClient();

       if (_storeThread != null)
       {
         _storeThread.Abort();
         _storeThread = null;
       }

       if (_textMessagesReader != null)
       {
         _textMessagesReader.Dispose();
         _textMessagesReader = null;
       }

       Thread.Sleep(1);
     }

     /// <summary>
     /// getDevice receives the OPC packet type, so an empty slot becomes an OpcDevice with its ID
     /// set and OnStoreItem forwarded. Value, quality and time are written in three separate calls.
     /// </summary>
     public void StoreValue(byte deviceID, ushort itemID, object value, ushort quality, DateTime time)
     {
       OpcDevice device = (OpcDevice)getDevice(deviceID, OpcDevice.PACKET_TYPE_OPC);
       device.SetValue(itemID, value);
       device.SetQuality(itemID, quality);
       device.SetTime(itemID, time);
     }

     /// <summary>
     /// Only reads the slot and never creates a device, so an ID that has received no data returns
     /// null.
     /// </summary>
     public Item GetValue(byte deviceID, ushort itemID)
     {
       OpcDevice device = (OpcDevice)Devices[deviceID];
       if(device != null)
         return new Item(deviceID, itemID, device.GetValue(itemID), device.GetQuality(itemID), device.GetTime(itemID));
       return null;
     }

     /// <summary>
     /// Runs until a SocketException ends the inner loop. Any other error in a single frame, such
     /// as a payload that fails to unzip, is dropped, and the loop goes on to the next datagram.
     /// </summary>
     void ListenUdp()
     {
       if (OnUdpListenThreadStart != null) OnUdpListenThreadStart(this, EventArgs.Empty);

       try
       {
         IPEndPoint ipPoint = new IPEndPoint(IPAddress.Any, _port);
         _udpClient = new UdpClient(_port);
         if (OnUdpClientCreate != null) OnUdpClientCreate(this, EventArgs.Empty);
         _udpClient.EnableBroadcast = _isBroadcast;

         while (true)
         {
           byte[] frame = null;
           try
           {
             // Receive blocks and overwrites ipPoint with the sender's endpoint. The same unzipped
             // array goes to OnReceive and to the queue.
             frame = _udpClient.Receive(ref ipPoint);
             frame = Zip.unzip(frame);
             if (OnReceive != null)
               OnReceive(this, new ReceivedEventArgs(frame));

             if (_isDataStorage)
             {
               lock (_datagrams)
               {
                 _datagrams.Add(frame);
               }
             }
           }
           catch (Exception ex) { if (ex is SocketException) break; }
         }
       }
       catch
       {
       }
       finally
       {
         clearUdpClient();
         if (OnUdpListenThreadStop != null) OnUdpListenThreadStop(this, EventArgs.Empty);
       }
     }

     /// <summary>
     /// The outer loop reconnects as needed and reads one buffer with ksTcpClient.readBytes on each
     /// pass. A SocketException ends the thread for good; any other error replaces the client and
     /// waits one second, so the next pass reconnects.
     /// </summary>
     void ListenTcp()
     {
       Thread.Sleep(100);

       if (OnTcpListenThreadStart != null) OnTcpListenThreadStart(this, EventArgs.Empty);

       createTcpClient();

       try
       {
         while (true)
         {
           try
           {
             while (!_tcpClient.Connected)
             {
               try
               {
                 _tcpClient.Connect(_ip, _port);
                 if (PostTcpConnect != null)
                   PostTcpConnect(this, new PostTcpConnectEventArgs(_tcpClient));
               }
               catch
               {
                 // Each failed attempt raises a close event and a create event, then waits one
                 // second before trying again.
                 clearTcpClient();
                 createTcpClient();
                 Thread.Sleep(1000);
               }
             }

             NetworkStream stream = _tcpClient.GetStream();
             byte[] request = ksTcpClient.readBytes(stream);
             request = Zip.unzip(request);
             if (OnReceive != null)
               OnReceive(this, new ReceivedEventArgs(request));

             if (_isDataStorage)
             {
               lock (_datagrams)
               {
                 _datagrams.Add(request);
               }
             }
           }
           catch (Exception ex)
           {
             if (ex is SocketException)
               break;

             // Unlike the connect-failure path, this replacement raises neither OnTcpClientClose
             // nor OnTcpClientCreate.
             _tcpClient.Close();
             _tcpClient = new TcpClient();
             for (int i = 0; i < 10; i++)
               Thread.Sleep(100);
           }
         }
       }
       catch
       {
       }
       finally
       {
         clearTcpClient();
         // Dispose checks this field for null, so it will not abort a thread that has already
         // finished.
         _listenThread = null;
         if (OnTcpListenThreadStop != null) OnTcpListenThreadStop(this, EventArgs.Empty);
       }
     }

     /// <summary>
     /// An empty archive array returns at once, though the finally block still raises the stop
     /// event. On the first pass, next moves the index from -1 to 0 and opens the first archive.
     /// After that, each pass reads all current items, raises PostDataRequest and writes the items
     /// into Devices.
     /// </summary>
     void readArchive()
     {
       if (OnReadArchiveThreadStart != null) OnReadArchiveThreadStart(this, EventArgs.Empty);

       try
       {
         if (_archives.Length == 0)
           return;

         while (true)
         {
           try
           {
             if (_currentArchive == null)
             {
               _currentArchive = new CurrentArchive(this, _archives);
               _currentArchive.next();
             }

             Item[] items = _currentArchive.getCurrents();

             if (PostDataRequest != null)
               PostDataRequest(this, new PostRequestEventArgs(items));

             // Devices created here bypass getDevice, so they get neither an ID nor the
             // OnStoreItem handlers.
             foreach (Item item in items)
             {
               if (Devices[item.device] == null)
                 Devices[item.device] = new OpcDevice();

               ((OpcDevice)Devices[item.device]).SetItem(item);
             }
           }
           catch
           {
             // Any read failure moves on to the next archive in the rotation; with three archives,
             // a failure at index 2 wraps to 0. If opening that archive also fails, the error is
             // ignored and the next pass retries.
             try
             {
               _currentArchive.next();
             }
             catch
             {
             }
           }

           // An interval of 5 gives 50 sleeps of 100 ms, which is 5 s. An interval of zero or less
           // skips the wait, and the archive is polled back to back.
           for (int tick = _archiveInterval * 1000; tick > 0; tick -= 100)
             Thread.Sleep(100);
         }
       }
       finally
       {
         clearCurrentArchive();
         if (OnReadArchiveThreadStop != null) OnReadArchiveThreadStop(this, EventArgs.Empty);
       }
     }

     /// <summary>
     /// Each datagram is taken from the head under the lock and stored outside it, so receivers can
     /// keep adding frames while a device parses. An exception from one datagram is swallowed, so
     /// the thread goes on draining.
     /// </summary>
     void Store()
     {
       try
       {
         if (OnStoreThreadStart != null) OnStoreThreadStart(this, EventArgs.Empty);

         while (true)
         {
           if (_datagrams.Count == 0)
             System.Threading.Thread.Sleep(1);

           while (_datagrams.Count > 0)
           {
             byte[] datagram = null;
             lock (_datagrams)
             {
               datagram = _datagrams[0];
               _datagrams.RemoveAt(0);
             }

             try
             {
               Store(datagram);
             }
             catch
             {
             }
           }

           if (PostStore != null)
             PostStore(this, new EventArgs());
         }
       }
       finally
       {
         if (OnStoreThreadStop != null) OnStoreThreadStop(this, EventArgs.Empty);
       }
     }

     /// <summary>
     /// Byte 0 is the packet tag and byte 1 the device ID. A buffer shorter than two bytes throws,
     /// and the store loop swallows that. An unknown tag arriving at an empty slot gives null, and
     /// the frame is dropped.
     /// </summary>
     void Store(byte[] buffer)
     {
       UdpDevice device = getDevice(buffer[1], buffer[0]);
       if (device != null)
         device.Store(buffer);
     }

     /// <summary>
     /// An occupied slot is returned whatever the tag. A new device is created only for the OPC
     /// tag. It copies the OnStoreItem subscribers present at that moment, so handlers attached to
     /// OnStoreItem later never reach devices that already exist.
     /// </summary>
     internal UdpDevice getDevice(byte deviceID, byte tag)
     {
       UdpDevice d = Devices[deviceID];

       if (d == null)
       {
         switch (tag)
         {
           case 0x05: //OPC
             d = new OpcDevice();
             if (OnStoreItem != null)
               ((OpcDevice)d).OnStoreItem += OnStoreItem;
             break;
           default:
             break;
         }
         Devices[deviceID] = d;
         if (d != null)
           d.ID = deviceID;
       }

       return d;
     }

     /// <summary>
     /// The null check turns a second call, from Dispose and from the listener's finally, into a
     /// no-op once the field is cleared.
     /// </summary>
     void clearUdpClient()
     {
       if (_udpClient != null)
       {
         _udpClient.Close();
         _udpClient = null;
         if (OnUdpClientClose != null) OnUdpClientClose(this, EventArgs.Empty);
       }
     }

     void createTcpClient()
     {
       _tcpClient = new TcpClient();
       if (OnTcpClientCreate != null) OnTcpClientCreate(this, EventArgs.Empty);
     }

     void clearTcpClient()
     {
       // Dispose and the aborted listen thread's finally may both clear it.
       TcpClient client = Interlocked.Exchange(ref _tcpClient, null);
       if (client != null)
       {
         client.Close();
         if (OnTcpClientClose != null) OnTcpClientClose(this, EventArgs.Empty);
       }
     }

     /// <summary>
     /// Disposing closes the archive's connection. If the archive thread is still running, its next
     /// pass builds a new rotation that starts at the first archive.
     /// </summary>
     void clearCurrentArchive()
     {
       if (_currentArchive != null)
       {
         _currentArchive.Dispose();
         _currentArchive = null;
       }
     }

     #region Logging
     /// <summary>
     /// Attaches or detaches the same twenty handlers. Delegates stack, so calling with true twice
     /// logs each event twice, and each false call removes only one subscription per event. The
     /// module name is stored even when logging is turned off.
     /// </summary>
     public void setUdpDataLogEvents(bool on, string module)
     {
       _module = module;

       if (on)
       {
         OnUdpListenThreadStart += onUdpListenThreadStart;
         OnUdpListenThreadStop += onUdpListenThreadStop;
         OnTcpListenThreadStart += onTcpListenThreadStart;
         OnTcpListenThreadStop += onTcpListenThreadStop;
         OnStoreThreadStart += onStoreThreadStart;
         OnStoreThreadStop += onStoreThreadStop;
         OnUdpClientCreate += onUdpClientCreate;
         OnUdpClientClose += onUdpClientClose;
         OnTcpClientCreate += onTcpClientCreate;
         OnTcpClientClose += onTcpClientClose;
         PostTcpConnect += onTcpClientConnect;
         OnReadArchiveThreadStart += onReadArchiveThreadStart;
         OnReadArchiveThreadStop += onReadArchiveThreadStop;
         OnArchiveConnectionOpen += onArchiveConnectionOpen;
         OnArchiveConnectionClose += onArchiveConnectionClose;
         OnNextArchive += onNextArchive;
         OnTextMessageThreadStart += onTextMessageThreadStart;
         OnTextMessageThreadStop += onTextMessageThreadStop;
         OnTextMessageConnectionOpen += onTextMessageConnectionOpen;
         OnTextMessageConnectionClose += onTextMessageConnectionClose;
       }
       else
       {
         OnUdpListenThreadStart -= onUdpListenThreadStart;
         OnUdpListenThreadStop -= onUdpListenThreadStop;
         OnTcpListenThreadStart -= onTcpListenThreadStart;
         OnTcpListenThreadStop -= onTcpListenThreadStop;
         OnStoreThreadStart -= onStoreThreadStart;
         OnStoreThreadStop -= onStoreThreadStop;
         OnUdpClientCreate -= onUdpClientCreate;
         OnUdpClientClose -= onUdpClientClose;
         OnTcpClientCreate -= onTcpClientCreate;
         OnTcpClientClose -= onTcpClientClose;
         PostTcpConnect -= onTcpClientConnect;
         OnReadArchiveThreadStart -= onReadArchiveThreadStart;
         OnReadArchiveThreadStop -= onReadArchiveThreadStop;
         OnArchiveConnectionOpen -= onArchiveConnectionOpen;
         OnArchiveConnectionClose -= onArchiveConnectionClose;
         OnNextArchive -= onNextArchive;
         OnTextMessageThreadStart -= onTextMessageThreadStart;
         OnTextMessageThreadStop -= onTextMessageThreadStop;
         OnTextMessageConnectionOpen -= onTextMessageConnectionOpen;
         OnTextMessageConnectionClose -= onTextMessageConnectionClose;
       }
     }

     /// <summary>
     /// UDP messages show this instance's _port. TCP messages resolve the sender through
     /// getTcpParams. The archive and text-message handlers cast the sender to ArchivatorData or
     /// TextMessageItem, which matches what their raisers pass.
     /// </summary>
     void onUdpListenThreadStart(object sender, EventArgs e) { addLog(String.Format("{0}: Создан принимающий UDP-поток ({1}).", _module, _port)); }
     void onUdpListenThreadStop(object sender, EventArgs e) { addLog(String.Format("{0}: Ликвидирован принимающий UDP-поток ({1}).", _module, _port)); }
     void onTcpListenThreadStart(object sender, EventArgs e) { addLog(String.Format("{0}: Создан запрашивающий TCP-поток {1}.", _module, getTcpParams(sender))); }
     void onTcpListenThreadStop(object sender, EventArgs e) { addLog(String.Format("{0}: Ликвидирован запрашивающий TCP-поток {1}.", _module, getTcpParams(sender))); }
     void onStoreThreadStart(object sender, EventArgs e) { addLog(String.Format("{0}: Создан сохраняющий поток.", _module)); }
     void onStoreThreadStop(object sender, EventArgs e) { addLog(String.Format("{0}: Ликвидирован сохраняющий поток.", _module)); }
     void onUdpClientCreate(object sender, EventArgs e) { addLog(String.Format("{0}: Создан принимающий UdpClient ({1}).", _module, _port)); }
     void onUdpClientClose(object sender, EventArgs e) { addLog(String.Format("{0}: Ликвидирован принимающий UdpClient ({1}).", _module, _port)); }
     void onTcpClientCreate(object sender, EventArgs e) { addLog(String.Format("{0}: Создан запрашивающий TcpClient {1}.", _module, getTcpParams(sender))); }
     void onTcpClientClose(object sender, EventArgs e) { addLog(String.Format("{0}: Ликвидирован запрашивающий TcpClient {1}.", _module, getTcpParams(sender))); }
     /// <summary>
     /// RemoteEndPoint is read right after Connect succeeds, so it is the server's endpoint.
     /// </summary>
     void onTcpClientConnect(object sender, PostTcpConnectEventArgs e) { addLog(String.Format("{0}: Запрашивающий TcpClient подключился к серверу {1}.", _module, e.client.Client.RemoteEndPoint.ToString())); }
     void onReadArchiveThreadStart(object sender, EventArgs e) { addLog(String.Format("{0}: Создан поток чтения из архивов.", _module)); }
     void onReadArchiveThreadStop(object sender, EventArgs e) { addLog(String.Format("{0}: Ликвидирован поток чтения из архивов.", _module)); }
     void onArchiveConnectionOpen(object sender, EventArgs e) { addLog(String.Format("{0}: Установлено соединение с архивом '{1}'.", _module, ((ArchivatorData)sender).name)); }
     void onArchiveConnectionClose(object sender, EventArgs e) { addLog(String.Format("{0}: Закрыто соединение с архивом '{1}'.", _module, ((ArchivatorData)sender).name)); }
     void onNextArchive(object sender, EventArgs e) { addLog(String.Format("{0}: Переход к следующему архиву '{1}'.", _module, ((ArchivatorData)sender).name)); }
     void onTextMessageThreadStart(object sender, EventArgs e) { addLog(String.Format("{0}: Создан поток чтения сообщений из архива '{1}'.", _module, ((TextMessageItem)sender).archive.name)); }
     void onTextMessageThreadStop(object sender, EventArgs e) { addLog(String.Format("{0}: Ликвидирован поток чтения сообщений из архива '{1}'.", _module, ((TextMessageItem)sender).archive.name)); }
     void onTextMessageConnectionOpen(object sender, EventArgs e) { addLog(String.Format("{0}: Открыто соединение с архивом '{1}'.", _module, ((TextMessageItem)sender).archive.name)); }
     void onTextMessageConnectionClose(object sender, EventArgs e) { addLog(String.Format("{0}: Закрыто соединение с архивом '{1}'.", _module, ((TextMessageItem)sender).archive.name)); }

     /// <summary>
     /// Builds "(ip:port)" from whichever sender raised the event; any sender that is not a UdpData
     /// is treated as a TcpThread.
     /// </summary>
     string getTcpParams(object sender)
     {
       string format = "({0}:{1})";
       UdpData data = sender as UdpData;
       if (data != null)
         return String.Format(format, data._ip, data._port);
       else
       {
         TcpThread t = sender as TcpThread;
         return String.Format(format, t._ip, t._port);
       }
     }

     void addLog(string s) { weldeMexForm.Instance.addLogLine(s); }
     #endregion

     /// <summary>
     /// Buffer is the same array that is queued for storage, so a handler that changes it also
     /// changes what Store parses.
     /// </summary>
     public class ReceivedEventArgs : EventArgs
     {
       public byte[] Buffer;
       public ReceivedEventArgs(byte[] buffer) { Buffer = buffer; }
     }

     /// <summary>
     /// Does the route-mode counterpart of ListenTcp with its own client, raising the owner's
     /// events with itself as sender so log lines name the route. Failed connects are retried every
     /// second.
     /// </summary>
     public class TcpThread
     {
       UdpData _data;
       internal string _ip;
       internal ushort _port;
       TcpClient _client;
       Thread _thread;

       public TcpThread(string ip, ushort port, UdpData data)
       {
         _data = data;
         _ip = ip;
         _port = port;

         _thread = new Thread(run);
         _thread.Start();
       }

       /// <summary>
       /// Any exception from Abort is swallowed, so Dispose still reaches the remaining route
       /// threads.
       /// </summary>
       public void Abort()
       {
         try
         {
           // the thread's finally closes the client; closing it here first raced with the thread's own catch
           _thread.Abort();
         }
         catch { }
       }

       void run()
       {
         Thread.Sleep(100);

         if (_data.OnTcpListenThreadStart != null) _data.OnTcpListenThreadStart(this, EventArgs.Empty);
         // This client, and every replacement, is created without raising OnTcpClientCreate.
         _client = new TcpClient();

         try
         {
           while (true)
           {
             try
             {
               while (!_client.Connected)
               {
                 try
                 {
                   _client.Connect(_ip, _port);
                   if (_data.PostTcpConnect != null)
                     _data.PostTcpConnect(this, new PostTcpConnectEventArgs(_client));
                 }
                 catch
                 {
                   _client.Close();
                   _client = new TcpClient();
                   for (int i = 0; i < 10; i++)
                     Thread.Sleep(100);
                 }
               }

               NetworkStream stream = _client.GetStream();
               byte[] request = ksTcpClient.readBytes(stream);
               request = Zip.unzip(request);
               if (_data.OnReceive != null)
                 _data.OnReceive(this, new ReceivedEventArgs(request));

               if (_data._isDataStorage)
               {
                 lock (_data._datagrams)
                 {
                   _data._datagrams.Add(request);
                 }
               }
             }
             catch (Exception ex)
             {
               // A socket error stops this route for good; nothing restarts it.
               if (ex is SocketException)
                 break;

               _client.Close();
               _client = new TcpClient();
               for (int i = 0; i < 10; i++)
                 Thread.Sleep(100);
             }
           }
         }
         catch { }
         finally
         {
           clearClient();
           if (_data.OnTcpListenThreadStop != null) _data.OnTcpListenThreadStop(this, EventArgs.Empty);
         }
       }

       /// <summary>
       /// Raises the close event with this thread as sender, so getTcpParams logs the route's own
       /// address.
       /// </summary>
       void clearClient()
       {
         if (_client != null)
         {
           _client.Close();
           _client = null;
           if (_data.OnTcpClientClose != null) _data.OnTcpClientClose(this, EventArgs.Empty);
         }
       }
     }

     /// <summary>
     /// Runs one polling thread per TextMessageItem. Each thread reads a single current item for
     /// its device and ID, at the item's own interval, from SQL or from files.
     /// </summary>
     private class ReadTextMessagesReader
     {
       TextMessageItem[] _archives;
       List<Thread> _threads;
       UdpData _udpData;

       public ReadTextMessagesReader(TextMessageItem[] archives, UdpData udpData)
       {
         _archives = archives;
         _udpData = udpData;

         _threads = new List<Thread>();
         for (int i = 0; i < _archives.Length; i++)
         {
           Thread thread = new Thread(run);
           _threads.Add(thread);
         }

         // All threads are created before any of them starts. Each receives its array index as the
         // start parameter, and run casts it back.
         for (int i = 0; i < _threads.Count; i++)
           _threads[i].Start(i);
       }

       /// <summary>
       /// Aborts the threads without waiting for them to end; each thread's finally closes its own
       /// connection.
       /// </summary>
       public void Dispose()
       {
         foreach (Thread thread in _threads)
         {
           try
           {
             thread.Abort();
           }
           catch { }
         }
       }

       /// <summary>
       /// When the format is neither SQL nor File, item stays null, and PostDataRequest still fires
       /// with a one-element array that holds null.
       /// </summary>
       void run(object obj)
       {
         TextMessageItem archive = _archives[(int)obj];
         if (_udpData.OnTextMessageThreadStart != null) _udpData.OnTextMessageThreadStart(archive, EventArgs.Empty);

         try
         {
           while (true)
           {
             try
             {
               Item item = null;
               switch (archive.archive.Format)
               {
                 case ArchiveFormat.Sql:
                   // If the open in createConnection fails, the connection stays assigned but
                   // closed. The query below then throws, clearConnection drops it, and the next
                   // pass tries a fresh connection.
                   if (archive.connection == null)
                     createConnection(archive);
                   try
                   {
                     item = SqlArchivatorForm.getCurrent(archive.connection, archive.device, archive.id);
                   }
                   catch
                   {
                     clearConnection(archive);
                   }
                   break;
                 case ArchiveFormat.File:
                   // The file controller is created once and kept for the life of the thread.
                   if (archive.controller == null)
                     archive.controller = new FileArchivatorController(archive.archive.dir);
                   item = archive.controller.getCurrent(archive.device, archive.id);
                   break;
               }

               if (_udpData.PostDataRequest != null)
                 _udpData.PostDataRequest(this, new PostRequestEventArgs(new Item[] { item }));

               // An item is kept as the current value only once it was handed on: the thread starts
               // before the receiver attaches its handler, and a value kept unseen would be dropped
               // as a repeat later.
               if (item != null && _udpData.PostDataRequest != null)
               {
                 // The lock stops these reader threads from creating the same slot twice.
                 lock (_udpData.Devices)
                 {
                   if (_udpData.Devices[archive.device] == null)
                     _udpData.Devices[archive.device] = new OpcDevice();

                   ((OpcDevice)_udpData.Devices[item.device]).SetItem(item);
                 }
               }
             }
             catch (Exception)
             {
             }

             // The item's interval is in seconds and is slept in 100 ms steps, as in readArchive.
             for (int tick = archive.interval * 1000; tick > 0; tick -= 100)
               Thread.Sleep(100);
           }
         }
         finally
         {
           clearConnection(archive);
           if (_udpData.OnTextMessageThreadStop != null) _udpData.OnTextMessageThreadStop(archive, EventArgs.Empty);
         }
       }

       /// <summary>
       /// An open failure is swallowed without raising the open event; the caller finds out only
       /// when its query fails.
       /// </summary>
       void createConnection(TextMessageItem archive)
       {
         archive.connection = kSql.CreateConnection(archive.archive.server);
         archive.connection.ConnectionString = archive.archive.connectionString;
         try
         {
           archive.connection.Open();
           if (_udpData.OnTextMessageConnectionOpen != null) _udpData.OnTextMessageConnectionOpen(archive, EventArgs.Empty);
         }
         catch { }
       }

       /// <summary>
       /// The close event fires only for a connection that was actually open; the connection is
       /// disposed either way.
       /// </summary>
       void clearConnection(TextMessageItem archive)
       {
         if (archive.connection != null)
         {
           if (archive.connection.State == System.Data.ConnectionState.Open)
           {
             archive.connection.Close();
             if (_udpData.OnTextMessageConnectionClose != null) _udpData.OnTextMessageConnectionClose(archive, EventArgs.Empty);
           }
           archive.connection.Dispose();
           archive.connection = null;
         }
       }
     }

     /// <summary>
     /// A list of archives with a rotating index. At most one SQL connection is held at a time, and
     /// each file archive gets a fresh controller. The index starts at -1 so the first next selects
     /// the archive at 0.
     /// </summary>
     private class CurrentArchive : List<ArchivatorData>, IDisposable
     {
       DbConnection _connection;
       FileArchivatorController _controller;
       UdpData _udpData;
       int _current = -1;

       public CurrentArchive(UdpData udpData, ArchivatorData[] archives)
       {
         AddRange(archives);
         _udpData = udpData;
       }

       public void Dispose() { clearConnection(); }

       /// <summary>
       /// Calling this before next indexes -1 and throws. A format that is neither SQL nor File
       /// returns null, which makes readArchive's loop throw, so it moves on to the next archive.
       /// </summary>
       public Item[] getCurrents()
       {
         switch (this[_current].Format)
         {
           case ArchiveFormat.Sql:
             return SqlArchivatorForm.getCurrents(_connection);
           case ArchiveFormat.File:
             return _controller.getCurrents();
           default:
             return null;
         }
       }

       /// <summary>
       /// An empty list throws. The old connection is closed before the index advances, so its
       /// close event names the archive it belonged to. With Count 3, index 2 becomes 3 and wraps
       /// to 0. OnNextArchive fires before the open, so the target archive is logged even if Open
       /// throws, and that exception reaches the caller.
       /// </summary>
       public void next()
       {
         if (this.Count == 0)
           throw new Exception();

         clearConnection();
         if ((_current = _current + 1) >= this.Count)
           _current = 0;

         ArchivatorData archive = this[_current];
         if (_udpData.OnNextArchive != null) _udpData.OnNextArchive(archive, EventArgs.Empty);

         if (archive.Format == ArchiveFormat.Sql)
         {
           _connection = kSql.CreateConnection(archive.server);
           _connection.ConnectionString = archive.connectionString;
           _connection.Open();

           if (_udpData.OnArchiveConnectionOpen != null) _udpData.OnArchiveConnectionOpen(archive, EventArgs.Empty);
         }
         else
           _controller = new FileArchivatorController(archive.dir);
       }

       /// <summary>
       /// Runs before the index moves, so this[_current] is the archive the connection belonged to.
       /// </summary>
       void clearConnection()
       {
         if (_connection != null)
         {
           _connection.Close();
           _connection.Dispose();
           _connection = null;
           if (_udpData.OnArchiveConnectionClose != null) _udpData.OnArchiveConnectionClose(this[_current], EventArgs.Empty);
         }
       }
     }
   }
}

/*
 * Hosts a viewer window whose MnemoView documents show indicators fed from OPC and from a device
 * data source that the configured protocol selects: UDP, TCP or polled archives. The stream
 * constructor reads the configuration, storages and archives in that order and builds the storage
 * menu. Configure then creates the data source, the request timers, a refresh timer and a status
 * lamp. Depending on the configuration, opening or closing a document sends compressed binary
 * requests built from the open documents' inputs. Disposal stops the timers, sends a cancel
 * message over UDP and releases the sources.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Timers;

using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Management;


namespace weldeMex
{
    namespace ksMnemoView
    {
        /// <summary>
        /// Просмотр мнемосхем
        /// </summary>
        public class MnemoViewer : weldeMex.drasaVoViewer.Viewer
        {
            private static string INIFILE = Application.StartupPath + @"\MnemoViewer.ini";

            private System.Timers.Timer _blinkTimer;

            /// <summary>
            /// Request type bytes; createSendAllRequest uses 1 and the cancel message in
            /// CancelRequesting uses 0.
            /// </summary>
            private static byte SYNC_REQUEST = 2;
            private static byte ASYNC_REQUEST = 3;

            /// <summary>
            /// Image currently drawn by the status lamp. The images below are its colours: green
            /// for OPC data changes, red for received packets or archive polls, blue for dictionary
            /// file changes, and black when idle.
            /// </summary>
            private Bitmap bullet;
            private Bitmap bulletGreen;
            private Bitmap bulletBlack;
            private Bitmap bulletRed;
            private Bitmap bulletBlue;
            private ToolStripStatusLabel _bulletLabel;

            /// <summary>
            /// Configuration read by the stream constructor; almost every method here reads it, so
            /// it must be set before Configure runs.
            /// </summary>
            private MnemoViewerData _config;
            /// <summary>
            /// Archive records read after the storages; they become the data source when the
            /// protocol is None.
            /// </summary>
            private ArchivatorData[] _archives;
            /// <summary>
            /// One dialog per configured storage, used by the Open menu and closed on disposal.
            /// </summary>
            private OpenStorageForm[] _storageForms;
            /// <summary>
            /// OPC source created in Init; closing a document deactivates that document's OPC
            /// inputs here.
            /// </summary>
            internal weldeMex.Opc.OpcData _opcData;
            /// <summary>
            /// Device data source for the configured protocol; in TCP mode it also holds the
            /// connection that requests are written to.
            /// </summary>
            internal weldeMex.Device.UdpData _udpData;
            /// <summary>
            /// Loaded dictionaries, updated by a file watcher on their directory.
            /// </summary>
            internal List<Device.Dictionary> _dictionaries;

            /// <summary>
            /// Sending socket for requests. It is created only in UDP mode when sync, async or
            /// request is enabled, and CancelRequesting closes it.
            /// </summary>
            private UdpClient _udpClient;
            /// <summary>
            /// Local host name, written into every request together with the configured UDP port.
            /// </summary>
            private string _host;

            /// <summary>
            /// Таймер обновления всех свойств всех индикаторов
            /// </summary>
            private System.Windows.Forms.Timer _updateTimer;

            /// <summary>
            /// Таймер посылки асинхронного запроса 
            /// </summary>
            private System.Threading.Timer _asyncTimer;

            /// <summary>
            /// Таймер посылки запроса на ретрансляторе (для фильтрации в ретрансляторе)
            /// </summary>
            private System.Threading.Timer _requestTimer;

            /// <summary>
            /// Only runs the base constructor; Configure is not called on this path.
            /// </summary>
            public MnemoViewer(string[] args)
                : base(args)
            {
            }

            public MnemoViewer(BinaryReader reader)
                : base(null)
            {
                // The first string in the stream is read and discarded. After it the stream must
                // hold the configuration, then one storage record per configured storage, then one
                // archive record per configured archive.
                reader.ReadString();
                _config = (MnemoViewerData)NodeData.Read(reader);
                Text = _config.name;
                _storageForms = new OpenStorageForm[_config.storages.Count];
                for (int i = 0; i < _config.storages.Count; i++)
                {
                    MnemoStorageData storage = (MnemoStorageData)NodeData.Read(reader);
                    _storageForms[i] = new OpenStorageForm(storage);
                }
                _archives = new ArchivatorData[_config.arhives.Count];
                for (int i = 0; i < _archives.Length; i++)
                {
                    ArchivatorData archive = (ArchivatorData)NodeData.Read(reader);
                    _archives[i] = archive;
                }
                // With storages present, Open becomes a drop-down: one item per storage, a
                // separator, then an item that runs the file-open handler. That handler is
                // detached from Open itself, so clicking the parent does not open the file dialog.
                if (_storageForms.Length > 0)
                {
                    openMenuItem.Click -= openMenuItem_Click;
                    foreach (OpenStorageForm form in _storageForms)
                    {
                        ToolStripMenuItem item = new ToolStripMenuItem(form.Text);
                        item.Tag = form;
                        item.Click += new EventHandler(openStorageClick);
                        openMenuItem.DropDown.Items.Add(item);
                    }
                    openMenuItem.DropDown.Items.Add("-");
                    ToolStripMenuItem openFileItem = new ToolStripMenuItem("Открыть файл");
                    openFileItem.Click += new EventHandler(openMenuItem_Click);
                    openMenuItem.DropDown.Items.Add(openFileItem);

                }

                // Configure runs after the menu is built and needs _config; the Disposed handler
                // undoes what it sets up.
                Disposed += new EventHandler(OnDisposed);
                Configure();
                initDiagnostics();
            }

            /// <summary>
            /// Cleanup runs in a fixed order: request timers and the cancel message first, then the
            /// refresh and blink timers, then the data sources, then the storage dialogs. An
            /// exception stops the remaining steps, but the finally block still logs completion and
            /// the exception propagates.
            /// </summary>
            private void OnDisposed(Object sender, EventArgs e)
            {

                addLog(String.Format("{0}: Ликвидация формы...", _config.name));

                try
                {
                    // Only these modes start request timers or need the cancel message.
                    if (_config.async || _config.request)
                    {
                        CancelRequesting();
                    }

                    if (_updateTimer != null)
                    {
                        _updateTimer.Dispose();
                        _updateTimer = null;
                    }

                    if (_blinkTimer != null)
                    {
                        _blinkTimer.Dispose();
                        _blinkTimer = null;
                    }

                    if (_opcData != null)
                    {
                        _opcData.Dispose();
                    }

                    if (_udpData != null)
                    {
                        _udpData.Dispose();
                    }

                    foreach (Form form in _storageForms)
                    {
                        if (form != null)
                        {
                            form.Close();
                        }
                    }
                }
                finally
                {
                    addLog(String.Format("{0}: Ликвидация формы OK.", _config.name));
                }
            }

            /// <summary>
            /// Открыть документ по информации из хранилища
            /// </summary>
            /// <param name="data"></param>
            public void Open(MnemoStorage.MnemoStorageDraftData data)
            {
                // A document that fails to open is reported, logged and disposed, and never
                // reaches InitNewDocument. On success it is named after the file without its
                // extension.
                addLog(String.Format("{0}: Открывается мнемосхема '{1}'.", _config.name, Path.GetFileName(data.name)));
                drasaVoViewer.Document doc = CreateDocument();
                try
                {
                    ((MnemoView)doc).Open(data);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                    addLog(String.Format("{0}: Ошибка при открытии мнемосхемы '{1}': {2}", _config.name, Path.GetFileName(data.name), ex.Message));
                    doc.Dispose();
                    return;
                }
                doc.Name = Path.GetFileNameWithoutExtension(data.name);
                InitNewDocument(doc);
            }

            /// <summary>
            /// Создать новый документ
            /// </summary>
            protected override weldeMex.drasaVoViewer.Document CreateDocument()
            {
                // Every document this viewer creates is a MnemoView, and the casts elsewhere in
                // this class rely on that.
                return new MnemoView(this);
            }

            /// <summary>
            /// Инициализация
            /// </summary>
            protected override void Init()
            {
                base.Init();

                this.Text = "Просмотр мнемосхем";

                // Both file types are offered in a single filter entry.
                openDialog.Filter = "Мнемосхемы|*.ocv;*.arg";
                openDialog.FilterIndex = 1;
                // The OPC source is created here; InitBlink hooks its DataChange event only if it
                // exists by the time Configure runs.
                ConfigureOpc();
                ConfigureDictionaries();
            }


            private void openStorageClick(Object sender,EventArgs e)
            {
                // The storage tree is filled only on first use. The selection is cleared each time
                // so earlier choices are not reopened, and each selected file opens as its own
                // document.
                OpenStorageForm form = (OpenStorageForm)((ToolStripMenuItem)sender).Tag;
                if (!form._filled)
                {
                    form.fillTree();
                }
                form.clearSelection();
                if (form.ShowDialog() == DialogResult.OK)
                {
                    foreach (MnemoStorage.MnemoStorageDraftData data in form.getFiles())
                    {
                        Open(data);
                    }
                }
            }

            /// <summary>
            /// Сконфигурировать
            /// </summary>
            private void Configure()
            {
                // The protocol decides how data arrive and how requests are sent. After that,
                // logging, the refresh timer, the lamp and the document events are set up in that
                // order, and the lamp needs _udpData to exist.
                _host = Dns.GetHostName();
                switch (_config.Protocol)
                {
                    case Protocol.Udp:
                        // Listens on udpPort; a separate sending socket is created only if some
                        // request mode is on.
                        _udpData = new Device.UdpData(_config.udpPort, _config.broadcast, true);
                        if (_config.sync || _config.async || _config.request)
                        {
                            _udpClient = new UdpClient();
                        }
                        if (_config.request)
                        {
                            // Sends the first request at once and then every requestRepeat
                            // seconds; with 0, the System.Threading.Timer fires only once.
                            // Callbacks run on thread-pool threads.
                            _requestTimer = new System.Threading.Timer(OnRetranslationRequestTimer, null, 0, _config.requestRepeat * 1000);
                        }
                        break;
                    case Protocol.Tcp:
                        _udpData = new Device.UdpData(_config.tcpIP, _config.tcpPort, true);
                        // After each TCP connection is made, the send-all request is written to it
                        // when request mode is on.
                        _udpData.PostTcpConnect += (Object sender, Device.PostTcpConnectEventArgs e) =>
                        {
                            if (_config.request)
                            {
                                byte[] bytes = createSendAllRequest();
                                e.client.GetStream().Write(bytes, 0, bytes.Length);
                            }
                        };
                        break;
                    case Protocol.None:
                        // No network: data come from polling the archives every refreshInterval
                        // seconds.
                        _udpData = new Device.UdpData(_archives, _config.refreshInterval);
                        break;
                }

                _udpData.setUdpDataLogEvents(true, _config.name);
                InitUpdateTimer(_config.refreshInterval);
                InitBlink();
                InitEvents();
            }

            private void InitEvents()
            {

                // After a document opens, a sync request covers only that document's inputs, while
                // the async request is rebuilt from all open documents. After a document closes,
                // its OPC inputs are deactivated and the async request is rebuilt again, with
                // errors from that resend ignored.
                PostOpenDocument += new drasaVoViewer.DocumentEvent((Object sender, drasaVoViewer.DocumentEventArgs e) =>
                {
                    if (_config.sync)
                    {
                        SendSyncRequest((MnemoView)e.Document);
                    }
                    if (_config.async)
                    {
                        SendAsyncRequest();
                    }
                });

                PostCloseDocument += new drasaVoViewer.DocumentEvent((Object sender, drasaVoViewer.DocumentEventArgs e) =>
                {
                    MnemoView view = (MnemoView)e.Document;
                    if (view._opcInputs != null && view._opcInputs.Length > 0)
                    {
                        _opcData.SetActiveState(view._opcInputs, false);
                    }
                    if (_config.async)
                    {
                        try 
                        {
                            SendAsyncRequest();
                        }
                        catch { }
                    }
                });
            }

            /// <summary>
            /// Сконфигурировать источник OPC
            /// </summary>
            private void ConfigureOpc()
            {
                _opcData = new Opc.OpcData();
            }

            private void ConfigureDictionaries()
            {
                // Dictionaries load from a directory derived from the executable path. If the
                // directory does not exist, the list stays empty and no watcher is created.
                string dir = Device.Dictionary.GetDirectory(Application.ExecutablePath);
                _dictionaries = new List<Device.Dictionary>();
                if (Directory.Exists(dir))
                {

                    _dictionaries.AddRange(Device.Dictionary.GetDictionaries(dir));
                    
                    FileSystemWatcher watcher = new FileSystemWatcher(dir);
                    watcher.IncludeSubdirectories = false;
                    // LastWrite and file name changes are watched. Deletes are matched by file name without
                    // extension, and only the first dictionary with that name is removed.
                    watcher.NotifyFilter = NotifyFilters.LastWrite | NotifyFilters.FileName;
                    // FileSystemWatcher raises these handlers on thread-pool threads. A new file
                    // that fails to load is ignored and leaves the list unchanged.
                    watcher.Created += new FileSystemEventHandler((object sender, FileSystemEventArgs e) =>
                    {
                        try
                        {
                            _dictionaries.Add(new Device.Dictionary(e.FullPath));
                            bullet = bulletBlue;
                            blink();
                        }
                        catch { }
                    });
                    watcher.Deleted += new FileSystemEventHandler((object sender, FileSystemEventArgs e) =>
                    {
                        String name = Path.GetFileNameWithoutExtension(e.FullPath);
                        for (int i = 0; i < _dictionaries.Count; i++)
                        {
                            if (_dictionaries[i].Name == name)
                            {
                                _dictionaries.RemoveAt(i);
                                break;
                            }
                        }
                    });
                    // A changed file replaces the first dictionary with the same name. If none
                    // matches, nothing is added, but the lamp still flashes blue.
                    watcher.Changed += new FileSystemEventHandler((object sender, FileSystemEventArgs e) =>
                    {
                        try
                        {
                            String name = Path.GetFileNameWithoutExtension(e.FullPath);
                            for (int i = 0; i < _dictionaries.Count; i++)
                            {
                                if (_dictionaries[i].Name == name)
                                {
                                    _dictionaries[i] = new Device.Dictionary(e.FullPath);
                                    break;
                                }
                            }
                            bullet = bulletBlue;
                            blink();
                        }
                        catch { }
                    });
                    // Events start only after all three handlers are attached.
                    watcher.EnableRaisingEvents = true;
                }
            }

            /// <summary>
            /// Создание графического таймера, регулярно
            /// обновляющего значения
            /// </summary>
            private void InitUpdateTimer(int interval)
            {
                // The setting is in seconds, so 2 gives 2000 ms. It must be at least 1, since a
                // Forms timer rejects intervals below 1 ms. Ticks run on the GUI thread.
                _updateTimer = new System.Windows.Forms.Timer();
                _updateTimer.Interval = interval * 1000;
                _updateTimer.Enabled = true;
                _updateTimer.Tick += new EventHandler((Object sender, EventArgs e) =>
                {
                    foreach (drasaVoViewer.Document doc in _documents)
                    {
                        MnemoView view = doc as MnemoView;
                        if (view != null)
                        {
                            // Documents without indicators are skipped; an error in one document
                            // is logged and the loop goes on to the next.
                            if (view.ContainsIndicators())
                            {
                                try
                                {
                                    view.UpdateIndicators();
                                    // The view is marked for refresh before Invalidate, so the
                                    // next paint redraws with the updated values.
                                    view.DraftView.NeedsRefresh = true;
                                    view.Invalidate();
                                }
                                catch (Exception ex)
                                {
                                    addLog(String.Format("{0}: Ошибка при обновлении индикаторов {1}: {2}", _config.name, view.Name, ex.Message));
                                }
                            }
                        }
                    }
                });
            }

            /// <summary>
            /// Послать синхронный запрос
            /// Посылку необходимо делать из главного потока GUI
            /// </summary>
            private void SendSyncRequest(MnemoView view)
            {
                // Covers only this view's inputs, with an interval of 0; in None mode nothing is
                // sent. Errors are logged and not rethrown.
                byte[] request = CreateRequest(view._udpInputs, SYNC_REQUEST, 0);
                try
                {
                    switch (_config.Protocol)
                    {
                        case Protocol.Udp:
                            _udpClient.Send(request, request.Length, _config.serverRequestsIP, _config.serverRequestsPort);
                            addLog(String.Format("{0}: Синхронный запрос (UDP).", _config.name));
                            break;
                        case Protocol.Tcp:
                            // In TCP mode the request goes over the connection held by the data
                            // source.
                            _udpData._tcpClient.GetStream().Write(request, 0, request.Length);
                            addLog(String.Format("{0}: Синхронный запрос (TCP).", _config.name));
                            break;
                    }
                }
                catch (Exception ex)
                {
                    addLog(String.Format("{0}: Ошибка при синхронном запросе: {1}", _config.name, ex.Message));
                }
            }

            /// <summary>
            /// Послать асинхронный запрос
            /// </summary>
            private void SendAsyncRequest()
            {
                try
                {
                    switch (_config.Protocol)
                    {
                        case Protocol.Udp:
                            // In UDP mode the request is built now and a timer resends it at once
                            // and then every asyncRepeat seconds. The previous timer is disposed
                            // first, so only one request set repeats.
                            if (_asyncTimer != null)
                            {
                                _asyncTimer.Dispose();
                                _asyncTimer = null;
                            }
                            _asyncTimer = new System.Threading.Timer(onAsyncTimer, createAsyncRequest(), 0, _config.asyncRepeat * 1000);
                            break;
                        case Protocol.Tcp:
                            // In TCP mode the request is written once on the existing connection.
                            byte[] request = createAsyncRequest();
                            _udpData._tcpClient.GetStream().Write(request, 0, request.Length);
                            addLog(String.Format("{0}: Асинхронный запрос (TCP).", _config.name));
                            break;
                    }
                }
                catch (Exception ex)
                {
                    addLog(String.Format("{0}: Ошибка при асинхронном запросе: {1}", _config.name, ex.Message));
                }

            }

            /// <summary>
            /// Runs on a thread-pool thread and sends the request built on the GUI thread.
            /// </summary>
            private void onAsyncTimer(Object state)
            {
                try
                {
                    byte[] request = (byte[])state;
                    // The request bytes are the timer state, fixed when the timer was created;
                    // later document changes need a new SendAsyncRequest.
                    _udpClient.Send(request, request.Length, _config.serverRequestsIP, _config.serverRequestsPort);
                    addLog(String.Format("{0}: Асинхронный запрос (UDP).", _config.name));
                }
                catch (Exception ex)
                {
                    addLog(String.Format("{0}: Ошибка при асинхронном запросе: {1}", _config.name, ex.Message));
                }
            }

            private byte[] createAsyncRequest()
            {
                // Merges the UDP inputs of all open documents, keeping one entry per ServerID and
                // ID pair; the interval is the configured asyncInterval cast to ushort.
                List<ksIndicator.Input> inputs = new List<ksIndicator.Input>();
                foreach (drasaVoViewer.Document doc in _documents)
                {
                    foreach (ksIndicator.Input input in ((MnemoView)doc)._udpInputs)
                    {
                        if (!Contains(inputs, input))
                        {
                            inputs.Add(input);
                        }
                    }
                }

                return CreateRequest(inputs.ToArray(), ASYNC_REQUEST, (ushort)_config.asyncInterval);
    
            }

            /// <summary>
            /// Linear search that matches on ServerID and ID only.
            /// </summary>
            private bool Contains(List<ksIndicator.Input> list, ksIndicator.Input input)
            {
                bool ret = false;
                foreach (ksIndicator.Input _input in list)
                {
                    
                    if (_input.ServerID == input.ServerID && _input.ID == input.ID)
                    {
                        ret = true;
                        break;
                    }
                }
                return ret;
            }
            /// <summary>
            /// Runs on a thread-pool thread from _requestTimer; errors are only logged.
            /// </summary>
            private void OnRetranslationRequestTimer(Object state)
            {
                try
                {
                    byte[] request = createSendAllRequest();
                    _udpClient.Send(request, request.Length, _config.serverRequestsIP, _config.serverRequestsPort);  
                }
                catch (Exception ex)
                {
                    addLog(String.Format("{0}: {1}", _config.name, ex.Message));
                }
            }

            /// <summary>
            /// Builds the message from type byte 1, the host name and udpPort, compressed with
            /// Zip.zip. The same bytes are also written to each new TCP connection.
            /// </summary>
            private byte[] createSendAllRequest()
            {
                using (MemoryStream stream = new MemoryStream())
                {
                    using (BinaryWriter writer = new BinaryWriter(stream))
                    {
                        writer.Write((byte)1);
                        writer.Write(_host);
                        writer.Write(_config.udpPort);
                        return Zip.zip(stream.ToArray());
                     
                    }
                }
            }

            private void CancelRequesting()
            {
                // The timers are disposed before the cancel message is built, so the periodic
                // requests stop before it goes out.
                if (_asyncTimer != null)
                {
                    _asyncTimer.Dispose();
                    _asyncTimer = null;
                }

                if (_requestTimer != null)
                {
                    _requestTimer.Dispose();
                    _requestTimer = null;
                }

                switch (_config.Protocol)
                {
                    case Protocol.Udp:
                        // In UDP mode a type-0 message with the host and port is sent, and then
                        // the sending socket is closed. This runs only with async or request on,
                        // where Configure created the socket. In TCP mode nothing is sent.
                        using (MemoryStream stream = new MemoryStream())
                        {
                            using (BinaryWriter writer = new BinaryWriter(stream))
                            {
                                writer.Write((Byte)0);
                                writer.Write(_host);
                                writer.Write(_config.udpPort);
                                byte[] request = Zip.zip(stream.ToArray());
                                _udpClient.Send(request, request.Length, _config.serverRequestsIP, _config.serverRequestsPort);
                                _udpClient.Close();
                                addLog(String.Format("{0}: Послан 'отбой'.", _config.name));
                            }
                        }
                        break;
                    case Protocol.Tcp:

                        break;
                }
            }

            /// <summary>
            /// Создать UDP запрос - либо синхронный, либо асинхронный в зависимости от переданного типа
            /// Формат байтов
            ///     Тип запроса: 1 байт SYNC_REQUEST или ASYNC_REQUEST
            ///     Имя клиента строк аски
            ///     UDP-порт клиента шорт
            ///     Интервал опроса (только для асинхронного запроса) шорт
            ///     Количество устройств: 1 байт
            ///         1 байт - ServerID
            ///         ushort - количество номеров входов
            ///             входы
            /// </summary>
            private byte[] CreateRequest(ksIndicator.Input[] inputs, byte request, ushort interval)
            {
                // Inputs are grouped by server in first-seen order. Example: (server 1, input 5),
                // (server 2, input 7), (server 1, input 9) give a count of 2, then 1, 2, 5, 9,
                // then 2, 1, 7. The device count is written as one byte and each input count as a
                // ushort.
                List<byte> devices = GetDevices(inputs);
                using (MemoryStream stream = new MemoryStream())
                {
                    using (BinaryWriter writer = new BinaryWriter(stream))
                    {
                        writer.Write(request);
                        // BinaryWriter writes the host as a length-prefixed UTF-8 string.
                        writer.Write(_host);
                        writer.Write(_config.udpPort);
                        // The interval field is always written; sync requests pass 0.
                        writer.Write(interval);
                        writer.Write((byte)devices.Count);
                        foreach (Byte serverID in devices)
                        {
                            writer.Write(serverID);
                            writer.Write(CountDeviceInputs(serverID, inputs));
                            foreach (ksIndicator.Input input in inputs)
                            {
                                if (input.ServerID == serverID)
                                {
                                    writer.Write(input.ID);
                                }
                            }
                        }
                        return Zip.zip(stream.ToArray());
                    }
                }
            }

            /// <summary>
            /// Distinct server IDs in the order they first appear.
            /// </summary>
            private List<byte> GetDevices(ksIndicator.Input[] udpInputs)
            {
                List<byte> ids = new List<byte>();
                foreach (ksIndicator.Input input in udpInputs)
                {
                    if (ids.IndexOf(input.ServerID) == -1)
                    {
                        ids.Add(input.ServerID);
                    }
                }
                return ids;
            }

            /// <summary>
            /// Counts every input with this server ID, duplicates included, so the count matches
            /// the number of IDs written after it.
            /// </summary>
            private ushort CountDeviceInputs(byte deviceID, ksIndicator.Input[] inputs)
            {
                ushort count = 0;
                foreach (ksIndicator.Input input in inputs)
                {
                    if (input.ServerID == deviceID)
                    {
                        count++;
                    }
                }
                return count;
            }

            /// <summary>
            /// Иннициализация миганий
            /// </summary>
            private void InitBlink()
            {
                bulletGreen = Properties.Resources.bullet_green;
                bulletBlack = Properties.Resources.bullet_black;
                bulletRed = Properties.Resources.bullet_red;
                bulletBlue = Properties.Resources.bullet_blue;
   
                bullet = bulletBlack;
                // Five spaces give the label enough width for the lamp image, which is painted at
                // (3, 1).
                _bulletLabel = new ToolStripStatusLabel("     ");
                statusStrip.Items.Insert(0, _bulletLabel);
                _bulletLabel.Paint += (Object sender, PaintEventArgs e) =>
                    {
                        if (bullet != null)
                        {
                            e.Graphics.DrawImage(bullet, 3, 1);
                        }
                    };

                // One-shot 200 ms blink: each activity event relights the lamp and restarts the
                // timer, and Elapsed returns it to black. The lamp is repainted on the GUI thread: the
                // activity events come from worker threads, and Mono's controls are not thread-safe.
                _blinkTimer = new System.Timers.Timer();
                _blinkTimer.Enabled = false;
                _blinkTimer.Interval = 200;
                _blinkTimer.SynchronizingObject = statusStrip;
                _blinkTimer.Elapsed += (Object sender, System.Timers.ElapsedEventArgs e) =>
                    {
                        _blinkTimer.Enabled = false;
                        bullet = bulletBlack;
                        statusStrip.Invalidate();
                    };

                if (_opcData != null)
                {

                    // OPC data changes flash the lamp green.
                    _opcData.DataChange += (Object sender, weldeMex.Opc.DataChangeEventArgs e) =>
                        {
                            bullet = bulletGreen;
                            blink();
                        };
                }

                if (_udpData != null)
                {
                    // Reading archives, the lamp flashes on each poll of the archives. In other
                    // modes it flashes on received packets.
                    switch (_config.Protocol)
                    {
                        case Protocol.None:
                            _udpData.PostDataRequest += (Object sender, Device.PostRequestEventArgs e)=>
                                {
                                    bullet = bulletRed;
                                    blink();
                                };
                            break;
                        default:
                            _udpData.OnReceive += (Object sender, Device.UdpData.ReceivedEventArgs e) =>
                                {
                                    bullet = bulletRed;
                                    blink();
                                };
                            break;
                    }
                }
            }

            private void blink()
            {
                _blinkTimer.Enabled = true;
                // BeginInvoke needs a window handle, so before the status strip has one, only the
                // timer is started.
                if (statusStrip.IsHandleCreated)
                    statusStrip.BeginInvoke(new MethodInvoker(statusStrip.Invalidate));
            }

            private void initDiagnostics()
            {
                // Each diagnostics item opens a new non-modal analyzer window over the same device
                // data source.
                ToolStripMenuItem diagnosticsItem = new ToolStripMenuItem("Диагностика");
                menuStrip.Items.Add(diagnosticsItem);
                ToolStripMenuItem item = new ToolStripMenuItem("Анализатор входящих пакетов");
                item.Click += (Object sender, EventArgs e) =>
                    {
                        Device.PacketAnalizer a = new Device.PacketAnalizer(_udpData);
                        a.Show();
                    };
                diagnosticsItem.DropDownItems.Add(item);
                item = new ToolStripMenuItem("Текущее состояние тегов");
                item.Click += (Object sender, EventArgs e) =>
                {
                    Device.CurrentsAnalizator a = new Device.CurrentsAnalizator(_udpData);
                    a.Show();
                };
                diagnosticsItem.DropDownItems.Add(item);
            }


            private void addLog(string s)
            {
                // Log lines go to the main form's single instance.
                weldeMexForm.Instance.addLogLine(s);
            }
        }
    }
}

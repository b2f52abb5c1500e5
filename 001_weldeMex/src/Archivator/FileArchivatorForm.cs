/*
 * Serves a file-based archive and shows its tables in a grid. When configured with client access,
 * it answers remote requests for current values, work sessions, table contents and whether the
 * archive exists. These arrive either as UDP packets handled in onUdpReceive or over TCP on a
 * dedicated listener thread. Both paths go through a process method that reads from the
 * FileArchivatorController created in connect. Storage hooks of the base form are redirected to
 * that controller and the archive directory. The grid gets size and last-write columns that are
 * read from the files, and the rows can be sorted by either column. Free tears down the listeners;
 * the lock makes their shutdown run once even when it is reached from both Free and the listener
 * thread.
 */
using System.Threading;
using System.IO;
using System;
using System.Drawing;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Net;
using weldeMex.Device;
using weldeMex.KS;

namespace weldeMex.Archivator {
    public class FileArchivatorForm : ArchivatorForm {
        /// <summary>
        /// Guards clearTcpListener and clearUdpClient, which can be reached both from Free and from
        /// the finally block of the TCP thread.
        /// </summary>
        private object _lockObj = new object();
        private FileArchivatorController _controller;
        private ksUdpClient _udpClient;
        private TcpListener _tcpListener;
        private Thread _tcpThread;
        private GridColumn _sortCol;

        public FileArchivatorForm(BinaryReader reader) : base(reader) {
            // Only client-access configurations start a request server; any other access mode just
            // runs the archive locally.
            if (_config.Access == ArchiveAccess.Client) {
                switch (_config.Protocol) {
                    // UDP-версия
                    case Protocol.Udp:
                        _udpClient = new ksUdpClient();
                        _udpClient.setLogEvents(true, _config.name);
                        _udpClient.InPort = _config.udpPort;
                        _udpClient.OnReceive += new UdpClientEventHandler(onUdpReceive);
                        _udpClient.Run();
                        addLog(String.Format("{0}: Создан UdpClient сервера (порт {1}).", _config.name, _udpClient.InPort));
                        break;
                    //TCP-версия
                    case Protocol.Tcp:
                        // ListenTcp blocks in AcceptTcpClient, so it runs on its own thread
                        // instead of the constructor's.
                        _tcpThread = new Thread(new ThreadStart(ListenTcp));
                        _tcpThread.Start();
                        break;
                }
            }

            Thread.Sleep(40);
            run();
        }

        protected override bool dbExists() {
            return _controller.dbExists();
        }

        protected override void createDB() { // каталог архива при первом запуске
            Directory.CreateDirectory(_config.dir);
        }

        public override void dropDB() {
            Directory.Delete(_config.dir, true);
        }

        public override void Free() {
            // Stopping the listener makes a pending AcceptTcpClient throw, which ends the
            // ListenTcp loop through its outer catch.
            clearUdpClient(); // ликвидируем ядро сервера
            clearTcpListener(); // ликвидируем сервер прослушки
            Thread tcpThread = _tcpThread;
            if (tcpThread != null) {
                // If the thread has already left ListenTcp, its finally block has cleared
                // _tcpThread, and the null check skips the abort.
                tcpThread.Abort();
                _tcpThread = null;
            }
            base.Free();
        }

        protected override void connect() {
            _controller = new FileArchivatorController(_config.dir); // для записи
            setControllerLogEvents(true);
        }

        protected override void createSessions() {
            // Reads file names from _controller, so it depends on connect having created the
            // controller beforehand.
            _sessions = new FileWorkSessions(_controller.getSessionFileName(), _controller.getLastDir());
            base.createSessions();
        }

        protected override void onFirstShowInit() {
            sort(null);
            _con.TopPanel.DoubleClick += delegate(Object sender, EventArgs e) { // сортировка по умолчанию
                sort(null);
            };
            _grid.CellClick += delegate(Object sender, CellMouseEventArgs e) { // сортировка по имени
                // e.Node is null when the click is not on a row, so a double click there sorts by
                // that column.
                if (e.Clicks == 2 && e.Node == null)
                    sort(e.Column);
            };
            _timer2.Tick += delegate(Object sender, EventArgs e) { // подсчёт общего дискового пространства
                // Recomputing the total size touches every table file, so it is done only when the
                // base form reports updates.
                if (_isUpdated) // есть обновления
                    sizeLabel.Text = sizeAsStr(calcTotalSize()); // выводим общий размер базы
            };
        }

        protected override void setTablesNames() {
            base.setTablesNames();
            foreach (ArchivatorItem item in _items) {
                // The base names become file names, for example a table "A" is stored as "A.dat",
                // and getPath and isTableInDir expect this form.
                item.table += ".dat"; // добавляем расширение к именам таблиц
            }
        }

        protected override void saveList(ArchivatorItem[] items, string table, int tickCount) {
            _controller.saveItems(items, table); // сохраняем список в файле
            // The list is written to its file before the base handling runs, so a failing write
            // throws before the base step is reached.
            base.saveList(items, table, tickCount);
        }

        protected override void saveCurrents() {
            int startTime = Environment.TickCount;
            _controller.saveCurrents(_items);
            _currentsWriteTime = DateTime.Now; // время записи текущих архивируемых
            // The int subtraction wraps like TickCount itself, so the duration in milliseconds
            // stays correct even if the counter rolls over between the two reads.
            _currentsWriteDuration = Environment.TickCount - startTime;
        }

        protected override void doCompress() {
            base.doCompress();
            try {
                // Checks the current time against the list of tables after the base compression
                // step.
                _controller.checkCurrentTime(_tables.ToArray()); // контроль текущего времени
            }
            catch (Exception e) { // ошибка чтения/записи файла
                onCompressError(e.Message);
            }
            finally {
                // Runs after success and after a reported error alike, so the end of compression
                // is always signalled.
                onCompressEnd();
            }
        }

        protected override void addColumns() {
            // Column IDs 2 and 1 are the keys that getStr and sort switch on; the base columns are
            // added after them.
            _grid.AddColumn(2, 80, "Размер", ContentAlignment.TopLeft);
            _grid.AddColumn(1, 130, "Последняя запись", ContentAlignment.TopLeft);
            base.addColumns();
        }

        protected override string getStr(ksNode node, GridColumn column) {
            if (node != null) {
                switch (column.ID) {
                    case 1: // время последней записи
                        // Each cell is read straight from the file system on every draw, so it
                        // always shows the current state of the file.
                        return File.GetLastWriteTime(_controller.getPath(node.Text)).ToString();
                    case 2: // размер файла
                        return sizeAsStr(fileSize(_controller.getPath(node.Text)));
                }
            }
            return base.getStr(node, column);
        }

        private long fileSize(string path) { // размер файла, 0 если файла нет
            FileInfo info = new FileInfo(path);
            // A missing file counts as 0 bytes, which sizeAsStr turns into an empty cell.
            return info.Exists ? info.Length : 0L;
        }

        private string sizeAsStr(long size) { // размер файла, как строка
            // Examples: 1500 bytes is more than 1000 but under 1,024,000, giving 1500/1024 ≈ 1.5
            // Kb. 1,572,864 bytes gives 1.5 Mb. 1000 bytes exactly is shown as plain "1000". 0
            // gives null.
            if (size == 0)
                return null;
            else if (size >= 1000L * 1024L * 1024L)
                return String.Format("{0} Gb", Math.Round(size / (1024.0 * 1024 * 1024), 1));
            else if (size >= 1000L * 1024)
                return String.Format("{0} Mb", Math.Round(size / (1024.0 * 1024.0), 1));
            else if (size > 1000)
                return String.Format("{0} Kb", Math.Round(size / 1024.0, 1));
            else
                return size.ToString();
        }

        private long calcTotalSize() { // подсчёт полного размера, занимаемого базой (пока - только текущими файлами)
            long size = 0L;
            // Only top-level tree nodes are summed, one table file per node.
            foreach (ksNode node in _tree.Nodes) {
                size += fileSize(_controller.getPath(node.Text));
            }
            return size;
        }

        private void sort(GridColumn col) {
            _sortCol = col;
            _tree.BeginUpdate();
            if (col == null) { // имена таблиц
                // A null column means the default order by table name, handled by the base sort.
                sort();
            }
            else { // формируем список для сортировки
                List<ksNode> list = new List<ksNode>();
                foreach (ksNode node in _tree.Nodes) {
                    list.Add(node);
                }
                // сортируем
                if (col.ID == 1)
                    list.Sort(timeComparison); // время
                else
                    list.Sort(sizeComparison); // размер
                // обновляем дерево
                for (int i = 0; i < list.Count; i++) {
                    // Setting Index moves each node to its sorted position; BeginUpdate and
                    // EndUpdate group these moves into a single redraw.
                    list[i].Index = i;
                }
            }
            _tree.EndUpdate();
        }

        private int sizeComparison(ksNode x, ksNode y) {
            if (x == y)
                return 0;
            else if (x == null)
                return 1;
            else if (y == null)
                return -1;

            long delta = // разница между 2-мя размерами
                 fileSize(_controller.getPath(x.Text)) -
                 fileSize(_controller.getPath(y.Text));

            // 1-й размер меньше => 1-й должен быть ниже
            if (delta < 0)
                return 1;
            // 1-й размер больше => 1-й должен быть выше
            else if (delta > 0)
                return -1;
            else
                return 0;
        }

        private int timeComparison(ksNode x, ksNode y) {
            if (x == y)
                return 0;
            else if (x == null)
                return 1;
            else if (y == null)
                return -1;
            // время
            DateTime time1 = File.GetLastWriteTime(_controller.getPath(x.Text));
            // A missing file has a very early last-write time (not an exception), so tables
            // without a file sort to the end.
            DateTime time2 = File.GetLastWriteTime(_controller.getPath(y.Text));
            // 1-е время меньше => 1-е должно быть ниже
            if (time1 < time2)
                return 1;
            // 1-е время больше => 1-е должно быть выше
            else if (time1 > time2)
                return -1;
            else
                return 0;
        }

        private void onUdpReceive(object sender, UdpClientEventArgs e) {
            byte[] result = process(e.request, e.bytes);
            if (result != null) {
                // A null result sends no reply; otherwise the packed reply goes back to the host
                // and port the request came from.
                byte[] buffer = _udpClient.pack(result, e.request, "", 0);
                _udpClient.Transmit(buffer, e.host, e.port);
            }
        }

        private byte[] process(int request, byte[] bytes) {
            switch (request) {
                case (int)RequestType.CURRENTS: // getCurrents
                    return weldeMex.Device.Item.toBytes(_controller.getCurrents());
                case (int)RequestType.GET_SESSIONS: // getWorkSessions
                    return Range.toBytes(_controller.getWorkSessions());
                case (int)RequestType.READ_TABLE: // getTable
                    using (BinaryReader reader = new BinaryReader(new MemoryStream(bytes))) {
                        string table = reader.ReadString();
                        DateTime time = DateTime.FromBinary(reader.ReadInt64());
                        // A table name whose resolved path lies outside the archive directory gets
                        // no data, just as an unknown request code gets none.
                        if (!isTableInDir(table))
                            return null;
                        return weldeMex.Device.Item.toBytes(_controller.getTable(table, time));
                    }
                case (int)RequestType.DBEXISTS: // dbExists
                    // One byte, 1 or 0, matching the single byte that ArchiveTcpClient.dbExists
                    // checks.
                    return new byte[] { (byte)(_controller.dbExists() ? 1 : 0) };
                default:
                    return null;
            }
        }

        private void ListenTcp() {
            addLog(String.Format("{0}: Запущен сервер (TCP).", _config.name));
            TcpClient tcpClient = null;
            try {
                IPAddress ip = ksTcpClient.getIP(_config.tcpIP);
                _tcpListener = new TcpListener(new IPEndPoint(ip, _config.tcpPort));
                _tcpListener.Start();
                addLog(String.Format("{0}: Создан TcpListener сервера ({1}:{2}).", _config.name, ip, _config.tcpPort));
                while (true) {
                    // Each connection serves one request: the finally below closes it and sets it
                    // to null, so every pass accepts a new client.
                    if (tcpClient == null || !tcpClient.Connected)
                        tcpClient = _tcpListener.AcceptTcpClient(); // получение запроса от клиента
                    try {
                        using (NetworkStream stream = tcpClient.GetStream()) {
                            process(stream);
                        }
                    }
                    catch { // ошибка подключения - отключаем текущего клиента
                    }
                    finally {
                        tcpClient.Close(); // сбрасываем текущее соединение
                        tcpClient = null;
                    }
                }
            }
            catch { // выход из цикла приёма, закрытие сервера (при ResetTcpClient)
            }
            finally {
                // закрытие подключения
                if (tcpClient != null)
                    tcpClient.Close();
                // закрытие сервера прослушивания
                clearTcpListener();
                // Clearing the field tells Free that there is no thread left to abort.
                _tcpThread = null;
                addLog(String.Format("{0}: Остановлен сервер (TCP).", _config.name));
            }
        }

        private void process(NetworkStream stream) {
            // ReadByte returns -1 when the client closed the stream, which falls to default and
            // writes nothing back.
            switch (stream.ReadByte()) {
                case (int)RequestType.CURRENTS: // getCurrents
                    ksTcpClient.writeBytes(stream, weldeMex.Device.Item.toBytes(_controller.getCurrents()));
                    break;
                case (int)RequestType.GET_SESSIONS: // getWorkSessions
                    ksTcpClient.writeBytes(stream, Range.toBytes(_controller.getWorkSessions()));
                    break;
                case (int)RequestType.READ_TABLE: // getTable
                    byte[] bytes = ksTcpClient.readBytes(stream);
                    using (BinaryReader reader = new BinaryReader(new MemoryStream(bytes))) {
                        string table = reader.ReadString();
                        DateTime time = DateTime.FromBinary(reader.ReadInt64());
                        // For a rejected table nothing is written, and ListenTcp then closes the
                        // connection.
                        if (!isTableInDir(table))
                            break;
                        ksTcpClient.writeBytes(stream, weldeMex.Device.Item.toBytes(_controller.getTable(table, time)));
                    }
                    break;
                case (int)RequestType.DBEXISTS: // dbExists
                    stream.WriteByte((byte)(_controller.dbExists() ? 1 : 0));
                    break;
                default:
                    break;
            }
        }

        private bool isTableInDir(string table) { // файл таблицы находится в каталоге архива
            try {
                // An empty archive directory means the current directory. The trailing separator
                // stops a sibling such as "arch2" from passing the prefix test for "arch".
                string dir = Path.GetFullPath(String.IsNullOrEmpty(_config.dir) ? "." : _config.dir);
                if (!dir.EndsWith(Path.DirectorySeparatorChar.ToString()))
                    dir += Path.DirectorySeparatorChar;
                // GetFullPath collapses "..", so a name such as "..\x.dat" resolves outside the
                // directory and fails the prefix test.
                string path = Path.GetFullPath(_controller.getPath(table));
                return path.StartsWith(dir, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception) {
                // A name that cannot be turned into a path is rejected rather than passed on.
                return false;
            }
        }

        private void clearTcpListener() { // закрытие сервера прослушки
            lock (_lockObj) {
                if (_tcpListener != null) {
                    // The null check under the lock makes repeated calls do nothing, so the
                    // listener is stopped and logged once.
                    _tcpListener.Stop();
                    _tcpListener = null;
                    addLog(String.Format("{0}: Ликвидирован TcpListener.", _config.name));
                }
            }
        }

        private void clearUdpClient() { // ликвидация ядра сервера
            lock (_lockObj) {
                if (_udpClient != null) {
                    _udpClient.Dispose();
                    _udpClient = null;
                    addLog(String.Format("{0}: Ликвидирован UdpClient.", _config.name));
                }
            }
        }

        private void addLog(String s) {
            weldeMexForm.Instance.addLogLine(s);
        }

        private void setControllerLogEvents(bool on) { // подключение/отключение событий контроллера
            if (on) {
                _controller.OnCompressStart += new EventHandler(onControllerCompressStart);
                _controller.OnCompressEnd += new EventHandler(onControllerCompressEnd);
                _controller.OnCompressError += new System.IO.ErrorEventHandler(onControllerCompressError);
            }
            else {
                // Removal works with fresh delegates because delegates with the same target and
                // method compare equal.
                _controller.OnCompressStart -= new EventHandler(onControllerCompressStart);
                _controller.OnCompressEnd -= new EventHandler(onControllerCompressEnd);
                _controller.OnCompressError -= new System.IO.ErrorEventHandler(onControllerCompressError);
            }
        }

        private void onControllerCompressStart(object sender, EventArgs e) {
            addLog(String.Format("{0}: Запущен поток сжатия.", _config.name));
        }

        private void onControllerCompressEnd(object sender, EventArgs e) {
            // Passes the controller's compression events on to the base form's end and error
            // handling.
            onCompressEnd();
        }

        private void onControllerCompressError(object sender, System.IO.ErrorEventArgs e) {
            onCompressError(e.GetException().Message);
        }
    }
}

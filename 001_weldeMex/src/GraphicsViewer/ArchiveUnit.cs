using System;
using System.Collections.Generic;
using System.Net;
using System.Windows.Forms;
using weldeMex.Archivator;
using weldeMex.Device;
using weldeMex.KS;

namespace weldeMex.GraphicsViewer
{
    /// <summary>
    /// Один архив просмотра графиков: вкладка с деревом тегов, источник данных (IArchive),
    /// сеансы работы архиватора и загруженные по дням измерения тегов.
    /// </summary>
    public class ArchiveUnit
    {
        private MainForm _mainForm;
        public ArchivatorData config;
        public TabPage page;
        public PointsTree tree;
        internal WorkSessions _sessions;

        private IArchive _archive;
        private TablesData _tablesData;
        /// <summary>
        /// Измерения по прибору и типу тега (id >> 12).
        /// </summary>
        private ItemTypeMeasures[,] _measures = new ItemTypeMeasures[256, 16];
        /// <summary>
        /// Время последней загруженной записи сегодняшнего дня по таблице: сегодняшний день
        /// дочитывается при каждой проверке, только записи новее этого времени.
        /// </summary>
        private Dictionary<string, DateTime> _todayLoaded = new Dictionary<string, DateTime>();

        public ArchiveUnit(MainForm mainForm)
        {
            _mainForm = mainForm;
        }

        public bool IsActivated
        {
            get { return _archive != null; }
        }

        /// <summary>
        /// Подключение к архиву по его формату и доступу, чтение сеансов работы.
        /// </summary>
        public void Activate()
        {
            IArchive archive = createArchive();
            try
            {
                Range[] sessions = archive.getWorkSessions();
                // Без журнала сеансов все измерения относятся к одному открытому интервалу.
                if (sessions.Length == 0)
                    sessions = new Range[] { new Range(DateTime.MinValue, DateTime.MaxValue) };
                _sessions = new WorkSessions(sessions);
                _tablesData = new TablesData(getTables());
            }
            catch
            {
                archive.Dispose();
                throw;
            }
            _archive = archive;
        }

        private IArchive createArchive()
        {
            if (config.Format == ArchiveFormat.Sql)
            {
                SqlArchive sql = new SqlArchive(config);
                sql.Connect();
                // dbExists for MySql/SQL Server also switches the connection to the archive database.
                if (!sql.dbExists())
                {
                    sql.Dispose();
                    throw new Exception("База данных архива не найдена");
                }
                return sql;
            }
            if (config.Access == ArchiveAccess.File)
            {
                FileArchivatorController file = new FileArchivatorController(config.dir);
                if (!file.dbExists()) throw new Exception("Каталог архива не найден: " + config.dir);
                return file;
            }
            switch (config.Protocol)
            {
                case Protocol.Tcp:
                    return new ArchiveTcpClient(config.tcpIP.Trim() == "" ? config.host : config.tcpIP, config.tcpPort);
                case Protocol.Udp:
                    ArchiveUdpClient udp = new ArchiveUdpClient(config.host, config.udpPort, Dns.GetHostName(), config.outUdpPort);
                    udp.Run();
                    return udp;
            }
            throw new Exception("Нет доступа к архиву");
        }

        private string[] getTables()
        {
            List<string> tables = new List<string>();
            for (ksNode node = tree.Nodes.First; node != null; node = node.Next)
            {
                string table = getTable(node);
                if (table != null && !tables.Contains(table)) tables.Add(table);
            }
            return tables.ToArray();
        }

        private static string getTable(ksNode node)
        {
            ItemData item = node.Data as ItemData;
            if (item == null || item.arhivInfo.Count == 0) return null;
            return item.arhivInfo[0].table;
        }

        /// <summary>
        /// Загружает таблицу тега за дни интервала, которые еще не загружены.
        /// </summary>
        public void checkAndLoad(ksNode node, DateTime from, DateTime to)
        {
            ItemData item = (ItemData)node.Data;
            string table = getTable(node);
            DateTime today = DateTime.Today;
            DateTime[] days = _tablesData.selectUnloaded(table, from.Date, to.Date);
            if (days.Length == 0) return;
            // Пока идет загрузка, страница не рисуется и не переключается (MainForm.Begin/EndDataLoad);
            // загрузка из WaitForm идет в другом потоке.
            callMainForm(beginLoad);
            try
            {
                load(item, table, days, today);
            }
            finally
            {
                callMainForm(endLoad);
            }
        }

        private void load(ItemData item, string table, DateTime[] days, DateTime today)
        {
            foreach (DateTime day in days)
            {
                if (day > today) break;
                Item[] items = _archive.getTable(table, day);
                DateTime loaded = DateTime.MinValue;
                if (day == today) _todayLoaded.TryGetValue(table, out loaded);
                DateTime last = loaded;
                if (items != null)
                {
                    foreach (Item v in items)
                    {
                        // The tags of one table share a packet's time: only what an earlier load took is skipped.
                        if (v.measure.time <= loaded) continue;
                        // Таблицы SQL не хранят прибор: записи относятся к прибору тега.
                        byte device = config.Format == ArchiveFormat.Sql ? item.device : v.device;
                        getMeasures(device, v.id).add(v.measure);
                        last = v.measure.time;
                    }
                }
                if (day != today) _tablesData.check(table, day);
                else if (last != DateTime.MinValue) _todayLoaded[table] = last;
            }
        }

        private void callMainForm(MethodInvoker method)
        {
            if (_mainForm.InvokeRequired) _mainForm.Invoke(method);
            else method();
        }

        private void beginLoad()
        {
            _mainForm.ActivePage._isLoading = true;
            _mainForm.BeginDataLoad();
        }

        private void endLoad()
        {
            // Картинки каналов, нарисованные до загрузки, устарели.
            _mainForm.ActivePage.resetBitmaps();
            _mainForm.EndDataLoad();
        }

        public ItemMeasures getMeasures(byte device, ushort id)
        {
            int type = OpcDevice.GetTypeIndex(id);
            if (_measures[device, type] == null)
                _measures[device, type] = new ItemTypeMeasures(_sessions);
            return _measures[device, type].get(id);
        }

        public void Dispose()
        {
            if (_archive != null)
            {
                _archive.Dispose();
                _archive = null;
            }
        }
    }
}

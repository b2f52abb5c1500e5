/*
 * Keeps a project's versioned data as plain files under one root folder: a zipped History.dat
 * listing the history records, one Config/{id}.cfg per history id, numbered Soft/{id}.dat files,
 * per-host Hosts/{id}.cfg files and numbered FaultRepair/{id}.dat snapshots. New ids are found by
 * scanning a folder for the largest numeric file name. Timestamps are not stored in the files;
 * each file's last-write time serves as its timestamp. Saving appends a history record first and
 * stores the config under the id it returns. Trimming or deleting history rewrites History.dat,
 * then removes configs and Soft files that no remaining record needs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using weldeMex.KS;
using weldeMex.MnemoStorage;
using weldeMex.ProjectControl;

namespace weldeMex.ProjectStorage
{
    public class FileProjectStorageController : IProjectStorage
    {
        /// <summary>
        /// Root folder; every path below is combined from it and one of the folder or file names
        /// that follow.
        /// </summary>
        private string _dir;

        private string HISTORY_FILE = "History.dat";
        private string CONFIG_DIR = "Config";
        private string SOFT_DIR = "Soft";
        private string HOSTS_DIR = "Hosts";
        private string FAULT_REPAIR_DIR = "FaultRepair";

        /// <summary>
        /// Creates any missing subfolder at once, so the scans in getMaxID and getHistory can run
        /// on a fresh root.
        /// </summary>
        public FileProjectStorageController(string dir)
        {
            _dir = dir;
            checkDirectories();
        }

        #region IProjectStorage Members

        /// <summary>
        /// Always reports success, since a local folder has no connection to check.
        /// </summary>
        public bool ping(int id)
        {
            return true;
        }

        public byte[] getConfig(int id)
        {
            // Id 0 means the latest config, i.e. the config file with the highest numeric name.
            if (id == 0) id = getMaxID(CONFIG_DIR);
            string path = getConfigFileName(id);
            if (File.Exists(path))
                return File.ReadAllBytes(path);
            return null;
        }

        /// <summary>
        /// Returns null when the host has no stored config.
        /// </summary>
        public byte[] getHostConfig(int id)
        {
            string path = getHostFileName(id);
            if (File.Exists(path))
                return File.ReadAllBytes(path);
            return null;
        }

        public byte[] getFile(int id)
        {
            return getFile(id, SOFT_DIR);
        }

        public byte[] getFaultRepair()
        {
            int id = getMaxID(FAULT_REPAIR_DIR);
            // With no snapshot saved yet, the result is an empty array, not null.
            if (id == 0)
                return new byte[0];

            FaultRepairItems items = new FaultRepairItems();
            items.read(getFileName(id, FAULT_REPAIR_DIR));
            return items.itemsToBytes();
        }

        public HistoryData getHistory()
        {
            HistoryData result = new HistoryData();
            // Holds null when History.dat does not exist, because readHistory() returns null in
            // that case.
            result.history = readHistory();

            List<string> dat = new List<string>();
            dat.AddRange(Directory.GetFiles(Path.Combine(_dir, CONFIG_DIR), "*.cfg"));
            // Sorted by numeric file name, so 9.cfg comes before 10.cfg.
            dat.Sort(Compare);

            List<StructureItem> list = new List<StructureItem>();
            for (int j = 0; j < dat.Count; j++)
            {
                int id = 0;
                // Only files with purely numeric names become structure items.
                if (int.TryParse(Path.GetFileNameWithoutExtension(dat[j]), out id))
                    list.Add(new StructureItem() { historyID = id, bytes = File.ReadAllBytes(dat[j]) });
            }

            result.structure = list.ToArray();

            return result;
        }

        /// <summary>
        /// Returns every fault-repair snapshot, oldest id first, each read from its own file.
        /// </summary>
        public ProjectControl.FaultRepairItems[] getFaultRepairHistory()
        {
            string dir = Path.Combine(_dir, FAULT_REPAIR_DIR);
            List<string> dat = new List<string>();

            dat.AddRange(Directory.GetFiles(dir, "*.dat"));
            dat.Sort(Compare);

            List<FaultRepairItems> result = new List<FaultRepairItems>();
            foreach (string file in dat )
            {
                FaultRepairItems items = new FaultRepairItems();
                result.Add(items);
                items.read(file);
            }

            return result.ToArray();
        }

        /// <summary>
        /// Next Soft id: with files 1.dat, 2.dat and 5.dat present, the result is 6.
        /// </summary>
        public int getFreeID()
        {
            return getMaxID(SOFT_DIR) + 1;
        }

        public int getHostMaxID()
        {
            return getMaxID(HOSTS_DIR);
        }

        /// <summary>
        /// Returns DateTime.MinValue when the host file is absent; copy uses that value to skip ids
        /// that are missing.
        /// </summary>
        public DateTime getHostConfigTime(int id)
        {
            return getTime(getHostFileName(id));
        }

        public DateTime getFileTime(int id)
        {
            return getFileTime(id, SOFT_DIR);
        }

        public DateTime getFaultRepairTime()
        {
            int id = getMaxID(FAULT_REPAIR_DIR);
            if (id == 0)
                return DateTime.MinValue;

            return File.GetLastWriteTime(getFileName(id, FAULT_REPAIR_DIR));
        }

        public void saveConfig(DateTime time, string user, string comment, byte[] config,
            weldeMex.ProjectControl.FileData[] files, ComputerData[] hosts)
        {
            // The history record is written first, because its new id names the config file.
            int historyID = appendHistory(time, user, comment);
            File.WriteAllBytes(getConfigFileName(historyID), config);

            foreach (FileData file in files)
            {
                string path = getFileName(file.id, SOFT_DIR);
                File.WriteAllBytes(path, file.bytes);
                // Each file keeps the time supplied by the caller, which getFileTime later
                // reports.
                File.SetLastWriteTime(path, file.time);
            }

            foreach (ComputerData host in hosts)
            {
                // Every host config gets the save time as its timestamp.
                saveHost(host.id, host.host, time, host.config);
            }
        }

        /// <summary>
        /// The host name argument is not stored; the file is keyed by id alone, and its last-write
        /// time becomes the value getHostConfigTime returns.
        /// </summary>
        public void saveHost(int id, string host, DateTime time, byte[] bytes)
        {
            string path = getHostFileName(id);
            File.WriteAllBytes(path, bytes);
            File.SetLastWriteTime(path, time);
        }

        public void saveFaultRepair(FaultRepairItems items)
        {
            // Each snapshot gets a new id one above the highest present, so older snapshots stay
            // for getFaultRepairHistory.
            int id = getMaxID(FAULT_REPAIR_DIR) + 1;

            string path = getFileName(id, FAULT_REPAIR_DIR);
            items.write(path);
        }

        /// <summary>
        /// Drops history records older than id and keeps id and everything after it. Host configs
        /// are left as they are.
        /// </summary>
        public void trimHistory(int id)
        {
            // удаляем историю
            HistoryItem[] history = readHistory();
            using (MemoryStream memory = new MemoryStream())
            using (BinaryWriter writer = new BinaryWriter(memory))
            {
                foreach (HistoryItem item in history)
                {
                    // Configs are pruned before Soft files. deleteUnusedFiles then reads the
                    // configs of the remaining records to learn which files are still referenced.
                    if (item.id >= id)
                        item.write(writer);
                }
                File.WriteAllBytes(Path.Combine(_dir, HISTORY_FILE), Zip.zip(memory.ToArray()));
            }

            // удаляем файлы конфигурации
            deleteUnusedConfigs();

            // удаляем файлы разработки
            deleteUnusedFiles();
        }

        /// <summary>
        /// Drops the record id and everything after it, keeping only earlier records. The host
        /// configs are then rebuilt from the newest config that remains.
        /// </summary>
        public void deleteHistory(int id)
        {
            // удаляем историю
            using (MemoryStream memory = new MemoryStream())
            using (BinaryWriter writer = new BinaryWriter(memory))
            {
                foreach (HistoryItem item in readHistory())
                {
                    // Keeps only records strictly below id; for example, deleteHistory(3) on
                    // records 1 to 5 leaves 1 and 2.
                    if (item.id < id)
                        item.write(writer);
                }
                File.WriteAllBytes(Path.Combine(_dir, HISTORY_FILE), Zip.zip(memory.ToArray()));
            }

            // удаляем файлы конфигурации
            deleteUnusedConfigs();

            // удаляем файлы разработки
            deleteUnusedFiles();

            // удаляем конфигурацию узлов
            Directory.Delete(Path.Combine(_dir, HOSTS_DIR), true);
            // The Hosts folder was just removed, so it must be recreated before host files can be
            // written.
            checkDirectory(HOSTS_DIR);
            // getConfig(0) now resolves to the highest surviving config, because
            // deleteUnusedConfigs has already removed the later ones.
            byte[] config = getConfig(0);
            using (ModulesConfigForm form = new ModulesConfigForm(Zip.unzip(config)))
            {
                ConfigWriter writer = ConfigWriter.Instance;
                ModulesConfigForm oldForm = writer.ModulesForm;
                PointsConfigForm pointForm = Archive.Instance.PointsForm;
                try
                {
                    // ConfigWriter and Archive are temporarily pointed at the form built from the
                    // surviving config, so getHostConfig generates host data from that config.
                    // Each top-level tree node's Data must be a ComputerData whose id names the
                    // host file.
                    writer.ModulesForm = form;
                    Archive.Instance.PointsForm = form._pointsForm;

                    foreach (ksNode node in form.Tree.Nodes)
                    {
                        byte[] c = writer.getHostConfig(node);
                        File.WriteAllBytes(getHostFileName(((ComputerData)node.Data).id), c);
                    }
                }
                finally
                {
                    // Restores the previous forms even when generation throws; Requester is also
                    // set to the writer's previous modules form.
                    writer.ModulesForm = oldForm;

                    Archive.Instance.PointsForm = pointForm;
                    Requester.Instance.ModulesForm = oldForm;
                }
            }
        }

        /// <summary>
        /// Checks the root and the Soft, Hosts and FaultRepair folders.
        /// </summary>
        public bool dbExists()
        {
            return Directory.Exists(_dir) &&
                Directory.Exists(Path.Combine(_dir, SOFT_DIR)) &&
                Directory.Exists(Path.Combine(_dir, HOSTS_DIR)) &&
                Directory.Exists(Path.Combine(_dir, FAULT_REPAIR_DIR));
        }

        public void createDB()
        {
            checkDirectories();
        }

        /// <summary>
        /// Removes the whole root recursively; later reads fail until createDB recreates the
        /// folders.
        /// </summary>
        public void dropDB()
        {
            Directory.Delete(_dir, true);
        }

        /// <summary>
        /// Overwrites this storage's history, configs, Soft files and host configs with those of
        /// source, keeping each file's timestamp.
        /// </summary>
        public void copy(IProjectStorage source)
        {
            HistoryData data = source.getHistory();

            using (MemoryStream memory = new MemoryStream())
            using (BinaryWriter writer = new BinaryWriter(memory))
            {
                foreach (HistoryItem item in data.history)
                {
                    item.write(writer);
                }
                File.WriteAllBytes(Path.Combine(_dir, HISTORY_FILE), Zip.zip(memory.ToArray()));
            }

            foreach (StructureItem structure in data.structure)
            {
                File.WriteAllBytes(getConfigFileName(structure.historyID), structure.bytes);
            }

            int max = source.getFreeID();
            // getFreeID is the highest id plus one, so the loop stops below it. Ids whose time is
            // MinValue (absent files) are skipped; with source files 1, 2 and 5, ids 3 and 4 are
            // passed over.
            for (int id = 1; id < max; id++)
            {
                DateTime time = source.getFileTime(id);
                if (time != DateTime.MinValue)
                {
                    byte[] bytes = source.getFile(id);
                    string path = getFileName(id, SOFT_DIR);
                    File.WriteAllBytes(path, bytes);
                    File.SetLastWriteTime(path, time);
                }
            }

            max = source.getHostMaxID();
            // getHostMaxID returns the highest id itself, hence the inclusive bound.
            for (int id = 1; id <= max; id++)
            {
                DateTime time = source.getHostConfigTime(id);
                if (time != DateTime.MinValue)
                {
                    byte[] bytes = source.getHostConfig(id);
                    string path = getHostFileName(id);
                    File.WriteAllBytes(path, bytes);
                    File.SetLastWriteTime(path, time);
                }
            }
        }

        public void Dispose()
        {
        }
        #endregion

        internal void checkDirectories()
        {
            checkDirectory(CONFIG_DIR);
            checkDirectory(HOSTS_DIR);
            checkDirectory(SOFT_DIR);
            checkDirectory(FAULT_REPAIR_DIR);
        }

        private void checkDirectory(string dir)
        {
            string path = Path.Combine(_dir, dir);
            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);
        }

        private string getConfigFileName(int id)
        {
            return Path.Combine(_dir, CONFIG_DIR, string.Format("{0}.cfg", id));
        }

        private string getHostFileName(int id)
        {
            return Path.Combine(_dir, HOSTS_DIR, string.Format("{0}.cfg", id));
        }

        private string getFileName(int id, string dir)
        {
            return Path.Combine(_dir, dir, string.Format("{0}.dat", id));
        }

        /// <summary>
        /// Looks at every file in the folder whatever its extension; names that do not parse as
        /// integers are ignored. An empty folder gives 0.
        /// </summary>
        private int getMaxID(string dir)
        {
            int max = 0;
            string[] files = Directory.GetFiles(Path.Combine(_dir, dir));
            foreach (string file in files)
            {
                int id = 0;
                if (int.TryParse(Path.GetFileNameWithoutExtension(file), out id))
                    if (id > max)
                        max = id;
            }
            return max;
        }

        /// <summary>
        /// DateTime.MinValue marks a missing file.
        /// </summary>
        private DateTime getTime(string path)
        {
            if (File.Exists(path))
                return File.GetLastWriteTime(path);

            return DateTime.MinValue;
        }

        private DateTime getFileTime(int id, string dir)
        {
            return getTime(getFileName(id, dir));
        }

        private byte[] getFile(int id, string dir)
        {
            string path = getFileName(id, dir);
            if (File.Exists(path))
                return File.ReadAllBytes(path);
            return null;
        }

        /// <summary>
        /// Returns null, not an empty array, when History.dat does not exist; callers check for
        /// that before iterating.
        /// </summary>
        private HistoryItem[] readHistory()
        {
            string path = Path.Combine(_dir, HISTORY_FILE);
            if (File.Exists(path))
                return readHistory(Zip.unzip(File.ReadAllBytes(path)));
            return null;
        }

        /// <summary>
        /// A null byte array gives an empty array. Otherwise records are read one after another
        /// until the stream is used up.
        /// </summary>
        internal static HistoryItem[] readHistory(byte[] bytes)
        {
            if (bytes == null)
                return new HistoryItem[0];

            List<HistoryItem> list = new List<HistoryItem>();
            using (MemoryStream memory = new MemoryStream(bytes))
            using (BinaryReader reader = new BinaryReader(memory))
            {
                while (memory.Position < memory.Length)
                {
                    list.Add(HistoryItem.read(reader));
                }
            }
            return list.ToArray();
        }

        /// <summary>
        /// Rewrites the whole history file with all existing records plus a new one and returns the
        /// new id. With existing ids 1, 2 and 4, the new record gets 5.
        /// </summary>
        private int appendHistory(DateTime time, string user, string comment)
        {
            HistoryItem[] items = readHistory();
            int maxID = 0;

            using (MemoryStream memory = new MemoryStream())
            using (BinaryWriter writer = new BinaryWriter(memory))
            {
                if (items != null)
                {
                    foreach (HistoryItem item in items)
                    {
                        if (maxID < item.id)
                            maxID = item.id;
                        item.write(writer);
                    }
                }

                HistoryItem newItem = new HistoryItem()
                {
                    id = (maxID = maxID + 1),
                    time = time,
                    user = user,
                    comment = comment
                };

                newItem.write(writer);
                File.WriteAllBytes(Path.Combine(_dir, HISTORY_FILE), Zip.zip(memory.ToArray()));
            }

            return maxID;
        }

        /// <summary>
        /// Deletes each numerically named Soft file that no remaining history record's config
        /// lists. When there is no history file, nothing is deleted.
        /// </summary>
        private void deleteUnusedFiles()
        {
            HistoryItem[] history = readHistory();
            if (history != null)
            {
                List<int> list = new List<int>();

                foreach (HistoryItem item in history)
                {
                    getUsedFiles(getConfig(item.id), list);
                }

                string[] files = Directory.GetFiles(Path.Combine(_dir, SOFT_DIR), "*.dat");
                foreach (string file in files)
                {
                    int id = 0;
                    if (int.TryParse(Path.GetFileNameWithoutExtension(file), out id))
                    {
                        if (!list.Contains(id))
                            File.Delete(file);
                    }
                }
            }
        }

        /// <summary>
        /// Unzips a config, reads it as Settings and adds each referenced file id to list once.
        /// </summary>
        private void getUsedFiles(byte[] config, List<int> list)
        {
            using (MemoryStream stream = new MemoryStream(Zip.unzip(config)))
            using (BinaryReader reader = new BinaryReader(stream))
            {
                Settings setting = new Settings();
                setting.read(reader);
                foreach (FileData file in setting.files)
                {
                    if (!list.Contains(file.id))
                        list.Add(file.id);
                }
            }
        }

        /// <summary>
        /// Deletes each numerically named config whose id no longer appears in the history.
        /// Non-numeric names are left alone.
        /// </summary>
        private void deleteUnusedConfigs()
        {
            HistoryItem[] history = readHistory();
            if (history != null)
            {
                List<int> list = new List<int>();
                foreach (HistoryItem item in history)
                {
                    list.Add(item.id);
                }

                string[] files = Directory.GetFiles(Path.Combine(_dir, CONFIG_DIR), "*.cfg");
                foreach (string file in files)
                {
                    int id = 0;
                    if (int.TryParse(Path.GetFileNameWithoutExtension(file), out id))
                    {
                        if (!list.Contains(id))
                            File.Delete(file);
                    }
                }
            }
        }

        /// <summary>
        /// Puts nulls first, then orders paths by their file names read as integers rather than as
        /// text.
        /// </summary>
        private int Compare(string x, string y)
        {
            if (x == y)
                return 0;

            if (x == null)
            {
                if (null == y)
                    return 0;
                return -1;
            }

            if (null == y)
            {
                return 1;
            }

            x = Path.GetFileNameWithoutExtension(x);
            y = Path.GetFileNameWithoutExtension(y);

            // Both names must parse as integers, otherwise int.Parse throws; the sign of the
            // difference gives the order.
            return int.Parse(x) - int.Parse(y);
        }
    }
}

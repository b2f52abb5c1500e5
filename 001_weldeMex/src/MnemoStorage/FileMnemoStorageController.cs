/*
 * Keeps a versioned store of mnemo structures in one directory. A zipped History.dat holds records
 * of id, time, user and comment. A zipped Structure.dat holds records of history id, length and
 * bytes. A Drafts folder holds one numbered .dat per draft (name, length, bytes), whose file time
 * stores the draft time. save appends a history record first, so its new id can label the
 * structure record appended after the drafts are written, while trimHistory and clearHistory prune
 * all three parts. The layouts written here must match the readers here and the MnemoStorages
 * parsers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace weldeMex.MnemoStorage
{
    public class FileMnemoStorageController : IMnemoStorage
    {
        private string _dir;

        private string HISTORY_FILE = "History.dat";
        private string STRUCTURE_FILE = "Structure.dat";
        private string DRAFTS_DIRECTORY = "Drafts";

        public FileMnemoStorageController(string dir)
        {
            _dir = dir;
        }

        /// <summary>
        /// Reads Structure.dat without an existence check, so a missing file throws; historyID 0
        /// asks for the newest structure, as extractStructure shows.
        /// </summary>
        public byte[] getStructure(int historyID)
        {
            string file = getStructureFileName();
            byte[] bytes = File.ReadAllBytes(file);
            return extractStructure(Zip.unzip(bytes), historyID);
        }

        public void getDraft(MnemoStorageDraftData data)
        {
            string file = getFileName(data.id);

            // The draft time comes from the file's last write time, which save and
            // saveHistoryToDirectory set to draft.time.
            data.time = File.GetLastWriteTime(file);

            using (var fileStream = new MemoryStream(File.ReadAllBytes(file)))
            using (var fileReader = new BinaryReader(fileStream))
            {
                data.name = fileReader.ReadString();
                // The payload is length-prefixed, and size is taken from the bytes actually read.
                data.bytes = fileReader.ReadBytes(fileReader.ReadInt32());
                data.size = data.bytes.Length;
            }
        }

        /// <summary>
        /// Returns one more than the largest numeric file name in Drafts: with 3.dat, 7.dat and
        /// notes.txt it gives 8, and with no numeric files it gives 1. Gaps left by deleted drafts
        /// are not reused, and Directory.GetFiles throws if Drafts does not exist.
        /// </summary>
        public int getFreeDraftID()
        {
            int id = 0;
            string draftDir = getDraftDirName();
            string[] fileNames = Directory.GetFiles(draftDir);
            foreach (string fileName in fileNames)
            {
                int intName = 0;
                string name = Path.GetFileName(fileName);
                if (Int32.TryParse(Path.GetFileNameWithoutExtension(name), out intName))
                {
                    if (intName > id) id = intName;
                }
            }

            return ++id;
        }

        /// <summary>
        /// Either part stays unset when its file is missing, so an empty store yields an empty
        /// HistoryData rather than an error.
        /// </summary>
        public HistoryData getHistory()
        {
            byte[] history = _getHistory();
            byte[] structure = _getStructure();

            HistoryData data = new HistoryData();

            if (history != null) data.history = MnemoStorages.parseHistory(Zip.unzip(history));
            if (structure != null) data.structure = MnemoStorages.parseStructure(Zip.unzip(structure));

            return data;
        }

        public void save(string user, string comment, byte[] structure, MnemoStorageDraftData[] newDrafts, bool history)
        {
            string draftDir = getDraftDirName();
            createDirectories(draftDir);

            // When history is false, clearHistory runs before appendHistory, so the old records
            // are gone and the new record gets id 1.
            if (!history)
            {
                clearHistory(structure);
            }

            // The history record is appended before drafts and structure because its id labels the
            // structure record written last.
            int historyID = appendHistory(user, comment);

            foreach (MnemoStorageDraftData draft in newDrafts)
            {
                string fname = getFileName(draft.id);

                using (MemoryStream ms = new MemoryStream())
                using (BinaryWriter writer = new BinaryWriter(ms))
                {
                    writer.Write(draft.name);
                    writer.Write(draft.bytes.Length);
                    writer.Write(draft.bytes);

                    File.WriteAllBytes(fname, ms.ToArray());
                }
                // Set after WriteAllBytes, because the write itself updates the file time and
                // would replace the stored draft time.
                File.SetLastWriteTime(fname, draft.time);
            }

            appendStructure(historyID, structure);
        }

        /// <summary>
        /// Keeps only history records whose id is listed, structure records whose history id is
        /// listed, and draft files whose numeric name is in draftsIDs. An empty historyIDs leaves
        /// both zipped files holding no records.
        /// </summary>
        public void trimHistory(int[] historyIDs, int[] draftsIDs)
        {
            List<int> history = new List<int>();
            List<int> drafts = new List<int>();
            history.AddRange(historyIDs);
            drafts.AddRange(draftsIDs);

            //NOTE Удалим из истории лишние записи
            string historyFile = getHistoryFileName();
            if (File.Exists(historyFile))
            {
                var historyBytes = File.ReadAllBytes(getHistoryFileName());
                var historyItems = MnemoStorages.parseHistory(Zip.unzip(historyBytes));

                using (MemoryStream historyStream = new MemoryStream())
                using (BinaryWriter historyWriter = new BinaryWriter(historyStream))
                {
                    foreach (var item in historyItems)
                    {
                        if (history.Contains(item.id))
                        {
                            item.write(historyWriter);
                        }
                    }

                    File.WriteAllBytes(historyFile, Zip.zip(historyStream.ToArray()));
                }
            }

            //NOTE Удалим лишнюю структуру
            string structureFile = getStructureFileName();
            if (File.Exists(structureFile))
            {
                var structureBytes = File.ReadAllBytes(getStructureFileName());
                var structureItems = MnemoStorages.parseStructure(Zip.unzip(structureBytes));

                using (MemoryStream structureStream = new MemoryStream())
                using (BinaryWriter structureWriter = new BinaryWriter(structureStream))
                {
                    foreach (var item in structureItems)
                    {
                        if (history.Contains(item.historyID))
                        {
                            item.write(structureWriter);
                        }
                    }

                    File.WriteAllBytes(structureFile, Zip.zip(structureStream.ToArray()));
                }
            }

            //NOTE Удалим лишние схемы
            string draftDir = getDraftDirName();
            if (Directory.Exists(draftDir))
            {
                string[] draftFileNames = Directory.GetFiles(draftDir);
                foreach (string draftFile in draftFileNames)
                {
                    string draftName = Path.GetFileNameWithoutExtension(draftFile);
                    int intDraftName = -1;
                    // Files with non-numeric names are never deleted here.
                    if (Int32.TryParse(draftName, out intDraftName) && !drafts.Contains(intDraftName))
                    {
                        File.Delete(draftFile);
                    }
                }
            }
        }

        public bool dbExists()
        {
            // Only the root directory is checked, not the files inside it.
            return Directory.Exists(_dir);
        }

        public void createDB()
        {
            string draftDir = getDraftDirName();
            // Directory.CreateDirectory also creates a missing root, so this builds the whole
            // store layout.
            createDirectories(draftDir);
        }

        public void dropDB()
        {
            // The recursive delete removes history, structure and all drafts at once.
            Directory.Delete(_dir, true);
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Scans records in order and returns the first whose id matches. result keeps the last
        /// payload read, so historyID 0 with no match yields the newest record. With ids 1, 2, 3
        /// stored, 2 returns record 2, 0 returns record 3 and 5 returns null; empty data returns
        /// null for any id.
        /// </summary>
        internal static byte[] extractStructure(byte[] structure, int historyID)
        {
            byte[] result = null;
            using (MemoryStream ms = new MemoryStream(structure))
            using(BinaryReader reader = new BinaryReader(ms))
            {
                while (ms.Position < ms.Length)
                {
                    int structureID = reader.ReadInt32();
                    result = reader.ReadBytes(reader.ReadInt32());
                    if (structureID == historyID)
                    {
                        return result;
                    }
                }
            }

            return historyID == 0 ? result : null;
        }

        /// <summary>
        /// Returns the raw zipped bytes, or null when the file is missing, and callers unzip.
        /// </summary>
        internal byte[] _getHistory()
        {
            string fname = getHistoryFileName();
            if (!File.Exists(fname)) return null;

            byte[] result = File.ReadAllBytes(fname);
            return result;
        }

        internal byte[] _getStructure()
        {
            string fname = getStructureFileName();
            if (!File.Exists(fname)) return null;

            byte[] result = File.ReadAllBytes(fname);
            return result;
        }

        /// <summary>
        /// Takes the id of the last record in file order, not the largest, and adds one: after
        /// records 2 and 5 the new id is 6, and with no file it is 1.
        /// </summary>
        private int appendHistory(string user, string comment)
        {
            var fname = getHistoryFileName();
            int id = 0;
            byte[] existingData = new byte[0];

            if (File.Exists(fname))
            {
                existingData = Zip.unzip(File.ReadAllBytes(fname));
                using (MemoryStream ms = new MemoryStream(existingData))
                using (BinaryReader reader = new BinaryReader(ms))
                {
                    // The skipped fields must mirror the record written below (int id, long time,
                    // two strings), or the scan loses alignment.
                    while (ms.Position < ms.Length)
                    {
                        id = reader.ReadInt32();
                        reader.ReadInt64();
                        reader.ReadString();
                        reader.ReadString();
                    }
                }
            }

            using (MemoryStream mss = new MemoryStream())
            using (BinaryWriter writer = new BinaryWriter(mss))
            {
                if (existingData.Length > 0)
                {
                    // Write(byte[]) adds no length prefix, so the old records are copied as they
                    // are and the new one follows them.
                    writer.Write(existingData);
                }

                writer.Write(++id);
                // The local time is stored in ToBinary form.
                writer.Write(DateTime.Now.ToBinary());
                writer.Write(user);
                writer.Write(comment);

                File.WriteAllBytes(fname, Zip.zip(mss.ToArray()));
            }

            return id;
        }

        /// <summary>
        /// Uses the same rewrite-whole-file approach as appendHistory, but without a scan, since
        /// the caller supplies the id.
        /// </summary>
        private void appendStructure(int historyID, byte[] newStructure)
        {
            var fname = getStructureFileName();

            byte[] existingData = new byte[0];

            if (File.Exists(fname))
            {
                existingData = Zip.unzip(File.ReadAllBytes(fname));
            }

            using (MemoryStream mss = new MemoryStream())
            using (BinaryWriter writer = new BinaryWriter(mss))
            {
                if (existingData.Length > 0)
                {
                    writer.Write(existingData);
                }

                writer.Write(historyID);
                writer.Write(newStructure.Length);
                writer.Write(newStructure);

                File.WriteAllBytes(fname, Zip.zip(mss.ToArray()));
            }
        }

        /// <summary>
        /// Deletes both index files (File.Delete does not fail when they are absent) and every
        /// Drafts .dat file whose path matches none of the draft ids that the new structure
        /// references.
        /// </summary>
        private void clearHistory(byte[] structure)
        {
            File.Delete(getHistoryFileName());
            File.Delete(getStructureFileName());

            var requiredDraftIDs = MnemoStorages.extractDraftIDs(structure);
            var files = Directory.GetFiles(getDraftDirName(), "*.dat");

            foreach (var file in files)
            {
                bool del = true;
                foreach (var id in requiredDraftIDs)
                {
                    // Both sides are full paths built from the same Drafts directory, compared
                    // case-insensitively by uppercasing.
                    if (file.ToUpper() == getFileName(id).ToUpper())
                    {
                        del = false;
                        break;
                    }
                }
                if (del)
                {
                    File.Delete(file);
                }
            }
        }

        private void createDirectories(string dir)
        {
            if (Directory.Exists(dir)) return;

            Directory.CreateDirectory(dir);
        }

        private string getStructureFileName()
        {
            return Path.Combine(_dir, STRUCTURE_FILE);
        }

        private string getHistoryFileName()
        {
            return Path.Combine(_dir, HISTORY_FILE);
        }

        private string getDraftDirName()
        {
            return Path.Combine(_dir, DRAFTS_DIRECTORY);
        }

        private string getFileName(int id)
        {
            return Path.Combine(getDraftDirName(), String.Format("{0}.dat", id));
        }

        /// <summary>
        /// Writes the history and structure bytes unchanged, so they must already be zipped,
        /// because getHistory unzips them; existing drafts not in the list are left in place.
        /// </summary>
        internal void saveHistoryToDirectory(byte[] history, byte[] structure, SqlFileItem[] drafts)
        {
            File.WriteAllBytes(getHistoryFileName(), history);
            File.WriteAllBytes(getStructureFileName(), structure);

            string draftDir = getDraftDirName();
            if (!Directory.Exists(draftDir)) Directory.CreateDirectory(draftDir);

            foreach (var draft in drafts)
            {
                string fname = getFileName(draft.id);

                using (MemoryStream ms = new MemoryStream())
                using (BinaryWriter writer = new BinaryWriter(ms))
                {
                    writer.Write(draft.name);
                    writer.Write(draft.bytes.Length);
                    writer.Write(draft.bytes);

                    File.WriteAllBytes(fname, ms.ToArray());
                }
                File.SetLastWriteTime(fname, draft.time);
            }
        }

        internal SqlFileItem[] getDrafts()
        {
            // Reads every numeric .dat in Drafts and skips other files, and a missing Drafts
            // directory makes GetFiles throw.
            string[] files = Directory.GetFiles(getDraftDirName(), "*.dat");
            var drafts = new List<SqlFileItem>();

            foreach (var file in files)
            {
                int id = 0;
                if (Int32.TryParse(Path.GetFileNameWithoutExtension(file), out id))
                {
                    var bytes = File.ReadAllBytes(file);
                    var name = "";

                    using (MemoryStream ms = new MemoryStream(bytes))
                    using (BinaryReader reader = new BinaryReader(ms))
                    {
                        name = reader.ReadString();
                        // bytes is reused, holding first the whole file and then only the
                        // length-prefixed payload after the name.
                        bytes = reader.ReadBytes(reader.ReadInt32());
                    }

                    drafts.Add(new SqlFileItem()
                    {
                        id = id,
                        name = name,
                        time = File.GetLastWriteTime(file),
                        bytes = bytes
                    });
                }
            }

            return drafts.ToArray();
        }
    }
}

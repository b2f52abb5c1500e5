/*
 * Exercises FileProjectStorageController on a temporary folder: saved project versions with their
 * files and per-host configurations, trimming of the history, and fault and repair marks read back
 * through FaultRepair and FaultRepairHistory. The last test writes three settings node types to
 * one stream and reads them back through NodeData.Read.
 */
using System;
using System.IO;
using weldeMex;
using weldeMex.ProjectControl;
using weldeMex.ProjectStorage;
using Xunit;

namespace weldeMex.Tests
{
    public class ProjectStorageTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own empty folder, which
        /// Dispose removes.
        /// </summary>
        readonly string _dir = Path.Combine(Path.GetTempPath(), "ps-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(_dir)) Directory.Delete(_dir, true);
        }

        /// <summary>
        /// Returns zipped Settings bytes listing the given files, in the form of a saved project
        /// configuration.
        /// </summary>
        static byte[] project(params FileData[] files)
        {
            Settings settings = new Settings();
            settings.files.AddRange(files);
            MemoryStream ms = new MemoryStream();
            settings.write(new BinaryWriter(ms));
            return Zip.zip(ms.ToArray());
        }

        [Fact]
        public void FolderStorageKeepsVersionsHostsAndTrims()
        {
            FileProjectStorageController storage = new FileProjectStorageController(_dir);
            DateTime t1 = new DateTime(2024, 3, 1, 8, 0, 0), t2 = t1.AddHours(1);
            FileData file = new FileData { id = 1, path = "a.dll", time = t1, bytes = new byte[] { 7, 7 } };
            byte[] v1 = project(file), v2 = project();
            // Version 1 has file 1 and host 3; version 2 has neither.
            storage.saveConfig(t1, "оператор", "первая", v1, new[] { file }, new[] { new ComputerData { id = 3, host = "pc", config = new byte[] { 1, 2, 3 } } });
            storage.saveConfig(t2, "оператор", "вторая", v2, new FileData[0], new ComputerData[0]);

            // Index 0 yields the newest version, v2.
            Assert.Equal(v2, storage.getConfig(0));
            // Host 3's configuration and its time stay available, although version 2 saved no
            // hosts.
            Assert.Equal(new byte[] { 1, 2, 3 }, storage.getHostConfig(3));
            Assert.Equal(t1, storage.getHostConfigTime(3));
            Assert.Equal(3, storage.getHostMaxID());
            // With only file id 1 stored, 2 is expected as the free id.
            Assert.Equal(2, storage.getFreeID());
            Assert.Equal(new[] { "первая", "вторая" }, Array.ConvertAll(storage.getHistory().history, h => h.comment));

            storage.trimHistory(2);
            // After trimHistory(2) only the entry with id 2 is left, and getConfig(1) gives null.
            Assert.Equal(new[] { 2 }, Array.ConvertAll(storage.getHistory().history, h => h.id));
            Assert.Null(storage.getConfig(1));
            // the file only version 1 used is gone with it
            Assert.Equal(DateTime.MinValue, storage.getFileTime(1));
        }

        [Fact]
        public void FaultRepairMarksAndPeriodsComeFromTheStorage()
        {
            FileProjectStorageController storage = new FileProjectStorageController(_dir);
            DateTime t1 = new DateTime(2024, 3, 1, 8, 0, 0), t2 = t1.AddDays(1);
            storage.saveFaultRepair(new FaultRepairItems { time = t1, user = "u", comment = "c", items = new[] {
                new FaultRepairItemState { device = 1, id = 5, state = FaultRepairState.Fault },
                new FaultRepairItemState { device = 1, id = 6, state = FaultRepairState.Repair } } });

            // check loads the saved marks into the FaultRepair singleton; marks are keyed by
            // device and id, so device 2 has none.
            FaultRepair.Instance.check(storage);
            Assert.True(FaultRepair.Instance.isFault(1, 5));
            Assert.False(FaultRepair.Instance.isRepair(1, 5));
            Assert.True(FaultRepair.Instance.isRepair(1, 6));
            Assert.False(FaultRepair.Instance.isFault(1, 6));
            Assert.False(FaultRepair.Instance.isFault(2, 5));

            // The second save, at t2, lists only id 6.
            storage.saveFaultRepair(new FaultRepairItems { time = t2, items = new[] {
                new FaultRepairItemState { device = 1, id = 6, state = FaultRepairState.Repair } } });
            FaultRepairHistory history = new FaultRepairHistory(storage.getFaultRepairHistory());
            ItemHistory item = history.Find(h => h.device == 1 && h.id == 5);
            // Id 5 is left out of the second save and so gets a second entry, None at t2, after
            // Fault at t1.
            Assert.Equal(2, item.Count);
            Assert.Equal(FaultRepairState.Fault, item[0].state);
            Assert.Equal(t2, item[1].time);
            Assert.Equal(FaultRepairState.None, item[1].state);
            // Id 6 is Repair in both saves and keeps just one entry.
            Assert.Single(history.Find(h => h.id == 6));
        }

        [Fact]
        public void NewSettingsNodesReadBackWhatTheyWrite()
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(ms);
            new ManualInputData { Protocol = Protocol.Tcp, udpIP = "pc2", udpPort = 3001, tcpIP = "127.0.0.1", tcpPort = 3002, ID = 5, host = "pc" }.write(writer);
            new ProjectControlData { ID = 6, prim = "p" }.write(writer);
            new FaultRepairData { ID = 7, name = "ОР" }.write(writer);
            ms.Position = 0;
            BinaryReader reader = new BinaryReader(ms);

            // NodeData.Read picks the type from the stream; name was not set above, yet it reads
            // back as the manual input's default.
            ManualInputData manual = (ManualInputData)NodeData.Read(reader);
            Assert.Equal(Protocol.Tcp, manual.Protocol);
            Assert.Equal("pc2", manual.udpIP);
            Assert.Equal(3001, manual.udpPort);
            Assert.Equal("127.0.0.1", manual.tcpIP);
            Assert.Equal(3002, manual.tcpPort);
            Assert.Equal(5ul, manual.ID);
            Assert.Equal("pc", manual.host);
            Assert.Equal("Ручной ввод данных", manual.name);
            ProjectControlData control = (ProjectControlData)NodeData.Read(reader);
            Assert.Equal(6ul, control.ID);
            Assert.Equal("p", control.prim);
            Assert.Equal("ОР", ((FaultRepairData)NodeData.Read(reader)).name);
            // The three nodes together consume the stream exactly.
            Assert.Equal(ms.Length, ms.Position);
        }
    }
}

using System;
using System.IO;
using weldeMex;
using weldeMex.MnemoStorage;
using weldeMex.ProjectControl;
using weldeMex.ProjectStorage;
using Xunit;

namespace weldeMex.Tests
{
    public class StorageTests : IDisposable
    {
        readonly string _dir = Path.Combine(Path.GetTempPath(), "st-" + Guid.NewGuid().ToString("N"));

        public StorageTests() { Directory.CreateDirectory(_dir); Storages.Instance.Clear(); }

        public void Dispose()
        {
            Storages.Instance.Clear();
            if (Directory.Exists(_dir)) Directory.Delete(_dir, true);
        }

        // a module blob as a host config carries it: "1.0" then the node data
        static BinaryReader module(NodeData data)
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter w = new BinaryWriter(ms);
            w.Write("1.0");
            data.write(w);
            ms.Position = 0;
            return new BinaryReader(ms);
        }

        static byte[] project()
        {
            MemoryStream ms = new MemoryStream();
            new Settings().write(new BinaryWriter(ms));
            return Zip.zip(ms.ToArray());
        }

        // what the configurator does on "Сохранить" with the project activated, then what a host reads back
        static void saveAndReadBack(ProjectStorageData data)
        {
            DateTime time = new DateTime(2024, 5, 1, 10, 0, 0);
            byte[] config = project();
            FileData file = new FileData { id = 1, path = "a.dll", time = time, bytes = Zip.zip(new byte[] { 9 }) };
            ComputerData host = new ComputerData { id = 3, host = "pc", config = new byte[] { 1, 2, 3 } };
            Storages.Instance.Clear();
            Storages.Instance.add(data);
            Storages.Instance.saveConfig(time, "оператор", "версия " + data.name, config, new[] { file }, new[] { host });
            Assert.Equal(config, Storages.Instance.getConfig(0));
            Assert.Equal(host.config, Storages.Instance.getHostConfig(3));
            Assert.Equal(time, Storages.Instance.getHostConfigTime(3));
            Assert.Equal(file.bytes, Storages.Instance.getFile(1));
            HistoryItem version = Storages.Instance.getHistory().history[0];
            Assert.Equal("оператор", version.user);
            Assert.Equal("версия " + data.name, version.comment);
        }

        [Fact]
        public void ConfiguratorSavesAndReadsThroughUdpAndTcpStorageServers()
        {
            ProjectStorageData udp = new ProjectStorageData { name = "udp", host = "127.0.0.1", dir = Path.Combine(_dir, "u"), udpPort = 16161, udpTransmitPort = 16181 };
            ProjectStorageData tcp = new ProjectStorageData { name = "tcp", host = "127.0.0.1", dir = Path.Combine(_dir, "t"), Protocol = Protocol.Tcp, tcpIP = "127.0.0.1", tcpPort = 16162 };
            foreach (ProjectStorageData data in new[] { udp, tcp })
            {
                ProjectStorageServer server = new ProjectStorageServer(module(data));
                try { saveAndReadBack(data); }
                finally { server.Dispose(); }
            }
        }

        [Theory]
        [InlineData(SqlServer.PostgreSql, "WELDEMEX_PG", "Host=127.0.0.1;Username=weldemex;Password=weldemex;Database=weldemex")]
        [InlineData(SqlServer.MySql, "WELDEMEX_MYSQL", "Server=127.0.0.1;User ID=weldemex;Password=weldemex;Database=weldemex")]
        public void SqlProjectStorageOnLocalServer(SqlServer server, string variable, string connection)
        {
            ProjectStorageData data = new ProjectStorageData { name = server.ToString(), Format = ArchiveFormat.Sql, server = server,
                connectionString = Environment.GetEnvironmentVariable(variable) ?? connection, dbName = "weldemex_project" };
            Storages.Instance.add(data);
            IProjectStorage storage = Storages.Instance.getStorage(0);
            if (storage.dbExists()) storage.dropDB();
            try { saveAndReadBack(data); }
            finally { storage = Storages.Instance.getStorage(0); if (storage.dbExists()) storage.dropDB(); }
        }
    }
}

/*
 * Tests for project and mnemo storages: folder storages, UDP and TCP storage servers on fixed
 * ports, SQL databases, a host taking a newer configuration from its storage, and the history
 * windows. xUnit makes a new instance for each test, so each test gets its own temp folder, and
 * the shared Storages singleton is cleared on construction and disposal. Modules start from blobs
 * built by module. saveAndReadBack performs one configurator save and checks every read-back path.
 * mnemoStorageKeepsDiagrams drives the storage form's private handlers by reflection, then reopens
 * the storage.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using weldeMex.KS;
using weldeMex.ksMnemoView;
using weldeMex;
using weldeMex.MnemoStorage;
using weldeMex.ProjectControl;
using weldeMex.ProjectStorage;
using Xunit;

namespace weldeMex.Tests
{
    public class StorageTests : IDisposable
    {
        /// <summary>
        /// One folder per test instance, created in the constructor and removed in Dispose.
        /// </summary>
        readonly string _dir = Path.Combine(Path.GetTempPath(), "st-" + Guid.NewGuid().ToString("N"));

        public StorageTests()
        {
            Directory.CreateDirectory(_dir);
            Storages.Instance.Clear();
            // a configuration pushed while an earlier test held reconfiguration back is re-read here, not in the first save
            try { Server.Instance.SuspendReconfiguration = false; } catch { }
        }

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
            // Rewound so the module constructor reads from the start.
            ms.Position = 0;
            return new BinaryReader(ms);
        }

        /// <summary>
        /// An empty Settings object, serialized and zipped, stands for the project configuration.
        /// </summary>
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
            // Cleared so the storage just added is index 0, the one getConfig(0) reads.
            Storages.Instance.Clear();
            Storages.Instance.add(data);
            Storages.Instance.saveConfig(time, "оператор", "версия " + data.name, config, new[] { file }, new[] { host });
            Assert.Equal(config, Storages.Instance.getConfig(0));
            Assert.Equal(host.config, Storages.Instance.getHostConfig(3));
            Assert.Equal(time, Storages.Instance.getHostConfigTime(3));
            Assert.Equal(file.bytes, Storages.Instance.getFile(1));
            // history[0] is this save's version, because each storage starts from an empty folder
            // or a dropped database.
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
                // Each server lives only around its own save and is disposed before the next
                // protocol's server starts.
                ProjectStorageServer server = new ProjectStorageServer(module(data));
                try { saveAndReadBack(data); }
                finally { server.Dispose(); }
            }
        }

        [Fact]
        public void AReadMovesOnWhenAStorageHoldsNothingAndEndsWhenNoneDoes()
        {
            // Two folder storages are set up; only "b" holds host 7.
            Storages.Instance.add(new ProjectStorageData { name = "a", Access = ArchiveAccess.File, dir = Path.Combine(_dir, "a") });
            Storages.Instance.add(new ProjectStorageData { name = "b", Access = ArchiveAccess.File, dir = Path.Combine(_dir, "b") });
            new FileProjectStorageController(Path.Combine(_dir, "b")).saveHost(7, "pc", DateTime.Now, new byte[] { 7 });
            // "a" holds nothing for host 7, so the read moves on to "b".
            Assert.Equal(new byte[] { 7 }, Storages.Instance.getHostConfig(7));
            // No storage holds host 8, so the read ends with null.
            Assert.Null(Storages.Instance.getHostConfig(8));
            // a new set with fewer storages starts its reads at the first one
            Assert.Equal(new byte[] { 7 }, Storages.Instance.getHostConfig(7));
            Storages.Instance.Clear();
            Storages.Instance.add(new ProjectStorageData { name = "b", Access = ArchiveAccess.File, dir = Path.Combine(_dir, "b") });
            // After Clear, a set holding only "b" still finds host 7.
            Assert.Equal(new byte[] { 7 }, Storages.Instance.getHostConfig(7));
        }

        [Theory]
        [InlineData(SqlServer.PostgreSql, "WELDEMEX_PG", "Host=127.0.0.1;Username=weldemex;Password=weldemex;Database=weldemex")]
        [InlineData(SqlServer.MySql, "WELDEMEX_MYSQL", "Server=127.0.0.1;User ID=weldemex;Password=weldemex;Database=weldemex")]
        public void SqlProjectStorageOnLocalServer(SqlServer server, string variable, string connection)
        {
            // An environment variable, if set, overrides the default local connection string.
            ProjectStorageData data = new ProjectStorageData { name = server.ToString(), Format = ArchiveFormat.Sql, server = server,
                connectionString = Environment.GetEnvironmentVariable(variable) ?? connection, dbName = "weldemex_project" };
            Storages.Instance.add(data);
            IProjectStorage storage = Storages.Instance.getStorage(0);
            // Dropped before and after, so the history check sees only this save's version.
            if (storage.dbExists()) storage.dropDB();
            try { saveAndReadBack(data); }
            finally { storage = Storages.Instance.getStorage(0); if (storage.dbExists()) storage.dropDB(); }
        }

        [Fact]
        public void HostTakesNewerConfigurationFromItsStorageAtStartAndOnNotify()
        {
            string storageDir = Path.Combine(_dir, "storage"), cfg = Path.Combine(_dir, "weldeMex.cfg");
            // Three host configs that differ only in the storage module's name, so the name of the
            // running module's form tells which version was applied.
            byte[][] versions = new byte[3][];
            using (ModulesConfigForm form = new ModulesConfigForm())
            {
                form._settings.enabled = true;
                ComputerData computer = new ComputerData { id = 1 };
                ksNode host = computer.createNode(form.Tree.Nodes);
                ProjectStorageData module = new ProjectStorageData { Access = ArchiveAccess.File, dir = storageDir, host = host.Text };
                module.createNode(host.Children);
                for (int i = 0; i < versions.Length; i++)
                {
                    module.node.Text = module.name = "Хранилище " + i;
                    // Serializes the host node with its storage module as it is at this iteration.
                    versions[i] = ConfigWriter.Instance.getHostConfig(host);
                }
            }
            // The host starts with version 0 on disk, and the storage holds version 1 saved with a
            // fixed time.
            File.WriteAllBytes(cfg, versions[0]);
            FileProjectStorageController storage = new FileProjectStorageController(storageDir);
            storage.checkDirectories();
            DateTime time = new DateTime(2024, 6, 1, 12, 0, 0);
            storage.saveHost(1, "Компьютер", time, versions[1]);

            // Reading Handle creates the window that receives the reconfiguration.
            IntPtr handle = weldeMexForm.Instance.Handle; // the tray form's window receives the reconfiguration
            // The config file path is swapped for this test and restored at the end.
            string programConfig = VersionChecker.Instance.ConfigFile;
            VersionChecker.Instance.ConfigFile = cfg;
            Configurator.Instance.readConfig(cfg);
            // Here 1 means the file was replaced by the newer stored version, whose time becomes
            // the file's write time; a second check finds nothing newer and gives 0.
            Assert.Equal(1, VersionChecker.Instance.checkOnStart());
            Assert.Equal(versions[1], File.ReadAllBytes(cfg));
            Assert.Equal(time, File.GetLastWriteTime(cfg));
            Assert.Equal(0, VersionChecker.Instance.checkOnStart());

            // "Известить" (control request 3) and the periodic timer run the same check
            storage.saveHost(1, "Компьютер", time.AddHours(1), versions[2]);
            VersionChecker.Instance.checkOnDemand();
            Assert.Equal(versions[2], File.ReadAllBytes(cfg));
            // Pumps messages for up to 3 s (30 × 100 ms) until the first form of getForms(25)
            // shows the name from version 2.
            for (int t = 0; t < 30 && Configurator.Instance.getForms(25)[0].Text != "Хранилище 2"; t++) { Application.DoEvents(); Thread.Sleep(100); }
            Assert.Equal("Хранилище 2", Configurator.Instance.getForms(25)[0].Text);
            Configurator.Instance.Dispose(); // the module forms this host started
            VersionChecker.Instance.ConfigFile = programConfig;
        }

        static object call(object target, string method, params object[] args)
        {
            // Invokes a private instance method by name; an exception it throws arrives wrapped in
            // TargetInvocationException.
            return target.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, args);
        }

        // what a user does in "Хранилище мнемосхем": a folder with an .ocv and a .dxf, "Сохранить в хранилище",
        // then the storage opened again shows them with their previews and the history has the version
        void mnemoStorageKeepsDiagrams(MnemoStorageData data)
        {
            // The .ocv holds one layer with one circle; the .dxf is minimal text with one LINE
            // entity.
            string ocv = Path.Combine(_dir, "насос.ocv"), dxf = Path.Combine(_dir, "план.dxf");
            drasaVo.Draft draft = new drasaVo.Draft();
            draft.Layers.Add(new drasaVo.Layer { Name = "Схема" });
            draft.Layers[0].Add(new drasaVo.Circle { Location = new System.Drawing.PointF(50, 50), Radius = 20 });
            draft.Save(ocv);
            File.WriteAllText(dxf, string.Join("\n", "0", "SECTION", "2", "TABLES", "0", "TABLE", "2", "LAYER", "0", "LAYER", "2", "0", "70", "0", "62", "7", "0", "ENDTAB", "0", "ENDSEC", "0", "SECTION", "2", "ENTITIES", "0", "LINE", "8", "0", "10", "0", "20", "0", "11", "100", "21", "50", "0", "ENDSEC", "0", "EOF"));
            using (MnemoStorageForm form = new MnemoStorageForm(data, 0, null))
            {
                // A null parent adds the folder at the root, so it becomes node 0.
                call(form, "addFolder", new object[] { null });
                ksNode folder = form._tree.Nodes[0];
                folder.Text = "Цех";
                call(form, "addDraft", ocv, folder);
                call(form, "addDraft", dxf, folder);
                // The save comment is set through the private field that the save takes its
                // comment from.
                typeof(MnemoStorageForm).GetField("_comment", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(form, "схемы цеха");
                call(form, "doSave");
            }
            // MnemoStorages is cleared so the second form gets its storage anew.
            MnemoStorages.Instance.Clear();
            using (MnemoStorageForm form = new MnemoStorageForm(data, 0, null))
            {
                ksNode folder = form._tree.Nodes[0];
                Assert.Equal("Цех", folder.Text);
                Assert.Equal(new[] { "насос.ocv", "план.dxf" }, new[] { folder.Children[0].Text, folder.Children[1].Text });
                // The .ocv preview holds exactly the one circle that was drawn.
                Assert.Single(((drasaVo.Draft)form._tree.getDraft(folder.Children[0])).Layers[0]);
                Assert.NotNull(form._tree.getDraft(folder.Children[1]));
                using (MnemoStorageHistoryForm history = new MnemoStorageHistoryForm(form, data))
                {
                    history.read();
                    ksTree versions = (ksTree)typeof(MnemoStorageHistoryForm).GetField("_tree", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(history);
                    Assert.EndsWith("схемы цеха", Assert.Single(versions.Nodes).Text);
                }
            }
            // the mnemo viewer's "Открыть" from the storage
            using (OpenStorageForm open = new OpenStorageForm(data))
            {
                open.fillTree();
                ksTree tree = (ksTree)typeof(OpenStorageForm).GetField("_tree", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(open);
                // With the first draft focused, getFiles must return exactly one file, whose
                // zipped bytes open to the circle drawing.
                tree.FocusedNode = tree.Nodes[0].Children[0];
                MnemoStorageDraftData file = Assert.Single(open.getFiles());
                drasaVo.Draft opened = new drasaVo.Draft();
                opened.Open(Zip.unzip(file.bytes));
                Assert.Single(opened.Layers[0]);
            }
        }

        [Fact]
        public void MnemoStorageServerKeepsDiagramsInAFolderOverUdpAndTcp()
        {
            // history is enabled so that the history window lists the saved version.
            MnemoStorageData udp = new MnemoStorageData { name = "udp", host = "127.0.0.1", dir = _dir + "/mu", udpPort = 3145, udpTransmitPort = 3165, history = true };
            MnemoStorageData tcp = new MnemoStorageData { name = "tcp", host = "127.0.0.1", dir = _dir + "/mt", Protocol = Protocol.Tcp, tcpIP = "127.0.0.1", tcpPort = 3146, history = true };
            foreach (MnemoStorageData server in new[] { udp, tcp })
            {
                // The server form reads the module blob; after each protocol it is freed and
                // MnemoStorages cleared.
                MnemoStorageServerForm form = new MnemoStorageServerForm(module(server));
                try { mnemoStorageKeepsDiagrams(server); }
                finally { form.Free(); MnemoStorages.Instance.Clear(); }
            }
        }

        [Fact]
        public void MnemoStorageKeepsDiagramsInPostgreSql()
        {
            MnemoStorageData data = new MnemoStorageData { name = "sql", Format = ArchiveFormat.Sql, server = SqlServer.PostgreSql, history = true, dbName = "weldemex_mnemo",
                connectionString = Environment.GetEnvironmentVariable("WELDEMEX_PG") ?? "Host=127.0.0.1;Username=weldemex;Password=weldemex;Database=weldemex" };
            // The database is dropped before the test and in finally, so the history holds only
            // this test's version.
            IMnemoStorage storage = MnemoStorages.Instance.getStorage(data);
            if (storage.dbExists()) storage.dropDB();
            try { mnemoStorageKeepsDiagrams(data); }
            finally { storage = MnemoStorages.Instance.getStorage(data); if (storage.dbExists()) storage.dropDB(); MnemoStorages.Instance.Clear(); }
        }

        [Fact]
        public void HistoryOfAProjectOnAStorageServerDiffsOpensAndRollsBack()
        {
            ProjectStorageData tcp = new ProjectStorageData { name = "tcp", dir = Path.Combine(_dir, "h"), Protocol = Protocol.Tcp, tcpIP = "127.0.0.1", tcpPort = 16163 };
            ProjectStorageServer server = new ProjectStorageServer(module(tcp));
            try
            {
                using (ModulesConfigForm form = new ModulesConfigForm())
                {
                    form._settings.enabled = true;
                    ComputerData computer = new ComputerData { id = 1 };
                    ksNode host = computer.createNode(form.Tree.Nodes);
                    // The host, computer name and storage host are all the loopback address, so
                    // the configurator's saves reach this server.
                    host.Text = computer.name = computer.host = tcp.host = "127.0.0.1";
                    tcp.createNode(host.Children);
                    ConfigWriter.Instance.User = "оператор";
                    // Two saves by "оператор": first holds the computer's config after the first
                    // save, before prim is changed for the second.
                    ConfigWriter.Instance.save("", "первая");
                    byte[] first = computer.config;
                    computer.prim = "цех 2";
                    ConfigWriter.Instance.save("", "вторая");
                    IProjectStorage storage = Storages.Instance.getStorage(0);

                    HistoryForm history = new HistoryForm(form, storage);
                    history.read(storage.getHistory());
                    ksTree tree = (ksTree)typeof(HistoryForm).GetField("_tree", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(history);
                    // Node 1 is the second version; its text from '(' on is the user in
                    // parentheses, a newline, then the comment.
                    Assert.Equal("(оператор)\nвторая", tree.Nodes[1].Text.Substring(tree.Nodes[1].Text.IndexOf('(')));
                    tree.Nodes[1].Expand(false);
                    Assert.Equal("Комментарии", Assert.Single(tree.Nodes[1].Children).Text);
                    // Opening node 0, the first version, rebuilds a configuration whose prim is
                    // still empty.
                    using (ModulesConfigForm opened = (ModulesConfigForm)call(history, "getForm", tree.Nodes[0]))
                        Assert.Equal("", ((ComputerData)opened.Tree.Nodes[0].Data).prim);

                    // rollback as the history window does it; the server program has no configurator of its own
                    ConfigWriter.Instance.ModulesForm = null;
                    // Deleting the second version leaves one entry, and host 1's stored config
                    // unzips to the first save's.
                    storage.deleteHistory(2);
                    Assert.Single(storage.getHistory().history);
                    Assert.Equal(Zip.unzip(first), Zip.unzip(storage.getHostConfig(1)));
                    history.Dispose();
                }
            }
            finally { server.Dispose(); }
        }
    }
}

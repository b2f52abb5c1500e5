/*
 * Runs three modules end to end over loopback. RetranslatorForm passes compressed packets on to a
 * route and answers a sync request from its stored values. ArchivatorForm writes incoming values
 * into PostgreSQL or MariaDB tables that SqlArchive reads back. The trend viewer's ArchiveUnit
 * loads a folder archive written by FileArchivatorController. Each module is configured through
 * the binary blob its form reads, and waits resend until a condition holds, because early packets
 * can go out before a module's socket is open.
 */
using System;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using weldeMex;
using weldeMex.Archivator;
using weldeMex.Device;
using weldeMex.GraphicsViewer;
using weldeMex.KS;
using Xunit;

namespace weldeMex.Tests
{
    /// <summary>
    /// Retranslator, SQL archivator and the trend viewer's ArchiveUnit. The SQL test needs
    /// PostgreSQL and MariaDB on 127.0.0.1 as .ci/databases starts them (connection strings from
    /// WELDEMEX_PG / WELDEMEX_MYSQL, defaults below); it keeps to schema / database modules_test.
    /// </summary>
    public class ModulesTests
    {
        const ushort INT_ID = (7 << 12) | 1, DOUBLE_ID = (11 << 12) | 2;

        /// <summary>
        /// Uncompressed packet: a leading byte 5, device 3, a tag count of 2, then for each tag its
        /// id, value, quality 192 and time as DateTime.ToBinary.
        /// </summary>
        static byte[] packet(int i, double d, DateTime time)
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter w = new BinaryWriter(ms);
            w.Write((byte)5); w.Write((byte)3); w.Write((ushort)2);
            w.Write(INT_ID); w.Write(i); w.Write((ushort)192); w.Write(time.ToBinary());
            w.Write(DOUBLE_ID); w.Write(d); w.Write((ushort)192); w.Write(time.ToBinary());
            return ms.ToArray();
        }

        static byte[] receive(UdpClient client)
        {
            IPEndPoint p = null;
            // Returns null when the socket's ReceiveTimeout expires, so the polling loops can
            // resend and try again.
            try { return Zip.unzip(client.Receive(ref p)); }
            catch (SocketException) { return null; }
        }

        [Fact]
        public void RetranslatorPassesPacketsOnAndAnswersSyncRequest()
        {
            // Four free ports: packet input, route destination, sync request input, and the reply
            // socket that the request names.
            ushort inPort = Poll.FreePort(), routePort = Poll.FreePort(), requestPort = Poll.FreePort(), replyPort = Poll.FreePort();
            RetranslatorData config = new RetranslatorData { inUdpPort = inPort, portClientIn = requestPort, syncClientsAllowed = true };
            config.routes.Add(new RouteItem { ip = "127.0.0.1", port = routePort });
            MemoryStream ms = new MemoryStream();
            BinaryWriter w = new BinaryWriter(ms);
            // The blob is the version, then the module configuration, then a trailing zero.
            w.Write("1.0"); config.write(w); w.Write(0);

            // Reads from a fresh stream over a copy of the bytes, positioned at the start.
            RetranslatorForm form = new RetranslatorForm(new BinaryReader(new MemoryStream(ms.ToArray())));
            using (UdpClient route = new UdpClient(new IPEndPoint(IPAddress.Loopback, routePort)) { Client = { ReceiveTimeout = 3000 } })
            using (UdpClient reply = new UdpClient(new IPEndPoint(IPAddress.Loopback, replyPort)) { Client = { ReceiveTimeout = 1000 } })
            using (UdpClient sender = new UdpClient())
            try
            {
                DateTime time = new DateTime(2026, 3, 1, 10, 0, 0, DateTimeKind.Local);
                byte[] data = packet(42, 2.5, time), got = null;
                byte[] zipped = Zip.zip(data);
                Assert.True(Poll.Until(() => { sender.Send(zipped, zipped.Length, "127.0.0.1", inPort); return (got = receive(route)) != null; }));
                // Packets are forwarded unchanged: the route's unzipped datagram equals the
                // original bytes.
                Assert.Equal(data, got);

                ms = new MemoryStream();
                w = new BinaryWriter(ms);
                // The request carries byte 2, the reply address and port and a ushort 0, then byte
                // 1, device 3, a count of 2 and the two ids asked for.
                w.Write((byte)2); w.Write("127.0.0.1"); w.Write(replyPort); w.Write((ushort)0);
                w.Write((byte)1); w.Write((byte)3); w.Write((ushort)2); w.Write(INT_ID); w.Write(DOUBLE_ID);
                byte[] request = Zip.zip(ms.ToArray());
                // the values are stored by another thread after the packet is passed on
                OpcDevice device = null;
                byte[] answer = null;
                Assert.True(Poll.Until(() =>
                {
                    sender.Send(request, request.Length, "127.0.0.1", requestPort);
                    if ((answer = receive(reply)) == null) return false;
                    device = new OpcDevice();
                    device.Store(answer);
                    // Keeps asking until the answer holds the double, because storing happens
                    // after forwarding.
                    return device.GetValue(DOUBLE_ID) != null;
                }));
                // The answer's second byte is the device id.
                Assert.Equal(3, answer[1]);
                Assert.Equal(42, device.GetValue(INT_ID));
                Assert.Equal(2.5, device.GetValue(DOUBLE_ID));
                // The stored timestamp is the packet's own time, not the arrival time.
                Assert.Equal(time, device.GetTime(DOUBLE_ID));
            }
            finally { form.Free(); }
        }

        /// <summary>
        /// Each case takes its connection string from the environment variable and falls back to
        /// the inline default.
        /// </summary>
        [Theory]
        [InlineData(SqlServer.PostgreSql, "WELDEMEX_PG", "Host=127.0.0.1;Port=5432;Username=weldemex;Password=weldemex;Database=weldemex;Search Path=modules_test")]
        [InlineData(SqlServer.MySql, "WELDEMEX_MYSQL", "Server=127.0.0.1;Port=3306;Uid=weldemex;Pwd=weldemex;SslMode=None")]
        public void SqlArchivatorWritesChangedValuesThatSqlArchiveReadsBack(SqlServer server, string env, string defaultConnection)
        {
            ArchivatorData config = new ArchivatorData
            {
                Format = ArchiveFormat.Sql, server = server, dbName = "modules_test",
                connectionString = Environment.GetEnvironmentVariable(env) ?? defaultConnection,
                InProtocol = Protocol.Udp, inUdpPort = Poll.FreePort(), inTcpIP = "", dir = "", tcpIP = "",
                isCurrentValuesServer = true, active = true
            };
            // Test runs on the same machine share the servers' tables: one at a time.
            using (FileStream sqlLock = lockFile(Path.Combine(Path.GetTempPath(), "weldemex-sql-tests.lock")))
                archivateAndRead(config);
        }

        /// <summary>
        /// Locks the first byte of a shared file, retrying every 100 ms for about 120 s before the
        /// IOException escapes. The lock lasts until the caller disposes the stream.
        /// </summary>
        static FileStream lockFile(string path)
        {
            FileStream file = new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);
            for (int i = 0; ; i++)
            {
                try { file.Lock(0, 1); return file; }
                catch (IOException) when (i < 1200) { Thread.Sleep(100); }
            }
        }

        static void archivateAndRead(ArchivatorData config)
        {
            // Noon yesterday, which is the time of the row that prepare inserts.
            DateTime yesterday = DateTime.Today.AddDays(-1).AddHours(12);
            prepare(config, yesterday);

            MemoryStream ms = new MemoryStream();
            BinaryWriter w = new BinaryWriter(ms);
            w.Write("1.0"); config.write(w);
            w.Write(2);
            // Two archived tags for device 3, each written field by field as the archivator reads
            // it and ending with its table name.
            foreach (ushort id in new[] { INT_ID, DOUBLE_ID })
            {
                w.Write((byte)3); w.Write(id); w.Write(true); w.Write(false); w.Write(""); w.Write(""); w.Write("");
                w.Write(DateTime.MinValue.ToBinary()); w.Write(DateTime.MinValue.ToBinary());
                w.Write(0.0); w.Write(false); w.Write(0); w.Write(id == INT_ID ? "mt_int" : "mt_double");
            }

            // t1 and t2 fall in today's table, one second apart.
            DateTime t1 = DateTime.Today.AddSeconds(1), t2 = t1.AddSeconds(1);
            ArchivatorForm form = ArchivatorForm.Create(ms.ToArray());
            SqlArchive archive = new SqlArchive(config);
            try
            {
                // The day before today was moved to archive_history at start, so today's table
                // holds only the new rows.
                sendUntil(config, packet(42, 2.5, t1), () => rows(archive, "mt_double") == 1 && rows(archive, "mt_int") == 1);
                sendUntil(config, packet(43, 3.5, t2), () => rows(archive, "mt_int") == 2);
                // The prepared row from yesterday reads back with device 3, INT_ID, value 41 and
                // yesterday's noon.
                Item past = archive.getTable("mt_int", yesterday)[0];
                Assert.Equal(new object[] { (byte)3, INT_ID, 41, yesterday }, new object[] { past.device, past.id, past.measure.value, past.measure.time });
                Item[] ints = archive.getTable("mt_int", DateTime.Now);
                Item[] doubles = archive.getTable("mt_double", DateTime.Now);
                Assert.Equal(new object[] { 42, 43 }, new object[] { Convert.ToInt32(ints[0].measure.value), Convert.ToInt32(ints[1].measure.value) });
                Assert.Equal(3.5, Convert.ToDouble(doubles[1].measure.value));
                Assert.Equal(new[] { t1, t2 }, new[] { doubles[0].measure.time, doubles[1].measure.time });
                Assert.Equal(192, ints[1].measure.quality);
                // Gives the archiver time to update the current values before getCurrents.
                Thread.Sleep(1500);
                Item current = Array.Find(archive.getCurrents(), i => i.id == DOUBLE_ID);
                Assert.Equal(3, current.device);
                Assert.Equal(3.5, Convert.ToDouble(current.measure.value));
                // There is exactly one work session, because prepare dropped the earlier sessions.
                Assert.Single(archive.getWorkSessions());
            }
            finally
            {
                form.Free();
                archive.Dispose();
            }
        }

        /// <summary>
        /// Drops what an earlier run left and creates the archive table mt_int with a row of the
        /// day before, as a running archiver would have left it.
        /// </summary>
        static void prepare(ArchivatorData config, DateTime yesterday)
        {
            using (DbConnection connection = kSql.CreateConnection(config.server))
            {
                connection.ConnectionString = config.connectionString;
                connection.Open();
                DbCommand command = connection.CreateCommand();
                // MariaDB drops the whole database. PostgreSQL keeps the schema and drops each
                // table the archiver uses, with unqualified names resolved through the
                // connection's search path.
                string[] sql = config.server == SqlServer.MySql
                    ? new[] { "DROP DATABASE IF EXISTS modules_test" }
                    : new[] { "CREATE SCHEMA IF NOT EXISTS modules_test" }.Concat(new[] { "sessions", "currents_INT", "currents_BIGINT", "currents_FLOAT", "currents_VARCHAR", "currents_DATETIME", "archive_history", "mt_int", "mt_double" }
                        .Select(t => "DROP TABLE IF EXISTS " + t)).ToArray();
                foreach (string s in sql) { command.CommandText = s; command.ExecuteNonQuery(); }
                if (config.server == SqlServer.MySql)
                {
                    command.CommandText = "CREATE DATABASE modules_test";
                    command.ExecuteNonQuery();
                    command.CommandText = "USE modules_test";
                    command.ExecuteNonQuery();
                }
                // The ttime column uses the server-specific date/time type name.
                command.CommandText = string.Format("CREATE TABLE mt_int (id INT, quality INT, ttime {0}, vvalue INT)", kSql.DateTimeTypeName(config.server));
                command.ExecuteNonQuery();
                command.CommandText = "INSERT INTO mt_int VALUES (@id, 192, @t, 41)";
                // INT_ID is passed as int to match the INT column.
                command.Parameters.Add(kSql.createParameter(connection, "@id", (int)INT_ID));
                command.Parameters.Add(kSql.createParameter(connection, "@t", yesterday));
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Row count of today's table, or -1 while the connection, database or table is not ready,
        /// so sendUntil keeps polling.
        /// </summary>
        static int rows(SqlArchive archive, string table)
        {
            try
            {
                archive.Connect();
                archive.dbExists();
                return archive.getTable(table, DateTime.Now).Length;
            }
            catch { return -1; }
        }

        /// <summary>
        /// Resends every 500 ms up to 40 times (about 20 s) and returns as soon as done holds.
        /// Otherwise it asserts once more with a message.
        /// </summary>
        static void sendUntil(ArchivatorData config, byte[] data, Func<bool> done)
        {
            byte[] zipped = Zip.zip(data);
            using (UdpClient sender = new UdpClient())
                for (int i = 0; i < 40; i++)
                {
                    sender.Send(zipped, zipped.Length, "127.0.0.1", config.inUdpPort);
                    Thread.Sleep(500);
                    if (done()) return;
                }
            Assert.True(done(), "archive not written");
        }

        [Fact]
        public void ArchiveUnitLoadsTodayFromFolderArchiveAndThenOnlyNewRecords()
        {
            string dir = Path.Combine(Path.GetTempPath(), "wm-archive-" + Guid.NewGuid().ToString("N"));
            FileArchivatorController controller = new FileArchivatorController(dir);
            Directory.CreateDirectory(dir);
            // Prepares today's archive for the file mt.dat, records a session started today, and
            // saves one record at t.
            controller.checkCurrentTime(new[] { "mt.dat" });
            new FileWorkSessions(controller.getSessionFileName(), controller.getLastDir()).writeSessionStart(DateTime.Today);
            DateTime t = DateTime.Today.AddSeconds(1);
            controller.saveItems(new[] { new ArchivatorItem { item = new Item(3, INT_ID, 42, 192, t) } }, "mt.dat");

            // Trend viewer config: one folder archive, device 3 holding the tag archived in table "mt".
            MemoryStream ms = new MemoryStream();
            BinaryWriter w = new BinaryWriter(ms);
            w.Write("1.0");
            GraphicsViewerData viewer = new GraphicsViewerData();
            viewer.Arhives.Add("Архив");
            viewer.write(w);
            // The folder archive whose name matches the entry in viewer.Arhives.
            new ArchivatorData { name = "Архив", Format = ArchiveFormat.File, Access = ArchiveAccess.File, dir = dir, inTcpIP = "", tcpIP = "" }.write(w);
            w.Write(1);
            // Device "Прибор" with id 3 and one tag, followed by the tag's name, its item data and
            // archive info pointing to table mt.
            w.Write("Прибор"); w.Write(8); w.Write((byte)3); w.Write(1);
            w.Write("Тег"); w.Write(0);
            new IntItemData { name = "Тег", id = INT_ID }.write(w);
            new ArchiveInfo { table = "mt", doArhiv = true }.Write(w);

            using (MainForm form = new MainForm(new BinaryReader(new MemoryStream(ms.ToArray()))))
            {
                ArchiveUnit unit = form._units[0];
                // The tag node under the device node.
                ksNode node = unit.tree.Nodes.First.FirstChild;
                unit.Activate();
                Assert.True(unit.IsActivated);
                // A 36-hour window covers t, the first second of today.
                unit.checkAndLoad(node, DateTime.Now.AddHours(-36), DateTime.Now);
                ItemMeasures measures = unit.getMeasures(3, INT_ID);
                Assert.Equal(42, Convert.ToInt32(measures.getDay(t)[0].value));

                // A record one minute later is added to the same file.
                controller.saveItems(new[] { new ArchivatorItem { item = new Item(3, INT_ID, 43, 192, t.AddMinutes(1)) } }, "mt.dat");
                unit.checkAndLoad(node, DateTime.Now.AddHours(-1), DateTime.Now);
                // After the one-hour load the day holds 42 and 43 in time order, each once.
                Assert.Equal(new[] { 42, 43 }, measures.getDay(t).ConvertAll(m => Convert.ToInt32(m.value)).ToArray());
                // No page is left in the loading state after the loads.
                Assert.False(form.ActivePage._isLoading);
            }
            Directory.Delete(dir, true);
        }
    }
}

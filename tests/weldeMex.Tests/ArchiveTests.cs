/*
 * Starts the file archiver from config bytes built here, feeds it zipped OPC packets of device 3
 * over loopback UDP, and checks what lands in a temporary archive folder by reading it back
 * through FileArchivatorController or an archive client. Each test makes its folder with tempDir,
 * starts the form with start, pushes values with send and pumps the message loop with wait, then
 * frees the form in finally. UDP packets can be lost or arrive before the archiver listens, so
 * send repeats a packet until a chosen table shows the expected value; that table serves as the
 * marker that the packet was handled.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using weldeMex.Archivator;
using weldeMex.Device;
using weldeMex.KS;
using Xunit;

namespace weldeMex.Tests
{
    /// <summary>User condition loaded by the archiver from this assembly: only even values are archived.</summary>
    public class EvenValues : IArchivateCheck
    {
        /// <summary>
        /// The archiver calls this for a tag whose config names this assembly, namespace and class;
        /// for the values 1, 2 and 3 only 2 passes, which is what the "cond" table of
        /// ArchivingRulesWriteOnlyTheValuesThatPass expects.
        /// </summary>
        public bool IsToArchivate(byte deviceID, ushort itemID, Item lastStoredValue, Item newValue)
        {
            return Convert.ToInt64(newValue.measure.value) % 2 == 0;
        }
    }

    /// <summary>
    /// The file archiver (module 13) started from its config bytes, fed by OPC packets on free loopback
    /// UDP ports, writing into a temp folder.
    /// </summary>
    public class ArchiveTests
    {
        /// <summary>
        /// Tag ids of the tests, differing in their high four bits (11 for D and P, 7 for the
        /// rest); send passes each id to OpcDevice.GetTypeIndex to choose how its value is written,
        /// and the tests send doubles under the ids with 11 there and integers under those with 7.
        /// </summary>
        const ushort D = 11 << 12 | 1, P = 11 << 12 | 2, I = 7 << 12 | 3, F = 7 << 12 | 4, W = 7 << 12 | 5, C = 7 << 12 | 6, S = 7 << 12 | 7;
        /// <summary>
        /// Noon of the previous day lies well inside that calendar day, so the seeded record's
        /// year/month/day folder and the later lookups by this date name the same day.
        /// </summary>
        static readonly DateTime yesterday = DateTime.Today.AddDays(-1).AddHours(12);

        static string tempDir(bool seed = true)
        {
            // A GUID-named folder keeps each test's archive apart; with seed false the folder is
            // not even created, so the archiver has to make it.
            string dir = Path.Combine(Path.GetTempPath(), "archive-" + Guid.NewGuid().ToString("N"));
            if (!seed) return dir;
            // A record of the day before, left unpacked as at a day change when the program stopped.
            string day = Path.Combine(dir, yesterday.Year.ToString(), yesterday.Month.ToString(), yesterday.Day.ToString());
            Directory.CreateDirectory(day);
            // The one record is device 3, tag D, value 7.5, quality 192 at yesterday; the first
            // test expects this d.dat to be gone afterwards while the record stays readable for
            // that date.
            using (BinaryWriter w = new BinaryWriter(File.Create(Path.Combine(day, "d.dat"))))
                new Item(3, D, 7.5, 192, yesterday).write(w);
            return dir;
        }

        /// <summary>Config bytes as ConfigWriter.writeArchive writes them; items: id, table, aperture, percent, period, finish, condition.</summary>
        static ArchivatorForm start(ArchivatorData config, params object[][] items)
        {
            // Every test runs the file format with the current values server on, whatever the
            // passed config says.
            config.Format = ArchiveFormat.File;
            config.isCurrentValuesServer = true;
            MemoryStream ms = new MemoryStream();
            BinaryWriter w = new BinaryWriter(ms);
            // The layout must match what ArchivatorForm.Create reads: version string, the archiver
            // data, the item count, then per item device 3, id, a true flag, the condition flag
            // with its assembly, namespace and class names (empty when off), start and finish
            // times, aperture, percent flag, period and table name.
            w.Write("1.0"); config.write(w);
            w.Write(items.Length);
            foreach (object[] i in items)
            {
                // Item rows hold id, table, aperture, percent, period, finish, condition in that
                // order; missing tail entries give 0.0, false, 0 and DateTime.MinValue, and any
                // seventh entry, whatever its value, turns on the EvenValues condition.
                bool cond = i.Length > 6;
                w.Write((byte)3); w.Write((ushort)i[0]); w.Write(true); w.Write(cond);
                w.Write(cond ? "weldeMex.Tests.dll" : ""); w.Write(cond ? "weldeMex.Tests" : ""); w.Write(cond ? "EvenValues" : "");
                w.Write(DateTime.MinValue.ToBinary()); w.Write((i.Length > 5 ? (DateTime)i[5] : DateTime.MinValue).ToBinary());
                w.Write(i.Length > 2 ? (double)i[2] : 0.0); w.Write(i.Length > 3 && (bool)i[3]); w.Write(i.Length > 4 ? (int)i[4] : 0);
                w.Write((string)i[1]);
            }
            return ArchivatorForm.Create(ms.ToArray());
        }

        /// <summary>Sends one OPC packet of device 3 (ids with values) until the sentinel table shows the sentinel value.</summary>
        static void send(ushort port, string dir, string sentinel, object value, params object[] idValues)
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter w = new BinaryWriter(ms);
            // Header is kind 5, device 3, then the count of id/value pairs, so idValues must hold
            // an even number of entries.
            w.Write((byte)5); w.Write((byte)3); w.Write((ushort)(idValues.Length / 2));
            for (int i = 0; i < idValues.Length; i += 2)
            {
                ushort id = (ushort)idValues[i];
                w.Write(id);
                OpcDevice.writeValue(w, idValues[i + 1], OpcDevice.GetTypeIndex(id));
                // Every value goes out with quality 192 and the sending time.
                w.Write((ushort)192); w.Write(DateTime.Now.ToBinary());
            }
            byte[] zipped = Zip.zip(ms.ToArray());
            // Up to 40 tries 500 ms apart, about 20 seconds, stopping as soon as the sentinel
            // table holds the value; the assert after the loop fails the test if it never did.
            using (UdpClient sender = new UdpClient())
                for (int n = 0; n < 40 && !values(dir, sentinel).Contains(value); n++)
                {
                    sender.Send(zipped, zipped.Length, "127.0.0.1", port);
                    wait(500);
                }
            Assert.Contains(value, values(dir, sentinel));
        }

        static object[] values(string dir, string table)
        {
            // Reads today's table from disk; a table not written yet comes back null and becomes
            // an empty array.
            Item[] items = new FileArchivatorController(dir).getTable(table, DateTime.Now);
            return items == null ? new object[0] : items.Select(i => i.measure.value).ToArray();
        }

        static void wait(int ms)
        {
            // Pumps the message loop while waiting so the form's work on the UI thread keeps
            // running; a plain Sleep would block the loop for the whole wait.
            for (DateTime end = DateTime.Now.AddMilliseconds(ms); DateTime.Now < end; Thread.Sleep(20))
                Application.DoEvents();
        }

        [Fact]
        public void FileArchiveWritesTodaySessionsAndCurrentsAndPacksThePastDay()
        {
            string dir = tempDir();
            ushort port = Poll.FreePort();
            ArchivatorForm form = start(new ArchivatorData { dir = dir, inUdpPort = port },
                new object[] { D, "d" }, new object[] { I, "never" });
            FileArchivatorController archive = new FileArchivatorController(dir);
            try
            {
                // The "never" tag gets no packet, so the currents hold only D.
                send(port, dir, "d", 2.5, D, 2.5);
                wait(1500);
                Assert.Equal(new object[] { 2.5 }, values(dir, "d"));
                // The seeded record is still found by yesterday's date after its d.dat is gone, so
                // the past day was packed when the archiver started.
                Item past = archive.getTable("d", yesterday).Single();
                Assert.Equal(new object[] { D, 7.5, yesterday }, new object[] { past.id, past.measure.value, past.measure.time });
                Assert.False(File.Exists(Path.Combine(dir, yesterday.Year.ToString(), yesterday.Month.ToString(), yesterday.Day.ToString(), "d.dat")));
                Item current = archive.getCurrents().Single();
                Assert.Equal(new object[] { (byte)3, D, 2.5 }, new object[] { current.device, current.id, current.measure.value });
                // DateTime.MaxValue as the end marks the session as still open; after Free it is
                // closed, as the check after finally shows.
                Assert.Equal(DateTime.MaxValue, archive.getWorkSessions().Single().max);
            }
            finally { form.Free(); }
            Assert.NotEqual(DateTime.MaxValue, archive.getWorkSessions().Single().max);
        }

        [Fact]
        public void ArchivingRulesWriteOnlyTheValuesThatPass()
        {
            string dir = tempDir();
            ushort port = Poll.FreePort();
            ArchivatorForm form = start(new ArchivatorData { dir = dir, inUdpPort = port },
                new object[] { D, "abs", 1.0, false }, new object[] { P, "pct", 10.0, true }, new object[] { I, "eq" },
                new object[] { F, "per", 0.0, false, 1 }, new object[] { W, "win", 0.0, false, 0, DateTime.Now.AddHours(-1) },
                new object[] { C, "cond", 0.0, false, 0, DateTime.MinValue, true }, new object[] { S, "s" });
            try
            {
                // The sentinel S goes 1, 2, 3 so that each send waits until its own packet is
                // written.
                send(port, dir, "s", 1, D, 10.0, P, 100.0, I, 5, F, 5, W, 1, C, 1, S, 1);
                wait(1500);
                send(port, dir, "s", 2, D, 10.5, P, 105.0, I, 5, F, 5, W, 2, C, 2, S, 2);
                wait(1500);
                send(port, dir, "s", 3, D, 11.5, P, 120.0, I, 6, F, 5, W, 3, C, 3, S, 3);
                wait(1500);
                // Aperture 1.0: 10.5 is 0.5 from the stored 10.0 and is dropped, 11.5 is 1.5 from
                // it and is kept, so the distance is taken from the last stored value, not the
                // last received one.
                Assert.Equal(new object[] { 10.0, 11.5 }, values(dir, "abs"));
                // Percent aperture 10: 105 is 5% from 100 and dropped, 120 is 20% and kept.
                Assert.Equal(new object[] { 100.0, 120.0 }, values(dir, "pct"));
                // With no aperture only the repeated 5 is dropped.
                Assert.Equal(new object[] { 5, 6 }, values(dir, "eq"));
                // Period 1 stores the unchanged 5 on each of the three packets.
                Assert.Equal(new object[] { 5, 5, 5 }, values(dir, "per"));
                // A finish time an hour ago stops all storing for that tag.
                Assert.Empty(values(dir, "win"));
                Assert.Equal(new object[] { 2 }, values(dir, "cond"));
            }
            finally { form.Free(); }
        }

        [Theory]
        [InlineData(Protocol.Udp, (ushort)48203)]
        [InlineData(Protocol.Tcp, (ushort)48205)]
        public void QueryServerAnswersCurrentsSessionsDayTablesAndExistence(Protocol protocol, ushort port)
        {
            string dir = tempDir(false); // first start: the archive folder does not exist yet
            // The archiver's query server listens one port above its packet port, for either
            // protocol.
            ushort server = (ushort)(port + 1);
            ArchivatorForm form = start(new ArchivatorData
            {
                dir = dir, inUdpPort = port, Access = ArchiveAccess.Client, Protocol = protocol,
                udpPort = server, tcpPort = server, tcpIP = "127.0.0.1"
            }, new object[] { D, "d" });
            IArchive client;
            if (protocol == Protocol.Tcp)
                client = new ArchiveTcpClient("127.0.0.1", server);
            else
            {
                // As ArchiveUnit does: the client listens for the replies on its own port.
                ArchiveUdpClient udp = new ArchiveUdpClient("127.0.0.1", server, "127.0.0.1", 48209) { Timeout = 5 };
                udp.Run();
                client = udp;
            }
            try
            {
                send(port, dir, "d", 2.5, D, 2.5);
                wait(1500);
                // Queries go through IArchive, so both protocols are checked by the same asserts.
                Assert.True(client.dbExists());
                Assert.Equal(DateTime.MaxValue, client.getWorkSessions().Single().max);
                Assert.Equal(2.5, client.getCurrents().Single().measure.value);
                Assert.Equal(2.5, client.getTable("d", DateTime.Now).Single().measure.value);
            }
            finally
            {
                client.Dispose();
                form.Free();
            }
        }

        [Fact]
        public void DiagnosticsShowArrivedPacketsCurrentValuesAndWrittenTables()
        {
            string dir = tempDir();
            ushort port = Poll.FreePort();
            ArchivatorForm form = start(new ArchivatorData { dir = dir, inUdpPort = port }, new object[] { D, "d" });
            try
            {
                // The menu field is private, so reflection reaches it; clicking every item opens
                // the diagnostic windows.
                ContextMenuStrip menu = (ContextMenuStrip)typeof(ArchivatorForm)
                    .GetField("contextMenuStrip1", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
                foreach (ToolStripItem item in menu.Items)
                    item.PerformClick();
                // The windows are picked by Name among open forms with no owner.
                Form[] analyzers = Application.OpenForms.Cast<Form>().Where(f => f.Owner == null && f.Name.Contains("Anali")).ToArray();
                Assert.Equal(new[] { "ArchivatorAnalizer", "CurrentsAnalizator", "PacketAnalizer" }, analyzers.Select(f => f.Name).OrderBy(n => n));
                foreach (Form f in analyzers)
                    foreach (Control b in f.Controls.Find("startButton", true))
                        ((Button)b).PerformClick();
                // S has no table configured here, yet it arrives with D, so the currents window
                // shows two values under Device_3.
                send(port, dir, "d", 2.5, D, 2.5, S, 0);
                wait(3500);
                // Ordered by name, the trees belong to the archive writer, currents and packet
                // analyzers.
                ksTree[] trees = analyzers.OrderBy(f => f.Name).Select(f => f.Controls.OfType<ksContainer>().Single().Tree).ToArray();
                Assert.StartsWith("d.dat (", trees[0].Nodes[0].Text);
                Assert.Equal(2.5, ((Item)trees[0].Nodes[0].Children[0].Data).measure.value);
                Assert.Equal("Device_3", trees[1].Nodes[0].Text);
                Assert.Equal(2, trees[1].Nodes[0].Children.Cast<ksNode>().Sum(n => n.Children.Count));
                Assert.Equal(2.5, ((Item)trees[2].Nodes[0].Children[0].Data).measure.value);
                foreach (Form f in analyzers) f.Close();
                send(port, dir, "d", 3.5, D, 3.5); // closed while capturing: archiving goes on
            }
            finally { form.Free(); }
        }

        [Fact]
        public void ArchiveThatCannotBeSetUpAtStartIsSetUpOnceItCan()
        {
            string dir = tempDir(false);
            File.WriteAllText(dir, ""); // a file stands where the archive folder goes
            ushort port = Poll.FreePort();
            ArchivatorForm form = start(new ArchivatorData { dir = dir, inUdpPort = port }, new object[] { D, "d" });
            try
            {
                // Gives the archiver time to meet the file in place of its folder before the file
                // goes away.
                wait(2500);
                File.Delete(dir);
                send(port, dir, "d", 2.5, D, 2.5);
                // send only returns once "d" shows 2.5, so by then the archiver has set up the
                // folder after all, and its work session is open.
                Assert.Equal(DateTime.MaxValue, new FileArchivatorController(dir).getWorkSessions().Single().max);
            }
            finally { form.Free(); }
        }
    }
}

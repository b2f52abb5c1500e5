/*
 * Drives the trend viewer's MainForm end to end against archives written in two ways: folder() and
 * writeToday() write archive files directly, while archivate() starts an ArchivatorForm and sends
 * it zipped packets over loopback UDP until the archive holds them. viewer() then builds the
 * viewer from config bytes that name those archives. The tests tick tree nodes, press buttons and
 * send mouse events by reflection through call() and field(), then check loaded measures, scale
 * limits and pixel colours in drawn bitmaps. Modal dialogs are answered by whenShown(), which must
 * be armed before the call that opens the dialog. wait() pumps messages so timers and form events
 * run on the test thread.
 */
using System;
using System.Data.Common;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using weldeMex.Archivator;
using weldeMex.Device;
using weldeMex.GraphicsViewer;
using weldeMex.KS;
using Xunit;

namespace weldeMex.Tests
{
    /// <summary>
    /// The trend viewer (module 20) on archives that the archiver (module 13) filled from OPC packets
    /// sent to loopback UDP ports 483xx. SQL: PostgreSQL schema / MariaDB database trends_test.
    /// </summary>
    public class TrendTests
    {
        /// <summary>
        /// Tag ids: each puts a value in bits 12..15 and a number 1..4 in the low bits, e.g. F = 11
        /// &lt;&lt; 12 | 1 = 45057 (shift binds before or). archivate() sends F as doubles, B as
        /// bools, S as strings and T as DateTimes, passing each id to OpcDevice.GetTypeIndex.
        /// </summary>
        const ushort F = 11 << 12 | 1, B = 0 << 12 | 2, S = 12 << 12 | 3, T = 13 << 12 | 4;
        /// <summary>
        /// The order matters: table() takes the letter at the same index, and archivate() and
        /// viewer() write the tags in this order.
        /// </summary>
        static readonly ushort[] ids = { F, B, S, T };
        /// <summary>
        /// Evaluated once at class load. Four days back keeps folder() records off today, which is
        /// the only day rows() and the today assertions read.
        /// </summary>
        static readonly DateTime past = DateTime.Today.AddDays(-4);

        /// <summary>A folder archive holding a work session 4..3 days ago (100 and 60 on the first day, 50 on the second).</summary>
        static string folder()
        {
            // A new unique folder on each call, so no two archives share files.
            string dir = Path.Combine(Path.GetTempPath(), "trends-" + Guid.NewGuid().ToString("N"));
            FileArchivatorController archive = new FileArchivatorController(dir);
            Directory.CreateDirectory(dir);
            // One session from past + 8 h to past + 44 h, that is from 08:00 on the first day to
            // 20:00 on the next; time outside it is what the first test expects drawn as a session
            // gap.
            File.WriteAllBytes(archive.getSessionFileName(), new WorkSessions(new[] { new Range(past.AddHours(8), past.AddHours(44)) }).ToBytes());
            // Day 1 gets 100 at 10:00 and 60 at 12:00 (10 + 2 * i hours), day 2 gets 50 at 10:00,
            // i.e. past + 34 h, so all three lie inside the session.
            foreach (var day in new[] { new { t = past, v = new[] { 100.0, 60.0 } }, new { t = past.AddDays(1), v = new[] { 50.0 } } })
            {
                MemoryStream ms = new MemoryStream();
                BinaryWriter w = new BinaryWriter(ms);
                for (int i = 0; i < day.v.Length; i++)
                    new Item(3, F, day.v[i], 192, day.t.AddHours(10 + 2 * i)).write(w);
                Directory.CreateDirectory(archive.getPath(day.t));
                // The records go zipped into tr_f.zip in the folder getPath gives for that day,
                // unlike writeToday(), which appends to a plain .dat file.
                File.WriteAllBytes(Path.Combine(archive.getPath(day.t), table(F) + ".zip"), Zip.zip(ms.ToArray()));
            }
            return dir;
        }

        /// <summary>Starts the archiver on its config bytes (ConfigWriter.writeArchive) and sends it 70, 85, 95 with the other tags until all are archived.</summary>
        static ArchivatorForm archivate(ArchivatorData config)
        {
            // Config bytes: a version string, the ArchivatorData, the tag count, then one record
            // per tag in ids order, ending with its table name.
            MemoryStream ms = new MemoryStream();
            BinaryWriter w = new BinaryWriter(ms);
            w.Write("1.0"); config.write(w);
            w.Write(ids.Length);
            foreach (ushort id in ids)
            {
                // Device 3 and the tag id, then fixed fields; the layout is sequential binary, so
                // adding or dropping any Write shifts every later field of this and the following
                // tags.
                w.Write((byte)3); w.Write(id); w.Write(true); w.Write(false); w.Write(""); w.Write(""); w.Write("");
                w.Write(DateTime.MinValue.ToBinary()); w.Write(DateTime.MinValue.ToBinary());
                w.Write(0.0); w.Write(false); w.Write(0); w.Write(table(id));
            }
            // The returned form is freed by the caller's finally block.
            ArchivatorForm form = ArchivatorForm.Create(ms.ToArray());
            wait(1000);     // the session start is written first: values before it are outside every session
            // Reads the same storage the archiver writes, so the send loop below can tell when a
            // value has arrived.
            IArchive reader = config.Format == ArchiveFormat.Sql ? new SqlArchive(config) : (IArchive)new FileArchivatorController(config.dir);
            // n is the number of tr_f rows today should hold after the current value: 1, then 2,
            // then 3.
            int n = 0;
            foreach (double v in new[] { 70.0, 85.0, 95.0 })
            {
                ms = new MemoryStream();
                w = new BinaryWriter(ms);
                // Packet header: byte 5, device 3, then the ushort 4, matching the four tag
                // entries written below.
                w.Write((byte)5); w.Write((byte)3); w.Write((ushort)4);
                // Each packet carries all four tags: F gets v, B gets v > 80 (false, true, true),
                // S gets "s" + v, and T gets today plus v days.
                foreach (object[] iv in new[] { new object[] { F, v }, new object[] { B, v > 80 }, new object[] { S, "s" + v }, new object[] { T, DateTime.Today.AddDays(v) } })
                {
                    w.Write((ushort)iv[0]); OpcDevice.writeValue(w, iv[1], OpcDevice.GetTypeIndex((ushort)iv[0]));
                    // Quality is 0 for 85 and 192 otherwise; later tests expect 85 to be kept and
                    // shown with quality 0, not dropped.
                    w.Write((ushort)(v == 85 ? 0 : 192)); w.Write(DateTime.Now.ToBinary());
                }
                byte[] zipped = Zip.zip(ms.ToArray());
                n++;
                // UDP can lose a datagram, so the same packet is resent every 500 ms, at most 40
                // times (about 20 s), until rows() sees n records. A value that never arrives
                // leaves the assertion below to fail.
                using (UdpClient sender = new UdpClient())
                    for (int i = 0; i < 40 && rows(reader, table(F)) < n; i++)
                    {
                        sender.Send(zipped, zipped.Length, "127.0.0.1", config.inUdpPort);
                        wait(500);
                    }
            }
            // Exactly three, because getTable(…, DateTime.Now) reads today only and the folder's
            // records lie on earlier days.
            Assert.Equal(3, rows(reader, table(F)));
            return form;
        }

        /// <summary>
        /// Maps an id to its table by its place in ids, e.g. S at index 2 gives "tr_s". An id not
        /// in ids gives index -1, and the string indexer throws IndexOutOfRangeException.
        /// </summary>
        static string table(ushort id) { return "tr_" + "fbst"[Array.IndexOf(ids, id)]; }

        /// <summary>
        /// Counts today's records of a table. A missing table (null) or any exception counts as 0,
        /// so polling in archivate() keeps waiting while the archive is still being set up.
        /// </summary>
        static int rows(IArchive archive, string table)
        {
            try
            {
                // Each SQL poll connects and calls dbExists before reading; a failure in either
                // lands in the catch.
                if (archive is SqlArchive) { ((SqlArchive)archive).Connect(); archive.dbExists(); }
                Item[] items = archive.getTable(table, DateTime.Now);
                return items == null ? 0 : items.Length;
            }
            catch { return 0; }
        }

        /// <summary>The viewer's config bytes as ConfigWriter.writeGraphicViewer writes them: device 3 with the four tags in every archive.</summary>
        static MainForm viewer(params ArchivatorData[] archives)
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter w = new BinaryWriter(ms);
            // Version string, then the viewer data listing the archive names, then for each
            // archive its config and one device with its tags.
            w.Write("1.0");
            GraphicsViewerData data = new GraphicsViewerData();
            foreach (ArchivatorData a in archives) data.Arhives.Add(a.name);
            data.write(w);
            foreach (ArchivatorData a in archives)
            {
                a.write(w);
                w.Write(1);
                // One device named "Прибор" on device 3 with 4 + 13 = 17 tags, one more than the
                // 16 channels a page accepts in the first test.
                w.Write("Прибор"); w.Write(8); w.Write((byte)3); w.Write(4 + 13);
                // Only F carries a unit and limits, topPred 80 and topAvar 90, so 85 is above the
                // first limit and 95 above both.
                ItemData[] tags = { new FloatItemData { id = F, uom = "°C", topPred = 80, topAvar = 90 }, new BoolItemData { id = B }, new StringItemData { id = S }, new DateTimeItemData { id = T } };
                for (int i = 0; i < 17; i++)
                {
                    // Tags 4..16 are floats with ids F + i, e.g. tag 4 is F + 4 = 45061.
                    // writeToday() writes F and F + 4, which show as tags 0 and 4.
                    ItemData tag = i < 4 ? tags[i] : new FloatItemData { id = (ushort)(F + i) };
                    // Names run from "Тег 0" to "Тег 16"; tests read them back from the properties
                    // and values dialogs.
                    w.Write("Тег " + i); w.Write(i < 4 ? new[] { 1, 2, 3, 4 }[i] : 1);
                    tag.write(w);
                    // Typed tags keep their own tables, and every extra float shares tr_f with tag
                    // 0.
                    new ArchiveInfo { table = table(i < 4 ? tag.id : F), doArhiv = true }.Write(w);
                }
            }
            // A fixed 1200 x 800 size leaves room for the x positions 300 and 600 that the mouse
            // tests use; Show creates the controls that the handlers invoked by reflection work
            // on.
            MainForm form = new MainForm(new BinaryReader(new MemoryStream(ms.ToArray()))) { Size = new Size(1200, 800) };
            form.Show();
            return form;
        }

        static object call(object o, string method, params object[] args)
        {
            // Finds an instance method of any visibility by name and invokes it. A missing name
            // makes GetMethod return null and Invoke throw NullReferenceException, an overloaded
            // name throws AmbiguousMatchException, and exceptions from the method arrive wrapped
            // in TargetInvocationException.
            return o.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public).Invoke(o, args);
        }

        static T field<T>(object o, string name)
        {
            // Reads an instance field of any visibility and casts it; a missing name gives null
            // from GetField and then a NullReferenceException.
            return (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public).GetValue(o);
        }

        /// <summary>
        /// Child i of the first root node in a unit's tree; unit is the archive tab index and i the
        /// tag index in the order viewer() wrote them.
        /// </summary>
        static ksNode tag(MainForm form, int unit, int i) { return form._units[unit].tree.Nodes.First.Children[i]; }

        static void tick(MainForm form, int unit, int i)
        {
            // Shows the archive's tab first, as a user would before clicking its tree.
            form.tabControl1.SelectedIndex = unit;
            // Invokes the tree's state-icon click handler with a null mouse event. In the first
            // test this ticks every selected node at once.
            call(form, "tree_StateIconClick", form._units[unit].tree, new NodeMouseEventArgs(tag(form, unit, i), null));
        }

        /// <summary>Draws the page's channels; each channel keeps its own picture in Graf._bitmap.</summary>
        static Bitmap draw(GraphicsPanel page)
        {
            // The bitmap takes the time strip's size, the area DrawChannels paints. The tests
            // inspect each Graf._bitmap instead of this picture.
            ksTimeStrip strip = field<ksTimeStrip>(page, "_timeStrip");
            Bitmap b = new Bitmap(strip.Width, strip.Height);
            // The Graphics is disposed after drawing; the Bitmap goes back to the caller
            // undisposed.
            using (Graphics g = Graphics.FromImage(b)) call(page, "DrawChannels", g);
            return b;
        }

        static int count(Bitmap b, Color c)
        {
            int n = 0;
            // Checks every pixel with GetPixel. Only an exact ARGB match counts, so a shade that
            // differs in any channel is not counted.
            for (int x = 0; x < b.Width; x++)
                for (int y = 0; y < b.Height; y++)
                    if (b.GetPixel(x, y).ToArgb() == c.ToArgb()) n++;
            return n;
        }

        /// <summary>Acts on the dialog of type T once it is shown (modal dialogs block the caller).</summary>
        static void whenShown<T>(Action<T> act) where T : Form
        {
            // A WinForms timer ticks only while messages are pumped, here by the modal dialog's
            // own loop or by wait(), so arm it before the call that shows the dialog.
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 200 };
            timer.Tick += delegate
            {
                // Only modal forms count, which excludes the main form; with T = Form, any modal
                // window matches.
                T f = Application.OpenForms.OfType<T>().FirstOrDefault(d => d.Modal);
                if (f == null) return;
                // Disposed before act runs, so one armed timer handles one dialog; if none
                // appears, the timer keeps polling.
                timer.Dispose();
                act(f);
                // Closing the modal form ends its ShowDialog and lets the call that opened it
                // return.
                f.Close();
            };
            timer.Start();
        }

        /// <summary>Appends one record a tag, all with the same time, to today's file of table tr_f (tags 0 and 4 of the viewer); no work sessions.</summary>
        static void writeToday(string dir, double value, DateTime time)
        {
            // The day folder that getPath gives, with a .dat file. FileMode.Append keeps earlier
            // records, so the sixth test sees 70 and then 80.
            string file = Path.Combine(new FileArchivatorController(dir).getPath(time), table(F) + ".dat");
            // A fresh todayArchive() folder has no day folder yet.
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            // Two records with the same value, time and quality 192: one for F and one for F + 4,
            // shown as tags 0 and 4.
            using (BinaryWriter w = new BinaryWriter(File.Open(file, FileMode.Append)))
                foreach (ushort id in new[] { F, (ushort)(F + 4) })
                    new Item(3, id, value, 192, time).write(w);
        }

        /// <summary>A folder archive read as files, holding 70 of tags 0 and 4 written two seconds ago.</summary>
        static ArchivatorData todayArchive()
        {
            // No archiver runs for this archive, so these tests need no UDP port.
            ArchivatorData config = new ArchivatorData { name = "Папка", dir = Path.Combine(Path.GetTempPath(), "trends-" + Guid.NewGuid().ToString("N")), Format = ArchiveFormat.File, Access = ArchiveAccess.File };
            // Two seconds back puts this record before the later one written one second back, and
            // inside the last 40 s that fitRange shows.
            writeToday(config.dir, 70, DateTime.Now.AddSeconds(-2));
            return config;
        }

        static void wait(int ms)
        {
            // Pumps messages every 20 ms until the time has passed, so timers and form events on
            // this thread run while the test waits; Thread.Sleep alone would block them.
            for (DateTime end = DateTime.Now.AddMilliseconds(ms); DateTime.Now < end; Thread.Sleep(20))
                Application.DoEvents();
        }

        static void mouse(GraphicsPanel page, string handler, int x, int y)
        {
            // Left button, one click, no wheel delta, and a null sender.
            call(page, handler, null, new MouseEventArgs(MouseButtons.Left, 1, x, y, 0));
        }

        /// <summary>Runs the call on a thread of its own; one still running after two seconds is aborted and gives false.</summary>
        static bool ends(ThreadStart run)
        {
            // A background thread, so one left running cannot keep the test process alive.
            Thread thread = new Thread(run) { IsBackground = true };
            thread.Start();
            // Join waits up to 2000 ms; true means the call returned in time.
            if (thread.Join(2000)) return true;
            // A call still running, such as a looping Range.exclude or calcVScale, is aborted and
            // gives false, so the assertion fails instead of the run hanging.
            thread.Abort();
            return false;
        }

        /// <summary>
        /// Checks Range arithmetic, then fills one page from two archive tabs up to its 16-channel
        /// limit and looks for each drawing colour of the four tag types.
        /// </summary>
        [Fact]
        public void TickedTagsOfEachArchiveTabAreDrawnWithLimitsFlagsAndSessionGapsUpTo16APage()
        {
            // periods of the session 8..44 h: the ones within a query, and the session less fault periods
            Func<int, int, Range> r = (a, b) => new Range(past.AddHours(a), past.AddHours(b));
            // Prints ranges as hours after past, e.g. r(10, 12) as "10-12".
            Func<Range[], string> hours = rs => string.Join(" ", rs.Select(x => (x.min - past).TotalHours + "-" + (x.max - past).TotalHours));
            Range session = r(8, 44);
            // A two-day query that covers the whole session gives it back whole.
            Assert.Equal("8-44", hours(Range.getRanges(past, past.AddDays(2), new[] { session })));
            Assert.Equal("8-44", hours(Range.exclude(new[] { session }, new Range[0])));
            // A period inside the session splits it: 8-44 less 10-12 gives 8-10 and 12-44.
            Assert.Equal("8-10 12-44", hours(Range.exclude(new[] { session }, new[] { r(10, 12) })));
            Assert.Equal(past.AddHours(8), session.min);
            // A period wholly before the session (0-2) changes nothing.
            Assert.Equal("8-10 12-44", hours(Range.exclude(new[] { session }, new[] { r(0, 2), r(10, 12) })));
            // Periods overlapping both ends trim the session to 10-40.
            Assert.Equal("10-40", hours(Range.exclude(new[] { session }, new[] { r(0, 10), r(40, 50) })));
            string rest = null;
            // A range before the session in the input list must survive untouched while a period
            // is cut from the session, and the call must finish within two seconds.
            Assert.True(ends(() => rest = hours(Range.exclude(new[] { r(0, 2), session }, new[] { r(10, 12) }))));
            Assert.Equal("0-2 8-10 12-44", rest);

            // This archive gets its archiver on port 48301, which writes today's values beside the
            // folder's past days.
            string dir = folder();
            ArchivatorData config = new ArchivatorData { name = "Папка", dir = dir, inUdpPort = 48301, Format = ArchiveFormat.File };
            ArchivatorForm archiver = archivate(config);
            try
            {
                // The second tab's archive has past days only: no archiver, so nothing today.
                using (MainForm form = viewer(config, new ArchivatorData { name = "Второй", dir = folder(), Format = ArchiveFormat.File }))
                {
                    Assert.Equal(new[] { "Папка", "Второй" }, form.tabControl1.TabPages.Cast<TabPage>().Select(p => p.Text));
                    // The float tag gets a FloatGraf; the bool, string and DateTime tags get plain
                    // Graf.
                    for (int i = 0; i < 4; i++) tick(form, 0, i);
                    GraphicsPanel page = form.ActivePage;
                    Assert.Equal(new[] { typeof(FloatGraf), typeof(Graf), typeof(Graf), typeof(Graf) }, page._grafs.Select(g => g.GetType()));
                    // Tags 4..9 become the tree selection; the click below adds all six, bringing
                    // the page to 10.
                    for (int i = 4; i < 10; i++) tag(form, 0, i).Selected = true;
                    tick(form, 0, 4);                                   // ticks the whole selection
                    // Channels of the second archive go on the same page: 10 + 6 = 16.
                    for (int i = 10; i < 16; i++) tick(form, 1, i);
                    Assert.Equal(16, page._grafs.Count);
                    whenShown<Form>(f => { });                          // "Ограничение не больше 16 каналов"
                    // The 17th is refused: the count stays 16 and the node stays unticked (State
                    // 0).
                    tick(form, 1, 16);
                    Assert.Equal(16, page._grafs.Count);
                    Assert.Equal(0, tag(form, 1, 16).State);

                    // Shows the last 40 s, which cover the three archived sends, plus 5 s ahead.
                    call(page, "fitRange", DateTime.Now.AddSeconds(-40), DateTime.Now.AddSeconds(5));
                    draw(page);
                    Bitmap[] pictures = page._grafs.Select(g => g._bitmap).ToArray();
                    // ink is the opaque colour 0, 128, 192 used for curves and steps.
                    Color ink = Color.FromArgb(0, 128, 192);
                    // numeric line, alarm and warning limits, flags: normal, bad quality (85), beyond alarm (95); the gap since the last session
                    foreach (Color c in new[] { ink, Color.Red, Color.Yellow, Color.Lime, Color.Magenta, Color.Brown })
                        Assert.True(count(pictures[0], c) > 0, c.Name);
                    Assert.True(count(pictures[1], ink) > 0);           // steps
                    Assert.True(count(pictures[2], Color.Red) > 0);     // text marks
                    // The DateTime tag is marked in red like the string tag.
                    Assert.True(count(pictures[3], Color.Red) > 0);

                    // A history holding one Fault state at past and nothing after it.
                    page._grafs[0]._item.faultRepairHistory = new ItemHistory { new ItemState { time = past, state = FaultRepairState.Fault } };
                    Assert.True(page._grafs[0].isAtFaultRepairPeriod(DateTime.Now));     // the fault marked 4 days ago lasts
                }
            }
            finally { archiver.Free(); }
        }
    
        /// <summary>
        /// The same check over five ways of reaching an archive. For the two SQL kinds, the kind is
        /// also the name of an environment variable that can hold the connection string.
        /// </summary>
        [Theory]
        [InlineData("folder")]
        [InlineData("tcp")]
        [InlineData("udp")]
        [InlineData("WELDEMEX_PG")]
        [InlineData("WELDEMEX_MYSQL")]
        public void EachKindOfArchiveGivesTheCurveOfTodaysValues(string kind)
        {
            // Each kind gets port 48310 + name length, plus 4 for udp so it differs from tcp:
            // folder 48316, tcp 48313, udp 48317, WELDEMEX_PG 48321, WELDEMEX_MYSQL 48324.
            ArchivatorData config = new ArchivatorData { name = kind, dir = folder(), Format = ArchiveFormat.File, inUdpPort = (ushort)(48310 + kind.Length + (kind == "udp" ? 4 : 0)), host = "127.0.0.1", tcpIP = "127.0.0.1" };
            if (kind == "tcp" || kind == "udp")
            {
                config.Access = ArchiveAccess.Client;
                config.Protocol = kind == "tcp" ? Protocol.Tcp : Protocol.Udp;
                // Client ports derive from the in port: tcp and udp ports at + 10 and outUdpPort
                // at + 20, e.g. 48323 and 48333 for tcp, 48327 and 48337 for udp.
                config.tcpPort = config.udpPort = (ushort)(config.inUdpPort + 10);
                config.outUdpPort = (ushort)(config.inUdpPort + 20);
            }
            else if (kind != "folder")
            {
                // The SQL kinds use a scratch store named trends_test: a schema on PostgreSQL, a
                // database on MariaDB/MySQL.
                bool pg = kind == "WELDEMEX_PG";
                config.Format = ArchiveFormat.Sql;
                config.server = pg ? SqlServer.PostgreSql : SqlServer.MySql;
                config.dbName = "trends_test";
                config.isCurrentValuesServer = true;
                // The environment variable replaces the default local connection. PostgreSQL also
                // gets a Search Path, so unqualified tables resolve in trends_test.
                config.connectionString = (Environment.GetEnvironmentVariable(kind) ?? (pg ? "Host=127.0.0.1;Username=weldemex;Password=weldemex;Database=weldemex" : "Server=127.0.0.1;User ID=weldemex;Password=weldemex;SslMode=None")) + (pg ? ";Search Path=trends_test" : "");
                using (DbConnection connection = kSql.CreateConnection(config.server))
                {
                    connection.ConnectionString = config.connectionString;
                    connection.Open();
                    DbCommand command = connection.CreateCommand();
                    // Dropping and recreating the store empties it on every run, so archivate()
                    // counts only this run's three rows.
                    foreach (string sql in pg ? new[] { "DROP SCHEMA IF EXISTS trends_test CASCADE", "CREATE SCHEMA trends_test" } : new[] { "DROP DATABASE IF EXISTS trends_test", "CREATE DATABASE trends_test" })
                    {
                        command.CommandText = sql;
                        command.ExecuteNonQuery();
                    }
                }
            }
            ArchivatorForm archiver = archivate(config);
            try
            {
                using (MainForm form = viewer(config))
                {
                    tick(form, 0, 0);
                    // Single() fails unless ticking tag 0 made exactly one channel.
                    FloatGraf graf = (FloatGraf)form.ActivePage._grafs.Single();
                    // All three values in send order, including 85 with its quality 0.
                    Assert.Equal(new[] { 70.0, 85.0, 95.0 }, graf._measures.getDay(DateTime.Now).Select(m => Convert.ToDouble(m.value)));
                    call(form.ActivePage, "fitRange", DateTime.Now.AddSeconds(-40), DateTime.Now.AddSeconds(5));
                    draw(form.ActivePage);
                    Assert.True(count(graf._bitmap, Color.FromArgb(0, 128, 192)) > 0);
                }
            }
            finally { archiver.Free(); }
        }
    
        /// <summary>
        /// A day's measure values as doubles, in stored order.
        /// </summary>
        static double[] values(DayMeasures day) { return day.Select(m => Convert.ToDouble(m.value)).ToArray(); }

        /// <summary>
        /// Changes the shown range by dialog, history, box zoom and scale drag. The exact value
        /// arrays at the end show that no day's records were added twice.
        /// </summary>
        [Fact]
        public void IntervalZoomPanBackAndForwardLoadEachDayOnce()
        {
            ArchivatorData config = new ArchivatorData { name = "Папка", dir = folder(), inUdpPort = 48330, Format = ArchiveFormat.File };
            ArchivatorForm archiver = archivate(config);
            try
            {
                using (MainForm form = viewer(config))
                {
                    tick(form, 0, 0);
                    GraphicsPanel page = form.ActivePage;
                    FloatGraf graf = (FloatGraf)page._grafs[0];
                    ksTimeStrip strip = field<ksTimeStrip>(page, "_timeStrip");
                    Assert.Empty(graf._measures.getDay(past.AddHours(10)));   // the last 36 hours are shown
                    // The initial limits come from today's 70, 85 and 95.
                    Assert.Equal(new[] { 70f, 95f }, new[] { graf._min, graf._max });

                    // Armed before the button so the modal RangeDialog gets filled: from past to
                    // 23:00 of the next day, with the same values in both picker pairs.
                    whenShown<RangeDialog>(d =>
                    {
                        d.dateTimePicker1.Value = d.dateTimePicker3.Value = past;
                        d.dateTimePicker2.Value = d.dateTimePicker4.Value = past.AddDays(1).AddHours(23);
                        d.AcceptButton.PerformClick();
                    });
                    // Opens the dialog modally; the call returns once whenShown has accepted and
                    // closed it.
                    call(page, "intervalButton_Click", null, EventArgs.Empty);
                    Assert.Equal(past, strip.LeftSideTime);
                    // Day 1 is now loaded from its zip, and day 2's 50 widens the limits to
                    // 50..100.
                    Assert.Equal(new[] { 100.0, 60.0 }, values(graf._measures.getDay(past.AddHours(10))));
                    Assert.Equal(new[] { 50f, 100f }, new[] { graf._min, graf._max });

                    // Back restores the previous range with its 70..95 limits, and Forward
                    // restores the chosen interval.
                    call(page, "backButton_Click", null, EventArgs.Empty);
                    Assert.Equal(new[] { 70f, 95f }, new[] { graf._min, graf._max });
                    call(page, "forwardButton_Click", null, EventArgs.Empty);
                    Assert.Equal(new[] { 50f, 100f }, new[] { graf._min, graf._max });

                    // a box dragged over 9..13 h of the first day
                    int y = strip.ScaleHeight + 20, x1 = strip.TimeToX(past.AddHours(9)), x2 = strip.TimeToX(past.AddHours(13));
                    // y is 20 px below the time scale, in the channel area, where the drag draws a
                    // zoom box from x1 to x2.
                    mouse(page, "panel_MouseDown", x1, y);
                    mouse(page, "panel_MouseMove", x2, y);
                    mouse(page, "panel_MouseUp", x2, y);
                    // The bounds leave an hour of slack around 9 h and 13 h for pixel rounding.
                    Assert.InRange(strip.LeftSideTime, past.AddHours(8), past.AddHours(9));
                    Assert.InRange(strip.RightSideTime, past.AddHours(12), past.AddHours(14));
                    // The 100 at 10 h lies in the box and sets the top limit.
                    Assert.Equal(100f, graf._max);

                    // the scale dragged to the right shows the time before
                    DateTime left = strip.LeftSideTime;
                    // y = 5 is inside the scale; dragging it 300 px to the right moves the window
                    // earlier.
                    mouse(page, "panel_MouseDown", 300, 5);
                    mouse(page, "panel_MouseMove", 600, 5);
                    mouse(page, "panel_MouseUp", 600, 5);
                    Assert.True(strip.LeftSideTime < left);

                    // Whatever ranges Back returns to, the loaded days must keep exactly their
                    // records.
                    call(page, "backButton_Click", null, EventArgs.Empty);
                    call(page, "backButton_Click", null, EventArgs.Empty);
                    Assert.Equal(new[] { 70.0, 85.0, 95.0 }, values(graf._measures.getDay(DateTime.Now)));
                    Assert.Equal(new[] { 100.0, 60.0 }, values(graf._measures.getDay(past.AddHours(10))));
                }
            }
            finally { archiver.Free(); }
        }

        /// <summary>
        /// Checks the vertical scale of all loaded data and of the visible range, the cursor's
        /// value and time boxes, and the legend dialog.
        /// </summary>
        [Fact]
        public void CursorValuesLegendAndTheScaleOfTheVisibleRangeOrOfAllData()
        {
            ArchivatorData config = new ArchivatorData { name = "Папка", dir = folder(), inUdpPort = 48331, Format = ArchiveFormat.File };
            ArchivatorForm archiver = archivate(config);
            try
            {
                using (MainForm form = viewer(config))
                {
                    tick(form, 0, 0);
                    GraphicsPanel page = form.ActivePage;
                    FloatGraf graf = (FloatGraf)page._grafs[0];
                    ksTimeStrip strip = field<ksTimeStrip>(page, "_timeStrip");
                    // Loads every day from past to now for tag 0, so the all-data scale covers
                    // 50..100.
                    form._units[0].checkAndLoad(tag(form, 0, 0), past, DateTime.Now);
                    draw(page);
                    Assert.InRange(graf._scale.min, 40, 50);            // all data: 50..100
                    Assert.InRange(graf._scale.max, 100, 120);
                    // Checking the button bases the scale on the visible range.
                    field<ToolStripButton>(page, "visibleRangeScaleButton").Checked = true;
                    draw(page);
                    Assert.InRange(graf._scale.min, 60, 70);            // the last 36 hours: 70..95
                    Assert.InRange(graf._scale.max, 95, 110);
                    graf._scale = new GrafScale();                      // a new scale: min above max
                    // calcVScale must finish within two seconds on that inverted scale.
                    Assert.True(ends(graf.calcVScale));
                    Assert.InRange(graf._scale.min, 50, 64);            // 70..95 less and more 10%
                    Assert.InRange(graf._scale.max, 104, 120);

                    call(page, "fitRange", DateTime.Now.AddSeconds(-40), DateTime.Now.AddSeconds(5));
                    DayMeasures today = graf._measures.getDay(DateTime.Now);
                    // x lies midway between today's first two points; top is 30 px below the
                    // scale, inside the channel.
                    int x = (strip.TimeToX(today[0].time) + strip.TimeToX(today[1].time)) / 2, top = strip.ScaleHeight + 30;
                    Bitmap b = new Bitmap(strip.Width, strip.Height);
                    // The move places the cursor before panel_PostPaint draws onto the fresh
                    // bitmap.
                    mouse(page, "panel_MouseMove", x, top + 10);
                    using (Graphics g = Graphics.FromImage(b))
                        call(page, "panel_PostPaint", null, new PaintEventArgs(g, new Rectangle(0, 0, b.Width, b.Height)));
                    Assert.True(count(b.Clone(new Rectangle(x + 4, top, 100, graf._height - 30), b.PixelFormat), Color.Beige) > 100);   // value box
                    Assert.True(count(b.Clone(new Rectangle(x - 30, 4, 60, 24), b.PixelFormat), Color.Beige) > 100);                    // time box

                    bool legend = false;
                    // Armed before the click, since the legend opens modally; the flag shows that
                    // it appeared.
                    whenShown<LegendForm>(f => legend = true);
                    call(page, "legengButton_Click", null, EventArgs.Empty);
                    Assert.True(legend);
                }
            }
            finally { archiver.Free(); }
        }

        /// <summary>
        /// Checks adding and deleting pages with the ticks following the active page, the
        /// properties dialog for a channel, and the list of visible values.
        /// </summary>
        [Fact]
        public void PagesChannelPropertiesAndTheVisibleValuesAsAList()
        {
            ArchivatorData config = new ArchivatorData { name = "Папка", dir = folder(), inUdpPort = 48332, Format = ArchiveFormat.File };
            ArchivatorForm archiver = archivate(config);
            try
            {
                using (MainForm form = viewer(config, new ArchivatorData { name = "Второй", dir = config.dir, Format = ArchiveFormat.File }))
                {
                    tick(form, 0, 0);
                    // Tag 0 of the first archive and tag 1 of the second go on the first page as
                    // channels 0 and 1.
                    tick(form, 1, 1);
                    GraphicsPanel first = form.ActivePage;
                    form.tabControl2.SelectedIndex = form.tabControl2.TabCount - 1;     // "+"
                    // Choosing "+" adds a second page and makes it active.
                    Assert.Equal(2, form._graphics.Count);
                    // Ticks show the active page's channels, so tag 0 is unticked on the new page.
                    Assert.Equal(0, tag(form, 0, 0).State);
                    tick(form, 0, 2);
                    form.tabControl2.SelectedIndex = 1;
                    // Page k sits on tab k + 1, so tab 1 brings back the first page and its ticks.
                    Assert.Equal(new[] { 1, 0 }, new int[] { tag(form, 0, 0).State, tag(form, 0, 2).State });

                    // properties of the channel of the second archive, while the first archive's tab is shown
                    form.tabControl1.SelectedIndex = 0;
                    Graf graf = first._grafs[1];
                    ksTimeStrip strip = field<ksTimeStrip>(first, "_timeStrip");
                    // A right click at x = 300, 20 px into the band below the first channel, picks
                    // channel 1 for the context menu items.
                    call(first, "panel_MouseDown", null, new MouseEventArgs(MouseButtons.Right, 1, 300, strip.ScaleHeight + graf._height + 20, 0));
                    string shown = null;
                    // Reads label1 of the modal properties dialog before whenShown closes it.
                    whenShown<PropertiesForm>(f => shown = field<Label>(f, "label1").Text);
                    call(first, "channelPropertiesItem_Click", null, EventArgs.Empty);
                    Assert.Equal("Тег 1", shown);

                    // Sets the focused channel to 0 by reflection.
                    first.GetType().GetField("_focused", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(first, 0);
                    call(first, "listItem_Click", null, EventArgs.Empty);
                    // The values list is not modal: it is already open in OpenForms when the call
                    // returns.
                    ValuesForm list = Application.OpenForms.OfType<ValuesForm>().Single();
                    Assert.Equal("Тег 0 (3)", list.label1.Text);
                    // After each line's first tab come the quality, a tab and the value; 85
                    // carries quality 0.
                    Assert.Equal(new[] { "192\t70", "0\t85", "192\t95" }, list.textBox1.Lines.Select(l => l.Substring(l.IndexOf('\t') + 1)));
                    list.Close();

                    // Deleting the first page leaves the second one active, with tag 2 ticked.
                    first.deleteTabButton.PerformClick();
                    Assert.Single(form._graphics);
                    Assert.Equal(new[] { 0, 1 }, new int[] { tag(form, 0, 0).State, tag(form, 0, 2).State });
                }
            }
            finally { archiver.Free(); }
        }

        /// <summary>
        /// Checks that tags sharing a table and a time are all loaded, and that reloading today
        /// adds only newer records.
        /// </summary>
        [Fact]
        public void TagsOfOneTableWithOneTimeAreAllLoadedAndTodayAddsOnlyNewerRecords()
        {
            ArchivatorData config = todayArchive();
            using (MainForm form = viewer(config))
            {
                tick(form, 0, 0);
                // Tags 0 and 4 both read tr_f, whose records share one time.
                tick(form, 0, 4);
                // A newer record at one second ago, written after the first loads found 70 at two
                // seconds ago.
                writeToday(config.dir, 80, DateTime.Now.AddSeconds(-1));
                foreach (int i in new[] { 0, 4 })
                    form._units[0].checkAndLoad(tag(form, 0, i), DateTime.Today, DateTime.Now);
                foreach (Graf graf in form.ActivePage._grafs)
                    Assert.Equal(new[] { 70.0, 80.0 }, values(graf._measures.getDay(DateTime.Now)));
            }
        }

        /// <summary>
        /// Checks that deleting a page makes the remaining page active, visible and drawn, first
        /// deleting the newer page and then the older one.
        /// </summary>
        [Fact]
        public void ClosingTheSecondAndThenTheFirstPageShowsTheOtherPageDrawn()
        {
            ArchivatorData config = todayArchive();
            using (MainForm form = viewer(config))
            {
                tick(form, 0, 0);
                GraphicsPanel first = form.ActivePage;
                // close = 1 deletes the newer page and keeps the first; close = 0 then deletes the
                // first page and keeps the page added in this round.
                foreach (int close in new[] { 1, 0 })
                {
                    form.tabControl2.SelectedIndex = form.tabControl2.TabCount - 1;     // "+"
                    tick(form, 0, 4);
                    // _graphics[1 - close] is the page that should remain after the deletion.
                    GraphicsPanel shown = form._graphics[1 - close];
                    // The page to delete sits on tab close + 1.
                    form.tabControl2.SelectedIndex = close + 1;
                    form.ActivePage.deleteTabButton.PerformClick();
                    // The remaining page becomes active and visible, and still draws tag 4's curve
                    // in ink.
                    Assert.Same(shown, form.ActivePage);
                    Assert.True(shown.Visible);
                    call(shown, "fitRange", DateTime.Now.AddSeconds(-40), DateTime.Now.AddSeconds(5));
                    draw(shown);
                    Assert.True(count(shown._grafs[0]._bitmap, Color.FromArgb(0, 128, 192)) > 0);
                }
            }
        }
    }
}

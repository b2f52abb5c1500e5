/*
 * Drives the mnemo viewer end to end. Helpers build diagram files whose parameterized blocks begin
 * with an input header, save them to temp files, and build a MnemoViewer from serialized config
 * bytes. The tests then open documents and feed values over UDP, TCP, archive files or a storage.
 * Until pumps the WinForms message loop while it polls a condition, so the viewer's timers and
 * events run on the test thread. Static state is shared between tests: ClickMacro.Clicks and
 * FaultRepair.Instance._items, which one test sets and then resets to null. Each test uses its own
 * port so viewers from different tests do not receive each other's traffic.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using weldeMex.drasaVo;
using weldeMex.drasaVoViewer;
using weldeMex.ksMnemoView;
using weldeMex.MacroCode;
using weldeMex.ProjectControl;
using Xunit;

namespace weldeMex.Tests
{
    /// <summary>.NET class of a draft event (loaded by NETAssemblyCode from this assembly's file).</summary>
    public class ClickMacro : IOnMouseClick
    {
        /// <summary>
        /// Static so the test can read the count from the instance the viewer creates through
        /// NETAssemblyCode; it is never reset, so the click test's expectation of exactly 1 holds
        /// only once per process.
        /// </summary>
        public static int Clicks;
        /// <summary>
        /// Runs as the draft's mouse-click event and sets the first entity of layer 0 to radius 30,
        /// which in the events test is the "lamp" circle.
        /// </summary>
        public void OnMouseClick(DraftView view, int button, float x, float y)
        {
            Clicks++;
            ((Circle)view.Draft.Layers[0][0]).Radius = 30;
        }
    }

    /// <summary>Mnemo viewer (module 19): diagrams from files, live values, requests, views, print, draft events.</summary>
    public class ViewerTests
    {
        /// <summary>
        /// The parameter strings are built as "(" + TAG + ")", so packets carrying this ID match
        /// the blocks' inputs.
        /// </summary>
        const ushort TAG = 7;              // bool, slot 7 (type 0)
        /// <summary>
        /// The order matches the five colors BoolRect appends: on, off, bad quality, fault, repair.
        /// Tests compare them with ToArgb because Color equality also compares the name, and a
        /// named color never equals an ARGB-built one.
        /// </summary>
        static readonly Color ON = Color.Lime, OFF = Color.Gray, BAD = Color.Magenta, FAULT = Color.Red, REPAIR = Color.Blue;

        static string Temp(string ext)
        {
            // A GUID makes each path unique across calls and runs; with an empty ext the result is
            // used as a directory name.
            return Path.Combine(Path.GetTempPath(), "viewer-" + Guid.NewGuid().ToString("N") + ext);
        }

        static void Input(drasaVo.Properties p, string protocol, string path, string param, Property value)
        {
            // Every indicator's properties start with this eight-property header, and its own
            // settings follow. That is why the second Input in the arg-file test starts at index 8
            // and why the protocol, path and param sit at indices 0, 1 and 2.
            p.Add(new PropertyString { EngName = "INPUT", Value = protocol });
            p.Add(new PropertyString { Value = path });
            p.Add(new PropertyString { Value = param });
            // The value property's type follows the indicator: bool for BoolRect, single for the
            // arrow indicator, string for the dictionary text.
            p.Add(value);
            p.Add(new PropertyInt32 { Value = 192 });
            p.Add(new PropertyDateTime { Value = DateTime.Now });
            p.Add(new PropertyBool());
            p.Add(new PropertyBool());
        }

        /// <summary>An .ocv file: a BoolRect (IndicatorsLibrary) bound to protocol/path/param, 40x20 at (10,10).</summary>
        static ParameterizedBlockSpecification BoolRect(string protocol, string path, string param)
        {
            // After the header come width 40, height 20 and the five colors in the order of the
            // ON..REPAIR field.
            drasaVo.Properties p = new drasaVo.Properties();
            Input(p, protocol, path, param, new PropertyBool());
            p.Add(new PropertySingle { Value = 40 });
            p.Add(new PropertySingle { Value = 20 });
            foreach (Color color in new[] { ON, OFF, BAD, FAULT, REPAIR })
                p.Add(new PropertyColor { Value = color });
            return Spec("BoolRect", p, new ksRectangle());
        }

        static ParameterizedBlockSpecification Spec(string className, drasaVo.Properties p, Entity entity)
        {
            // The spec ID and the bound class share className, so the viewer loads that class from
            // IndicatorsLibrary.dll to drive the block.
            ParameterizedBlockSpecification spec = new ParameterizedBlockSpecification { ID = className, Properties = p };
            spec.Code = new NETAssemblyCode { AssemblyName = "IndicatorsLibrary.dll", NamespaceName = "IndicatorsLibrary", ClassName = className };
            // The single entity becomes the block's child [0], which Fill and the arc assertions
            // read.
            spec.Add(entity);
            return spec;
        }

        static string Save(ParameterizedBlockSpecification spec, Action<Draft, Layer> more, params ParameterizedBlockSpecification[] specs)
        {
            Draft draft = new Draft { Size = new SizeF(100, 60) };
            Layer layer = new Layer { Name = "0" };
            draft.Layers.Add(layer);
            // Null specs are filtered out, so Save(null, more) yields a draft with only what more
            // adds.
            foreach (ParameterizedBlockSpecification s in new[] { spec }.Concat(specs).Where(s => s != null))
            {
                // The spec is registered in draft.Blocks before CreateBlock builds the placed
                // block from it.
                draft.Blocks.Add(s);
                ParameterizedBlock block = (ParameterizedBlock)s.CreateBlock(draft);
                // Blocks are stacked 25 units apart: the first at (10,10), the second at (10,35),
                // because layer.Count grows with each add.
                block.Location = new PointF(10, 10 + 25 * layer.Count);
                layer.Add(block);
            }
            // Runs after the blocks are placed, so anything it adds comes after them in the layer;
            // with no specs the first entity it adds is layer[0][0].
            if (more != null)
                more(draft, layer);
            string file = Temp(".ocv");
            draft.Save(file);
            return file;
        }

        static ToolStripMenuItem Item(MultiDocViewer viewer, string field)
        {
            // Reads a private menu item field of MultiDocViewer by name; a wrong name makes
            // GetField return null and the call throw.
            return (ToolStripMenuItem)typeof(MultiDocViewer).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(viewer);
        }

        /// <summary>Runs action on every open form of type T while a modal dialog is shown.</summary>
        static void WhenShown<T>(Action<T> action) where T : Form
        {
            // A WinForms timer ticks through the message loop, so it still fires while a modal
            // dialog runs its own loop, which blocks the test's next line.
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += (sender, e) =>
            {
                // Mono без принтера CUPS показывает поверх просмотра "No printers are installed."
                foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToArray())
                    box.Close();
                // Only a visible form counts, so a form of T that exists but is not yet shown is
                // skipped until a later tick.
                T form = Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible);
                if (form != null)
                {
                    // The timer is disposed before the action so it cannot fire again, and the
                    // action may start another WhenShown, as the multi-page preview test does.
                    timer.Dispose();
                    action(form);
                }
            };
            timer.Start();
        }

        /// <summary>The viewer built from its module config bytes (as Configurator.createForm(bytes, 19) does).</summary>
        static MnemoViewer Viewer(MnemoViewerData config, params NodeData[] tail)
        {
            // Forced to 1 for every viewer, whatever the caller's config says.
            config.refreshInterval = 1;
            MemoryStream ms = new MemoryStream();
            BinaryWriter w = new BinaryWriter(ms);
            // The stream holds the version string "1.0", the config, then the tail records such as
            // an archive or storage, which the config refers to by name.
            w.Write("1.0");
            config.write(w);
            foreach (NodeData data in tail)
                data.write(w);
            // The reader works on a copy of the written bytes, positioned at the start.
            MnemoViewer viewer = new MnemoViewer(new BinaryReader(new MemoryStream(ms.ToArray())));
            viewer.Show();
            return viewer;
        }

        static MnemoView Open(MnemoViewer viewer, string file)
        {
            viewer.Open(file);
            // Assumes a newly opened document is appended to the end of Documents.
            return (MnemoView)viewer.Documents.Last();
        }

        static bool Until(Func<bool> done, int ms = 5000)
        {
            // Polls every 20 ms up to ms, about 250 rounds for the 5000 default, pumping events
            // each time; a last check after the loop covers a change in the final sleep.
            for (int t = 0; t < ms; t += 20)
            {
                Application.DoEvents();
                if (done())
                    return true;
                Thread.Sleep(20);
            }
            return done();
        }

        static Color Fill(MnemoView view)
        {
            // Reads the fill of the first param block's first entity, which is BoolRect's
            // rectangle; the cast throws if its background is not a SolidBackground.
            return ((SolidBackground)((ksRectangle)view.Draft.GetParamBlocks()[0][0]).Background).Color;
        }

        static byte[] Packet(byte device, bool value, ushort quality)
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter w = new BinaryWriter(ms);
            // The header is byte 5, the device, which must equal the number in the input path such
            // as "(3)", and a record count of 1.
            w.Write((byte)5); w.Write(device); w.Write((ushort)1);
            // The one record is the tag ID, the value, the quality and the time as DateTime
            // binary; the whole packet is then compressed with Zip.zip.
            w.Write(TAG); w.Write(value); w.Write(quality); w.Write(DateTime.Now.ToBinary());
            return Zip.zip(ms.ToArray());
        }

        [Fact]
        public void ArgFileFillsTheArgumentsOfEveryInput()
        {
            drasaVo.Properties p = new drasaVo.Properties();
            // Placeholders %1..%3 fill the first header and %4..%5 the second, whose protocol is
            // fixed.
            Input(p, "%1", "%2", "%3", new PropertyBool());
            Input(p, "OpcUdp", "%4", "%5", new PropertyBool());
            string ocv = Save(Spec("Nothing", p, new ksRectangle()), null);
            string arg = Temp(".arg");
            // The first token names the diagram relative to the arg file; the quotes keep "(3)
            // Котёл" as one argument. So %1=OpcUdp, %2="(3) Котёл", %3=(7), %4=(4), %5=(12).
            File.WriteAllText(arg, Path.GetFileName(ocv) + " OpcUdp \"(3) Котёл\" (7) (4) (12)", System.Text.Encoding.GetEncoding(1251));

            MnemoViewer viewer = Viewer(new MnemoViewerData { udpPort = 46101 });
            MnemoView view = Open(viewer, arg);
            // The view takes the arg file's name, not the diagram's.
            Assert.Equal(Path.GetFileNameWithoutExtension(arg), view.Name);
            Assert.Equal(new[] { "OpcUdp", "(3) Котёл", "(7)", "OpcUdp", "(4)", "(12)" },
                new[] { 0, 1, 2, 8, 9, 10 }.Select(i => ((PropertyString)view.Draft.GetParamBlocks()[0].Properties[i]).Value));
            // Each input's server and ID are the numbers in parentheses of its path and param: (3)
            // with (7) gives 3:7, and (4) with (12) gives 4:12.
            Assert.Equal(new[] { "3:7", "4:12" }, view._udpInputs.Select(i => i.ServerID + ":" + i.ID));
            viewer.Close();
            File.Delete(ocv);
            File.Delete(arg);
        }

        [Fact]
        public void BoolRectFollowsUdpValuesQualityFaultRepairAndTheLampBlinks()
        {
            MnemoViewer viewer = Viewer(new MnemoViewerData { udpPort = 46111, broadcast = false });
            string ocv = Save(BoolRect("OpcUdp", "(3) Котёл", "(" + TAG + ") Насос"), null);
            MnemoView view = Open(viewer, ocv);
            // No packet has arrived yet, so the rectangle shows OFF.
            Assert.Equal(OFF.ToArgb(), Fill(view).ToArgb());
            // Keeps the current lamp bitmap reference so step 1 can see the viewer replace it once
            // a packet is received.
            Bitmap lamp = (Bitmap)typeof(MnemoViewer).GetField("bullet", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(viewer);
            using (UdpClient sender = new UdpClient())
            {
                byte[] on = Packet(3, true, 192);
                sender.Send(on, on.Length, "127.0.0.1", 46111);
                Assert.True(Until(() => lamp != typeof(MnemoViewer).GetField("bullet", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(viewer)), "step 1");
                Assert.True(Until(() => Fill(view).ToArgb() == ON.ToArgb()), "step 2");
                byte[] off = Packet(3, false, 192);
                sender.Send(off, off.Length, "127.0.0.1", 46111);
                Assert.True(Until(() => Fill(view).ToArgb() == OFF.ToArgb()), "step 3");
                // Quality 0 gives BAD even though the value is false, while quality 192 gives the
                // ON or OFF colors.
                byte[] bad = Packet(3, false, 0);
                sender.Send(bad, bad.Length, "127.0.0.1", 46111);
                Assert.True(Until(() => Fill(view).ToArgb() == BAD.ToArgb()), "step 4");
            }
            // Device 3 and TAG match the block's input, so this fault entry applies to it.
            FaultRepairItemState state = new FaultRepairItemState { device = 3, id = TAG, state = FaultRepairState.Fault };
            // Setting the singleton's private items directly makes the viewer pick up the fault
            // state without any traffic.
            FaultRepair.Instance._items = new FaultRepairItems { items = new[] { state } };
            Assert.True(Until(() => Fill(view).ToArgb() == FAULT.ToArgb()), "step 5");
            // The same object sits in the array, so changing its state alone is enough for the
            // viewer to show REPAIR.
            state.state = FaultRepairState.Repair;
            Assert.True(Until(() => Fill(view).ToArgb() == REPAIR.ToArgb()), "step 6");
            // Reset so that later tests using the shared singleton see no fault entries.
            FaultRepair.Instance._items = null;
            viewer.Close();
            File.Delete(ocv);
        }
    
        [Fact]
        public void RequestsToTheRetranslatorSyncAsyncSendAllAndCancel()
        {
            // Plays the request server; the 5 s receive timeout makes a missing datagram fail the
            // test instead of blocking it.
            using (UdpClient server = new UdpClient(new IPEndPoint(IPAddress.Loopback, 46122)) { Client = { ReceiveTimeout = 5000 } })
            {
                MnemoViewer viewer = Viewer(new MnemoViewerData
                {
                    udpPort = 46121, broadcast = false, sync = true, async = true, request = true,
                    asyncRepeat = 1, asyncInterval = 2, serverRequestsIP = "127.0.0.1", serverRequestsPort = 46122
                });
                // Each datagram is unzipped and read as one message.
                Func<BinaryReader> next = () => { IPEndPoint from = null; return new BinaryReader(new MemoryStream(Zip.unzip(server.Receive(ref from)))); };
                BinaryReader r = next();
                // On startup the viewer sends type 1 with its host name and its UDP port.
                Assert.Equal(new object[] { (byte)1, Dns.GetHostName(), (ushort)46121 }, new object[] { r.ReadByte(), r.ReadString(), r.ReadUInt16() });

                string ocv = Save(BoolRect("OpcUdp", "(3)", "(" + TAG + ")"), null);
                Open(viewer, ocv);
                // Opening a diagram sends one type-2 request and then two type-3 requests.
                foreach (byte type in new byte[] { 2, 3, 3 })
                {
                    r = next();
                    // Each request carries the host, the port, a field of 0 for type 2 and 2 for
                    // type 3, a byte 1, device 3, a count of 1 and the tag.
                    Assert.Equal(new object[] { type, Dns.GetHostName(), (ushort)46121, (ushort)(type == 2 ? 0 : 2), (byte)1, (byte)3, (ushort)1, TAG },
                        new object[] { r.ReadByte(), r.ReadString(), r.ReadUInt16(), r.ReadUInt16(), r.ReadByte(), r.ReadByte(), r.ReadUInt16(), r.ReadUInt16() });
                }
                viewer.Dispose();
                byte code;
                // After Dispose, further type-3 datagrams may still arrive, so they are skipped
                // until the closing message, which must be 0.
                do code = next().ReadByte(); while (code == 3);
                Assert.Equal(0, code);
                File.Delete(ocv);
            }
        }

        [Fact]
        public void TcpValuesAfterSendAllGreetingAndSyncRequestAndTheDiagnosticsWindows()
        {
            // The listener starts before the viewer so the viewer's connection attempt finds it.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 46131);
            listener.Start();
            MnemoViewer viewer = Viewer(new MnemoViewerData { Protocol = Protocol.Tcp, tcpIP = "127.0.0.1", tcpPort = 46131, request = true, sync = true });
            Assert.True(Until(() => listener.Pending()), "step 7");
            using (TcpClient client = listener.AcceptTcpClient())
            {
                NetworkStream stream = client.GetStream();
                byte[] buffer = new byte[1000];
                // Assumes each Read returns exactly one compressed message of at most 1000 bytes.
                Func<byte[]> read = () => { int n = stream.Read(buffer, 0, buffer.Length); return Zip.unzip(buffer.Take(n).ToArray()); };
                // As over UDP, the first message after connecting is type 1, and opening a diagram
                // then sends type 2.
                Assert.Equal(1, read()[0]);
                Assert.True(Until(() => viewer._udpData._tcpClient != null && viewer._udpData._tcpClient.Connected), "step 8");

                string ocv = Save(BoolRect("OpcUdp", "(4)", "(" + TAG + ")"), null);
                MnemoView view = Open(viewer, ocv);
                Assert.Equal(2, read()[0]);
                foreach (bool value in new[] { true, false })
                {
                    byte[] packet = Packet(4, value, 192);
                    // TCP frames are a 4-byte length from BitConverter, in machine byte order,
                    // followed by the compressed packet.
                    stream.Write(BitConverter.GetBytes(packet.Length), 0, 4);
                    stream.Write(packet, 0, packet.Length);
                    Assert.True(Until(() => Fill(view).ToArgb() == (value ? ON : OFF).ToArgb()), "step 9");
                }

                // The last main menu item is the diagnostics menu; clicking each of its items must
                // open the packet analyzer and the currents window.
                ToolStripMenuItem diagnostics = (ToolStripMenuItem)viewer.MainMenuStrip.Items.Cast<ToolStripItem>().Last();
                Assert.Equal("Диагностика", diagnostics.Text);
                foreach (ToolStripItem item in diagnostics.DropDownItems)
                    item.PerformClick();
                Form[] windows = Application.OpenForms.Cast<Form>().Where(f => f is Device.PacketAnalizer || f is Device.CurrentsAnalizator).ToArray();
                Assert.Equal(2, windows.Length);
                foreach (Form window in windows)
                    window.Close();
                viewer.Close();
                File.Delete(ocv);
            }
            listener.Stop();
        }

        [Fact]
        public void ArchiveValuesAndDictionaryTextWhenReadingFromAnArchive()
        {
            string dir = Temp("");
            Directory.CreateDirectory(dir);
            // The archive directory holds one current value for device 5 and TAG: true, quality
            // 192.
            File.WriteAllBytes(Path.Combine(dir, "Currents.dat"), Device.Item.toBytes(new[] { new Device.Item(5, TAG, true, 192, DateTime.Now) }));
            string dictionary = Path.Combine(dir, "Насосы.txt");
            // The dictionary holds section [Насос 1] with key состояние; the input's param selects
            // them as "section/key", and its path is the file name without the extension.
            File.WriteAllText(dictionary, "[Насос 1]\r\nсостояние=В работе\r\n", System.Text.Encoding.GetEncoding(1251));
            ArchivatorData archive = new ArchivatorData { name = "Архив", Format = ArchiveFormat.File, dir = dir };
            // Protocol.None leaves the archive as the only source of values.
            MnemoViewerData config = new MnemoViewerData { Protocol = Protocol.None };
            // The config lists the archive by name, and the matching ArchivatorData record is
            // passed to Viewer as tail data.
            config.arhives.Add(archive.name);

            drasaVo.Properties p = new drasaVo.Properties();
            Input(p, "DICTIONARY", "Насосы", "Насос 1/состояние", new PropertyString { Value = "нет данных" }); // пустой текст роняет libgdiplus (GdipAddPathPath)
            // After the header, StringIndicator reads a font, an alignment index, three texts and
            // three colors.
            p.Add(new PropertyFont { Value = new Font("DejaVu Sans", 10) });
            p.Add(new PropertyEnum { PossibleValues = new[] { "слева", "по центру", "справа" }, CurrentIndex = 1 });
            foreach (string text in new[] { "???", "авария", "ремонт" })
                p.Add(new PropertyString { Value = text });
            foreach (Color color in new[] { BAD, FAULT, REPAIR })
                p.Add(new PropertyColor { Value = color });
            // The string indicator is the second block, so step 11 reads GetParamBlocks()[1].
            string ocv = Save(BoolRect("OpcUdp", "(5)", "(" + TAG + ")"), null, Spec("StringIndicator", p, new StringEntity { Font = new Font("DejaVu Sans", 10) }));

            MnemoViewer viewer = Viewer(config, archive);
            // The dictionary is added to the viewer's private list directly, after the viewer is
            // built.
            viewer._dictionaries.Add(new Device.Dictionary(dictionary));
            MnemoView view = Open(viewer, ocv);
            Assert.True(Until(() => Fill(view).ToArgb() == ON.ToArgb()), "step 10");
            Assert.True(Until(() => ((StringEntity)view.Draft.GetParamBlocks()[1][0]).Text == "В работе"), "step 11");
            viewer.Close();
            File.Delete(ocv);
            Directory.Delete(dir, true);
        }

        [Fact]
        public void ArcIndicatorReadsItsSettingsAfterItsInput()
        {
            // ArrowIndicator2: максимум, минимум, углы 0..180, три цвета, четыре границы, толщина
            drasaVo.Properties p = new drasaVo.Properties();
            // After the header come four singles, three colors and five singles, in the order the
            // existing comment lists.
            Input(p, "OpcUdp", "(3)", "(" + TAG + ")", new PropertySingle());
            foreach (float value in new[] { 100f, 0, 0, 180 })
                p.Add(new PropertySingle { Value = value });
            foreach (Color color in new[] { Color.Blue, Color.Red, Color.Lime })
                p.Add(new PropertyColor { Value = color });
            foreach (float value in new[] { 10f, 90, 20, 80, 3 })
                p.Add(new PropertySingle { Value = value });
            ParameterizedBlockSpecification spec = Spec("ArrowIndicator2", p, new Arc { Foreground = new PenForeground() });
            // Four more arcs follow the first, giving the block five arcs.
            for (int i = 1; i < 5; i++)
                spec.Add(new Arc { Foreground = new PenForeground() });
            string ocv = Save(spec, null);

            MnemoViewer viewer = Viewer(new MnemoViewerData { udpPort = Poll.FreePort() });
            ParameterizedBlock block = Open(viewer, ocv).Draft.GetParamBlocks()[0];
            Arc setpoint = (Arc)block[0];
            // The first arc takes start 0, span 180 and pen width 3 from the settings, and the
            // assertion expects a span of 36 on the second arc.
            Assert.Equal(new[] { 0f, 180f, 3f, 36f }, new[] { setpoint.StartAngle, setpoint.CentralAngle, ((PenForeground)setpoint.Foreground).Width, ((Arc)block[1]).CentralAngle });
            // The setpoint arc must get the third color, Lime.
            Assert.Equal(Color.Lime.ToArgb(), ((PenForeground)setpoint.Foreground).Color.ToArgb());
            viewer.Close();
            File.Delete(ocv);
        }

        [Fact]
        public void TabsTilesCascadeCloseAndWheelZoom()
        {
            MnemoViewer viewer = Viewer(new MnemoViewerData { udpPort = 46141 });
            string ocv = Save(BoolRect("OpcUdp", "(3)", "(" + TAG + ")"), null);
            // The same file is opened three times, giving three separate views.
            MnemoView[] views = new[] { Open(viewer, ocv), Open(viewer, ocv), Open(viewer, ocv) };
            Item(viewer, "tabItem").PerformClick();
            // In tab mode each view sits in a TabPage; each layout item must then put the views
            // back into MDI child forms.
            Assert.All(views, v => Assert.IsType<TabPage>(v.Parent));
            foreach (string layout in new[] { "tileHorzItem", "cascadItem", "tileVerItem" })
            {
                Item(viewer, layout).PerformClick();
                Assert.All(views, v => Assert.Same(viewer, ((Form)v.Parent).MdiParent));
            }
            ((Form)views[0].Parent).Activate();
            // The first view's form is activated, so "close" must remove that view alone.
            Item(viewer, "closeMenuItem").PerformClick();
            Assert.Equal(views.Skip(1), viewer.Documents);

            MnemoView view = views[1];
            float fit = view.DraftView.Scale;
            MethodInfo wheel = typeof(Control).GetMethod("OnMouseWheel", BindingFlags.NonPublic | BindingFlags.Instance);
            Point centre = new Point(view.Width / 2, view.Height / 2);
            // Two notches up must give fit × 1.21, which matches two steps of 1.1.
            wheel.Invoke(view, new object[] { new MouseEventArgs(MouseButtons.None, 0, centre.X, centre.Y, 120) });
            wheel.Invoke(view, new object[] { new MouseEventArgs(MouseButtons.None, 0, centre.X, centre.Y, 120) });
            Assert.Equal(fit * 1.21f, view.DraftView.Scale, 3);
            // Three notches down must return exactly to fit, so the third one must leave the scale
            // unchanged; the comparison allows 3 decimals.
            wheel.Invoke(view, new object[] { new MouseEventArgs(MouseButtons.None, 0, centre.X, centre.Y, -120) });
            wheel.Invoke(view, new object[] { new MouseEventArgs(MouseButtons.None, 0, centre.X, centre.Y, -120) });
            wheel.Invoke(view, new object[] { new MouseEventArgs(MouseButtons.None, 0, centre.X, centre.Y, -120) });
            Assert.Equal(fit, view.DraftView.Scale, 3);

            // Closing all documents must leave Documents empty.
            Item(viewer, "closeAllMenuItem").PerformClick();
            Assert.Empty(viewer.Documents);
            viewer.Close();
            File.Delete(ocv);
        }

        [Fact]
        public void PreviewMultiPagePreviewAndSaveAsPicture()
        {
            MnemoViewer viewer = Viewer(new MnemoViewerData { udpPort = 46151 });
            string ocv = Save(BoolRect("OpcUdp", "(3)", "(" + TAG + ")"), null);
            MnemoView view = Open(viewer, ocv);

            int pages = 0;
            // Here pages only records that the preview dialog appeared; the dialog is closed so
            // PerformClick returns.
            WhenShown<PrintPreviewDialog>(d => { pages = 1; d.Close(); });
            viewer.previewMenuItem.PerformClick();
            Assert.Equal(1, pages);
            WhenShown<SizeDialog>(d =>
            {
                // A 420×297 size is set before OK, and the nested preview must then show Columns ×
                // Rows = 2 pages.
                d.Size = new Size(420, 297);
                WhenShown<PrintPreviewDialog>(p => { pages = p.PrintPreviewControl.Columns * p.PrintPreviewControl.Rows; p.Close(); });
                d.DialogResult = DialogResult.OK;
            });
            view.PreviewMultiPage();
            Assert.Equal(2, pages);

            string png = Temp(".png");
            // The picture must be the size of the view's client area and contain at least one OFF
            // pixel, because no value arrives and the rectangle keeps its OFF fill.
            view.Save(png);
            using (Bitmap bitmap = new Bitmap(png))
            {
                Assert.Equal(view.ClientSize, bitmap.Size);
                Assert.Contains(Enumerable.Range(0, bitmap.Width * bitmap.Height), i => bitmap.GetPixel(i % bitmap.Width, i / bitmap.Width).ToArgb() == OFF.ToArgb());
            }
            viewer.Close();
            File.Delete(png);
            File.Delete(ocv);
        }

        /// <summary>
        /// Source compiled at run time through CSCode, referencing System.dll; it sets the first
        /// entity's radius to 20.
        /// </summary>
        const string TimerMacro = @"using weldeMex.drasaVo;
namespace Test { public class Timer : IOnTimer { public void OnTimer(Draft draft) { ((Circle)draft.Layers[0][0]).Radius = 20; } } }";

        [Fact]
        public void DraftEventsRunLuaOnLoadCSharpOnTimerAndDotNetClassOnClick()
        {
            // With no spec, the circle is the draft's only entity, so all three handlers reach it
            // as layer[0][0].
            string ocv = Save(null, (draft, layer) =>
            {
                layer.Add(new Circle { ID = "lamp", Location = new PointF(50, 30), Radius = 5 });
                draft.Events = new DraftEvents(draft) { TimerInterval = 200 };
                // The Lua code refers to the circle by its ID "lamp".
                draft.Events.OnLoad = new DraftEvent { Enabled = true, LuaCode = new LuaCode { Code = "lamp.Radius = 10" } };
                draft.Events.OnTimer = new DraftEvent { Enabled = true, CSCode = new CSCode { Assemblies = new[] { "System.dll" }, NamespaceName = "Test", ClassName = "Timer", Code = TimerMacro } };
                // The class is loaded from this test assembly's file, which is why ClickMacro is
                // public.
                draft.Events.OnMouseClick = new DraftEvent { Enabled = true, NETAssemblyCode = new NETAssemblyCode { AssemblyName = "weldeMex.Tests.dll", NamespaceName = "weldeMex.Tests", ClassName = "ClickMacro" } };
            });
            MnemoViewer viewer = Viewer(new MnemoViewerData { udpPort = 46161 });
            MnemoView view = Open(viewer, ocv);
            Circle lamp = (Circle)view.Draft.Layers[0][0];
            // OnLoad has run by the time Open returns, while the 200 ms timer must later change
            // the radius to 20.
            Assert.Equal(10f, lamp.Radius);
            Assert.True(Until(() => lamp.Radius == 20), "step 12");
            view.Draft.Events.Deactivate(view.DraftView);            // таймер больше не вернёт радиус 20
            // The click must still reach ClickMacro after these calls.
            view.Draft.Events.SwitchEvents(view.DraftView, true);
            typeof(Control).GetMethod("OnMouseClick", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(view, new object[] { new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0) });
            Assert.True(Until(() => ClickMacro.Clicks == 1), "step 13");
            Assert.Equal(30f, lamp.Radius);
            viewer.Close();
            File.Delete(ocv);
        }
    
        [Fact]
        public void ArgFileFromAMnemoStorageOpensItsDiagram()
        {
            string dir = Temp("");
            // The diagram's inputs are all placeholders, which the stored arg file fills.
            string ocv = Save(BoolRect("%1", "%2", "%3"), null);
            MnemoStorage.MnemoStorageDraftData[] files =
            {
                new MnemoStorage.MnemoStorageDraftData { id = 1, name = "demo.ocv", bytes = File.ReadAllBytes(ocv) },
                new MnemoStorage.MnemoStorageDraftData { id = 2, name = "Котёл.arg", bytes = System.Text.Encoding.GetEncoding(1251).GetBytes("demo.ocv OpcUdp (3) (7)") },
            };
            MemoryStream ms = new MemoryStream();
            BinaryWriter w = new BinaryWriter(ms);
            // Writes the index bytes handed to save: a count, then per file its name, 7, 1, the id
            // as ulong and as int, and its name again.
            w.Write(files.Length);
            foreach (MnemoStorage.MnemoStorageDraftData file in files)
            {
                w.Write(file.name); w.Write(7); w.Write(1);
                w.Write((ulong)file.id); w.Write(file.id); w.Write(file.name);
            }
            MnemoStorage.FileMnemoStorageController storage = new MnemoStorage.FileMnemoStorageController(dir);
            // The storage is created and filled as "оператор" before the viewer reads it.
            storage.createDB();
            storage.save("оператор", "", ms.ToArray(), files, false);
            MnemoStorageData storageData = new MnemoStorageData { name = "Склад схем", Format = ArchiveFormat.File, Access = ArchiveAccess.File, dir = dir };
            MnemoViewerData config = new MnemoViewerData { udpPort = 46171 };
            config.storages.Add(storageData.name);

            MnemoViewer viewer = Viewer(config, storageData);
            ToolStripMenuItem open = (ToolStripMenuItem)typeof(MultiDocViewer).GetField("openMenuItem", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(viewer);
            // The open menu lists the storage, a separator whose null Text becomes "", and the
            // file item.
            Assert.Equal(new[] { "Склад схем", "", "Открыть файл" }, open.DropDownItems.Cast<ToolStripItem>().Select(i => i.Text ?? ""));
            WhenShown<OpenStorageForm>(form =>
            {
                KS.ksTree tree = (KS.ksTree)typeof(OpenStorageForm).GetField("_tree", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
                // Node 1 is selected, which the test expects to be the arg file, so opening it
                // must load the diagram it names.
                tree.FocusedNode = tree.Nodes[1];
                form.DialogResult = DialogResult.OK;
            });
            open.DropDownItems[0].PerformClick();
            MnemoView view = (MnemoView)viewer.Documents.Single();
            // The view takes the arg file's name without the extension, and its input comes out as
            // 3:7.
            Assert.Equal("Котёл", view.Name);
            Assert.Equal(new[] { "3:7" }, view._udpInputs.Select(i => i.ServerID + ":" + i.ID));
            viewer.Close();
            ((Form)open.DropDownItems[0].Tag).Dispose();
            File.Delete(ocv);
            Directory.Delete(dir, true);
        }
    }
}

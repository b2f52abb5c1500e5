/*
 * Drives ManualInputForm and FaultRepairForm through their private members by reflection. A
 * configuration blob is written with the same writers the configurator uses, and the form is built
 * from it. Values are entered with setValue and sent by the save handlers. The result is read back
 * from a UDP socket, a TCP client or the fault/repair history in a temporary file storage. field
 * and call reach the private fields and methods, and Dispose removes the storage directory of the
 * test instance.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using weldeMex;
using weldeMex.Device;
using weldeMex.KS;
using weldeMex.ManualInput;
using weldeMex.ProjectControl;
using weldeMex.ProjectStorage;
using Xunit;

namespace weldeMex.Tests
{
    /// <summary>Manual input (module 28) over UDP and TCP, and fault/repair marks (module 27).</summary>
    public class ManualInputTests : IDisposable
    {
        readonly string _dir = Path.Combine(Path.GetTempPath(), "mi-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Tag ids whose upper four bits pick the item type, the same scheme ItemData.getType reads
        /// in the fault test. The low bits number the tag.
        /// </summary>
        const ushort INT = 0x7001, DOUBLE = 0xB001, BOOL = 0x0001, STRING = 0xC001, DATE = 0xD001;

        public void Dispose()
        {
            if (Directory.Exists(_dir)) Directory.Delete(_dir, true);
        }

        static object field(object o, string name)
        {
            return o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
        }

        static void call(object o, string name, params object[] args)
        {
            // Unwraps TargetInvocationException and rethrows the original with its stack trace, so
            // Assert.Throws sees the form's own exception type.
            try { o.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(o, args); }
            catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
        }

        /// <summary>
        /// One device record: the image tag, the device data, the item count, then each item
        /// prefixed by its image index. Every item is given this device id and marked manual.
        /// </summary>
        static void device(BinaryWriter w, byte id, params ItemData[] items)
        {
            w.Write((int)ProjectImage.device);
            new DeviceData { id = id, name = "Пост " + id }.translatorWrite(w);
            w.Write(items.Length);
            foreach (ItemData item in items)
            {
                item.device = id;
                item.isManual = true;
                w.Write(item.imageIndex);
                item.write(w);
            }
        }

        /// <summary>The module blob ConfigWriter.writeManualInput writes: two devices with manual tags</summary>
        static ManualInputForm manualInput(Protocol protocol, ushort port)
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter w = new BinaryWriter(ms);
            // The version string comes first, then the module settings with both endpoints on the
            // same port.
            w.Write("1.0");
            new ManualInputData { Protocol = protocol, udpIP = "127.0.0.1", udpPort = port, tcpIP = "127.0.0.1", tcpPort = port }.write(w);
            w.Write(2);
            // Device 1 holds one tag of each type in the order the test enters values, with INT
            // limited to 100. Device 2 has two integer tags, the second limited to 100.
            device(w, 1, new IntItemData { id = INT, max = 100 }, new FloatItemData { id = DOUBLE }, new BoolItemData { id = BOOL },
                new StringItemData { id = STRING }, new DateTimeItemData { id = DATE });
            device(w, 2, new IntItemData { id = 0x7002 }, new IntItemData { id = 0x8002, max = 100 });
            // Rewinds so the form reads the blob from its start.
            ms.Position = 0;
            return new ManualInputForm(new BinaryReader(ms));
        }

        [Fact]
        public void EnteredValuesReachTheUdpReceiverAndBadValuesAreRefused()
        {
            // The 3-second receive timeout makes Receive throw instead of hanging if nothing is
            // sent.
            using (UdpClient receiver = new UdpClient(new IPEndPoint(IPAddress.Loopback, 49361)) { Client = { ReceiveTimeout = 3000 } })
            {
                ManualInputForm form = manualInput(Protocol.Udp, 49361);
                try
                {
                    form.Show();
                    ksTree tree = (ksTree)field(form, "_tree");
                    // the tree is laid out under the caption although the form was hidden then
                    Assert.True(tree.Height > 50);
                    ksNodes tags = tree.Nodes[0].Children;
                    // One input per device-1 tag, in tree order: int, double, bool as "1", string
                    // and date.
                    string[] values = { "42", "36.6", "1", "Смена А", "2026-12-14 08:00:00" };
                    for (int i = 0; i < values.Length; i++)
                        call(form, "setValue", values[i], tags[i]);
                    Assert.Throws<FormatException>(() => call(form, "setValue", "4x2", tags[0]));
                    Assert.Equal("Введенное значение выходит за установленные пределы",
                        Assert.Throws<Exception>(() => call(form, "setValue", "101", tags[0])).Message);
                    // an Int64 beyond the int range is checked as it is, not wrapped to 0
                    Assert.Throws<Exception>(() => call(form, "setValue", "4294967296", tree.Nodes[1].Children[1]));

                    DateTime before = DateTime.Now;
                    // Only device 1 has changes, so one datagram is expected.
                    call(form, "saveButton_Click", null, EventArgs.Empty);
                    IPEndPoint from = null;
                    byte[] packet = Zip.unzip(receiver.Receive(ref from));
                    // The second byte of the packet is the device id.
                    Assert.Equal(1, packet[1]);
                    OpcDevice received = new OpcDevice();
                    received.Store(packet);
                    Assert.Equal(42, received.GetValue(INT));
                    Assert.Equal(36.6, received.GetValue(DOUBLE));
                    Assert.Equal(true, received.GetValue(BOOL));
                    Assert.Equal("Смена А", received.GetValue(STRING));
                    Assert.Equal(new DateTime(2026, 12, 14, 8, 0, 0), received.GetValue(DATE));
                    // Entered values carry quality 0xC0.
                    Assert.Equal(0xC0, received.GetQuality(DATE));
                    // The timestamp is the time of saving.
                    Assert.InRange(received.GetTime(INT), before, DateTime.Now);
                }
                finally { form.Free(); }
            }
        }

        [Fact]
        public void SaveOverTcpSendsTheChangedDeviceAndSkipsTheUnchangedOne()
        {
            // In TCP mode the form listens on the port, and the test connects as the receiving
            // client.
            ManualInputForm form = manualInput(Protocol.Tcp, 49362);
            try
            {
                using (TcpClient client = new TcpClient())
                {
                    // Retries for about 2 s while the form's listener starts. After 22 failed
                    // attempts the SocketException propagates.
                    for (int i = 0; !client.Connected; i++)
                        try { client.Connect("127.0.0.1", 49362); }
                        catch (SocketException) { if (i > 20) throw; Thread.Sleep(100); }
                    // Gives the form time to accept the connection before Save sends on it.
                    Thread.Sleep(300);
                    ksTree tree = (ksTree)field(form, "_tree");
                    call(form, "setValue", "-7", tree.Nodes[0].Children[0]);
                    // device 2 has no changes: its empty datagram used to end the connection and
                    // leave Save waiting forever
                    Thread save = new Thread(() => call(form, "saveButton_Click", null, EventArgs.Empty)) { IsBackground = true };
                    // The save runs on a background thread that gets 5 seconds, so a hang fails
                    // the assertion instead of blocking the test run.
                    save.Start();
                    Assert.True(save.Join(5000));

                    client.ReceiveTimeout = 3000;
                    OpcDevice received = new OpcDevice();
                    // readBytes returns one framed message, compressed like the UDP datagram.
                    received.Store(Zip.unzip(ksTcpClient.readBytes(client.GetStream())));
                    Assert.Equal(-7, received.GetValue(INT));
                    Assert.Equal(0xC0, received.GetQuality(INT));
                    // The unchanged device left no entry in the form's error list.
                    Assert.Empty((System.Collections.IList)field(form, "_errors"));
                }
            }
            finally { form.Free(); }
        }

        [Fact]
        public void FaultRepairMarksAreSavedWithUserTimeAndComment()
        {
            PointsTree points = new PointsTree();
            ksNode dev = points.addDevice("pc");
            ushort[] ids = { INT, DOUBLE, STRING };
            // Each tag is created from the item type that ItemData.getType derives from its id,
            // under the single device.
            foreach (ushort id in ids)
            {
                ItemData item = (ItemData)NodeData.create(ItemData.getType(id));
                item.createNode(dev.Children);
                item.id = id;
                item.device = ((DeviceData)dev.Data).id;
            }
            MemoryStream ms = new MemoryStream();
            BinaryWriter w = new BinaryWriter(ms);
            w.Write("1.0");
            // The module settings precede the points configuration, in the order FaultRepairForm
            // reads them.
            new FaultRepairData().write(w);
            points.writeConfig(w);
            ms.Position = 0;

            // Storages and Configurator are shared instances. The finally block turns the setting
            // off and clears the storages so later tests start clean.
            Storages.Instance.add(new ProjectStorageData { Access = ArchiveAccess.File, dir = _dir });
            Configurator.Instance.Settings.enabled = true;
            FaultRepairForm form = new FaultRepairForm(new BinaryReader(ms));
            // answers the comment dialog that Save opens
            System.Windows.Forms.Timer answer = new System.Windows.Forms.Timer { Interval = 100 };
            // The timer ticks on the UI message loop while Save shows the modal CommentForm. It
            // fills in the comment and closes the dialog with OK.
            answer.Tick += delegate
            {
                CommentForm f = Application.OpenForms.OfType<CommentForm>().FirstOrDefault();
                if (f != null)
                {
                    ((TextBox)field(f, "textBox1")).Text = "датчик заменён";
                    f.DialogResult = DialogResult.OK;
                }
            };
            try
            {
                ksNodes tags = ((ksTree)field(form, "_tree")).Nodes[0].Children;
                GridColumns cols = ((ksGrid)field(form, "_grid")).Columns;
                // Column 0 marks the first two tags as Fault and column 1 marks the third as
                // Repair, as the assertion below checks.
                call(form, "invert", tags[0], cols[0]);
                call(form, "invert", tags[1], cols[0]);
                call(form, "invert", tags[2], cols[1]);
                answer.Start();
                DateTime before = DateTime.Now;
                call(form, "save");

                FaultRepairItems[] history = Storages.Instance.getFaultRepairHistory();
                // The last history entry is the one just saved.
                FaultRepairItems saved = history[history.Length - 1];
                Assert.Equal(Environment.UserName, saved.user);
                Assert.Equal("датчик заменён", saved.comment);
                Assert.InRange(saved.time, before, DateTime.Now);
                Assert.Equal(new[] { FaultRepairState.Fault, FaultRepairState.Fault, FaultRepairState.Repair },
                    Array.ConvertAll(saved.items, i => i.state));
                // Saved items keep the tree order of the tags.
                Assert.Equal(ids, Array.ConvertAll(saved.items, i => i.id));
            }
            finally
            {
                answer.Dispose();
                form.Dispose();
                Configurator.Instance.Settings.enabled = false;
                Storages.Instance.Clear();
            }
        }
    }
}

using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using weldeMex;
using weldeMex.Archivator;
using weldeMex.Device;
using weldeMex.KS;
using Xunit;

namespace weldeMex.Tests
{
    /// <summary>A calculated tag for the retranslator: the negated value of tag 3/0xB002, with its time.</summary>
    public class NegatedSource : ICalcItem
    {
        public void Calculate(byte deviceID, ushort ID, ref object value, ref ushort quality, ref DateTime time, Items items)
        {
            Item source = items.GetValue(3, RetranslatorTests.SOURCE);
            value = -(float)(double)source.measure.value;
            time = source.measure.time;
        }
    }

    /// <summary>
    /// Retranslator (module 11) and message receiver (module 21) on loopback ports 451xx
    /// (UDP forwarding and sync requests are in ModulesTests).
    /// </summary>
    public class RetranslatorTests
    {
        internal const ushort SOURCE = 11 << 12 | 2, INT_ID = 7 << 12 | 1, CALC = 10 << 12 | 5, MESSAGE = 12 << 12 | 1, OTHER = 12 << 12 | 2;

        static RetranslatorForm start(RetranslatorData config, params ItemData[] calcTags)
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter w = new BinaryWriter(ms);
            w.Write("1.0"); config.write(w); w.Write(calcTags.Length);
            foreach (ItemData tag in calcTags) tag.write(w);
            return new RetranslatorForm(new BinaryReader(new MemoryStream(ms.ToArray())));
        }

        static MessageReceiver receiver(MessageReceiverData config, ArchivatorData archive = null)
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter w = new BinaryWriter(ms);
            w.Write("Сообщения"); config.write(w);
            if (archive != null) archive.write(w);
            return new MessageReceiver(new BinaryReader(new MemoryStream(ms.ToArray())));
        }

        static string[] lines(Form form) { return form.Controls.OfType<TextBox>().Single().Lines; }

        /// <summary>An OPC packet of device 3; pairs of tag id and value, all with the time now.</summary>
        static byte[] packet(params object[] idValues)
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter w = new BinaryWriter(ms);
            w.Write((byte)5); w.Write((byte)3); w.Write((ushort)(idValues.Length / 2));
            for (int i = 0; i < idValues.Length; i += 2)
            {
                ushort id = (ushort)idValues[i];
                w.Write(id); OpcDevice.writeValue(w, idValues[i + 1], id >> 12); w.Write((ushort)192); w.Write(DateTime.Now.ToBinary());
            }
            return ms.ToArray();
        }

        static void send(ushort port, byte[] data)
        {
            using (UdpClient c = new UdpClient())
            {
                byte[] zipped = Zip.zip(data);
                c.Send(zipped, zipped.Length, "127.0.0.1", port);
            }
        }

        /// <summary>Client request (notes §4.B): code, host, reply port [interval, device 3 with its tags].</summary>
        static void request(ushort port, byte code, ushort replyPort, ushort interval = 0, params ushort[] ids)
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter w = new BinaryWriter(ms);
            w.Write(code); w.Write("127.0.0.1"); w.Write(replyPort);
            if (ids.Length > 0)
            {
                w.Write(interval); w.Write((byte)1); w.Write((byte)3); w.Write((ushort)ids.Length);
                foreach (ushort id in ids) w.Write(id);
            }
            send(port, ms.ToArray());
        }

        static UdpClient listen(ushort port, int timeout)
        {
            return new UdpClient(new IPEndPoint(IPAddress.Any, port)) { Client = { ReceiveTimeout = timeout } };
        }

        /// <summary>Values of device 3 in the next datagram, or null after the timeout.</summary>
        static OpcDevice receive(UdpClient client)
        {
            IPEndPoint p = null;
            OpcDevice device = new OpcDevice();
            try { device.Store(Zip.unzip(client.Receive(ref p))); }
            catch (SocketException) { return null; }
            return device;
        }

        [Fact]
        public void PacketsFromADataServerRouteReachTheTcpClients()
        {
            TcpListener dataServer = new TcpListener(IPAddress.Loopback, 45101);
            dataServer.Start();
            RetranslatorData config = new RetranslatorData { InProtocol = Protocol.Tcp, OutProtocol = Protocol.Tcp, outTcpIP = "127.0.0.1", outTcpPort = 45102 };
            config.tcpRoutes.Add(new RouteItem { ip = "127.0.0.1", port = 45101 });
            RetranslatorForm form = start(config);
            try
            {
                using (TcpClient client = new TcpClient("127.0.0.1", 45102) { ReceiveTimeout = 3000 })
                using (TcpClient source = dataServer.AcceptTcpClient())
                {
                    Thread.Sleep(300);
                    byte[] data = packet(INT_ID, 42), zipped = Zip.zip(data);
                    source.GetStream().Write(BitConverter.GetBytes(zipped.Length), 0, 4);
                    source.GetStream().Write(zipped, 0, zipped.Length);
                    Assert.Equal(data, Zip.unzip(ksTcpClient.readBytes(client.GetStream())));
                }
            }
            finally { form.Free(); dataServer.Stop(); }
        }

        [Fact]
        public void AsyncAndSendAllClientsGetValuesUntilHangUpOrExpiry()
        {
            RetranslatorForm form = start(new RetranslatorData { inUdpPort = 45111, portClientIn = 45112, requestAllAllowed = true, asyncClientsAllowed = true, requestInterval = 4 });
            using (UdpClient async = listen(45113, 2000))
            using (UdpClient all = listen(45114, 1500))
            try
            {
                send(45111, packet(INT_ID, 42));
                Thread.Sleep(300);
                request(45112, 3, 45113, 1, INT_ID);
                request(45112, 1, 45114);
                Assert.Equal(42, receive(async).GetValue(INT_ID));
                send(45111, packet(INT_ID, 43));
                Assert.Equal(43, receive(all).GetValue(INT_ID));

                request(45112, 0, 45113);
                Thread.Sleep(300);
                while (async.Available > 0) receive(async);
                Assert.Null(receive(async));         // hung up, while still registered
                Thread.Sleep(2500);                  // send-all registration (4 s) has expired
                send(45111, packet(INT_ID, 44));
                Assert.Null(receive(all));
            }
            finally { form.Free(); }
        }

        [Fact]
        public void CalculatedTagIsSentOnChangesBeyondItsPercentApertureAndAfterItsTransmitInterval()
        {
            FloatItemData tag = new FloatItemData { device = 3, id = CALC, calcInfo = new CalcInfo
            {
                AssemblyName = "weldeMex.Tests.dll", NamespaceName = "weldeMex.Tests", ClassName = "NegatedSource",
                aperture = 10, aperturePercent = true, calcInterval = 1, transmitInterval = 3
            } };
            RetranslatorData config = new RetranslatorData { inUdpPort = 45121, portClientIn = 45123 };
            config.routes.Add(new RouteItem { ip = "127.0.0.1", port = 45122 });
            RetranslatorForm form = start(config, tag);
            using (UdpClient route = listen(45122, 4500))
            try
            {
                Func<float?> calc = () =>
                {
                    for (OpcDevice d; (d = receive(route)) != null; )
                        if (d.GetValue(CALC) != null) return (float)d.GetValue(CALC);
                    return null;
                };
                Thread.Sleep(300);
                send(45121, packet(SOURCE, 10.0));
                Assert.Equal(-10f, calc());
                send(45121, packet(SOURCE, 10.5));   // 5 %: kept back
                send(45121, packet(SOURCE, 12.0));   // 20 % of a negative value: sent
                Assert.Equal(-12f, calc());
                for (int i = 0; i < 2; i++)
                {
                    DateTime sent = DateTime.Now;
                    Assert.Equal(-12f, calc());      // unchanged: again after each transmit interval only
                    Assert.InRange((DateTime.Now - sent).TotalSeconds, 2.0, 4.5);
                }
            }
            finally { form.Free(); }
        }

        [Fact]
        public void GeneratorMessagesReachUdpAndTcpReceiversUntilHangUp()
        {
            RetranslatorData config = new RetranslatorData { inUdpPort = 45131, OutProtocol = Protocol.Tcp, outTcpIP = "127.0.0.1", outTcpPort = 45132, portClientIn = 45133,
                messageGenerator = new MessageGeneratorConfig { deviceID = 3, itemID = MESSAGE } };
            RetranslatorForm form = start(config);
            Thread.Sleep(300);
            MessageReceiver udp = receiver(new MessageReceiverData { udpPort = 45134, asyncClient = true, serverIP = "127.0.0.1", serverPort = 45133 });
            MessageReceiver tcp = receiver(new MessageReceiverData { Protocol = Protocol.Tcp, tcpIP = "127.0.0.1", tcpPort = 45132 });
            try
            {
                Thread.Sleep(1500);
                send(45131, packet(OTHER, "не сообщение", MESSAGE, "Авария насоса"));
                Thread.Sleep(1000);
                foreach (MessageReceiver r in new[] { udp, tcp })
                {
                    Assert.EndsWith("\tАвария насоса", lines(r)[0]);
                    Assert.DoesNotContain(lines(r), l => l.Contains("не сообщение"));
                }

                udp.Free();
                Thread.Sleep(300);
                using (UdpClient after = listen(45134, 1000))
                {
                    send(45131, packet(MESSAGE, "Вторая"));
                    Assert.Null(receive(after));
                }
            }
            finally { tcp.Free(); form.Free(); }
        }

        [Fact]
        public void MessageReceiverReadsTheMessageFromAnArchive()
        {
            string dir = Path.Combine(Path.GetTempPath(), "retrans-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            new FileArchivatorController(dir).saveCurrents(new[] { new ArchivatorItem { item = new Item(3, MESSAGE, "Из архива", 192, DateTime.Now) } });
            MessageReceiverData config = new MessageReceiverData { Protocol = Protocol.None };
            config.archives.Add(new MessageReceiverData.ArchiveItem { archive = "Архив", device = 3, id = MESSAGE, interval = 1 });
            MessageReceiver form = receiver(config, new ArchivatorData { name = "Архив", Format = ArchiveFormat.File, dir = dir, inTcpIP = "" });
            try
            {
                Thread.Sleep(1000);
                Assert.EndsWith("\tИз архива", lines(form)[0]);
            }
            finally { form.Free(); Directory.Delete(dir, true); }
        }

        [Fact]
        public void RetranslatorWindowShowsItsCounters()
        {
            RetranslatorForm form = start(new RetranslatorData { inUdpPort = 45141, portClientIn = 45142 });
            try
            {
                form.Show();
                Application.DoEvents();
                send(45141, packet(INT_ID, 42));
                Thread.Sleep(500);
                ksContainer container = form.Controls[0].Controls.OfType<ksContainer>().Single();
                Assert.True(container.Tree.Height > 100);
                object statistics = typeof(RetranslatorForm).GetField("_statistics", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
                MethodInfo getStr = statistics.GetType().GetMethod("getStr", BindingFlags.NonPublic | BindingFlags.Instance);
                Assert.Equal(new[] { "Получено", "1" }, new[] { container.Tree.Nodes.First.Text, (string)getStr.Invoke(statistics, new object[] { container.Tree.Nodes.First }) });
            }
            finally { form.Free(); }
        }
    }
}

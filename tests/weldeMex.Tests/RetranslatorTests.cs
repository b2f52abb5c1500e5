/*
 * Tests for the retranslator form and the message receiver. Each module is built from a
 * configuration serialized into a BinaryReader, the way a host passes it. Helpers build OPC
 * packets for device 3, zip them and send them over UDP, encode client requests, and decode zipped
 * datagrams back into an OpcDevice. Each test takes free loopback ports, starts its modules and
 * polls with Poll.Until until data flows, because sockets and registrations come up
 * asynchronously. It then checks what arrives and frees the forms in finally. NegatedSource is
 * loaded by assembly and class name as a calculated tag.
 */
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
        /// <summary>
        /// Ignores the incoming value and time and replaces them with the negated value and the
        /// time of tag SOURCE of device 3, taken from the shared Items.
        /// </summary>
        public void Calculate(byte deviceID, ushort ID, ref object value, ref ushort quality, ref DateTime time, Items items)
        {
            Item source = items.GetValue(3, RetranslatorTests.SOURCE);
            // The boxed value is unboxed as double and then narrowed; unboxing a boxed double
            // straight to float would throw InvalidCastException.
            value = -(float)(double)source.measure.value;
            time = source.measure.time;
        }
    }

    /// <summary>
    /// Retranslator (module 11) and message receiver (module 21) on free loopback ports
    /// (UDP forwarding and sync requests are in ModulesTests).
    /// </summary>
    public class RetranslatorTests
    {
        /// <summary>
        /// The top four bits of each id are passed to OpcDevice.writeValue as the value's type. For
        /// example, SOURCE = 11 &lt;&lt; 12 | 2 = 0xB002, INT_ID = 0x7001, CALC = 0xA005, MESSAGE =
        /// 0xC001 and OTHER = 0xC002.
        /// </summary>
        internal const ushort SOURCE = 11 << 12 | 2, INT_ID = 7 << 12 | 1, CALC = 10 << 12 | 5, MESSAGE = 12 << 12 | 1, OTHER = 12 << 12 | 2;

        /// <summary>
        /// Writes the version "1.0", the retranslator settings, then the count of calculated tags
        /// and each tag, and hands the bytes to RetranslatorForm as its configuration stream.
        /// </summary>
        static RetranslatorForm start(RetranslatorData config, params ItemData[] calcTags)
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter w = new BinaryWriter(ms);
            w.Write("1.0"); config.write(w); w.Write(calcTags.Length);
            foreach (ItemData tag in calcTags) tag.write(w);
            return new RetranslatorForm(new BinaryReader(new MemoryStream(ms.ToArray())));
        }

        /// <summary>
        /// This blob starts with a name string instead of "1.0"; the archive's settings follow only
        /// when an archive is given.
        /// </summary>
        static MessageReceiver receiver(MessageReceiverData config, ArchivatorData archive = null)
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter w = new BinaryWriter(ms);
            w.Write("Сообщения"); config.write(w);
            if (archive != null) archive.write(w);
            return new MessageReceiver(new BinaryReader(new MemoryStream(ms.ToArray())));
        }

        /// <summary>
        /// Single throws unless the form has exactly one TextBox; its lines are the messages
        /// received so far.
        /// </summary>
        static string[] lines(Form form) { return form.Controls.OfType<TextBox>().Single().Lines; }

        /// <summary>An OPC packet of device 3; pairs of tag id and value, all with the time now.</summary>
        static byte[] packet(params object[] idValues)
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter w = new BinaryWriter(ms);
            // The header is a byte 5, device id 3 and the tag count, which is half the argument
            // count: packet(INT_ID, 42) has a count of 1.
            w.Write((byte)5); w.Write((byte)3); w.Write((ushort)(idValues.Length / 2));
            for (int i = 0; i < idValues.Length; i += 2)
            {
                ushort id = (ushort)idValues[i];
                // Each tag is written as its id, the value encoded by the type in id >> 12,
                // quality 192, and the current local time in DateTime binary form.
                w.Write(id); OpcDevice.writeValue(w, idValues[i + 1], id >> 12); w.Write((ushort)192); w.Write(DateTime.Now.ToBinary());
            }
            return ms.ToArray();
        }

        static void send(ushort port, byte[] data)
        {
            using (UdpClient c = new UdpClient())
            {
                // The whole datagram is zipped; receive unzips the same way.
                byte[] zipped = Zip.zip(data);
                c.Send(zipped, zipped.Length, "127.0.0.1", port);
            }
        }

        /// <summary>Client request (notes §4.B): code, host, reply port [interval, device 3 with its tags].</summary>
        static void request(ushort port, byte code, ushort replyPort, ushort interval = 0, params ushort[] ids)
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter w = new BinaryWriter(ms);
            // Code, reply host and reply port are always written. The interval and a one-device
            // list (device 3 and its tag ids) follow only when ids are given, so the codes 0 and 1
            // sent here carry just the address.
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
            // Binds all interfaces on the port. ReceiveTimeout, in milliseconds, makes Receive
            // throw SocketException instead of blocking, and receive turns that into null.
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
            ushort serverPort = Poll.FreePort(), outPort = Poll.FreePort();
            // The test plays the data server of the retranslator's TCP route: the retranslator
            // connects to it.
            TcpListener dataServer = new TcpListener(IPAddress.Loopback, serverPort);
            dataServer.Start();
            RetranslatorData config = new RetranslatorData { InProtocol = Protocol.Tcp, OutProtocol = Protocol.Tcp, outTcpIP = "127.0.0.1", outTcpPort = outPort };
            config.tcpRoutes.Add(new RouteItem { ip = "127.0.0.1", port = serverPort });
            RetranslatorForm form = start(config);
            try
            {
                // The test connects as an output client first, then accepts the route connection
                // the retranslator opens.
                using (TcpClient client = new TcpClient("127.0.0.1", outPort) { ReceiveTimeout = 1000 })
                using (TcpClient source = dataServer.AcceptTcpClient())
                {
                    byte[] data = packet(INT_ID, 42), zipped = Zip.zip(data), got = null;
                    // sent again until the retranslator has taken the client's connection
                    for (int i = 0; i < 20 && got == null; i++)
                    {
                        // A frame is a 4-byte length in machine byte order, followed by the zipped
                        // packet.
                        source.GetStream().Write(BitConverter.GetBytes(zipped.Length), 0, 4);
                        source.GetStream().Write(zipped, 0, zipped.Length);
                        // A read that gets nothing within the 1 s ReceiveTimeout throws
                        // IOException, and the packet is sent again, up to 20 times.
                        try { got = Zip.unzip(ksTcpClient.readBytes(client.GetStream())); }
                        catch (IOException) { }
                    }
                    Assert.Equal(data, got);
                    // freed while its route is still connected: Mono 6.8 may end the process when it aborts
                    // a route thread that waits to reconnect
                    form.Free();
                    // Set to null so the finally block does not free the form a second time.
                    form = null;
                }
            }
            finally { if (form != null) form.Free(); dataServer.Stop(); }
        }

        [Fact]
        public void AsyncAndSendAllClientsGetValuesUntilHangUpOrExpiry()
        {
            ushort inPort = Poll.FreePort(), requests = Poll.FreePort(), asyncPort = Poll.FreePort(), allPort = Poll.FreePort();
            // requestInterval 8 is the registration lifetime the comments below count as 8 s.
            RetranslatorForm form = start(new RetranslatorData { inUdpPort = inPort, portClientIn = requests, requestAllAllowed = true, asyncClientsAllowed = true, requestInterval = 8 });
            using (UdpClient async = listen(asyncPort, 2000))
            using (UdpClient all = listen(allPort, 1000))
            try
            {
                // Each try sends a value and an async registration for INT_ID with interval 1, and
                // succeeds once a datagram reaches asyncPort; early tries may hit sockets that are
                // not listening yet.
                Assert.True(Poll.Until(() => { send(inPort, packet(INT_ID, 42)); request(requests, 3, asyncPort, 1, INT_ID); return receive(async) != null; }));
                request(requests, 1, allPort);
                // The send-all client counts as served only when a datagram carries the new value
                // 43, not a leftover 42.
                Assert.True(Poll.Until(() => { send(inPort, packet(INT_ID, 43)); OpcDevice d = receive(all); return d != null && Equals(d.GetValue(INT_ID), 43); }));

                request(requests, 3, asyncPort, 1, INT_ID);   // registered for 8 s more
                DateTime hangUp = DateTime.Now;
                request(requests, 0, asyncPort);
                // Each receive waits up to 2 s. Any datagram still arriving after the hang-up must
                // come within 6 s of it, before the 8 s registration would have run out.
                while (receive(async) != null)       // hung up: silent long before the registration ends
                    Assert.True(DateTime.Now < hangUp.AddSeconds(6));
                // the send-all registration (8 s) expires: forwarding stops
                Assert.True(Poll.Until(() => { send(inPort, packet(INT_ID, 44)); return receive(all) == null; }));
            }
            finally { form.Free(); }
        }

        [Fact]
        public void CalculatedTagIsSentOnChangesBeyondItsPercentApertureAndAfterItsTransmitInterval()
        {
            // NegatedSource is loaded from the test assembly. The tag has a 10 percent aperture, a
            // calculation every 1 s and a transmit interval of 3 s.
            FloatItemData tag = new FloatItemData { device = 3, id = CALC, calcInfo = new CalcInfo
            {
                AssemblyName = "weldeMex.Tests.dll", NamespaceName = "weldeMex.Tests", ClassName = "NegatedSource",
                aperture = 10, aperturePercent = true, calcInterval = 1, transmitInterval = 3
            } };
            ushort inPort = Poll.FreePort(), routePort = Poll.FreePort();
            RetranslatorData config = new RetranslatorData { inUdpPort = inPort, portClientIn = Poll.FreePort() };
            config.routes.Add(new RouteItem { ip = "127.0.0.1", port = routePort });
            RetranslatorForm form = start(config, tag);
            using (UdpClient route = listen(routePort, 5000))
            try
            {
                // Drains the route's datagrams until one carries CALC and returns its value, or
                // returns null after 5 s of silence.
                Func<float?> calc = () =>
                {
                    for (OpcDevice d; (d = receive(route)) != null; )
                        if (d.GetValue(CALC) != null) return (float)d.GetValue(CALC);
                    return null;
                };
                // Resent until the first calculated value, -10, reaches the route.
                Assert.True(Poll.Until(() => { send(inPort, packet(SOURCE, 10.0)); return calc() == -10f; }));
                send(inPort, packet(SOURCE, 10.5));   // 5 %: kept back
                send(inPort, packet(SOURCE, 12.0));   // 20 % of a negative value: sent
                float? value;
                while ((value = calc()) == -10f) { }  // -10 again after its transmit interval
                Assert.Equal(-12f, value);
                // unchanged: again after each transmit interval (3 s) only, not on each calculation (1 s)
                int resent = 0;
                // calc can block for up to 5 s, so the deadline is checked again after each value.
                // Over 7 s a 3 s interval gives about 2 resends, and the range 1 to 3 absorbs
                // timing at the edges.
                for (DateTime end = DateTime.Now.AddSeconds(7); DateTime.Now < end; )
                    if (calc() == -12f && DateTime.Now < end) resent++;
                Assert.InRange(resent, 1, 3);
            }
            finally { form.Free(); }
        }

        [Fact]
        public void GeneratorMessagesReachUdpAndTcpReceiversUntilHangUp()
        {
            ushort inPort = Poll.FreePort(), tcpPort = Poll.FreePort(), requests = Poll.FreePort(), udpPort = Poll.FreePort();
            // The message generator watches tag MESSAGE of device 3; output goes over TCP to
            // tcpPort.
            RetranslatorData config = new RetranslatorData { inUdpPort = inPort, OutProtocol = Protocol.Tcp, outTcpIP = "127.0.0.1", outTcpPort = tcpPort, portClientIn = requests,
                messageGenerator = new MessageGeneratorConfig { deviceID = 3, itemID = MESSAGE } };
            RetranslatorForm form = start(config);
            // The UDP receiver registers as an async client at the retranslator's request port;
            // the TCP receiver connects to its output port.
            MessageReceiver udp = receiver(new MessageReceiverData { udpPort = udpPort, asyncClient = true, serverIP = "127.0.0.1", serverPort = requests });
            MessageReceiver tcp = receiver(new MessageReceiverData { Protocol = Protocol.Tcp, tcpIP = "127.0.0.1", tcpPort = tcpPort });
            try
            {
                // sent until both receivers have registered / connected
                Assert.True(Poll.Until(() =>
                {
                    // Each packet carries a non-message tag OTHER next to MESSAGE, so the
                    // receivers must show only MESSAGE's text.
                    send(inPort, packet(OTHER, "не сообщение", MESSAGE, "Авария насоса"));
                    Thread.Sleep(500);
                    return lines(udp).Length > 0 && lines(tcp).Length > 0;
                }));
                foreach (MessageReceiver r in new[] { udp, tcp })
                {
                    // A shown line ends with a tab and the message text.
                    Assert.EndsWith("\tАвария насоса", lines(r)[0]);
                    Assert.DoesNotContain(lines(r), l => l.Contains("не сообщение"));
                }

                // Freeing the UDP receiver hangs it up. The test then binds the same port itself
                // and polls until a new message brings no datagram there.
                udp.Free();
                using (UdpClient after = listen(udpPort, 1000))
                    Assert.True(Poll.Until(() => { send(inPort, packet(MESSAGE, "Вторая")); return receive(after) == null; }));
            }
            finally { tcp.Free(); form.Free(); }
        }

        [Fact]
        public void MessageReceiverReadsTheMessageFromAnArchive()
        {
            string dir = Path.Combine(Path.GetTempPath(), "retrans-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            // One current record of tag MESSAGE is saved into a file archive in dir before the
            // receiver starts.
            new FileArchivatorController(dir).saveCurrents(new[] { new ArchivatorItem { item = new Item(3, MESSAGE, "Из архива", 192, DateTime.Now) } });
            MessageReceiverData config = new MessageReceiverData { Protocol = Protocol.None };
            // With Protocol.None, nothing arrives by network, so the line can only come from the
            // archive, which is read every interval of 1.
            config.archives.Add(new MessageReceiverData.ArchiveItem { archive = "Архив", device = 3, id = MESSAGE, interval = 1 });
            MessageReceiver form = receiver(config, new ArchivatorData { name = "Архив", Format = ArchiveFormat.File, dir = dir, inTcpIP = "" });
            try
            {
                Assert.True(Poll.Until(() => lines(form).Length > 0));
                Assert.EndsWith("\tИз архива", lines(form)[0]);
                new MessageReceiver(config).Free(); // from the settings alone: no archive records to read
            }
            finally { form.Free(); Directory.Delete(dir, true); }
        }

        [Fact]
        public void RetranslatorWindowShowsItsCounters()
        {
            ushort inPort = Poll.FreePort();
            RetranslatorForm form = start(new RetranslatorData { inUdpPort = inPort, portClientIn = Poll.FreePort() });
            try
            {
                form.Show();
                Application.DoEvents();
                // Private members are read by reflection: _udpData, its _udpClient (non-null once
                // listening), and _statistics with its getStr.
                const BindingFlags any = BindingFlags.NonPublic | BindingFlags.Instance;
                UdpData data = (UdpData)typeof(RetranslatorForm).GetField("_udpData", any).GetValue(form);
                Assert.True(Poll.Until(() => typeof(UdpData).GetField("_udpClient", any).GetValue(data) != null));   // listening
                send(inPort, packet(INT_ID, 42));
                ksContainer container = form.Controls[0].Controls.OfType<ksContainer>().Single();
                // After Show and DoEvents, the counter tree has been laid out with a real height.
                Assert.True(container.Tree.Height > 100);
                object statistics = typeof(RetranslatorForm).GetField("_statistics", any).GetValue(form);
                MethodInfo getStr = statistics.GetType().GetMethod("getStr", any);
                Assert.Equal("Получено", container.Tree.Nodes.First.Text);
                // getStr for the first node reads "1" once the single packet is counted.
                Assert.True(Poll.Until(() => (string)getStr.Invoke(statistics, new object[] { container.Tree.Nodes.First }) == "1"));
            }
            finally { form.Free(); }
        }
    }
}

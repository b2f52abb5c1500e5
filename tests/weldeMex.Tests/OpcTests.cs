using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using OpcServerStub;
using weldeMex;
using weldeMex.Device;
using weldeMex.KS;
using weldeMex.ProjectControl;
using weldeMex.Opc;
using weldeMex.ksOpcBrowser;
using Xunit;

namespace weldeMex.Tests
{
    /// <summary>
    /// OPC translator, OPC tag list (control request 2) and OPC browser against the OPC DA stand-in
    /// (stubs/OpcServerStub), whose tag values are functions of time (OpcStub.ValueAt).
    /// </summary>
    public class OpcTests
    {
        const string FURNACE = "OpcServerStub.Furnace.1";
        // tag id (type << 12 | slot), tree image, ItemID
        static readonly (ushort id, int image, string itemID)[] tags =
        {
            (11 << 12 | 1, 1, "Furnace.Temperature"), (12 << 12 | 2, 3, "Furnace.Mode"),
            (7 << 12 | 3, 0, "Furnace.Counters.Cycles"), (0 << 12 | 4, 2, "Furnace.Running"),
        };

        /// <summary>
        /// Builds a translator from the binary layout its constructor reads: a version string,
        /// TranslatorData using the same port for UDP and TCP, then a block holding the tags. The
        /// byte 3 is the same number the tests pass to GetValue.
        /// </summary>
        static TranslatorForm translator(Protocol protocol, ushort port)
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter w = new BinaryWriter(ms);
            w.Write("1.0");
            new TranslatorData { Protocol = protocol, interval = 1, udpPort = port, tcpIP = "127.0.0.1", tcpPort = port }.write(w);
            w.Write(1);
            w.Write(8); w.Write("Печь"); w.Write((byte)3); w.Write(tags.Length);
            foreach (var t in tags)
            {
                w.Write(t.image); w.Write(t.itemID); w.Write(t.id); w.Write(FURNACE); w.Write(t.itemID);
            }
            // The written bytes go into a new stream, so the reader starts at position 0 and sees
            // exactly what was written.
            return new TranslatorForm(new BinaryReader(new MemoryStream(ms.ToArray())));
        }

        [Fact]
        public void TranslatorSendsTheServerValuesByUdpAndToTcpClient()
        {
            // Each protocol gets its own port, form and receiver, and all of them are released in
            // finally before the next protocol starts.
            foreach (Protocol protocol in new[] { Protocol.Udp, Protocol.Tcp })
            {
                ushort port = Poll.FreePort();
                TranslatorForm form = translator(protocol, port);
                // For UDP the receiver listens on the port the translator sends to; for TCP it
                // connects to the translator at 127.0.0.1.
                UdpData data = protocol == Protocol.Udp ? new UdpData(port, false, true) : new UdpData("127.0.0.1", port, true);
                try
                {
                    // Waits up to 30 s until every tag has arrived; ?. keeps a tag with no item
                    // yet from throwing.
                    Assert.True(Poll.Until(() => tags.All(t => data.GetValue(3, t.id)?.measure.value != null), 30000));
                    foreach (var t in tags)
                    {
                        Item item = data.GetValue(3, t.id);
                        Assert.Equal(OpcStub.ValueAt(t.itemID, item.measure.time), item.measure.value);
                        // 192 is the OPC DA good quality.
                        Assert.Equal(192, item.measure.quality);
                        Assert.True(Math.Abs((DateTime.Now - item.measure.time).TotalSeconds) < 30);
                    }
                }
                finally
                {
                    data.Dispose();
                    form.Free();
                }
            }
        }

        [Fact]
        public void OpcTagListRequestListsServersBranchesAndTags()
        {
            // One port for the in-process server to listen on, and a separate one on which the
            // requester takes the reply.
            ushort port = Poll.FreePort(), replyPort = Poll.FreePort();
            Server.Instance.Settings = new Settings { protocol = Protocol.Udp, udpPort = port };
            try
            {
                byte[] reply = Requester.Instance.getOpcConfig("127.0.0.1", Protocol.Udp, port, replyPort);
                weldeMexTree tree = new weldeMexTree();
                // A host node (image 9) with an OPC folder (image 6) under it, which is the parent
                // the parsed reply hangs the servers on.
                ksNode folder = tree.Add(tree.Add(null, 0, "127.0.0.1", 9), 0, "OPC", 6);
                OpcStructureReader.CreateOpcServersNodes(folder, reply);

                Assert.Equal(new[] { FURNACE, "OpcServerStub.Boiler.1" }, folder.Children.Cast<ksNode>().Select(n => n.Text));
                ksNode furnace = folder.Children.First.Children.First;
                Assert.Equal("Furnace", furnace.Text);
                Assert.Equal(new[] { "Counters", "Temperature", "Power", "Running", "Mode" }, furnace.Children.Cast<ksNode>().Select(n => n.Text));
                // The path is server, Furnace, Counters, Cycles; Mode, the last child of Furnace,
                // must be a String item.
                ItemData cycles = (ItemData)furnace.Children.First.Children.First.Data;
                Assert.Equal(("Furnace.Counters.Cycles", FURNACE, "Int32"), (cycles.itemID, cycles.progID, ItemData.getType(cycles.id)));
                Assert.Equal("String", ItemData.getType(((ItemData)furnace.Children.Last.Data).id));
            }
            finally
            {
                // Protocol.None is set again so the listening server does not carry over into
                // other tests.
                Server.Instance.Settings = new Settings { protocol = Protocol.None };
            }
        }

        [Fact]
        public void OpcBrowserListsServersBrowsesOneAndShowsLiveValues()
        {
            using (OpcBrowser browser = new OpcBrowser())
            {
                Assert.Equal(new[] { FURNACE, "OpcServerStub.Boiler.1" }, browser.Tree.Nodes.Cast<ksNode>().Select(n => n.Text));
                ksNode server = browser.Tree.Nodes.First;
                // The test relies on expansion to browse the server and fill its branches.
                server.Expanded = true;
                ksNode cycles = server.Children.First.Children.First.Children.First;
                Assert.Equal("Cycles", cycles.Text);
                OpcItem item = (OpcItem)cycles.Data;
                Assert.Equal(0, cycles.ImageIndex);

                // Calls the private state-icon handler by reflection with a left click on the
                // server, in place of a real click; State must then be 1.
                typeof(OpcBrowser).GetMethod("tree_StateIconClick", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                    .Invoke(browser, new object[] { browser.Tree, new NodeMouseEventArgs(server, new System.Windows.Forms.MouseEventArgs(System.Windows.Forms.MouseButtons.Left, 1, 0, 0, 0)) });
                Assert.Equal(1, server.State);
                object first = item.value;
                // Polls up to 60 × 100 ms = 6 s for the value to differ from the first one read,
                // then checks it against ValueAt at the item's own time.
                for (int n = 0; n < 60 && Equals(item.value, first); n++)
                    Thread.Sleep(100);
                Assert.NotEqual(first, item.value);
                Assert.Equal(OpcStub.ValueAt(item.ItemID, item.time), item.value);
                browser.Close();
            }
        }
    }
}

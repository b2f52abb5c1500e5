/*
 * Builds a UDP mnemo storage server from a serialized folder-storage configuration and drives it
 * with a MnemoStorageUdpClient that listens on a second free port. Once a ping shows the server is
 * listening, the test creates the database, saves one draft, reads it back and checks the next
 * free draft id. It then plays a foreign peer with a raw UdpClient to show that SyncRequest skips
 * a packet that is not its answer and returns the one that is. The finally block disposes the
 * client and the server and removes the temporary folder.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using weldeMex;
using weldeMex.MnemoStorage;
using Xunit;

namespace weldeMex.Tests
{
    public class NamesTests
    {
        /// <summary>
        /// A mnemo storage served over UDP (folder storage, access "client"): the client's request
        /// codes reach the server's StorageRequest cases and the server's replies come back.
        /// </summary>
        [Fact]
        public void MnemoStorageServerAnswersTheUdpClient()
        {
            // A GUID-named folder under the temp path keeps runs from sharing stored drafts; the
            // finally block deletes it.
            string dir = Path.Combine(Path.GetTempPath(), "weldeMex-names-" + Guid.NewGuid().ToString("N"));
            // port is where the server listens; self is the client's own receiving port, where
            // both the replies and the fake peer's packets arrive.
            ushort port = Poll.FreePort(), self = Poll.FreePort();
            MnemoStorageData config = new MnemoStorageData { Format = ArchiveFormat.File, Access = ArchiveAccess.Client, Protocol = Protocol.Udp, udpPort = port, dir = dir };
            MemoryStream ms = new MemoryStream();
            BinaryWriter w = new BinaryWriter(ms);
            // The blob is laid out as a host config carries a module: the version string first,
            // then the configuration.
            w.Write("1.0");
            config.write(w);
            // The bytes are copied into a new MemoryStream so the reader starts at position 0.
            MnemoStorageServer server = new MnemoStorageServer(new BinaryReader(new MemoryStream(ms.ToArray())));
            MnemoStorageUdpClient client = new MnemoStorageUdpClient("m", "127.0.0.1", port, "127.0.0.1", self) { Timeout = 10 };
            client.Run();
            try
            {
                // The server comes up on its own, so ping is polled for up to 30 s before any
                // storage request.
                Assert.True(Poll.Until(() => client.ping(), 30000));   // the server listens
                Assert.False(client.dbExists());
                client.createDB();
                Assert.True(client.dbExists());
                // The free id is asked for before the save; once that id is stored, the next free
                // id is one higher, as checked below.
                MnemoStorageDraftData draft = new MnemoStorageDraftData { id = client.getFreeDraftID(), name = "Схема 1", time = new DateTime(2026, 3, 1, 10, 0, 0), bytes = new byte[] { 1, 2, 3 } };
                client.save("оператор", "", new byte[] { 9 }, new[] { draft }, true);
                // Only the id is set; getDraft fills in the name and bytes stored under it.
                MnemoStorageDraftData read = new MnemoStorageDraftData { id = draft.id };
                client.getDraft(read);
                Assert.Equal("Схема 1", read.name);
                Assert.Equal(draft.bytes, read.bytes);
                Assert.Equal(draft.id + 1, client.getFreeDraftID());

                // a request from another peer that comes first is not taken for the answer
                using (UdpClient peer = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
                {
                    // The peer waits for the client's request and then answers twice: first with a
                    // packet packed with a host and port, then with one packed with an empty host
                    // and port 0.
                    Thread answer = new Thread(() =>
                    {
                        IPEndPoint from = null;
                        peer.Receive(ref from);
                        foreach (byte[] b in new[] { client.pack(new byte[] { 7 }, 1, "127.0.0.1", 1), client.pack(new byte[] { 1 }, 1, "", 0) })
                            peer.Send(b, b.Length, "127.0.0.1", self);
                    });
                    answer.Start();
                    // The request goes to the peer's ephemeral port; getting { 1 } back shows the
                    // earlier packet with payload { 7 } was not taken as the answer.
                    Assert.Equal(new byte[] { 1 }, client.SyncRequest(1, new byte[0], "127.0.0.1", self, "127.0.0.1", (ushort)((IPEndPoint)peer.Client.LocalEndPoint).Port, 10));
                    // Joined before the using block disposes the peer socket that the thread still
                    // uses.
                    answer.Join();
                }
            }
            finally
            {
                client.Dispose();
                server.Dispose();
                if (Directory.Exists(dir)) Directory.Delete(dir, true);
            }
        }
    }
}

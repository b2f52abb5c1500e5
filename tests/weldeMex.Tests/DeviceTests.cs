/*
 * Checks that tag values survive the trip from a translator-side OpcDevice into a UdpData
 * receiver, once as a UDP datagram and once as a framed TCP stream. It also checks that Item
 * records survive Item.toBytes, Zip.unzip and Item.read. packet builds the bytes for device 7 from
 * the shared ids, values and time arrays. assertReceived polls the receiver until every tag has
 * arrived, then compares value, quality and timestamp index by index.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using weldeMex.Device;
using Xunit;

namespace weldeMex.Tests
{
    public class DeviceTests
    {
        /// <summary>
        /// Each id keeps a tag number in its low 12 bits and a code in the upper bits. The codes
        /// line up index by index with values, and with the type order of the array in
        /// ItemRecordsOfEachTypeSurviveToBytesAndRead (0 bool, 7 int, 10 float, 11 double, 12
        /// string, 13 DateTime).
        /// </summary>
        static readonly int[] ids = { 0 << 12 | 1, 7 << 12 | 2, 10 << 12 | 3, 11 << 12 | 4, 12 << 12 | 5, 13 << 12 | 6 };
        static readonly object[] values = { true, -123456, 1.5f, 2.25e-3, "давление", new DateTime(2023, 1, 2, 3, 4, 5) };
        /// <summary>
        /// The milliseconds make the comparison fail if sub-second precision is lost in the packet.
        /// </summary>
        static readonly DateTime time = new DateTime(2024, 3, 5, 10, 20, 30, 400, DateTimeKind.Local);

        // A translator-side device holding the tags, as TranslatorForm/ManualInput fill one.
        static byte[] packet()
        {
            // Device number 7 is the one assertReceived looks the tags up under in the receiver.
            OpcDevice source = new OpcDevice() { ID = 7 };
            for (int i = 0; i < ids.Length; i++)
            {
                source.SetValue((ushort)ids[i], values[i]);
                // 192 + i gives every tag a different quality, so a tag stored under the wrong id
                // fails the quality check.
                source.SetQuality((ushort)ids[i], (ushort)(192 + i));
                source.SetTime((ushort)ids[i], time.AddSeconds(i));
            }
            return source.CreateUdpPacket(OpcDevice.PACKET_TYPE_OPC, ids);
        }

        static void assertReceived(UdpData data, Action send)
        {
            // The send action runs on every poll round, because a datagram sent before the
            // receiver listens is lost. A round succeeds only once all six tags have a value.
            Assert.True(Poll.Until(() => { send(); Thread.Sleep(100); return ids.All(id => data.GetValue(7, (ushort)id)?.measure.value != null); }));
            for (int i = 0; i < ids.Length; i++)
            {
                Item item = data.GetValue(7, (ushort)ids[i]);
                Assert.Equal(values[i], item.measure.value);
                Assert.Equal(192 + i, item.measure.quality);
                Assert.Equal(time.AddSeconds(i), item.measure.time);
            }
        }

        [Fact]
        public void UdpPacketOfEachTypeIsStoredByDevice()
        {
            byte[] bytes = packet();
            ushort port = Poll.FreePort();
            // Disposed in finally, so the receiving port is released even when an assertion fails.
            UdpData data = new UdpData(port, false, true);
            try
            {
                using (UdpClient sender = new UdpClient())
                    assertReceived(data, () => sender.Send(bytes, bytes.Length, "127.0.0.1", port));
            }
            finally { data.Dispose(); }
        }

        [Fact]
        public void TcpFramedPacketsReachTheConnectingUdpData()
        {
            // Port 0 lets the system pick a free port, which is read back from LocalEndpoint for
            // the UdpData that connects to it.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            UdpData data = new UdpData("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port, true);
            try
            {
                // Gives UdpData up to 50 × 100 ms to connect before the blocking accept.
                for (int n = 0; n < 50 && !listener.Pending(); n++)
                    Thread.Sleep(100);
                using (TcpClient client = listener.AcceptTcpClient())
                {
                    // writeBytes frames the packet on the stream. It is written only once, so
                    // assertReceived gets an empty send action and only polls.
                    ksTcpClient.writeBytes(client.GetStream(), packet());
                    assertReceived(data, () => { });
                    // freed while connected: Mono 6.8 can end the process aborting a thread whose read the peer's close just broke off
                    data.Dispose();
                }
            }
            finally
            {
                // Called again after the dispose inside the using block, so the receiver is freed
                // on every path, including a failed assertion.
                data.Dispose();
                listener.Stop();
            }
        }

        [Fact]
        public void ItemRecordsOfEachTypeSurviveToBytesAndRead()
        {
            // Index i holds the type whose code appears as i in the upper bits of its id below,
            // matching the codes used in ids above.
            object[] all = { true, (byte)200, (sbyte)-5, (ushort)60000, 4000000000u, 18000000000000000000ul, (short)-300,
                -70000, -5000000000L, 12.345m, 1.25f, -2.5e100, "строка", new DateTime(2022, 12, 31, 23, 59, 59, DateTimeKind.Utc) };
            Item[] items = new Item[all.Length];
            // Device i+1, id i<<12|i, quality 192+i and time i minutes on, so every field differs
            // between records.
            for (int i = 0; i < all.Length; i++)
                items[i] = new Item((byte)(i + 1), (ushort)(i << 12 | i), all[i], (ushort)(192 + i), time.AddMinutes(i));

            // Item.toBytes output goes through Zip.unzip before Item.read, so the test covers the
            // compressed form.
            Item[] read = Item.read(Zip.unzip(Item.toBytes(items)));

            Assert.Equal(all.Length, read.Length);
            for (int i = 0; i < all.Length; i++)
            {
                Assert.Equal(i + 1, read[i].device);
                Assert.Equal(i << 12 | i, read[i].id);
                Assert.Equal(all[i], read[i].measure.value);
                Assert.Equal(192 + i, read[i].measure.quality);
                Assert.Equal(time.AddMinutes(i), read[i].measure.time);
            }
            // A null array still produces bytes, and they read back as an empty array.
            Assert.Empty(Item.read(Zip.unzip(Item.toBytes(null))));
        }
    }
}

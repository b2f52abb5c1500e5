/*
 * Acts as a UDP client for a remote archive. Each query sends a request code and a payload through
 * the inherited SyncRequest, addressed from the self host and port to the archive host and port,
 * then decodes the reply. A null reply becomes false or an empty array instead of reaching the
 * parsers.
 */
using System;
using System.Linq;
using System.IO;
using System.Threading;

namespace weldeMex.Archivator
{
    public class ArchiveUdpClient : ksUdpClient, IArchive
    {
        /// <summary>
        /// Shared zero-length payload for requests that carry no arguments.
        /// </summary>
        private byte[] _emptyBytes = new byte[0];
        private string _archiveHost;
        private ushort _archivePort;
        private string _selfHost;
        private ushort _selfPort;
        public int Timeout { get; set; }

        public ArchiveUdpClient(string archiveHost, ushort archivePort, string selfHost, ushort selfPort)
        {
            _archiveHost = archiveHost;
            _archivePort = archivePort;
            _selfHost = selfHost;
            _selfPort = selfPort;

            // Sets the base client's InPort to the same self port that every request passes as its
            // own endpoint.
            InPort = selfPort;
            Timeout = 10;
        }

        /// <summary>
        /// Every query goes through here, so all share the same endpoints and the Timeout value
        /// current at call time.
        /// </summary>
        private byte[] createRequest(byte request, byte[] bytes)
        {
            return SyncRequest(request, bytes, _selfHost, _selfPort, _archiveHost, _archivePort, Timeout);
        }

        public bool dbExists()
        {
            byte[] buffer = createRequest((byte)RequestType.DBEXISTS, _emptyBytes);            
            return buffer != null && getBoolResult(buffer);
        }

        public Device.Item[] getCurrents()
        {
            byte[] buffer = createRequest((byte)RequestType.CURRENTS, _emptyBytes);
            if (buffer != null)
            {
                // Current device items arrive zipped and are unzipped before parsing.
                return Device.Item.read(Zip.unzip(buffer));
            }
            return new Device.Item[0];
        }

        public Range[] getWorkSessions()
        {
            byte[] buffer = createRequest((byte)RequestType.GET_SESSIONS, _emptyBytes);
            if (buffer != null)
            {
                // Session ranges, unlike the item replies, are parsed without unzipping.
                return Range.fromBytes(buffer);
            }
            return new Range[0];
        }

        public Device.Item[] getTable(string table, DateTime time)
        {
            using (MemoryStream ms = new MemoryStream())
            using (BinaryWriter writer = new BinaryWriter(ms))
            {
                // Payload layout is a length-prefixed table name followed by the 64-bit
                // DateTime.ToBinary value, and the archive side has to read them in this order.
                writer.Write(table);
                writer.Write(time.ToBinary());

                byte[] buffer = createRequest((byte)RequestType.READ_TABLE, ms.ToArray());
                if (buffer != null)
                {
                    return Device.Item.read(Zip.unzip(buffer));
                }
                return new Device.Item[0];
            }
        }
    }
}

/*
 * Requests archive data from a remote archive server over TCP. Each public method sends a one-byte
 * request code through the inherited doRequest, and the overridden process carries out the
 * exchange on the network stream. Replies come back as byte arrays that are decoded into Item
 * arrays, session ranges or a yes/no flag. A null reply becomes an empty array or false.
 */
using System;
using System.IO;
using System.Net.Sockets;
using weldeMex.MacroCode;

namespace weldeMex.Archivator
{
    public class ArchiveTcpClient: StorageTcpClient, IArchive {
        public ArchiveTcpClient(String host, UInt16 port)
			:base(host, port){
        }

        // Requests
        // ------------------------------------------------

        public bool dbExists() {
            byte[] result = (byte[])doRequest((byte)RequestType.DBEXISTS, null); // dbExists
            // Yes only when the reply is exactly one byte equal to 1. On a closed stream ReadByte
            // returns -1, which the cast in process turns into 255, so it reads as false.
            return result != null && result.Length == 1 && result[0] == 1;
        }

        public weldeMex.Device.Item[] getCurrents() {
            byte[] result = (byte[])doRequest((byte)RequestType.CURRENTS, null); // getCurrents
            // The reply is unzipped before Item.read decodes it; a null reply gives an empty
            // array, not null.
            if (result != null)
                return weldeMex.Device.Item.read(Zip.unzip(result));
            else
                return new weldeMex.Device.Item[0];
        }

        public Range[] getWorkSessions() {
            byte[] result = (byte[])doRequest((byte)RequestType.GET_SESSIONS, null); // getWorkSessions
            if (result != null)
                return Range.fromBytes(result);
            else
                return new Range[0];
        }

        public weldeMex.Device.Item[] getTable(String table, DateTime time) {
            using (MemoryStream stream = new MemoryStream()) {
                using (BinaryWriter writer = new BinaryWriter(stream)) {
                    // The request body is the table name as a length-prefixed string, then the
                    // time as a 64-bit ToBinary value, in the order the file archive server reads
                    // them back.
                    writer.Write(table);
                    writer.Write(time.ToBinary());
                    byte[] result = (byte[])doRequest((byte)RequestType.READ_TABLE, stream.ToArray()); // getTable
                    if (result != null)
                        return weldeMex.Device.Item.read(Zip.unzip(result));
                    else
                        return new weldeMex.Device.Item[0];
                }
            }
        }

        // Protected members
        // ------------------------------------------------------

        protected override object process(byte request, object obj, NetworkStream stream) {
            // The code goes out before any payload; the server reads this single byte to choose
            // its handler.
            stream.WriteByte(request);
            switch (request) {
                case (byte)RequestType.CURRENTS: // getCurrents
                case (byte)RequestType.GET_SESSIONS: // getWorkSessions
                    return ksTcpClient.readBytes(stream);
                case (byte)RequestType.READ_TABLE: // getTable
                    ksTcpClient.writeBytes(stream, (byte[])obj);
                    return ksTcpClient.readBytes(stream);
                case (byte)RequestType.DBEXISTS: // dbExists: the server answers one raw byte
                    return new byte[] { (byte)stream.ReadByte() };
                default:
                    // Other codes are left to the base client.
                    return base.process(request, obj, stream);
            }
        }
    }
}

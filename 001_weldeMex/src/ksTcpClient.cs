/*
 * Provides static helpers for the framing used on the storage connection. Int32 values are written
 * as 4 little-endian bytes by BinaryWriter, and DateTime values as the 8-byte Int64 from ToBinary.
 * Byte arrays are written as a 4-byte length followed by the data. The read methods mirror the
 * write methods and loop until the exact number of bytes has arrived, throwing
 * EndOfStreamException if the peer closes first. getIP resolves a host string to a single address.
 */
namespace weldeMex
{
    using System;
    using System.IO;
    using System.Net;
    using System.Net.Sockets;

    public class ksTcpClient
    {
        public static byte[] readBytes(NetworkStream stream)
        {
            byte[] bytes = new byte[4];
            // A single Read may return fewer than 4 bytes, so reading continues until all 4 are
            // filled.
            readFully(stream, bytes);
            int length;
            using(MemoryStream ms = new MemoryStream(bytes))
            {
                using(BinaryReader br = new BinaryReader(ms))
                {
                    length = br.ReadInt32();
                }
            }
            // A negative length cannot be a frame size, and it would also make the buffer size
            // below negative.
            if (length < 0)
            {
                throw new InvalidDataException();
            }

            using (MemoryStream data = new MemoryStream())
            {
                // The buffer is capped at 81920 bytes, so large frames are read in chunks: a
                // length of 200000 is requested as 81920, 81920, then 36160. A length of 0 gives
                // an empty buffer, skips the loop and returns an empty array.
                byte[] buffer = new byte[Math.Min(length, 81920)];
                int count = length;
                while (count > 0)
                {
                    int requested = Math.Min(count, buffer.Length);
                    int readed = stream.Read(buffer, 0, requested);
                    if (readed <= 0)
                    {
                        throw new EndOfStreamException();
                    }
                    // A short read is not an error. It is only logged, and the loop continues with
                    // the remainder.
                    if (readed != requested)
                    {
                        weldeMexForm.Instance.addLogLine(String.Format("TcpClient: Чтение порции данных ({0} байт из {1}).", readed, count));
                    }
                    data.Write(buffer, 0, readed);
                    count -= readed;
                }
                return data.ToArray();
            }
        }

        public static int readInt(NetworkStream stream)
        {
            byte[] bytes = new byte[4];
            readFully(stream, bytes);
            using (MemoryStream ms = new MemoryStream(bytes))
            {
                using (BinaryReader br = new BinaryReader(ms))
                {
                    return br.ReadInt32();
                }
            }
        }

        public static DateTime readTime(NetworkStream stream)
        {
            byte[] bytes = new byte[8];
            readFully(stream, bytes);
            using (MemoryStream ms = new MemoryStream(bytes))
            {
                using (BinaryReader br = new BinaryReader(ms))
                {
                    return DateTime.FromBinary(br.ReadInt64());
                }
            }
        }

        /// <summary>
        /// Fills the whole array, retrying after partial reads. A Read that returns 0 means the
        /// connection closed.
        /// </summary>
        private static void readFully(NetworkStream stream, byte[] bytes)
        {
            int offset = 0;
            while (offset < bytes.Length)
            {
                int readed = stream.Read(bytes, offset, bytes.Length - offset);
                if (readed <= 0)
                {
                    throw new EndOfStreamException();
                }
                offset += readed;
            }
        }

        /// <summary>
        /// The 4-byte length prefix is produced by BinaryWriter on a fixed 4-byte buffer, so it
        /// matches what readBytes decodes with BinaryReader.
        /// </summary>
        public static void writeBytes(NetworkStream stream, byte[] bytes)
        {
            byte[] bLen = new byte[4];
            using (MemoryStream ms = new MemoryStream(bLen))
            {
                using (BinaryWriter bw = new BinaryWriter(ms))
                {
                    bw.Write(bytes.Length);
                }
            }
            stream.Write(bLen, 0, bLen.Length);
            stream.Write(bytes, 0, bytes.Length);
        }

        public static void writeInt(NetworkStream stream, int i)
        {
            using (MemoryStream ms = new MemoryStream())
            {

                using (BinaryWriter bw = new BinaryWriter(ms))
                {
                    bw.Write(i);
                    byte[] bytes = ms.ToArray();
                    stream.Write(bytes, 0, bytes.Length);
                }
            }
        }

        /// <summary>
        /// Sends the 8-byte ToBinary form, which readTime turns back into a DateTime with
        /// FromBinary, keeping the DateTimeKind.
        /// </summary>
        public static void writeTime(NetworkStream stream, DateTime time)
        {
            using (MemoryStream ms = new MemoryStream())
            {

                using (BinaryWriter bw = new BinaryWriter(ms))
                {
                    bw.Write(time.ToBinary());
                    byte[] bytes = ms.ToArray();
                    stream.Write(bytes, 0, bytes.Length);
                }
            }
        }
      
        /// <summary>
        /// Resolves in this order: blank or whitespace gives IPAddress.Any, and a literal address
        /// is parsed directly. The local machine's own name, compared case-insensitively, gives the
        /// loopback address. Any other name is looked up in DNS and the first returned address is
        /// used, which may be IPv4 or IPv6. An empty result ends in an exception.
        /// </summary>
        public static IPAddress getIP(string host)
        {
            if (host.Trim() == "")
            {
                return IPAddress.Any;
            }
            IPAddress ip;
            if (IPAddress.TryParse(host, out ip))
            {
                return ip;
            }
            if (Dns.GetHostName().ToUpper() == host.ToUpper())
            {
                return IPAddress.Loopback;
            }
            IPAddress[] addresses = Dns.GetHostAddresses(host);
            if (addresses.Length > 0)
            {
                return addresses[0];
            }
            throw new Exception();
        }
    }

}

/*
 * Gzip-compresses and decompresses whole byte arrays in memory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.IO.Compression;

namespace weldeMex
{
    public class Zip
    {
        public static byte[] zip(byte[] buffer)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                using (GZipStream gz = new GZipStream(ms, CompressionMode.Compress))
                {
                    gz.Write(buffer, 0, buffer.Length);
                    // Closing the gzip stream flushes the remaining compressed data and trailer
                    // into ms; ToArray still works on a closed MemoryStream.
                    gz.Close();
                    return ms.ToArray();
                }
            }
        }

        /// <summary>
        /// The input must be a complete gzip stream; all decompressed bytes are copied into a
        /// growing buffer and returned.
        /// </summary>
        public static byte[] unzip(byte[] buffer)
        {
            using (MemoryStream ms = new MemoryStream(buffer))
            {
                using (GZipStream gz = new GZipStream(ms, CompressionMode.Decompress))
                {
                    using (MemoryStream res = new MemoryStream())
                    {
                        gz.CopyTo(res); gz.Close();
                        return res.ToArray();
                    }
                }
            }
        }
    }
}

/*
 * Talks to a storage server over TCP with one request per connection. Each public method calls the
 * inherited doRequest with a request code and a payload, and doRequest calls back into process.
 * process writes the code byte, sends the payload and reads the reply in the form that request
 * uses. A reply is a length-prefixed byte array, a 4-byte int, or a single confirmation byte where
 * 1 means success. Byte-array replies go through checkError for a three-byte error marker and are
 * then parsed with BinaryReader. save and trimHistory build their payloads with BinaryWriter into
 * one byte array before sending.
 */
namespace weldeMex.MnemoStorage
{
    using System;
    using System.IO;
    using System.Net.Sockets;

    public class MnemoStorageTcpClient : StorageTcpClient, IMnemoStorage
    {
        public string _name;

        public MnemoStorageTcpClient(string name, string host, ushort port)
            : base(host, port)
        {
            _name = name;
        }

        /// <summary>
        /// Returns the raw reply bytes unparsed. A failed request makes doRequest yield null, and
        /// checkError lets null through, so callers can receive null.
        /// </summary>
        public byte[] getStructure(int historyID)
        {
            byte[] structure = (byte[])doRequest((byte)StorageRequest.GetObject, historyID);
            checkError(structure);
            return structure;
        }

        /// <summary>
        /// Fills the passed object in place. The reply holds an Int64 time from DateTime.ToBinary,
        /// then a length-prefixed string, then an Int32 count and that many bytes. An empty reply
        /// leaves data unchanged. size is taken from the bytes actually read, which can be fewer
        /// than the count if the reply is short.
        /// </summary>
        public void getDraft(MnemoStorageDraftData data)
        {
            byte[] bytes = (byte[])doRequest((byte)StorageRequest.GetData, data.id);
            checkError(bytes);
            if (bytes.Length > 0)
            {
                using(MemoryStream stream = new MemoryStream(bytes))
                {
                    using (BinaryReader binaryReader = new BinaryReader(stream))
                    {
                        data.time = DateTime.FromBinary(binaryReader.ReadInt64());
                        data.name = binaryReader.ReadString();
                        data.bytes = binaryReader.ReadBytes(binaryReader.ReadInt32());
                        data.size = data.bytes.Length;
                    }
                }
            }
        }

        /// <summary>
        /// Int32.MinValue is treated as the server's failure value. A failed connection makes
        /// doRequest return null, and unboxing null to int throws, so that case also ends in an
        /// exception.
        /// </summary>
        public int getFreeDraftID()
        {
            int id = (int)doRequest((byte)StorageRequest.GetFreeDataID, null);
            if (id == Int32.MinValue)
            {
                throw new Exception();
            }
            else
            {
                return id;
            }
        }

        /// <summary>
        /// The reply holds two length-prefixed zipped sections, history first and structure second.
        /// Each is unzipped and parsed only when non-empty. A missing section keeps the empty array
        /// set above, and an empty reply returns both arrays empty.
        /// </summary>
        public HistoryData getHistory()
        {
            byte[] bytes = (byte[])doRequest((byte)StorageRequest.GetObjects, null);
            checkError(bytes);
            HistoryData data = new HistoryData() { history = new HistoryItem[0], structure = new StructureItem[0] };
            if (bytes.Length > 0)
            {
                using (MemoryStream stream = new MemoryStream(bytes))
                {
                    using (BinaryReader binaryReader = new BinaryReader(stream))
                    {
                        bytes = binaryReader.ReadBytes(binaryReader.ReadInt32());
                        if (bytes.Length > 0)
                        {
                            data.history = MnemoStorages.parseHistory(Zip.unzip(bytes));
                        }
                        bytes = binaryReader.ReadBytes(binaryReader.ReadInt32());
                        if (bytes.Length > 0)
                        {
                            data.structure = MnemoStorages.parseStructure(Zip.unzip(bytes));
                        }
                    }
                }
            }
            return data;
        }

        /// <summary>
        /// The payload order is: user, comment, structure length and bytes, the history flag, the
        /// draft count, then for each draft its id, name, binary time, length and bytes. This
        /// per-draft order differs from the one getDraft reads, so each layout must stay matched
        /// with its own server side. Any confirmation other than 1, including -1 from a closed
        /// stream, throws.
        /// </summary>
        public void save(string user, string comment, byte[] structure, 
            MnemoStorageDraftData[] newDrafts, bool history)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                using (BinaryWriter writer = new BinaryWriter(stream))
                {
                    writer.Write(user);
                    writer.Write(comment);
                    writer.Write(structure.Length);
                    writer.Write(structure);
                    writer.Write(history);
                    writer.Write(newDrafts.Length);
                    foreach(MnemoStorageDraftData data in newDrafts)
                    {
                        writer.Write(data.id);
                        writer.Write(data.name);
                        writer.Write(data.time.ToBinary());
                        writer.Write(data.bytes.Length);
                        writer.Write(data.bytes);
                    }
                    // ToArray returns only what has been written so far, so all writes must come
                    // before this line.
                    int confirm = (int)doRequest((byte)StorageRequest.SaveStructure, stream.ToArray());
                    if (confirm != 1)
                    {
                        throw new Exception();
                    }
                }
            }
        }

        /// <summary>
        /// Sends two counted lists of Int32 IDs, history IDs first. Either list may be empty and is
        /// then sent as a zero count.
        /// </summary>
        public void trimHistory(int[] historyIDs, int[] draftsIDs)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                using (BinaryWriter writer = new BinaryWriter(stream))
                {
                    writer.Write(historyIDs.Length);
                    foreach(int id in historyIDs)
                    {
                        writer.Write(id);
                    }
                    writer.Write(draftsIDs.Length);
                    foreach(int id in draftsIDs)
                    {
                        writer.Write(id);
                    }
                    int confirm = (int)doRequest((byte)StorageRequest.TrimHistory, stream.ToArray());
                    if (confirm != 1)
                    {
                        throw new Exception();
                    }
                }
            }
        }

        public void dropDB()
        {
            int confirm = (int)doRequest((byte)StorageRequest.DropDB, null);
            if (confirm != 1)
            {
                throw new Exception();
            }
        }

        /// <summary>
        /// Returns false for any reply byte other than 1. A failed connection makes doRequest
        /// return null, and the int cast rejects that with an exception instead of returning false.
        /// </summary>
        public bool dbExists()
        {
            int confirm = (int)doRequest((byte)StorageRequest.DBExists, null);
            return (confirm == 1);
        }

        public void createDB()
        {
            int confirm = (int)doRequest((byte)StorageRequest.CreateDB, null);
            if (confirm != 1)
            {
                throw new Exception();
            }
        }

        /// <summary>
        /// Follows the same pattern as dbExists: only a reply byte of 1 counts as a working
        /// connection.
        /// </summary>
        public bool ping()
        {
            int confirm = (int)doRequest((byte)StorageRequest.GetConnectionIndent, null);
            return (confirm == 1);
        }

        /// <summary>
        /// The request code byte always goes first, and GetObject and GetData then send the ID as a
        /// 4-byte int. Single-byte replies come from ReadByte, which returns -1 if the server
        /// closes first. Other codes fall through to the base class, which throws
        /// NotImplementedException.
        /// </summary>
        protected override object process(byte request, object obj, NetworkStream stream)
        {
            stream.WriteByte(request);
            switch (request)
            {
                case (byte)StorageRequest.GetObject:
                case (byte)StorageRequest.GetData:
                    ksTcpClient.writeInt(stream, (int)obj);
                    return ksTcpClient.readBytes(stream);

                case (byte)StorageRequest.GetFreeDataID:
                    return ksTcpClient.readInt(stream);

                case (byte)StorageRequest.GetObjects:
                    return ksTcpClient.readBytes(stream);

                case (byte)StorageRequest.SaveStructure:
                case (byte)StorageRequest.TrimHistory:
                    ksTcpClient.writeBytes(stream, (byte[])obj);
                    return stream.ReadByte();

                case (byte)StorageRequest.DropDB:
                case (byte)StorageRequest.DBExists:
                case (byte)StorageRequest.CreateDB:
                case (byte)StorageRequest.GetConnectionIndent:
                    return stream.ReadByte();
            }
            return base.process(request, obj, stream);
        }

        /// <summary>
        /// An error reply is exactly three bytes, all equal to 5. Anything else passes without
        /// effect, including null, other lengths, or three bytes holding any other value.
        /// </summary>
        private void checkError(byte[] bytes)
        {
            if ((bytes != null) && (bytes.Length == 3))
            {
                for (int index = 0; index < 3; index++)
                {
                    if (bytes[index] != 5)
                    {
                        return;
                    }
                }
                throw new Exception();
            }
        }

    }
}

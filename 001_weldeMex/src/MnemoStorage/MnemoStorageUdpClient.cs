/*
 * Talks to a storage service over UDP. Every operation packs its arguments with a BinaryWriter,
 * sends them with a request code through SyncRequest and decodes the reply. All calls go through
 * createRequest, which passes the local and storage endpoints and Timeout and runs checkError on
 * the reply before any decoding. Operations with a boolean reply throw a bare Exception when it is
 * false, except dbExists and ping, which return it.
 */
using System;
using System.IO;

namespace weldeMex.MnemoStorage
{
    class MnemoStorageUdpClient : ksUdpClient, IMnemoStorage
    {
        string _storageHost;
        ushort _storagePort;
        string _selfHost;
        ushort _selfPort;
        public String name;
        public Int32 Timeout { get; set; }

        public MnemoStorageUdpClient(string name, string storageHost, ushort storagePort, string selfHost, ushort selfPort)
        {
            this.name = name;
            _storageHost = storageHost;
            _storagePort = storagePort;
            _selfHost = selfHost;
            _selfPort = selfPort;
            // The listening port equals the self port reported with each request, so replies come
            // back to this client.
            InPort = selfPort;
            // Default passed to SyncRequest on every call; callers may change it between requests.
            Timeout = 10;
        }

        public byte[] getStructure(Int32 historyID)
        {
            return checkResult( createRequest( (byte)StorageRequest.GetObject, packID(historyID)));
        }

        public void getDraft(MnemoStorageDraftData data)
        {
            byte[] bytes = createRequest((byte)StorageRequest.GetData, packID(data.id));
            // An empty reply leaves data unchanged. Otherwise the reply holds an Int64 binary
            // DateTime, a string name, and an Int32 length followed by that many bytes.
            if (bytes.Length > 0)
            {
                using (MemoryStream ms = new MemoryStream(bytes))
                using (BinaryReader reader = new BinaryReader(ms))
                {
                    data.time = DateTime.FromBinary(reader.ReadInt64());
                    data.name = reader.ReadString();
                    data.bytes = reader.ReadBytes(reader.ReadInt32());
                    data.size = data.bytes.Length;
                }
            }
        }

        public Int32 getFreeDraftID()
        {
            return getIntResult(createRequest((byte)StorageRequest.GetFreeDataID, new byte[0]));
        }

        public HistoryData getHistory()
        {
            byte[] bytes = createRequest((byte)StorageRequest.GetObjects, new byte[0]);
            // Empty arrays are the defaults, so callers get empty history and structure instead of
            // null when the reply or a block is empty.
            HistoryData data = new HistoryData() { history = new HistoryItem[0], structure = new StructureItem[0] };
            if (bytes.Length > 0)
            {
                using (MemoryStream stream = new MemoryStream(bytes))
                using (BinaryReader reader = new BinaryReader(stream))
                {
                    // The reply has two Int32 length-prefixed compressed blocks, history first and
                    // structure second; each is unzipped and parsed only when it is non-empty.
                    bytes = reader.ReadBytes(reader.ReadInt32());
                    if( bytes.Length > 0)
                        data.history = MnemoStorages.parseHistory( Zip.unzip( bytes));
                    bytes = reader.ReadBytes(reader.ReadInt32());
                    if (bytes.Length > 0)
                        data.structure = MnemoStorages.parseStructure( Zip.unzip( bytes));
                }
            }
            return data;
        }

        public void save(string user, string comment, byte[] structure, MnemoStorageDraftData[] newDrafts, bool history)
        {
            // Request layout, which the storage side must read in this order: user, comment,
            // structure length and bytes, history flag, draft count, then for each draft its id,
            // name, binary time, length and bytes.
            using (MemoryStream stream = new MemoryStream())
            using (BinaryWriter writer = new BinaryWriter(stream))
            {
                writer.Write(user);
                writer.Write(comment);
                writer.Write(structure.Length);
                writer.Write(structure);
                writer.Write(history);
                writer.Write(newDrafts.Length);
                foreach (MnemoStorageDraftData item in newDrafts)
                {
                    writer.Write(item.id);
                    writer.Write(item.name);
                    writer.Write(item.time.ToBinary());
                    writer.Write(item.bytes.Length);
                    writer.Write(item.bytes);
                }
                if (!getBoolResult(createRequest((byte)StorageRequest.SaveStructure, stream.ToArray())))
                    throw new Exception();
            }
        }

        public void trimHistory(Int32[] historyIDs, Int32[] draftsIDs)
        {
            using (MemoryStream stream = new MemoryStream())
            using (BinaryWriter writer = new BinaryWriter(stream))
            {
                // Two Int32 count-prefixed id lists: history ids first, then draft ids.
                writer.Write(historyIDs.Length);
                foreach (int historyID in historyIDs)
                    writer.Write(historyID);
                writer.Write(draftsIDs.Length);
                foreach (int draftID in draftsIDs)
                    writer.Write(draftID);
                if (!getBoolResult(createRequest((byte)StorageRequest.TrimHistory, stream.ToArray())))
                    throw new Exception();
            }
        }

        public void dropDB()
        {
            if (!getBoolResult(createRequest((byte)StorageRequest.DropDB, new byte[0])))
                throw new Exception();
        }

        public bool dbExists()
        {
            return getBoolResult( createRequest( (byte)StorageRequest.DBExists, new byte[0]));
        }

        public void createDB()
        {
            if (!getBoolResult(createRequest((byte)StorageRequest.CreateDB, new byte[0])))
                throw new Exception();
        }

        public bool ping()
        {
            // Connection check that returns the boolean carried by the GetConnectionIndent reply.
            return getBoolResult( createRequest((byte)StorageRequest.GetConnectionIndent, new byte[0]));
        }

        byte[] createRequest(byte request, byte[] bytes)
        {
            byte[] result = SyncRequest(request, bytes, _selfHost, _selfPort, _storageHost, _storagePort, Timeout);
            // Errors are checked here, before any caller parses the reply.
            checkError(result);
            return result;
        }
    }
}

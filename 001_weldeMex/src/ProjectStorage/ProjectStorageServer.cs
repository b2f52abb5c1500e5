/*
 * Answers numbered project-archive requests in two ways: as whole byte arrays through process(int,
 * byte[]), or directly on a NetworkStream through process(NetworkStream). Both use the same
 * FileProjectStorageController. Requests 21–26 return stored blobs, 27–28 integers and 29–31
 * times. Codes 32–36, 38 and 39 perform writes or maintenance and answer a status. 37 reports
 * whether the database exists, and 40 simply answers 1. Read failures become markers rather than
 * exceptions, so callers can tell an empty result from an error.
 */
using System;
using System.Net.Sockets;
using System.IO;

using weldeMex.ProjectControl;

namespace weldeMex.ProjectStorage
{
    /// <summary>
    /// Сервер архива проектов
    /// </summary>
    public class ProjectStorageServer : StorageServer
    {
        /// <summary>
        /// The base's _config cast to the storage-specific settings; the cast throws if _config is
        /// another type.
        /// </summary>
        private ProjectStorageData _data;

        /// <summary>
        /// Created only when the format is File; with any other format it stays null.
        /// </summary>
        private FileProjectStorageController _controller;

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="reader">Бинарный читатель</param>
        public ProjectStorageServer(BinaryReader reader) : base(reader)
        {
            _data = (ProjectStorageData)_config;
            // Directories are checked before Run is called, and Run is called only for Client
            // access.
            if (_data.Format == ArchiveFormat.File)
            {
                _controller = new FileProjectStorageController(_data.dir);
                _controller.checkDirectories();
                if (_data.Access == ArchiveAccess.Client) { Run(); }
            }
        }

        /// <summary>
        /// Byte-array form: bytes carries the request arguments and the returned array is the whole
        /// reply. Unknown codes return null.
        /// </summary>
        protected override byte[] process(int request, byte[] bytes)
        {
            switch (request)
            {
                // For 21–23, bytes must begin with the Int32 id. extractID runs before getBytes,
                // so getBytes's catch does not cover a too-short array.
                case 21: return this.getBytes(request, extractID(bytes));
                case 22: return this.getBytes(request, extractID(bytes));
                case 23: return this.getBytes(request, extractID(bytes));
                case 24: return this.getBytes(request, 0);
                case 25: return this.getBytes(request, 0);
                case 26: return this.getBytes(request, 0);
                // Codes 27–31 call the controller directly here, so a controller exception
                // propagates to the caller instead of becoming a marker value.
                case 27: return this.packID(_controller.getFreeID());
                case 28: return this.packID(_controller.getHostMaxID());
                case 29: return this.packTime(_controller.getHostConfigTime(this.extractID(bytes)));
                case 30: return this.packTime(_controller.getFileTime(this.extractID(bytes)));
                case 31: return this.packTime(_controller.getFaultRepairTime());
                case 32:
                case 33:
                case 34:
                case 35:
                case 36:
                case 38:
                case 39:
                    // Every write request shares one try. Success replies with the single byte 1,
                    // and any exception replies with _errorBytes.
                    try
                    {
                        switch (request)
                        {
                            case 32: this.saveConfig(bytes); break;
                            case 33: this.saveHostConfig(bytes); break;
                            case 34: this.saveFaultRepair(bytes); break;
                            case 35: _controller.trimHistory(extractID(bytes)); break;
                            case 36: _controller.deleteHistory(extractID(bytes)); break;
                            case 38: _controller.createDB(); break;
                            case 39: _controller.dropDB(); break;
                        }
                        return new byte[] { 1 };
                    }
                    catch
                    {
                        return _errorBytes;
                    }
                case 37: return new byte[] { _controller.dbExists() ? (byte)1 : (byte)0 };
                case 40: return new byte[] { 1 }; // Sync
                default: return null;
            }
        }

        /// <summary>
        /// Stream form: the first byte is the request code, and its arguments follow on the same
        /// stream, read through ksTcpClient helpers. An unrecognised code, or -1 at end of stream,
        /// writes nothing back.
        /// </summary>
        protected override void process(NetworkStream stream)
        {
            int req = stream.ReadByte();
            switch (req)
            {
                case 21: ksTcpClient.writeBytes(stream, this.getBytes(req, ksTcpClient.readInt(stream))); break;
                case 22: ksTcpClient.writeBytes(stream, this.getBytes(req, ksTcpClient.readInt(stream))); break;
                case 23: ksTcpClient.writeBytes(stream, this.getBytes(req, ksTcpClient.readInt(stream))); break;
                case 24: ksTcpClient.writeBytes(stream, this.getBytes(req, 0)); break;
                case 25: ksTcpClient.writeBytes(stream, this.getBytes(req, 0)); break;
                case 26: ksTcpClient.writeBytes(stream, this.getBytes(req, 0)); break;
                // getInt and getDateTime catch controller exceptions and write int.MinValue or
                // DateTime.MinValue in their place.
                case 27: ksTcpClient.writeInt(stream, this.getInt(req)); break;
                case 28: ksTcpClient.writeInt(stream, this.getInt(req)); break;
                case 29: ksTcpClient.writeTime(stream, this.getDateTime(req, ksTcpClient.readInt(stream))); break;
                case 30: ksTcpClient.writeTime(stream, this.getDateTime(req, ksTcpClient.readInt(stream))); break;
                case 31: ksTcpClient.writeTime(stream, this.getDateTime(req, 0)); break;
                case 32:
                case 33:
                case 34:
                case 35:
                case 36:
                case 38:
                case 39:
                    try
                    {
                        switch (req)
                        {
                            case 32: this.saveConfig(ksTcpClient.readBytes(stream)); break;
                            case 33: this.saveHostConfig(ksTcpClient.readBytes(stream)); break;
                            case 34: this.saveFaultRepair(ksTcpClient.readBytes(stream)); break;
                            case 35: _controller.trimHistory(ksTcpClient.readInt(stream)); break;
                            case 36: _controller.deleteHistory(ksTcpClient.readInt(stream)); break;
                            case 38: _controller.createDB(); break;
                            case 39: _controller.dropDB(); break;
                        }
                        // On the stream, success and failure are a single status byte, 1 or 0, not
                        // the _errorBytes used by the byte-array form.
                        stream.WriteByte(1);
                    }
                    catch
                    {
                        stream.WriteByte(0);
                    }
                    break;
                case 37: stream.WriteByte(_controller.dbExists() ? (byte)1 : (byte)0); break;
                case 40: // Sync
                    stream.WriteByte(1);
                    break;
            }
        }

        /// <summary>
        /// Serialises the controller's history with its own write method into a new byte array.
        /// </summary>
        private byte[] getHistory()
        {
            using (MemoryStream stream = new MemoryStream())
            {
                using (BinaryWriter writer = new BinaryWriter(stream))
                {
                    _controller.getHistory().write(writer);
                    return stream.ToArray();
                }
            }
        }

        /// <summary>
        /// Payload is read in this order: Int64 time in DateTime.ToBinary form; user and comment as
        /// length-prefixed strings; Int32 length plus config bytes; Int32 file count, with each
        /// FileData followed by its Int32-length bytes; then Int32 computer count, with each node
        /// record followed by its Int32-length config. The sender must use exactly this order.
        /// </summary>
        private void saveConfig(byte[] bytes)
        {
            using (MemoryStream stream = new MemoryStream(bytes))
            {
                using (BinaryReader reader = new BinaryReader(stream))
                {
                    DateTime time = DateTime.FromBinary(reader.ReadInt64());
                    string user = reader.ReadString();
                    string comment = reader.ReadString();
                    byte[] config = reader.ReadBytes(reader.ReadInt32());

                    FileData[] files = new FileData[reader.ReadInt32()];
                    for (int i = 0; i < files.Length; i++)
                    {
                        files[i] = FileData.read(reader);
                        files[i].bytes = reader.ReadBytes(reader.ReadInt32());
                    }

                    ComputerData[] computerDatas = new ComputerData[reader.ReadInt32()];
                    for (int i = 0; i < computerDatas.Length; i++)
                    {
                        // Every node record here must be a ComputerData, or the cast throws
                        // InvalidCastException.
                        computerDatas[i] = (ComputerData)NodeData.Read(reader);
                        computerDatas[i].config = reader.ReadBytes(reader.ReadInt32());
                    }

                    _controller.saveConfig(time, user, comment, config, files, computerDatas);
                }
            }
        }

        /// <summary>
        /// Layout: Int32 id, host as a length-prefixed string, Int64 binary time, then Int32 length
        /// and the config bytes.
        /// </summary>
        private void saveHostConfig(byte[] bytes)
        {
            using (MemoryStream stream = new MemoryStream(bytes))
            {
                using (BinaryReader reader = new BinaryReader(stream))
                {
                    int id = reader.ReadInt32();
                    string host = reader.ReadString();
                    DateTime time = DateTime.FromBinary(reader.ReadInt64());
                    byte[] config = reader.ReadBytes(reader.ReadInt32());

                    _controller.saveHost(id, host, time, config);
                }
            }
        }

        private void saveFaultRepair(byte[] bytes)
        {
            FaultRepairItems items = new FaultRepairItems();
            items.read(bytes);
            _controller.saveFaultRepair(items);
        }

        private byte[] getFaultRepairHistory()
        {
            return FaultRepairItems.historyToBytes(_controller.getFaultRepairHistory());
        }

        #region Работа с данными

        // Извлечение ИД из массива байт
        private int extractID(byte[] bytes)
        {
            using (MemoryStream stream = new MemoryStream(bytes))
            {
                using (BinaryReader reader = new BinaryReader(stream))
                {
                    // Reads only the first four bytes as a little-endian Int32. Later bytes are
                    // ignored, and fewer than four throw EndOfStreamException.
                    return reader.ReadInt32();
                }
            }
        }

        #endregion

        #region Упаковка данных

        private void writeBool(NetworkStream stream, bool value)
        {
            stream.WriteByte(value ? (byte)1 : (byte)0);
        }

        private byte[] packBool(bool value)
        {
            return value ? new byte[] { 1 } : new byte[] { 0 };
        }

        /// <summary>
        /// Produces a four-byte little-endian Int32, the same layout extractID reads.
        /// </summary>
        private byte[] packID(int value)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                using (BinaryWriter writer = new BinaryWriter(stream))
                {
                    writer.Write(value);
                    return stream.ToArray();
                }
            }
        }

        /// <summary>
        /// Eight bytes from DateTime.ToBinary, so DateTime.FromBinary restores both the ticks and
        /// the Kind.
        /// </summary>
        private byte[] packTime(DateTime time)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                using (BinaryWriter writer = new BinaryWriter(stream))
                {
                    writer.Write(time.ToBinary());
                    return stream.ToArray();
                }
            }
        }

        /// <summary>
        /// Uses the same null-to-_emptyBytes and exception-to-_errorBytes mapping as getBytes, for
        /// one configuration id.
        /// </summary>
        private byte[] getConfig(int id)
        {
            try
            {
                byte[] result = _controller.getConfig(id);
                if (result == null) { result = _emptyBytes; }
                return result;
            }
            catch { return _errorBytes; }
        }

        /// <summary>
        /// Maps requests 21–26 to controller reads. A null result, including any code outside
        /// 21–26, becomes _emptyBytes, and any exception becomes _errorBytes.
        /// </summary>
        private byte[] getBytes(int request, int id)
        {
            byte[] result = null;
            try
            {
                switch (request)
                {
                    case 21: result = _controller.getConfig(id); break;        // Данные конфигурации
                    case 22: result = _controller.getHostConfig(id); break;    // Конфигурация узла
                    case 23: result = _controller.getFile(id); break;          // Выбранный файл
                    case 24: result = _controller.getFaultRepair(); break;     // Журнал выявления и исправления неисправностей
                    case 25: result = this.getHistory(); break;                // История изменений конфигурации
                    case 26: result = this.getFaultRepairHistory(); break;     // История неисправностей
                }
                if (result == null) { result = _emptyBytes; }
            }
            catch { result = _errorBytes; }
            return result;
        }

        /// <summary>
        /// Returns int.MinValue both for codes other than 27 and 28 and when the controller throws.
        /// </summary>
        private int getInt(int request)
        {
            try
            {
                switch (request)
                {
                    case 27: return _controller.getFreeID();
                    case 28: return _controller.getHostMaxID();
                }
            }
            catch { }
            return int.MinValue;
        }

        /// <summary>
        /// DateTime.MinValue covers both a controller exception and an unhandled code, as
        /// int.MinValue does in getInt.
        /// </summary>
        private DateTime getDateTime(int request, int id)
        {
            try
            {
                switch (request)
                {
                    case 29: return _controller.getHostConfigTime(id);
                    case 30: return _controller.getFileTime(id);
                    case 31: return _controller.getFaultRepairTime();
                }
            }
            catch { }
            return DateTime.MinValue;
        }

        #endregion
    }
}

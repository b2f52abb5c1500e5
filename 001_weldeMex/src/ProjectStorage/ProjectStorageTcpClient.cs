/*
 * Client side of the project storage over TCP: each public method sends a numbered request code
 * (21 to 40) with an optional payload and turns the reply into a result or an exception. The
 * process override defines, per code, what follows the code byte on the stream and what is read
 * back: bytes, an int, a time or a single status byte. Saving methods build their binary payload
 * in a MemoryStream first and treat any status other than 1 as failure. Error replies are
 * recognised by fixed markers: a three-byte block for byte replies, int.MinValue for ints and
 * DateTime.MinValue for times.
 */
using System;
using System.IO;
using System.Net.Sockets;
using weldeMex.ProjectControl;
using weldeMex.MnemoStorage;
using static weldeMex.ksTcpClient;

namespace weldeMex.ProjectStorage
{
    /// <summary>
    /// Клиент, реализующий интерфейс хранилища проекта по протоколу TCP.
    /// </summary>
    public class ProjectStorageTcpClient : StorageTcpClient, IProjectStorage
    {
        /// <summary>
        /// Set once in the constructor; the methods shown here do not read it.
        /// </summary>
        public string _name;

        public ProjectStorageTcpClient(string name, string host, ushort port) : base(host, port)
        {
            _name = name;
        }


        /// <summary>
        /// Получить конфигурацию
        /// </summary>
        public byte[] getConfig(int id)
        {
            // The raw reply is returned unchanged unless checkError matches its three-byte error
            // marker.
            byte[] bytes = (byte[])doRequest(21, id);
            checkError(bytes);
            return bytes;
        }

        /// <summary>
        /// Получить конфигурацию указанного хоста 
        /// </summary>
        public byte[] getHostConfig(int id)
        {
            byte[] bytes = (byte[])doRequest(22, id);
            checkError(bytes);
            return bytes;
        }

        /// <summary>
        /// Получить загруженный файл 
        /// </summary>
        public byte[] getFile(int id)
        {
            byte[] bytes = (byte[])doRequest(23, id);
            checkError(bytes);
            return bytes;
        }


        /// <summary>
        /// Получить журнал отказов и выполненных работ
        /// </summary>
        public byte[] getFaultRepair()
        {
            byte[] bytes = (byte[])doRequest(24, null);
            checkError(bytes);
            return bytes;
        }


        /// <summary>
        /// Получить историю
        /// </summary>
        public HistoryData getHistory()
        {
            // The reply holds two sections, each an int32 count followed by that many items:
            // history first, then structure. Example: a reply that starts with 2 yields two
            // HistoryItem records, and the next int32 then sizes the structure array.
            byte[] bytes = (byte[])doRequest(25, null);
            checkError(bytes);

            HistoryData data = new HistoryData();

            using (MemoryStream stream = new MemoryStream(bytes))
            using (BinaryReader reader = new BinaryReader(stream))
            {
                data.history = new HistoryItem[reader.ReadInt32()];
                for (int i = 0; i < data.history.Length; i++)
                    data.history[i] = HistoryItem.read(reader);

                data.structure = new StructureItem[reader.ReadInt32()];
                for (int i = 0; i < data.structure.Length; i++)
                    data.structure[i] = StructureItem.read(reader);
            }

            return data;
        }


        /// <summary>
        /// Получить историю журнала отказов и выполненных работ
        /// </summary>
        public FaultRepairItems[] getFaultRepairHistory()
        {
            byte[] bytes = (byte[])doRequest(26, null);
            checkError(bytes);
            // Parsing of the whole reply is left to FaultRepairItems.readHistory.
            return FaultRepairItems.readHistory(bytes);
        }


        /// <summary>
        /// Получить свободный ID для конфигурации хоста 
        /// </summary>
        public int getFreeID()
        {
            // A reply of int.MinValue is treated as an error by checkInt; any other value,
            // including negatives, is returned.
            return checkInt((int)doRequest(27, null));
        }


        /// <summary>
        /// Получить максимальный ID хоста 
        /// </summary>
        public int getHostMaxID()
        {
            return checkInt((int)doRequest(28, null));
        }


        /// <summary>
        /// Получить дату загрузки конфигурации указанного хоста
        /// </summary>
        public DateTime getHostConfigTime(int id)
        {
            // DateTime.MinValue in the reply means the server had no valid time, and checkTime
            // throws.
            return checkTime((DateTime)doRequest(29, id));
        }


        /// <summary>
        /// Получить дату загрузки файла
        /// </summary>
        public DateTime getFileTime(int id)
        {
            return checkTime((DateTime)doRequest(30, id));
        }


        /// <summary>
        /// Получить дату журнала отказов и выполненных работ
        /// </summary>
        public DateTime getFaultRepairTime()
        {
            // Code 31 is handled in process without writing any payload, so the 0 argument never
            // reaches the stream.
            return checkTime((DateTime)doRequest(31, 0));
        }


        /// <summary>
        /// Сохранить новую полную конфигурацию, файлы и информацию о хостах
        /// </summary>
        public void saveConfig(DateTime time, string user, string comment, byte[] config, FileData[] files, ComputerData[] hosts)
        {
            // Payload layout: time as a 64-bit ToBinary value, user and comment as length-prefixed
            // strings, config as an int32 length then its bytes, then a count of files, each with
            // its own metadata from file.write followed by length and bytes, then a count of hosts
            // laid out the same way.
            using (MemoryStream stream = new MemoryStream())
            using (BinaryWriter writer = new BinaryWriter(stream))
            {
                writer.Write(time.ToBinary());
                writer.Write(user);
                writer.Write(comment);

                writer.Write(config.Length);
                writer.Write(config);

                writer.Write(files.Length);
                foreach (FileData file in files)
                {
                    file.write(writer);
                    writer.Write(file.bytes.Length);
                    writer.Write(file.bytes);
                }

                writer.Write(hosts.Length);
                foreach (ComputerData host in hosts)
                {
                    host.write(writer);
                    writer.Write(host.config.Length);
                    writer.Write(host.config);
                }

                // Only a status byte of 1 counts as success; any other byte, or -1 from ReadByte
                // at the end of the stream, throws.
                if ((int)doRequest(32, stream.ToArray()) != 1)
                    throw new Exception();
            }
        }


        /// <summary>
        /// Загрузить конфигурацию компьютера
        /// </summary>
        public void saveHost(int id, string host, DateTime time, byte[] bytes)
        {
            using (MemoryStream stream = new MemoryStream())
            using (BinaryWriter writer = new BinaryWriter(stream))
            {
                // Payload: host id, host name, time as ToBinary, then int32 length and the config
                // bytes.
                writer.Write(id);
                writer.Write(host);
                writer.Write(time.ToBinary());
                writer.Write(bytes.Length);
                writer.Write(bytes);
                if ((int)doRequest(33, stream.ToArray()) != 1)
                    throw new Exception();
            }
        }


        /// <summary>
        /// Сохранить журнал отказов и выполненных работ
        /// </summary>
        public void saveFaultRepair(FaultRepairItems items)
        {
            // The serialized fault/repair journal from toBytes is sent as the whole payload.
            if ((int)doRequest(34, items.toBytes()) != 1)
                throw new Exception();
        }


        /// <summary>
        /// Сократить историю конфигурации
        /// </summary>
        public void trimHistory(int id)
        {
            if ((int)doRequest(35, id) != 1)
                throw new Exception();
        }


        /// <summary>
        /// Удалить историю конфигурации
        /// </summary>
        public void deleteHistory(int id)
        {
            if ((int)doRequest(36, id) != 1)
                throw new Exception();
        }


        /// <summary>
        /// Проверить существование базы данных
        /// </summary>
        public bool dbExists()
        {
            // Unlike the saving methods, any reply other than 1 gives false here rather than an
            // exception.
            return (int)doRequest(37, null) == 1;
        }


        /// <summary>
        /// Создать новую базу данных 
        /// </summary>
        public void createDB()
        {
            if ((int)doRequest(38, null) != 1)
                throw new Exception();
        }


        /// <summary>
        /// Удалить базу данных 
        /// </summary>
        public void dropDB()
        {
            if ((int)doRequest(39, null) != 1)
                throw new Exception();
        }


        /// <summary>
        /// Скопировать конфигурацию
        /// </summary>
        public void copy(IProjectStorage source)
        {
            throw new Exception();
        }

        public bool ping(int id)
        {
            return (int)doRequest(40, 0) == 1;
        }

        protected override object process(byte request, object obj, NetworkStream stream)
        {
            // The request code byte is written first for every request, including codes passed on
            // to the base class.
            stream.WriteByte(request);
            switch (request)
            {
                case 21:
                case 22:
                case 23:
                    // запросы с данными: id -> бинарные данные
                    writeInt(stream, (int)obj);
                    return readBytes(stream);
                case 24:
                case 25:
                case 26:
                    // запросы без данных: бинарные данные
                    return readBytes(stream);
                case 27:
                case 28:
                    // запросы без данных: целое число
                    return readInt(stream);
                case 29:
                case 30:
                    // запросы с данными: id -> дата/время
                    writeInt(stream, (int)obj);
                    return readTime(stream);
                case 31:
                    // запросы без данных: дата/время
                    return readTime(stream);
                case 32:
                case 33:
                case 34:
                    // запросы с данными: бинарные данные -> код завершения
                    writeBytes(stream, (byte[])obj);
                    // ReadByte yields 0 to 255, or -1 at the end of the stream, boxed as an int
                    // that callers compare with 1.
                    return stream.ReadByte();
                case 35:
                case 36:
                    // запросы с данными: id -> код завершения
                    writeInt(stream, (int)obj);
                    return stream.ReadByte();
                case 37:
                case 38:
                case 39:
                case 40:
                    // запросы без данных: код завершения
                    return stream.ReadByte();
                default:
                    // Codes not listed above are left to the base class.
                    return base.process(request, obj, stream);
            }
        }

        private bool convertToBool(object result)
        {
            return result != null && (int)result == 1;
        }

        private void checkError(byte[] bytes)
        {
            // Only a reply of exactly three bytes that are all 5 throws; any other length, or one
            // differing byte such as {5,5,4}, is taken as real data.
            if (bytes != null && bytes.Length == 3)
            {
                for (int i = 0; i < 3; i++)
                    if (bytes[i] != 5)
                        return;
                throw new Exception();
            }
        }

        private int checkInt(int i)
        {
            // int.MinValue is reserved as the error value, so it can never be returned as a real
            // result.
            if (i == int.MinValue)
                throw new Exception();
            return i;
        }

        private DateTime checkTime(DateTime t)
        {
            // DateTime.MinValue is reserved as the error value in the same way.
            if (t == DateTime.MinValue)
                throw new Exception();
            return t;
        }
    }
}

/*
 * Holds the settings of the project control service: on/off flags, the network protocol with its
 * UDP and TCP ports and address, and the lists of files and users. write and read store and
 * restore these fields in one fixed order through a binary stream, and clear resets most of them.
 * storeCurrents takes a snapshot of the protocol and endpoint now in use, and isCurrentsChanged
 * later compares the live fields against that snapshot, so a caller can tell whether the endpoint
 * has been edited since the snapshot was taken.
 */
using System.IO;

namespace weldeMex.ProjectControl
{
    /// <summary>
    /// Класс, описывающий настройки службы управления проектом
    /// </summary>
    public class Settings
    {
        /// <summary>
        /// Written first by write and read back unchanged by read; nothing checks its value.
        /// </summary>
        public string version = "1.0";
        
        public bool enabled;
        public bool allowDirectConfig;
        
        public Protocol protocol = Protocol.Udp;
        public ushort udpPort = 20122;
        public ushort controlPort = 20142;
        
        public ushort tcpPort = 20122;
        public string tcpIP = "";

        public Files files;
        public Users users;

        /// <summary>
        /// The current* fields hold the snapshot made by storeCurrents and are left out of write
        /// and read, so a freshly read object starts with no snapshot; Unassigned means no snapshot
        /// has been taken yet.
        /// </summary>
        internal Protocol currentProtocol = Protocol.Unassigned;
        internal ushort currentPort;
        internal ushort currentControlPort;
        internal string currentIP = "";


        /// <summary>
        /// Files and Users are created up front so read, write and clear can call into them
        /// straight away.
        /// </summary>
        public Settings()
        {
            files = new Files();
            users = new Users();
        }

        /// <summary>
        /// Записать в поток
        /// </summary>
        public void write(BinaryWriter writer)
        {
            // Fields carry no tags, so the order here must match read exactly; the protocol is
            // written as a four-byte int and each port as two bytes.
            writer.Write(version);
            writer.Write(enabled);
            writer.Write(allowDirectConfig);
            writer.Write((int)protocol);
            writer.Write(udpPort);
            writer.Write(controlPort);
            writer.Write(tcpPort);
            writer.Write(tcpIP);
            files.write(writer);
            users.write(writer);
        }

        /// <summary>
        /// Прочитать из потока
        /// </summary>
        public void read(BinaryReader reader)
        {
            // An older stream with fields in another order or missing would shift every value
            // after it.
            version = reader.ReadString();
            enabled = reader.ReadBoolean();
            allowDirectConfig = reader.ReadBoolean();
            protocol = (Protocol)reader.ReadInt32();
            udpPort = reader.ReadUInt16();
            controlPort = reader.ReadUInt16();
            tcpPort = reader.ReadUInt16();
            tcpIP = reader.ReadString();
            files.read(reader);
            users.read(reader);
        }

        /// <summary>
        /// Очистить
        /// </summary>
        public void clear()
        {
            // Setting currentProtocol to Unassigned forces isCurrentsChanged to report a change
            // while protocol is Udp after the reset.
            enabled = false;
            allowDirectConfig = false;
            protocol = Protocol.Udp;
            udpPort = 20122;
            users.Clear();
            files.Clear();
            currentProtocol = Protocol.Unassigned;
        }

        /// <summary>
        /// Скопировать объект
        /// </summary>
        public Settings Clone()
        {
            // MemberwiseClone copies the fields one by one, so the copy refers to the same Files
            // and Users objects as the original.
            return (Settings)this.MemberwiseClone();
        }

        /// <summary>
        /// Сохранить текущие метаданные: протокол и порт
        /// </summary>
        internal void storeCurrents()
        {
            // Only the fields of the active protocol are recorded: port and control port for Udp,
            // port and IP for Tcp, and only the protocol itself for any other value.
            currentProtocol = protocol;
            if (protocol == Protocol.Udp)
            {
                currentPort = udpPort;
                currentControlPort = controlPort;
            }
            else if (protocol == Protocol.Tcp)
            {
                currentPort = tcpPort;
                currentIP = tcpIP;
            }
        }

        /// <summary>
        /// Проверить изменение протокола и/или порта
        /// </summary>
        internal bool isCurrentsChanged()
        {
            // Example: snapshot taken on Udp with 20122/20142, then udpPort set to 20123 gives
            // true; changing tcpPort while on Udp gives false, because only the active protocol's
            // fields are compared.
            if (currentProtocol != protocol) return true;
            if (protocol == Protocol.Udp)
                return currentPort != udpPort || currentControlPort != controlPort;
            if (protocol == Protocol.Tcp)
                return currentPort != tcpPort || currentIP != tcpIP;
            return false;
        }
    }
}

/*
 * Holds the settings of one archiver: storage format, SQL connection, directory, access mode and
 * the input and output network endpoints. write and read store these settings as a fixed binary
 * sequence. createNode shows them as a tree of child nodes. getStr, setStr, getBool and invert map
 * node IDs back to the fields. Changing Format, Access or either protocol calls setVisibility,
 * which hides or shows children by position. For that reason, the child order built in createNode
 * is a contract that setVisibility, writeNode and readNode all depend on.
 */
using System;
using System.IO;
using System.Windows.Forms;
using weldeMex.KS;

namespace weldeMex
{
    /// <summary>
    /// Класс описывает один архиватор
    /// </summary>
    public class ArchivatorData : NodeData, ISqlConnection, IStorageServer
    {
        /// <summary>
        /// The constructor sets the port and server defaults here. Format, Access and both
        /// protocols keep their field initializers: File, Client, Udp and Udp.
        /// </summary>
        public ArchivatorData()
        {
            name = "Архиватор данных";
            imageIndex = 13;
            server = SqlServer.Microsoft_SQL_Server;
            connectionString = "";
            dbName = "";
            udpPort = 3020;
            tcpIP = "";
            tcpPort = 3020;
        }

        public override void write(BinaryWriter writer)
        {
            // read must consume these values in exactly this order and with these types. A field
            // added here must be added at the same position in read, or every value after it will
            // be misread.
            base.write(writer);
            writer.Write(version);
            writer.Write((int)Format);
            writer.Write((int)server);
            writer.Write(connectionString);
            writer.Write(dbName);
            writer.Write(dir);
            writer.Write((int)Access);
            writer.Write(isCurrentValuesServer);
            writer.Write((int)InProtocol);
            writer.Write(inUdpPort);
            writer.Write(broadcast);
            writer.Write(inTcpIP);
            writer.Write(inTcpPort);
            writer.Write((int)Protocol);
            writer.Write(udpPort);
            writer.Write(outUdpPort);
            writer.Write(tcpIP);
            writer.Write(tcpPort);
            writer.Write(maxConnections);
            writer.Write(active);
        }

        public override void read(BinaryReader reader)
        {
            base.read(reader);
            // Assigning Format, Access, InProtocol and Protocol goes through their setters, so
            // visibility is refreshed when a node already exists.
            version       = reader.ReadInt32();
            Format        = (ArchiveFormat)reader.ReadInt32();
            server        = (SqlServer)reader.ReadInt32();
            connectionString = reader.ReadString();
            dbName        = reader.ReadString();
            dir           = reader.ReadString();
            Access        = (ArchiveAccess)reader.ReadInt32();
            isCurrentValuesServer = reader.ReadBoolean();
            InProtocol    = (Protocol)reader.ReadInt32();
            inUdpPort     = reader.ReadUInt16();
            broadcast     = reader.ReadBoolean();
            inTcpIP       = reader.ReadString();
            inTcpPort     = reader.ReadUInt16();
            Protocol      = (Protocol)reader.ReadInt32();
            udpPort       = reader.ReadUInt16();
            outUdpPort    = reader.ReadUInt16();
            tcpIP         = reader.ReadString();
            tcpPort       = reader.ReadUInt16();
            maxConnections= reader.ReadInt32();
            active        = reader.ReadBoolean();
        }

        public override ksNode createNode(ksNodes owner)
        {
            // The parent's children get positions 0 to 8 in the order added: format, directory,
            // server type, connection string, database name, access, current-values server, input
            // group and output group. setVisibility and writeNode index these positions directly.
            ksNode parent = base.createNode(owner);

            ksTree parentTree = parent.Tree;
                       parentTree.Add(parent, 1,  "Формат", 15).Data = "";
                       parentTree.Add(parent, 2,  "Каталог", 15).Data = "";
                       parentTree.Add(parent, 19, "Тип сервера", 15).Data = "";
                       parentTree.Add(parent, 3,  "Строка подключения", 15).Data = "";
                       parentTree.Add(parent, 4,  "Название базы данных", 15).Data = "";
                       parentTree.Add(parent, 14, "Доступ к архиву", 15).Data = "";
                       parentTree.Add(parent, 17, "Сервер текущих значений", 15).Data = "";
            // Both group nodes share ID 100, so the ID switches below never reach them. They are
            // addressed only as Children[7] and Children[8].
            ksNode node = parentTree.Add(parent, 100, "Прием данных", 16);
            node.Data = "";
            // Input group positions 0 to 4 hold IDs 5, 6, 7, 8 and 9.
            NodeData.AddNet(node, 5, "Протокол", 15).Data = "";
            NodeData.AddNet(node, 6, "Порт приема данных", 15).Data = "";
            NodeData.AddNet(node, 7, "Принимать широковещательные пакеты", 15).Data = "";
            NodeData.AddNet(node, 8, "IP сервера данных", 15).Data = "";
            NodeData.AddNet(node, 9, "Порт сервера данных", 15).Data = "";

            node = parentTree.Add(parent, 100, "Выдача данных", 16);
            node.Data = "";
            // Output group positions 0 to 5 hold IDs 10, 11, 18, 15, 16 and 13. Their order
            // differs from their ID order, so setVisibility follows this list, not the IDs.
            NodeData.AddNet(node, 10, "Протокол", 15).Data = "";
            NodeData.AddNet(node, 11, "Порт приема запросов клиентов", 15).Data = "";
            NodeData.AddNet(node, 18, "Порт передачи данных", 15).Data = "";
            NodeData.AddNet(node, 15, "IP подключения клиентов", 15).Data = "";
            NodeData.AddNet(node, 16, "Порт подключения клиентов", 15).Data = "";
            NodeData.AddNet(node, 13, "Максимальное количество подключений", 15).Data = "";

            // The current values are pushed back through their setters so that setVisibility runs
            // once the children exist.
            setFormat(Format);
            setAccess(Access);
            setInProtocol(InProtocol);
            setOutProtocol(Protocol);

            return parent;
        }

        public override bool isCheckBoxNode(ksNode node)
        {
            // The archiver's own node is a checkbox whose state is the active flag. IDs 7 and 17
            // hold the broadcast flag and the current-values flag.
            if (node == this.node) return true;
            switch (node.ID)
            {
                case  7: case 17: case 20:
                return true;
            }
            return false;
        }
        
        public override bool getBool(ksNode node)
        {
            // The own node and ID 20 both read active. getBool and invert must stay paired so that
            // a toggle flips the same flag it displays.
            if (node == this.node)
                return active;
            switch (node.ID)
            {
                case 7: return broadcast;
                case 17: return isCurrentValuesServer;
                case 20: return active;
            }
            return base.getBool(node);
        }

        public override void invert(ksNode node)
        {
            if (node == this.node)
                active = !active;
            else switch (node.ID)
            {
                case 7: broadcast = !broadcast; break;
                case 17: isCurrentValuesServer = !isCurrentValuesServer; break;
                case 20: active = !active; break;
            }
        }

        public override bool isEditableString(ksNode node)
        {
            switch (node.ID)
            {
                // The enum-valued settings (IDs 1, 5, 10, 14 and 19) are not in this list, so they
                // are not edited as free text.
                case 2: case 3: case 4: case 6: case 8: case 9: case 11: case 12: case 13: 
                case 15: case 16: case 18: case 20:
                    return true;
            }
            return false;
        }

        public override string getStr(ksNode node)
        {
            switch (node.ID)
            {
                case 1 : return Format.ToString();
                case 2 : return dir;
                case 19: return server.ToString();
                case 3 : return connectionString;
                case 4 : return dbName;
                // Every Access value other than File is shown as client-server.
                case 14: return Access == ArchiveAccess.File ? "Файловый" : "Клиент-сервер";
                case 5 : return InProtocol.ToString();
                case 6 : return inUdpPort.ToString();
                case 8 : return inTcpIP;
                case 9 : return inTcpPort.ToString();
                case 10: return Protocol.ToString();
                case 11: return udpPort.ToString();
                case 18: return outUdpPort.ToString();
                case 13: return maxConnections.ToString();
                case 15: return tcpIP;
                case 16: return tcpPort.ToString();
            }
            return base.getStr(node);
        }

        public override void setStr(ksNode node, string value)
        {
            switch (node.ID)
            {
                case 2 : dir = value; break;
                case 3 : connectionString = value; break;
                case 4 : dbName = value; break;
                // Parse throws on non-numeric text or on values outside 0 to 65535; for example,
                // "70000" throws OverflowException. When it throws, the field keeps its old value.
                // Unknown IDs are ignored and are not passed to the base class.
                case 6 : inUdpPort = ushort.Parse(value); break;
                case 8 : inTcpIP = value; break;
                case 9 : inTcpPort = ushort.Parse(value); break;
                case 11: udpPort = ushort.Parse(value); break;
                case 18: outUdpPort = ushort.Parse(value); break;
                case 13: maxConnections = int.Parse(value); break;
                case 15: tcpIP = value; break;
                case 16: tcpPort = ushort.Parse(value); break;
            }
        }

        public override void writeNode(BinaryWriter writer)
        {
            base.writeNode(writer);
            // Only the Data strings of the two group nodes' children are written here, six for
            // input and six for output. readNode reads one string per existing child, so both
            // trees must have the same number of children.
            foreach (ksNode child in node.Children[7].Children)
                writer.Write((string)child.Data);
            foreach (ksNode child in node.Children[8].Children)
                writer.Write((string)child.Data);
        }

        public override void readNode(BinaryReader reader)
        {
            base.readNode(reader);
            foreach (ksNode child in node.Children[7].Children)
                child.Data = reader.ReadString();
            foreach (ksNode child in node.Children[8].Children)
                child.Data = reader.ReadString();

            _format    = Format;
            _access    = Access;
            _inProtocol= InProtocol;
            _outProtocol= Protocol;
            // Visibility is recomputed after the child data has been loaded.
            setVisibility();
        }

        public ArchiveFormat Format
        {
            get { return _format; }
            set { setFormat(value); }
        }
        /// <summary>
        /// Plain auto-properties. Unlike Format and Access, setting them does not change
        /// visibility.
        /// </summary>
        public SqlServer server { get; set; }
        public string connectionString { get; set; }
        public string dbName { get; set; }
        public ArchiveAccess Access
        {
            get { return _access; }
            set { setAccess(value); }
        }

        public Protocol InProtocol
        {
            get { return _inProtocol; }
            set { setInProtocol(value); }
        }

        public Protocol Protocol
        {
            get { return _outProtocol; }
            set { setOutProtocol(value); }
        }
        public ushort udpPort { get; set; }
        public string tcpIP { get; set; }
        public ushort tcpPort { get; set; }

        /// <summary>
        /// Written and read as the first field after the base data. Nothing shown branches on its
        /// value.
        /// </summary>
        public int version = 1;
        public String dir = "";
        public UInt16 inUdpPort = 3000;
        public string inTcpIP = "";
        public UInt16 inTcpPort = 3000;
        public UInt16 outUdpPort = 3021;
        public int maxConnections = 100;
        public bool active = true;
        public bool isCurrentValuesServer = false;
        public bool broadcast = false;

        private ArchiveFormat _format = ArchiveFormat.File;
        private ArchiveAccess _access = ArchiveAccess.Client;
        private Protocol      _inProtocol = Protocol.Udp;
        private Protocol      _outProtocol = Protocol.Udp;

        private void setFormat(ArchiveFormat  value) { _format = value; setVisibility(); }
        private void setAccess(ArchiveAccess  value) { _access = value; setVisibility(); }
        private void setInProtocol(Protocol   value) { _inProtocol = value; setVisibility(); }
        private void setOutProtocol(Protocol  value) { _outProtocol = value; setVisibility(); }

        private void setVisibility()
        {
            // Before createNode has built a tree, there are no children to update.
            if (node == null)return;
            bool sql = _format == ArchiveFormat.Sql;
            bool fil = _access == ArchiveAccess.File;
            ksNodes nodes = node.Children;
            nodes[0].Visible =  true;       // Формат
            nodes[1].Visible = !sql;        // Каталог
            nodes[2].Visible =  sql;        // Тип сервера
            nodes[3].Visible =  sql;        // СтрокаПодключения
            nodes[4].Visible =  sql;        // Название БД
            nodes[5].Visible = !sql;        // Доступ
            // The current-values server is shown when the format is Sql or the access is File. For
            // example, File with Client hides it, while File with File shows it.
            nodes[6].Visible =  sql ? true : fil; // Сервер текущих значений
            nodes[7].Visible =  true;       // Прием данных
            // Output settings apply only to a file archive served to clients. The Sql format, or
            // File access, hides the whole group.
            nodes[8].Visible = !sql && !fil;// Выдача данных
            
            bool inUdp = _inProtocol == Protocol.Udp;
            nodes = node.Children[7].Children;
            nodes[0].Visible =  true;       // Протокол
            // UDP input needs a local port and the broadcast option. Any other protocol needs the
            // server's IP and port instead.
            nodes[1].Visible =  inUdp;      // порт приема данных
            nodes[2].Visible =  inUdp;      // широковещательные пакеты
            nodes[3].Visible = !inUdp;      // IP сервера данных
            nodes[4].Visible = !inUdp;      // порт сервера данных

            bool outUdp = _outProtocol == Protocol.Udp;
            nodes = node.Children[8].Children;
            nodes[0].Visible =  true;       // Протокол
            // UDP output shows the two ports. Any other protocol shows the client IP, the client
            // port and the connection limit.
            nodes[1].Visible =  outUdp;     // порт приема запросов
            nodes[2].Visible =  outUdp;     // порт передачи данных
            nodes[3].Visible = !outUdp;     // IP подключения клиентов 
            nodes[4].Visible = !outUdp;     // порт подключения клиентов
            nodes[5].Visible = !outUdp;     // лимит подключений
        }
    }
}

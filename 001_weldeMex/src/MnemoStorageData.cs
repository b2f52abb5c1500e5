/*
 * Holds the settings of a storage node: the archive format (an SQL connection or a file
 * directory), a history flag, the access mode and, for client access to file storage, UDP or TCP
 * ports. write and read serialize all fields in one fixed order. createNode builds twelve rows
 * whose child positions setNodesVisibility depends on. The Format, Access and Protocol setters
 * each call setNodesVisibility so only the rows relevant to the current combination stay visible.
 * The remaining tree callbacks map rows to fields by node ID.
 */
using System.IO;
using weldeMex.KS;

namespace weldeMex
{
    public class MnemoStorageData : NodeData, IStorageServer, ISqlConnection
    {
        public int version = 1;
        public ushort udpTransmitPort = 3065;
        public string dir = "";
        public bool history;

        /// <summary>
        /// Each of the three setters refreshes row visibility; it does nothing until createNode has
        /// set node.
        /// </summary>
        public ArchiveFormat Format
        {
            get
            {
                return _format;
            }
            set
            {
                _format = value;
                setNodesVisibility();
            }
        }

        public ArchiveAccess Access
        {
            get
            {
                return _access;
            }
            set
            {
                _access = value;
                setNodesVisibility();
            }
        }

        public Protocol Protocol
        {
            get
            {
                return _protocol;
            }
            set
            {
                _protocol = value;
                setNodesVisibility();
            }
        }

        public ushort udpPort { get; set; }
        public string tcpIP { get; set; }
        public ushort tcpPort { get; set; }

        public SqlServer server { get; set; }
        public string connectionString { get; set; }
        public string dbName { get; set; }

        private Protocol _protocol = Protocol.Udp;
        private ArchiveFormat _format = ArchiveFormat.File;
        private ArchiveAccess _access = ArchiveAccess.Client;

        public MnemoStorageData()
            : base()
        {
            name = "Хранилище мнемосхем";
            imageIndex = 12;
            server = SqlServer.Microsoft_SQL_Server;
            connectionString = "";
            dbName = "";
            udpPort = 3045;
            tcpIP = "";
            tcpPort = 3045;
        }

        /// <summary>
        /// Field order must match read exactly; tcpPort comes before tcpIP in both.
        /// </summary>
        public override void write(BinaryWriter writer)
        {
            base.write(writer);

            writer.Write(version);
            writer.Write((int)Format);
            writer.Write((int)server);
            writer.Write(connectionString);
            writer.Write(dbName);
            writer.Write(dir);
            writer.Write(history);
            writer.Write((int)Access);
            writer.Write((int)Protocol);
            writer.Write(udpPort);
            writer.Write(udpTransmitPort);
            writer.Write(tcpPort);
            writer.Write(tcpIP);
        }

        public override void read(BinaryReader reader)
        {
            base.read(reader);

            version = reader.ReadInt32();
            Format = (ArchiveFormat)reader.ReadInt32();
            server = (SqlServer)reader.ReadInt32();
            connectionString = reader.ReadString();
            dbName = reader.ReadString();
            dir = reader.ReadString();
            history = reader.ReadBoolean();
            Access = (ArchiveAccess)reader.ReadInt32();
            // Protocol is the last of the three visibility properties read, so the final
            // setNodesVisibility call sees the loaded Format, Access and Protocol together.
            Protocol = (Protocol)reader.ReadInt32();
            udpPort = reader.ReadUInt16();
            udpTransmitPort = reader.ReadUInt16();
            tcpPort = reader.ReadUInt16();
            tcpIP = reader.ReadString();
        }

        public override ksNode createNode(ksNodes owner)
        {
            ksNode node = base.createNode(owner);
            ksTree tree = node.Tree;

            // Child index differs from ID here: index 0 is ID 1, index 1 is the server type row
            // (ID 12), and IDs 2 to 11 sit at indexes 2 to 11; setNodesVisibility addresses rows
            // by index, so this order must be kept.
            tree.Add(node,  1, "Формат", 15);
            tree.Add(node, 12, "Тип сервера", 15);
            tree.Add(node,  2, "Строка подключения", 15);
            tree.Add(node,  3, "Название БД", 15);
            tree.Add(node,  4, "Каталог", 15);
            tree.Add(node,  5, "Хранить историю изменений", 15);
            tree.Add(node,  6, "Доступ к хранилищу", 15).Data = "";
            AddNet(node,    7, "Протокол", 15);
            AddNet(node,    8, "Порт приема", 15);
            AddNet(node,    9, "Порт передачи", 15);
            AddNet(node,   10, "Порт", 15);
            AddNet(node,   11, "Слушать IP-адрес", 15);

            foreach (ksNode child in node.Children)
            {
                child.Data = "";
            }

            // Run once all twelve rows exist; setter calls made while node was null skipped it.
            setNodesVisibility();

            return node;
        }

        public override bool isCheckBoxNode(ksNode node)
        {
            return node.ID == 5;
        }

        public override bool getBool(ksNode node)
        {
            if (node.ID == 5)
            {
                return history;
            }

            return base.getBool(node);
        }

        public override void invert(ksNode node)
        {
            if (node.ID == 5)
            {
                history = !history;
            }
        }

        /// <summary>
        /// Rows 1, 6, 7 and 12 (format, access, protocol, server type) are not text-editable and
        /// have no setStr case.
        /// </summary>
        public override bool isEditableString(ksNode node)
        {
            switch (node.ID)
            {
                case 2:
                case 3:
                case 4:
                case 8:
                case 9:
                case 10:
                case 11:
                    return true;
                default:
                    return false;
            }
        }

        public override string getStr(ksNode node)
        {
            switch (node.ID)
            {
                case 1:
                    return Format.ToString();
                case 12:
                    return server.ToString();
                case 2:
                    return connectionString;
                case 3:
                    return dbName;
                case 4:
                    return dir;
                case 6:
                    return Access == ArchiveAccess.Client ? "Клиент-сервер" : "Файловый";
                case 7:
                    return Protocol.ToString();
                case 8:
                    return udpPort.ToString();
                case 9:
                    return udpTransmitPort.ToString();
                case 10:
                    return tcpPort.ToString();
                case 11:
                    return tcpIP;
                default:
                    return base.getStr(node);
            }
        }

        /// <summary>
        /// Ports are parsed as ushort and throw on non-numeric text or values above 65535, leaving
        /// the field unchanged; the listen address is stored as returned by checkIP.
        /// </summary>
        public override void setStr(ksNode node, string value)
        {
            switch (node.ID)
            {
                case 2:
                    connectionString = value;
                    break;
                case 3:
                    dbName = value;
                    break;
                case 4:
                    dir = value;
                    break;
                case 8:
                    udpPort = ushort.Parse(value);
                    break;
                case 9:
                    udpTransmitPort = ushort.Parse(value);
                    break;
                case 10:
                    tcpPort = ushort.Parse(value);
                    break;
                case 11:
                    tcpIP = checkIP(value);
                    break;
            }
        }

        /// <summary>
        /// Reapplies visibility after the base class restores the node state.
        /// </summary>
        public override void readNode(BinaryReader reader)
        {
            base.readNode(reader);

            setNodesVisibility();
        }

        /// <summary>
        /// Rows 1 to 3 show only for Sql, and rows 4 and 6 only for File. Row 7 needs File with
        /// Client access; rows 8 and 9 also need Udp, and rows 10 and 11 need Tcp. Rows 0 and 5
        /// always show. Example: File, Client and Tcp show rows 0, 4, 5, 6, 7, 10 and 11.
        /// </summary>
        private void setNodesVisibility()
        {
            if (node != null)
            {
                node.Children[0].Visible = true;
                node.Children[1].Visible = Format == ArchiveFormat.Sql;
                node.Children[2].Visible = Format == ArchiveFormat.Sql;
                node.Children[3].Visible = Format == ArchiveFormat.Sql;
                node.Children[4].Visible = Format == ArchiveFormat.File;
                node.Children[5].Visible = true;
                node.Children[6].Visible = Format == ArchiveFormat.File;
                node.Children[7].Visible = Format == ArchiveFormat.File && Access == ArchiveAccess.Client;
                node.Children[8].Visible = node.Children[9].Visible = Format == ArchiveFormat.File && Access == ArchiveAccess.Client && Protocol == Protocol.Udp;
                node.Children[10].Visible = node.Children[11].Visible = Format == ArchiveFormat.File && Access == ArchiveAccess.Client && Protocol == Protocol.Tcp;
            }
        }
    }
}

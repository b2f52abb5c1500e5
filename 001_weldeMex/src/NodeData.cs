/*
 * Models the nodes of a project tree: NodeData and its subclasses hold each node's settings, build
 * its ksNode together with property children, and serialize themselves to binary streams. Two
 * factories turn an image index, or a display name or .NET type name, into the matching subclass.
 * NodeData.Read reads the image index and then lets the new instance read the rest, so every write
 * must start with the image index and every read must mirror its write. Property children are
 * addressed by their tree ID through getStr, setStr, getBool and invert, which do nothing or throw
 * unless overridden. SqlStorage owns the database connection that its subclasses run commands on.
 */
namespace weldeMex
{
	using System;
	using System.IO;
	using System.Net;
    using System.Windows.Forms;
	using weldeMex.MnemoStorage;
	using weldeMex.KS;
    using System.Collections.Generic;

    /// <summary>
    /// node links back to the tree node built by createNode; Tag is free for callers and is not
    /// copied by CopyTo.
    /// </summary>
    public class NodeData: ICloneable {
		public int imageIndex;
		public ksNode node;
        public ulong ID;
		public string prim = "", host = "", name = "";
        public object Tag;

		/// <summary>
		/// This is a shallow copy: node, Tag and other reference fields are shared with the
		/// original until a subclass replaces them.
		/// </summary>
		public virtual object Clone() {
			return MemberwiseClone();
		}

        /// <summary>
        /// Copies only name, prim, host and imageIndex onto an existing object; the target keeps
        /// its own ID, node and Tag.
        /// </summary>
        public virtual void CopyTo(NodeData data)
        {
            data.prim = this.prim;
            data.host = this.host;
            data.name = this.name;
            data.imageIndex = this.imageIndex;
        }

		/// <summary>
		/// Maps an image index to a subclass and is used by Read. An unlisted index throws, so each
		/// subclass constructor must set an index that appears here; OpcServerData, for example,
		/// sets 7.
		/// </summary>
		public static NodeData create(int imageIndex) {
			switch (imageIndex) {
                case 25: return new ProjectStorageData();
                case 12: return new MnemoStorageData();
				case 26: return new ProjectControlData();
                case 28: return new ManualInputData();
				case 10: return new TranslatorData();
				case 11: return new RetranslatorData();
                case 13: return new ArchivatorData();
                case 18: return new MnemoEditorData();
                case 19: return new MnemoViewerData();
                case (int)ProjectImage.graphicsViewer: return new GraphicsViewerData();
				case 21: return new MessageReceiverData();
                case 27: return new FaultRepairData();
                case (int)ProjectImage.integerItem: return new IntItemData();
                case (int)ProjectImage.floatItem: return new FloatItemData();
                case (int)ProjectImage.boolItem: return new BoolItemData();
                case (int)ProjectImage.stringItem: return new StringItemData();
                case (int)ProjectImage.dateTimeItem: return new DateTimeItemData();
                case (int)ProjectImage.device: return new DeviceData();
                case (int)ProjectImage.folderClosed: return new FolderData();
                case 9: return new ComputerData();
                case 7: return new OpcServerData();
                default: throw new Exception();
            }
		}

        /// <summary>
        /// Maps a display name or a .NET type name to a subclass: integer type names give
        /// IntItemData, Single and Double give FloatItemData, and Boolean, String and DateTime give
        /// their own item classes. Unknown text throws.
        /// </summary>
        public static NodeData create(string text)
        {
            switch (text) {
				case "Компьютер": return new ComputerData();
				case "Хранилище проекта": return new ProjectStorageData();
                case "Хранилище мнемосхем": return new MnemoStorageData();
				case "Управление проектом": return new ProjectControlData();
				case "OPC транслятор": return new TranslatorData();
				case "Ручной ввод данных": return new ManualInputData();
				case "Ретранслятор": return new RetranslatorData();
                case "Архиватор данных": return new ArchivatorData();
                case "Редактор мнемосхем": return new MnemoEditorData();
                case "Просмотр мнемосхем": return new MnemoViewerData();
                case "Просмотр графиков": return new GraphicsViewerData();
				case "Прием сообщений": return new MessageReceiverData();
				case "Управление признаками \"Отказ-ремонт\"" : return new FaultRepairData();
                case "Логическое устройство": return new DeviceData();
                case "Каталог": return new FolderData();
                case "OPC сервер": return new OpcServerData();
                case "Целочисленный тег": case "Byte": case "SByte": case "UInt16": case "UInt32": case "UInt64": case "Int16": case "Int32": case "Int64": case "Decimal": return new IntItemData();
                case "Тег с плавающей точкой": case "Single": case "Double": return new FloatItemData();
                case "Двоичный тег": case "Boolean": return new BoolItemData();
                case "Строковый тег": case "String": return new StringItemData();
                case "Временной тег": case "DateTime": return new DateTimeItemData();
                default: throw new Exception();
            }
        }

        /// <summary>
        /// Adds a child with style 0 and an empty string as Data; ProjectStorageData uses it for
        /// its network-setting children.
        /// </summary>
        protected static ksNode AddNet(ksNode node, int id, string str, int imageIndex)
        {
            ksNode child;

            child = node.Tree.Add(node, id, str, imageIndex);
            child.StyleIndex = 0;
            child.Data = "";
            return child;
        }

        /// <summary>
        /// imageIndex is written first because Read consumes it to choose the class before calling
        /// read, so read starts at name.
        /// </summary>
        public virtual void write(BinaryWriter writer)
        {
            writer.Write(imageIndex);
            writer.Write(name);
            writer.Write(prim);
            writer.Write(host);
            writer.Write(ID);
        }

        public static NodeData Read(BinaryReader reader)
        {
            NodeData data;
            data = create(reader.ReadInt32());
            data.read(reader);
            return data;
        }

        public virtual void read(BinaryReader reader)
        {
            name = reader.ReadString();
            prim = reader.ReadString();
            host = reader.ReadString();
            ID = reader.ReadUInt64();
        }

        /// <summary>
        /// Links both ways: node.Data points to this object and this.node points to the tree node.
        /// writeNode, readNode and setNodesVisibility depend on that link.
        /// </summary>
        public virtual ksNode createNode(ksNodes owner)
        {
            node = owner.Add();
            node.Data = this;
            node.Text = name;
            node.ImageIndex = imageIndex;
            node.RowSelect = node.Visible = true;
            return node;
        }

        /// <summary>
        /// After the object's own fields, writes each child's Data, which must be a string or the
        /// cast throws.
        /// </summary>
        public virtual void writeNode(BinaryWriter writer)
        {
            write(writer);
            foreach(ksNode child in node.Children)
                writer.Write((string)child.Data);
        }

        /// <summary>
        /// Requires createNode to have run, so that node has the same children in the same order as
        /// when writeNode ran; each child gets one string back.
        /// </summary>
        public virtual void readNode(BinaryReader reader)
        {
            read(reader);
            node.Text = name;
            foreach (ksNode child in node.Children)
                child.Data = reader.ReadString();
        }

        /// <summary>
        /// The defaults below describe a node without editable property children. Subclasses
        /// override them per child ID, and getBool throws unless overridden.
        /// </summary>
        public virtual bool isCheckBoxNode(ksNode node)
        {
            return false;
        }

        public virtual bool getBool(ksNode node)
        {
            throw new Exception();
        }

        public virtual void invert(ksNode node)
        {
        }

        public virtual bool isEditableString(ksNode node)
        {
            return false;
        }

        public virtual string getStr(ksNode node)
        {
            return null;
        }

        public virtual void setStr(ksNode node, string value)
        {
        }

        public virtual bool canBeUp(ksNode node)
        {
            return false;
        }

        public virtual bool canBeDown(ksNode node)
        {
            return false;
        }

        public virtual bool isDeletable(ksNode node)
        {
            return false;
        }

        public virtual bool isEditable(ksNode node)
        {
            return false;
        }

		/// <summary>
		/// Blank input passes; otherwise IPAddress.Parse throws FormatException for an invalid
		/// address. The string is returned unchanged, not normalized.
		/// </summary>
		protected string checkIP(string str) {
			if (str.Trim() != "") IPAddress.Parse(str);
			return str;
		}
	}

    /// <summary>
    /// Format, Access and Protocol are backed by fields, so each change through the property can
    /// refresh which property children are visible.
    /// </summary>
    public class ProjectStorageData : NodeData, ISqlConnection, IStorageServer
    {
        /// <summary>
        /// version is serialized, but read does not branch on it.
        /// </summary>
        public int version = 1;
        public bool history;
        public ushort udpTransmitPort = 16081;
        public string dir = "";
        public bool active = true;
        private ArchiveFormat _format;
        private ArchiveAccess _access;
        private Protocol _protocol;

        public ArchiveFormat Format
        {
            get { return _format; }
            set
            {
                _format = value;
                setNodesVisibility();
            }
        }

        public ArchiveAccess Access
        {
            get { return _access; }
            set
            {
                _access = value;
                setNodesVisibility();
            }
        }

        public Protocol Protocol
        {
            get { return _protocol; }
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

        /// <summary>
        /// Writes the backing fields directly, so setNodesVisibility does not run here; it would
        /// return early anyway because node is still null.
        /// </summary>
        public ProjectStorageData()
        {
            name = "Хранилище проекта";
            imageIndex = 25;
            _format = ArchiveFormat.File;
            _access = ArchiveAccess.Client;
            _protocol = Protocol.Udp;
            udpPort = 16061;
            tcpIP = "";
            tcpPort = 16061;
            server = SqlServer.Microsoft_SQL_Server;
            connectionString = "";
            dbName = "";
        }

        /// <summary>
        /// Clears Tag so the clone does not share whatever the original holds there; node stays
        /// shared from the shallow copy.
        /// </summary>
        public override object Clone()
        {
            ProjectStorageData data;
            data = (ProjectStorageData)base.Clone();
            data.Tag = null;
            return data;
        }

        /// <summary>
        /// The field order here is the stream format, and read must mirror it one for one.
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
            writer.Write(active);
        }

        public override void read(BinaryReader reader)
        {
            base.read(reader);
            version = reader.ReadInt32();
            // Assigning through the properties refreshes visibility whenever the node already
            // exists.
            Format = (ArchiveFormat)reader.ReadInt32();
            server = (SqlServer)reader.ReadInt32();
            connectionString = reader.ReadString();
            dbName = reader.ReadString();
            dir = reader.ReadString();
            history = reader.ReadBoolean();
            Access = (ArchiveAccess)reader.ReadInt32();
            Protocol = (Protocol)reader.ReadInt32();
            udpPort = reader.ReadUInt16();
            udpTransmitPort = reader.ReadUInt16();
            tcpPort = reader.ReadUInt16();
            tcpIP = reader.ReadString();
            active = reader.ReadBoolean();
        }

        /// <summary>
        /// Child IDs differ from their positions. Children are added as IDs 1, 12, 2, 3, 4, 5, 6,
        /// 7, 8, 9, 10, 11, so Children[1] is the server type (ID 12) and Children[2] is the
        /// connection string (ID 2). setNodesVisibility indexes by position, so this order must
        /// stay in step with it.
        /// </summary>
        public override ksNode createNode(ksNodes owner)
        {
            ksNode node;
            ksTree tree;
            node = base.createNode(owner);
            tree = node.Tree;
            tree.Add(node, 1, "Формат", 15);
            tree.Add(node, 12, "Тип сервера", 15);
            tree.Add(node, 2, "Строка подключения", 15);
            tree.Add(node, 3, "Имя базы данных", 15);
            tree.Add(node, 4, "Каталог", 15);
			tree.Add(node, 5, "Хранить историю изменений", 15);
            tree.Add(node, 6, "Доступ к хранилищу", 15);
            AddNet(node, 7, "Протокол", 15);
            AddNet(node, 8, "Порт приема", 15);
            AddNet(node, 9, "Порт передачи", 15);
            AddNet(node, 10, "Порт", 15);
            AddNet(node, 11, "Слушать IP-адрес", 15);
            // Each child starts with an empty string as Data, which writeNode later casts to
            // string.
            foreach (ksNode child in node.Children)
                child.Data = "";
            setNodesVisibility();
            return node;
        }

        /// <summary>
        /// The storage's own node toggles active, and child ID 5 toggles history.
        /// </summary>
        public override bool isCheckBoxNode(ksNode node)
        {
            return node.ID == 5 || (object)node == (object)this.node;
        }

        public override bool getBool(ksNode node)
        {
            if ((object)node == (object)this.node) return active;
            else if (node.ID == 5) return history;
            else return base.getBool(node);
        }

        public override void invert(ksNode node)
        {
            if ((object)node == (object)this.node) active = !active;
            else if (node.ID == 5) history = !history;
        }

        /// <summary>
        /// IDs 1, 12, 6 and 7 show enum values through getStr but are not free-text editable.
        /// </summary>
        public override bool isEditableString(ksNode node)
        {
            switch (node.ID) {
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
            switch (node.ID) {
                case 1: return Format.ToString();
                case 12: return server.ToString();
                case 2: return connectionString;
                case 3: return dbName;
                case 4: return dir;
                case 6: return AccessToString(Access);
                case 7: return Protocol.ToString();
                case 8: return udpPort.ToString();
                case 9: return udpTransmitPort.ToString();
                case 10: return tcpPort.ToString();
                case 11: return tcpIP;
                default: return base.getStr(node);
            }
        }

        /// <summary>
        /// Port IDs parse as UInt16: non-numeric text throws FormatException and 70000 throws
        /// OverflowException, leaving the field unchanged. IDs not listed are ignored.
        /// </summary>
        public override void setStr(ksNode node, string value)
        {
            switch (node.ID) {
                case 2: connectionString = value; break;
                case 3: dbName = value; break;
                case 4: dir = value; break;
                case 8: udpPort = UInt16.Parse(value); break;
                case 9: udpTransmitPort = UInt16.Parse(value); break;
                case 10: tcpPort = UInt16.Parse(value); break;
                case 11: tcpIP = value; break;
            }
        }

        /// <summary>
        /// Refreshes visibility once all loaded values are in place.
        /// </summary>
        public override void readNode(BinaryReader reader)
        {
            base.readNode(reader);
            setNodesVisibility();
        }

        /// <summary>
        /// Returns early until createNode has built the node. With Sql format, the visible children
        /// are Format, server type, connection string, database name and history. With File format,
        /// Client access and TCP, they are Format, directory, history, access, protocol, port and
        /// listen IP.
        /// </summary>
        private void setNodesVisibility()
        {
			if (node == null) return;
			node.Children[0].Visible = true;
            node.Children[1].Visible = _format == ArchiveFormat.Sql;
            node.Children[2].Visible = _format == ArchiveFormat.Sql;
            node.Children[3].Visible = _format == ArchiveFormat.Sql;
            node.Children[4].Visible = _format == ArchiveFormat.File;
            node.Children[5].Visible = true;
            node.Children[6].Visible = _format == ArchiveFormat.File;
            node.Children[7].Visible = _format == ArchiveFormat.File && _access == ArchiveAccess.Client;
            node.Children[8].Visible = node.Children[9].Visible = _format == ArchiveFormat.File && _access == ArchiveAccess.Client && _protocol == Protocol.Udp;
            node.Children[10].Visible = node.Children[11].Visible = _format == ArchiveFormat.File && _access == ArchiveAccess.Client && _protocol == Protocol.Tcp;
        }

        /// <summary>
        /// Only Client has its own label; every other value gets the file-based label.
        /// </summary>
        public static string AccessToString(ArchiveAccess access)
        {
            switch (access) {
                case ArchiveAccess.Client: return "Клиент-сервер";
                default: return "Файловый";
            }
        }
    }

    /// <summary>
    /// Carries an extra list of strings, serialized as a count followed by the strings.
    /// </summary>
    public class AdditionalSoftNodeData : NodeData
    {
        public List<string> additionalSoft = new List<string>();

        /// <summary>
        /// Replaces the list shared by the shallow copy with a new list of the same strings, so
        /// clone and original can change independently.
        /// </summary>
        public override object Clone()
        {
            AdditionalSoftNodeData m;
            m = (AdditionalSoftNodeData)base.Clone();
            m.additionalSoft = new List<string>();
            foreach (string str in additionalSoft)
                m.additionalSoft.Add(str);
            return m;
        }

        /// <summary>
        /// The target must be an AdditionalSoftNodeData or the cast throws; it gets its own copy of
        /// the list.
        /// </summary>
        public override void CopyTo(NodeData data)
        {
            base.CopyTo(data);
            List<string> add = new List<string>();
            add.AddRange(additionalSoft.ToArray());
            ((AdditionalSoftNodeData)data).additionalSoft = add;
        }

        public override void write(BinaryWriter writer)
        {
            base.write(writer);
            writer.Write(additionalSoft.Count);
            foreach (string str in additionalSoft)
                writer.Write(str);
        }

        /// <summary>
        /// Appends to the existing list rather than replacing it, so reading into a fresh instance
        /// yields exactly the written entries.
        /// </summary>
        public override void read(BinaryReader reader)
        {
            base.read(reader);
            int cnt = reader.ReadInt32();
            while (cnt-- > 0)
                additionalSoft.Add(reader.ReadString());
        }
    }

    /// <summary>
    /// name stays empty; imageIndex 7 matches the factory case for OpcServerData, so Read can
    /// recreate it.
    /// </summary>
    public class OpcServerData : NodeData {
        public OpcServerData()
        {
            imageIndex = 7;
        }
    }

    /// <summary>
    /// Builds a DbConnection from the ISqlConnection settings; subclasses issue commands on
    /// _connection after Connect.
    /// </summary>
    public class SqlStorage : IDisposable
    {
        public event EventHandler OnCreateConnection;
        public event EventHandler OnConnectionClose;
        public event ErrorEventHandler OnConnectionOpenError;
        protected ISqlConnection _config;
        protected System.Data.Common.DbConnection _connection;

        public SqlStorage(ISqlConnection config)
        {
            _config = config;
        }

        /// <summary>
        /// OnCreateConnection fires once the connection object exists, before the connection string
        /// is set and the connection is opened. An open failure is reported only through
        /// OnConnectionOpenError, leaving _connection created but closed; dbExists opens it later
        /// if needed.
        /// </summary>
        public void Connect()
        {
            _connection = kSql.CreateConnection(_config.server);
            if (OnCreateConnection != null) OnCreateConnection(this, EventArgs.Empty);
			try {
				_connection.ConnectionString = _config.connectionString;
				_connection.Open();
			} catch (Exception exc) {
                if (OnConnectionOpenError != null) OnConnectionOpenError(this, new ErrorEventArgs(exc));
			}
        }

        /// <summary>
        /// OnConnectionClose fires only if the connection was open. _connection is set to null, so
        /// a second Dispose does nothing and Connect can create a new connection.
        /// </summary>
        public void Dispose()
        {
            if (_connection != null)
            {
                if (_connection.State == System.Data.ConnectionState.Open)
                {
                    _connection.Close();
                    if (OnConnectionClose != null) OnConnectionClose(this, EventArgs.Empty);
                }
                _connection.Dispose();
                _connection = null;
            }
        }
    }
}

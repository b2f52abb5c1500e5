/*
 * Holds the settings of a text-message receiver node. It covers how messages arrive (UDP, TCP, or
 * read from archives when Protocol is None), optional polling of a message server, a line limit
 * and a list of archive entries. write and read serialize the fields in one fixed order, while
 * writeNode and readNode carry the string Data of the archive rows. createNode builds ten fixed
 * setting rows followed by one row per archive. The tree callbacks map rows to fields by node ID,
 * and setProtocol keeps row visibility in step with Protocol whenever a node exists.
 */
using System;
using System.Collections.Generic;
using System.IO;
using weldeMex.KS;

namespace weldeMex
{
    public class MessageReceiverData : NodeData
    {
        public int version;
        public int maxLines;
        public ushort udpPort;
        public bool broadcast;
        public string tcpIP;
        public ushort tcpPort;
        public bool asyncClient;
        public string serverIP;
        public ushort serverPort;
        public int repeatRequest;
        public List<ArchiveItem> archives;
        /// <summary>
        /// Not written by write or read, so a loaded object keeps the constructor's 5 * 60 = 300.
        /// </summary>
        public int oldAgeInterval;

        /// <summary>
        /// The setter goes through setProtocol so that row visibility follows every change,
        /// including the one made by read.
        /// </summary>
        public Protocol Protocol
        {
            get
            {
                return _protocol;
            }
            set
            {
                setProtocol(value);
            }
        }

        private Protocol _protocol = Protocol.Udp;

        public MessageReceiverData()
            : base()
        {
            version = 1;
            maxLines = 100;
            // Assigned through the property; setProtocol changes rows only when node is not null,
            // otherwise it just stores the value.
            Protocol = Protocol.Udp;
            udpPort = 3020;
            broadcast = false;
            tcpIP = "";
            tcpPort = 3000;
            serverIP = "";
            serverPort = 3002;
            repeatRequest = 600;
            name = "Прием текстовых сообщений";
            imageIndex = 21;
            oldAgeInterval = 5 * 60;

            this.archives = new List<ArchiveItem>();
        }

        public override object Clone()
        {
            // MemberwiseClone copies fields shallowly, so the archives list is replaced below with
            // copies of each item; without this the clone and the original would share one list
            // and an edit to one would show in the other.
            MessageReceiverData clone = (MessageReceiverData)MemberwiseClone();

            clone.archives = new List<ArchiveItem>();

            foreach (ArchiveItem item in archives)
            {
                clone.archives.Add(item.clone());
            }

            return clone;
        }

        /// <summary>
        /// Field order here must match read exactly; the archive count goes before the items so
        /// read knows how many to take.
        /// </summary>
        public override void write(BinaryWriter writer)
        {
            base.write(writer);

            writer.Write(version);
            writer.Write(maxLines);
            writer.Write(udpPort);
            writer.Write(broadcast);
            writer.Write(asyncClient);
            writer.Write(serverIP);
            writer.Write(serverPort);
            writer.Write(repeatRequest);
            writer.Write((int)Protocol);
            writer.Write(tcpIP);
            writer.Write(tcpPort);
            writer.Write(archives.Count);
            foreach (ArchiveItem item in archives)
            {
                item.write(writer);
            }
        }

        public override void read(BinaryReader reader)
        {
            base.read(reader);

            version = reader.ReadInt32();
            maxLines = reader.ReadInt32();
            udpPort = reader.ReadUInt16();
            broadcast = reader.ReadBoolean();
            asyncClient = reader.ReadBoolean();
            serverIP = reader.ReadString();
            serverPort = reader.ReadUInt16();
            repeatRequest = reader.ReadInt32();
            // Assigned through the property so setProtocol runs with the loaded value.
            Protocol = (Protocol)reader.ReadInt32();
            tcpIP = reader.ReadString();
            tcpPort = reader.ReadUInt16();
            // Items are appended to archives without clearing it first, so reading into an object
            // that already holds archives keeps the old ones in front.
            int count = reader.ReadInt32();
            while (count-- > 0)
            {
                archives.Add(ArchiveItem.read(reader));
            }
        }

        public override ksNode createNode(ksNodes owner)
        {
            ksNode node = base.createNode(owner);
            ksTree tree = node.Tree;

            // Rows are added in ID order 1 to 10; setProtocol addresses these ten rows by child
            // index 0 to 9, and the archive loops start at index 10, after them.
            AddNet(node,  1, "Протокол", 15);
            AddNet(node,  2, "Порт приема данных", 15);
            AddNet(node,  3, "Принимать широковещательные пакеты", 15);
            AddNet(node,  4, "IP сервера сообщений", 15);
            AddNet(node,  5, "Порт сервера сообщений", 15);
            tree.Add(node, 6, "Запрашивать данные у сервера сообщений", 15);
            AddNet(node,  7, "Имя (IP) сервера сообщений", 15);
            AddNet(node,  8, "Порт сервера на прием запросов", 15);
            tree.Add(node, 9, "Интервал запросов, сек.", 15);
            tree.Add(node, 10, "Максимальное количество строк", 15);

            foreach (ArchiveItem item in archives)
            {
                addArchiveNode(item.archive);
            }

            // Each direct child gets an empty string as Data, the form writeNode later writes with
            // a string cast.
            foreach (ksNode child in node.Children)
            {
                child.Data = "";
            }

            // Applied after all rows exist so that indexes 0 to 9 and the archive rows are present
            // when visibility is set.
            setProtocol(Protocol);

            return node;
        }

        public void addArchive(string archive)
        {
            // The new item keeps the defaults device 0, id 0 and interval 5.
            archives.Add(new ArchiveItem() { archive = archive });

            addArchiveNode(archive);
        }

        /// <summary>
        /// Adds an archive row (ID 13) titled with the archive name and three text rows (IDs 14 to
        /// 16). getStr and setStr find the item for those rows by the parent's Text, so that title
        /// must stay equal to ArchiveItem.archive.
        /// </summary>
        public ksNode addArchiveNode(string archive)
        {
            ksTree tree = node.Tree;
            ksNode subNode = tree.Add(node, 13, archive, 15);
            tree.Add(subNode, 14, "Номер логического устройства", 15).Data = "";
            tree.Add(subNode, 15, "Номер тега", 15).Data = "";
            tree.Add(subNode, 16, "Интервал", 15).Data = "";
            subNode.Data = "";

            return subNode;
        }

        /// <summary>
        /// Only the first item with that name is removed, and only the first matching row from
        /// index 10 on is freed, so duplicate names leave the others in place.
        /// </summary>
        public void removeArchive(string name)
        {
            for (int i = 0; i < archives.Count; i++)
            {
                if (archives[i].archive == name)
                {
                    archives.RemoveAt(i);
                    break;
                }
            }

            if (node != null)
            {
                for (int i = 10; i < node.Children.Count; i++)
                {
                    ksNode child = node.Children[i];

                    if (child.Text == name)
                    {
                        child.Free();
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Nothing changes when no item has the old name. The item is renamed first, then every
        /// archive row whose Text equals the old name, which keeps the lookup by Text working.
        /// </summary>
        public void renameArchive(string archive, string newName)
        {
            ArchiveItem item = getArchive(archive);

            if (item != null)
            {
                item.archive = newName;

                if (node != null)
                {
                    for (int i = 10; i < node.Children.Count; i++)
                    {
                        ksNode child = node.Children[i];

                        if (child.Text == archive)
                        {
                            child.Text = newName;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rows 3 and 6 are shown as check boxes; getBool reads and invert toggles broadcast and
        /// asyncClient for them.
        /// </summary>
        public override bool isCheckBoxNode(ksNode node)
        {
            switch (node.ID)
            {
                case 3:
                case 6:
                    return true;
                default:
                    return false;
            }
        }

        public override bool getBool(ksNode node)
        {
            switch (node.ID)
            {
                case 3:
                    return broadcast;
                case 6:
                    return asyncClient;
                default:
                    return base.getBool(node);
            }
        }

        public override void invert(ksNode node)
        {
            switch (node.ID)
            {
                case 3:
                    broadcast = !broadcast;
                    break;
                case 6:
                    asyncClient = !asyncClient;
                    break;
            }
        }

        /// <summary>
        /// Row 1 (protocol) is not in this list, so it cannot be edited as text; its value changes
        /// only through the Protocol property.
        /// </summary>
        public override bool isEditableString(ksNode node)
        {
            switch (node.ID)
            {
                case 2:
                case 4:
                case 5:
                case 7:
                case 8:
                case 9:
                case 10:
                case 14:
                case 15:
                case 16:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Archive rows 14 to 16 look up their item through the parent row's Text; getArchive
        /// returns null when no item has that name.
        /// </summary>
        public override string getStr(ksNode node)
        {
            switch (node.ID)
            {
                case 1:
                    return Protocol == Protocol.None ? "Чтение из архива" : Protocol.ToString();
                case 2:
                    return udpPort.ToString();
                case 4:
                    return tcpIP;
                case 5:
                    return tcpPort.ToString();
                case 7:
                    return serverIP;
                case 8:
                    return serverPort.ToString();
                case 9:
                    return repeatRequest.ToString();
                case 10:
                    return maxLines.ToString();
                case 14:
                    return getArchive(node.Parent.Text).device.ToString();
                case 15:
                    return getArchive(node.Parent.Text).id.ToString();
                case 16:
                    return getArchive(node.Parent.Text).interval.ToString();
                default:
                    return base.getStr(node);
            }
        }

        /// <summary>
        /// Numbers are parsed with the target type's Parse, which throws on text that is not a
        /// number or is out of range, for example "70000" for a port (ushort allows 0 to 65535) or
        /// "300" for the device byte; the field then stays unchanged.
        /// </summary>
        public override void setStr(ksNode node, string value)
        {
            switch (node.ID)
            {
                case 2:
                    udpPort = ushort.Parse(value);
                    break;
                case 4:
                    tcpIP = value;
                    break;
                case 5:
                    tcpPort = ushort.Parse(value);
                    break;
                case 7:
                    serverIP = value;
                    break;
                case 8:
                    serverPort = ushort.Parse(value);
                    break;
                case 9:
                    repeatRequest = int.Parse(value);
                    break;
                case 10:
                    maxLines = int.Parse(value);
                    break;
                case 14:
                    getArchive(node.Parent.Text).device = byte.Parse(value);
                    break;
                case 15:
                    getArchive(node.Parent.Text).id = ushort.Parse(value);
                    break;
                case 16:
                    // interval is an int but is parsed as ushort here, so text input is limited to
                    // 0 to 65535.
                    getArchive(node.Parent.Text).interval = ushort.Parse(value);
                    break;
            }
        }

        /// <summary>
        /// After the base data, writes the Data string of every child of each row from index 10 on,
        /// that is, the three rows under each archive, in tree order.
        /// </summary>
        public override void writeNode(BinaryWriter writer)
        {
            base.writeNode(writer);

            for (int i = 10; i < node.Children.Count; i++)
            {
                foreach (ksNode subNode in node.Children[i].Children)
                {
                    writer.Write((string)subNode.Data);
                }
            }
        }

        /// <summary>
        /// Adds an archive row for each item and reads its Data, then reads one string per child of
        /// every row from index 10 on, and finally reapplies setProtocol so the newly added rows
        /// follow the current protocol.
        /// </summary>
        public override void readNode(BinaryReader reader)
        {
            base.readNode(reader);

            foreach (ArchiveItem item in this.archives)
            {
                ksNode subNode = addArchiveNode(item.archive);

                subNode.Data = reader.ReadString();
            }

            for (int i = 10; i < node.Children.Count; i++)
            {
                foreach (ksNode subNode in node.Children[i].Children)
                {
                    subNode.Data = reader.ReadString();
                }
            }

            setProtocol(Protocol);
        }

        /// <summary>
        /// Stores the value and, when a node exists, sets the ten fixed rows from v by index. Rows
        /// 0 (protocol) and 9 (max lines) always show, rows 3 and 4 (TCP address and port) only for
        /// Tcp, and the rest only for Udp. Archive rows from index 10 on show only for None.
        /// Example: Tcp leaves rows 0, 3, 4 and 9 visible and hides every archive row.
        /// </summary>
        private void setProtocol(Protocol value)
        {
            _protocol = value;

            if (node != null)
            {
                bool isUdp = value == Protocol.Udp;
                bool isTcp = value == Protocol.Tcp;
                bool isArchive = value == Protocol.None;

                bool[] v = new[] { true, isUdp, isUdp, isTcp, isTcp, isUdp, isUdp, isUdp, isUdp, true };

                for (int i = 0; i < v.Length; i++)
                {
                    node.Children[i].Visible = v[i];
                }

                for (int i = 10; i < node.Children.Count; i++)
                {
                    node.Children[i].Visible = isArchive;
                }
            }
        }

        /// <summary>
        /// Only archive rows (ID 13) can be deleted.
        /// </summary>
        public override bool isDeletable(ksNode node)
        {
            return node.ID == 13;
        }

        /// <summary>
        /// Linear search returning the first item whose archive equals name, or null.
        /// </summary>
        public ArchiveItem getArchive(string name)
        {
            foreach (ArchiveItem item in archives)
            {
                if (item.archive == name)
                {
                    return item;
                }
            }

            return null;
        }

        /// <summary>
        /// One archive entry: its name plus the device, tag id and interval edited in rows 14 to
        /// 16; write and read use the same field order.
        /// </summary>
        public class ArchiveItem
        {
            public string archive;
            public byte device;
            public ushort id;
            public int interval = 5;

            public ArchiveItem clone()
            {
                // All fields are value types or a string, so a memberwise copy is independent of
                // the original.
                return (ArchiveItem)MemberwiseClone();
            }

            public void write(BinaryWriter writer)
            {
                writer.Write(archive);
                writer.Write(device);
                writer.Write(id);
                writer.Write(interval);
            }

            public static ArchiveItem read(BinaryReader reader)
            {
                return new ArchiveItem()
                {
                    archive = reader.ReadString(),
                    device = reader.ReadByte(),
                    id = reader.ReadUInt16(),
                    interval = reader.ReadInt32()
                };
            }
        }
    }
}

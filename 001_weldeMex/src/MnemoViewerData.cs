/*
 * Holds the settings of a viewer node and shows them as child nodes of a tree, each child picked
 * out by a numeric ID. The settings are update and request intervals, UDP and TCP endpoints, the
 * receive protocol, and lists of archive and storage names. createNode adds the fixed children,
 * which setProtocol addresses as positions 0–13; archive nodes follow from position 14 and storage
 * nodes come after them, so list lookups subtract 14 and, for storages, the archive count as well.
 * write and read save and load the same fields in one fixed order, and setProtocol shows or hides
 * children to match the current Protocol. Tree edits come back through getBool, invert, getStr and
 * setStr, each switching on the child's ID.
 */
using System.IO;
using System.Collections.Generic;
using weldeMex.KS;

namespace weldeMex
{
    ///<summary>
    ///Данные просмотра мнемосхем
    ///</summary>
    public class MnemoViewerData : NodeData
    {

        public MnemoViewerData()
        {
            name = "Просмотр мнемосхем";
            imageIndex = 19;
        }

        public override object Clone()
        {
            // The base clone is shallow, so storages and arhives are copied to avoid sharing the
            // lists with the original.
            MnemoViewerData data = (MnemoViewerData)base.Clone();
            data.arhives = new List<string>(arhives);
            data.storages = new List<string>();
            foreach (string str in storages)
                data.storages.Add(str);
            return data;
        }

        /// <summary>
        /// Fields are written after the base data in a fixed order that read must follow exactly:
        /// version, the two ports, four intervals, five flags, the server IP, Protocol as an int,
        /// the TCP endpoint, then each list as a count followed by its names. udpRequest is stored
        /// here although no tree child edits it.
        /// </summary>
        public override void write(BinaryWriter writer)
        {
            base.write(writer);
            writer.Write(version);
            writer.Write(udpPort);
            writer.Write(serverRequestsPort);
            writer.Write(refreshInterval);
            writer.Write(asyncInterval);
            writer.Write(asyncRepeat);
            writer.Write(requestRepeat);
            writer.Write(broadcast);
            writer.Write(request);
            writer.Write(udpRequest);
            writer.Write(sync);
            writer.Write(async);
            writer.Write(serverRequestsIP);
            writer.Write((int)Protocol);
            writer.Write(tcpIP);
            writer.Write(tcpPort);
            writer.Write(arhives.Count);
            foreach (string name in arhives)
                writer.Write(name);
            writer.Write(storages.Count);
            foreach (string name in storages)
                writer.Write(name);
        }

        /// <summary>
        /// Reads the fields in the order write stores them, so any change to one must be made to
        /// the other. Assigning Protocol goes through setProtocol, so child visibility is also
        /// updated when a tree node is attached.
        /// </summary>
        public override void read(BinaryReader reader)
        {
            base.read(reader);
            version = reader.ReadInt32();
            udpPort = reader.ReadUInt16();
            serverRequestsPort = reader.ReadUInt16();
            refreshInterval = reader.ReadInt32();
            asyncInterval = reader.ReadInt32();
            asyncRepeat = reader.ReadInt32();
            requestRepeat = reader.ReadInt32();
            broadcast = reader.ReadBoolean();
            request = reader.ReadBoolean();
            udpRequest = reader.ReadBoolean();
            sync = reader.ReadBoolean();
            async = reader.ReadBoolean();
            serverRequestsIP = reader.ReadString();
            Protocol = (Protocol)reader.ReadInt32();
            tcpIP = reader.ReadString();
            tcpPort = reader.ReadUInt16();
            // Each list is read as an Int32 count followed by that many strings. Entries are
            // appended to whatever the lists already hold, and a count of 0 or less adds nothing.
            int i = reader.ReadInt32();
            while (i-- > 0)
                arhives.Add(reader.ReadString());
            i = reader.ReadInt32();
            while (i-- > 0)
                storages.Add(reader.ReadString());
        }

        /// <summary>
        /// After the base node is created, the fixed children are added in the order that fixes
        /// their positions. setProtocol's visibility array and the archive offset of 14 both depend
        /// on this order, so inserting or reordering a child shifts every later position.
        /// </summary>
        public override ksNode createNode(ksNodes owner)
        {
            ksNode result = base.createNode(owner);

            ksTree tree = result.Tree;
            tree.Add(result, 1, "Период обновления мнемосхем, сек.", 15);
            tree.Add(result, 6, "Синхронный запрос при открытии мнемосхемы", 15);
            tree.Add(result, 7, "Асинхронно запрашивать данные", 15);
            tree.Add(result, 8, "Интервал асинхронных данных, сек.", 15);
            tree.Add(result, 9, "Интервал повторных асинхронных запросов, сек.", 15);
            tree.Add(result, 10, "Запрашивать ретрансляцию всех пакетов", 15);
            tree.Add(result, 11, "Интервал повторных запросов ретрансляции, сек.", 15);
            AddNet(result, 14, "Протокол приема данных", 15);
            AddNet(result, 2, "Порт приема данных", 15);
            AddNet(result, 3, "Принимать широковещательные пакеты", 15);
            AddNet(result, 5, "Порт сервера для приема запросов", 15);
            AddNet(result, 4, "Имя (IP) сервера", 15);
            AddNet(result, 15, "IP сервера данных", 15);
            AddNet(result, 16, "Порт сервера данных", 15);
            // Every child's Data is reset to an empty string; readNode later fills these from the
            // stream, one string per child.
            foreach (ksNode node in result.Children)
                node.Data = "";
            // Applied once the children exist, so the fields hidden for the current protocol start
            // out hidden.
            setProtocol(Protocol);
            return result;
        }

        /// <summary>
        /// Only the four boolean children (IDs 3, 6, 7 and 10) are shown as check boxes; getBool
        /// and invert handle the same IDs.
        /// </summary>
        public override bool isCheckBoxNode(ksNode node)
        {
            switch (node.ID)
            {
                case 3:
                case 6:
                case 7:
                case 10:
                    return true;
            }
            return false;
        }

        public override bool getBool(ksNode node)
        {
            switch (node.ID)
            {
                case 3:
                    return broadcast;
                case 6:
                    return sync;
                case 7:
                    return async;
                case 10:
                    return request;
                default:
                    return base.getBool(node);
            }
        }
        
        /// <summary>
        /// Toggles the flag behind a check-box child. IDs 4 and 5 are text fields and, like any
        /// other ID, change nothing here.
        /// </summary>
        public override void invert(ksNode node)
        {
            switch (node.ID)
            {
                case 3:
                    broadcast = !broadcast;
                    break;
                case 6:
                    sync = !sync;
                    break;
                case 7:
                    async = !async;
                    break;
                case 10:
                    request = !request;
                    break;
                case 4:
                case 5:
                    break;
            }
        }

        /// <summary>
        /// Lists the IDs whose text setStr parses. The protocol child (14) and the archive and
        /// storage children (13, 12) are shown by getStr but are not edited as text.
        /// </summary>
        public override bool isEditableString(ksNode node)
        {
            switch (node.ID)
            {
                case 1:
                case 2:
                case 4:
                case 5:
                case 8:
                case 9:
                case 11:
                case 15:
                case 16:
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
                    return refreshInterval.ToString();
                case 8:
                    return asyncInterval.ToString();
                case 9:
                    return asyncRepeat.ToString();
                case 11:
                    return requestRepeat.ToString();
                case 14:
                    // Protocol.None is shown as a fixed archive-reading label; other values show
                    // the enum name.
                    return Protocol == Protocol.None ? "Чтение из архива" : 
                        Protocol.ToString();
                case 2:
                    return udpPort.ToString();
                case 5:
                    return serverRequestsPort.ToString();
                case 4:
                    return serverRequestsIP;
                case 15:
                    return tcpIP;
                case 16:
                    return tcpPort.ToString();
                // Archive children start at position 14, so Index 14 maps to arhives[0].
                case 13: 
                    return arhives[node.Index - 14];
                // Storage children follow all archives: with 2 archives, a storage at Index 17
                // maps to storages[17 − 14 − 2] = storages[1].
                case 12:
                    return storages[node.Index - 14 - arhives.Count];
                default: 
                    return base.getStr(node);
            }
        }

        /// <summary>
        /// Numeric IDs are parsed with int.Parse or ushort.Parse. These throw on text that is not a
        /// number or, for ports, on values outside 0–65535 such as 70000, and the field keeps its
        /// old value. IDs not listed are ignored.
        /// </summary>
        public override void setStr(ksNode node, string value)
        {
            switch (node.ID)
            {
                case 1:
                    refreshInterval = int.Parse(value);
                    break;
                case 2:
                    udpPort = ushort.Parse(value);
                    break;
                case 4:
                    serverRequestsIP = value;
                    break;
                case 5:
                    serverRequestsPort = ushort.Parse(value);
                    break;
                case 8:
                    asyncInterval = int.Parse(value);
                    break;
                case 9:
                    asyncRepeat = int.Parse(value);
                    break;
                case 11:
                    requestRepeat = int.Parse(value);
                    break;
                // The TCP address goes through checkIP before it is stored, while serverRequestsIP
                // is stored as typed.
                case 15:
                    tcpIP = checkIP(value);
                    break;
                case 16:
                    tcpPort = ushort.Parse(value);
                    break;
            }
        }

        /// <summary>
        /// Restores the node from a stream. The fields come first, then one child per archive and
        /// per storage so the tree matches the lists, then one string for each child. The stream
        /// must therefore hold exactly as many strings as there are children.
        /// </summary>
        public override void readNode(BinaryReader reader)
        {
            read(reader);
            this.node.Text = name;
            for (int i = 0; i < arhives.Count; i++)
                addArchive(node, i);
            foreach (string str in storages)
                addStorage(node);
            foreach (ksNode child in this.node.Children)
                child.Data = reader.ReadString();
            // Called again after the archive children exist, so that they too get the visibility
            // of the current protocol.
            setProtocol(Protocol);
        }

        /// <summary>
        /// Stores the protocol and, when a tree node is attached, sets visibility for the fixed
        /// children by position and for each archive child; storage children are not touched.
        /// </summary>
        private void setProtocol(Protocol value)
        {
            _protocol = value;
            if (node != null)
            {
                bool isUdp = Protocol == weldeMex.Protocol.Udp;
                bool isTcp = Protocol == weldeMex.Protocol.Tcp;
                bool isArchive = Protocol == weldeMex.Protocol.None;
                // Entries follow the child positions from createNode: 0 refresh period, 1 sync, 2
                // async, 3 async interval, 4 async repeat, 5 relay request, 6 relay repeat, 7
                // protocol, 8 UDP port, 9 broadcast, 10 server port, 11 server IP, 12 TCP IP, 13
                // TCP port. For Tcp, for example, only positions 0–3, 5, 7, 12 and 13 stay
                // visible.
                bool[] visible = new bool[]{true, !isArchive, !isArchive, !isArchive, isUdp, !isArchive, isUdp, true,
                    isUdp, isUdp, isUdp, isUdp, isTcp, isTcp};
                for (int i = 0; i < visible.Length; i++)
                    node.Children[i].Visible = visible[i];
                // Archive children are visible only for Protocol.None.
                for (int i = 0; i < arhives.Count; i++)
                    node.Children[14 + i].Visible = isArchive;
            }
        }

        /// <summary>
        /// Adds an archive child with ID 13 and sets its Index to 14 + i, the position getStr uses
        /// to find arhives[i].
        /// </summary>
        public static ksNode addArchive(ksNode viewer, int i)
        {
            MnemoViewerData data = (MnemoViewerData)viewer.Data;
            ksNode node = viewer.Tree.Add(viewer, 13, 
                "Архив", 15);
            node.Data = "";
            node.Index = 14 + i;
            return node;
        }

        /// <summary>
        /// The storage child is appended after all existing children, so storages must be added
        /// after the archives to land where getStr expects them.
        /// </summary>
        public static ksNode addStorage(ksNode viewer)
        {
            ksNode node = viewer.Tree.Add(viewer, 12,
                "Мнемосхемы", 12);
            node.Data = "";
            return node;
        }

        /// <summary>
        /// Removes only the first entry equal to name; an unknown name changes nothing.
        /// </summary>
        public void removeArchive(string name)
        {
            for (int i = 0; i < arhives.Count; i++)
                if (arhives[i] == name)
                {
                    arhives.RemoveAt(i);
                    // The child freed is the first archive node at position 14, whatever i was.
                    // Names are shown from the list by node Index and are not stored in the nodes.
                    if (node != null)
                        node.Children[14].Free();
                    return;
                }    
        }

        /// <summary>
        /// Removes the first entry equal to name and, when a tree node is attached, frees the last
        /// child, which is a storage node because storages come last.
        /// </summary>
        public void removeMnemoStorage(string name)
        {
            for (int i = 0; i < storages.Count; i++)
                if (storages[i] == name)
                {
                    storages.RemoveAt(i);
                    if (node != null)
                        node.Children.Last.Free();
                    return;
                }
        }

        /// <summary>
        /// i and j are child positions, not list indexes: swapArchives(14, 15) swaps arhives[0] and
        /// arhives[1]. Positions that map outside the list throw ArgumentOutOfRangeException.
        /// </summary>
        public void swapArchives(int i, int j)
        {
            i -= 14;
            j -= 14;
            string t = arhives[i];
            arhives[i] = arhives[j];
            arhives[j] = t;
        }

        /// <summary>
        /// Positions are offset by 14 plus the archive count: with 2 archives, swapStorages(16, 17)
        /// swaps storages[0] and storages[1].
        /// </summary>
        public void swapStorages(int i, int j)
        {
            i -= 14 + arhives.Count;
            j -= 14 + arhives.Count;
            string t = storages[i];
            storages[i] = storages[j];
            storages[j] = t;
        }

        /// <summary>
        /// A storage can move down unless it is the last child, and an archive can move down unless
        /// it is the last archive. Example: 14 fixed children, 2 archives and 3 storages give Count
        /// 19. An archive at Index 15 then tests 15 &lt; 19 − 1 − 3 = 15, which is false, while one
        /// at Index 14 can move.
        /// </summary>
        public override bool canBeDown(ksNode node)
        {
            switch (node.ID)
            {
                case 12:
                    return node.Index < node.Owner.Count - 1;
                case 13:
                    return node.Index < node.Owner.Count - 1 - storages.Count;
            }
            return false;
        }

        /// <summary>
        /// The first storage (Index 14 + archive count) and the first archive (Index 14) cannot
        /// move up, so neither group crosses into the one before it.
        /// </summary>
        public override bool canBeUp(ksNode node)
        {
            switch (node.ID)
            {
                case 12:
                    return node.Index > 14 + arhives.Count;
                case 13:
                    return node.Index > 14;
            }
            return false;
        }

        /// <summary>
        /// Only archive (13) and storage (12) children may be deleted; the fixed settings children
        /// stay.
        /// </summary>
        public override bool isDeletable(ksNode node)
        {
            return node.ID == 12 || node.ID == 13;
        }

        ///<summary>
        ///Версия формата записи
        ///</summary>
        public int version = 1;
        ///<summary>
        ///Период обновления мнемосхем, сек.
        ///</summary>
        public int refreshInterval = 5;
        ///<summary>
        ///Порт для приема UDP-пакетов
        ///</summary>
        public ushort udpPort = 20121;
        ///<summary>
        ///Прием широковещательных UDP-пакетов
        ///</summary>
        public bool broadcast = true;           
        ///<summary>
        ///IP-адрес сервера для приема любых запросов
        ///</summary>
        public string serverRequestsIP = "";
        ///<summary>
        ///Порт сервера для приема любых запросов
        ///</summary>
        public ushort serverRequestsPort = 3002;
        ///<summary>
        ///Интервал асинхронных данных, сек.
        ///</summary>
        public int asyncInterval = 3;
        ///<summary>
        ///Интервал повторных запросов, сек.
        ///</summary>
        public int asyncRepeat = 60;
        ///<summary>
        ///Интервал повторных запросов ретрансляции, сек.
        ///</summary>
        public int requestRepeat = 300;        
        ///<summary>
        ///Запрашивать ретрансляцию всех пакетов
        ///</summary>
        public bool request = false;
        ///<summary>
        ///Синхронный запрос при открытии мнемосхемы
        ///</summary>
        public bool sync = false;
        ///<summary>
        ///Асинхронный запрос данных
        ///</summary>
        public bool async = false;
        ///<summary>
        ///Отправлять UDP-запрос ретрансляции
        ///</summary>
        public bool udpRequest = false;
        ///<summary>
        ///Архивы
        ///</summary>
        public List<string> arhives = new List<string>();
        ///<summary>
        ///Хранилища мнемосхем
        ///</summary>
        public List<string> storages = new List<string>();

        ///<summary>
        ///Протокол приема данных
        ///</summary>
        public Protocol Protocol { get { return _protocol; } set { setProtocol(value); } }
        ///<summary>
        ///IP-адрес сервера
        ///</summary>
        public string tcpIP = "";
        ///<summary>
        ///Порт сервера
        ///</summary>
        public ushort tcpPort = 3000;

        ///<summary>
        ///Протокол приема данных
        ///</summary>
        private Protocol _protocol = weldeMex.Protocol.Udp;
    }
}

using weldeMex.KS;
using System;
using System.Collections.Generic;
using System.IO;

namespace weldeMex
{
    /// <summary>
    /// Settings node for a data relay: receive and send protocol, ports, routing tables, client
    /// request options and an optional message generator, shown as a tree and saved in binary form.
    /// </summary>
    public class RetranslatorData : NodeData
    {
        public int Version = 1;
        public ushort inUdpPort = 3000;
        public bool broadcastAllowed = false;
        public Routes tcpRoutes = new Routes();
        public Routes routes = new Routes();
        public bool requestAllAllowed = false;
        public bool syncClientsAllowed;
        public bool asyncClientsAllowed;
        public ushort portClientIn = 3002;
        public int requestInterval = 600;
        public int maxConnections = 100;
        public string outTcpIP = "";
        public ushort outTcpPort = 3000;
        public MessageGeneratorConfig messageGenerator = null;
        private ksNode _messageGeneratorNode;
        private Protocol _inProtocol = Protocol.Udp;
        public Protocol InProtocol
        {
            get { return _inProtocol; }
            set { setInProtocol(value); }
        }
        private Protocol _outProtocol = Protocol.Udp;
        public Protocol OutProtocol
        {
            get { return _outProtocol; }
            set { setOutProtocol(value); }
        }

        public RetranslatorData()
        {
            name = "Ретранслятор";
            imageIndex = (int)TreeIcon.Retranslator;
        }

        /// <summary>
        /// Deep copy: both route lists and the generator are rebuilt, so editing the copy never
        /// changes this instance.
        /// </summary>
        public override object Clone()
        {
            RetranslatorData result = (RetranslatorData)base.Clone();
            result.tcpRoutes = new Routes();
            foreach (RouteItem rt in tcpRoutes)
            {
                result.tcpRoutes.Add(rt.Clone());
            }
            result.routes = new Routes();
            foreach (RouteItem rt in routes)
            {
                result.routes.Add(rt.Clone());
            }
            if (messageGenerator != null)
            {
                result.messageGenerator = messageGenerator.Clone();
            }
            return result;
        }

        /// <summary>
        /// The field order here must match read() exactly, because the stream has no field names.
        /// </summary>
        public override void write(BinaryWriter writer)
        {
            base.write(writer);

            writer.Write(Version);
            writer.Write((int)InProtocol);
            writer.Write(inUdpPort);
            writer.Write(broadcastAllowed);
            tcpRoutes.write(writer);
            writer.Write((int)OutProtocol);
            writer.Write(outTcpIP);
            writer.Write(outTcpPort);
            writer.Write(requestAllAllowed);
            writer.Write(syncClientsAllowed);
            writer.Write(asyncClientsAllowed);
            writer.Write(portClientIn);
            writer.Write(requestInterval);
            writer.Write(maxConnections);
            routes.write(writer);
            if (messageGenerator == null)
            {
                // An int flag: 0 means there is no generator, 1 means generator data follows.
                writer.Write(0);
            }
            else
            {
                writer.Write(1);
                messageGenerator.write(writer);
            }
        }

        public override void read(BinaryReader reader)
        {
            base.read(reader);

            // Fields are read in the same order write() wrote them. The protocols go through their
            // setters so tree visibility follows.
            Version = reader.ReadInt32();
            InProtocol = (Protocol)reader.ReadInt32();
            inUdpPort = reader.ReadUInt16();
            broadcastAllowed = reader.ReadBoolean();
            tcpRoutes.read(reader);
            OutProtocol = (Protocol)reader.ReadInt32();
            outTcpIP = reader.ReadString();
            outTcpPort = reader.ReadUInt16();
            requestAllAllowed = reader.ReadBoolean();
            syncClientsAllowed = reader.ReadBoolean();
            asyncClientsAllowed = reader.ReadBoolean();
            portClientIn = reader.ReadUInt16();
            requestInterval = reader.ReadInt32();
            maxConnections = reader.ReadInt32();
            routes.read(reader);
            if (reader.ReadInt32() == 1)
            {
                messageGenerator = new MessageGeneratorConfig();
                messageGenerator.read(reader);
            }
        }

        public override ksNode createNode(ksNodes owner)
        {
            ksNode result = base.createNode(owner);
            ksTree tree = result.Tree;

            // Node IDs are the keys in the switches below. The order in which children are added
            // fixes the Children[...] indices used by setInProtocol, setOutProtocol and the folder
            // getters.
            var node1 = tree.Add(result, 100, "Прием данных", (int)TreeIcon.Components);
            AddNet(node1, 9, "Протокол", (int)TreeIcon.ComponentClient);
            AddNet(node1, 1, "Порт", (int)TreeIcon.ComponentClient);
            AddNet(node1, 2, "Принимать широковещательные пакеты", (int)TreeIcon.ComponentClient);
            node1 = tree.Add(node1, 102, "Серверы данных", (int)TreeIcon.Components);
            var node2 = tree.Add(result, 101, "Рассылка данных", (int)TreeIcon.Components);
            AddNet(node2, 11, "Протокол", (int)TreeIcon.ComponentClient);
            AddNet(node2, 8, "Адреса маршрутизации (адрес/порт)", (int)TreeIcon.Components);
            AddNet(node2, 14, "IP подключения клиентов", (int)TreeIcon.ComponentClient);
            AddNet(node2, 15, "Порт подключения клиентов", (int)TreeIcon.ComponentClient);
            AddNet(node2, 16, "Максимальное количество подключений", (int)TreeIcon.ComponentClient);

            tree.Add(result, 3, "Обслуживать синхронные запросы данных", (int)TreeIcon.ComponentClient);
            tree.Add(result, 4, "Обслуживать асинхронные запросы данных", (int)TreeIcon.ComponentClient);
            tree.Add(result, 5, "Ретранслировать все пакеты по запросу клиента", (int)TreeIcon.ComponentClient);
            AddNet(result, 6, "Порт приема запросов клиентов", (int)TreeIcon.ComponentClient);
            tree.Add(result, 7, "Продолжительность работы по одному запросу, сек.", (int)TreeIcon.ComponentClient);

            // Walks backwards over every descendant, clearing the per-node text saved by
            // writeNode.
            for (ksNode node = result.LastDescendant; node != result; node = node.Prev)
            {
                node.Data = "";
            }
            // Visibility can be applied only now that the child nodes exist.
            setInProtocol(InProtocol);
            setOutProtocol(OutProtocol);

            foreach (RouteItem rt in tcpRoutes)
            {
                // One ID 24 node per route, in list order, so a node's Index equals its position
                // in the list.
                createRouteNode(getTcpRoutesFolder(), rt.ip);
            }
            foreach (RouteItem rt in routes)
            {
                createRouteNode(getRoutesFolder(), rt.ip);
            }

            // Если есть, создадим генератор сообщений
            if (messageGenerator != null)
            {
                createMessageGeneratorNode();
                foreach (RouteItem rt in messageGenerator.routes)
                {
                    createRouteNode(getMessageGeneratorRoutesFolder(), rt.ip);
                }
            }

            return result;
        }

        /// <summary>
        /// Создание папки для генератора сообщений
        /// </summary>
        /// <returns></returns>
        public ksNode createMessageGeneratorNode()
        {
            ksTree tree = node.Tree;
            // The generator folder uses the Object icon, which makes it deletable. Its last child,
            // the table folder with ID 23, holds its routes.
            var node1 = tree.Add(node, 0, "Генератор текстовых сообщений", (int)TreeIcon.Object);
            node1.Data = "";

            tree.Add(node1, 21, "Номер логического устройства", (int)TreeIcon.ComponentClient);
            tree.Add(node1, 22, "Номер тега", (int)TreeIcon.ComponentClient);
            tree.Add(node1, 23, "Таблица маршрутизации", (int)TreeIcon.RouteFolder);
            foreach (ksNode node2 in node1.Children)
            {
                node2.Data = "";
            }
            OutProtocol = OutProtocol;
            _messageGeneratorNode = node1;
            return node1;
        }

        /// <summary>
        /// Создание ветви-маршрута (сервер)
        /// </summary>
        /// <param name="node"></param>
        /// <param name="name"></param>
        private ksNode createRouteNode(ksNode node, string name)
        {
            // Route nodes use ID 24 whichever table they belong to. The parent ID tells the tables
            // apart.
            var result = node.Tree.Add(node, 24, name, (int)TreeIcon.Route);
            result.StyleIndex = (int)StyleType.Modified;
            return result;
        }

        public override bool isCheckBoxNode(ksNode node)
        {
            switch (node.ID)
            {
                default:
                    return false;
                case 2:
                case 3:
                case 4:
                case 5:
                    return true;
            }
        }

        public override bool getBool(ksNode node)
        {
            switch (node.ID)
            {
                default:
                    return base.getBool(node);
                case 2:
                    return broadcastAllowed;
                case 3:
                    return syncClientsAllowed;
                case 4:
                    return asyncClientsAllowed;
                case 5:
                    return requestAllAllowed;
            }
        }

        public override void invert(ksNode node)
        {
            switch (node.ID)
            {
                default:
                    return;
                case 2:
                    broadcastAllowed = !broadcastAllowed;
                    break;
                case 3:
                    syncClientsAllowed = !syncClientsAllowed;
                    break;
                case 4:
                    asyncClientsAllowed = !asyncClientsAllowed;
                    break;
                case 5:
                    requestAllAllowed = !requestAllAllowed;
                    break;
            }
        }

        public override bool isEditableString(ksNode node)
        {
            switch (node.ID)
            {
                default:
                    return false;
                case 1:
                case 6:
                case 7:
                case 12:
                case 13:
                case 14:
                case 15:
                case 16:
                case 21:
                case 22:
                case 24:
                    return true;
            }
        }

        public override string getStr(ksNode node)
        {
            switch (node.ID)
            {
                case 9:
                    return InProtocol.ToString();
                case 1:
                    return inUdpPort.ToString();
                case 11:
                    return OutProtocol.ToString();
                case 14:
                    return outTcpIP;
                case 15:
                    return outTcpPort.ToString();
                case 16:
                    return maxConnections.ToString();
                case 6:
                    return portClientIn.ToString();
                case 7:
                    return requestInterval.ToString();
                case 21:
                    return messageGenerator.deviceID.ToString();
                case 22:
                    return messageGenerator.itemID.ToString();
                case 24:
                    // The node's position among its siblings is its index in the route list.
                    // Parent 8 means routes, 102 means TCP servers, and any other parent means the
                    // generator table.
                    int index = node.Index;
                    switch (node.Parent.ID)
                    {
                        case 8: //routes
                            return routes[index].port.ToString();
                        case 102: //TCP Serverss
                            return tcpRoutes[index].port.ToString();
                        default:
                            return messageGenerator.routes[index].port.ToString();
                    }
                default:
                    return base.getStr(node);
            }
        }

        public override void setStr(ksNode node, string value)
        {
            switch (node.ID)
            {
                case 1:
                    // Parse throws on text that is not a number or is out of range, for example
                    // "70000" for a ushort port.
                    inUdpPort = UInt16.Parse(value);
                    break;
                case 6:
                    portClientIn = UInt16.Parse(value);
                    break;
                case 7:
                    requestInterval = int.Parse(value);
                    break;
                case 14:
                    outTcpIP = checkIP(value);
                    break;
                case 15:
                    outTcpPort = UInt16.Parse(value);
                    break;
                case 16:
                    maxConnections = int.Parse(value);
                    break;
                case 21:
                    // A device number must fit in a byte, 0..255.
                    messageGenerator.deviceID = Byte.Parse(value);
                    break;
                case 22:
                    messageGenerator.itemID = UInt16.Parse(value);
                    break;
                case 24:
                    ushort port;
                    port = UInt16.Parse(value);
                    switch (node.Parent.ID)
                    {
                        case 8: //routes
                            routes[node.Index].port = port;
                            break;
                        case 102: //TCP Serverss
                            tcpRoutes[node.Index].port = port;
                            break;
                        default:
                            messageGenerator.routes[node.Index].port = port;
                            break;
                    }
                    break;
            }
        }

        public override void writeNode(BinaryWriter writer)
        {
            write(writer);

            // The loop stops at the node after this node's last descendant, or at Next when there
            // are no descendants.
            ksNode last = node.LastDescendant;
            if (last == null)
            {
                last = node.Next;
            }
            else
            {
                last = last.Next;
            }
            // One string per node in tree order, with null written as empty. readNode reads back
            // exactly one string per node, so the node count must match.
            for (ksNode node = this.node.Next; node != last; node = node.Next)
            {
                if (node.Data == null)
                {
                    writer.Write("");
                }
                else
                {
                    writer.Write((string)node.Data);
                }
            }
        }

        public override void readNode(BinaryReader reader)
        {
            read(reader);
            node.Text = name;

            //Read dinamic nodes
            foreach (RouteItem rt in tcpRoutes)
            {
                addTcpRouteNode(rt.ip);
            }
            foreach (RouteItem rt in routes)
            {
                addRouteNode(rt.ip);
            }
            // Если есть, создадим генератор сообщений
            if (messageGenerator != null)
            {
                _messageGeneratorNode = createMessageGeneratorNode();
                foreach (RouteItem rt in messageGenerator.routes)
                {
                    addMessageGeneratorRouteNode(rt.ip);
                }
            }
            // Route and generator nodes are rebuilt from the loaded data first, so the tree has
            // the same nodes in the same order as when it was written.
            ksNode last = node.LastDescendant;
            if (last == null)
            {
                last = node.Next;
            }
            else
            {
                last = last.Next;
            }
            for (ksNode node = this.node.Next; node != last; node = node.Next)
            {
                node.Data = reader.ReadString();
            }
            // Visibility is applied again after loading, once all nodes are present.
            setInProtocol(InProtocol);
            setOutProtocol(OutProtocol);
        }

        private void setInProtocol(Protocol value)
        {
            _inProtocol = value;
            if (node != null)
            {
                // UDP receive shows the port and broadcast options. Any other protocol shows the
                // data servers folder instead.
                bool udp = InProtocol == Protocol.Udp;
                node.Children[0].Children[1].Visible = udp;
                node.Children[0].Children[2].Visible = udp;
                node.Children[0].Children[3].Visible = !udp;
            }
        }

        private void setOutProtocol(Protocol value)
        {
            _outProtocol = value;
            if (node != null)
            {
                bool udp = OutProtocol == Protocol.Udp;
                // UDP send shows the routing table. Other protocols show the client IP, port and
                // connection limit.
                node.Children[1].Children[1].Visible = udp;
                node.Children[1].Children[2].Visible = !udp;
                node.Children[1].Children[3].Visible = !udp;
                node.Children[1].Children[4].Visible = !udp;
                // Children 5 and 6 are the client request port and the interval. They are shown
                // only for UDP.
                node.Children[5].Visible = udp;
                node.Children[6].Visible = udp;
                if (_messageGeneratorNode != null)
                {
                    // The generator's routing table is shown only for UDP.
                    _messageGeneratorNode.Children[2].Visible = udp;
                }
            }
        }

        public ksNode addRouteNode(String name)
        {
            return createRouteNode(getRoutesFolder(), name);
        }

        public ksNode addTcpRouteNode(String name)
        {
            return createRouteNode(getTcpRoutesFolder(), name);
        }

        public ksNode addMessageGeneratorRouteNode(String name)
        {
            return createRouteNode(getMessageGeneratorRoutesFolder(), name);
        }

        private ksNode getRoutesFolder()
        {
            // The routes folder, ID 8, is the second child of the send folder.
            return node.Children[1].Children[1];
        }

        private ksNode getTcpRoutesFolder()
        {
            // The data servers folder, ID 102, is the fourth child of the receive folder.
            return node.Children[0].Children[3];
        }

        private ksNode getMessageGeneratorRoutesFolder()
        {
            return _messageGeneratorNode.LastChild;
        }

        public void removeMessageGenerator()
        {
            messageGenerator = null;
            _messageGeneratorNode = null;
        }

        public override bool canBeDown(ksNode node)
        {
            // Only route nodes can be moved, and only within their own table.
            return node.ID == 24 && node.Index < node.Owner.Count - 1;
        }

        public override bool canBeUp(ksNode node)
        {
            return node.ID == 24 && node.Index > 0;
        }

        public override bool isDeletable(ksNode node)
        {
            // Route nodes and the generator folder are the only nodes that can be deleted.
            return node.ID == 24 || node.ImageIndex == (int)TreeIcon.Object;
        }

        public override bool isEditable(ksNode node)
        {
            return node.ID == 24;
        }
    }

    /// <summary>
    /// Настраиваемые параметры для генератора текстовых сообщений (в конфигурации)
    /// </summary>
    public class MessageGeneratorConfig
    {
        /// <summary>
        /// Номер логического устройства
        /// </summary>
        public byte deviceID;
        /// <summary>
        /// Номер элемента (тега)
        /// </summary>
        public ushort itemID;
        /// <summary>
        /// Дополнительная таблица маршрутизации 
        /// </summary>
        public Routes routes = new Routes();
        public int version = 1;
        public string prim = "";

        /// <summary>
        /// Глубокое клонирование объекта
        /// </summary>
        /// <returns nama="MessageGeneratorConfig">Экземпляр</returns>
        public MessageGeneratorConfig Clone()
        {
            MessageGeneratorConfig result = (MessageGeneratorConfig)this.MemberwiseClone();
            result.routes = new Routes();
            foreach (RouteItem rt in routes)
            {
                result.routes.Add(rt.Clone());
            }
            return result;
        }

        public void write(BinaryWriter writer)
        {
            writer.Write(version);
            writer.Write(deviceID);
            writer.Write(itemID);
            writer.Write(prim);
            routes.write(writer);
        }

        public void read(BinaryReader reader)
        {
            version = reader.ReadInt32();
            deviceID = reader.ReadByte();
            itemID = reader.ReadUInt16();
            prim = reader.ReadString();
            routes.read(reader);
        }
    }
    public class RouteItem
    {
        public string ip = "";
        public UInt16 port = 0;

        public RouteItem Clone()
        {
            return (RouteItem)this.MemberwiseClone();
        }
    }

    public class Routes : List<RouteItem>
    {

        public void write(BinaryWriter writer)
        {
            // A count prefix lets read() know how many ip/port pairs follow.
            writer.Write(Count);
            foreach (RouteItem route in this)
            {
                writer.Write(route.ip);
                writer.Write(route.port);
            }
        }

        public void read(BinaryReader reader)
        {
            // The list is cleared before loading, so entries are replaced rather than appended.
            Clear();
            int count = reader.ReadInt32();
            // A count of zero or less reads nothing.
            while (count-- > 0)
            {
                RouteItem route = new RouteItem();
                route.ip = reader.ReadString();
                route.port = reader.ReadUInt16();
                Add(route);
            }
        }

        /// <summary>
        /// Swaps two entries in place. Both indices must be in range.
        /// </summary>
        public void swap(int i, int j)
        {
            RouteItem temp = this[i];
            this[i] = this[j];
            this[j] = temp;
        }
    }
}

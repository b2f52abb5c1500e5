using System;
using System.IO;
using weldeMex.KS;

namespace weldeMex
{
    /// <summary>
    /// Класс хранит конфигурацию модуля ручного ввода данных: по UDP данные передаются на
    /// udpIP:udpPort, по TCP модуль ждет клиента на tcpIP:tcpPort.
    /// </summary>
    public class ManualInputData : NodeData
    {
		/// <summary>Версия структуры данных.</summary>
		public int version = 1;
        public string udpIP = "127.0.0.1";
        public ushort udpPort = 3000;
        public string tcpIP = "";
        public ushort tcpPort = 3000;

        private Protocol _protocol = Protocol.Udp;

        /// <summary>
        /// Setting the protocol shows the UDP or the TCP rows at once.
        /// </summary>
        public Protocol Protocol
        {
            get { return _protocol; }
            set { setProtocol(value); }
        }

        public ManualInputData()
        {
            name = "Ручной ввод данных";
            imageIndex = 28;
        }

        /// <summary>
        /// Field order here is the binary layout; read() consumes the same sequence.
        /// </summary>
        public override void write(BinaryWriter writer)
        {
            base.write(writer);
            writer.Write(version);
            writer.Write((int)Protocol);
            writer.Write(udpIP);
            writer.Write(udpPort);
            writer.Write(tcpIP);
            writer.Write(tcpPort);
        }

        public override void read(BinaryReader reader)
        {
            base.read(reader);
            version = reader.ReadInt32();
            Protocol = (Protocol)reader.ReadInt32();
            udpIP = reader.ReadString();
            udpPort = reader.ReadUInt16();
            tcpIP = reader.ReadString();
            tcpPort = reader.ReadUInt16();
        }

        /// <summary>
        /// Row IDs are what weldeMexTree expects: 1 protocol, 2/3 UDP address and port, 4/5 TCP
        /// address and port.
        /// </summary>
        public override ksNode createNode(ksNodes owner)
        {
            ksNode node = base.createNode(owner);
            AddNet(node, 1, "Протокол передачи данных", 15);
            AddNet(node, 2, "Адрес передачи данных (IP или имя компьютера)", 15);
            AddNet(node, 3, "Порт передачи данных", 15);
            AddNet(node, 4, "IP подключения клиентов", 15);
            AddNet(node, 5, "Порт подключения клиентов", 15);
            setProtocol(Protocol);
            return node;
        }

        public override void readNode(BinaryReader reader)
        {
            base.readNode(reader);
            setProtocol(Protocol);
        }

        public override bool isEditableString(ksNode node)
        {
            return node.ID >= 2 && node.ID <= 5;
        }

        public override string getStr(ksNode node)
        {
            switch (node.ID)
            {
                case 1: return Protocol.ToString();
                case 2: return udpIP;
                case 3: return udpPort.ToString();
                case 4: return tcpIP;
                case 5: return tcpPort.ToString();
                default: return base.getStr(node);
            }
        }

        public override void setStr(ksNode node, string value)
        {
            switch (node.ID)
            {
                case 2: udpIP = value; break;
                case 3: udpPort = ushort.Parse(value); break;
                case 4: tcpIP = checkIP(value); break;
                case 5: tcpPort = ushort.Parse(value); break;
            }
        }

        void setProtocol(Protocol protocol)
        {
            _protocol = protocol;
            if (node != null)
            {
                node.Children[1].Visible = node.Children[2].Visible = protocol == Protocol.Udp;
                node.Children[3].Visible = node.Children[4].Visible = protocol == Protocol.Tcp;
            }
        }
    }
}

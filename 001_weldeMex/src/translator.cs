/*
 * Holds a translator module's settings and connects them to a tree node whose children show and
 * edit each value. write and read serialize the fields in one fixed order, so the two must change
 * together. createNode builds nine fixed child rows. readNode loads the settings, appends one row
 * per time-span entry and restores each row's Data. getStr and setStr map a row's ID to the field
 * it shows. Setting Protocol switches which address and port rows are visible, but only once a
 * node exists; createNode and readNode re-apply it after building rows.
 */
using System;
using System.Collections.Generic;
using System.IO;
using weldeMex.KS;

namespace weldeMex {
/// <summary>
/// Node data for a translator module: polling and staleness intervals, the UDP or TCP address and
/// port, and per-progID time corrections.
/// </summary>
public class TranslatorData : NodeData
{
    public Protocol Protocol {
        get { return _protocol; }
        set { setProtocol(value); }
    }

    /// <summary>
    /// Written and read with the other fields, but read does not branch on its value.
    /// </summary>
    public int version = 1;
    public int interval = 3;
    public int oldInterval = 30;
    public int oldAgeSpan = 10;
    public int connectionInterval = 10;
    public string udpIP = "127.0.0.1";
    public ushort udpPort = 3000;
    public string tcpIP = "";
    public ushort tcpPort = 3000;
    public List<TimeSpanData> timeSpans = new List<TimeSpanData>();

    /// <summary>
    /// Backing field for Protocol, so that setProtocol can store the value without calling the
    /// property setter again.
    /// </summary>
    private Protocol _protocol = Protocol.Udp;

    public TranslatorData() : base()
    {
        // The image index 10 set next is the value that weldeMexTree.IsTranslator and
        // getModuleAsEnum test for to recognise a translator node.
        name = "Транслятор";
        imageIndex = 10;
    }

    public override object Clone()
    {
        // MemberwiseClone copies the list reference, so the list is rebuilt from cloned entries;
        // editing the copy's time spans then leaves this object's entries unchanged.
        TranslatorData data = (TranslatorData)MemberwiseClone();
        data.timeSpans = new List<TimeSpanData>();
        foreach (TimeSpanData span in timeSpans) data.timeSpans.Add(span.Clone());
        return data;
    }
    /// <summary>
    /// Writes the base data, then each field in the exact order read expects: five ints, Protocol
    /// as an int, the UDP address and port, the TCP address and port, then a count followed by one
    /// progID and timeSpan pair per entry.
    /// </summary>
    public override void write(BinaryWriter writer)
    {
        base.write(writer);
        writer.Write(version);
        writer.Write(interval);
        writer.Write(oldInterval);
        writer.Write(oldAgeSpan);
        writer.Write(connectionInterval);
        writer.Write((int)Protocol);
        writer.Write(udpIP);
        writer.Write(udpPort);
        writer.Write(tcpIP);
        writer.Write(tcpPort);
        writer.Write(timeSpans.Count);
        foreach (TimeSpanData span in timeSpans)
        {
            writer.Write(span.progID);
            writer.Write(span.timeSpan);
        }
    }
    public override void read(BinaryReader reader)
    {
        // Fields must be read in the same order write emits them; any mismatch shifts every later
        // value.
        base.read(reader);
        // Cleared first so that reading into an existing object replaces the time spans instead of
        // appending to them.
        timeSpans.Clear();
        version = reader.ReadInt32();
        interval = reader.ReadInt32();
        oldInterval = reader.ReadInt32();
        oldAgeSpan = reader.ReadInt32();
        connectionInterval = reader.ReadInt32();
        // Assigning through the property calls setProtocol, which also updates row visibility if a
        // node is already attached.
        Protocol = (Protocol)reader.ReadInt32();
        udpIP = reader.ReadString();
        udpPort = reader.ReadUInt16();
        tcpIP = reader.ReadString();
        tcpPort = reader.ReadUInt16();
        int n = reader.ReadInt32();
        while (n-- > 0) timeSpans.Add(new TimeSpanData { progID = reader.ReadString(), timeSpan = reader.ReadInt32() });
    }

    /// <summary>
    /// Row IDs are not in display order. The protocol row (ID 8) is placed fifth, so the children
    /// sit at positions 0–8 with IDs 1, 2, 3, 4, 8, 5, 6, 9, 10. setProtocol and the time-span
    /// offset in getStr and setStr depend on these positions.
    /// </summary>
    public override ksNode createNode(ksNodes owner)
    {
        ksNode node = base.createNode(owner);
        ksTree tree = node.Tree;
        tree.Add(node, 1, "Периодичность опроса, сек.", 15);
        tree.Add(node, 2, "Периодичность опроса устаревших значений, сек.", 15);
        tree.Add(node, 3, "Возраст устаревших значений, сек.", 15);
        tree.Add(node, 4, "Периодичность проверки соединений с OPC серверами, сек.", 15);
        AddNet(node, 8, "Протокол передачи данных", 15);
        AddNet(node, 5, "Адрес передачи данных (IP или имя компьютера)", 15);
        AddNet(node, 6, "Порт передачи данных", 15);
        AddNet(node, 9, "IP подключения клиентов", 15);
        AddNet(node, 10, "Порт подключения клиентов", 15);
        // Every fixed row gets an empty string as its Data.
        foreach (ksNode i in node.Children) i.Data = "";
        // Hides the address and port rows that do not belong to the current protocol.
        setProtocol(Protocol);
        return node;
    }
    public override bool isEditableString(ksNode node)
    {
        // The protocol row (ID 8) and any unknown ID are not editable as text.
        switch (node.ID)
        {
            case 1:
            case 2:
            case 3:
            case 4:
            case 5:
            case 6:
            case 7:
            case 9:
            case 10:
                return true;
            default:
                return false;
        }
    }
    public override string getStr(ksNode node)
    {
        switch (node.ID)
        {
            case 1: return interval.ToString();
            case 2: return oldInterval.ToString();
            case 3: return oldAgeSpan.ToString();
            case 4: return connectionInterval.ToString();
            case 8: return Protocol.ToString();
            case 5: return udpIP;
            case 6: return udpPort.ToString();
            case 9: return tcpIP;
            case 10: return tcpPort.ToString();
            // Time-span rows come after the nine fixed rows, so the offset 9 is that count: a row
            // at Index 9 shows timeSpans[0], and one at Index 10 shows timeSpans[1].
            case 7: return timeSpans[node.Index - 9].timeSpan.ToString();
            default: return base.getStr(node);
        }
    }
    /// <summary>
    /// int.Parse and ushort.Parse throw on text that is not a number, and ushort.Parse also throws
    /// for a port outside 0–65535; the field then keeps its old value. IDs without a case,
    /// including the protocol row, are ignored.
    /// </summary>
    public override void setStr(ksNode node, string value)
    {
        switch (node.ID)
        {
            case 1: interval = int.Parse(value); break;
            case 2: oldInterval = int.Parse(value); break;
            case 3: oldAgeSpan = int.Parse(value); break;
            case 4: connectionInterval = int.Parse(value); break;
            case 5: udpIP = value; break;
            case 6: udpPort = ushort.Parse(value); break;
            case 7: timeSpans[node.Index - 9].timeSpan = int.Parse(value); break;
            case 9: tcpIP = checkIP(value); break;
            case 10: tcpPort = ushort.Parse(value); break;
        }
    }
    public override void readNode(BinaryReader reader)
    {
        // read fills the fields and time spans before any rows are added, so the time-span loop
        // below sees the loaded list.
        read(reader);
        node.Text = name;
        foreach (TimeSpanData span in timeSpans) addTimeSpan(node, span.progID);
        // The stream holds one string per child after the node data. This runs after the time-span
        // rows are added, so it reads one string for each of them too.
        foreach (ksNode i in node.Children) i.Data = reader.ReadString();
        setProtocol(Protocol);
    }
    /// <summary>
    /// Children 5 and 6 are the UDP address and port rows, and 7 and 8 are the TCP ones, given the
    /// order createNode adds them. With no node attached, only the value is stored.
    /// </summary>
    void setProtocol(Protocol protocol)
    {
        _protocol = protocol;
        if (node != null)
        {
            bool isUdp = Protocol == Protocol.Udp;
            node.Children[5].Visible = node.Children[6].Visible = isUdp;
            node.Children[7].Visible = node.Children[8].Visible = !isUdp;
        }
    }

    /// <summary>
    /// Adds a time-span row (ID 7) under a translator node, with the progID in its text and an
    /// empty Data string. readNode calls it once per loaded entry.
    /// </summary>
    public static ksNode addTimeSpan(ksNode translator, string progID)
    {
        ksNode node = translator.Tree.Add(translator, 7, string.Format("Поправка времени (в сек.) для {0}", progID), 15);
        node.Data = "";
        return node;
    }
    public override bool isDeletable(ksNode node)
    {
        // Only time-span rows can be deleted; the fixed setting rows cannot.
        return node.ID == 7;
    }
}

/// <summary>
/// One time correction, keyed by progID, that is stored by TranslatorData and shown as a time-span
/// row.
/// </summary>
public class TimeSpanData
{
    public string progID = "";
    public int timeSpan = 0;

    public TimeSpanData Clone()
    {
        // A shallow copy is enough because both fields are a string and an int.
        return (TimeSpanData)MemberwiseClone();
    }
}

}

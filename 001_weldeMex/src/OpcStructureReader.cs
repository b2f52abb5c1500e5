/*
 * Rebuilds a tree of OPC servers, folders and tags under a given node from the byte array that
 * OpcStructureWriter.GetOpcTags produces. CreateOpcServersNodes reads a server count, then each
 * server's name and child count. readBranch and readTag recurse through the child entries, each of
 * which starts with an int flag: 1 means folder and any other value means tag. Every new node's
 * data takes its host from the tree root's text. The reads must follow the writer field by field,
 * because the stream has no markers to resynchronise on.
 */
using weldeMex.KS;
using System.IO;

namespace weldeMex
{
    //чтение OPC сервера и тегов из массива байтов
    public class OpcStructureReader
    {
        public static void CreateOpcServersNodes(ksNode node, byte[] buffer)
        {
            using (MemoryStream stream = new MemoryStream(buffer))
            {
                using (BinaryReader reader = new BinaryReader(stream))
                {
                    int serverCount = reader.ReadInt32();
                    for (int i = 0; i < serverCount; i++)
                    {
                        OpcServerData serverData = (OpcServerData)NodeData.create("OPC сервер");
                        serverData.host = node.Root.Text; // IP родительского объекта
                        ksNode child = serverData.createNode(node.Children);
                        child.Text = reader.ReadString(); // имя сервера
                        // Servers are numbered by their order in the stream, starting from 0.
                        child.Index = i;
                        int childCount = reader.ReadInt32();
                        while (childCount-- > 0)
                        { // 1 - каталог - признак ветки
                            if (reader.ReadInt32() == 1)
                                readBranch(child.Children, reader);
                            else
                                readTag(child.Children, reader);
                        }
                    }
                }
            }
        }

        private static void readBranch(ksNodes nodes, BinaryReader reader)
        {
            FolderData data = (FolderData)NodeData.create("Каталог");
            ksNode node = data.createNode(nodes);
            node.Text = reader.ReadString(); // имя ветки
            data.host = node.Root.Text;
            // This attaches data, whose host is already set, as the node's Data.
            node.Data = data;
            int childCount = reader.ReadInt32();
            for (int i = 0; i < childCount; i++)
            { // 1 - каталог - признак ветки
                if (reader.ReadInt32() == 1) 
                    readBranch(node.Children, reader);
                else
                    readTag(node.Children, reader);
            }
        }

        private static void readTag(ksNodes nodes, BinaryReader reader)
        {
            string text = reader.ReadString(); // короткое имя тега
            string itemID = reader.ReadString(); // полное имя тега
            // The value type travels as the top four bits of a 16-bit mask: a stored byte of 3
            // becomes 3 << 12 = 0x3000 here, and that id picks the ItemData subtype.
            ushort id = (ushort)(reader.ReadByte() << 12);
            string type = ItemData.getType(id);
            ItemData data = (ItemData)NodeData.create(type);
            data.id = id;
            ksNode node = data.createNode(nodes);
            node.Text = text;
            node.ImageIndex = data.imageIndex;
            data.itemID = itemID;
            // progID comes from the node that weldeMexTree.GetOpcServer returns for the new node,
            // so createNode has to attach the node before this line.
            data.progID = weldeMexTree.GetOpcServer(node).Text;
            data.host = node.Root.Text;
        }
    }
}

/*
 * Connects to each OPC server enumerated on the local machine, browses and reads its items, and
 * serializes the folder and tag hierarchy into a byte array in the layout that
 * OpcStructureReader.CreateOpcServersNodes expects. GetOpcTags writes a server count, then each
 * server's ProgID, child count and entries. WriteBranch and WriteTag recurse, writing 1 before a
 * folder and 0 before a tag. Strings use BinaryWriter's length-prefixed form. Servers are handled
 * one after another, and the whole result is built in memory before it is returned.
 */
using weldeMex.Opc;
using System.IO;

namespace weldeMex
{
    //запись структуры OPC в массив байтов
    public class OpcStructureWriter
    {
        public static byte[] GetOpcTags()
        {
            byte[] data;
            using (MemoryStream stream = new MemoryStream())
            {
                using (BinaryWriter writer = new BinaryWriter(stream))
                {
                    ksOpcServer[] servers = ksOpcServer.EnumOpcServers("127.0.0.1");
                    // The count is patched after the loop, and a server that fails mid-write
                    // is cut back out of the stream so the reader stays in step.
                    writer.Write(servers.Length);
                    int written = 0;
                    foreach (ksOpcServer server in servers)
                    {
                        // Flushing first makes stream.Position the real end of the data written so
                        // far, so start marks where this server's bytes begin.
                        writer.Flush();
                        long start = stream.Position;
                        try
                        {
                            writer.Write(server.ProgID); // имя сервера
                            server.Connect(); // подключиться к серверу
                            server.Browse(); // чтение структуры тегов
                            server.CreateItems(server.Items, server.UpdateRate);
                            server.ReadItemsSync();
                            writer.Write(server.Branch.Count); // количество веток или тегов
                            foreach (object o in server.Branch)
                            {
                                Branch branch = o as Branch;
                                if (branch != null)
                                {
                                    WriteBranch(writer, branch);
                                }
                                else
                                {
                                    WriteTag(writer, (OpcItem)o);
                                }
                            }
                            server.Disconnect(); // отключиться от сервера
                            server.Dispose();
                            written++;
                        }
                        catch
                        {
                            // Any exception from ProgID through the last WriteTag ends up here,
                            // and written is not incremented for that server.
                            writer.Flush();
                            stream.SetLength(start);
                            stream.Position = start;
                        }
                    }
                    writer.Flush();
                    // Seeking to 0 overwrites the four-byte placeholder with the count of
                    // completed servers: with 5 enumerated and 2 failing, the header becomes 3.
                    // ToArray returns the whole buffer whatever the position.
                    stream.Position = 0;
                    writer.Write(written);
                    writer.Flush();
                    data = stream.ToArray();
                }
            }
            return data;
        }

        private static void WriteBranch(BinaryWriter writer, Branch branch)
        {
            writer.Write(1); // 1 - каталог - признак ветки
            writer.Write(branch.name); 
            writer.Write(branch.Count);
            foreach (object o in branch)
            {
                Branch b = o as Branch;
                if (b != null)
                {
                    WriteBranch(writer, b);
                }
                else
                {
                    WriteTag(writer, (OpcItem)o);
                }
            }
        }

        private static void WriteTag(BinaryWriter writer, OpcItem item)
        {
            writer.Write(0); // 0 - тег - признак тега
            writer.Write(item.name); // короткое имя тега
            writer.Write(item.ItemID); // полное имя тега
            // The mask is chosen by the .NET type name of the item's current value, which is why
            // GetOpcTags reads the items synchronously first. Only bits 12 to 15 of the mask
            // survive the shift into one byte.
            ushort mask = ItemData.getMask(item.value.GetType().Name); 
            writer.Write((byte)(mask >> 12)); // тип значения тега
        }
    }
}

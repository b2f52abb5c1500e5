/*
 * Describes a folder node that keeps archive info entries and can be exchanged as its image index
 * followed by its name, read back in that same order.
 */
using System.IO;

namespace weldeMex
{
    public class FolderData : ArchiveInfoNodeData
    {
        public FolderData()
        {
            name = "Каталог";
            imageIndex = (int)ProjectImage.folderClosed;
        }

        public void translatorWrite(BinaryWriter writer)
        {
            writer.Write(imageIndex);
            writer.Write(name);
        }

        public void translatorRead(BinaryReader reader)
        {
            imageIndex = reader.ReadInt32();
            name = reader.ReadString();
        }
    }
}

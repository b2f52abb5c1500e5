/*
 * Gives a node data type a list of archive info entries. The list is deep-copied on Clone and
 * CopyTo. In the binary stream it is stored right after the base fields, as an Int32 count
 * followed by each entry. Subclasses call these write and read methods first, so the archive block
 * always comes before their own fields.
 */
using System;
using System.Collections.Generic;

namespace weldeMex
{
    public class ArchiveInfoNodeData : NodeData
    {
        public List<ArchiveInfo> arhivInfo = new List<ArchiveInfo>();
        public override object Clone()
        {
            ArchiveInfoNodeData data = (ArchiveInfoNodeData)base.Clone();
            // The base clone shares the list reference, so a new list is filled with a clone of
            // each entry; edits on the copy leave this node's entries alone.
            data.arhivInfo = new List<ArchiveInfo>();
            foreach (ArchiveInfo archive in arhivInfo)
            {
                data.arhivInfo.Add((ArchiveInfo)archive.Clone());
            }
            return data;
        }
        public override void CopyTo(NodeData data)
        {
            // This replaces the target's existing list with clones of this node's entries.
            base.CopyTo(data);
            List<ArchiveInfo> copies = new List<ArchiveInfo>();
            foreach (ArchiveInfo archive in arhivInfo)
            {
                copies.Add((ArchiveInfo)archive.Clone());
            }
            ((ArchiveInfoNodeData)data).arhivInfo = copies;
        }
        public override void write(System.IO.BinaryWriter writer)
        {
            base.write(writer);
            writer.Write(arhivInfo.Count);
            foreach (ArchiveInfo archive in arhivInfo)
            {
                archive.Write(writer);
            }
        }
        public override void read(System.IO.BinaryReader reader)
        {
            base.read(reader);
            int count = reader.ReadInt32();
            while (count-- > 0)
            {
                arhivInfo.Add(ArchiveInfo.Read(reader));
            }
        }
    }
}

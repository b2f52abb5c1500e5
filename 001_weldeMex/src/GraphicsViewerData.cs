/*
 * Keeps a graphics viewer node's list of archive names and a show-hidden flag, and mirrors them as
 * tree children. One checkbox node with ID 1 is added first, then one node with ID 2 per archive.
 * Because the checkbox comes first, archive nodes sit at positions 1 and up, and getStr, swap and
 * the up/down checks shift that index by one to reach Arhives. The binary form stores version,
 * flag, count, names and prim after the base fields.
 */
using System;
using System.Collections.Generic;
using System.IO;
using weldeMex.KS;

namespace weldeMex
{
    public class GraphicsViewerData : NodeData
    {
        public List<string> Arhives = new List<string>();        
        public bool showHidden;
        public int version = 1;

        public GraphicsViewerData()
        {
            name = "Просмотр графиков";
            imageIndex = (int)ProjectImage.graphicsViewer;
        }

        public override object Clone()
        {
            GraphicsViewerData data = (GraphicsViewerData)base.Clone();
            // Strings are immutable, so copying the references into a new list keeps the two lists
            // independent.
            data.Arhives = new List<string>();
            foreach (string arhive in Arhives)
            {
                data.Arhives.Add(arhive);
            }
            return data;
        }

        public override void write(BinaryWriter writer)
        {
            base.write(writer);
            writer.Write(version);
            writer.Write(showHidden);
            writer.Write(Arhives.Count);
            foreach (string arhive in Arhives)
            {
                writer.Write(arhive);
            }
            writer.Write(prim);
        }

        public override void read(BinaryReader reader)
        {
            base.read(reader);
            version = reader.ReadInt32();
            showHidden = reader.ReadBoolean();
            int n = reader.ReadInt32();
            while (n-- > 0)
            {
                Arhives.Add(reader.ReadString());
            }
            prim = reader.ReadString();
        }

        public override ksNode createNode(ksNodes owner)
        {
            ksNode cr = base.createNode(owner);
            ksTree tree = cr.Tree;
            // ID 1 marks the checkbox that getBool and invert map to showHidden. It is added
            // before the archive nodes so they land at index 1 onward.
            tree.Add(cr, 1, "Показывать скрытые теги", (int)ProjectImage.nothing).Data = "";
            foreach (string arhive in Arhives)
            {
                addArchiveNode(arhive);
            }
            return cr;
        }

        public ksNode addArchiv(string name)
        {
            Arhives.Add(name);
            return addArchiveNode(name);
        }

        public override bool isCheckBoxNode(ksNode node)
        {
            return node.ID == 1;
        }

        public override bool getBool(ksNode node)
        {
            if (node.ID == 1)
                return showHidden;
            return base.getBool(node);
        }

        public override void invert(ksNode node)
        {
            if (node.ID == 1)
            {
                showHidden = !showHidden;
            }
        }

        public override bool isEditableString(ksNode node)
        {
            return node.ID == 2;
        }

        public override String getStr(ksNode node)
        {
            if (node.ID == 2)
            {
                // The checkbox occupies the first position, so archive node index 1 maps to
                // Arhives[0].
                return Arhives[node.Index - 1];
            }
            return base.getStr(node);
        }



        public override void readNode(BinaryReader reader)
        {
            // Reads the node's own fields and rebuilds one archive child per name. It then reads
            // one string per child into that child's Data, so the stream must hold a trailing
            // string for every child the node has at that point.
            read(reader);
            node.Text = name;
            foreach (string arhive in Arhives)
            {
                addArchiveNode(arhive);
            }
            foreach (ksNode n in node.Children)
            {
                n.Data = reader.ReadString();
            }
        }

        /// <summary>
        /// Takes node positions, which start at 1 for archives, and converts them to list indices
        /// before swapping.
        /// </summary>
        public void swap(int i, int j)
        {
            i--;
            j--;
            string tmp = Arhives[i];
            Arhives[i] = Arhives[j];
            Arhives[j] = tmp;
        }

        public void removeArchive(string name)
        {
            for (int i = 0; i < Arhives.Count; i++)
            {
                if (Arhives[i] == name)
                {
                    Arhives.RemoveAt(i);
                    node.Children[1].Free();
                    return;
                }
            }
        }

        private ksNode addArchiveNode(string name)
        {
            ksNode arhiveNode = node.Tree.Add(node, 2, "Архив", (int)ProjectImage.nothing);
            arhiveNode.Data = "";
            return arhiveNode;
        }

        public override bool canBeDown(ksNode node)
        {
            return node.ID == 2 && node.Index < node.Owner.Count - 1;
        }

        public override bool canBeUp(ksNode node)
        {
            // Only archive nodes move, and index 1 is the top archive, so it cannot move up.
            return node.ID == 2 && node.Index > 1;
        }

        public override bool isDeletable(ksNode node)
        {
            return node.ID == 2;
        }
    }
}

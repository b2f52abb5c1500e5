/*
 * Shows a storage's folder and draft hierarchy as a ksTree and opens drafts on demand. fillTree
 * rebuilds the nodes from a binary structure blob fetched with getStructure. Each node's Data
 * holds the storage ID and, for drafts, the name used to choose a parser. getDraft fetches bytes
 * through MnemoStorage only when needed and caches both the bytes and the parsed Draft on the
 * node's data. Folders are recognised purely by their image index, so the structure reader and
 * every query depend on that image convention.
 */
using System;
using System.Collections.Generic;
using System.IO;
using weldeMex.drasaVo;
using weldeMex.KS;
using System.Drawing;

namespace weldeMex.MnemoStorage
{
    public class MnemoStorageTree : ksTree
    {
        internal Protocol Protocol { get; set; }
        internal IMnemoStorage MnemoStorage { get; set; }

        /// <summary>
        /// Adds a second style that greys the text and shares the default images; nodes select it
        /// through StyleIndex.
        /// </summary>
        public MnemoStorageTree()
        {
            DrawHorzLines = false;
            DrawLines = false;
            RowClickFocus = true;
            DefaultStyle.Images = Images.ImageList;

            NodeStyle style = new NodeStyle();
            style.FontColor = Color.Silver;
            style.Images = DefaultStyle.Images;
            Styles.Add(style);
        }

        /// <summary>
        /// The storage call goes through WaitForm.AskObject, and its result is cast to byte[].
        /// </summary>
        internal byte[] getStructure(int historyID)
        {
            return (byte[])WaitForm.AskObject(() =>
            {
                return MnemoStorage.getStructure(historyID);
            });
        }

        /// <summary>
        /// Returns true only when a non-null structure parses fully. A parse exception is swallowed
        /// and gives false, possibly leaving part of the tree filled. EndUpdate runs in every case.
        /// </summary>
        internal bool fillTree(byte[] structure)
        {
            BeginUpdate();
            try
            {
                Nodes.Clear();
                if (structure != null)
                {
                    readStructure(structure);
                    return true;
                }
            }
            catch { }
            finally { EndUpdate(); }
            return false;
        }

        internal void readStructure(byte[] structure)
        {
            using (MemoryStream ms = new MemoryStream(structure))
            {
                using (BinaryReader reader = new BinaryReader(ms))
                {
                    readNodes(reader, Nodes);
                }
            }
        }

        /// <summary>
        /// Record layout: an Int32 count, then for each node a length-prefixed text, an Int32 image
        /// index and an Int32 style index. A folder then has a UInt64 ID followed by its children
        /// in the same layout. A draft then has a UInt64 ID, an Int32 id and its name.
        /// </summary>
        void readNodes(BinaryReader reader, ksNodes nodes)
        {
            int count = reader.ReadInt32();
            while (count-- > 0)
            {
                ksNode node = Add(nodes.Owner, NodeStateFlags.None, reader.ReadString(), reader.ReadInt32());
                node.StyleIndex = reader.ReadInt32();
                // Whether a node is a folder is decided from the image index just read, which sets
                // how many further fields belong to it.
                if (isFolder(node))
                {
                    node.Data = new MnemoStorageNodeData() { ID = reader.ReadUInt64() };
                    readNodes(reader, node.Children);
                }
                else
                    node.Data = new MnemoStorageDraftData() { ID = reader.ReadUInt64(), id = reader.ReadInt32(), name = reader.ReadString() };
            }
        }

        /// <summary>
        /// Returns null for folders and for nodes without draft data. Bytes are fetched once and
        /// parsing is attempted once. If bytes are still null after loading, the draft stays null
        /// and the next call will try to load again.
        /// </summary>
        public Draft getDraft(ksNode node)
        {
            if (!isFolder(node))
            {
                MnemoStorageDraftData data = node.Data as MnemoStorageDraftData;
                if (data != null)
                {
                    if (data.draft == null)
                    {
                        if (data.bytes == null)
                            loadDraft(data);
                        if (data.bytes != null)
                            openDraft(node);
                    }
                    return data.draft;
                }
            }
            return null;
        }

        internal void loadDraft(MnemoStorageDraftData data)
        {
            MnemoStorage.getDraft(data);
        }

        /// <summary>
        /// The parser is chosen by the extension of the stored name, ignoring case. Other
        /// extensions leave the draft null.
        /// </summary>
        internal void openDraft(ksNode node)
        {
            MnemoStorageDraftData data = (MnemoStorageDraftData)node.Data;
            if (data.bytes != null)
            {
                switch(Path.GetExtension(data.name).ToUpper())
                {
                    case ".OCV":
                        data.draft = new Draft();
                        // .OCV content is gzip-compressed and is decompressed before opening.
                        data.draft.Open(Zip.unzip(data.bytes));
                        break;
                    case ".DXF":
                        List<string> lines = new List<string>();
                        using (MemoryStream ms = new MemoryStream(data.bytes))
                        {
                            using (StreamReader reader = new StreamReader(ms, System.Text.Encoding.GetEncoding(1251)))
                            {
                                string line;
                                while ((line = reader.ReadLine()) != null) lines.Add(line);
                            }
                        }
                        // One DXFreader serves every tree, created on first use. It parses numbers
                        // with "." as the decimal separator and no group separator.
                        if (_dxfReader == null)
                            _dxfReader = new DXFreader(new System.Globalization.NumberFormatInfo()
                            {
                                NumberDecimalSeparator = ".",
                                NumberGroupSeparator = ""
                            });
                        data.draft = _dxfReader.openDXF(lines.ToArray());
                        break;
                    case ".ARG":
                        // The parsed Args is kept on the data so it is parsed only once.
                        if (data.args == null) data.args = new Args(data.bytes);
                        if (data.args.args != null)
                        {
                            // Only the file name of the first argument is used. It is matched,
                            // ignoring case, against non-folder siblings in the same folder, and
                            // the first match's draft is loaded and shared.
                            string s = Path.GetFileName(data.args.args[0]).ToUpper();
                            foreach (ksNode nn in node.Owner)
                            {
                                if (!isFolder(nn) && nn.Text.ToUpper() == s)
                                {
                                    data.draft = getDraft(nn);
                                    break;
                                }
                            }
                        }
                        break;
                }
            }
        }

        static DXFreader _dxfReader;

        public bool isFolder(ksNode node)
        {
            return node.ImageIndex == (int)ProjectImage.folderClosed;
        }

        public bool isArgFile(ksNode node)
        {
            if (node == null || isFolder(node))
                return false;
            return Path.GetExtension(node.Text).ToUpper() == ".ARG";
        }

        /// <summary>
        /// Texts from the root down to the node, inclusive. For c.ocv inside B inside A, the result
        /// is A, B, c.ocv.
        /// </summary>
        public string[] getParents(ksNode node)
        {
            List<string> ss = new List<string>();
            for (ksNode n = node; n != null; n = n.Parent)
                ss.Insert(0, n.Text);
            return ss.ToArray();
        }

        /// <summary>
        /// Same walk as getParents, but returns the ancestor nodes only, root first, without the
        /// node itself.
        /// </summary>
        public ksNode[] getParentNodes(ksNode node)
        {
            List<ksNode> nn = new List<ksNode>();
            for (ksNode n = node.Parent; n != null; n = n.Parent)
                nn.Insert(0, n);
            return nn.ToArray();
        }

        /// <summary>
        /// Walks backward from the last descendant through Prev and stops on reaching folder, or on
        /// null when folder is null. Non-folder nodes met on the way are collected, so they come
        /// out in reverse order.
        /// </summary>
        public ksNode[] getDrafts(ksNode folder)
        {
            List<ksNode> nn = new List<ksNode>();
            ksNodes all = (folder == null) ? Nodes : folder.Children;
            ksNode last = all.LastDescendant;
            if (last != null)
            {
                for (ksNode n = last; n != folder; n = n.Prev)
                {
                    if (!isFolder(n))
                        nn.Add(n);
                }
            }
            return nn.ToArray();
        }

        /// <summary>
        /// Compares against every node reached from Nodes.First through Next; returns null when
        /// none matches.
        /// </summary>
        public ksNode getNode(ulong ID)
        {
            for (ksNode node = Nodes.First; node != null; node = node.Next)
            {
                if (getID(node) == ID) return node;
            }
            return null;
        }

        /// <summary>
        /// Data set by readNodes is MnemoStorageNodeData or its draft subclass, so the cast holds
        /// for nodes built from a structure.
        /// </summary>
        public ulong getID(ksNode node)
        {
            return ((MnemoStorageNodeData)node.Data).ID;
        }
    }
}

/*
 * Tree control with DeviceData nodes at the top level and folders and tags beneath them. It
 * creates devices and folders, deletes nodes behind a cancellable callback, and finds tags by
 * device and id. Tag ids stay unique within a device because they are freed and requested through
 * the root device's data. It writes the whole configuration, a structure of visible tags and
 * per-column archive settings; the last two first set UserBool2 on every node as a temporary mark
 * and then write only marked nodes, so marking must run right before writing. Each node's
 * arhivInfo list stays parallel to ArhivCols, index for index.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using weldeMex.KS;

namespace weldeMex
{
    public class PointsTree : weldeMexTree
    {
        /// <summary>
        /// Swapped into a tag's arhivInfo while writeArhivInfoNodes writes the tag, so data.write
        /// emits no archive entries there.
        /// </summary>
        private List<ArchiveInfo> _emptyArhivInfo = new List<ArchiveInfo>();

        /// <summary>
        /// Handlers may set Cancel on the arguments to stop deleteNode.
        /// </summary>
        public NodeCancelEventHandler OnNodeDelete;

        public GridColumns ArhivCols { get; set; }

        public PointsTree()
            : base()
        {
            // Draws the calc and manual tag overlays after the tree has painted.
            PostPaint += new PaintEventHandler(TreePostPaint);
        }

        /// <summary>
        /// Renames the host on top-level nodes only; descendants are not visited.
        /// </summary>
        public void renameHost(string host, string newName)
        {
            foreach (ksNode node in Nodes)
            {
                NodeData data = (NodeData)node.Data;

                if (data.host == host)
                {
                    data.host = newName;
                }
            }
        }

        /// <summary>
        /// The device number is the lowest free one from 1 upward, and the new node gets one
        /// archive entry per column.
        /// </summary>
        public ksNode addDevice(string host)
        {
            DeviceData data = (DeviceData)NodeData.create("Логическое устройство");
            ksNode node = data.createNode(Nodes);
            data.id = GetFreeDeviceNumber();
            data.host = host;

            createArhivInfo(node);

            return node;
        }

        public ksNode addFolder(ksNode parent)
        {
            ksNode node = NodeData.create("Каталог").createNode(parent.Children);

            createArhivInfo(node);
            
            return node;
        }

        /// <summary>
        /// Devices are freed without returning tag ids, since their id pool goes with them; any
        /// other node first releases the ids of every tag in its subtree to the root device.
        /// </summary>
        public void deleteNode(ksNode node)
        {
            if (OnNodeDelete != null)
            {
                NodeCancelEventArgs args = new NodeCancelEventArgs(node);

                OnNodeDelete(this, args);

                if (args.Cancel)
                {
                    return;
                }
            }

            if (!IsLogicDevice(node))
            {
                freeIDs(node);
            }

            node.Free();
        }

        /// <summary>
        /// Searches top-level nodes only, each cast to DeviceData; returns null when no device has
        /// that number.
        /// </summary>
        public ksNode getDevice(byte device)
        {
            foreach (ksNode node in Nodes)
            {
                if (((DeviceData)node.Data).id == device)
                {
                    return node;
                }
            }

            return null;
        }

        public ksNode getItem(byte device, ushort id)
        {
            ksNode deviceNode = getDevice(device);

            if (deviceNode == null || deviceNode.Children.Count == 0)
            {
                return null;
            }

            // Next steps through the tree in document order, so the range from deviceNode.Next up
            // to LastDescendant.Next covers exactly the device's descendants.
            for (ksNode max = deviceNode.LastDescendant.Next, node = deviceNode.Next; node != max; node = node.Next)
            {
                if (IsTag(node) && ((ItemData)node.Data).id == id)
                {
                    return node;
                }
            }

            return null;
        }

        /// <summary>
        /// Moves column i to position j and moves entry i of every node's list the same way, so
        /// index k of arhivInfo keeps meaning column k. Example: columns A, B, C with i = 0 and j =
        /// 2 become B, C, A, and each list follows. The moved column is made visible.
        /// </summary>
        public void moveArhiv(int i, int j)
        {
            GridColumn col = ArhivCols [i];

            ArhivCols.RemoveAt(i);
            ArhivCols.Insert(j, col);
            
            col.Visible = true;

            for (ksNode node = Nodes.First; node != null; node = node.Next)
            {
                List<ArchiveInfo> list = ((ArchiveInfoNodeData)node.Data).arhivInfo;
                ArchiveInfo info = list[i];

                list.RemoveAt(i);
                list.Insert(j, info);
            }
        }

        /// <summary>
        /// Resets the node's list to one new entry per column, copying the parent's entry at the
        /// same index when there is a parent, so a new folder inherits its parent's archive
        /// settings. Nothing happens while ArhivCols is null, and the parent's list must be at
        /// least as long as ArhivCols.
        /// </summary>
        public void createArhivInfo(ksNode node)
        {
            if (ArhivCols != null)
            {
                List<ArchiveInfo> list = getArhivInfo(node);
                list.Clear();

                for (int i = 0; i < ArhivCols.Count; i++)
                {
                    ArchiveInfo newInfo = new ArchiveInfo();

                    list.Add(newInfo);

                    if (node.Parent != null)
                    {
                        getArhivInfo(node.Parent)[i].CopyTo(newInfo);
                    }
                }
            }
        }

        public List<ArchiveInfo> getArhivInfo(ksNode node)
        {
            return ((ArchiveInfoNodeData)node.Data).arhivInfo;
        }

        /// <summary>
        /// The old id is freed first, then the new type requests one using its type's mask. CopyTo
        /// brings over the old fields; the new type's image index is saved and restored around it
        /// so the node icon matches the new type.
        /// </summary>
        public void convertType(ksNode node, string type)
        {
            DeviceData device = (DeviceData)node.Root.Data;
            ItemData oldData = (ItemData)node.Data;
            device.freeID(oldData.id);

            ItemData newData = (ItemData)NodeData.create(type);
            int img = newData.imageIndex;
            oldData.CopyTo(newData);
            newData.imageIndex = img;
            newData.id = device.getID(ItemData.getMask(type));

            node.Data = newData;
            node.ImageIndex = newData.imageIndex;
            
        }

        public bool IsFreeDeviceID(byte id)
        {
            foreach (ksNode node in Nodes)
            {
                if (((DeviceData)node.Data).id == id)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Starts at 1 and takes the first number no device uses; if 1 to 255 are all taken, the
        /// byte wraps to 0 under unchecked arithmetic.
        /// </summary>
        public byte GetFreeDeviceNumber()
        {
            byte id = 1;

            while (!IsFreeDeviceID(id))
            {
                id++;
            }

            return id;
        }

        /// <summary>
        /// The loop end is node.Next when the node has no descendants, so only the node itself is
        /// checked; otherwise it is the node after the last descendant, so the whole subtree is
        /// covered.
        /// </summary>
        public void freeIDs(ksNode node)
        {
            DeviceData device = (DeviceData)node.Root.Data;
            ksNode descendant = node.Children.LastDescendant;

            if (descendant == null)
            {
                descendant = node.Next;
            }
            else
            {
                descendant = descendant.Next;
            }

            for (ksNode child = node; child != descendant; child = child.Next)
            {
                if (IsTag(child))
                {
                    device.freeID(((ItemData)child.Data).id);
                }
            }
        }

        /// <summary>
        /// Walks the same range as freeIDs and gives each tag an id from the root device, passing
        /// its current id to getID, then stamps the device number on it.
        /// </summary>
        public void createIDs(ksNode node)
        {
            DeviceData device = (DeviceData)node.Root.Data;
            ksNode descendant = node.Children.LastDescendant;

            if (descendant == null)
            {
                descendant = node.Next;
            }
            else
            {
                descendant = descendant.Next;
            }

            for (ksNode child = node; child != descendant; child = child.Next)
            {
                if (IsTag(child))
                {
                    ItemData data = (ItemData)child.Data;
                    data.id = device.getID(data.id);
                    data.device = device.id;
                }
            }
        }

        public void writeConfig(BinaryWriter writer)
        {
            writeNodes(writer, Nodes);
        }

        /// <summary>
        /// Writes the sibling count and then each node's data. Tags (ItemData) are written without
        /// children, and readNodes uses the same rule to decide when to recurse.
        /// </summary>
        private void writeNodes(BinaryWriter writer, ksNodes nodes)
        {
            writer.Write(nodes.Count);

            foreach (ksNode node in nodes)
            {
                NodeData data = (NodeData)node.Data;
                data.write(writer);

                if (!(data is ItemData))
                {
                    writeNodes(writer, node.Children);
                }
            }
        }

        /// <summary>
        /// Clears before reading; the finally block ends the update even if reading throws partway,
        /// leaving whatever nodes were already created.
        /// </summary>
        public void readConfig(BinaryReader reader)
        {
            BeginUpdate();

            try
            {
                Nodes.Clear();
                readNodes(reader, Nodes);
            }
            finally
            {
                EndUpdate();
            }
        }

        protected void readNodes(BinaryReader reader, ksNodes nodes)
        {
            int count = reader.ReadInt32();

            while (count-- > 0)
            {
                NodeData data = NodeData.Read(reader);
                ksNode node = data.createNode(nodes);

                if (!(data is ItemData))
                {
                    readNodes(reader, node.Children);
                }
            }
        }

        /// <summary>
        /// Packs every tag with a non-zero faultRepair as device, id and faultRepair (as int),
        /// after an int count, and compresses the bytes with Zip.zip.
        /// </summary>
        public byte[] getFaultRepair()
        {

            ItemData[] tags = getFaultRepairItems();
            byte[] b;

            using (MemoryStream stream = new MemoryStream())
            {
                using (BinaryWriter writer = new BinaryWriter(stream))
                {
                    writer.Write(tags.Length);

                    foreach (ItemData tag in tags)
                    {
                        writer.Write(tag.device);
                        writer.Write(tag.id);
                        writer.Write((int)tag.faultRepair);
                    }

                    b = Zip.zip(stream.ToArray());
                }
            }

            return b;
        }

        private ItemData[] getFaultRepairItems()
        {
            List<ItemData> list = new List<ItemData>();

            for (ksNode node = Nodes.First; node != null; node = node.Next)
            {
                if (IsTag(node))
                {
                    ItemData data = (ItemData)node.Data;

                    if (data.faultRepair != 0)
                    {
                        list.Add((ItemData)node.Data);
                    }
                }
            }

            return list.ToArray();
        }

        public void writeStructure(BinaryWriter writer)
        {
            markStructure();
            writeStructureNodes(writer, Nodes);
        }

        /// <summary>
        /// Marks a tag when it is not hidden and then marks all of its ancestors; other nodes are
        /// cleared. Because the walk reaches a parent before its descendants, a folder is cleared
        /// before any tag below it can mark it, so no mark is lost.
        /// </summary>
        private void markStructure()
        {
            for (ksNode node = Nodes.First; node != null; node = node.Next)
            {
                if (IsTag(node))
                {
                    node.UserBool2 = !((ItemData)node.Data).isHidden;

                    if (node.UserBool2)
                    {
                        for (ksNode parent = node.Parent; parent != null; parent = parent.Parent)
                        {
                            parent.UserBool2 = true;
                        }
                    }
                }
                else node.UserBool2 = false;
            }
        }
        
        /// <summary>
        /// Writes only marked siblings, count first. Devices and folders write their own records
        /// and recurse; tags write their record and stop. A folder or device with no visible tag
        /// below is left out entirely.
        /// </summary>
        private void writeStructureNodes(BinaryWriter writer, ksNodes nodes)
        {
            List<ksNode> list = new List<ksNode>();

            foreach (ksNode node in nodes)
            {
                if (node.UserBool2) list.Add(node);
            }

            writer.Write(list.Count);

            foreach (ksNode node in list)
            {
                bool writeChildren = true;

                if (IsLogicDevice(node))
                {
                    ((DeviceData)node.Data).mnemoEditorWrite(writer);
                }
                else if (IsFolder(node))
                {
                    ((FolderData)node.Data).translatorWrite(writer);
                }
                else
                {
                    ((ItemData)node.Data).mnemoEditorWrite(writer);
                    writeChildren = false;
                }

                if (writeChildren)
                {
                    writeStructureNodes(writer, node.Children);
                }
            }
        }

        /// <summary>
        /// Marks and writes the tree for archive column i; showHidden decides whether hidden tags
        /// with archiving on are included.
        /// </summary>
        public void writeArhivInfo(BinaryWriter writer, int i, bool showHidden)
        {
            markArhivInfo(i, showHidden);
            writeArhivInfoNodes(writer, Nodes, i);
        }

        /// <summary>
        /// Each marked node writes its text and image index. A tag then writes its data with
        /// calcInfo null and an empty archive list, both restored right after, followed by only its
        /// entry for column i. A device writes its number before its children.
        /// </summary>
        private void writeArhivInfoNodes(BinaryWriter writer, ksNodes nodes, int i)
        {
            List<ksNode> list = new List<ksNode>();

            foreach (ksNode node in nodes)
            {
                if (node.UserBool2) list.Add(node);
            }

            writer.Write(list.Count);

            foreach (ksNode node in list)
            {
                writer.Write(node.Text);
                writer.Write(node.ImageIndex);

                if (IsTag(node))
                {
                    ItemData data = (ItemData)node.Data;

                    CalcInfo savedCalcInfo = data.calcInfo;
                    List<ArchiveInfo> savedArchiveInfo = data.arhivInfo;
                    data.calcInfo = null;
                    data.arhivInfo = _emptyArhivInfo;
                    data.write(writer);
                    data.calcInfo = savedCalcInfo;
                    data.arhivInfo = savedArchiveInfo;

                    getArhivInfo(node)[i].Write(writer);
                }
                else
                {
                    if (IsLogicDevice(node))
                    {
                        writer.Write(((DeviceData)node.Data).id);
                    }
                    writeArhivInfoNodes(writer, node.Children, i);
                }
            }
        }

        /// <summary>
        /// A tag is marked when column i has archiving on and, if it is hidden, only when
        /// showHidden is true; each marked tag marks every ancestor. The same
        /// parent-before-descendant order as in markStructure keeps these marks.
        /// </summary>
        private void markArhivInfo(int i, bool showHidden)
        {
            for (ksNode node = Nodes.First; node != null; node = node.Next)
            {
                if (IsTag(node))
                {
                    node.UserBool2 = getArhivInfo(node)[i].doArhiv;
                    
                    if (node.UserBool2)
                    {
                        if (((ItemData)node.Data).isHidden)
                        {
                            node.UserBool2 = showHidden;
                        }

                        if (node.UserBool2)
                        {
                            for (ksNode parent = node.Parent; parent != null; parent = parent.Parent)
                            {
                                parent.UserBool2 = true;
                            }
                        }
                    }
                }
                else node.UserBool2 = false;
            }
        }

        /// <summary>
        /// Writes one record per tag whose column i has archiving on, after the count. The device
        /// number comes from the root device node, and the start and finish times are written as
        /// DateTime.ToBinary values.
        /// </summary>
        public void saveArhivInfo(BinaryWriter writer, int i)
        {
            List<ksNode> list = new List<ksNode>();

            for (ksNode node = Nodes.First; node != null; node = node.Next)
            {
                if (IsTag(node))
                {
                    ArchiveInfo info = getArhivInfo(node)[i];

                    if (info.doArhiv)
                    {
                        list.Add(node);
                    }
                }
            }

            writer.Write(list.Count);

            foreach (ksNode node in list)
            {
                ArchiveInfo arhivInfo = getArhivInfo(node)[i];

                if (arhivInfo.doArhiv || arhivInfo.AssemblyName.Trim() != "")
                {
                    ItemData data = (ItemData)node.Data;

                    writer.Write(((DeviceData)node.Root.Data).id);
                    writer.Write(data.id);
                    writer.Write(arhivInfo.doArhiv);
                    writer.Write(arhivInfo.conditionIsOn);
                    writer.Write(arhivInfo.AssemblyName);
                    writer.Write(arhivInfo.NamespaceName);
                    writer.Write(arhivInfo.ClassName);
                    writer.Write(arhivInfo.startTime.ToBinary());
                    writer.Write(arhivInfo.finishTime.ToBinary());
                    writer.Write(arhivInfo.aperture);
                    writer.Write(arhivInfo.aperturePercent);
                    writer.Write(arhivInfo.freq);
                    writer.Write(arhivInfo.table);
                }
            }
        }

        /// <summary>
        /// Collects the distinct progIDs of OPC tags under the host's devices in first-seen order;
        /// devices without children are skipped, because LastDescendant gives the range end.
        /// </summary>
        public string[] getHostOpcServers(string host)
        {
            List<string> list = new List<string>();
            
            foreach (ksNode node in Nodes)
            {
                if (((DeviceData)node.Data).host == host && node.Children.Count > 0)
                {
                    for (ksNode descendant = node.LastDescendant.Next, child = node.Next; child != descendant; child = child.Next)
                    {
                        if (IsOpcTag(child))
                        {
                            ItemData data = (ItemData)child.Data;

                            if (list.IndexOf(data.progID) == -1)
                            {
                                list.Add(data.progID);
                            }
                        }
                    }
                }
            }

            return list.ToArray();
        }

        #region tree event handlers

        /// <summary>
        /// Walks visible nodes from TopNode, summing their heights until past the control's height,
        /// and draws image 5 over calc tags or image 29 over manual tags at the node's icon
        /// position.
        /// </summary>
        private void TreePostPaint(object sender, PaintEventArgs e)
        {
            int top = 0;

            for (ksNode node = this.TopNode; node != null && top < Height; node = node.NextVisible)
            {
                int img = -1;

                if (IsCalcTag(node))
                {
                    img = 5;
                }
                else if (IsManualTag(node))
                {
                    img = 29;
                }

                if (img != - 1)
                {
                    e.Graphics.DrawImage(Images.ImageList.Images[img], node.GetGeometry().Icon.Location);
                }

                top += node.Height;
            }
        }

        #endregion

        /// <summary>
        /// Searches from startNode onward in document order, not just within one device, matching
        /// the tag's own device and id fields; returns null when nothing after startNode matches.
        /// </summary>
        public ksNode getNode(byte device, ushort id, ksNode startNode)
        {
            for (ksNode node = startNode; node != null; node = node.Next)
            {
                if (IsTag(node))
                {
                    ItemData data = (ItemData)node.Data;

                    if (data.device == device && data.id == id)
                    {
                        return node;
                    }
                }
            }

            return null;
        }
    }
}

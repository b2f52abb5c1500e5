/*
 * Keeps the project's computers and their modules in a tree where top-level nodes are computers
 * and their children are modules, each carrying a NodeData subclass as Data. ModulesTree answers
 * type and name lookups over that two-level layout, adds route and OPC folder nodes, deletes nodes
 * while keeping the module data lists in step, and writes or reads the whole layout as binary.
 * Deleting or renaming an archive or mnemo storage also updates every viewer and receiver that
 * refers to it by name. In editable mode it wires up drag rules, keyboard shortcuts tied to the
 * form's buttons, and in-place rename handling. ModulesContainer builds this tree and its grid
 * from static settings that must be set first.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using weldeMex.KS;

namespace weldeMex.ProjectControl
{
#region ModulesTree
    /// <summary>
    /// Tree of computers and their modules, with lookups, edits and binary persistence kept in step
    /// with each module's data.
    /// </summary>
    public class ModulesTree : weldeMexTree
    {
        /// <summary>
        /// Created only when the tree is not read-only, so drag support exists only in edit mode.
        /// </summary>
        private TreeDragger _dragger;
        private ModulesConfigForm _modulesForm;

        public ksNode DraggedNode { get { return _dragger.DraggedNode; } }        
        /// <summary>
        /// Assigned from outside; readConfig skips archive registration while it is null, and
        /// TreePostEdit uses it to rename hosts.
        /// </summary>
        public PointsTree PointsTree { get; set; }
        /// <summary>
        /// Used to re-sort archive columns and to repaint after archive or host renames.
        /// </summary>
        public PointsGrid PointsGrid { get; set; }
        /// <summary>
        /// The form is kept so the key handlers can check whether its edit and delete buttons are
        /// enabled.
        /// </summary>
        public ModulesTree(ModulesConfigForm modulesForm, bool readOnly)
        {
            _modulesForm = modulesForm;
            init(readOnly);
        }
        #region Read Only public

        /// <summary>
        /// These lookups scan the two-level layout through getModules, which keeps a module only
        /// when its Data type equals the requested type exactly, so subclasses are not returned.
        /// </summary>
        internal ksNode[] getStorages()
        {
            return getModules(typeof(ProjectStorageData));
        }
        internal ksNode[] getMnemoStorages()
        {
            return getModules(typeof(MnemoStorageData));
        }
        internal ksNode[] getFaultRepairs()
        {
            return getModules(typeof(FaultRepairData));
        }
        internal ksNode[] getTranslators()
        {
            return getModules(typeof(TranslatorData));
        }
        /// <summary>
        /// Unlike the parameterless overload, this one searches only the direct children of the
        /// given node.
        /// </summary>
        internal ksNode[] getTranslators(ksNode node)
        {
            return getModules(typeof(TranslatorData), node.Children);       
        }
        internal ksNode[] getManualInputs(ksNode node)
        {
            return getModules(typeof(ManualInputData), node.Children);
        }
        internal ksNode[] getManualInputs()
        {
            return getModules(typeof(ManualInputData));
        }
        internal ksNode[] getRetranslators()
        {
            return getModules(typeof(RetranslatorData));                      
        }
        internal ksNode[] getRetranslators(ksNode node)
        {
            return getModules(typeof(RetranslatorData), node.Children);
        }
        internal ksNode[] getArchives()
        {
            return getModules(typeof(ArchivatorData));
        }
        internal ksNode[] getGraphicViewers()
        {
            return getModules(typeof(GraphicsViewerData));
        }
        internal ksNode[] getMnemoViewers()
        {
            return getModules(typeof(MnemoViewerData));
        }
        internal ksNode[] getMessageReceivers()
        {
            return getModules(typeof(MessageReceiverData));
        }


        /// <summary>
        /// Returns null when no archive module has that exact text.
        /// </summary>
        internal ksNode getArchive(string name)
        {
            return getName(name, typeof(ArchivatorData));
        }
        internal ksNode getMnemoStorage(string name)
        {
            return getName(name, typeof(MnemoStorageData));
        }
        internal ksNode getStorage(string name)
        {
            return getName(name, typeof(ProjectStorageData));
        }

        /// <summary>
        /// Uses an is test, so subclasses of AdditionalSoftNodeData count too; only modules
        /// directly under a computer are examined.
        /// </summary>
        internal ksNode[] getAdditionalFiles()
        {
            List<ksNode> additionalFiles = new List<ksNode>();
            foreach (ksNode computer in Nodes)
            {
                foreach (ksNode module in computer.Children)
                {
                    if (module.Data is AdditionalSoftNodeData)
                    {
                        additionalFiles.Add(module);
                    }
                }
            }
            return additionalFiles.ToArray();
        }

        /// <summary>
        /// The node passed in may be any node inside a retranslator module; getModule climbs to the
        /// module so its data can be cast to RetranslatorData.
        /// </summary>
        internal ksNode addRoute(ksNode node)
        {
            // New routes start with port 3000 and no ip; the ip is set later when the node is
            // renamed in TreePostEdit.
            RouteItem route = new RouteItem() { port = 3000 };
            ksNode module = weldeMexTree.getModule(node);
            RetranslatorData data = (RetranslatorData)module.Data;
            if (IsRetranslatorRoutes(node))
            {
                data.routes.Add(route);
                // The data list entry is added first, then the data object builds the matching
                // tree node, keeping list position and node index equal.
                return data.addRouteNode("Адрес");
            }
            else if (IsMessageGeneratorRoutes(node))
            {
                data.messageGenerator.routes.Add(route);
                return data.addMessageGeneratorRouteNode("Адрес");
            }
            // Returns null when the node is neither kind of route container, leaving the tree
            // unchanged.
            return null;
        }
        internal ksNode addTcpRoute(ksNode node)
        {
            RouteItem route = new RouteItem() { port = 3000 };
            ksNode module = weldeMexTree.getModule(node);
            RetranslatorData data = (RetranslatorData)module.Data;
            if (IsRetranslatorTcpRoutes(node))
            {
                data.tcpRoutes.Add(route);
                return data.addTcpRouteNode("Адрес");
            }
           
            return null;
        }
        internal ksNode addOpcTagsFolder(ksNode host)
        {
            // Adds an "OPC" tags folder under the host; isOpcNode recognises OPC nodes by this
            // text and folder kind.
            ksNode folder = Add(host, (int)AbstracrNodeIndex.TagsFolder, "OPC", (int)ModuleImageIndex.TagsFolder);
            // Moves the folder to the first child position, which writeConfig relies on when it
            // leaves the folder out of the module count.
            folder.Index = 0;
            return folder;
        }

        /// <summary>
        /// Appends a rising number until no module of the same type has the name; with base "X"
        /// taken, the result is "X 2", then "X 3", since the counter starts at 1 and is
        /// pre-incremented.
        /// </summary>
        internal string createName(string baseName, Type type)
        {
            string name = baseName;
            int nameIndex = 1;
            while (getName(name, type) != null)
            {
                name = string.Format("{0} {1}", baseName, ++nameIndex);
            }
            return name;
        }
        /// <summary>
        /// Removes a node from the tree after first removing the matching entry from its module's
        /// data lists, so list positions keep matching node indexes.
        /// </summary>
        internal void deleteNode(ksNode node)
        {                     
            // Updating is suspended for the whole removal and resumed in finally even if a cast or
            // RemoveAt throws.
            BeginUpdate();
            try
            {
                // Nodes under the OPC folder have no module data entry, so they are only freed.
                if (!isOpcNode(node))
                {
                    // Removing a computer removes all its modules, so references to any archive or
                    // mnemo storage on it are cleared from other modules first.
                    if (IsComputer(node))
                    {
                        foreach (ksNode module in node.Children)
                        {
                            if (IsArchiv(module))
                            {
                                onArchiveDelete(module);
                            }
                            else if (IsMnemoStorage(module))
                            {
                                onMnemoStorageDelete(module);
                            }
                        }
                    }
                    else
                    {
                        if (IsArchiv(node))
                        {
                            onArchiveDelete(node);
                        }
                        else if (IsMnemoStorage(node))
                        {
                            onMnemoStorageDelete(node);
                        }
                        else
                        {
                            // Data comes from the owning module, not the node itself, because
                            // route, time span and archive reference nodes are sub-nodes of a
                            // module.
                            NodeData data = (NodeData)weldeMexTree.getModule(node).Data;
                            if (IsTranslatorTimeSpan(node))
                            {
                                ((TranslatorData)data).timeSpans.RemoveAt(node.Index - (int)TreeIndex.ModuleParamsIndex);
                            }
                            else if (data is RetranslatorData)
                            {
                                RetranslatorData rData = (RetranslatorData)data;
                                if (IsRetranslatorRoute(node))
                                {
                                    // Route nodes sit at index equal to their list position,
                                    // matching how addRoute appends them.
                                    rData.routes.RemoveAt(node.Index);
                                }
                                else if (IsMessageGenerator(node))
                                {

                                    rData.removeMessageGenerator();
                                }
                                else if (IsMessageGeneratorRoute(node))
                                {
                                    rData.messageGenerator.routes.RemoveAt(node.Index);
                                }
                                else if (IsRetranslatorTcpDataSource(node))
                                {
                                    rData.tcpRoutes.RemoveAt(node.Index);
                                }
                            }
                            else if (data is MnemoViewerData)
                            {
                                MnemoViewerData mData = (MnemoViewerData)data;
                                if (IsMnemoViewerArchive(node))
                                {
                                    // Archive reference nodes start right after the visible time
                                    // node, hence the offset.
                                    mData.arhives.RemoveAt(node.Index - (int)TreeIndex.MnemoViewerVisibleTimeIndex);
                                }
                                else if (IsMnemoViewerStorage(node))
                                {
                                    // Storage nodes follow the archive nodes, so the archive count
                                    // is subtracted too; with 2 archives, a node at
                                    // MnemoViewerVisibleTimeIndex + 3 maps to storages[1].
                                    mData.storages.RemoveAt(node.Index - (int)TreeIndex.MnemoViewerVisibleTimeIndex - mData.arhives.Count);
                                }
                            }
                            else if (data is MessageReceiverData)
                            {
                                MessageReceiverData mData = (MessageReceiverData)data;
                                if (IsMessageReceiverArchive(node))
                                {
                                    mData.archives.RemoveAt(node.Index - (int)TreeIndex.MessageReceiverArchivesIndex);
                                }
                            }
                            else if (IsGraphicViewerArhiv(node))
                            {
                                ((GraphicsViewerData)data).Arhives.RemoveAt(node.Index - (int)TreeIndex.GraphicViewerArchivesIndex);
                            }
                        }                      
                    }
                }
                // Freed last, because the index arithmetic above reads node.Index while the node
                // is still in place.
                node.Free();
            }
            finally
            {
                EndUpdate();
            }          
        }
        /// <summary>
        /// Writes the computer count, then for each computer its data followed by a module count
        /// and each module's record; readConfig must read in this same order.
        /// </summary>
        internal void writeConfig(BinaryWriter writer)
        {
            writer.Write(Nodes.Count);
            foreach (ksNode module in Nodes)
            {
                ((ComputerData)module.Data).write(writer);
                int count = module.Children.Count;
                // Only the first child is checked for the OPC folder, matching addOpcTagsFolder
                // placing it at index 0; OPC nodes are then skipped when writing.
                if (count > 0 && isOpcNode(module.Children.First))
                {
                    count--;
                }
                writer.Write(count);
                foreach (ksNode node in module.Children)
                {
                    if (!isOpcNode(node))
                    {
                        ((NodeData)node.Data).writeNode(writer);
                    }
                }
            }
        }
        /// <summary>
        /// Reads the layout written by writeConfig, replacing all current nodes.
        /// </summary>
        internal void readConfig(BinaryReader reader)
        {
            Nodes.Clear();
            int count = reader.ReadInt32();
            while (count-- > 0)
            {
                // NodeData.Read reads the computer's record and createNode appends its node at the
                // top level.
                ksNode module = NodeData.Read(reader).createNode(Nodes);
                int subcount = reader.ReadInt32();
                while (subcount-- > 0)
                {
                    // Each module record starts with an int type code that selects the data class
                    // before that class reads the rest.
                    NodeData data = NodeData.create(reader.ReadInt32());
                    ksNode node = data.createNode(module.Children);
                    data.readNode(reader);
                    // Every module's host is set to its computer's text, the same value
                    // TreePostEdit keeps in step on rename.
                    data.host = module.Text;
                    // Archives are registered and columns re-sorted only when a PointsTree is
                    // attached.
                    if (PointsTree != null && IsArchiv(node))
                    {
                        Archive.Instance.addArchive(node);
                        sortArhives();
                    }
                    
                }
            }
        }
        /// <summary>
        /// Climbs to the ancestor one level below the root, the computer's direct child, and
        /// reports whether it is the folder named "OPC".
        /// </summary>
        internal bool isOpcNode(ksNode node)
        {
            while (node.Level > 1)
            {
                node = node.Parent;
            }
            if (IsFolder(node) && node.Text == "OPC")
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Passes every archive module to the points grid so its columns follow the archive order;
        /// nothing is done when there are none.
        /// </summary>
        internal void sortArhives()
        {
            ksNode[] arhives = getArchives();
            if (arhives.Length > 0)
            {
                PointsGrid.sortArchiveColumns(arhives);
            }
        }
        internal bool containsArchive(ksNode comp)
        {
            foreach (ksNode node in comp.Children)
            {
                if (IsArchiv(node))
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Merges the additional software lists of all modules under the host, dropping duplicates
        /// while keeping first-seen order.
        /// </summary>
        internal string[] getAdditionalSoft(ksNode host)
        {
            List<string> list = new List<string>();
            foreach (ksNode module in host.Children)
            {
                foreach (string soft in _getAdditionalSoft(module))
                {
                    if (!list.Contains(soft))
                    {
                        list.Add(soft);
                    }
                }
            }
            return list.ToArray();
        }
        #endregion
        #region Read Only private
        private ksNode[] getModules(Type type)
        {
            List<ksNode> list = new List<ksNode>();

            foreach (ksNode node in Nodes)
            {
                foreach (ksNode child in node.Children)
                {
                    if (child.Data != null && child.Data.GetType() == type)
                    {
                        list.Add(child);
                    }                  
                }
            }
            return list.ToArray();
        }
        private ksNode[] getModules(Type type, ksNodes nodes)
        {
            List<ksNode> list = new List<ksNode>();

            foreach (ksNode node in nodes)
            {
                if (node.Data != null && node.Data.GetType() == type)
                {
                    list.Add(node);
                }
            }
            return list.ToArray();
        }
        /// <summary>
        /// Finds a module by text and exact data type across all computers; the first match wins,
        /// and createName and TreePostEdit use a non-null result to spot a clash.
        /// </summary>
        private ksNode getName(string name, Type type)
        {
            foreach (ksNode node in Nodes)
            {
                foreach (ksNode child in node.Children)
                {
                    if (child.Text == name && child.Data.GetType() == type)
                    {
                        return child;
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Unregisters the archive and removes its name from every graphics viewer, mnemo viewer
        /// and message receiver on any computer.
        /// </summary>
        private void onArchiveDelete(ksNode node)
        {
            Archive.Instance.removeArchive(node);
            foreach (ksNode host in Nodes)
            {
                foreach (ksNode module in host.Children)
                {
                    if (IsGraphicViewer(module))
                    {
                        ((GraphicsViewerData)module.Data).removeArchive(node.Text);
                    }
                    else if (IsMnemoViewer(module))
                    {
                        ((MnemoViewerData)module.Data).removeArchive(node.Text);
                    }
                    else if (IsMessageReceiver(module))
                    {
                        ((MessageReceiverData)module.Data).removeArchive(node.Text);
                    }
                }  
            }
        }
        /// <summary>
        /// Removes the storage name from every mnemo viewer, the only module kind that refers to
        /// mnemo storages.
        /// </summary>
        private void onMnemoStorageDelete(ksNode node)
        {
            foreach (ksNode host in Nodes)
            {
                foreach (ksNode module in host.Children)
                {
                    if (IsMnemoViewer(module))
                    {
                        ((MnemoViewerData)module.Data).removeMnemoStorage(node.Text);
                    }
                }
            }
        }

        #endregion
        private void init(bool readOnly)
        {
            // Two extra node styles, gray and red, are added alongside the default and share its
            // images.
            Styles.Add
              (new NodeStyle() { FontColor = Color.Gray, Images = DefaultStyle.Images });
            Styles.Add
                (new NodeStyle() { FontColor = Color.Red, Images = DefaultStyle.Images });
            if (!readOnly)
            {

                _dragger = new TreeDragger(this);
                // Dragging is allowed only for module nodes or nodes that belong to an OPC server;
                // all others are cancelled.
                _dragger.PreDrag += (object sender, NodeCancelEventArgs e) =>
                    {
                        if  (!IsModule(e.Node) && 
                             GetOpcServer(e.Node) == null)
                        {
                            e.Cancel = true;
                        }
                    };

                // Enter, Space and F2 edit and Delete deletes, each only while the form's matching
                // button is enabled, so keys follow the same rules as the buttons.
                KeyDown += (object sender, KeyEventArgs e) =>
                    {
                        switch (e.KeyCode)
                        {
                            case Keys.Return:
                            case Keys.Space:
                            case Keys.F2:
                                if (_modulesForm.editButton.Enabled)
                                {
                                    FocusedNode.Edit();
                                }
                                break;
                            case Keys.Delete:
                                if (_modulesForm.deleteButton.Enabled)
                                {
                                    deleteNode(FocusedNode);
                                }
                                break;
                        }
                    };

                PostEdit += TreePostEdit;
            }
        }
        /// <summary>
        /// Applies an in-place text edit to the module data, choosing by node kind: computer
        /// rename, route or TCP source ip, or module rename.
        /// </summary>
        private void TreePostEdit(object sender, NodeEditedEventArgs e)
        {
            
            // An unchanged text needs no propagation.
            if (e.Node.Text == e.Text)
            {
                return;
            }
            BeginUpdate();
            // A computer rename also rewrites host on every child module, and the points tree gets
            // the old text because e.Node.Text has not changed yet.
            if (IsComputer(e.Node))
            {
                NodeData data = (NodeData)e.Node.Data;
                data.name = data.host = e.Text;
                foreach (ksNode child in e.Node.Children)
                {
                    ((NodeData)child.Data).host = e.Text;
                }
                PointsTree.renameHost(e.Node.Text, e.Text);
                PointsGrid.Invalidate();
            }
            else if (IsRoute(e.Node))
            {
                ksNode node = weldeMexTree.getModule(e.Node);
                RetranslatorData data = (RetranslatorData)node.Data;
                // The route node index equals its position in the route list, as addRoute keeps
                // it.
                int index = e.Node.Index;
                if (IsRetranslatorRoute(e.Node))
                {
                    data.routes[index].ip = e.Text;
                }
                else
                {
                    data.messageGenerator.routes[index].ip = e.Text;
                }
            } else if (IsRetranslatorTcpDataSource(e.Node))
            {
                ksNode node = weldeMexTree.getModule(e.Node);
                RetranslatorData data = (RetranslatorData)node.Data;
                int index = e.Node.Index;
                data.tcpRoutes[index].ip = e.Text;
                
            } 
            else
            {
                NodeData data = (NodeData)e.Node.Data;
                // Names must be unique per data type; a clash throws, which rejects the edit.
                if (getName(e.Text, data.GetType()) != null)
                {
                    // Throws to reject a name another module of the same type already has.
                    // EndUpdate is called first so the tree is not left in update mode.
                    EndUpdate();
                    throw new Exception();
                }


                // The rename helpers receive e.Node.Text as the old name, so they must run before
                // the node text is replaced below.
                if (IsArchiv(e.Node))
                {
                    Archive.Instance.renameArchive(e.Node, e.Text);
                    PointsGrid.Invalidate();
                    onArchiveRename(e.Node.Text, e.Text);
                }
                else if (IsMnemoStorage(e.Node))
                {
                    onMnemoArchiveRename(e.Node.Text, e.Text);
                }
                data.name = e.Text;
                // The node text changes last, after every reference has been moved to the new
                // name.
                e.Node.Text = e.Text;
            }
            EndUpdate();
        }

        /// <summary>
        /// Replaces an archive name in every module that refers to it: graphics viewers replace all
        /// matches, mnemo viewers only the first, and message receivers use their own rename.
        /// </summary>
        private void onArchiveRename(string archive, string newName)
        {
            foreach (ksNode host in Nodes)
            {
                foreach (ksNode module in host.Children)
                {
                    if (IsGraphicViewer(module))
                    {
                        GraphicsViewerData data = (GraphicsViewerData)module.Data;
                        for (int i = 0; i < data.Arhives.Count; i++)
                        {
                            if (data.Arhives[i] == archive)
                            {
                                data.Arhives[i] = newName;
                            }
                        }                         
                    }
                    else if (IsMnemoViewer(module))
                    {
                        MnemoViewerData data = (MnemoViewerData)module.Data;
                        int index = data.arhives.IndexOf(archive);
                        if (index != -1)
                        {
                            data.arhives[index] = newName;
                        }
                    }
                    else if (IsMessageReceiver(module))
                    {
                        ((MessageReceiverData)module.Data).renameArchive(archive, newName);
                    }
                }
            }
        }
        private void onMnemoArchiveRename(string archive, string newName)
        {
            foreach (ksNode host in Nodes)
            {
                foreach (ksNode module in host.Children)
                {
                    if (IsMnemoViewer(module))
                    {
                        MnemoViewerData data = (MnemoViewerData)module.Data;
                        for (int i = 0; i < data.storages.Count; i++)
                        {
                            if (data.storages[i] == archive)
                            {
                                data.storages[i] = newName;
                            }
                        }
                    }
                }
            }
        }
        private string[] _getAdditionalSoft(ksNode module)
        {
            // Modules whose data is not AdditionalSoftNodeData yield an empty array, so
            // getAdditionalSoft can loop over any child.
            AdditionalSoftNodeData data = module.Data as AdditionalSoftNodeData;
            if (data != null)
            {
                return data.additionalSoft.ToArray();
            }
            return new string[0];
        }
    }
#endregion
#region ModulesContainer
    /// <summary>
    /// Supplies the container with a modules tree and grid; the static flag and form are read when
    /// the tree and grid are created, so they must be set before that.
    /// </summary>
    public class ModulesContainer : ksContainer
    {
        internal static bool _readOnly;
        internal static ModulesConfigForm _modulesForm;
        protected override ksTree createTree()
        {
            return new ModulesTree(_modulesForm, _readOnly);
        }
        protected override ksGrid createGrid()
        {
            return new ModulesGrid(_readOnly);
        }
    }
#endregion
    internal class UserException : Exception
    {
        public UserException()
            : base()
        {
        }
    }
    internal class NoStorageException : Exception
    {
        public NoStorageException()
            : base()
        {
        }
    }
}

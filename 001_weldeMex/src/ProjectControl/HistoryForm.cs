/*
 * Shows a project's configuration history as a tree of versions and, on demand, lists what changed
 * between each version and the one before it. read builds one top-level node per history entry and
 * attaches that entry's zipped configuration bytes to it. Expanding a node unzips its
 * configuration and its predecessor's into two temporary ModulesConfigForm objects. The check
 * families then walk their settings, host/module tree and points tree to build folders of removed,
 * added, renamed, moved, changed, archiving and comment lines. Toolbar handlers open, trim, roll
 * back, copy to or from file storage, or drop the history through IProjectStorage, then refresh
 * the tree and buttons.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using weldeMex.KS;
using weldeMex.ProjectStorage;
using weldeMex.MnemoStorage;

namespace weldeMex.ProjectControl
{
    /// <summary>
    /// Top-level nodes of the tree are versions, kept in the order read receives them. Below a
    /// version sit category folders, each holding one text line per change. The archiving folder
    /// adds two more levels: one per archive and one per tag path. The diff routines compare a
    /// newer configuration (form, current) with the older one (prevForm, prev), and every value
    /// line shows the older value before the newer one.
    /// </summary>
    public class HistoryForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// The tree shown inside panel1. Top-level nodes hold a HistoryNodeData in Data; deeper
        /// nodes are folders and lines created through add and the folder calls in the check
        /// routines.
        /// </summary>
        KS.ksTree _tree;
        /// <summary>
        /// Dotted separator pen drawn between versions by tree_NodeDraw; it is created in init and
        /// disposed in Free.
        /// </summary>
        private Pen _pen;
        private ModulesConfigForm _mainForm;
        /// <summary>
        /// History backend used for reading, trimming, deleting, copying and dropping; init also
        /// checks its concrete type to decide whether loadButton is shown.
        /// </summary>
        private IProjectStorage _storage;
        /// <summary>
        /// Per-version payload stored in each top-level node's Data; the configuration stays zipped
        /// until a diff or an open needs it.
        /// </summary>
        class HistoryNodeData
        {
            /// <summary>
            /// Storage id of the history entry; read matches it against StructureItem.historyID,
            /// and it is passed to trimHistory and deleteHistory.
            /// </summary>
            public int id;
            public DateTime time;
            public string user = "";
            public string comment = "";
            /// <summary>
            /// Zipped configuration bytes set by read from the structure item with the same id;
            /// they stay null when no structure item carries this id.
            /// </summary>
            public byte[] config;
            /// <summary>
            /// Viewer built on first open by getForm and reused on later opens;
            /// HistoryForm_FormClosing frees it and loadButton_Click closes it.
            /// </summary>
            public ModulesConfigForm configForm;
        }

        /// <summary>
        /// Default ArchiveInfo shared by all instances, used by checkNode as the baseline when a
        /// tag or archive has no counterpart in the older version. As a result, every archive
        /// setting that differs from these defaults is listed. The code here only reads it.
        /// </summary>
        static ArchiveInfo _archivInfo = new ArchiveInfo();
        
        /// <summary>
        /// _storage is assigned before init because init reads it to decide whether loadButton is
        /// visible. init in turn needs panel1 and imageList1 from InitializeComponent, and
        /// setButton runs last so the buttons match the still-empty tree.
        /// </summary>
        internal HistoryForm(ModulesConfigForm mainForm, IProjectStorage storage)
        {
            InitializeComponent();
            _mainForm = mainForm;
            _storage = storage;
            init();
            setButton();
        }

        /// <summary>
        /// Disposes the pen created in init, then disposes the form itself through base.Dispose.
        /// </summary>
        public void Free()
        {
            _pen.Dispose();
            base.Dispose();
        }

        /// <summary>
        /// Only top-level nodes are visited because only they hold HistoryNodeData; each cached
        /// configuration form opened from a version is freed here.
        /// </summary>
        private void HistoryForm_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
        {
            foreach (ksNode node in _tree.Nodes)
            {
                HistoryNodeData data = (HistoryNodeData)node.Data;
                if (data.configForm != null)
                    data.configForm.Free();
            }
        }

        #region Чтение
        /// <summary>
        /// Two passes over the snapshot. First, one node is added per history item in the given
        /// order. Second, each structure item's bytes are attached to the node with the same id,
        /// which costs history-count times structure-count comparisons. An exception ends filling
        /// silently and leaves the nodes added so far. EndUpdate in finally always balances
        /// BeginUpdate.
        /// </summary>
        internal void read(HistoryData data)
        {
            _tree.BeginUpdate();
            try
            {
                // Clearing first keeps a reload, such as the one after loadButton copies data in,
                // from appending to the old nodes.
                _tree.Nodes.Clear();
                if (data.history != null)
                {
                    foreach (HistoryItem item in data.history)
                        addHistoryNode(item);
                    // The first version has no earlier sibling to diff against, so its expand
                    // glyph is removed. Every later node keeps HasChildren from addHistoryNode so
                    // PreExpand can fill it lazily.
                    _tree.Nodes.First.HasChildren = false;
                }
                HistoryNodeData nodeData;
                // An entry whose id matches no node is ignored. If two entries share an id, the
                // later one overwrites the earlier bytes because every node is checked for every
                // entry.
                if (data.structure != null)
                    foreach (StructureItem item in data.structure)
                        foreach (ksNode node in _tree.Nodes)
                        {
                            nodeData = (HistoryNodeData)node.Data;
                            if (nodeData.id == item.historyID)
                                nodeData.config = item.bytes;
                        }
            }
            catch (System.Exception)
            { }
            finally
            {
                _tree.EndUpdate();
            }
        }

        /// <summary>
        /// The label is the entry's time, then " (user)" when the user is not blank, then a line
        /// break and the comment when it is not blank. For example, user "admin" with an empty
        /// comment gives "&lt;time&gt; (admin)". user and comment must not be null because Trim is
        /// called on them.
        /// </summary>
        private void addHistoryNode(HistoryItem item)
        {
            ksNode node = _tree.Add(null, 0, "", 0);
            node.StyleIndex = 0;
            node.Data = new HistoryNodeData() { id = item.id, time = item.time, user = item.user, comment = item.comment };
            string text = item.time.ToString();
            if (item.user.Trim() != "")
                text += string.Format(" ({0})", item.user);
            if (item.comment.Trim() != "")
                text += string.Format("\n{0}", item.comment);
            node.Text = text;
            // Marked expandable while still childless; PreExpand sees the empty child list and
            // runs getDifference once, and the folders it adds act as the cache for later
            // expansions.
            node.HasChildren = true;
        }

        /// <summary>
        /// Diffs this version against the node just above it. Both zipped configurations are
        /// unzipped into throwaway ModulesConfigForm objects, which finally frees even when a check
        /// throws. The order of the calls below fixes the order of the category folders under the
        /// node.
        /// </summary>
        private void getDifference(ksNode node)
        {
            // The first version has nothing before it, so it gets no folders.
            ksNode prevNode = node.PrevSibling;
            if (prevNode == null)
                return;
            HistoryNodeData data = (HistoryNodeData)node.Data;
            HistoryNodeData prevData = (HistoryNodeData)prevNode.Data;
            ModulesConfigForm form = new ModulesConfigForm(Zip.unzip(data.config));
            ModulesConfigForm prevForm = new ModulesConfigForm(Zip.unzip(prevData.config));
            try
            {
                // One routine serves both directions. Passing prevForm first lists what exists
                // only in the older version, under the "removed" folder name. Passing form first
                // lists what exists only in the newer one, under the "added" folder name.
                checkAdded(node, prevForm, form, "УДАЛЕНЫ");
                checkAdded(node, form, prevForm, "ДОБАВЛЕНЫ");
                checkRenamed(node, form, prevForm);
                checkMoved(node, form, prevForm);
                checkChanged(node, form, prevForm);
                checkArchive(node, form, prevForm);
                checkComments(node, form, prevForm);
            }
            finally
            {
                form.Free();
                prevForm.Free();
            }
        }

        /// <summary>
        /// Collects each element present in form but missing from prevForm and adds a folderName
        /// folder only when something was found. Depending on the element kind, matching is by ID,
        /// progID, archive name, file name or ip/port pair.
        /// </summary>
        private void checkAdded(ksNode node, ModulesConfigForm form, ModulesConfigForm prevForm, string folderName)
        {
            List<string> list = new List<string>();
            getUsersAdded(list, form._settings, prevForm._settings);
            getFilesAdded(list, form._settings, prevForm._settings);
            getModulesAdded(list, form.Tree, prevForm.Tree);
            getItemsAdded(list, form._pointsTree, prevForm._pointsTree);
            getTranslatorTimeSpansAdded(list, form.Tree, prevForm.Tree);
            getRetranslatorRoutes(list, form.Tree, prevForm.Tree);
            getGraphicViewerArchives(list, form.Tree, prevForm.Tree);
            getMnemoViewerArchives(list, form.Tree, prevForm.Tree);
            getMessageReceiversItems(list, form.Tree, prevForm.Tree);
            getAdditionalSoft(list, form.Tree, prevForm.Tree);
            if (list.Count > 0)
            {
                ksNode folder = _tree.Add(node, 0, folderName, 0);
                add(folder, list.ToArray());
            }
        }

        /// <summary>
        /// Linear search by ID. A user whose ID still exists counts as present even after a rename,
        /// so renames appear in checkRenamed instead of here.
        /// </summary>
        private void getUsersAdded(List<string> list, Settings settings1, Settings settings2)
        {
            bool isNew;
            foreach (UserData userData1 in settings1.users)
            {
                isNew = true;
                foreach (UserData userData2 in settings2.users)
                    if (userData2.ID == userData1.ID)
                    {
                        isNew = false;
                        break;
                    }
                if (isNew)
                    list.Add(userData1.name);
            }
        }

        /// <summary>
        /// Same ID scan for project files; the line shows only the file-name part of the stored
        /// path.
        /// </summary>
        private void getFilesAdded(List<string> list, Settings settings1, Settings settings2)
        {
            bool isNew;
            foreach (FileData fileData1 in settings1.files)
            {
                isNew = true;
                foreach (FileData fileData2 in settings2.files)
                    if (fileData2.ID == fileData1.ID)
                    {
                        isNew = false;
                        break;
                    }
                if (isNew)
                    list.Add(Path.GetFileName(fileData1.path));
            }
        }

        /// <summary>
        /// Hosts are the top-level nodes and modules are their children. A host whose ID is missing
        /// in tree2 is listed by its name. Each module is then searched across all hosts of tree2,
        /// so a module that only changed host is not listed. For a new host H with a new module M,
        /// both "H" and "H\M" are listed.
        /// </summary>
        private void getModulesAdded(List<string> list, ModulesTree tree1, ModulesTree tree2)
        {
            ksNode host1, host2, module;
            foreach (ksNode node1 in tree1.Nodes)
            {
                host1 = node1;
                host2 = getHost(getID(host1), tree2);
                if (host2 == null)
                    list.Add(host1.Text);
                foreach (ksNode innerNode1 in host1.Children)
                {
                    module = getModule(getID(innerNode1), tree2);
                    if (module == null)
                        list.Add(innerNode1.Parent.Text + '\\' + innerNode1.Text);
                }
            }
        }

        /// <summary>
        /// Visits every node reached from First through Next and looks up its ID anywhere in tree2,
        /// so devices, folders and tags are all covered. The line is the node's full path joined
        /// with Path.Combine, for example Dev\Folder\Tag.
        /// </summary>
        private void getItemsAdded(List<string> list, PointsTree tree1, PointsTree tree2)
        {
            ksNode node;
            for (ksNode node1 = tree1.Nodes.First; node1 != null; node1 = node1.Next)
            {
                node = tree2.getNode(getID(node1));
                if (node == null)
                    list.Add(Path.Combine(getParents(node1)));
            }
        }

        /// <summary>
        /// Only translators present in both versions are compared, because a wholly new translator
        /// is already reported by getModulesAdded; time spans are keyed by progID.
        /// </summary>
        private void getTranslatorTimeSpansAdded(List<string> list, ModulesTree tree1, ModulesTree tree2)
        {
            TranslatorData data, data2;
            ksNode translator2;
            bool isNew;
            foreach (ksNode node in tree1.getTranslators())
            {
                data = (TranslatorData)node.Data;
                translator2 = getModule(data.ID, tree2);
                if (translator2 != null)
                {
                    data2 = (TranslatorData)translator2.Data;
                    foreach (TimeSpanData timeSpanData in data.timeSpans)
                    {
                        isNew = true;
                        foreach (TimeSpanData timeSpanData2 in data2.timeSpans)
                            if (timeSpanData.progID == timeSpanData2.progID)
                            {
                                isNew = false;
                                break;
                            }
                        if (isNew)
                            list.Add(string.Format("Поправка времени для {0}\\{1}", node.Text, timeSpanData.progID));
                    }
                }
            }
        }

        /// <summary>
        /// TCP routes and routing addresses of matching retranslators are each compared by ip and
        /// port together, so a port change shows as one added and one removed route.
        /// </summary>
        private void getRetranslatorRoutes(List<string> list, ModulesTree tree1, ModulesTree tree2)
        {
            RetranslatorData data, data2;
            ksNode retranslator2;
            foreach (ksNode node in tree1.getRetranslators())
            {
                data = (RetranslatorData)node.Data;
                retranslator2 = getModule(data.ID, tree2);
                if (retranslator2 != null)
                {
                    data2 = (RetranslatorData)retranslator2.Data;
                    checkRoutesAdd(list, node, data.tcpRoutes, data2.tcpRoutes, "Адрес сервера данных");
                    checkRoutesAdd(list, node, data.routes, data2.routes, "Адрес маршрутизации");
                    // When only this side has a message generator, its routes are compared against
                    // an empty Routes, so every one of them is listed.
                    if (data.messageGenerator != null)
                        checkRoutesAdd(list, node, data.messageGenerator.routes, data2.messageGenerator == null ?
                            new Routes() : data2.messageGenerator.routes, "Адрес маршрутизации генератора сообщений");
                }
            }
        }

        /// <summary>
        /// Graphic viewers present in both versions have their archive name lists compared with
        /// exact string equality.
        /// </summary>
        private void getGraphicViewerArchives(List<string> list, ModulesTree tree1, ModulesTree tree2)
        {
            GraphicsViewerData data, data2;
            ksNode graphic2;
            foreach (ksNode node in tree1.getGraphicViewers())
            {
                data = (GraphicsViewerData)node.Data;
                graphic2 = getModule(data.ID, tree2);
                if (graphic2 != null)
                {
                    data2 = (GraphicsViewerData)graphic2.Data;
                    checkArchives(list, node, data.Arhives, data2.Arhives);
                }
            }
        }

        /// <summary>
        /// Mnemo viewers carry two name lists, archives and storages, and both are checked the same
        /// way against the counterpart found by ID.
        /// </summary>
        private void getMnemoViewerArchives(List<string> list, ModulesTree tree1, ModulesTree tree2)
        {
            MnemoViewerData data, data2;
            ksNode mnemo2;
            foreach (ksNode node in tree1.getMnemoViewers())
            {
                data = (MnemoViewerData)node.Data;
                mnemo2 = getModule(data.ID, tree2);
                if (mnemo2 != null)
                {
                    data2 = (MnemoViewerData)mnemo2.Data;
                    checkArchives(list, node, data.arhives, data2.arhives);
                    checkArchives(list, node, data.storages, data2.storages);
                }
            }
        }

        /// <summary>
        /// Each additional-soft node is matched to its counterpart by ID across all hosts. File
        /// names missing from the counterpart's list are reported together with the text of the
        /// node's parent.
        /// </summary>
        private void getAdditionalSoft(List<string> list, ModulesTree tree1, ModulesTree tree2)
        {
            AdditionalSoftNodeData data;
            ksNode module2;
            foreach (ksNode node in tree1.getAdditionalFiles())
            {
                data = (AdditionalSoftNodeData)node.Data;
                module2 = getModule(data.ID, tree2);
                if (module2 != null)
                    foreach (string fileName in data.additionalSoft)
                        if (!((AdditionalSoftNodeData)module2.Data).additionalSoft.Contains(fileName))
                            list.Add(string.Format("Файл {0} для {1}", fileName, node.Parent.Text));
            }
        }

        /// <summary>
        /// Message receiver archive items are keyed only by archive name here; their device, tag
        /// and interval settings are compared in checkMessageReceiverArchive.
        /// </summary>
        private void getMessageReceiversItems(List<string> list, ModulesTree tree1, ModulesTree tree2)
        {
            MessageReceiverData data, data2;
            ksNode mnemo2;
            bool isNew;
            foreach (ksNode node in tree1.getMessageReceivers())
            {
                data = (MessageReceiverData)node.Data;
                mnemo2 = getModule(data.ID, tree2);
                if (mnemo2 != null)
                {
                    data2 = (MessageReceiverData)mnemo2.Data;
                    foreach (MessageReceiverData.ArchiveItem item1 in data.archives)
                    {
                        isNew = true;
                        foreach (MessageReceiverData.ArchiveItem item2 in data2.archives)
                            if (item1.archive == item2.archive)
                            {
                                isNew = false;
                                break;
                            }
                        if (isNew)
                            list.Add(string.Format("{0}\\{1}", moduleFullName(node), item1.archive));
                    }
                }
            }
        }

        /// <summary>
        /// Appends one child line under folder for each string, keeping list order.
        /// </summary>
        private void add(ksNode folder, string[] lines)
        {
            foreach (string line in lines)
                _tree.Add(folder, 0, line, 0);
        }

        /// <summary>
        /// Lists each route in routes1 that has no twin with the same ip and port in routes2. The
        /// line is prefixed by name and the module's host\module path and ends with ip:port.
        /// </summary>
        private void checkRoutesAdd(List<string> list, ksNode retranslator, Routes routes1, 
            Routes routes2, string name)
        {
            bool isNew;
            foreach (RouteItem item in routes1)
            {
                isNew = true;
                foreach (RouteItem item2 in routes2)
                    if (item.ip == item2.ip && item.port == item2.port)
                    {
                        isNew = false;
                        break;
                    }
                if (isNew)
                    list.Add(string.Format("{0} {1}: {2}:{3}", name,
                        moduleFullName(retranslator), item.ip, item.port));
            }
        }

        /// <summary>
        /// Archive names present in archives1 but not in archives2 are listed as the archive label
        /// followed by host\module\archive; matching is exact and case-sensitive.
        /// </summary>
        private void checkArchives(List<string> list, ksNode module,
            List<string> archives1, List<string> archives2)
        {
            foreach (string archive in archives1)
                if (!archives2.Contains(archive))
                    list.Add(string.Format("Архив {0}\\{1}", moduleFullName(module), archive));
        }

        /// <summary>
        /// Renames are matched by ID, so the same element is recognised under its new text; the
        /// folder appears only when at least one rename was found.
        /// </summary>
        private void checkRenamed(ksNode node, ModulesConfigForm form, ModulesConfigForm prevForm)
        {
            List<string> list = new List<string>();
            getUsersRenamed(list, form._settings, prevForm._settings);
            getModulesRenamed(list, form.Tree, prevForm.Tree);
            getChannelsRenamed(list, form._pointsTree, prevForm._pointsTree);
            if (list.Count > 0)
            {
                ksNode folder = _tree.Add(node, 0, "ПЕРЕИМЕНОВАНЫ", 0);
                add(folder, list.ToArray());
            }
        }

        /// <summary>
        /// Only users present in both versions are compared; the older name comes before the arrow
        /// and the newer after it.
        /// </summary>
        private void getUsersRenamed(List<string> list, Settings settings1, Settings settings2)
        {
            foreach (UserData userData in settings1.users)
                foreach (UserData prevUserData in settings2.users)
                    if (prevUserData.ID == userData.ID)
                    {
                        if (userData.name != prevUserData.name)
                            list.Add(string.Format("{0} --> {1}", prevUserData.name, userData.name));
                        break;
                    }
        }

        /// <summary>
        /// Module renames are looked for only under the same host in both versions, since getNode
        /// searches host2.Children. A module that both moved host and got a new name is therefore
        /// not listed here. A renamed host gets its own line.
        /// </summary>
        private void getModulesRenamed(List<string> list, ModulesTree tree1, ModulesTree tree2)
        {
            ksNode host1, host2, module;
            foreach (ksNode node1 in tree1.Nodes)
            {
                host1 = node1;
                host2 = getHost(getID(host1), tree2);
                if (host2 != null)
                {
                    if (host1.Text != host2.Text)
                        list.Add(getStr(host1, host2));
                    foreach (ksNode innerNode1 in host1.Children)
                    {
                        module = getNode(getID(innerNode1), host2.Children);
                        if (module != null && module.Text != innerNode1.Text)
                            list.Add(getStr(innerNode1, module));
                    }
                }
            }
        }

        /// <summary>
        /// A node is listed only when its own text changed. Children of a renamed folder keep their
        /// text, so they are not listed even though their full path changed.
        /// </summary>
        private void getChannelsRenamed(List<string> list, PointsTree tree1, PointsTree tree2)
        {
            ksNode node;
            for (ksNode node1 = tree1.Nodes.First; node1 != null; node1 = node1.Next)
            {
                node = tree2.getNode(getID(node1));
                if (node != null && node.Text != node1.Text)
                    list.Add(getStr(node1, node));
            }
        }
        /// <summary>
        /// Formats "old path --&gt; new path" with both sides as full paths from the root; prevNode
        /// is the older node, so a rename gives for example Dev\A --&gt; Dev\B.
        /// </summary>
        private string getStr(ksNode node, ksNode prevNode)
        {
            return string.Format("{0} --> {1}", Path.Combine(getParents(prevNode)), Path.Combine(getParents(node)));
        }

        /// <summary>
        /// Reports elements present in both versions whose list position or parent changed;
        /// positions are compared by index, parents by ID.
        /// </summary>
        private void checkMoved(ksNode node, ModulesConfigForm form, ModulesConfigForm prevForm)
        {
            List<string> list = new List<string>();
            getUsersMoved(list, form._settings, prevForm._settings);
            getFilesMoved(list, form._settings, prevForm._settings);
            getHostsMoved(list, form.Tree, prevForm.Tree);
            getModulesMoved(list, form.Tree, prevForm.Tree);
            getDevicesMoved(list, form._pointsTree, prevForm._pointsTree);
            getChannelsMoved(list, form._pointsTree, prevForm._pointsTree);
            getTranslatorSpansMoved(list, form.Tree, prevForm.Tree);
            getGraphicViewerArchivesMoved(list, form.Tree, prevForm.Tree);
            getMnemoViewerArchivesMoved(list, form.Tree, prevForm.Tree);
            if (list.Count > 0)
            {
                ksNode folder = _tree.Add(node, 0, "ПЕРЕМЕЩЕНЫ", 0);
                add(folder, list.ToArray());
            }
        }

        /// <summary>
        /// Compares raw list positions, so removing one user shifts every later one. For example,
        /// older [A,B,C] and newer [B,C] report both B and C as moved.
        /// </summary>
        private void getUsersMoved(List<string> list, Settings settings1, Settings settings2)
        {
            for (int i1 = 0; i1 < settings1.users.Count; i1++)
            {
                UserData userData1 = settings1.users[i1];
                for (int i2 = 0; i2 < settings2.users.Count; i2++)
                {
                    UserData userData2 = settings2.users[i2];
                    if (userData2.ID == userData1.ID)
                    {
                        if (i1 != i2)
                            list.Add(string.Format("Пользователь {0} изменил позицию в списке", userData1.name));
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Same index comparison for project files, matched by ID and named by the file-name part
        /// of the path.
        /// </summary>
        private void getFilesMoved(List<string> list, Settings settings1, Settings settings2)
        {
            for (int i1 = 0; i1 < settings1.files.Count; i1++)
            {
                FileData userData1 = settings1.files[i1];
                for (int i2 = 0; i2 < settings2.files.Count; i2++)
                {
                    FileData userData2 = settings2.files[i2];
                    if (userData2.ID == userData1.ID)
                    {
                        if (i1 != i2)
                            list.Add(string.Format("Файл {0} изменил позицию в списке", Path.GetFileName(userData1.path)));
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Hosts are matched by ID and compared by Index among top-level nodes; a deletion earlier
        /// in the list shifts the later hosts and reports them too.
        /// </summary>
        private void getHostsMoved(List<string> list, ModulesTree tree1, ModulesTree tree2)
        {
            foreach (ksNode node1 in tree1.Nodes)
                foreach (ksNode node2 in tree2.Nodes)
                    if (getID(node1) == getID(node2))
                    {
                        if (node1.Index != node2.Index)
                            list.Add(string.Format("Хост {0} изменил позицию в списке", node1.Text));
                        break;
                    }
        }

        /// <summary>
        /// For each module, the counterpart is found by ID anywhere in tree2. If its parent host ID
        /// differs, the line reads older host\module --&gt; newer host\module. Otherwise only a
        /// change of index within the same host is reported.
        /// </summary>
        private void getModulesMoved(List<string> list, ModulesTree tree1, ModulesTree tree2)
        {
            ksNode parentNode, module;
            foreach (ksNode node1 in tree1.Nodes)
            {
                parentNode = node1;
                foreach (ksNode node2 in parentNode.Children)
                {
                    module = getModule(getID(node2), tree2);
                    if (module != null)
                        if (getID(parentNode) != getID(module.Parent))
                        {
                            list.Add(string.Format("{0} --> {1}\\{2}", moduleFullName(module), parentNode.Text, node2.Text));
                        }
                        else
                        {
                            if (node2.Index != module.Index)
                                list.Add(string.Format("Модуль {0} изменил позицию в списке", moduleFullName(node2)));
                        }
                }
            }
        }

        private bool isModuleMoved(ksNode module, ModulesTree tree)
        {
            return (getModule(getID(module), tree) != null);
        }

        /// <summary>
        /// Logical devices are the top-level nodes of the points tree; they are matched by ID and
        /// compared by Index.
        /// </summary>
        private void getDevicesMoved(List<string> list, PointsTree tree1, PointsTree tree2)
        {
            foreach (ksNode node1 in tree1.Nodes)
                foreach (ksNode node2 in tree2.Nodes)
                    if (getID(node1) == getID(node2))
                    {
                        if (node1.Index != node2.Index)
                            list.Add(string.Format("Логическое устройство {0} изменило позицию в списке", node1.Text));
                        break;
                    }
        }

        /// <summary>
        /// Top-level devices are skipped here because getDevicesMoved covers them. For deeper
        /// nodes, the full chains of ancestor IDs are compared. Any difference in depth or in an ID
        /// means the node was re-parented, and the line reads older path --&gt; newer path.
        /// Otherwise only a position change among siblings is reported, labelled as folder or tag.
        /// </summary>
        private void getChannelsMoved(List<string> list, PointsTree tree1, PointsTree tree2)
        {
            for (ksNode node1 = tree1.Nodes.First; node1 != null; node1 = node1.Next)
            {
                if (node1.Level > 0)
                {
                    ksNode node2 = getNode(getID(node1), tree2);
                    if (node2 != null)
                    {
                        ksNode[] nodes1 = getParentNodes(node1);
                        ksNode[] nodes2 = getParentNodes(node2);
                        if (differs(nodes1, nodes2))
                            list.Add(string.Format("{0} --> {1}", Path.Combine(getParents(node2)), Path.Combine(getParents(node1))));
                        else
                            if (node1.Index != node2.Index)
                                list.Add(string.Format("{0} {1} изменил позицию в списке",
                                    weldeMexTree.IsFolder(node1) ? "Каталог" : "Тег", node1.Text));
                    }
                }
            }
        }

        /// <summary>
        /// Each span's position in the older list comes from IndexOf, so matching rests on how
        /// TimeSpanData compares for equality. A result of -1 means the span is new, which is
        /// reported elsewhere and skipped here.
        /// </summary>
        private void getTranslatorSpansMoved(List<string> list, ModulesTree tree1, ModulesTree tree2)
        {
            TranslatorData data, data2;
            ksNode translator2;
            int index;
            foreach (ksNode node in tree1.getTranslators())
            {
                data = (TranslatorData)node.Data;
                translator2 = getModule(data.ID, tree2);
                if (translator2 != null)
                {
                    data2 = (TranslatorData)translator2.Data;
                    for (int i = 0; i < data.timeSpans.Count; i++)
                    {
                        TimeSpanData timeSpanData = data.timeSpans[i];
                        index = data2.timeSpans.IndexOf(timeSpanData);
                        if (index != i && index != -1)
                            list.Add(string.Format("Поправка времени для {0}\\{1} изменила позицию", node.Text, timeSpanData.progID));
                    }
                }
            }
        }

        private void getRetranslatorRoutesMoved(List<string> list, ModulesTree tree1, ModulesTree tree2)
        {
            RetranslatorData data, data2;
            ksNode retranslator2;
            foreach (ksNode node in tree1.getRetranslators())
            {
                data = (RetranslatorData)node.Data;
                retranslator2 = getModule(data.ID, tree2);
                if (retranslator2 != null)
                {
                    data2 = (RetranslatorData)retranslator2.Data;
                    checkRoutesMoved(list, node, data.routes, data2.routes);
                    if (data.messageGenerator != null && data2.messageGenerator != null)
                        checkRoutesMoved(list, node, data.messageGenerator.routes, data2.messageGenerator.routes);
                }
            }
        }

        /// <summary>
        /// Archive name order inside each graphic viewer present in both versions is compared
        /// through checkArchivesMoved.
        /// </summary>
        private void getGraphicViewerArchivesMoved(List<string> list, ModulesTree tree1, ModulesTree tree2)
        {
            GraphicsViewerData data, data2;
            ksNode graphic2;
            foreach (ksNode node in tree1.getGraphicViewers())
            {
                data = (GraphicsViewerData)node.Data;
                graphic2 = getModule(data.ID, tree2);
                if (graphic2 != null)
                {
                    data2 = (GraphicsViewerData)graphic2.Data;
                    checkArchivesMoved(list, node, data.Arhives, data2.Arhives);
                }
            }
        }

        /// <summary>
        /// Mnemo viewer archives and storages are checked for order changes separately, each
        /// against the same list in the older counterpart.
        /// </summary>
        private void getMnemoViewerArchivesMoved(List<string> list, ModulesTree tree1, ModulesTree tree2)
        {
            MnemoViewerData data, data2;
            ksNode mnemo2;
            foreach (ksNode node in tree1.getMnemoViewers())
            {
                data = (MnemoViewerData)node.Data;
                mnemo2 = getModule(data.ID, tree2);
                if (mnemo2 != null)
                {
                    data2 = (MnemoViewerData)mnemo2.Data;
                    checkArchivesMoved(list, node, data.arhives, data2.arhives);
                    checkArchivesMoved(list, node, data.storages, data2.storages);
                }
            }
        }

        /// <summary>
        /// Chains come from getParentNodes: root first, ending with the node itself. [Dev1,
        /// FolderA, Tag] vs [Dev1, Tag] differ in length, 3 vs 2. [Dev1, FolderA, Tag] vs [Dev1,
        /// FolderB, Tag] differ by ID at index 1.
        /// </summary>
        private bool differs(ksNode[] nodes1, ksNode[] nodes2)
        {
            if (nodes1.Length != nodes2.Length)
                return true;
            for (int i = 0; i < nodes1.Length; i++)
                if (getID(nodes1[i]) != getID(nodes2[i]))
                    return true;
            return false;
        }

        private void checkRoutesMoved(List<string> list, ksNode retranslator, Routes routes1, Routes routes2)
        {
            for (int i1 = 0; i1 < routes1.Count; i1++)
            {
                RouteItem routeItem1 = routes1[i1];
                for (int i2 = 0; i2 < routes2.Count; i2++)
                {
                    RouteItem routeItem2 = routes2[i2];
                    if (routeItem2.ip == routeItem1.ip && routeItem2.port == routeItem1.port)
                    {
                        if (i1 != i2)
                            list.Add(string.Format("Адрес маршрутизации {0}: {1} изменил позицию",
                                moduleFullName(retranslator), routeItem1.ip));
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Positions are found by string IndexOf. Names missing from archives2 (index -1) are
        /// additions and are not reported as moves.
        /// </summary>
        private void checkArchivesMoved(List<string> list, ksNode module,
            List<string> archives1, List<string> archives2)
        {
            string archive;
            int index;
            for (int i = 0; i < archives1.Count; i++)
            {
                archive = archives1[i];
                index = archives2.IndexOf(archive);
                if (index != -1 && i != index)
                    list.Add(string.Format("Архив {0}\\{1} изменил позицию", moduleFullName(module), archive));
            }
        }

        /// <summary>
        /// Collects value changes of elements present in both versions; elements with no
        /// counterpart are skipped because the removed and added folders already cover them.
        /// </summary>
        private void checkChanged(ksNode node, ModulesConfigForm form, ModulesConfigForm prevForm)
        {
            List<string> list = new List<string>();
            getConnectionChanged(list, form._settings, prevForm._settings);
            getUsersChanged(list, form._settings, prevForm._settings);
            getFilesChanged(list, form._settings, prevForm._settings);
            getVersionCheckChanged(list, form.Tree, prevForm.Tree);
            getStoragesChanged(list, form.Tree, prevForm.Tree);
            getMnemoStoragesChanged(list, form.Tree, prevForm.Tree);
            getTranslatorsChanged(list, form.Tree, prevForm.Tree);
            getManualInputsChanged(list, form.Tree, prevForm.Tree);
            getRetranslatorsChanged(list, form.Tree, prevForm.Tree);
            getArchivatorChanged(list, form.Tree, prevForm.Tree);
            getMnemoViewerChanged(list, form.Tree, prevForm.Tree);
            getGraphicViewerChanged(list, form.Tree, prevForm.Tree);
            getMessageReceiverChanged(list, form.Tree, prevForm.Tree);
            getItemsChanged(list, form._pointsTree, prevForm._pointsTree);
            if (list.Count > 0)
            {
                ksNode folder = _tree.Add(node, 0, "ИЗМЕНЕНЫ", 0);
                add(folder, list.ToArray());
            }
        }

        /// <summary>
        /// A protocol change is reported alone. Only when the protocol is unchanged are the port
        /// and IP settings of the active protocol compared, so settings of the inactive protocol
        /// never appear. Protocol values other than TCP and UDP get no further checks.
        /// </summary>
        private void getConnectionChanged(List<string> list, Settings current, Settings prev)
        {
            if (current.protocol != prev.protocol)
                list.Add(string.Format(getTemplate4("Протокол связи с центром управления"),
                    prev.protocol, current.protocol));
            else
                switch (current.protocol)
                {
                    case Protocol.Tcp:
                        if (current.tcpPort != prev.tcpPort)
                            list.Add(string.Format(getTemplate4("Порт (TCP)"), prev.tcpPort, current.tcpPort));
                        if (current.tcpIP != prev.tcpIP)
                            list.Add(string.Format(getTemplate4("IP"), prev.tcpIP, current.tcpIP));
                        break;
                    case Protocol.Udp:
                        if (current.udpPort != prev.udpPort)
                            list.Add(string.Format(getTemplate4("Порт (UDP)"), prev.udpPort, current.udpPort));
                        if (current.controlPort != prev.controlPort)
                            list.Add(string.Format(getTemplate4("Порт (UDP) центра управления"), prev.controlPort, current.controlPort));
                        break;
                }
        }

        /// <summary>
        /// A password change is reported by user name only; neither the old nor the new password is
        /// put into the line.
        /// </summary>
        private void getUsersChanged(List<string> list, Settings current, Settings prev)
        {
            foreach (UserData userData in current.users)
                foreach(UserData prevUserData in prev.users)
                    if (prevUserData.ID == userData.ID)
                    {
                        if (prevUserData.password != userData.password)
                            list.Add(string.Format("Пароль пользователя {0}", userData.name));
                        break;
                    }
        }

        /// <summary>
        /// A different size or timestamp is reported as the file being replaced. Changes to the
        /// target directory and the comment show both the older and the newer value.
        /// </summary>
        private void getFilesChanged(List<string> list, Settings current, Settings prev)
        {
            string fileName;
            foreach (FileData fileData in current.files)
                foreach (FileData prevFileData in prev.files)
                    if (fileData.ID == prevFileData.ID)
                    {
                        fileName = Path.GetFileName(fileData.path);
                        if (fileData.size != prevFileData.size || fileData.time != prevFileData.time)
                            list.Add(string.Format("Заменен файл {0}", fileName));
                        if (fileData.dir != prevFileData.dir)
                            list.Add(string.Format("Целевой каталог файла {0} (был {1}, стал {2})",
                                fileName, prevFileData.dir, fileData.dir));
                        if (fileData.comment != prevFileData.comment)
                            list.Add(string.Format("Комментарий к файлу {0} (был {1}, стал {2})",
                                fileName, prevFileData.comment, fileData.comment));
                        break;
                    }
        }

        /// <summary>
        /// Every top-level node's Data is cast to ComputerData. The three reconfiguration flags and
        /// the check period are compared for hosts present in both versions.
        /// </summary>
        private void getVersionCheckChanged(List<string> list, ModulesTree current, ModulesTree prev)
        {
            ComputerData data;
            ksNode host;
            ComputerData prevData;
            foreach (ksNode node in current.Nodes)
            {
                data = (ComputerData)node.Data;
                host = getHost(data.ID, prev);
                if (host != null)
                {
                    prevData = (ComputerData)host.Data;
                    checkVersionCheckBool(list, node, data.configurationMode.start, prevData.configurationMode.start,
                        "Переконфигурация. Проверка при старте.");
                    checkVersionCheckBool(list, node, data.configurationMode.signal, prevData.configurationMode.signal,
                        "Переконфигурация. После изменения конфигурации.");
                    checkVersionCheckBool(list, node, data.configurationMode.periodical, prevData.configurationMode.periodical,
                        "Переконфигурация. Периодическая проверка.");
                    // Passing the host text as path makes this line read Host\label, matching the
                    // layout of the per-module lines.
                    checkItemInt(list, node.Text, "Интервал периодической проверки конфигурации.",
                        data.configurationMode.period, prevData.configurationMode.period);
                }
            }
        }


        /// <summary>
        /// The UDP and TCP ports share the same "Порт" label, so a line about a port change does
        /// not say which of the two changed.
        /// </summary>
        private void getStoragesChanged(List<string> list, ModulesTree current, ModulesTree prev)
        {
            ProjectStorageData data;
            ksNode storage;
            ProjectStorageData prevData;
            foreach (ksNode node in current.getStorages())
            {
                data = (ProjectStorageData)node.Data;
                storage = getModule(data.ID, prev);
                if (storage != null)
                {
                    prevData = (ProjectStorageData)storage.Data;
                    checkFormat(list, node, data.Format, prevData.Format, "Формат");
                    checkAccess(list, node, data.Access, prevData.Access, "Доступ к хранилищу");
                    checkProtocol(list, node, data.Protocol, prevData.Protocol, "Протокол");
                    checkPort(list, node, data.udpPort, prevData.udpPort, "Порт");
                    checkPort(list, node, data.tcpPort, prevData.tcpPort, "Порт");
                    checkString(list, node, data.dir, prevData.dir, "Каталог");
                    checkString(list, node, data.connectionString, prevData.connectionString, "Строка подключения");
                    checkString(list, node, data.dbName, prevData.dbName, "Имя базы данных");
                    checkBool(list, node, data.history, prevData.history, "Хранить историю изменений");
                }
            }
        }

        /// <summary>
        /// Same pattern for mnemo storages: the counterpart is found by ID across all hosts, then
        /// compared field by field, and modules without a counterpart are skipped.
        /// </summary>
        private void getMnemoStoragesChanged(List<string> list, ModulesTree current, ModulesTree prev)
        {
            MnemoStorageData data;
            ksNode mnemostorage;
            MnemoStorageData prevData;
            foreach (ksNode node in current.getMnemoStorages())
            {
                data = (MnemoStorageData)node.Data;
                mnemostorage = getModule(data.ID, prev);
                if (mnemostorage != null)
                {
                    prevData = (MnemoStorageData)mnemostorage.Data;
                    checkProtocol(list, node, data.Protocol, prevData.Protocol, "Протокол");
                    checkPort(list, node, data.udpPort, prevData.udpPort, "Порт");
                    checkPort(list, node, data.tcpPort, prevData.tcpPort, "Порт");
                    checkString(list, node, data.tcpIP, prevData.tcpIP, "IP");
                    checkString(list, node, data.dir, prevData.dir, "Каталог");
                    checkString(list, node, data.connectionString, prevData.connectionString, "Строка подключения");
                    checkString(list, node, data.dbName, prevData.dbName, "Имя базы данных");
                    checkBool(list, node, data.history, prevData.history, "Хранить историю изменений");
                }
            }
        }

        /// <summary>
        /// Translator polling intervals, protocol and addresses are compared field by field; time
        /// spans are paired by progID for the per-span correction value.
        /// </summary>
        private void getTranslatorsChanged(List<string> list, ModulesTree current, ModulesTree prev)
        {
            TranslatorData data;
            ksNode translator;
            TranslatorData prevData;
            foreach (ksNode node in current.getTranslators())
            {
                data = (TranslatorData)node.Data;
                translator = getModule(data.ID, prev);
                if (translator != null)
                {
                    prevData = (TranslatorData)translator.Data;
                    checkInt(list, node, data.interval, prevData.interval, "Периодичность опроса");
                    checkInt(list, node, data.oldInterval, prevData.oldInterval, "Периодичность опроса устаревших значений");
                    checkInt(list, node, data.oldAgeSpan, prevData.oldAgeSpan, "Возраст устаревших значений");
                    checkInt(list, node, data.connectionInterval, prevData.connectionInterval,
                        "Периодичность проверки соединений с OPC серверами");
                    checkProtocol(list, node, data.Protocol, prevData.Protocol, "Протокол");
                    checkPort(list, node, data.udpPort, prevData.udpPort, "Порт");
                    checkString(list, node, data.udpIP, prevData.udpIP, "IP");
                    checkPort(list, node, data.tcpPort, prevData.tcpPort, "Порт");
                    checkString(list, node, data.tcpIP, prevData.tcpIP, "IP");
                    foreach (TimeSpanData td in data.timeSpans)
                        foreach (TimeSpanData prevTd in prevData.timeSpans)
                            if (td.progID == prevTd.progID)
                            {
                                checkInt(list, node, td.timeSpan, prevTd.timeSpan,
                                    string.Format("Поправка времени для {0}", td.progID));
                                if (td.timeSpan != prevTd.timeSpan)
                                    break;
                            }
                }
            }
        }

        /// <summary>
        /// Retranslator input and output settings, client options and the message generator are
        /// compared; checkMessageGenerator also covers a generator that was added or removed.
        /// </summary>
        private void getRetranslatorsChanged(List<string> list, ModulesTree current, ModulesTree prev)
        {
            RetranslatorData data;
            ksNode retranslator;
            RetranslatorData prevData;
            foreach (ksNode node in current.getRetranslators())
            {
                data = (RetranslatorData)node.Data;
                retranslator = getModule(data.ID, prev);
                if (retranslator != null)
                {
                    prevData = (RetranslatorData)retranslator.Data;
                    checkProtocol(list, node, data.InProtocol, prevData.InProtocol, "Протокол приема данных");
                    checkBool(list, node, data.broadcastAllowed, prevData.broadcastAllowed, "Принимать широковещательные пакеты");
                    checkProtocol(list, node, data.OutProtocol, prevData.OutProtocol, "Протокол рассылки данных");
                    checkString(list, node, data.outTcpIP, prevData.outTcpIP, "IP подключения клиентов");
                    checkPort(list, node, data.outTcpPort, prevData.outTcpPort, "Порт подключения клиентов");
                    checkInt(list, node, data.maxConnections, prevData.maxConnections, "Максимальное количество подключений");
                    checkBool(list, node, data.syncClientsAllowed, prevData.syncClientsAllowed,
                        "Обслуживать синхронные запросы данных");
                    checkBool(list, node, data.asyncClientsAllowed, prevData.asyncClientsAllowed,
                        "Обслуживать асинхронные запросы данных");
                    checkBool(list, node, data.requestAllAllowed, prevData.requestAllAllowed,
                        "Ретранслировать все пакеты по запросу клиента");
                    checkPort(list, node, data.portClientIn, prevData.portClientIn, "Порт приема запросов клиентов");
                    checkInt(list, node, data.requestInterval, prevData.requestInterval, "Продолжительность работы по одному запросу");
                    checkMessageGenerator(list, node, data.messageGenerator, prevData.messageGenerator);
                }
            }
        }

        /// <summary>
        /// Archiver input protocol, ports, addresses and database settings are compared for
        /// archivers present in both versions.
        /// </summary>
        private void getArchivatorChanged(List<string> list, ModulesTree current, ModulesTree prev)
        {
            ArchivatorData data;
            ksNode archiver;
            ArchivatorData prevData;
            foreach (ksNode node in current.getArchives())
            {
                data = (ArchivatorData)node.Data;
                archiver = getModule(data.ID, prev);
                if (archiver != null)
                {
                    prevData = (ArchivatorData)archiver.Data;
                    checkProtocol(list, node, data.InProtocol, prevData.InProtocol, "Протокол получения данных");
                    checkPort(list, node, data.inUdpPort, prevData.inUdpPort, "Порт приема данных");
                    checkBool(list, node, data.broadcast, prevData.broadcast, "Принимать широковещательные пакеты");
                    checkString(list, node, data.inTcpIP, prevData.inTcpIP, "IP сервера данных");
                    checkPort(list, node, data.inTcpPort, prevData.inTcpPort, "Порт сервера данных");
                    checkString(list, node, data.connectionString, prevData.connectionString, "Строка подключения");
                    checkString(list, node, data.dbName, prevData.dbName, "Название базы данных");
                    checkString(list, node, data.dir, prevData.dir, "Каталог");
                }
            }
        }

        /// <summary>
        /// Mnemo viewer refresh, request and network settings are compared; the archive and storage
        /// lists are handled by the added and moved checks.
        /// </summary>
        private void getMnemoViewerChanged(List<string> list, ModulesTree current, ModulesTree prev)
        {
            MnemoViewerData data;
            ksNode mnemo;
            MnemoViewerData prevData;
            foreach (ksNode node in current.getMnemoViewers())
            {
                data = (MnemoViewerData)node.Data;
                mnemo = getModule(data.ID, prev);
                if (mnemo != null)
                {
                    prevData = (MnemoViewerData)mnemo.Data;
                    checkInt(list, node, data.refreshInterval, prevData.refreshInterval, "Период обновления мнемосхем");
                    checkBool(list, node, data.sync, prevData.sync, "Синхронный запрос при открытии мнемосхемы");
                    checkBool(list, node, data.async, prevData.async, "Асинхронно запрашивать данные");
                    checkInt(list, node, data.asyncInterval, prevData.asyncInterval, "Интервал асинхронных данных");
                    checkInt(list, node, data.asyncRepeat, prevData.asyncRepeat, "Интервал повторных асинхронных запросов");
                    checkBool(list, node, data.request, prevData.request, "Запрашивать ретрансляцию всех пакетов");
                    checkInt(list, node, data.requestRepeat, prevData.requestRepeat, "Интервал повторных запросов ретрансляции");
                    checkProtocol(list, node, data.Protocol, prevData.Protocol, "Протокол приема данных");
                    checkPort(list, node, data.udpPort, prevData.udpPort, "Порт приема данных");
                    checkBool(list, node, data.broadcast, prevData.broadcast, "Принимать широковещательные пакеты");
                    checkPort(list, node, data.serverRequestsPort, prevData.serverRequestsPort, "Порт сервера для приема запросов");
                    checkString(list, node, data.serverRequestsIP, prevData.serverRequestsIP, "Имя (IP) сервера");
                    checkString(list, node, data.tcpIP, prevData.tcpIP, "IP сервера данных");
                    checkPort(list, node, data.tcpPort, prevData.tcpPort, "Порт сервера данных");
                }
            }
        }

        /// <summary>
        /// The only compared value for a graphic viewer is whether hidden tags are shown.
        /// </summary>
        private void getGraphicViewerChanged(List<string> list, ModulesTree current, ModulesTree prev)
        {
            GraphicsViewerData data;
            ksNode graphic;
            GraphicsViewerData prevData;
            foreach (ksNode node in current.getGraphicViewers())
            {
                data = (GraphicsViewerData)node.Data;
                graphic = getModule(data.ID, prev);
                if (graphic != null)
                {
                    prevData = (GraphicsViewerData)graphic.Data;
                    checkBool(list, node, data.showHidden, prevData.showHidden, "Показывать скрытые теги");
                }
            }
        }

        /// <summary>
        /// Message receiver network and request settings are compared first; the per-archive
        /// details follow only under the condition below.
        /// </summary>
        private void getMessageReceiverChanged(List<string> list, ModulesTree current, ModulesTree prev)
        {
            MessageReceiverData data;
            ksNode messReceiver;
            MessageReceiverData prevData;
            foreach (ksNode node in current.getMessageReceivers())
            {
                data = (MessageReceiverData)node.Data;
                messReceiver = getModule(data.ID, prev);
                if (messReceiver != null)
                {
                    prevData = (MessageReceiverData)messReceiver.Data;
                    checkProtocol(list, node, data.Protocol, prevData.Protocol, "Протокол");
                    checkPort(list, node, data.udpPort, prevData.udpPort, "Порт приема данных");
                    checkBool(list, node, data.broadcast, prevData.broadcast, "Принимать широковещательные пакеты");
                    checkString(list, node, data.serverIP, prevData.serverIP, "Имя (или IP) сервера сообщений");
                    checkPort(list, node, data.serverPort, prevData.serverPort, "Порт сервера на прием запросов");
                    checkString(list, node, data.tcpIP, prevData.tcpIP, "IP сервера сообщений");
                    checkPort(list, node, data.tcpPort, prevData.tcpPort, "Порт сервера сообщений");
                    checkInt(list, node, data.maxLines, prevData.maxLines, "Максимальное количество строк");
                    checkBool(list, node, data.asyncClient, prevData.asyncClient, "Запрашивать данные у сервера сообщений");
                    checkInt(list, node, data.repeatRequest, prevData.repeatRequest, "Интервал запросов");
                    // Archive details are compared only when the current protocol is UDP; archive
                    // items are paired by archive name.
                    if (data.Protocol == Protocol.Udp)
                        foreach (MessageReceiverData.ArchiveItem item1 in data.archives)
                            foreach (MessageReceiverData.ArchiveItem item2 in prevData.archives)
                                if (item1.archive == item2.archive)
                                    checkMessageReceiverArchive(list, node, item1, item2);
                }
            }
        }

        /// <summary>
        /// Manual input modules are compared on protocol and on the UDP and TCP addresses and
        /// ports.
        /// </summary>
        private void getManualInputsChanged(List<string> list, ModulesTree current, ModulesTree prev)
        {
            ManualInputData data;
            ksNode manualInput;
            ManualInputData prevData;
            foreach (ksNode node in current.getManualInputs())
            {
                data = (ManualInputData)node.Data;
                manualInput = getModule(data.ID, prev);
                if (manualInput != null)
                {

                    prevData = (ManualInputData)manualInput.Data;
                    checkProtocol(list, node, data.Protocol, prevData.Protocol, "Протокол передачи данных");
                    checkString(list, node, data.udpIP, prevData.udpIP, "Адрес передачи данных (IP или имя компьютера)");
                    checkPort(list, node, data.udpPort, prevData.udpPort, "Порт передачи данных");
                    checkString(list, node, data.tcpIP, prevData.tcpIP, "IP подключения клиентов");
                    checkPort(list, node, data.tcpPort, prevData.tcpPort, "Порт подключения клиентов");
                }
            }
        }

        /// <summary>
        /// Only tag nodes are compared; devices and folders are passed over, although the walk
        /// through Next still visits them.
        /// </summary>
        private void getItemsChanged(List<string> list, PointsTree current, PointsTree prev)
        {
            for (ksNode node = current.Nodes.First; node != null; node = node.Next)
                if (weldeMexTree.IsTag(node))
                    checkItem(list, node, prev);
        }

        /// <summary>
        /// Host-level flag change as Host\label with "+" or "-" for the older and newer states.
        /// </summary>
        private void checkVersionCheckBool(List<string> list, ksNode host, bool current, bool prev, string name)
        {
            if (current != prev)
                list.Add(string.Format(getTemplate2(name), host.Text, getBool(prev), getBool(current)));
        }

        /// <summary>
        /// Enum values are formatted with their default ToString, with the older value first.
        /// </summary>
        private void checkFormat(List<string> list, ksNode module, ArchiveFormat format,
            ArchiveFormat prevFormat, string name)
        {
            if (format != prevFormat)
                list.Add(string.Format(getTemplate(name, module), prevFormat, format));
        }

        /// <summary>
        /// Access values are turned into text through ProjectStorageData.AccessToString before
        /// formatting.
        /// </summary>
        private void checkAccess(List<string> list, ksNode module, ArchiveAccess access,
            ArchiveAccess prevAccess, string name)
        {
            if (access != prevAccess)
                list.Add(string.Format(getTemplate(name, module), ProjectStorageData.AccessToString(prevAccess),
                    ProjectStorageData.AccessToString(access)));
        }

        private void checkProtocol(List<string> list, ksNode module, Protocol protocol,
            Protocol prevProtocol, string name)
        {
            if (protocol != prevProtocol)
                list.Add(string.Format(getTemplate(name, module), prevProtocol, protocol));
        }

        private void checkPort(List<string> list, ksNode module, ushort port,
            ushort prevPort, string name)
        {
            if (port != prevPort)
                list.Add(string.Format(getTemplate(name, module), prevPort, port));
        }

        /// <summary>
        /// String comparison is ordinal through !=, so a change from null to an empty string also
        /// counts as a change.
        /// </summary>
        private void checkString(List<string> list, ksNode module, string current, string prev, string name)
        {
            if (current != prev)
                list.Add(string.Format(getTemplate(name, module), prev, current));
        }

        private void checkBool(List<string> list, ksNode module, bool current, bool prev, string name)
        {
            if (current != prev)
                list.Add(string.Format(getTemplate(name, module), getBool(prev), getBool(current)));
        }

        private void checkInt(List<string> list, ksNode module, int current, int prev, string name)
        {
            if (current != prev)
                list.Add(string.Format(getTemplate(name, module), prev, current));
        }

        /// <summary>
        /// Both generators present: the device number, tag number and route ports are compared.
        /// Exactly one present: a single line says the generator was removed when current is null,
        /// or added when it is set. Both null: nothing is reported.
        /// </summary>
        private void checkMessageGenerator(List<string> list, ksNode module,
            MessageGeneratorConfig current, MessageGeneratorConfig prev)
        {
            if (current != null && prev != null)
            {
                checkInt(list, module, current.deviceID,
                    prev.deviceID, "Генератор сообщений. Номер логического устройства.");
                checkPort(list, module, current.itemID,
                    prev.itemID, "Генератор сообщений. Номер тега.");
                checkRoutes(list, module, current.routes, prev.routes, "Генератор сообщений. ");
            }
            else if (current != null || prev != null)
                list.Add(string.Format("{0}\\{1}\r\n{2} генератор сообщений",
                    module.Parent.Text, module.Text, current == null ? "Удален" : "Добавлен"));
        }

        private void checkRoutes(List<string> list, ksNode module, Routes current, Routes prev, string name)
        {
            foreach (RouteItem route in current)
                foreach (RouteItem prevRoute in prev)
                    if (route.ip == prevRoute.ip && route.port == prevRoute.port)
                    {
                        checkPort(list, module, route.port, prevRoute.port,
                            name + string.Format("Таблица марштуризации. Порт для адреса {0}.", route.ip));
                        break;
                    }
        }

        /// <summary>
        /// The tag's counterpart is searched by ID across the whole older points tree, so a tag
        /// that moved to another folder is still compared. Path is the newer full path.
        /// </summary>
        private void checkItem(List<string> list, ksNode node, ksTree tree)
        {
            ItemData data = (ItemData)node.Data;
            ksNode prev = getNode(data.ID, tree);
            if (prev != null)
            {
                ItemData prevData = (ItemData)prev.Data;
                string path = Path.Combine(getParents(node));
                // Set when the type, ProgID or ItemID changed.
                bool importantChange = false;
                if (data.imageIndex != prevData.imageIndex)
                {
                    importantChange = true;
                    // The displayed type names come from ItemData.getType on the id field, while
                    // the trigger is a difference in imageIndex.
                    list.Add(string.Format(getTemplate2("Тип"), path, ItemData.getType(prevData.id), ItemData.getType(data.id)));
                }
                if (data.progID != prevData.progID)
                {
                    importantChange = true;
                    list.Add(string.Format(getTemplate2("ProgID"), path, prevData.progID, data.progID));
                }
                if (data.itemID != prevData.itemID)
                {
                    importantChange = true;
                    list.Add(string.Format(getTemplate2("ItemID"), path, prevData.itemID, data.itemID));
                }
                // After a type, ProgID or ItemID change, the remaining settings are not compared,
                // and only those one to three lines appear for the tag.
                if (importantChange)
                    return;
                if (data.uom != prevData.uom)
                    list.Add(string.Format(getTemplate2("Единица измерения"), path, prevData.uom, data.uom));
                if (data.isHidden != prevData.isHidden)
                    list.Add(string.Format(getTemplate2("Скрытый"), path, getBool(prevData.isHidden), getBool(data.isHidden)));
                if (data.id != prevData.id)
                    list.Add(string.Format(getTemplate2("ID"), path, prevData.id, data.id));
                // Both calculation infos present: compare them field by field. Exactly one
                // present: report the calculated flag as "+" or "-". Both null: the else-if
                // compares equal and nothing is added.
                if (data.calcInfo != null && prevData.calcInfo != null)
                    checkCalcInfo(list, path, data.calcInfo, prevData.calcInfo);
                else if (data.calcInfo != prevData.calcInfo)
                    list.Add(string.Format(getTemplate2("Расчетный тег"), path, getBool(prevData.calcInfo != null), getBool(data.calcInfo != null)));
                // Numeric and date ranges are compared only for the tag's own subtype; prevData is
                // cast to that same subtype.
                IntItemData intItemData = data as IntItemData;
                if (intItemData != null)
                    checkIntItem(list, path, intItemData, (IntItemData)prevData);
                FloatItemData floatItemData = data as FloatItemData;
                if (floatItemData != null)
                    checkFloatItem(list, path, floatItemData, (FloatItemData)prevData);
                DateTimeItemData dateTimeItemData = data as DateTimeItemData;
                if (dateTimeItemData != null)
                    checkDateTimeItem(list, path, dateTimeItemData, (DateTimeItemData)prevData);
            }
        }

        /// <summary>
        /// Calculation details are compared field by field; boolean fields are shown as "+" or "-",
        /// other values through their default formatting.
        /// </summary>
        private void checkCalcInfo(List<string> list, string path, CalcInfo info, CalcInfo prev)
        {
            if (info.AssemblyName != prev.AssemblyName)
                list.Add(string.Format(getTemplate2("AssemblyName"), path, prev.AssemblyName, info.AssemblyName));
            if (info.NamespaceName != prev.NamespaceName)
                list.Add(string.Format(getTemplate2("NamespaceName"), path, prev.NamespaceName, info.NamespaceName));
            if (info.ClassName != prev.ClassName)
                list.Add(string.Format(getTemplate2("ClassName"), path, prev.ClassName, info.ClassName));
            if (info.aperture != prev.aperture)
                list.Add(string.Format(getTemplate2("Апертура"), path, prev.aperture, info.aperture));
            if (info.aperturePercent != prev.aperturePercent)
                list.Add(string.Format(getTemplate2("Апертура в процентах"), path, getBool(prev.aperturePercent),
                    getBool(info.aperturePercent)));
            if (info.calcInterval != prev.calcInterval)
                list.Add(string.Format(getTemplate2("Периодичность расчета"), path, prev.calcInterval, info.calcInterval));
            if (info.transmitInterval != prev.transmitInterval)
                list.Add(string.Format(getTemplate2("Максимальный интервал транслирования"), path, prev.transmitInterval,
                    info.transmitInterval));
            if (info.disabled != prev.disabled)
                list.Add(string.Format(getTemplate2("Отключен"), path, getBool(prev.disabled), getBool(info.disabled)));
        }

        /// <summary>
        /// Integer tag range and alarm/warning setpoints; each differing one gets its own
        /// Path\label line.
        /// </summary>
        private void checkIntItem(List<string> list, string path, IntItemData item, IntItemData prev)
        {
            checkItemInt(list, path, "Минимум", item.min, prev.min);
            checkItemInt(list, path, "Максимум", item.max, prev.max);
            checkItemInt(list, path, "Нижняя аварийная уставка", item.bottomAvar, prev.bottomAvar);
            checkItemInt(list, path, "Нижняя предупредительная уставка", item.bottomPred, prev.bottomPred);
            checkItemInt(list, path, "Верхняя предупредительная уставка", item.topPred, prev.topPred);
            checkItemInt(list, path, "Верхняя аварийная уставка", item.topAvar, prev.topAvar);
        }

        /// <summary>
        /// Float tags add display format and aperture to the range and setpoint checks; doubles are
        /// compared with exact equality.
        /// </summary>
        private void checkFloatItem(List<string> list, string path, FloatItemData item, FloatItemData prev)
        {
            checkItemFloat(list, path, "Минимум", item.min, prev.min);
            checkItemFloat(list, path, "Максимум", item.max, prev.max);
            checkItemFloat(list, path, "Нижняя аварийная уставка", item.bottomAvar, prev.bottomAvar);
            checkItemFloat(list, path, "Нижняя предупредительная уставка", item.bottomPred, prev.bottomPred);
            checkItemFloat(list, path, "Верхняя предупредительная уставка", item.topPred, prev.topPred);
            checkItemFloat(list, path, "Верхняя аварийная уставка", item.topAvar, prev.topAvar);
            if (item.format != prev.format)
                list.Add(string.Format(getTemplate2("Формат"), path, prev.format, item.format));
            checkItemFloat(list, path, "Апертура", item.aperture, prev.aperture);
            if (item.aperturePercent != prev.aperturePercent)
                list.Add(string.Format(getTemplate2("Апертура в процентах"), path, getBool(prev.aperturePercent),
                    getBool(item.aperturePercent)));
        }

        /// <summary>
        /// Date-time tags use the same six limits as the numeric types, formatted with DateTime's
        /// default text.
        /// </summary>
        private void checkDateTimeItem(List<string> list, string path, DateTimeItemData item, DateTimeItemData prev)
        {
            checkItemDateTime(list, path, "Минимум", item.min, prev.min);
            checkItemDateTime(list, path, "Максимум", item.max, prev.max);
            checkItemDateTime(list, path, "Нижняя аварийная уставка", item.bottomAvar, prev.bottomAvar);
            checkItemDateTime(list, path, "Нижняя предупредительная уставка", item.bottomPred, prev.bottomPred);
            checkItemDateTime(list, path, "Верхняя предупредительная уставка", item.topPred, prev.topPred);
            checkItemDateTime(list, path, "Верхняя аварийная уставка", item.topAvar, prev.topAvar);
        }

        /// <summary>
        /// Lines read host\module\archive\field, followed by the older and newer values; item2 is
        /// the older archive item.
        /// </summary>
        private void checkMessageReceiverArchive(List<string> list, ksNode node,
            MessageReceiverData.ArchiveItem item1, MessageReceiverData.ArchiveItem item2)
        {
            if (item1.device != item2.device)
                list.Add(string.Format(getTemplate(string.Format("{0}\\Номер устройства", item1.archive), node), item2.device, item1.device));
            if (item1.id != item2.id)
                list.Add(string.Format(getTemplate(string.Format("{0}\\Номер тега", item1.archive), node), item2.id, item1.id));
            if (item1.interval != item2.interval)
                list.Add(string.Format(getTemplate(string.Format("{0}\\Интервал", item1.archive), node), item2.interval, item1.interval));
        }

        /// <summary>
        /// Builds a format string with the module path already embedded: {0} takes the older value
        /// and {1} the newer. A port change gives Host\Module\Порт, then "было: 5000" and "стало:
        /// 5001" on separate lines.
        /// </summary>
        private string getTemplate(string name, ksNode node)
        {
            return moduleFullName(node) + '\\' + name + "\r\nбыло: {0}\r\nстало: {1}";
        }

        /// <summary>
        /// Variant for tag and host lines: {0} is the path, {1} the older value and {2} the newer.
        /// </summary>
        private string getTemplate2(string name)
        {
            return "{0}\\" + name + "\r\nбыло: {1}\r\nстало: {2}";
        }

        /// <summary>
        /// Variant with no path prefix, used for project-wide connection settings.
        /// </summary>
        private string getTemplate4(string name)
        {
            return name + "\r\nбыло: {0}\r\nстало: {1}";
        }

        /// <summary>
        /// Compact rendering used in every boolean change line.
        /// </summary>
        private string getBool(bool value)
        {
            return value ? "+" : "-";
        }

        /// <summary>
        /// Shared by integer tag limits and the host check period; the path is supplied by the
        /// caller.
        /// </summary>
        private void checkItemInt(List<string> list, string path, string name, int value, int prev)
        {
            if (value != prev)
                list.Add(string.Format(getTemplate2(name), path, prev, value));
        }

        private void checkItemFloat(List<string> list, string path, string name, double value, double prev)
        {
            if (value != prev)
                list.Add(string.Format(getTemplate2(name), path, prev, value));
        }

        private void checkItemDateTime(List<string> list, string path, string name, DateTime value, DateTime prev)
        {
            if (value != prev)
                list.Add(string.Format(getTemplate2(name), path, prev, value));
        }

        /// <summary>
        /// Compares the per-tag archiving settings for each archive of the newer version. Archives
        /// are paired with the older version by their display text. For each tag, the settings are
        /// compared with the older tag's settings for that archive, or with the default when either
        /// side is missing. Folders are created only when something differs: Архивирование, then
        /// the archive name, then the tag path. A version with no archives gets nothing.
        /// </summary>
        private void checkArchive(ksNode historyNode, ModulesConfigForm form, ModulesConfigForm prevForm)
        {
            ksNode[] archives = form.Tree.getArchives();
            if (archives.Length == 0)
                return;
            ksNode archiveFolder = null;
            ksNode[] prevArchives = prevForm.Tree.getArchives();
            List<string> list = new List<string>();
            int index;
            ksNode archive;
            for (int i = 0; i < archives.Length; i++)
            {
                index = -1;
                archive = null;
                // The older index stays -1 when no archive of the older version has the same text,
                // and checkNode then falls back to the default baseline.
                for (int j = 0; j < prevArchives.Length; j++)
                    if (archives[i].Text == prevArchives[j].Text)
                    {
                        index = j;
                        break;
                    }
                // Every points-tree node reached through Next is checked, including devices and
                // folders.
                for (ksNode node = form._pointsTree.Nodes.First; node != null; node = node.Next)
                {
                    checkNode(list, node, prevForm._pointsTree, i, index);
                    // The folders are created lazily, so an archive with no changes leaves no
                    // empty folder behind.
                    if (list.Count > 0)
                    {
                        if (archiveFolder == null)
                            archiveFolder = _tree.Add(historyNode, 0, "Архивирование", 0);
                        if (archive == null)
                            archive = _tree.Add(archiveFolder, 0, archives[i].Text, 0);
                        ksNode folder = _tree.Add(archive, 0, Path.Combine(getParents(node)), 0);
                        add(folder, list.ToArray());
                        // Clearing after each node keeps one node's lines out of the next node's
                        // folder.
                        list.Clear();
                    }
                }
            }
        }

        /// <summary>
        /// i is the archive position in the newer version and j in the older one, or -1. arhivInfo
        /// is indexed by those positions, which assumes it runs parallel to getArchives order.
        /// Logical devices are looked up only among top-level nodes; other nodes across the whole
        /// tree.
        /// </summary>
        private void checkNode(List<string> list, ksNode node, ksTree tree, int i, int j)
        {
            ArchiveInfoNodeData data = (ArchiveInfoNodeData)node.Data;
            ksNode prevNode = null;
            if (weldeMexTree.IsLogicDevice(node))
                prevNode = getNode(data.ID, tree.Nodes);
            else prevNode = getNode(data.ID, tree);
            // Starting from the shared default means a new tag or a new archive lists every
            // setting that differs from the defaults.
            ArchiveInfo prevArchivInfo = _archivInfo;
            if (prevNode != null && j != -1)
                prevArchivInfo = ((ArchiveInfoNodeData)prevNode.Data).arhivInfo[j];
            checkArchiveInfo(list, Path.Combine(getParents(node)), data.arhivInfo[i], prevArchivInfo);
        }

        /// <summary>
        /// Lines carry only the label and the two values, because the archive name and tag path are
        /// already given by the folders above them.
        /// </summary>
        private void checkArchiveInfo(List<string> list, string path, ArchiveInfo info, ArchiveInfo prev)
        {
            checkArchiveBool(list,"Да/Нет", info.doArhiv, prev.doArhiv);
            checkArchiveBool(list, "Вкл.", info.conditionIsOn, prev.conditionIsOn);
            checkTime(list, "Время начала", info.startTime, prev.startTime);
            checkTime(list,"Время конца", info.finishTime, prev.finishTime);
            checkFloat(list, "Апертура", info.aperture, prev.aperture);
            checkArchiveBool(list, "В процентах", info.aperturePercent, prev.aperturePercent);
            checkInt(list, "Не реже", info.freq, prev.freq);
            checkString(list, "В таблицу (файл)", info.table, prev.table);
            checkString(list, "Примечание", info.prim, prev.prim);
            checkString(list, "Сборка", info.AssemblyName, prev.AssemblyName);
            checkString(list, "Namespace", info.NamespaceName, prev.NamespaceName);
            checkString(list, "ClassName", info.ClassName, prev.ClassName);
        }

        /// <summary>
        /// Archive flags shown as "+" or "-", older value first.
        /// </summary>
        private void checkArchiveBool(List<string> list, string path, bool current, bool prev)
        {
            if (current != prev)
                list.Add(string.Format(getTemplate3(path), getBool(prev), getBool(current)));
        }

        /// <summary>
        /// Times are formatted with DateTime's default text.
        /// </summary>
        private void checkTime(List<string> list, string path, DateTime current, DateTime prev)
        {
            if (current != prev)
                list.Add(string.Format(getTemplate3(path), prev.ToString(), current.ToString()));
        }

        private void checkFloat(List<string> list, string path, double current, double prev)
        {
            if (current != prev)
                list.Add(string.Format(getTemplate3(path), prev, current));
        }

        private void checkInt(List<string> list, string path, int current, int prev)
        {
            if (current != prev)
                list.Add(string.Format(getTemplate3(path), prev, current));
        }

        private void checkString(List<string> list, string path, string current, string prev)
        {
            if (current != prev)
                list.Add(string.Format(getTemplate3(path), prev, current));
        }

        /// <summary>
        /// Compares comments (prim) of hosts, modules and module sub-nodes in the host tree, then
        /// of devices and all their descendants in the points tree. Only elements whose counterpart
        /// is found by ID are compared; the folder appears only when a comment changed.
        /// </summary>
        private void checkComments(ksNode node, ModulesConfigForm form, ModulesConfigForm prevForm)
        {
            List<string> list = new List<string>();
            ksNode host2;
            ksNode module;
            ksNode item2;
            foreach (ksNode node1 in form.Tree.Nodes)
            {
                NodeData data1 = (NodeData)node1.Data;
                host2 =  getHost(data1.ID, prevForm.Tree);
                if (host2 != null)
                    checkComment(list, node1.Text, data1.prim, host2);
                foreach (ksNode node2 in node1.Children)
                {
                    NodeData data2 = (NodeData)node2.Data;
                    module = getModule(data2.ID, prevForm.Tree);
                    if (module != null)
                    {
                        checkComment(list, Path.Combine(getParents(node2)), data2.prim, module);
                        checkChildrenComment(list, node2, module);
                    }
                }
            }
            // Devices are matched among top-level nodes only; their children are searched
            // recursively across the whole older tree.
            foreach (ksNode node1 in form._pointsTree.Nodes)
            {
                NodeData data1 = (NodeData)node1.Data;
                item2 = getNode(data1.ID, prevForm._pointsTree.Nodes);
                if (item2 != null)
                    checkComment(list, node1.Text, data1.prim, item2);
                checkComment(list, node1.Children, prevForm._pointsTree);
            }
            if (list.Count > 0)
            {
                ksNode folder = _tree.Add(node, 0, "Комментарии", 0);
                add(folder, list.ToArray());
            }
        }

        /// <summary>
        /// The comment of the older node is read from its NodeData; the line is path, then the
        /// older comment, then the newer one.
        /// </summary>
        private void checkComment(List<string> list, string path, string current, ksNode prev)
        {
            string prevCurrent = ((NodeData)prev.Data).prim;
            if (current != prevCurrent)
                list.Add(string.Format(getTemplate3(path), prevCurrent, current));
        }

        /// <summary>
        /// Module sub-nodes carry their comment as a string in Data. The fixed children come first
        /// and are paired by index. Variable children for time spans, archives and storages sit at
        /// the end and are paired by matching key. count starts as the number of all children and
        /// is reduced to the number of fixed ones.
        /// </summary>
        private void checkChildrenComment(List<string> list, ksNode node, ksNode node2)
        {
            int count = node.Children.Count;
            if (weldeMexTree.IsTranslator(node))
            {
                TranslatorData data = (TranslatorData)node.Data;
                TranslatorData data2 = (TranslatorData)node2.Data;
                // Example: 5 children with 2 time spans gives count 3. Span i is child 3+i on this
                // side and 3+j on the older side, where j is found by progID.
                count -= data.timeSpans.Count;
                for (int i = 0; i < data.timeSpans.Count; i++)
                    for (int j = 0; j < data2.timeSpans.Count; j++)
                        if (data.timeSpans[i].progID == data2.timeSpans[j].progID)
                        {
                            checkComment(list, node.Children[count + i], node2.Children[count + j]);
                            break;
                        }
            }
            else if (weldeMexTree.IsRetranslator(node))
            {
                // The first two children of a retranslator hold nested sub-nodes, so each is
                // recursed into and its own children are compared by index. Routes are handled
                // separately, because their order follows the route lists.
                checkChildrenComment(list, node.FirstChild, node2.FirstChild);
                checkChildrenComment(list, node.Children[1], node2.Children[1]);
                checkRetranslatorRoutes(list, node, node2);
                checkMessageGeneratorRoutes(list, node, node2);
            }
            else if (weldeMexTree.IsGraphicViewer(node))
            {
                GraphicsViewerData data = (GraphicsViewerData)node.Data;
                GraphicsViewerData data2 = (GraphicsViewerData)node2.Data;
                count -= data.Arhives.Count;
                for (int i = 0; i < data.Arhives.Count; i++)
                    for (int j = 0; j < data2.Arhives.Count; j++)
                        if (data.Arhives[i] == data2.Arhives[j])
                            checkComment(list, node.Children[count + i], node2.Children[count + j]);
            }
            else if (weldeMexTree.IsMnemoViewer(node))
            {
                MnemoViewerData data = (MnemoViewerData)node.Data;
                MnemoViewerData data2 = (MnemoViewerData)node2.Data;
                // Archive children come first, then storage children. count1 and count2 offset the
                // storages on each side separately, because the two versions can hold different
                // numbers of archives.
                count -= data.storages.Count + data.arhives.Count;
                int count1 = data.arhives.Count;
                int count2 = data2.arhives.Count;
                for(int i = 0; i < count1; i++)
                    for(int j = 0; j < count2; j++)
                        if (data.arhives[i] == data2.arhives[j])
                            checkComment(list, node.Children[count + i], node2.Children[count + j]);
                for(int i = 0; i < data.storages.Count; i++)
                    for(int j = 0; j < data2.storages.Count; j++)
                        if (data.storages[i] == data2.storages[j])
                            checkComment(list, node.Children[count + i + count1], node2.Children[count + j + count2]);
            }
            else if (weldeMexTree.IsMessageReceiver(node))
            {
                MessageReceiverData data = (MessageReceiverData)node.Data;
                MessageReceiverData data2 = (MessageReceiverData)node2.Data;
                // Archive children of a message receiver are left out of the index pairing, so
                // their comments are not compared.
                count -= data.archives.Count;
            }
            // Fixed children are paired by position; this assumes both versions have the same
            // fixed layout for the module type.
            for (int i = 0; i < count; i++)
                checkComment(list, node.Children[i], node2.Children[i]);
        }

        /// <summary>
        /// Routing-address children live under the second child's second child; their order matches
        /// data.routes.
        /// </summary>
        private void checkRetranslatorRoutes(List<string> list, ksNode retranslator, ksNode retranslator2)
        {
            RetranslatorData data = (RetranslatorData)retranslator.Data;
            RetranslatorData data2 = (RetranslatorData)retranslator2.Data;
            checkRoutes(list, data.routes, data2.routes, retranslator.Children[1].Children[1], retranslator2.Children[1].Children[1]);
        }

        /// <summary>
        /// Message generator route children live under the last child's last child; they are
        /// compared only when both versions have a generator.
        /// </summary>
        private void checkMessageGeneratorRoutes(List<string> list, ksNode retranslator, ksNode retranslator2)
        {
            RetranslatorData data = (RetranslatorData)retranslator.Data;
            RetranslatorData data2 = (RetranslatorData)retranslator2.Data;
            if (data.messageGenerator != null && data2.messageGenerator != null)
                checkRoutes(list, data.messageGenerator.routes, data2.messageGenerator.routes,
                    retranslator.LastChild.LastChild, retranslator2.LastChild.LastChild);
        }

        /// <summary>
        /// Route child i corresponds to routes[i]. Children are paired whenever the ip and port of
        /// the two routes match, whatever their positions.
        /// </summary>
        private void checkRoutes(List<string> list, Routes routes, Routes routes2, ksNode node, ksNode node2)
        {
            for (int i = 0; i < routes.Count; i++)
                for (int j = 0; j < routes2.Count; j++)
                    if (routes[i].ip == routes2[j].ip && routes[i].port == routes2[j].port)
                        checkComment(list, node.Children[i], node2.Children[j]);
        }

        /// <summary>
        /// Recurses over every descendant of nodes. Each node is looked up by ID anywhere in the
        /// older tree and reported with its full newer path.
        /// </summary>
        private void checkComment(List<string> list, ksNodes nodes, ksTree tree)
        {
            NodeData data;
            ksNode another;
            foreach (ksNode node in nodes)
            {
                data = (NodeData)node.Data;
                another = getNode(data.ID, tree);
                if (another != null)
                    checkComment(list, Path.Combine(getParents(node)), data.prim, another);
                if (node.HasChildren)
                    checkComment(list, node.Children, tree);
            }
        }

        /// <summary>
        /// Data of these sub-nodes is the comment string itself; the path comes from the newer node
        /// and the older comment is shown first.
        /// </summary>
        private void checkComment(List<string> list, ksNode node1, ksNode node2)
        {
            string comment1 = (string)node1.Data;
            string comment2 = (string)node2.Data;
            if (comment1 != comment2)
                list.Add(string.Format(getTemplate3(Path.Combine(getParents(node1))), comment2, comment1));
        }

        private void checkMnemoViewerArchiveComment(List<string> list, ksNode node1, ksNode node2, string archive)
        {
            string comment1 = (string)node1.Data;
            string comment2 = (string)node2.Data;
            if (comment1 != comment2)
            {
                string path = Path.Combine(Path.Combine(getParents(node1.Parent)), archive);
                list.Add(string.Format(getTemplate3(path), comment2, comment1));
            }
        }

        /// <summary>
        /// Path-only template used by archive settings and comments: {0} is the older value and {1}
        /// the newer one.
        /// </summary>
        private string getTemplate3(string path)
        {
            return path + "\r\nбыло: {0}\r\nстало: {1}";
        }

        /// <summary>
        /// Searches only the given collection, not its descendants; it returns the first node with
        /// the ID, or null.
        /// </summary>
        private ksNode getNode(ulong ID, ksNodes nodes)
        {
            foreach (ksNode node in nodes)
                if (getID(node) == ID)
                    return node;
            return null;
        }

        /// <summary>
        /// Hosts are the top-level nodes of the module tree.
        /// </summary>
        private ksNode getHost(ulong ID, ksTree tree)
        {
            return getNode(ID, tree.Nodes);
        }

        /// <summary>
        /// Modules are exactly one level below hosts, so this finds a module with the ID under any
        /// host.
        /// </summary>
        private ksNode getModule(ulong ID, ksTree tree)
        {
            foreach (ksNode node in tree.Nodes)
                foreach (ksNode node2 in node.Children)
                    if (getID(node2) == ID)
                        return node2;
            return null;
        }

        /// <summary>
        /// Searches every node reached from First through Next, so nested folders and tags are
        /// found too.
        /// </summary>
        private ksNode getNode(ulong ID, ksTree tree)
        {
            for (ksNode node = tree.Nodes.First; node != null; node = node.Next)
                if (getID(node) == ID)
                    return node;
            return null;
        }

        /// <summary>
        /// All ID matching in this form goes through weldeMexTree.getID, so every node type is
        /// compared the same way.
        /// </summary>
        private ulong getID(ksNode node)
        {
            return weldeMexTree.getID(node);
        }

        /// <summary>
        /// Texts from the root down to node, inclusive; Path.Combine over the result gives the
        /// backslash-joined path used in the lines, for example [Dev, Folder, Tag] becomes
        /// Dev\Folder\Tag.
        /// </summary>
        public string[] getParents(ksNode node)
        {
            List<string> list = new List<string>();
            for (ksNode parentNode = node; parentNode != null; parentNode = parentNode.Parent)
                list.Insert(0, parentNode.Text);
            return list.ToArray();
        }

        /// <summary>
        /// Same walk, collecting nodes instead of texts, so differs can compare ancestor IDs root
        /// first.
        /// </summary>
        public ksNode[] getParentNodes(ksNode node)
        {
            List<ksNode> list = new List<ksNode>();
            for (ksNode parentNode = node; parentNode != null; parentNode = parentNode.Parent)
                list.Insert(0, parentNode);
            return list.ToArray();
        }
        #endregion

        #region Инициализация
        /// <summary>
        /// Width 0 gives a one-pixel pen. The tree is built in code and docked into panel1 behind
        /// the toolbar. Its state images come from imageList1, and an extra dark-blue style with
        /// more vertical indent is added.
        /// </summary>
        private void init()
        {
            _pen = new Pen(Color.Silver, 0);
            _pen.DashStyle = DashStyle.Dot;
            _tree = new KS.ksTree();
            _tree.Parent = panel1;
            _tree.Dock = DockStyle.Fill;
            _tree.BringToFront();
            _tree.DefaultStyle.StateImages = imageList1;
            _tree.DrawHorzLines = false;
            NodeStyle style = new NodeStyle();
            style.FontColor = Color.DarkBlue;
            style.VerticalIndent += 4;

            _tree.Styles.Add(style);
            _tree.NodeDraw += tree_NodeDraw;
            // Expanding a childless top-level node runs the diff under WaitForm. The folders it
            // adds make the next expansion skip this branch, so each diff is computed at most once
            // per load.
            _tree.PreExpand += delegate (object sender, NodePreExpandEventArgs e)
            {
                ksNode node = e.Node;
                if (node.Level == 0 && node.Children.Count == 0)
                    WaitForm.Run(delegate() { getDifference(node); });
            };
            // Any change in the tree refreshes the toolbar so the buttons follow the focused node.
            _tree.PostChange += delegate(object sender, NodeEventArgs e)
            {
                setButton();
            };
            // Restoring from file storage is offered only when the history lives in an SQL store.
            loadButton.Visible = _storage is SqlProjectStorage;
        }

        private void tree_NodeDraw(object sender, NodeDrawEventArgs e)
        {
            if (e.Node.Level == 0 && e.Node.Index > 0)
            {
                int i = e.NodeGeometry.Text.Y - 6;
                e.Graphics.DrawLine(_pen, 0, i, _tree.Width, i);
            }
        }
        #endregion

        #region Обработчики кнопок
        private void closeButton_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Opens a viewer of the focused version. UserException is passed over without a message
        /// box; any other exception is shown with its message.
        /// </summary>
        private void openButton_Click(object sender, EventArgs e)
        {
            try
            {
                getForm(_tree.FocusedNode).Show();
            }
            catch (System.Exception ex)
            {
                if (!(ex is UserException))
                    MessageBox.Show(ex.Message, "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Builds the viewer once from the unzipped bytes and appends the version time to its
        /// title; later opens return the same instance.
        /// </summary>
        private ModulesConfigForm getForm(ksNode node)
        {
            HistoryNodeData nodeData = (HistoryNodeData)node.Data;
            if (nodeData.configForm == null)
            {
                nodeData.configForm = new ModulesConfigForm(Zip.unzip(nodeData.config));
                nodeData.configForm.Text += " (версия от " + nodeData.time.ToString() + ')';
            }
            return nodeData.configForm;
        }

        /// <summary>
        /// After confirmation, the storage trims history up to the focused version. Only when that
        /// succeeds is the tree updated to match.
        /// </summary>
        private void trimButton_Click(object sender, EventArgs e)
        {
            if (MessageBox.Show("Действительно обрезать историю?", "Нужно подтверждение", MessageBoxButtons.YesNo,
                MessageBoxIcon.Question) == DialogResult.Yes)
            {
                ksNode node = _tree.FocusedNode;
                if (WaitForm.Run(delegate()
                {
                    _storage.trimHistory(((HistoryNodeData)node.Data).id);
                }))
                {
                    _tree.BeginUpdate();
                    // Removes every version above the focused one. For nodes A, B, C, D with C
                    // focused, A and B go, and C becomes first.
                    while (node.Index > 0)
                        _tree.Nodes.RemoveAt(0);
                    // The new first version has no predecessor, so its diff folders are dropped
                    // and it loses its expand glyph.
                    node.Children.Clear();
                    node.HasChildren = false;
                    _tree.EndUpdate();
                    setButton();
                }
                else
                    showError("Операция завершилась неудачей.");
            }
        }

        /// <summary>
        /// Deletes the newest version in storage, then frees its node. setButton enables this only
        /// with at least two versions, so one always remains.
        /// </summary>
        private void rollbackButton_Click(object sender, EventArgs e)
        {
            if (MessageBox.Show("Действительно откатить историю на шаг назад?", "Нужно подтверждение", MessageBoxButtons.YesNo,
                MessageBoxIcon.Question) == DialogResult.Yes)
            {
                ksNode node = _tree.Nodes.Last;
                if (WaitForm.Run(delegate()
                {
                    _storage.deleteHistory(((HistoryNodeData)node.Data).id);
                }))
                {
                    node.Free();
                    setButton();
                }
                else
                    showError("Операция завершилась неудачей.");
            }
        }

        /// <summary>
        /// Copies the whole history into a file storage in the chosen folder; the folder must
        /// contain no files or subfolders.
        /// </summary>
        private void saveButton_Click(object sender, EventArgs e)
        {
            using (FolderBrowserDialog dialog = new FolderBrowserDialog())
            {
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    string dir = dialog.SelectedPath;
                    if (Directory.GetFiles(dir).Length > 0 || Directory.GetDirectories(dir).Length > 0)
                    {
                        showError("Каталог назначения должен быть пуст (мера предосторожности).");
                        return;

                    }
                    if (WaitForm.Run(delegate()
                    {
                        new FileProjectStorageController(dialog.SelectedPath).copy(_storage);
                    }))
                    {
                        MessageBox.Show("Операция успешно завершена", "Сообщение", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        // After a successful copy, dropping the database is enabled again.
                        dropDbButton.Enabled = true;
                    }
                    else
                        showError("Операция копирования не удалась.");
                }
            }
        }

        /// <summary>
        /// Copies a file-format history from the chosen folder into the current storage. Open
        /// version viewers are then closed, because their configurations belong to the old history,
        /// and the history is re-read from storage under WaitForm.
        /// </summary>
        private void loadButton_Click(object sender, EventArgs e)
        {
            HistoryNodeData data;
            using (FolderBrowserDialog dialog = new FolderBrowserDialog())
            {
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    if (WaitForm.Run(delegate()
                    {
                        _storage.copy(new FileProjectStorageController(dialog.SelectedPath));
                    }))
                    {
                        foreach (ksNode node in _tree.Nodes)
                        {
                            data = (HistoryNodeData)node.Data;
                            if (data.configForm != null)
                                data.configForm.Close();
                        }
                        try
                        {
                            // read clears and refills the tree, so the old nodes and their cached
                            // forms are not reused; a failure while reading shows an error after
                            // the copy itself succeeded.
                            read((HistoryData)WaitForm.AskObject(delegate()
                            {
                                return _storage.getHistory();
                            }));
                            MessageBox.Show("Операция успешно завершена", "Сообщение", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        }
                        catch
                        {
                            showError("Чтение скопированной информации не удалось.");
                        }
                    }
                    else
                        showError("Попытка копирования не удалась.");
                }
            }
        }

        /// <summary>
        /// After confirmation, drops the storage database and empties the tree. dropDbButton stays
        /// disabled until a later save succeeds.
        /// </summary>
        private void dropDbButton_Click(object sender, EventArgs e)
        {
            if (MessageBox.Show("Действительно удалить всю базу данных?", "Нужно подтверждение", MessageBoxButtons.YesNo,
                MessageBoxIcon.Question) == DialogResult.Yes)
            {
                if (WaitForm.Run(delegate()
                {
                    _storage.dropDB();
                }))
                {
                    _tree.Nodes.Clear();
                    setButton();
                    dropDbButton.Enabled = false;
                }
            }
        }

        /// <summary>
        /// Opening and trimming need a focused top-level node. Rollback needs at least two
        /// versions. Saving needs at least one.
        /// </summary>
        private void setButton()
        {
            ksNode node = _tree.FocusedNode;
            openButton.Enabled = node != null && node.Level == 0;
            trimButton.Enabled = node != null && node.Level == 0;
            rollbackButton.Enabled = _tree.Nodes.Count > 1;
            saveButton.Enabled = _tree.Nodes.Count > 0;
        }
        #endregion

        /// <summary>
        /// Two-level name used in every module line, for example Host1\Archiver; module must have a
        /// parent host node.
        /// </summary>
        private string moduleFullName(ksNode module)
        {
            return module.Parent.Text + '\\' + module.Text;
        }

        private void showError(string s)
        {
            MessageBox.Show(s, "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Controls and components created by InitializeComponent; components owns the image list
        /// and is disposed in Dispose.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.ToolStripButton openButton;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripButton trimButton;
        private System.Windows.Forms.ToolStripButton rollbackButton;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripButton saveButton;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private System.Windows.Forms.ToolStripButton loadButton;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator4;
        private System.Windows.Forms.Button closeButton;
        private System.Windows.Forms.ImageList imageList1;
        private System.Windows.Forms.ToolStripButton dropDbButton;

        /// <summary>
        /// Disposes the designer components container before the base form; the pen is released
        /// separately by Free.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
                components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Lays out the toolbar buttons with their tooltips and click handlers, the close button,
        /// the image list and the FormClosing handler. saveButton starts disabled until setButton
        /// sees at least one version.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(HistoryForm));
            this.panel1 = new System.Windows.Forms.Panel();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.openButton = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.trimButton = new System.Windows.Forms.ToolStripButton();
            this.rollbackButton = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.saveButton = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.loadButton = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.dropDbButton = new System.Windows.Forms.ToolStripButton();
            this.closeButton = new System.Windows.Forms.Button();
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.panel1.SuspendLayout();
            this.toolStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                | System.Windows.Forms.AnchorStyles.Left)
                | System.Windows.Forms.AnchorStyles.Right)));
            this.panel1.Controls.Add(this.toolStrip1);
            this.panel1.Location = new System.Drawing.Point(1, 1);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(341, 452);
            this.panel1.TabIndex = 3;
            // 
            // toolStrip1
            // 
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.openButton,
            this.toolStripSeparator1,
            this.trimButton,
            this.rollbackButton,
            this.toolStripSeparator2,
            this.saveButton,
            this.toolStripSeparator3,
            this.loadButton,
            this.toolStripSeparator4,
            this.dropDbButton});
            this.toolStrip1.Location = new System.Drawing.Point(0, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(341, 25);
            this.toolStrip1.TabIndex = 3;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // openButton
            // 
            this.openButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.openButton.Image = global::weldeMex.Properties.Resources.open;
            this.openButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.openButton.Name = "openButton";
            this.openButton.Size = new System.Drawing.Size(23, 22);
            this.openButton.ToolTipText = "Открыть выбранную конфигурацию";
            this.openButton.Click += new System.EventHandler(this.openButton_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 25);
            // 
            // trimButton
            // 
            this.trimButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.trimButton.Image = global::weldeMex.Properties.Resources.cut;
            this.trimButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.trimButton.Name = "trimButton";
            this.trimButton.Size = new System.Drawing.Size(23, 22);
            this.trimButton.ToolTipText = "Обрезать начало истории до выбранного момента";
            this.trimButton.Click += new System.EventHandler(this.trimButton_Click);
            // 
            // rollbackButton
            // 
            this.rollbackButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.rollbackButton.Image = global::weldeMex.Properties.Resources.undo;
            this.rollbackButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.rollbackButton.Name = "rollbackButton";
            this.rollbackButton.Size = new System.Drawing.Size(23, 22);
            this.rollbackButton.ToolTipText = "Откатить историю на шаг назад";
            this.rollbackButton.Click += new System.EventHandler(this.rollbackButton_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(6, 25);
            // 
            // saveButton
            // 
            this.saveButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.saveButton.Enabled = false;
            this.saveButton.Image = global::weldeMex.Properties.Resources.disk;
            this.saveButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.saveButton.Name = "saveButton";
            this.saveButton.Size = new System.Drawing.Size(23, 22);
            this.saveButton.ToolTipText = "Сохранить всю историю в файловом формате";
            this.saveButton.Click += new System.EventHandler(this.saveButton_Click);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(6, 25);
            // 
            // loadButton
            // 
            this.loadButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.loadButton.Image = global::weldeMex.Properties.Resources.folder_database;
            this.loadButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.loadButton.Name = "loadButton";
            this.loadButton.Size = new System.Drawing.Size(23, 22);
            this.loadButton.ToolTipText = "Восстановить историю из файлового формата";
            this.loadButton.Click += new System.EventHandler(this.loadButton_Click);
            // 
            // toolStripSeparator4
            // 
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            this.toolStripSeparator4.Size = new System.Drawing.Size(6, 25);
            // 
            // dropDbButton
            // 
            this.dropDbButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.dropDbButton.Image = global::weldeMex.Properties.Resources.database_delete;
            this.dropDbButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.dropDbButton.Name = "dropDbButton";
            this.dropDbButton.Size = new System.Drawing.Size(23, 22);
            this.dropDbButton.ToolTipText = "Удалить базу данных хранилища";
            this.dropDbButton.Click += new System.EventHandler(this.dropDbButton_Click);
            // 
            // closeButton
            // 
            this.closeButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.closeButton.Location = new System.Drawing.Point(259, 462);
            this.closeButton.Name = "closeButton";
            this.closeButton.Size = new System.Drawing.Size(75, 23);
            this.closeButton.TabIndex = 4;
            this.closeButton.Text = "Закрыть";
            this.closeButton.UseVisualStyleBackColor = true;
            this.closeButton.Click += new System.EventHandler(this.closeButton_Click);
            // 
            // imageList1
            // 
            this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
            this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList1.Images.SetKeyName(0, "folder.png");
            this.imageList1.Images.SetKeyName(1, "ocv.png");
            this.imageList1.Images.SetKeyName(2, "stop.png");
            this.imageList1.Images.SetKeyName(3, "add.png");
            this.imageList1.Images.SetKeyName(4, "_edit.bmp");
            // 
            // HistoryForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(343, 494);
            this.Controls.Add(this.closeButton);
            this.Controls.Add(this.panel1);
            this.Name = "HistoryForm";
            this.Text = "История изменений";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.HistoryForm_FormClosing);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.ResumeLayout(false);
        }
        #endregion
    }
}

/*
 * Shows a storage's version history as a tree and lets the user open old versions, trim or roll
 * back history, compare drafts, and copy history between SQL storage and a directory. read pulls
 * history records and their serialized structures from the main form's storage and adds one
 * top-level node per version. postLoad then compares each version's structure with the previous
 * top-level node and adds grouped change folders under it. Trim and rollback hide the versions
 * being dropped, send the ids of the remaining versions and their drafts to the storage, and free
 * the hidden nodes only if that call succeeds. Per-version data lives in NodeData objects attached
 * to top-level nodes, and version windows opened from them are cached and disposed together.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using weldeMex.KS;

namespace weldeMex.MnemoStorage
{
    public partial class MnemoStorageHistoryForm : Form
    {
        #region fields

        /// <summary>
        /// Source of the storage interface (_iStorage) and of the draft loader (_tree) used here,
        /// and re-read after rollback or load.
        /// </summary>
        private MnemoStorageForm _mainForm;
        /// <summary>
        /// Supplies the archive Format, which decides whether file save/load is offered, and the
        /// Protocol given to parsed structure trees.
        /// </summary>
        private MnemoStorageData _config;
        private ksTree _tree;
        /// <summary>
        /// Dotted pen for the separators between versions, created in init and disposed in Free.
        /// </summary>
        private Pen _pen;

        #endregion

        #region construction

        /// <summary>
        /// Every version window created by openConfig, kept so that Free and a history load can
        /// dispose them all.
        /// </summary>
        List<MnemoStorageForm> _openedForms = new List<MnemoStorageForm>();

        public MnemoStorageHistoryForm(MnemoStorageForm form, MnemoStorageData config)
        {
            InitializeComponent();
            _mainForm = form;
            _config = config;
            // Saving and loading go through SqlMnemoStorage casts, so these buttons and their
            // separators are shown only for the SQL format.
            saveButton.Visible = loadButton.Visible = toolStripSeparator2.Visible = toolStripSeparator3.Visible = _config.Format == ArchiveFormat.Sql;
            init();
        }

        /// <summary>
        /// Tears down the form for good, since ordinary user closing only hides it: it disposes the
        /// pen and every cached version window before the form itself.
        /// </summary>
        public void Free()
        {
            _pen.Dispose();
            foreach (var form in _openedForms) {
                form.Dispose();
            }
            base.Dispose();
        }

        /// <summary>
        /// Rebuilds the whole tree from storage, wrapped in BeginUpdate/EndUpdate so that redrawing
        /// waits until every version and difference folder is in place.
        /// </summary>
        internal void read()
        {
            _tree.BeginUpdate();
            try {
                HistoryData data = (HistoryData)WaitForm.AskObject(() => _mainForm._iStorage.getHistory());
                _tree.Nodes.Clear();
                // One top-level node per history record, in the order the storage returns them;
                // getDifference treats the previous sibling as the older version.
                foreach (var item in data.history) {
                    addHistoryNode(item.id, item.time, item.user, item.comment);
                }
                // Structures arrive as a separate list keyed by history id, so each one is matched
                // to its node by a linear search through getNode.
                foreach (var item in data.structure) {
                    ksNode node = getNode(item.historyID);
                    ((NodeData)node.Data).structure = item.bytes;
                }
                postLoad();
            } catch {
            } finally {
                _tree.EndUpdate();
            }
        }

        /// <summary>
        /// Computes the drafts and difference folders for every version, then refreshes button
        /// states, because the focused node may have changed.
        /// </summary>
        private void postLoad()
        {
            for (int i = 0; i < _tree.Nodes.Count; i++) {
                getDifference(_tree.Nodes[i]);
            }
            treePostChange(null, null);
        }

        /// <summary>
        /// Creates the tree inside panel1 in code and sets its drawing. imageList1 supplies the
        /// state icons, and addNodes uses state 0 (folder.png) and state 1 (ocv.png).
        /// </summary>
        private void init()
        {
            saveButton.Visible = loadButton.Visible = _config.Format == ArchiveFormat.Sql;
            _tree = new ksTree();
            _tree.Parent = panel1;
            _tree.Dock = DockStyle.Fill;
            _tree.BringToFront();
            _tree.DefaultStyle.StateImages = imageList1;
            _tree.DrawHorzLines = false;
            _tree.RowClickFocus = true;
            _tree.PlusMinusDraw += (object sender, NodePlusMinusDrawEventArgs e) => {
                e.Graphics.DrawImage(e.Node.Expanded ? KS.Images.minus : KS.Images.plus, e.PlusMinusRect.Location);
            };
            NodeStyle style = new NodeStyle();
            style.FontColor = System.Drawing.Color.DarkBlue;
            style.VerticalIndent += 4;
            _tree.Styles.Add(style);
            _tree.NodeDraw += tree_NodeDraw;
            _tree.PostChange += treePostChange;
            _pen = new Pen(System.Drawing.Color.Silver, 0);
            _pen.DashStyle = DashStyle.Dot;
        }

        private void tree_NodeDraw(object sender, NodeDrawEventArgs e)
        {
            if (e.Node.Level == 0 && e.Node.Index > 0) {
                int y = e.NodeGeometry.Text.Y - 6;
                e.Graphics.DrawLine(_pen, 0, y, _tree.Width, y);
            }
        }

        #endregion

        #region event treatment

        /// <summary>
        /// Enables each action only where it makes sense: open needs a version node, trim needs a
        /// version that has earlier versions, rollback needs at least two versions so one remains,
        /// and the draft comparison needs a replaced-draft child that addNodes flagged with
        /// UserBool1.
        /// </summary>
        internal void treePostChange(object sender, NodeEventArgs e)
        {
            ksNode node = _tree.FocusedNode;
            openButton.Enabled = node != null && node.Level == 0;
            trimButton.Enabled = node != null && node.Level == 0 && node.Index > 0;
            rollbackButton.Enabled = _tree.Nodes.Count > 1;
            draftDifferenceButton.Enabled = node != null && node.UserBool1;
        }

        private void openButton_Click(object sender, EventArgs e)
        {
            openConfig(_tree.FocusedNode);
        }

        private void trimButton_Click(object sender, EventArgs e)
        {
            if (MessageBox.Show("Действительно обрезать историю?", "Нужно подтверждение",
                MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes) {
                trim(_tree.FocusedNode);
            }
        }

        private void rollbackButton_Click(object sender, EventArgs e)
        {
            if (MessageBox.Show("Действительно откатить историю на шаг назад?", "Нужно подтверждение",
                MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes) {
                rollback();
            }
        }

        /// <summary>
        /// The target must contain no files or subdirectories, so an export never mixes with
        /// existing content.
        /// </summary>
        private void saveButton_Click(object sender, EventArgs e)
        {
            using (FolderBrowserDialog dlg = new FolderBrowserDialog()) {
                if (dlg.ShowDialog() == DialogResult.OK) {
                    string dir = dlg.SelectedPath;
                    if (Directory.GetFiles(dir).Length > 0 || Directory.GetDirectories(dir).Length > 0) {
                        showError("Каталог назначения должен быть пуст (мера предосторожности).");
                        return;
                    }
                    saveHistoryToDirectory(dlg.SelectedPath);
                }
            }
        }

        private void loadButton_Click(object sender, EventArgs e)
        {
            using (FolderBrowserDialog dlg = new FolderBrowserDialog()) {
                if (dlg.ShowDialog() == DialogResult.OK) {
                    try {
                        readHistoryFromDirectory(dlg.SelectedPath);
                    } catch (Exception ex) {
                        MessageBox.Show(ex.Message, "Ошибка",
                            MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
            }
        }
        /// <summary>
        /// For a replaced-draft node, addNodes stored the current version's draft id in ID and the
        /// previous version's draft id in Data. Both drafts are loaded and shown side by side.
        /// </summary>
        private void draftDifferenceButton_Click(object sender, EventArgs e)
        {
            ksNode node = _tree.FocusedNode;
            MnemoStorageDraftData data1 = new MnemoStorageDraftData();
            data1.id = node.ID;
            _mainForm._tree.loadDraft(data1);
            MnemoStorageDraftData data2 = new MnemoStorageDraftData();
            data2.id = (int)node.Data;
            _mainForm._tree.loadDraft(data2);
            DraftCompareForm form = new DraftCompareForm(data1, data2);
            form.Show();
        }

        private void cancelButton_Click(object sender, EventArgs e)
        {
            Close();
        }

        #endregion

        #region private

        /// <summary>
        /// Per-version state attached to a top-level node: the history record, the raw structure
        /// bytes, the draft ids that structure references, and the window opened for it, if any.
        /// </summary>
        class NodeData
        {
            public string user = "";
            public string comment = "";
            public int id;
            public DateTime time;
            public byte[] structure;
            public int[] drafts;
            public MnemoStorageForm form;
        }

        /// <summary>
        /// Reuses the window cached in NodeData when one exists, so each version opens at most one
        /// window per load. New windows hide rather than close when the user closes them, so they
        /// can be shown again until they are disposed.
        /// </summary>
        private void openConfig(ksNode node)
        {
            NodeData data = (NodeData)node.Data;
            MnemoStorageForm form = null;
            if (data.form != null) {
                form = data.form;
            }
            else {
                form = new MnemoStorageForm(_config, data.id, _mainForm);
                data.form = form;
                _openedForms.Add(form);
                form.Text = getVersion(node);
                form.FormClosing += (object sender, FormClosingEventArgs e) => {
                    if (e.CloseReason == CloseReason.UserClosing) {
                        e.Cancel = true;
                        ((Form)sender).Hide();
                    }
                };
            }
            form.Show();
        }

        /// <summary>
        /// The node text is the time, then " (user)" if the user is not blank, then a line break
        /// and the comment if that is not blank. With an empty user and comment, only the time is
        /// shown.
        /// </summary>
        private void addHistoryNode(int historyID, DateTime time, string user, string comment)
        {
            ksNode node = _tree.Add(null, 0, "", 0);
            node.StyleIndex = 0;
            NodeData data = new NodeData();
            node.Data = data;
            data.id = historyID;
            data.time = time;
            data.user = user;
            data.comment = comment;
            string s = data.time.ToString();
            if (data.user.Trim() != "") {
                s += String.Format(" ({0})", data.user);
            }
            if (data.comment.Trim() != "") {
                s += String.Format("\n{0}", data.comment);
            }
            node.Text = s;
        }

        /// <summary>
        /// A user close only hides this form, so its tree and cached windows survive. Other close
        /// reasons pass through unchanged.
        /// </summary>
        private void formClosing(object sender, FormClosingEventArgs e)
        {
            if (e.CloseReason == CloseReason.UserClosing) {
                e.Cancel = true;
                this.Hide();
            }
        }

        private string getVersion(ksNode node)
        {
            return "Версия " + ((NodeData)node.Data).time.ToString();
        }

        /// <summary>
        /// Returns null when no version has the given id.
        /// </summary>
        private ksNode getNode(int id)
        {
            foreach (var node in _tree.Nodes) {
                if (((NodeData)node.Data).id == id) {
                    return node;
                }
            }
            return null;
        }

        /// <summary>
        /// Parses this version's structure and records its draft ids, which deleteHistoryNodes uses
        /// later. The first version has no earlier sibling, so it gets drafts but no difference
        /// folders.
        /// </summary>
        private void getDifference(ksNode node)
        {
            NodeData data = (NodeData)node.Data;
            MnemoStorageTree tree1 = new MnemoStorageTree();
            tree1.readStructure(data.structure);
            tree1.Protocol = _config.Protocol;
            data.drafts = getDrafts(tree1);

            ksNode node2 = node.PrevSibling;
            if (node2 == null) {
                return;
            }
            data = (NodeData)node2.Data;
            MnemoStorageTree tree2 = new MnemoStorageTree();
            tree2.readStructure(data.structure);
            tree1.Protocol = _config.Protocol;
            // The earlier structure goes in as the first argument and the current one as the
            // second, which sets the meaning of each result: deleted means only in the earlier
            // one, added means only in the current one.
            addNodes(getDeleted(tree2, tree1), node, "УДАЛЕНЫ", 1);
            addNodes(getAdded(tree2, tree1), node, "ДОБАВЛЕНЫ", 1);
            addNodes(getRenamed(tree2, tree1), node, "ПЕРЕИМЕНОВАНЫ", 2);
            addNodes(getMoved(tree2, tree1), node, "ПЕРЕМЕЩЕНЫ", 2);
            addNodes(getChanged(tree2, tree1), node, "ЗАМЕНЕНЫ", 2);
            addNodes(getVisibilityChanged(tree2, tree1), node, "ИЗМЕНЕНА ВИДИМОСТЬ", 1);
        }

        /// <summary>
        /// Adds a named folder under a version when nodes is not empty. With delta 1, each entry is
        /// one node. With delta 2, nodes holds pairs, so the loop steps by two: a 6-node array
        /// yields 3 children from indexes 0, 2 and 4.
        /// </summary>
        private void addNodes(ksNode[] nodes, ksNode node, string folder, int delta)
        {
            if (nodes.Length > 0) {
                MnemoStorageTree tree = (MnemoStorageTree)nodes[0].Tree;
                ksNode folderNode = _tree.Add(node, 0, folder, 0);
                for (int i = 0; i < nodes.Length; i += delta) {
                    ksNode child = _tree.Add(folderNode, 0, "", 0);
                    string[] parents = tree.getParents(nodes[i]);
                    if (delta == 1) {
                        child.Text = Path.Combine(parents);
                    } else if (folder == "ЗАМЕНЕНЫ") {
                        child.Text = Path.Combine(parents);
                        child.ID = ((MnemoStorageDraftData)nodes[i].Data).id;
                        child.Data = ((MnemoStorageDraftData)nodes[i + 1].Data).id;
                        child.UserBool1 = true;
                    } else {
                        // For renames and moves, pairs are ordered earlier then current, so the
                        // text reads "old path --> new path".
                        string[] p2 = tree.getParents(nodes[i + 1]);
                        child.Text = Path.Combine(parents) + " --> " + Path.Combine(p2);
                    }
                    // State picks the image from imageList1: 0 for folders, 1 for everything else.
                    child.State = (byte)(tree.isFolder(nodes[i]) ? 0 : 1);
                }
            }
        }

        /// <summary>
        /// Nodes are matched across the two trees by getID, not by text or position, so a renamed
        /// or moved node does not count as deleted.
        /// </summary>
        private ksNode[] getDeleted(MnemoStorageTree tree1, MnemoStorageTree tree2)
        {
            List<ksNode> nodes = new List<ksNode>();
            for (ksNode node = tree1.Nodes.First; node != null; node = node.Next) {
                if (tree2.getNode(tree1.getID(node)) == null) {
                    nodes.Add(node);
                }
            }
            return nodes.ToArray();
        }

        private ksNode[] getAdded(MnemoStorageTree tree1, MnemoStorageTree tree2)
        {
            List<ksNode> nodes = new List<ksNode>();
            for (ksNode node = tree2.Nodes.First; node != null; node = node.Next) {
                if (tree1.getNode(tree2.getID(node)) == null) {
                    nodes.Add(node);
                }
            }
            return nodes.ToArray();
        }

        /// <summary>
        /// Adds pairs (earlier node, current node) whenever a node with the same id has different
        /// text.
        /// </summary>
        private ksNode[] getRenamed(MnemoStorageTree tree1, MnemoStorageTree tree2)
        {
            List<ksNode> nodes = new List<ksNode>();
            for (ksNode node = tree1.Nodes.First; node != null; node = node.Next) {
                ksNode node2 = tree2.getNode(tree1.getID(node));
                if (node2 != null && node2.Text != node.Text) {
                    nodes.Add(node);
                    nodes.Add(node2);
                }
            }
            return nodes.ToArray();
        }

        /// <summary>
        /// Adds an earlier/current pair when the chains of parent ids differ, even if the node's
        /// own text is the same.
        /// </summary>
        private ksNode[] getMoved(MnemoStorageTree tree1, MnemoStorageTree tree2)
        {
            List<ksNode> nodes = new List<ksNode>();
            for (ksNode node = tree1.Nodes.First; node != null; node = node.Next) {
                ksNode node2 = tree2.getNode(tree1.getID(node));
                if (node2 != null) {
                    ksNode[] parents = tree1.getParentNodes(node);
                    ksNode[] parents2 = tree2.getParentNodes(node2);
                    if (differs(parents, parents2)) {
                        nodes.Add(node);
                        nodes.Add(node2);
                    }
                }
            }
            return nodes.ToArray();
        }

        /// <summary>
        /// Only non-folder nodes carry draft data. A pair is added when the same node points to a
        /// different draft id, and the current node comes first.
        /// </summary>
        private ksNode[] getChanged(MnemoStorageTree tree1, MnemoStorageTree tree2)
        {
            List<ksNode> nodes = new List<ksNode>();
            for (ksNode node = tree1.Nodes.First; node != null; node = node.Next) {
                if (!tree1.isFolder(node)) {
                    ksNode node2 = tree2.getNode(tree1.getID(node));
                    if (node2 != null && ((MnemoStorageDraftData)node2.Data).id != ((MnemoStorageDraftData)node.Data).id) {
                        nodes.Add(node2);
                        nodes.Add(node);
                    }
                }
            }
            return nodes.ToArray();
        }

        /// <summary>
        /// A change of StyleIndex counts as a visibility change. Only the current tree's node is
        /// returned, so the folder lists single entries.
        /// </summary>
        private ksNode[] getVisibilityChanged(MnemoStorageTree tree1, MnemoStorageTree tree2)
        {
            List<ksNode> nodes = new List<ksNode>();
            for (ksNode node = tree1.Nodes.First; node != null; node = node.Next) {
                ksNode node2 = tree2.getNode(tree1.getID(node));
                if (node2 != null && node2.StyleIndex != node.StyleIndex) {
                    nodes.Add(node2);
                }
            }
            return nodes.ToArray();
        }

        /// <summary>
        /// Chains of different length differ at once. Otherwise ids are compared position by
        /// position, so [A,B] against [A,C] differs at index 1, and two empty chains are equal.
        /// </summary>
        private bool differs(ksNode[] parents1, ksNode[] parents2)
        {
            if (parents1.Length != parents2.Length) {
                return true;
            }
            if (parents1.Length > 0) {
                MnemoStorageTree tree = (MnemoStorageTree)parents1[0].Tree;
                for (int i = 0; i < parents1.Length; i++) {
                    if (tree.getID(parents1[i]) != tree.getID(parents2[i])) {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Collects the draft id of every non-folder node. Duplicates are possible here, and
        /// deleteHistoryNodes removes them.
        /// </summary>
        private int[] getDrafts(MnemoStorageTree tree)
        {
            List<int> list = new List<int>();
            for (ksNode node = tree.Nodes.First; node != null; node = node.Next) {
                if (!tree.isFolder(node)) {
                    list.Add(((MnemoStorageDraftData)node.Data).id);
                }
            }
            return list.ToArray();
        }

        /// <summary>
        /// Removes every version before the given one. If it is at index 2, nodes 0 and 1 go. It
        /// then becomes the first node and its difference folders are cleared, since the version
        /// they compared against no longer exists.
        /// </summary>
        private void trim(ksNode node)
        {
            _tree.BeginUpdate();
            try {
                ksNode[] nodes = new ksNode[node.Index];
                for (int i = 0; i < node.Index; i++) {
                    nodes[i] = _tree.Nodes[i];
                }
                if (deleteHistoryNodes(nodes)) {
                    _tree.Nodes[0].Children.Clear();
                    treePostChange(null, null);
                    MessageBox.Show("Операция завершилась успешно", Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
                } else {
                    showError("Операция завершилась неудачей");
                }
            } finally {
                _tree.EndUpdate();
            }
        }

        /// <summary>
        /// Drops only the newest version, then makes the main form re-read storage so it shows the
        /// version that is now current.
        /// </summary>
        private void rollback()
        {
            _tree.BeginUpdate();
            try {
                if (deleteHistoryNodes(new ksNode[] { _tree.Nodes.Last })) {
                    treePostChange(null, null);
                    _mainForm.read(0);
                    MessageBox.Show("Операция завершилась успешно", Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
                } else {
                    showError("Операция завершилась неудачей");
                }
            } finally {
                _tree.EndUpdate();
            }
        }

        /// <summary>
        /// Hiding the doomed nodes first lets the loop below collect only the versions that are
        /// kept. Their ids and the union of their draft ids are what trimHistory receives.
        /// </summary>
        private bool deleteHistoryNodes(ksNode[] nodes)
        {
            foreach (ksNode hnode in nodes) {
                hnode.Visible = false;
            }
            List<int> histories = new List<int>();
            List<int> drafts = new List<int>();
            foreach (var node in _tree.Nodes) {
                if (node.Visible) {
                    NodeData nodeData = (NodeData)node.Data;
                    histories.Add(nodeData.id);
                    foreach (int draft in nodeData.drafts) {
                        if (!drafts.Contains(draft)) {
                            drafts.Add(draft);
                        }
                    }
                }
            }
            bool done = WaitForm.Run(delegate {
                _mainForm._iStorage.trimHistory(histories.ToArray(), drafts.ToArray());
            });
            // On success the nodes are freed. On failure they are made visible again, leaving the
            // tree as it was before the call.
            foreach (ksNode node in nodes) {
                if (done) {
                    node.Free();
                } else {
                    node.Visible = true;
                }
            }
            return done;
        }

        /// <summary>
        /// Writes each version as an int id, a DateTime in ToBinary form as a long, then the user
        /// and comment as length-prefixed strings, and compresses the result as one block.
        /// </summary>
        byte[] getHistoryBytes()
        {
            using (MemoryStream stream = new MemoryStream()) {
                using (BinaryWriter writer = new BinaryWriter(stream)) {
                    foreach (var node in _tree.Nodes) {
                        NodeData data = (NodeData)node.Data;
                        writer.Write(data.id);
                        writer.Write(data.time.ToBinary());
                        writer.Write(data.user);
                        writer.Write(data.comment);
                    }
                    return Zip.zip(stream.ToArray());
                }
            }
        }

        /// <summary>
        /// Each structure is written after its version id and its byte length, so a reader can
        /// split the concatenated blobs.
        /// </summary>
        byte[] getStructureBytes()
        {
            using (MemoryStream stream = new MemoryStream()) {
                using (BinaryWriter writer = new BinaryWriter(stream)) {
                    foreach (var node in _tree.Nodes) {
                        NodeData data = (NodeData)node.Data;
                        writer.Write(data.id);
                        writer.Write(data.structure.Length);
                        writer.Write(data.structure);
                    }
                    return Zip.zip(stream.ToArray());
                }
            }
        }

        /// <summary>
        /// The cast to SqlMnemoStorage relies on the save button being visible only for the SQL
        /// format. The history, the structures and all drafts go to the directory in one call.
        /// </summary>
        private void saveHistoryToDirectory(string dir)
        {
            bool done = WaitForm.Run(delegate {
                new FileMnemoStorageController(dir).saveHistoryToDirectory(
                    getHistoryBytes(), getStructureBytes(), ((SqlMnemoStorage)_mainForm._iStorage).getDrafts());
            });
            if (done) {
                MessageBox.Show("Операция успешно завершена", Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
            } else {
                showError("Операция копирования не удалась");
            }
        }

        /// <summary>
        /// Reads the history, the structures and the drafts from the directory and writes them into
        /// SQL storage in one call. Any exception along the way ends in the single read-failure
        /// message.
        /// </summary>
        private void readHistoryFromDirectory(string dir)
        {
            FileMnemoStorageController controller = new FileMnemoStorageController(dir);
            try {
                HistoryData history = (HistoryData)WaitForm.AskObject(() => controller.getHistory());
                SqlFileItem[] drafts = (SqlFileItem[])WaitForm.AskObject(() => controller.getDrafts());
                if (!WaitForm.Run(delegate {
                    ((SqlMnemoStorage)_mainForm._iStorage).writeFullHistory(
                        history.history, history.structure, drafts);
                })) {
                    showError("Сохранение прочитанной информации не удалось");
                } else {
                    // After a successful load, the cached version windows belong to the replaced
                    // history. They are disposed before this form and the main form re-read
                    // storage.
                    foreach (MnemoStorageForm form in _openedForms) {
                        form.Dispose();
                    }
                    _openedForms.Clear();
                    read();
                    _mainForm.read(0);
                }
            } catch {
                showError("Чтение файлового хранилища не удалось");
            }
        }

        private void showError(string s)
        {
            MessageBox.Show(s, "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        #endregion
    }
}

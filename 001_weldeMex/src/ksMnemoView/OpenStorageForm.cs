/*
 * Shows the structure of one mnemo storage as a tree and returns the drawings the user picks. The
 * constructor registers the storage with MnemoStorages and sets up the tree. fillTree must then be
 * called to read the binary structure, and _filled records that it has been. Folder nodes cannot
 * be selected, and OK is enabled only for a selection or a focused non-folder node. getFiles
 * fetches missing contents on demand and resolves .ARG entries to the drawing they name.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;

using weldeMex.KS;
using weldeMex.MnemoStorage;

namespace weldeMex.ksMnemoView 
{
    public partial class OpenStorageForm : Form
    {
        private ksTree _tree = null;
        private MnemoStorageData _storage = null;
        public bool _filled = false;

        public OpenStorageForm(MnemoStorageData storage)
        {
            InitializeComponent();
            _storage = storage;
            MnemoStorages.Instance.add(storage);
            this.Text = storage.name;
            _tree = new ksTree();
            _tree.Parent = panel1;
            _tree.Dock = DockStyle.Fill;
            _tree.DefaultStyle.Images = Images.ImageList;
            _tree.DrawHorzLines = false;
            _tree.DrawLines = false;
            _tree.RowClickFocus = true;
            _tree.AllowSelection = true;
            // Both events re-check the OK button, so its state follows every selection and focus
            // change.
            _tree.PostSelect += new NodeEventHandler(setOkButton);
            _tree.PostChange += new NodeEventHandler(setOkButton);
            _tree.PreSelect += delegate(object sender, NodeCancelEventArgs e)
                {
                    // Cancelling PreSelect keeps folder nodes out of the selection, so the
                    // selected nodes that getFiles casts are file nodes.
                    e.Cancel = isFolder(e.Node);
                };
            _tree.NodeDblClick += delegate(object sender, NodeMouseEventArgs e)
            {
               _tree.FocusedNode = e.Node;
               // The dialog closes with OK only if the focused node qualified, as already decided
               // by setOkButton.
               if (okButton.Enabled) DialogResult = DialogResult.OK;
            };
        }

        public void fillTree()
        {
                                    _tree.BeginUpdate();
            _tree.Nodes.Clear();
            // A null structure leaves the tree empty but still marks it as filled.
            byte[] structure = MnemoStorages.Instance.getStorage(_storage).getStructure(0);
            if (structure != null) readStructure(structure);
            _tree.EndUpdate();
            _filled = true;
        }

        internal void readStructure(byte[] structure)
        {
            using (MemoryStream stream = new MemoryStream(structure))
            using (BinaryReader reader = new BinaryReader(stream))
            {
                readNodes(reader, _tree.Nodes);
            }
        }

        private void readNodes(BinaryReader reader, ksNodes nodes)
        {
            // The count is read first, and the post-decrement runs the body exactly that many
            // times: with 2, the checks see 2 and 1 and stop at 0. A count of zero or less reads
            // nothing.
            for (int n = reader.ReadInt32(); n-- > 0; )
            {
                // Arguments are evaluated left to right, so the text is read before the image
                // index, matching the stream layout; the index then decides whether the node is a
                // folder.
                ksNode node = _tree.Add(nodes.Owner, 0, reader.ReadString(), reader.ReadInt32());

                node.Visible = (reader.ReadInt32() != 0);
                // A folder record holds a ulong ID followed by its nested list. A file record
                // holds a ulong ID, an int id and a name, read in that order by the initializer.
                if (isFolder(node))
                {
                    node.Data = new MnemoStorageNodeData() { ID = reader.ReadUInt64() };
                    readNodes(reader, node.Children);
                }
                else node.Data = new MnemoStorageDraftData() { 
                    ID = reader.ReadUInt64(), id = reader.ReadInt32(), name = reader.ReadString() };
            }
        }

        /// <summary>Сбрасывает (убирает) выделения всех узлов в дереве.</summary>
        public void clearSelection()
        {
            // Walking from the end keeps the indices valid if Selected shrinks as nodes are
            // unselected.
            for (int n = _tree.Selected.Count - 1; n >= 0; n--) _tree.Selected[n].Selected = false;
            _tree.FocusedNode = null;
            okButton.Enabled = false;
        }

        /// <summary>
        /// Возвращает данные выделенных узлов, либо фокусированного узла, если нет выделенных узлов.
        /// Недостающее содержимое файлов загружается из склада-источника.
        /// Выбранные элементы дерева -- в порядке выделения.
        /// </summary>
        public MnemoStorageDraftData[] getFiles()
        {
            List<ksNode> nodes = new List<ksNode>();
            if (_tree.Selected.Count == 0) nodes.Add(_tree.FocusedNode);
            else foreach (ksNode node in _tree.Selected) nodes.Add(node);

            IMnemoStorage storage = MnemoStorages.Instance.getStorage(_storage);
            foreach (ksNode node in nodes)
            {
                MnemoStorageDraftData file = (MnemoStorageDraftData)node.Data;
                // Nodes that already hold bytes are skipped, so each node's contents are fetched
                // from the storage at most once.
                if (file.bytes == null) 
                {
                    storage.getDraft(file);
                    if (Path.GetExtension(file.name).ToUpper() == ".ARG")      // если чертеж
                    {
                        file.args = new Args(file.bytes);
                        // Only the file name of args[0] is kept (a path ending in "\plan.x" gives
                        // "plan.x"), and it is looked up under the node's Owner. The .ARG entry's
                        // bytes become that drawing's bytes, or null when nothing matches.
                        ksNode fileNode = getNode(Path.GetFileName(file.args.args[0]), node.Owner);
                        if (fileNode == null) file.bytes = null;
                        else
                        {
                            MnemoStorageDraftData draft = (MnemoStorageDraftData)fileNode.Data;
                            if (draft.bytes == null) storage.getDraft(draft);
                            file.bytes = draft.bytes;
                        }
                    }
                }
            }

            MnemoStorageDraftData[] files = new MnemoStorageDraftData[nodes.Count];
            for (int n = 0; n < nodes.Count; n++) files[n] = (MnemoStorageDraftData)nodes[n].Data;
            return files;
        }
        
        /// <summary>Возвращает узел склада-источника по имени файла.
        /// </summary>
        /// <param name="fileName">Имя файла.</param>
        /// <param name="nodes">Список узлов, среди которых ведется поиск.</param>
        private ksNode getNode(string fileName, ksNodes nodes)
        {
            // Both sides are upper-cased, so the match ignores case, and the first match wins.
            fileName = fileName.ToUpper();
            foreach (ksNode node in nodes)
                if (node.Text.ToUpper() == fileName) return node;
            return null;
        }

        /// <summary>Узел соответствует ветви-папке</summary>
        private bool isFolder(ksNode node)
        {
            return node.ImageIndex == 6;
        }

        /// <summary> Устанавливает активность кнопки выбора</summary>
        private void setOkButton(object sender, NodeEventArgs e)
        {
            // && binds tighter than ||, so OK is enabled when there is any selection, or when a
            // focused node is not a folder.
            okButton.Enabled = _tree.Selected.Count > 0 
                    || _tree.FocusedNode != null && !isFolder(_tree.FocusedNode);
        }

        private void OpenStorageForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // A user close only hides the form, so the tree and selection are kept for the next
            // time it is shown. Shown as a dialog it closes (Mono gives OK/Cancel the UserClosing reason).
            if (e.CloseReason == CloseReason.UserClosing && !Modal)
            {
                e.Cancel = true;
                this.Hide();
            }
        }
    }
}

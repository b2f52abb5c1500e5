/*
 * Provides a Windows Forms window that shows and edits a tree of folders and draft files held in a
 * storage database reached through IMnemoStorage, and previews the selected draft in a picture
 * box. showForm is the entry point: it connects, pings network clients, offers to create a missing
 * database, then opens the form. A nonzero history ID gives a read-only view, and an ID of 0
 * attaches editing handlers for drag and drop, renaming, reordering, hiding, deleting and editing
 * ARG argument lines. Change detection serializes the tree through writeNodes and compares the
 * result with the snapshot in _config; any entry in _newDrafts also counts as a change. Saving
 * asks for a comment, gives new drafts database ids, sends the structure and new drafts to the
 * storage, and then takes a fresh snapshot.
 */
namespace weldeMex.MnemoStorage {
	using System;
	using System.Collections.Generic;
	using System.Drawing;
	using System.IO;
	using System.Net;
	using System.Text;
	using System.Windows.Forms;
	using weldeMex.KS;
	using weldeMex.drasaVo;
	using weldeMex.Properties;

	public class MnemoStorageForm: Form {
		private System.ComponentModel.IContainer components;
		private Panel panel1;
		private Button cancelButton;
		private ToolStrip toolStrip1;
		private ToolStripButton addFolderButton;
		private ToolStripButton deleteButton;
		private ToolStripSeparator toolStripSeparator1;
		private ToolStripButton addSchemeButton;
		private ToolStripSeparator toolStripSeparator2;
		private ToolStripButton editButton;
		private OpenFileDialog openFileDialog1;
		private Button argButton;
		private Label label1;
		private TextBox textBox1;
		private StatusStrip statusStrip1;
		private ToolStripStatusLabel statusLabel;
		private ToolStripButton hideButton;
		private ToolStripButton newArgButton;
		private ToolStripSeparator toolStripSeparator3;
		private ToolStripButton saveToFileButton;
		private SaveFileDialog saveFileDialog1;
		private ToolStripButton saveStorageButton;
		private ToolStripSeparator toolStripSeparator4;
		private ToolStripSeparator toolStripSeparator5;
		private ToolStripSeparator toolStripSeparator6;
		private ToolStripButton historyButton;
		private ToolStripSeparator toolStripSeparator7;
		private ToolStripSeparator toolStripSeparator8;
		private ToolStripButton dropDBButton;
		private ToolStripButton addRootFolderButton;
		private ToolStripSeparator toolStripSeparator9;
		private ToolStripButton upButton;
		private ToolStripButton downButton;
		private ToolStripSeparator toolStripSeparator10;
		private ToolStripSeparator toolStripSeparator11;
		/// <summary>
		/// Default texts for new folders and new ARG nodes; each new node starts with this text and
		/// goes straight into in-place editing so the user can rename it.
		/// </summary>
		private String NEW_DIRECTORY_NAME = "Каталог";
		private String NEW_ARG_FILE_NAME = "Параметрическая мнемосхема";
		/// <summary>
		/// Raised from the hiding Dispose, which runs when the form closes.
		/// </summary>
		internal event EventHandler OnClose;
		internal MnemoStorageTree _tree;
		private PictureBox _pictureBox;
		/// <summary>
		/// Draft data whose bytes must be uploaded on the next save; a non-empty list makes
		/// isChanged true even when the structure is unchanged. Cleared by read and postSave.
		/// </summary>
		private List<MnemoStorageDraftData> _newDrafts = new List<MnemoStorageDraftData>();
		private String _user = "";
		private MnemoStorageData _storage;
		private TreeDragger _dragger;
		private DraftView _draftView;
		/// <summary>
		/// Counts PreChange calls while an ARG edit is pending; see TreePreChange.
		/// </summary>
		private int _preChangeCount;
		/// <summary>
		/// Snapshot of the serialized tree taken after construction, after read, after the database
		/// is dropped and after a successful save; isChanged compares the current serialization
		/// against it.
		/// </summary>
		private byte[] _config;
		private String _host;
		private MnemoStorageHistoryForm _historyForm;
		internal IMnemoStorage _iStorage;
		/// <summary>
		/// True when opened on a history version; initEditor is then never called and setButtons
		/// leaves the editing buttons disabled.
		/// </summary>
		private bool _readOnly;
		private String _comment;
		/// <summary>
		/// Counter seeded from the current time and incremented for each folder or draft created in
		/// this form, so nodes created here get distinct IDs in the serialized structure.
		/// </summary>
		private UInt64 _ID = (UInt64)DateTime.Now.ToBinary();

		/// <summary>
		/// Order matters: init creates _tree before getStructureBytes runs, so the first snapshot
		/// is of an empty tree. If read then fails, isChanged compares against that empty
		/// structure.
		/// </summary>
		public MnemoStorageForm(MnemoStorageData storage, int historyID, MnemoStorageForm mainForm) {
			InitializeComponent();
			Text = storage.name;
			_storage = storage;
			_host = Dns.GetHostName();
			init();
			_config = getStructureBytes();
			_iStorage = MnemoStorages.Instance.getStorage(storage);
			_tree.MnemoStorage = _iStorage;
			_readOnly = historyID != 0;
			if (!_readOnly) {
				initEditor();
				historyButton.Enabled = storage.history;
				dropDBButton.Enabled = _iStorage.dbExists();
			}
			try {
				read(historyID);
			}
			catch {}
			setButtons(_tree.FocusedNode);
		}

		/// <summary>
		/// Each step runs under WaitForm; every failure shows a message and returns without opening
		/// the form.
		/// </summary>
		public static void showForm(MnemoStorageData data) {
			try {
				IMnemoStorage storage = (IMnemoStorage)WaitForm.AskObject(
						()=>MnemoStorages.Instance.getStorage(data));
				try {
					// Only UDP and TCP clients are pinged. A false result is turned into an
					// exception so it reaches the same catch as a connection error.
					if (storage is MnemoStorageUdpClient || storage is MnemoStorageTcpClient) {
						if (!WaitForm.AskBool(()=>ping(storage))) throw new Exception();
					}
				}
				catch {
					showError("Сервер хранилища не отвечает на запрос. Возможно он не запущен.");
					return;
				}
				bool dbExists = WaitForm.AskBool(()=>storage.dbExists());
				// If the user declines to create the database, nothing is opened.
				if (!dbExists) {
					if (MessageBox.Show("База данных хранилища не существует. Создать ее?",
							data.name, MessageBoxButtons.YesNo, MessageBoxIcon.Question)
							== DialogResult.Yes) {
						if (!WaitForm.Run(()=>storage.createDB())) {
							showError("Попытка создания базы данных для хранилища не удалась");
							return;
						}
					}
					else {
						return;
					}
				}
				try {
					// History ID 0 opens the form in editable mode.
					MnemoStorageForm aForm = new MnemoStorageForm(data, 0, null);
					aForm.Show();
				}
				catch {
					showError("Ошибка при чтении базы данных хранилища");
				}
			}
			catch {
				showError("Ошибка при подключении к базе данных");
			}
		}

		/// <summary>
		/// Returns the client's own ping result, or true for any other storage type.
		/// </summary>
		private static bool ping(IMnemoStorage storage) {
			MnemoStorageUdpClient udpClient = storage as MnemoStorageUdpClient;
			if (udpClient != null) return udpClient.ping();
			MnemoStorageTcpClient tcpClient = storage as MnemoStorageTcpClient;
			if (tcpClient != null) return tcpClient.ping();
			return true;
		}
			
		/// <summary>
		/// Hides Form.Dispose() and is called from the FormClosed handler. It raises OnClose, frees
		/// the history form, and disposes the rendered drafts of the draft nodes it reaches from
		/// Nodes.First through Next.
		/// </summary>
		new public void Dispose() {
			if (OnClose != null) {
				OnClose(this, new EventArgs());
			}
			if (_historyForm != null) _historyForm.Free();
			for (ksNode node = _tree.Nodes.First; node != null; node = node.Next) {
				if (!_tree.isFolder(node)) {
					MnemoStorageDraftData data = (MnemoStorageDraftData)node.Data;
					if (data.draft != null) {
						data.draft.Dispose();
						data.draft = null;
					}
				}
			}
			base.Dispose();
		}

		/// <summary>
		/// Builds a split container with the tree on one side and the preview picture box on the
		/// other. PostChange is wired here rather than in initEditor, so read-only views still
		/// preview drafts.
		/// </summary>
		private void init() {
			MnemoStorageContainer cont = new MnemoStorageContainer();
			cont.Parent = this;
			cont.Dock = DockStyle.Fill;
			cont.BringToFront();
			cont.TopPanel.Dispose();
			cont.SplitterDistance = 300;
			_tree = (MnemoStorageTree)cont.Tree;
			_tree.Dock = DockStyle.Fill;
			_tree.RowClickFocus = true;
			_tree.PlusMinusDraw += delegate(Object sender, NodePlusMinusDrawEventArgs e) {
					e.Graphics.DrawImage(
							e.Node.Expanded? Images.minus : Images.plus,
							e.PlusMinusRect.Location);
				};
			_tree.PostChange += new NodeEventHandler(TreePostChange);
			_pictureBox = new PictureBox();
			cont.AddControl(_pictureBox, 100, 100);
			_draftView = new DraftView(_pictureBox);
			_draftView.Alignment = ContentAlignment.MiddleCenter;
			// On each resize the preview rectangle is reset and the draft is refitted to the new
			// bounds.
			_pictureBox.SizeChanged += delegate (Object sender, EventArgs e) {
					_draftView.Rectangle = _pictureBox.Bounds;
					_draftView.Fit();
					_pictureBox.Invalidate();
				};
		}

		/// <summary>
		/// Attached only in editable mode. FormClosing is cancelled whenever checkSave returns
		/// false.
		/// </summary>
		private void initEditor() {
			_tree.AllowDrop = true;
			_tree.PreChange += new NodeCancelEventHandler(TreePreChange);
			_tree.KeyDown += new KeyEventHandler(TreeKeyDown);
			_tree.PostEdit += new NodeEditedEventHandler(TreePostEdit);
			_tree.OnCancelEdit += new EventHandler(TreeOnCancelEdit);
			_tree.DragOver += new DragEventHandler(TreeDragOver);
			_tree.DragDrop += new DragEventHandler(TreeDragDrop);
			_dragger = new TreeDragger(_tree);
			textBox1.ReadOnly = false;
			FormClosing += delegate(Object sender, FormClosingEventArgs e) { if (!checkSave()) e.Cancel = true; };
		}

		/** <returns> TRUE if successful </returns> */
		internal bool read(int historyID) {
			_tree.MnemoStorage = _iStorage;
			byte[] bytes = _tree.getStructure(historyID);
			if (bytes != null) {
				_newDrafts.Clear();
				_tree.fillTree(bytes);
				_config = getStructureBytes();
				setButtons(_tree.FocusedNode);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Acts only while argButton is enabled, that is, while the argument text differs from the
		/// stored line. A call that raises the counter to 1 asks whether to save; a call that
		/// raises it to 2 cancels without asking. The counter resets only on reaching 2, so a count
		/// left at 1 carries over to the next pending edit.
		/// </summary>
		private void TreePreChange(object sender, NodeCancelEventArgs e) {
			if (argButton.Enabled) {
				++_preChangeCount;
				switch (_preChangeCount) {
				case 1:
					switch (MessageBox.Show("Сохранить изменения в arg-файле?", "",
							MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question)) {
					case DialogResult.Yes:
						try {
							saveArgFile(_tree.FocusedNode);
						}
						catch (Exception ex) {
							// When saving the ARG file fails, the selection change is cancelled so
							// the node being edited stays focused.
							e.Cancel = true;
							MessageBox.Show(ex.Message, "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
						}
						break;
					case DialogResult.No:
						argButton.Enabled = false;
						break;
					case DialogResult.Cancel:
						e.Cancel = true;
						break;
					}
					break;
				case 2:
					e.Cancel = true;
					break;
				}
			}
			if (_preChangeCount >= 2) {
				_preChangeCount = 0;
			}
		}

		/// <summary>
		/// Also called directly: with the saved node from saveArgFile, and with a null node after
		/// the database is dropped. For a draft node, the draft is loaded under WaitForm first; if
		/// loading fails, the error is shown and the preview is not updated.
		/// </summary>
		private void TreePostChange(object sender, NodeEventArgs e) {
			setButtons(e.Node);
			if (e.Node != null && !_tree.isFolder(e.Node)) {
				if (!WaitForm.Run(()=>_tree.getDraft(e.Node))) {
					showError("Ошибка при загрузке файла");
					return;
				}
			}
			setDraft(e.Node);
		}
			
		/// <summary>
		/// A null or folder node clears the status line and preview. A draft node shows its size
		/// and time, and the argument box is enabled only for ARG nodes.
		/// </summary>
		private void setDraft(ksNode node) {
			if (node == null || _tree.isFolder(node)) {
				statusLabel.Text = "";
				_draftView.Draft = null;
			}
			else {
				MnemoStorageDraftData data = (MnemoStorageDraftData)node.Data;
				statusLabel.Text = String.Format("Размер: {0} байт ({1})", data.size, data.time);
				if (_tree.isArgFile(node)) {
					// When args is null the box keeps whatever text it already held.
					if (data.args != null)	textBox1.Text = data.args.line;
					textBox1.Enabled = label1.Enabled = true;
				}
				else {
					textBox1.Text = "";
					textBox1.Enabled = label1.Enabled = false;
				}
				_draftView.Draft = data.draft;
				if (data.draft != null) {
					_draftView.Fit();
				}
			}
			_pictureBox.Invalidate();
		}

		private void TreeKeyDown(object sender, KeyEventArgs e) {
			switch (e.KeyCode) {
			case Keys.Return:
			case Keys.F2:
				if (_tree.FocusedNode != null)  _tree.FocusedNode.Edit();
				break;
			}
		}
			
		/// <summary>
		/// The edited text is applied to the node and the save button is recomputed, because node
		/// text is part of the serialized structure.
		/// </summary>
		private void TreePostEdit(Object sender, NodeEditedEventArgs e) {
			e.Node.Text = e.Text;
			enableSaveStorageButton();
		}

		private void TreeOnCancelEdit(object sender, EventArgs e) {
			enableSaveStorageButton();
		}

		/// <summary>
		/// Focuses the node under the cursor. A move is allowed onto empty space (the root) or onto
		/// a folder, but not onto the source itself, its current parent, or a node inside the
		/// source. A top-level source dropped on empty space is rejected because its Parent is
		/// null, the same as dest.
		/// </summary>
		private void TreeDragOver(Object sender, DragEventArgs e) {
			e.Effect = DragDropEffects.None;
			ksNode source = _dragger.DraggedNode;
			ksNode dest = getDragOverNode(e.Y);
			_tree.FocusedNode = dest;
			if (source == dest) return;
			if (dest != null && !_tree.isFolder(dest)) return;
			if (source.Parent == dest) return;
			if (dest != null && source.IsAncestorTo(dest)) return;
			e.Effect = DragDropEffects.Move;
		}

		/// <summary>
		/// Moves by copying the source into a new child of dest, or into the root when dest is
		/// null, then freeing the source. BeginUpdate is paired with EndUpdate in finally, so the
		/// tree redraws even on error.
		/// </summary>
		private void TreeDragDrop(Object sender, DragEventArgs e) {
			ksNode source = _dragger.DraggedNode;
			ksNode dest = getDragOverNode(e.Y);
			_tree.BeginUpdate();
			try {
				ksNode node = dest == null ? _tree.Nodes.Add() : dest.Children.Add();
				node.Copy(source);
				node.ScrollInView();
				node.Focused = true;
				source.Free();
				enableSaveStorageButton();
			}
			catch (Exception ex) {
				MessageBox.Show(ex.Message, "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			finally {
				_tree.EndUpdate();
			}
		}

		private void addRootFolderButton_Click(object sender, EventArgs e) {
			addFolder(null);
		}

		private void addFolderButton_Click(object sender, EventArgs e) {
			addFolder(_tree.FocusedNode);
		}

		/// <summary>
		/// Each selected file is added to the focused node. With one file the view scrolls to its
		/// node; with several, the focused folder is expanded instead.
		/// </summary>
		private void addDraftButton_Click(object sender, EventArgs e) {
			if (openFileDialog1.ShowDialog() == DialogResult.OK) {
				_tree.BeginUpdate();
				String[] source = openFileDialog1.FileNames;
				ksNode dest = null;
				foreach (String name in source) {
					dest = addDraft(name, _tree.FocusedNode);
				}
				if (source.Length == 1) {
					if (dest != null) dest.ScrollInView();
				}
				else if (_tree.FocusedNode != null) {
					_tree.FocusedNode.Expand(false);
				}
				_tree.EndUpdate();
			}
		}

		private void editButton_Click(object sender, EventArgs e) {
			if (_tree.FocusedNode != null)  _tree.FocusedNode.Edit();
		}

		private void upButton_Click(object sender, EventArgs e) {
			// setButtons enables this only when Index > 0, and the down button only when the node
			// is not the last sibling.
			_tree.FocusedNode.Index--;
			enableSaveStorageButton();
		}

		private void downButton_Click(object sender, EventArgs e) {
			_tree.FocusedNode.Index++;
			enableSaveStorageButton();
		}

		/// <summary>
		/// For a folder, each draft found by getDrafts is unregistered before the node is freed, so
		/// deleted drafts that were never saved are not uploaded.
		/// </summary>
		private void deleteButton_Click(object sender, EventArgs e) {
			ksNode node = _tree.FocusedNode;
			try {
				if (_tree.isFolder(node)) {
					foreach (ksNode child in _tree.getDrafts(node)) {
						markAsOld(child);
					}
				}
				else {
					markAsOld(node);
				}
				node.Free();
				enableSaveStorageButton();
			}
			catch (Exception ex) {
				MessageBox.Show(ex.Message, "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		private void hideButton_Click(object sender, EventArgs e) {
			try {
				ksNode node = _tree.FocusedNode;
				// Toggles StyleIndex between 0 and -1; setButtons shows the button checked at 0.
				// StyleIndex is serialized, so the toggle counts as a change.
				node.StyleIndex = node.StyleIndex == 0 ? -1 : 0;
				enableSaveStorageButton();
			}
			catch (Exception ex) {
				MessageBox.Show(ex.Message, "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		private void cancelButton_Click(object sender, EventArgs e) {
			Close();
		}

		/// <summary>
		/// Creates an empty ARG draft at position 0 of the focused folder or the root, with the
		/// same image index that addDraft uses. It is registered in _newDrafts right away, so the
		/// storage counts as changed even before any text is entered.
		/// </summary>
		private void newArgButton_Click(object sender, EventArgs e) {
			ksNode parent = _tree.FocusedNode;
			_tree.BeginUpdate();
			String name = NEW_ARG_FILE_NAME;
			ksNode node = _tree.Add(parent, 0, name, 19);
			MnemoStorageDraftData data = new MnemoStorageDraftData { ID = _ID++ };
			node.Data = data;
			_newDrafts.Add(data);
			data.args = new Args();
			data.bytes = new byte[0];
			data.time = DateTime.Now;
			data.size = 0;
			data.name = name;
			node.ScrollInView();
			node.Focused = true;
			_tree.EndUpdate();
			node.Edit();
		}
			
		private void argButton_Click(object sender, EventArgs e) {
			saveArgFile(_tree.FocusedNode);
		}

		/// <summary>
		/// setButtons enables this only for draft nodes that are not ARG files; the stored bytes
		/// are written unchanged under the node's file name.
		/// </summary>
		private void saveToFileButton_Click(object sender, EventArgs e) {
			ksNode node = _tree.focusedNode;
			saveFileDialog1.FileName = Path.GetFileName(node.Text);
			if (saveFileDialog1.ShowDialog() == DialogResult.OK) {
				File.WriteAllBytes(saveFileDialog1.FileName, ((MnemoStorageDraftData)node.Data).bytes);
			}
		}

		/// <summary>
		/// On failure, each pending draft's id is reset to 0. This undoes the ids doSave assigned,
		/// so markAsOld still treats the drafts as unsaved and the next save assigns ids again.
		/// </summary>
		private void saveStorageButton_Click(object sender, EventArgs e) {
			try {
				save();
			}
			catch (Exception ex) {
				showError(ex.Message);
				foreach (MnemoStorageDraftData data in _newDrafts) data.id = 0;
			}
		}

		/// <summary>
		/// The history form is created once and reused; if its first read fails, it is disposed so
		/// the next click tries again.
		/// </summary>
		private void historyButton_Click(object sender, EventArgs e) {
			if (_historyForm == null) {
				_historyForm = new MnemoStorageHistoryForm(this, _storage);
				try {
					_historyForm.read();
				}
				catch {
					_historyForm.Dispose();
					_historyForm = null;
					showError("Чтение истории завершилось неудачно");
					return;
				}
			}
			_historyForm.Show();
			_historyForm.BringToFront();
		}

		private void doHistoryForm(Object sender, EventArgs e) {
			_historyForm = new MnemoStorageHistoryForm(this, _storage);
		}
			
		/// <summary>
		/// On success, the storage entry is removed from the MnemoStorages list and _iStorage is
		/// set to null, so a later doSave reconnects and recreates the database. The tree is then
		/// cleared, the empty structure becomes the new snapshot, and the preview is reset.
		/// </summary>
		private void dropDBButton_Click(object sender, EventArgs e) {
			if (MessageBox.Show("Действительно удалить базу данных хранилища?",
					"Необходимо подтверждение", MessageBoxButtons.YesNo,
					MessageBoxIcon.Question) == DialogResult.Yes) {
				if (WaitForm.Run(()=>_iStorage.dropDB())) {
					MnemoStorages st = MnemoStorages.Instance;
					int position = st.find(_storage);
					st.delete(st[position]);
					_iStorage = null;
					_tree.BeginUpdate();
					_tree.Nodes.Clear();
					_tree.EndUpdate();
					_config = getStructureBytes();
					TreePostChange(null, new NodeEventArgs(null));
					if (_historyForm != null) {
						_historyForm.Free();
						_historyForm = null;
					}
					dropDBButton.Enabled = false;
					historyButton.Enabled = false;
					MessageBox.Show("База данных удалена", this.Text,
							MessageBoxButtons.OK, MessageBoxIcon.Information);
				}
				else {
					showError("Попытка удаления базы данных не удалась.");
				}
			}
		}
			
		/// <summary>
		/// The text box is enabled only for ARG nodes, so the focused node is taken to be an ARG
		/// draft with args set.
		/// </summary>
		private void textBox1_KeyUp(object sender, KeyEventArgs e) {
			MnemoStorageDraftData data = (MnemoStorageDraftData)_tree.FocusedNode.Data;
			argButton.Enabled = data.args.line != textBox1.Text;
		}

		/// <summary>
		/// The folder is added at position 0, then its Index is set to the first sibling position,
		/// scanning from the start, that holds a non-folder. If every sibling is a folder, it stays
		/// at 0.
		/// </summary>
		private void addFolder(ksNode parent) {
			_tree.BeginUpdate();
			String name = NEW_DIRECTORY_NAME;
			ksNode node = _tree.Add(parent, 0, name, (int)ProjectImage.folderClosed);
			for (int i = 0; i < node.Owner.Count; ++i) {
				if (!_tree.isFolder(node.Owner[i])) {
					node.Index = i;
					break;
				}
			}
			node.Data = new MnemoStorageNodeData { ID = _ID++ };
			node.ScrollInView();
			node.Focused = true;
			_tree.EndUpdate();
			node.Edit();
		}

		/// <summary>
		/// If a file with the same name exists among the destination's children, its bytes are
		/// loaded if missing (errors are ignored). Identical content gives a warning and returns
		/// the existing node unchanged; different or unloadable content asks before overwriting.
		/// data.name receives the full source path while the node shows only the file name. The
		/// cached rendered draft is disposed so the preview is rebuilt from the new bytes.
		/// </summary>
		private ksNode addDraft(String source, ksNode destFolder) {
			String name = Path.GetFileName(source);
			ksNode oldNode = null;
			ksNodes children = destFolder == null ? _tree.Nodes : destFolder.Children;
			foreach (ksNode node in children) {
				if (!_tree.isFolder(node) && node.Text == name) {
					oldNode = node;
					MnemoStorageDraftData oldData = (MnemoStorageDraftData)oldNode.Data;
					if (oldData.bytes == null) {
						try {
							_tree.loadDraft(oldData);
						}
						catch {}
					}
					if (oldData.bytes == null || differs(oldData.bytes, File.ReadAllBytes(source))) {
						break;
					}
					else {
						MessageBox.Show("Выбранный файл не отличается от уже существующего файла", 
								"Операция отклонена", MessageBoxButtons.OK, MessageBoxIcon.Warning);
						return node;
					}
				}
			}
			if (oldNode == null || MessageBox.Show("Переписать имеющийся файл?", "Нужно подтверждение",
					MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes) {
				try {
					MnemoStorageDraftData data =
							oldNode != null ? (MnemoStorageDraftData)oldNode.Data :
							new MnemoStorageDraftData { ID = _ID++ };
					_newDrafts.Add(data);
					if (oldNode == null) {
						oldNode = _tree.Add(destFolder, 0, name, 19);
						oldNode.Data = data;
					}
					data.name = source;
					data.bytes = File.ReadAllBytes(source);
					data.size = data.bytes.Length;
					data.time = File.GetLastWriteTime(source);
					if (data.draft != null) {
						data.draft.Dispose();
						data.draft = null;
					}
					enableSaveStorageButton();
				}
				catch (Exception ex) {
					MessageBox.Show(ex.Message, "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
			}
			return oldNode;
		}

		/// <summary>
		/// Converts the screen Y of the drag event to client coordinates; X is ignored, so a node
		/// is found by its row alone.
		/// </summary>
		private ksNode getDragOverNode(int y) {
			Point point = _tree.PointToClient(new Point(0, y));
			return _tree.GetNodeAt(point.Y);
		}

		/// <summary>
		/// argButton is disabled on every selection change, so an unsaved argument edit is no
		/// longer offered for saving afterwards. Save-to-file is managed in read-only mode as well.
		/// </summary>
		private void setButtons(ksNode node) {
			if (!_readOnly) {
				addRootFolderButton.Enabled = true;
				addFolderButton.Enabled = node != null && _tree.isFolder(node);
				addSchemeButton.Enabled = node == null || _tree.isFolder(node);
				editButton.Enabled = node != null;
				upButton.Enabled = node != null && node.Index > 0;
				downButton.Enabled = node != null && node.Index < node.Owner.Count - 1;
				deleteButton.Enabled = node != null;
				hideButton.Enabled = node != null;
				hideButton.Checked = node != null && node.StyleIndex == 0;
				newArgButton.Enabled = node == null || _tree.isFolder(node);
				argButton.Enabled = false;
			}
			saveToFileButton.Enabled = node != null && !_tree.isFolder(node) && !_tree.isArgFile(node);
		}
			
		/// <summary>
		/// Only data with id 0, never saved to the database, is dropped from the pending list.
		/// </summary>
		private void markAsOld(ksNode node) {
			MnemoStorageDraftData data = (MnemoStorageDraftData)node.Data;
			if (data.id == 0)  _newDrafts.Remove(data);
		}

		private void enableSaveStorageButton() {
			saveStorageButton.Enabled = isChanged();
		}

		/// <summary>
		/// On Yes, closing is allowed only if nothing is still changed. A cancelled comment dialog
		/// or a failed save leaves isChanged true, so the form stays open.
		/// </summary>
		private bool checkSave() {
			if (isChanged()) {
				switch (MessageBox.Show("Есть изменения. Сохранить их?", "Вопрос",
						MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question)) {
				case DialogResult.Yes:
					try {
						save();
						return !isChanged();
					}
					catch (Exception ex) {
						showError(ex.Message);
						return false;
					}
				case DialogResult.No: return true;
				case DialogResult.Cancel: return false;
				}
			}
			return true;
		}

		private bool isChanged() {
			return differs(_config, getStructureBytes()) || _newDrafts.Count > 0;
		}
			
		/// <summary>
		/// Byte-wise comparison; both arrays must be non-null. Arrays of different lengths always
		/// differ.
		/// </summary>
		private bool differs(byte[] array1, byte[] array2) {
			if (array1.Length != array2.Length) return true;
			for (int i = 0; i < array1.Length; ++i) {
				if (array1[i] != array2[i]) return true;
			}
			return false;
		}

		/// <summary>
		/// Cancelling the comment dialog aborts silently. postSave runs only when doSave succeeds
		/// under WaitForm.
		/// </summary>
		private void save() {
			if (CommentForm.getComment(out _comment) != DialogResult.OK) return;
			if(WaitForm.Run(doSave)) postSave();
			else showError("Попытка сохранения не удалась.");	
		}

		/// <summary>
		/// Reconnects after a drop and creates the database when missing. New drafts get
		/// consecutive ids starting at the free ID, so a free ID of 42 with three drafts gives 42,
		/// 43 and 44. The ids are set before getStructureBytes runs, so the saved structure
		/// contains them.
		/// </summary>
		private void doSave() {
			if (_iStorage == null) {
				_iStorage = MnemoStorages.Instance.getStorage(_storage);
			}
			if (!_iStorage.dbExists()) _iStorage.createDB();
			if (_newDrafts.Count > 0) {
				int newID = _iStorage.getFreeDraftID();
				foreach (MnemoStorageDraftData data in _newDrafts) {
					data.id = newID++;
				}
			}
			_iStorage.save(_user, _comment, getStructureBytes(), _newDrafts.ToArray(), _storage.history);
		}

		/// <summary>
		/// Encodes the argument text in code page 1251, stores it as the draft's bytes and size,
		/// and rebuilds Args from those bytes. It then refreshes the view, queues the draft for
		/// upload and disables argButton, which ends the pending-edit state TreePreChange checks.
		/// </summary>
		private void saveArgFile(ksNode node) {
			MnemoStorageDraftData data = (MnemoStorageDraftData)node.Data;
			using (MemoryStream ms = new MemoryStream()) {
				using (StreamWriter writer = new StreamWriter(ms, Encoding.GetEncoding(1251))) {
					writer.Write(textBox1.Text);
					writer.Flush();
					data.args.line = textBox1.Text;
					data.bytes = ms.ToArray();
					data.size = data.bytes.Length;
					data.args = new Args(data.bytes);
				}
			}
			TreePostChange(_tree, new NodeEventArgs(node));
			_newDrafts.Add(data);
			enableSaveStorageButton();
			argButton.Enabled = false;
		}


		///<summary> Действия после успешного сохранения в БД.</summary>
		private void postSave() {
			// The snapshot is taken after doSave, so it includes the newly assigned ids. History
			// and drop are enabled because the database now exists.
			if (_historyForm != null) _historyForm.read();
			_config = getStructureBytes();
			_newDrafts.Clear();
			saveStorageButton.Enabled = false;
			if (_storage.history) historyButton.Enabled = true;
			dropDBButton.Enabled = true;
			MessageBox.Show("Изменения сохранены", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
		}
		
		private byte[] getStructureBytes() {
			using (MemoryStream stream = new MemoryStream())
			using (BinaryWriter writer = new BinaryWriter(stream)) {
				writeNodes(_tree.Nodes, writer);
				return stream.ToArray();
			}
		}

		/// <summary>
		/// Format: an int32 node count, then for each node its Text, ImageIndex and StyleIndex. A
		/// folder adds its ID and recurses into its children; a draft adds ID, id and name. Any
		/// field added here also takes part in change detection and in what is saved.
		/// </summary>
		private void writeNodes(ksNodes nodes, BinaryWriter writer) {
			writer.Write(nodes.Count);
			foreach (ksNode node in nodes) {
				writer.Write(node.Text);
				writer.Write(node.ImageIndex);
				writer.Write(node.StyleIndex);
				if (_tree.isFolder(node)) {
					writer.Write(((MnemoStorageNodeData)node.Data).ID);
					writeNodes(node.Children, writer);
				}
				else {
					MnemoStorageDraftData data = (MnemoStorageDraftData)node.Data;
					writer.Write(data.ID);
					writer.Write(data.id);
					writer.Write(data.name);
				}
			}
		}

		/// <summary>
		/// Calls the hiding Dispose above, which raises OnClose and releases drafts.
		/// </summary>
		private void MnemoStorageForm_FormClosed(Object sender, FormClosedEventArgs e) {
			Dispose();
		}

		private static void showError(String s) {
			MessageBox.Show(s, "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing) {
			// Releases designer components only when called with disposing set to true.
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.panel1 = new System.Windows.Forms.Panel();
			this.argButton = new System.Windows.Forms.Button();
			this.label1 = new System.Windows.Forms.Label();
			this.textBox1 = new System.Windows.Forms.TextBox();
			this.cancelButton = new System.Windows.Forms.Button();
			this.toolStrip1 = new System.Windows.Forms.ToolStrip();
			this.addRootFolderButton = new System.Windows.Forms.ToolStripButton();
			this.addFolderButton = new System.Windows.Forms.ToolStripButton();
			this.addSchemeButton = new System.Windows.Forms.ToolStripButton();
			this.newArgButton = new System.Windows.Forms.ToolStripButton();
			this.toolStripSeparator9 = new System.Windows.Forms.ToolStripSeparator();
			this.editButton = new System.Windows.Forms.ToolStripButton();
			this.upButton = new System.Windows.Forms.ToolStripButton();
			this.downButton = new System.Windows.Forms.ToolStripButton();
			this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
			this.deleteButton = new System.Windows.Forms.ToolStripButton();
			this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
			this.hideButton = new System.Windows.Forms.ToolStripButton();
			this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
			this.toolStripSeparator5 = new System.Windows.Forms.ToolStripSeparator();
			this.saveStorageButton = new System.Windows.Forms.ToolStripButton();
			this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
			this.toolStripSeparator6 = new System.Windows.Forms.ToolStripSeparator();
			this.saveToFileButton = new System.Windows.Forms.ToolStripButton();
			this.toolStripSeparator7 = new System.Windows.Forms.ToolStripSeparator();
			this.historyButton = new System.Windows.Forms.ToolStripButton();
			this.toolStripSeparator8 = new System.Windows.Forms.ToolStripSeparator();
			this.dropDBButton = new System.Windows.Forms.ToolStripButton();
			this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
			this.statusStrip1 = new System.Windows.Forms.StatusStrip();
			this.statusLabel = new System.Windows.Forms.ToolStripStatusLabel();
			this.saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
			this.toolStripSeparator10 = new System.Windows.Forms.ToolStripSeparator();
			this.toolStripSeparator11 = new System.Windows.Forms.ToolStripSeparator();
			this.panel1.SuspendLayout();
			this.toolStrip1.SuspendLayout();
			this.statusStrip1.SuspendLayout();
			this.SuspendLayout();
			// 
			// panel1
			// 
			this.panel1.Controls.Add(this.argButton);
			this.panel1.Controls.Add(this.label1);
			this.panel1.Controls.Add(this.textBox1);
			this.panel1.Controls.Add(this.cancelButton);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.panel1.Location = new System.Drawing.Point(0, 383);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(709, 52);
			this.panel1.TabIndex = 1;
			// 
			// argButton
			// 
			this.argButton.Anchor = ((System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right));
			this.argButton.Enabled = false;
			this.argButton.Image = global::weldeMex.Properties.Resources.save;
			this.argButton.Location = new System.Drawing.Point(563, 18);
			this.argButton.Name = "argButton";
			this.argButton.Size = new System.Drawing.Size(25, 23);
			this.argButton.TabIndex = 3;
			this.argButton.UseVisualStyleBackColor = true;
			this.argButton.Click += new System.EventHandler(this.argButton_Click);
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Enabled = false;
			this.label1.Location = new System.Drawing.Point(21, 4);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(254, 13);
			this.label1.TabIndex = 2;
			this.label1.Text = "Строка аргументов для выбранного ARG-файла:";
			// 
			// textBox1
			// 
			this.textBox1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.textBox1.Enabled = false;
			this.textBox1.Location = new System.Drawing.Point(12, 20);
			this.textBox1.Name = "textBox1";
			this.textBox1.ReadOnly = true;
			this.textBox1.Size = new System.Drawing.Size(551, 20);
			this.textBox1.TabIndex = 1;
			this.textBox1.KeyUp += new System.Windows.Forms.KeyEventHandler(this.textBox1_KeyUp);
			// 
			// cancelButton
			// 
			this.cancelButton.Anchor = ((System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right));
			this.cancelButton.Location = new System.Drawing.Point(622, 17);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new System.Drawing.Size(75, 23);
			this.cancelButton.TabIndex = 0;
			this.cancelButton.Text = "Закрыть";
			this.cancelButton.UseVisualStyleBackColor = true;
			this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
			// 
			// toolStrip1
			// 
			this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.addRootFolderButton,
            this.addFolderButton,
            this.addSchemeButton,
            this.newArgButton,
            this.toolStripSeparator9,
            this.editButton,
            this.upButton,
            this.downButton,
            this.toolStripSeparator2,
            this.deleteButton,
            this.toolStripSeparator1,
            this.hideButton,
            this.toolStripSeparator4,
            this.toolStripSeparator5,
            this.saveStorageButton,
            this.toolStripSeparator3,
            this.toolStripSeparator6,
            this.saveToFileButton,
            this.toolStripSeparator7,
            this.toolStripSeparator10,
            this.historyButton,
            this.toolStripSeparator8,
            this.toolStripSeparator11,
            this.dropDBButton});
			this.toolStrip1.Location = new System.Drawing.Point(0, 0);
			this.toolStrip1.Name = "toolStrip1";
			this.toolStrip1.Size = new System.Drawing.Size(709, 26);
			this.toolStrip1.TabIndex = 2;
			this.toolStrip1.Text = "toolStrip1";
			// 
			// addRootFolderButton
			// 
			this.addRootFolderButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.addRootFolderButton.Enabled = false;
			this.addRootFolderButton.Image = global::weldeMex.Properties.Resources.box;
			this.addRootFolderButton.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.addRootFolderButton.Name = "addRootFolderButton";
			this.addRootFolderButton.Size = new System.Drawing.Size(23, 23);
			this.addRootFolderButton.ToolTipText = "Создать новый корневой каталог";
			this.addRootFolderButton.Click += new System.EventHandler(this.addRootFolderButton_Click);
			// 
			// addFolderButton
			// 
			this.addFolderButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.addFolderButton.Enabled = false;
			this.addFolderButton.Image = global::weldeMex.Properties.Resources.folder;
			this.addFolderButton.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.addFolderButton.Name = "addFolderButton";
			this.addFolderButton.Size = new System.Drawing.Size(23, 23);
			this.addFolderButton.ToolTipText = "Создать каталог в выбранной папке";
			this.addFolderButton.Click += new System.EventHandler(this.addFolderButton_Click);
			// 
			// addSchemeButton
			// 
			this.addSchemeButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.addSchemeButton.Enabled = false;
			this.addSchemeButton.Image = global::weldeMex.Properties.Resources.ocv;
			this.addSchemeButton.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.addSchemeButton.Name = "addSchemeButton";
			this.addSchemeButton.Size = new System.Drawing.Size(23, 27);
			this.addSchemeButton.Text = "toolStripButton1";
			this.addSchemeButton.ToolTipText = "Добавить мнемосхему в выбранный каталог";
			this.addSchemeButton.Click += new System.EventHandler(this.addDraftButton_Click);
			// 
			// newArgButton
			// 
			this.newArgButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.newArgButton.Enabled = false;
			this.newArgButton.Image = global::weldeMex.Properties.Resources.comment_edit;
			this.newArgButton.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.newArgButton.Name = "newArgButton";
			this.newArgButton.Size = new System.Drawing.Size(23, 27);
			this.newArgButton.Text = "toolStripButton1";
			this.newArgButton.ToolTipText = "Создать новую параметрическую мнемосхему (ARG-файл)";
			this.newArgButton.Click += new System.EventHandler(this.newArgButton_Click);
			// 
			// toolStripSeparator9
			// 
			this.toolStripSeparator9.Name = "toolStripSeparator9";
			this.toolStripSeparator9.Size = new System.Drawing.Size(6, 30);
			// 
			// editButton
			// 
			this.editButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.editButton.Enabled = false;
			this.editButton.Image = global::weldeMex.Properties.Resources._edit;
			this.editButton.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.editButton.Name = "editButton";
			this.editButton.Size = new System.Drawing.Size(23, 27);
			this.editButton.Text = "toolStripButton1";
			this.editButton.ToolTipText = "Редактировать название выбранного элемента";
			this.editButton.Click += new System.EventHandler(this.editButton_Click);
			// 
			// upButton
			// 
			this.upButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.upButton.Enabled = false;
			this.upButton.Image = global::weldeMex.Properties.Resources.up;
			this.upButton.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.upButton.Name = "upButton";
			this.upButton.Size = new System.Drawing.Size(23, 27);
			this.upButton.ToolTipText = "Переместить выбранный элемент выше";
			this.upButton.Click += new System.EventHandler(this.upButton_Click);
			// 
			// downButton
			// 
			this.downButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.downButton.Enabled = false;
			this.downButton.Image = global::weldeMex.Properties.Resources.down;
			this.downButton.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.downButton.Name = "downButton";
			this.downButton.Size = new System.Drawing.Size(23, 27);
			this.downButton.ToolTipText = "Переместить выбранный элемент ниже";
			this.downButton.Click += new System.EventHandler(this.downButton_Click);
			// 
			// toolStripSeparator2
			// 
			this.toolStripSeparator2.Name = "toolStripSeparator2";
			this.toolStripSeparator2.Size = new System.Drawing.Size(6, 30);
			// 
			// deleteButton
			// 
			this.deleteButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.deleteButton.Enabled = false;
			this.deleteButton.Image = global::weldeMex.Properties.Resources._delete;
			this.deleteButton.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.deleteButton.Name = "deleteButton";
			this.deleteButton.Size = new System.Drawing.Size(23, 27);
			this.deleteButton.Text = "toolStripButton1";
			this.deleteButton.ToolTipText = "Удалить выбранный элемент";
			this.deleteButton.Click += new System.EventHandler(this.deleteButton_Click);
			// 
			// toolStripSeparator1
			// 
			this.toolStripSeparator1.Name = "toolStripSeparator1";
			this.toolStripSeparator1.Size = new System.Drawing.Size(6, 30);
			// 
			// hideButton
			// 
			this.hideButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.hideButton.Enabled = false;
			this.hideButton.Image = global::weldeMex.Properties.Resources.Transparent_Background;
			this.hideButton.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.hideButton.Name = "hideButton";
			this.hideButton.Size = new System.Drawing.Size(23, 27);
			this.hideButton.Text = "toolStripButton1";
			this.hideButton.ToolTipText = "Скрыть от пользователей выбранную мнемосхему или каталог";
			this.hideButton.Click += new System.EventHandler(this.hideButton_Click);
			// 
			// toolStripSeparator4
			// 
			this.toolStripSeparator4.Name = "toolStripSeparator4";
			this.toolStripSeparator4.Size = new System.Drawing.Size(6, 30);
			// 
			// toolStripSeparator5
			// 
			this.toolStripSeparator5.Name = "toolStripSeparator5";
			this.toolStripSeparator5.Size = new System.Drawing.Size(6, 30);
			// 
			// saveStorageButton
			// 
			this.saveStorageButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.saveStorageButton.Enabled = false;
			this.saveStorageButton.Image = global::weldeMex.Properties.Resources.save;
			this.saveStorageButton.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.saveStorageButton.Name = "saveStorageButton";
			this.saveStorageButton.Size = new System.Drawing.Size(23, 27);
			this.saveStorageButton.Text = "toolStripButton1";
			this.saveStorageButton.ToolTipText = "Сохранить сделанные изменения";
			this.saveStorageButton.Click += new System.EventHandler(this.saveStorageButton_Click);
			// 
			// toolStripSeparator3
			// 
			this.toolStripSeparator3.Name = "toolStripSeparator3";
			this.toolStripSeparator3.Size = new System.Drawing.Size(6, 30);
			// 
			// toolStripSeparator6
			// 
			this.toolStripSeparator6.Name = "toolStripSeparator6";
			this.toolStripSeparator6.Size = new System.Drawing.Size(6, 30);
			// 
			// saveToFileButton
			// 
			this.saveToFileButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.saveToFileButton.Image = global::weldeMex.Properties.Resources.ocv_save;
			this.saveToFileButton.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.saveToFileButton.Name = "saveToFileButton";
			this.saveToFileButton.Size = new System.Drawing.Size(23, 27);
			this.saveToFileButton.Text = "toolStripButton1";
			this.saveToFileButton.ToolTipText = "Сохранить выбранную мнемосхему в файле на диск";
			this.saveToFileButton.Click += new System.EventHandler(this.saveToFileButton_Click);
			// 
			// toolStripSeparator7
			// 
			this.toolStripSeparator7.Name = "toolStripSeparator7";
			this.toolStripSeparator7.Size = new System.Drawing.Size(6, 30);
			// 
			// historyButton
			// 
			this.historyButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.historyButton.Enabled = false;
			this.historyButton.Image = global::weldeMex.Properties.Resources.book;
			this.historyButton.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.historyButton.Name = "historyButton";
			this.historyButton.Size = new System.Drawing.Size(23, 27);
			this.historyButton.ToolTipText = "Показать историю изменений";
			this.historyButton.Click += new System.EventHandler(this.historyButton_Click);
			// 
			// toolStripSeparator8
			// 
			this.toolStripSeparator8.Name = "toolStripSeparator8";
			this.toolStripSeparator8.Size = new System.Drawing.Size(6, 30);
			// 
			// dropDBButton
			// 
			this.dropDBButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.dropDBButton.Enabled = false;
			this.dropDBButton.Image = global::weldeMex.Properties.Resources.database_delete;
			this.dropDBButton.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.dropDBButton.Name = "dropDBButton";
			this.dropDBButton.Size = new System.Drawing.Size(23, 23);
			this.dropDBButton.ToolTipText = "Полностью удалить базу данных хранилища";
			this.dropDBButton.Click += new System.EventHandler(this.dropDBButton_Click);
			// 
			// openFileDialog1
			// 
			this.openFileDialog1.FileName = "openFileDialog1";
			this.openFileDialog1.Filter = "OCV|*.ocv|DXF|*.dxf|ARG|*.arg";
			this.openFileDialog1.Multiselect = true;
			// 
			// statusStrip1
			// 
			this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.statusLabel});
			this.statusStrip1.Location = new System.Drawing.Point(0, 435);
			this.statusStrip1.Name = "statusStrip1";
			this.statusStrip1.Size = new System.Drawing.Size(709, 22);
			this.statusStrip1.TabIndex = 3;
			this.statusStrip1.Text = "statusStrip1";
			// 
			// statusLabel
			// 
			this.statusLabel.Name = "statusLabel";
			this.statusLabel.Size = new System.Drawing.Size(19, 17);
			this.statusLabel.Text = "    ";
			// 
			// saveFileDialog1
			// 
			this.saveFileDialog1.Filter = "OCV|*.ocv";
			// 
			// toolStripSeparator10
			// 
			this.toolStripSeparator10.Name = "toolStripSeparator10";
			this.toolStripSeparator10.Size = new System.Drawing.Size(6, 26);
			// 
			// toolStripSeparator11
			// 
			this.toolStripSeparator11.Margin = new System.Windows.Forms.Padding(0, 1, 0, 2);
			this.toolStripSeparator11.Name = "toolStripSeparator11";
			this.toolStripSeparator11.Size = new System.Drawing.Size(6, 23);
			// 
			// MnemoStorageForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(709, 457);
			this.Controls.Add(this.toolStrip1);
			this.Controls.Add(this.panel1);
			this.Controls.Add(this.statusStrip1);
			this.Name = "MnemoStorageForm";
			this.Text = "Хранилище мнемосхем";
			this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.MnemoStorageForm_FormClosed);
			this.panel1.ResumeLayout(false);
			this.panel1.PerformLayout();
			this.toolStrip1.ResumeLayout(false);
			this.toolStrip1.PerformLayout();
			this.statusStrip1.ResumeLayout(false);
			this.statusStrip1.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
	}
}

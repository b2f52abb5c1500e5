/*
 * Shows and edits project settings: an enabled flag, direct-config permission, the link protocol
 * with its ports, a list of update files and a list of control-centre users. The constructor puts
 * a tree/grid pair into each of two panels and wires edit handlers only when not read-only.
 * setConfig fills the controls from a Settings object and getConfig writes them back, so a caller
 * calls setConfig before showing the form and getConfig after OK. Each tree node carries its
 * FileData or UserData in Data, and the grids read and write those objects through getStr and
 * setStr.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using weldeMex.KS;

namespace weldeMex.ProjectControl
{
	public partial class SettingsForm: Form
	{
		/// <summary>
		/// Cell being edited. startEdit sets these two fields, and the grid PostEdit handler reads
		/// them because its event args carry only the typed text.
		/// </summary>
		private ksNode _editedNode;
		private GridColumn _editedCol;
		internal ksTree _userTree;
		private ksGrid _userGrid;
		internal ksTree _softTree;
		private ksGrid _softGrid;
		private bool _readOnly;
		
		/// <summary>
		/// A read-only form gets no grid editors or user-tree handlers, and its toolbars,
		/// checkboxes, protocol group and OK button are disabled.
		/// </summary>
		public SettingsForm(bool readOnly)
		{
			_readOnly = readOnly;
			InitializeComponent();
			
			ksContainer cont = new ksContainer();
			cont.Parent = panel1;
			cont.BringToFront();
			cont.Dock = DockStyle.Fill;
			cont.CaptionHeight = 0;
			cont.SplitterDistance = 150;
			_userTree = cont.Tree;
			// _userGrid must be assigned before initGrid runs, because initGrid tells the two
			// grids apart by comparing with this field. Otherwise the user grid would get the file
			// columns.
			_userGrid = cont.AddGrid(100, 100);
			initTree(_userTree);
			initGrid(_userGrid);
			
			cont = new ksContainer();
			cont.Parent = panel2;
			cont.BringToFront();
			cont.Dock = DockStyle.Fill;
			cont.CaptionHeight = 16;
			cont.TopColor = cont.BottomColor = Color.FromKnownColor(KnownColor.Control);
			cont.SplitterDistance = 200;
			_softTree = cont.Tree;
			_softGrid = cont.AddGrid(100, 100);
			initTree(_softTree);
			initGrid(_softGrid);
			
			if (_readOnly)
			{
				toolStrip1.Enabled = toolStrip2.Enabled = checkBox1.Enabled = checkBox2.Enabled = groupBox1.Enabled = button1.Enabled = false;
			}
			else
			{
				_userTree.KeyDown += userTreeKeyDown;
				_userTree.PostEdit += userTree_PostEdit;
			}
		}
		
		
		/// <summary>
		/// Ports must lie within 0..64000, the Maximum set on the up-down controls, or assigning
		/// Value throws ArgumentOutOfRangeException. The items are passed as Clone() results, so
		/// list edits go to those objects and not to the ones held by settings.
		/// </summary>
		public void setConfig(Settings settings)
		{
			// Общие настройки
			checkBox1.Checked = settings.enabled;
			checkBox2.Checked = settings.allowDirectConfig;
			setProtocol(settings.protocol);
			portUpDown.Value = settings.udpPort;
			controlPortUpDown.Value = settings.controlPort;
			portTcpUpDown.Value = settings.tcpPort;
			
			// Файлы для обновления
			_softTree.BeginUpdate();
			_softTree.Nodes.Clear();
			foreach (FileData fd in settings.files)
			{
				addFile(fd.Clone());
			}
			_softTree.EndUpdate();
			
			// Пользователи Центра управления
			_userTree.BeginUpdate();
			_userTree.Nodes.Clear();
			foreach (UserData ud in settings.users)
			{
				addUser(ud.Clone());
			}
			_userTree.EndUpdate();
		}
		
		
		/// <summary>
		/// The lists are rebuilt in tree order, which the up/down buttons control. The node Data
		/// objects themselves are added, so config shares them with the form. If no radio button is
		/// checked, config.protocol keeps its old value.
		/// </summary>
		public void getConfig(Settings config)
		{
			// Параметры связи
			config.enabled = checkBox1.Checked;
			config.allowDirectConfig = checkBox2.Checked;
			
			if (noneRadioButton.Checked)
				config.protocol = Protocol.None;
			else if (udpRadioButton.Checked)
				config.protocol = Protocol.Udp;
			else if (tcpRadioButton.Checked)
				config.protocol = Protocol.Tcp;
			
			// The decimal-to-ushort casts fit because the controls cap values at 64000.
			config.udpPort = (ushort)portUpDown.Value;
			config.controlPort = (ushort)controlPortUpDown.Value;
			config.tcpPort = (ushort)portTcpUpDown.Value;
			
			// Файлы для обновления
			config.files.Clear();
			foreach (ksNode node in _softTree.Nodes)
			{
				config.files.Add((FileData)node.Data);
			}
			
			// Пользователи Центра управления
			config.users.Clear();
			foreach (ksNode node in _userTree.Nodes)
			{
				config.users.Add((UserData)node.Data);
			}
		}
		
		
		/// <summary>
		/// The first user in the list is the main user. For example, with users "a" and "b",
		/// setUser("b") leaves only "b" visible and disables the user toolbar, while setUser("a")
		/// shows both.
		/// </summary>
		internal void setUser(string user)
		{
			bool mainUser = isMainUser(user);
			
			// Если проект не является пустым и введённый пользователь
			// не является первым - отображать только его запись
			_userTree.BeginUpdate();
			foreach (ksNode node in _userTree.Nodes)
			{
				node.Visible = mainUser || node.Text == user;
			}
			_userTree.EndUpdate();
			
			toolStrip1.Enabled = mainUser;
		}
		
		
		private bool isMainUser(string user)
		{
			// An empty user list makes any name the main user.
			return _userTree.Nodes.Count == 0 || user == _userTree.Nodes[0].Text;
		}
		
		
		private void initTree(ksTree tree)
		{
			tree.DefaultStyle.Images = Images.ImageList;
			tree.DrawLines = false;
			tree.Indent = -6;
			
			// Each focus or content change refreshes the enabled state of that tree's toolbar
			// buttons.
			tree.PostChange += delegate(object sender, NodeEventArgs e)
			{
				setButtonsState((ksTree)sender);
			};
		}
		
		
		private void initGrid(ksGrid grid)
		{
			if (grid == _userGrid)
			{
				// The user grid has one unnamed column, and getStr fills it with the user's
				// password.
				grid.AddColumn(0, 85, "", ContentAlignment.TopLeft, null);
			}
			else
			{
				// Column IDs are the keys getStr and setStr switch on; they do not follow display
				// order (Size, ID 4, is shown third).
				grid.AddColumn(0, 50, "ID", ContentAlignment.TopLeft, null);
				grid.AddColumn(1, 120, "Каталог установки", ContentAlignment.TopLeft, null);
				grid.AddColumn(4, 50, "Размер", ContentAlignment.TopLeft, null);
				grid.AddColumn(2, 120, "Время изменения", ContentAlignment.TopLeft, null);
				grid.AddColumn(3, 182, "Примечание", ContentAlignment.TopLeft, null);
			}
			
			grid.CellPaint += delegate(object sender, CellPaintEventArgs e)
			{
				if (e.Node != null)
				{
					var g = (ksGrid)sender;
					string str = getStr(g, e.Node, e.Column);
					if (str != null)
					{
						// The focused cell of the focused row is drawn in white text; other cells
						// are drawn in black.
						g.DrawString(str, e.Rect, ContentAlignment.MiddleLeft, true, g.Font,
						             (e.Node.Focused && e.Column.Focused) ? Brushes.White : Brushes.Black,
						             e.Graphics);
					}
				}
			};
			
			if (!_readOnly)
				initGridEditor(grid);
		}
		
		
		private void initGridEditor(ksGrid grid)
		{
			grid.KeyDown += delegate(object sender, KeyEventArgs e)
			{
				switch (e.KeyCode)
				{
					case Keys.Return:
					case Keys.Space:
					case Keys.F2:
						startEdit((ksGrid)sender);
						break;
				}
			};
			
			// Editing starts on a double click, or on a click on a cell that is already focused.
			grid.CellClick += delegate(object sender, CellMouseEventArgs e)
			{
				if (e.Node != null)
				{
					if (e.Clicks == 2 || (e.Node.Focused && e.Column.Focused))
						startEdit((ksGrid)sender);
				}
			};
			
			// Releases the mouse confinement that startEdit set on the cell.
			grid.CancelEdit += delegate(object sender, EventArgs e)
			{
				Cursor.Clip = Rectangle.Empty;
			};
			
			// Передача и проверка введённого в строку редактирования значения
			grid.PostEdit += delegate(object sender, EditedEventArgs e)
			{
				var grd = (ksGrid)sender;
				try
				{
					setStr(grd, e.Text, _editedNode, _editedCol);
					Cursor.Clip = Rectangle.Empty;
					grid.Invalidate();
				}
				catch (Exception err)
				{
					// A false OK keeps the editor open so the value can be corrected.
					e.OK = false;
					// Для вывода в строке редактирования сообщения об ошибке
					// необходимо снова присвоить ей режим Multiline = false,
					// т.к. после ложного возвр. значения для вывода ошибок установлен Multiline = true
					// а для вывода в строке редактирования - Multiline = false
					grid.editBox.Multiline = false;
					grid.editBox.Text = e.Text;
					grid.editBox.Multiline = true;
					
					// The cursor clip is released while the message box is shown and then
					// restored, so the box can be reached with the mouse.
					Rectangle rect = Cursor.Clip;
					Cursor.Clip = Rectangle.Empty;
					MessageBox.Show(err.Message, "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
					Cursor.Clip = rect;
					grid.editBox.Focus();
				}
			};
		}
		
		
		/// <summary>
		/// Returns null where nothing should be painted: password cells in read-only mode and
		/// unknown file columns.
		/// </summary>
		private string getStr(ksGrid grid, ksNode node, GridColumn col)
		{
			if (grid == _userGrid)
			{
				if (!_readOnly)
				{
					var data = (UserData)node.Data;
					return data.password;
				}
			}
			else if (grid == _softGrid)
			{
				var data = (FileData)node.Data;
				switch (col.ID)
				{
					case 0: return data.id.ToString();
					case 1: return data.dir;
					case 2: return data.time.ToString();
					case 3: return data.comment;
					case 4: return data.size.ToString();
					default: return null;
				}
			}
			
			return null;
		}
		
		
		/// <summary>
		/// Only file columns 1–3 are handled here; column 2 goes through DateTime.Parse, whose
		/// exception the PostEdit handler reports. isEditableCell currently opens only columns 1
		/// and 3 for editing.
		/// </summary>
		private void setStr(ksGrid grid, string value, ksNode node, GridColumn col)
		{
			if (grid == _userGrid)
			{
				var data = (UserData)node.Data;
				data.password = value;
			}
			else if (grid == _softGrid)
			{
				var data = (FileData)node.Data;
				switch (col.ID)
				{
					case 1: data.dir = value; break;
					case 2: data.time = DateTime.Parse(value); break;
					case 3: data.comment = value; break;
				}
			}
		}
		
		
		private void userTreeKeyDown(object sender, KeyEventArgs e)
		{
			var focusedNode = _userTree.FocusedNode;
			// Only top-level user nodes are renamed in place; userTree_PostEdit then stores the
			// new text as the user's name.
			if (focusedNode != null && focusedNode.Level == 0)
			{
				switch (e.KeyCode)
				{
					case Keys.Return:
					case Keys.Space:
					case Keys.F2:
						focusedNode.Edit();
						break;
				}
			}
		}
		
		
		private void userTree_PostEdit(object sender, NodeEditedEventArgs e)
		{
			var data = (UserData)e.Node.Data;
			data.name = e.Text;
		}
		
		
		private bool isEditableCell(ksNode node, GridColumn col)
		{
			if (node.Tree == _softTree)
			{
				// In the file grid, only the install directory (1) and the comment (3) are
				// editable. ID, time and size come from the chosen file.
				return (col.ID == 1 || col.ID == 3);
			}
			else if (node.Tree == _userTree)
			{
				return true;
			}
			return false;
		}
		
		
		private void startEdit(ksGrid grid)
		{
			_editedCol = grid.FocusedColumn;
			_editedNode = getTree(grid).FocusedNode;
			
			if (_editedNode != null && isEditableCell(_editedNode, _editedCol))
			{
				Rectangle rect = grid.CellRect(_editedCol, _editedNode);
				// CellRect is in grid coordinates, while Cursor.Clip needs screen coordinates, so
				// the location is converted first.
				rect.Location = grid.PointToScreen(rect.Location);
				Cursor.Clip = rect;
				grid.Edit(_editedCol, _editedNode, getStr(grid, _editedNode, _editedCol), HorizontalAlignment.Left, grid.Font);
			}
		}
		
		
		/// <summary>
		/// The new user has an empty UserData and becomes focused, which runs PostChange and
		/// updates the buttons.
		/// </summary>
		private void addUserButton_Click(object sender, EventArgs e)
		{
			_userTree.Focus();
			_userTree.BeginUpdate();
			addUser(new UserData()).Focused = true;
			_userTree.EndUpdate();
		}
		
		
		private void addFileButton_Click(object sender, EventArgs e)
		{
			if (openFileDialog1.ShowDialog() == DialogResult.OK)
			{
				string fileName = openFileDialog1.FileName;
				string shortFileName = Path.GetFileName(fileName);
				var fileInfo = new FileInfo(fileName);
				// Duplicates are matched by file name alone, so the same name from another folder
				// counts as the same file.
				foreach (ksNode node in _softTree.Nodes)
				{
					if (node.Text == shortFileName)
					{
						if (MessageBox.Show("Выбранный файл уже существует. Заменить его?", "Необходимо подтверждение",
						                   MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
						{
							// Replacing updates path, size and time and resets id to 0, but keeps
							// dir and comment. The method returns after the first match whichever
							// answer is given.
							var data = (FileData)node.Data;
							data.path = fileName;
							data.size = fileInfo.Length;
							data.time = fileInfo.LastWriteTime;
							data.id = 0;
							_softGrid.Invalidate();
						}
						
						return;
					}
				}
				
				_softTree.Focus();
				_softTree.BeginUpdate();
				var fd = new FileData() { path = openFileDialog1.FileName, size = fileInfo.Length, time = fileInfo.LastWriteTime };
				addFile(fd).Focused = true;
				_softTree.EndUpdate();
			}
		}
		
		
		private void editButton_Click(object sender, EventArgs e)
		{
			var node = _userTree.FocusedNode;
			if (node != null)
			{
				node.Tree.Focus();
				node.Edit();
			}
		}
		
		
		/// <summary>
		/// The two toolbars share this handler, and sender picks the tree. Focusing the tree first
		/// keeps later focus and button updates on that tree.
		/// </summary>
		private void deleteButton_Click(object sender, EventArgs e)
		{
			ksNode node = null;
			
			if (sender == deleteUserButton)
			{
				node = _userTree.FocusedNode;
			}
			else if (sender == deleteFileButton)
			{
				node = _softTree.FocusedNode;
			}
			
			if (node != null)
			{
				node.Tree.Focus();
				node.Free();
			}
		}
		
		
		private void upButton_Click(object sender, EventArgs e)
		{
			ksNode node = null;
			
			if (sender == upUserButton)
			{
				node = _userTree.FocusedNode;
			}
			else if (sender == upFileButton)
			{
				node = _softTree.FocusedNode;
			}
			
			if (node != null)
			{
				node.Tree.Focus();
				// Moving by one index stays in range because setButtonsState enables Up only above
				// index 0 and Down only below the last index.
				node.Index = node.Index - 1;
			}
		}
		
		
		private void downButton_Click(object sender, EventArgs e)
		{
			ksNode node = null;
			
			if (sender == downUserButton)
			{
				node = _userTree.FocusedNode;
			}
			else if (sender == downFileButton)
			{
				node = _softTree.FocusedNode;
			}
			
			if (node != null)
			{
				node.Tree.Focus();
				node.Index = node.Index + 1;
			}
		}
		
		
		private ksNode addFile(FileData data)
		{
			// The node shows only the file name; image index 24 comes from the shared image list
			// (23 for users).
			var node = _softTree.Add(null, 0, Path.GetFileName(data.path), 24);
			node.Data = data;
			return node;
		}
		
		
		private ksNode addUser(UserData data)
		{
			var node = _userTree.Add(null, 0, data.name, 23);
			node.Data = data;
			return node;
		}
		
		
		private void ProjectConfig_FormClosing(object sender, FormClosingEventArgs e)
		{
			// Closing by the user only hides a modeless form, so it and its edited lists can be
			// shown again. A dialog closes (Mono reports OK/Cancel as UserClosing).
			if (e.CloseReason == CloseReason.UserClosing && !Modal)
			{
				e.Cancel = true;
				Hide();
			}
		}
		
		
		private ksTree getTree(ksGrid grid)
		{
			if (grid == _userGrid)
				return _userTree;
			else if (grid == _softGrid)
				return _softTree;
			else
				return null;
		}
		
		
		private void setButtonsState(ksTree tree)
		{
			ksNode node = tree.FocusedNode;
			
			if (tree == _userTree)
			{
				addUserButton.Enabled = true;
				editUserButton.Enabled = (node != null && node.Level == 0);
				deleteUserButton.Enabled = node != null;
				upUserButton.Enabled = (node != null && node.Index > 0);
				// Example: with three nodes and the focus on index 2, 2 < 2 is false, so Down is
				// disabled.
				downUserButton.Enabled = (node != null && node.Index < node.Owner.Count-1);
			}
			else if (tree == _softTree)
			{
				addFileButton.Enabled = true;
				deleteFileButton.Enabled = node != null;
				upFileButton.Enabled = (node != null && node.Index > 0);
				downFileButton.Enabled = (node != null && node.Index < node.Owner.Count-1);
			}
		}
		
		
		/// <summary>
		/// Exactly one radio button ends up checked for each of the three values. UDP enables the
		/// UDP and control ports, and TCP enables the TCP port and IP box.
		/// </summary>
		private void setProtocol(Protocol protocol)
		{
			noneRadioButton.Checked = (protocol == Protocol.None);
			udpRadioButton.Checked = (protocol == Protocol.Udp);
			tcpRadioButton.Checked = (protocol == Protocol.Tcp);
			
			portUpDown.Enabled = (protocol == Protocol.Udp);
			controlPortUpDown.Enabled = (protocol == Protocol.Udp);
			
			portTcpUpDown.Enabled = (protocol == Protocol.Tcp);
			ipTextBox.Enabled = (protocol == Protocol.Tcp);
		}
		
		
		/// <summary>
		/// Runs after the click has changed the checked state and derives the protocol from it,
		/// defaulting to None when neither UDP nor TCP is checked.
		/// </summary>
		private void radioButton_Click(object sender, EventArgs e)
		{
			Protocol protocol = Protocol.None;
			if (udpRadioButton.Checked)
				protocol = Protocol.Udp;
			else if (tcpRadioButton.Checked)
				protocol = Protocol.Tcp;
			setProtocol(protocol);
		}
	}
}

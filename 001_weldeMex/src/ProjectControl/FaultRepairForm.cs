/*
 * Edits and reviews the fault and repair flags of tag nodes in a points tree. The constructor
 * reads the version, the node config and the tree layout from a reader, then applies the stored
 * states, then takes a byte snapshot of them. Every edit re-serializes the states and compares
 * them with that snapshot, and the result drives the Save button. The Save button's Enabled state
 * is also the dirty flag that checkSave and closing rely on. A second root node holds a read-only
 * history view, rebuilt from storage each time it is chosen.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.IO;
using weldeMex.KS;

namespace weldeMex.ProjectControl
{
	public class FaultRepairForm : Form
	{
		/// <summary>
		/// Overrides createTree so the container's tree is a PointsTree, which makes the cast in
		/// init valid.
		/// </summary>
		class Container : ksContainer
		{
			protected override weldeMex.KS.ksTree createTree()
			{
				return new PointsTree();
			}
		}

		#region Fields
		private FaultRepairData _config;

		private PointsTree _tree;
		private ksGrid _grid;

		private string _version;
		/// <summary>
		/// Serialized item states as last loaded or saved; checkIsChanged compares against it.
		/// </summary>
		private byte[] _image;

		private string _user = Environment.UserName;

		/// <summary>
		/// Lazily created and reused by readItems to parse past structure snapshots.
		/// </summary>
		private PointsTree _tempTree;
		private ModulesTree _tempModulesTree;

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Panel panel2;
		private System.Windows.Forms.Button closeButton;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.Button saveButton;
		private System.Windows.Forms.RadioButton radioButton2;
		private System.Windows.Forms.RadioButton radioButton1;
		#endregion

		#region Создание формы
		public FaultRepairForm(BinaryReader reader)
		{
			InitializeComponent();
			init();

			_version = reader.ReadString();
			_config = (FaultRepairData)NodeData.Read(reader);

			_tree.readConfig(reader);

			readFaultRepair();
			// Must follow readFaultRepair, so that the loaded states count as unchanged.
			_image = getImage();

			if (!Configurator.Instance.Settings.enabled)
				_grid.Enabled = saveButton.Enabled = false;

			this.Disposed += new EventHandler((object sender, EventArgs e) =>
			{				
				weldeMexForm.Instance.addLogLine(String.Format("{0}: Ликвидация формы...", _config.name));
				weldeMexForm.Instance.addLogLine(String.Format("{0}: Ликвидация формы OK", _config.name));
			});
		}

		private void init()
		{
			ksContainer c = new Container();
			c.Parent = panel1;
			c.Dock = DockStyle.Fill;
			c.SplitterDistance = 300;
			c.BottomColor = c.TopColor = Color.FromKnownColor(KnownColor.Control);

			_tree = (PointsTree)c.Tree;
			// Two empty roots: the first holds the current state, the second is the history root
			// that radioButton2_Click enters as Nodes[1].
			_tree.Add(null, 0, "", 0);
			_tree.Add(null, 0, "", 0);
			_tree.EnterNode(_tree.Nodes.First);

			_grid = c.AddGrid(100, 100);
			// Column IDs 1 and 2 are what getValue and invert switch on.
			_grid.AddColumn(1, 50, "Отказ", ContentAlignment.TopLeft, null);
			_grid.AddColumn(2, 50, "Ремонт", ContentAlignment.TopLeft, null);

			_grid.CellPaint += new weldeMex.KS.CellPaintEventHandler(gridCellPaint);
			_grid.CellClick += new weldeMex.KS.CellMouseEventHandler((object sender, weldeMex.KS.CellMouseEventArgs e) =>
			{
				// A single click toggles only a cell that is already focused; an unfocused cell
				// needs a double click.
				if (e.Node != null)
					if (e.Node.Focused && e.Column.Focused || e.Clicks == 2)
						invert(e.Node, e.Column);
			});
			_grid.KeyDown += new KeyEventHandler((object sender, KeyEventArgs e) =>
			{
				switch (e.KeyCode)
				{
					case Keys.Return:
					case Keys.Space:
					case Keys.F2: invert(_tree.FocusedNode, _grid.FocusedColumn); break;
				}
			});
		}

		private void readFaultRepair()
		{
			byte[] data = weldeMex.ProjectStorage.Storages.Instance.getFaultRepair();
			// Null or empty storage leaves every node at its state from the config; stored items
			// whose node is not found are skipped.
			if (data != null && data.Length > 0)
			{
				FaultRepairItemState[] items = FaultRepairItems.readItems(data);
				foreach (FaultRepairItemState item in items)
				{
					ksNode node = _tree.getNode(item.device, item.id, _tree.Nodes.First);
					if (node != null)
						((ItemData)node.Data).faultRepair = item.state;
				}
			}
		}
		#endregion

		#region События
		private void gridCellPaint(object sender, weldeMex.KS.CellPaintEventArgs e)
		{
			if (weldeMexTree.IsTag(e.Node))
			{
                // The focused cell gets a white checkbox outline, every other cell a black one.
                bool f = e.Node.Focused && e.Column.Focused;
				_grid.DrawCheckBox(e.Rect, getValue(e.Node, e.Column), f ? Pens.White : Pens.Black, true, ContentAlignment.MiddleCenter, e.Graphics);
			}
		}
		#endregion

		#region Checkbox'ы
		private bool getValue(ksNode node, GridColumn col)
		{
			ItemData data = node.Data as ItemData;
			switch (col.ID)
			{
				case 1: return FaultRepair.isFault(data.faultRepair);
				case 2: return FaultRepair.isRepair(data.faultRepair);
				// Any other column ID reads as unchecked.
				default: return false;
			}
		}

		private void invert(ksNode node, GridColumn col)
		{
			if (weldeMexTree.IsTag(node))
			{
				ItemData data = node.Data as ItemData;
				switch (col.ID)
				{
					case 1: data.faultRepair = FaultRepair.invertFault(data.faultRepair); break;
					case 2: data.faultRepair = FaultRepair.invertRepair(data.faultRepair); break;
				}
				// Toggling a flag and then toggling it back yields the same image again, so Save
				// is disabled once more.
				checkIsChanged();
                _grid.Invalidate();
			}
		}

		private void setFault(ksNode node, bool value)
		{
			ItemData data = node.Data as ItemData;
			int state = (int)data.faultRepair;
			if (value)
				state = state | (int)FaultRepairState.Fault;
			else
				state = state & (int)FaultRepairState.Repair;
			data.faultRepair = (FaultRepairState)state;
		}

		private void setRepair(ksNode node, bool value)
		{
			ItemData data = node.Data as ItemData;
			int state = (int)data.faultRepair;
			if (value)
				state = state | (int)FaultRepairState.Repair;
			else
				state = state & (int)FaultRepairState.Fault;
			data.faultRepair = (FaultRepairState)state;
		}
		#endregion

		#region Работа с кнопками
		private void checkIsChanged()
		{
			saveButton.Enabled = Helper.differs(getImage(), _image);
		}

		private bool save()
		{
			string comment;
			if (CommentForm.getComment(out comment) == System.Windows.Forms.DialogResult.OK)
			{
				FaultRepairItems fri = new FaultRepairItems();
				fri.time = DateTime.Now;
				fri.user = _user;
				fri.comment = comment;
				fri.items = getConfig();

				// The snapshot and button are reset only when WaitForm.Run reports success; a
				// cancelled comment dialog or a failed run returns false and keeps the changes
				// pending.
				if (WaitForm.Run(new WaitFormDelegate(() =>
				{
					weldeMex.ProjectStorage.Storages.Instance.saveFaultRepair(fri);
				})))
				{
					_image = getImage();
					saveButton.Enabled = false;
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Проверка на изменения в данных с последущим сохранением их в storage
		/// </summary>
		/// <returns>TRUE если данные сохранены или их сохранять не нужно</returns>
		internal bool checkSave()
		{
			// A disabled Save button means nothing is unsaved, so no prompt is shown.
			if (saveButton.Enabled)
				switch (MessageBox.Show("Есть изменения. Сохранить их?", "Вопрос", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question))
				{
					case DialogResult.Yes: return save();
					case DialogResult.No: return true;
					case DialogResult.Cancel: return false;
				}
			return true;
		}

		private void saveButton_Click(object sender, EventArgs e)
		{
			save();
		}

		private void FaultRepairForm_FormClosing(object sender, FormClosingEventArgs e)
		{
			// Only a user close can be cancelled; other close reasons close without asking.
			if (e.CloseReason == CloseReason.UserClosing)
				e.Cancel = !checkSave();
		}

		private void closeButton_Click(object sender, EventArgs e)
		{
			this.Close();
		}
		#endregion

		#region Просмотр истории
		private void radioButton1_Click(object sender, EventArgs e)
		{
			if (!radioButton1.Checked) return;
			_tree.BeginUpdate();
			_tree.ExitNode();
			_tree.EnterNode(_tree.Nodes.First);
			_tree.EndUpdate();
			// Editing comes back only if the settings allow it, and the dirty state is recomputed
			// for the current data.
			_grid.Enabled = Configurator.Instance.Settings.enabled;
			if (_grid.Enabled) checkIsChanged();
		}

		private void radioButton2_Click(object sender, EventArgs e)
		{
			if (!radioButton2.Checked) return;
			_tree.BeginUpdate();
			_tree.ExitNode();
			_tree.EnterNode(_tree.Nodes[1]);
			// The history list is cleared, then rebuilt from storage on each switch.
			_tree.Nodes.Clear();

			ksNode node;

			FaultRepairItems[] frs = weldeMex.ProjectStorage.Storages.Instance.getFaultRepairHistory();
			weldeMex.MnemoStorage.HistoryData hd = weldeMex.ProjectStorage.Storages.Instance.getHistory();
			foreach (FaultRepairItems fr in frs)
			{
				node = _tree.Add(null, 0, "", 6);

				string t = fr.time.ToString();
				// Node text is the time, then the user in brackets and the comment on a new line,
				// each added only if non-blank.
				if (fr.user.Trim() != "")
					t += String.Format(" ({0})", fr.user);
				if (fr.comment.Trim() != "")
					t += String.Format("\n{0}", fr.comment);
				node.Text = t;
				readItems(node, fr, hd);
				node.Data = fr;
			}
			_tree.EndUpdate();
			// History is read-only, so editing and saving are switched off.
			_grid.Enabled = false;
			saveButton.Enabled = false;
		}

		private void readItems(ksNode node, FaultRepairItems items, weldeMex.MnemoStorage.HistoryData history)
		{
			// Scans from the newest history entry backwards and uses the first one not later than
			// the record's time. With entries at 10:00, 12:00 and 14:00 and a record at 13:00, it
			// uses 12:00.
			for (int i = history.history.Length - 1; i >= 0; i--)
				if (history.history[i].time <= items.time)
				{
					if (_tempTree == null)
						_tempTree = new PointsTree();

					// The reader must take the settings, then the modules tree, then the points
					// tree, in this order; the settings are read only to move past them.
					using (MemoryStream stream = new MemoryStream(Zip.unzip(history.structure[i].bytes)))
					using (BinaryReader reader = new BinaryReader(stream))
					{
						(new Settings()).read(reader);
						if (_tempModulesTree == null)
							_tempModulesTree = new ModulesTree(null, true);
						_tempModulesTree.readConfig(reader);
						_tempTree.readConfig(reader);
					}

					foreach (FaultRepairItemState item in items.items)
					{
						ksNode source = _tempTree.getItem(item.device, item.id);
						ksNode n = _tree.Add(node, 0, Path.Combine(_tempTree.GetNodePath(source)), source.ImageIndex);
						// The new node shares the same ItemData object as the temp tree node, so
						// the stored state below is written into that object.
						n.Data = source.Data;
						((ItemData)n.Data).faultRepair = item.state;
					}
					// Only the first matching snapshot is used; if none matches, the record node
					// gets no children.
					break;
				}
		}
		#endregion

		#region Работа с конфигурацией
		private FaultRepairItemState[] getConfig()
		{
			ItemData[] items = getFaultRepairItems();
			FaultRepairItemState[] result = new FaultRepairItemState[items.Length];
			for (int i = 0; i < items.Length; i++)
				result[i] = new FaultRepairItemState() { device = items[i].device, id = items[i].id, state = items[i].faultRepair };
			return result;
		}

		private ItemData[] getFaultRepairItems()
		{
			List<ItemData> result = new List<ItemData>();
			// Walks from the first node through Next and collects only tag nodes whose state is
			// not None.
			for (ksNode node = _tree.Nodes.First; node != null; node = node.Next)
				if (weldeMexTree.IsTag(node))
				{
					ItemData id = (ItemData)node.Data;
					if (id.faultRepair != FaultRepairState.None)
						result.Add((ItemData)node.Data);
				}
			return result.ToArray();
		}

		private byte[] getImage()
		{
			FaultRepairItems fs = new FaultRepairItems();
			// Only the items are serialized; time, user and comment stay unset, so they never
			// affect the change check.
			fs.items = getConfig();
			return fs.itemsToBytes();
		}
		#endregion

		#region Designer code
		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
				components.Dispose();
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.panel2 = new System.Windows.Forms.Panel();
            this.radioButton2 = new System.Windows.Forms.RadioButton();
            this.radioButton1 = new System.Windows.Forms.RadioButton();
            this.saveButton = new System.Windows.Forms.Button();
            this.closeButton = new System.Windows.Forms.Button();
            this.panel1 = new System.Windows.Forms.Panel();
            this.panel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.radioButton2);
            this.panel2.Controls.Add(this.radioButton1);
            this.panel2.Controls.Add(this.saveButton);
            this.panel2.Controls.Add(this.closeButton);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel2.Location = new System.Drawing.Point(0, 570);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(406, 47);
            this.panel2.TabIndex = 10;
            // 
            // radioButton2
            // 
            this.radioButton2.AutoSize = true;
            this.radioButton2.Location = new System.Drawing.Point(12, 24);
            this.radioButton2.Name = "radioButton2";
            this.radioButton2.Size = new System.Drawing.Size(127, 17);
            this.radioButton2.TabIndex = 4;
            this.radioButton2.Text = "История изменений";
            this.radioButton2.UseVisualStyleBackColor = true;
            this.radioButton2.Click += new System.EventHandler(this.radioButton2_Click);
            // 
            // radioButton1
            // 
            this.radioButton1.AutoSize = true;
            this.radioButton1.Checked = true;
            this.radioButton1.Location = new System.Drawing.Point(12, 6);
            this.radioButton1.Name = "radioButton1";
            this.radioButton1.Size = new System.Drawing.Size(126, 17);
            this.radioButton1.TabIndex = 0;
            this.radioButton1.TabStop = true;
            this.radioButton1.Text = "Текущее состояние";
            this.radioButton1.UseVisualStyleBackColor = true;
            this.radioButton1.Click += new System.EventHandler(this.radioButton1_Click);
            // 
            // saveButton
            // 
            this.saveButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.saveButton.Enabled = false;
            this.saveButton.Location = new System.Drawing.Point(238, 12);
            this.saveButton.Name = "saveButton";
            this.saveButton.Size = new System.Drawing.Size(75, 23);
            this.saveButton.TabIndex = 2;
            this.saveButton.Text = "Сохранить";
            this.saveButton.UseVisualStyleBackColor = true;
            this.saveButton.Click += new System.EventHandler(this.saveButton_Click);
            // 
            // closeButton
            // 
            this.closeButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.closeButton.Location = new System.Drawing.Point(319, 12);
            this.closeButton.Name = "closeButton";
            this.closeButton.Size = new System.Drawing.Size(75, 23);
            this.closeButton.TabIndex = 1;
            this.closeButton.Text = "Закрыть";
            this.closeButton.UseVisualStyleBackColor = true;
            this.closeButton.Click += new System.EventHandler(this.closeButton_Click);
            // 
            // panel1
            // 
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(406, 570);
            this.panel1.TabIndex = 11;
            // 
            // FaultRepairForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(406, 617);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.panel2);
            this.MinimizeBox = false;
            this.Name = "FaultRepairForm";
            this.Text = "Редактирование установок \"Отказ-ремонт\"";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FaultRepairForm_FormClosing);
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            this.ResumeLayout(false);
        }
		#endregion
		#endregion
	}
}

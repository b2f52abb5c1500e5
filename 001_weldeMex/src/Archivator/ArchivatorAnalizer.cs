/*
 * Shows a live log of archive saves: Start subscribes to the archivator form's OnSave event, and
 * each raised save becomes a root tree node with one child per saved item. The grid beside the
 * tree draws each row's values through CellPaint, which uses getStr to read the root's tick count
 * or the child's measure. Stop unsubscribes. Closing the window also unsubscribes while recording
 * is on, so the form does not keep calling a closed window. Clear is disabled during recording, so
 * nodes can only be cleared while nothing is being added.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using weldeMex.KS;
using weldeMex.Device;

namespace weldeMex.Archivator
{
    public class ArchivatorAnalizer : Form
    {
        private Panel panel1;
        private System.ComponentModel.IContainer components;
        private Button closeButton;
        private ksTree _tree;
        private ksGrid _grid;
        private Button stopButton;
        private Button startButton;
        private ArchivatorForm _form;
        private Button clearButton;
        private Button deleteButton;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.panel1 = new System.Windows.Forms.Panel();
            this.deleteButton = new System.Windows.Forms.Button();
            this.clearButton = new System.Windows.Forms.Button();
            this.stopButton = new System.Windows.Forms.Button();
            this.startButton = new System.Windows.Forms.Button();
            this.closeButton = new System.Windows.Forms.Button();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            //
            // panel1
            //
            this.panel1.Controls.Add(this.deleteButton);
            this.panel1.Controls.Add(this.clearButton);
            this.panel1.Controls.Add(this.stopButton);
            this.panel1.Controls.Add(this.startButton);
            this.panel1.Controls.Add(this.closeButton);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel1.Location = new System.Drawing.Point(0, 434);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(714, 51);
            this.panel1.TabIndex = 0;
            //
            // deleteButton
            //
            this.deleteButton.Location = new System.Drawing.Point(312, 6);
            this.deleteButton.Name = "deleteButton";
            this.deleteButton.Size = new System.Drawing.Size(114, 39);
            this.deleteButton.TabIndex = 4;
            this.deleteButton.Text = "Удалить\r\nвыбранный узел";
            this.deleteButton.UseVisualStyleBackColor = true;
            this.deleteButton.Click += new System.EventHandler(this.deleteButton_Click);
            //
            // clearButton
            //
            this.clearButton.Location = new System.Drawing.Point(231, 6);
            this.clearButton.Name = "clearButton";
            this.clearButton.Size = new System.Drawing.Size(75, 39);
            this.clearButton.TabIndex = 3;
            this.clearButton.Text = "Очистить";
            this.clearButton.UseVisualStyleBackColor = true;
            this.clearButton.Click += new System.EventHandler(this.clearButton_Click);
            //
            // stopButton
            //
            this.stopButton.Enabled = false;
            this.stopButton.Location = new System.Drawing.Point(90, 6);
            this.stopButton.Name = "stopButton";
            this.stopButton.Size = new System.Drawing.Size(75, 39);
            this.stopButton.TabIndex = 2;
            this.stopButton.Text = "Стоп";
            this.stopButton.UseVisualStyleBackColor = true;
            this.stopButton.Click += new System.EventHandler(this.stopButton_Click);
            //
            // startButton
            //
            this.startButton.Location = new System.Drawing.Point(9, 6);
            this.startButton.Name = "startButton";
            this.startButton.Size = new System.Drawing.Size(75, 39);
            this.startButton.TabIndex = 1;
            this.startButton.Text = "Старт";
            this.startButton.UseVisualStyleBackColor = true;
            this.startButton.Click += new System.EventHandler(this.start_Click);
            //
            // closeButton
            //
            this.closeButton.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.closeButton.Location = new System.Drawing.Point(627, 6);
            this.closeButton.Name = "closeButton";
            this.closeButton.Size = new System.Drawing.Size(75, 39);
            this.closeButton.TabIndex = 0;
            this.closeButton.Text = "Закрыть";
            this.closeButton.UseVisualStyleBackColor = true;
            this.closeButton.Click += new System.EventHandler(this.close_Click);
            //
            // ArchivatorAnalizer
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6.0F, 13.0F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(714, 485);
            this.Controls.Add(this.panel1);
            this.MinimizeBox = false;
            this.Name = "ArchivatorAnalizer";
            this.Text = "Анализатор записанных данных";
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        public ArchivatorAnalizer(ArchivatorForm form)
        {
            InitializeComponent();

            _form = form;
            // The container is brought to the front before Dock is set to Fill, so it fills the
            // space left above the bottom-docked button panel.
            ksContainer cont = new ksContainer2();
            cont.Parent = this;
            cont.BringToFront();
            cont.Dock = DockStyle.Fill;
            cont.SplitterDistance = 320;

            _tree = cont.Tree;
            _tree.DefaultStyle.Images = Images.ImageList;
            _grid = cont.AddGrid(100, 100);
            // Column IDs 1 to 5 are the keys that getStr switches on, so renumbering a column
            // means changing that switch too.
            _grid.AddColumn(1, 80, "Значение", ContentAlignment.TopLeft, null);
            _grid.AddColumn(2, 70, "Качество", ContentAlignment.TopLeft, null);
            _grid.AddColumn(3, 70, "Время", ContentAlignment.TopLeft, null);
            _grid.AddColumn(4, 70, "Дата", ContentAlignment.TopLeft, null);
            _grid.AddColumn(5, 100, "Длительность записи, мсек.", ContentAlignment.TopCenter, null);
            _grid.CellPaint += new CellPaintEventHandler(grid_CellPaint);
            this._grid.AllowColumnSize = true;
            this.FormClosed += new FormClosedEventHandler(analizer_FormClosed);

        }

        private void start_Click(object sender, EventArgs e)
        {
            // Start is disabled right after subscribing, so the handler cannot be attached twice.
            _form.OnSave += new SaveTableEventHandler(OnSave);

            startButton.Enabled = false;
            stopButton.Enabled = true;
            clearButton.Enabled = false;
        }

        private void stopButton_Click(object sender, EventArgs e)
        {
            // A new delegate for the same method and target compares equal to the one added, so
            // this removes the subscription made in start_Click.
            _form.OnSave -= new SaveTableEventHandler(OnSave);

            startButton.Enabled = true;
            stopButton.Enabled = false;
            clearButton.Enabled = true;
        }

        private void close_Click(object sender, EventArgs e)
        {
            // An enabled Stop button means recording is on and the handler is still attached.
            if (stopButton.Enabled) _form.OnSave -= new SaveTableEventHandler(OnSave);
            Close();
        }

        private void analizer_FormClosed(object sender, FormClosedEventArgs e)
        {
            // This also runs after close_Click has already unsubscribed; removing a handler that
            // is no longer attached has no effect.
            if (stopButton.Enabled) _form.OnSave -= new SaveTableEventHandler(OnSave);
        }

        private void clearButton_Click(object sender, EventArgs e)
        {
            _tree.Nodes.Clear();
        }

        /// <summary>
        /// Called on whichever thread raises OnSave; the work is marshalled to the tree's
        /// thread, so the nodes are added on that thread.
        /// </summary>
        private void OnSave(object sender, SaveTableEventArgs e)
        {
            // Invoke blocks the raising thread until the nodes have been added on the tree's
            // thread.
            if (_tree.InvokeRequired)
            {
                _tree.Invoke(new SaveTableEventHandler(OnSave), sender, e);
                return;
            }
            _tree.BeginUpdate();
            // The root's ID is the event's tickCount, which column 5 shows as the recording
            // duration; the label is the table name plus the local time of arrival.
            ksNode rnode = _tree.Add(null, e.tickCount,
                string.Format("{0} ({1})", e.table, DateTime.Now.ToString()), 6);
            for (int i = 0; i < e.list.Length; i++)
            {
                ArchivatorItem item = (ArchivatorItem)e.list[i];
                // The tag type from the item id picks the icon through getImageIndex.
                ushort rtType = OpcDevice.GetTypeIndex(item.item.id);
                ksNode node = _tree.Add(rnode, 0,
                    string.Format("{0}/{1}", item.item.device, item.item.id),
                    getImageIndex(rtType));
                // getStr later casts Data back to Item to read measure fields.
                node.Data = item.item.Clone();
            }
            // doEndUpdate closes the BeginUpdate above so the tree redraws with the new nodes.
            _tree.Invoke(new InvokeDelegate(doEndUpdate));
        }

        private void doEndUpdate()
        {
            _tree.EndUpdate();
        }

        private void grid_CellPaint(object sender, CellPaintEventArgs e)
        {
            string s = getStr(e.Node, e.Column);
            if (s != null)
                _grid.DrawString(s, e.Rect, ContentAlignment.MiddleRight, true, _grid.Font,
                    e.Node.Focused && e.Column.Focused ? Brushes.White : Brushes.Black, e.Graphics);
        }

        /// <summary>
        /// Root nodes (level 0) fill only column 5. Child nodes fill columns 1 to 4 from their
        /// Item, so a child row in column 4 shows the measure date. Any other case returns null,
        /// and grid_CellPaint then draws nothing.
        /// </summary>
        private string getStr(ksNode node, GridColumn column)
        {
            if (node != null)
            {
                if (node.Level == 0)
                {
                    switch (column.ID)
                    {
                        case 5: return node.ID.ToString();
                    }
                }
                else
                {
                    Item item = (Item)node.Data;
                    switch (column.ID)
                    {
                        case 1: return item.measure.value.ToString();
                        case 2: return item.measure.quality.ToString();
                        case 3: return item.measure.time.ToLongTimeString();
                        case 4: return item.measure.time.ToShortDateString();
                        default: break;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// BI, AI and AO tags share icon 1; a type not listed gets icon 0.
        /// </summary>
        private int getImageIndex(int tagType)
        {
            switch (tagType)
            {
                case (int)RealTimeTypes.Period: return 2;
                case (int)RealTimeTypes.RegTag: return 3;
                case (int)RealTimeTypes.User: return 4;
                case (int)RealTimeTypes.BI:
                case (int)RealTimeTypes.AI:
                case (int)RealTimeTypes.AO: return 1;
                default: return 0;
            }
        }

        private void deleteButton_Click(object sender, EventArgs e)
        {
            // Does nothing when no node has focus.
            if (_tree.FocusedNode != null)
                _tree.FocusedNode.Free();
        }
    }
}

/*
 * Shows a live tree of the tags held by each OPC device in the shared UdpData, with a grid that
 * paints each tag's value, quality, time and date. A timer calls fill on every tick. fill walks
 * every non-null device, each non-null data array of that device and each slot whose timestamp
 * differs from DateTime.MinValue, and adds any missing device, array or tag node in ascending ID
 * order. Nodes are only added here, never removed. Cell text is not stored: grid_CellPaint asks
 * getStr, which rebuilds the tag ID from the node's array and slot and reads the current value
 * from the device kept in the root node's Data.
 */
namespace weldeMex.Device
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;
    using weldeMex.KS;

    public class CurrentsAnalizator : Form
    {
        private IContainer components = null;
        private ksTree _tree;
        private ksGrid _grid;
        private UdpData _udpData;
        private Button closeButton;
        private Panel panel1;
        private Timer timer1;

        public CurrentsAnalizator(UdpData data)
        {
            InitializeComponent();
            _udpData = data;
            ksContainer splitter = new ksContainer2();
            splitter.Parent = this;
            splitter.BringToFront();
            splitter.Dock = DockStyle.Fill;
            splitter.SplitterDistance = 170;
            _tree = splitter.Tree;
            _tree.DefaultStyle.Images = weldeMex.Images.ImageList;
            _grid = splitter.AddGrid(100, 100);
            // Column IDs 1 to 4 are the keys getStr switches on, so a change to a column ID here
            // needs the matching case there.
            _grid.AddColumn(1, 70, "Значение", ContentAlignment.TopLeft, null);
            _grid.AddColumn(2, 70, "Качество", ContentAlignment.TopLeft, null);
            _grid.AddColumn(3, 70, "Время", ContentAlignment.TopLeft, null);
            _grid.AddColumn(4, 70, "Дата", ContentAlignment.TopLeft, null);
            // Cells are painted on demand instead of holding text, so every repaint shows the
            // device's current values.
            _grid.CellPaint += new CellPaintEventHandler(grid_CellPaint);
            _grid.AllowColumnSize = true;
        }

        /// <summary>
        /// Slots whose time is DateTime.MinValue count as never received and get no node. Once a
        /// node exists it stays, even if its time later returns to MinValue. BeginUpdate and
        /// EndUpdate bracket the pass so the tree redraws once per tick.
        /// </summary>
        private void fill()
        {
            _tree.BeginUpdate();
            for (int devid = 0; devid < _udpData.Devices.Length; devid++)
            {
                if (_udpData.Devices[devid] != null)
                {
                    ksNode n = getDevice(devid);
                    // Each device entry is cast to OpcDevice. _times[arrayid] is read as the
                    // timestamp array parallel to _data[arrayid] and is indexed by the same slot.
                    OpcDevice device = (OpcDevice) _udpData.Devices[devid];
                    for (int arrayid = 0; arrayid < device._data.Length; arrayid++)
                    {
                        Array array = device._data[arrayid];
                        if (array != null)
                        {
                            DateTime[] times = (DateTime[]) device._times[arrayid];
                            ksNode arrayNode = getArrayNode(arrayid, n.Children);
                            for (int index = 0; index < array.Length; index++)
                            {
                                if (times[index] != DateTime.MinValue)
                                {
                                    getNode(index, arrayNode.Children);
                                }
                            }
                        }
                    }
                }
            }
            _tree.EndUpdate();
        }

        private void close_Click(object sender, EventArgs e)
        {
            Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Text is right-aligned. The white brush is used only when both the row's node and the
        /// column are focused, and black otherwise.
        /// </summary>
        private void grid_CellPaint(object sender, CellPaintEventArgs e)
        {
            string str = getStr(e.Node, e.Column);
            if ((str != null) && (str != null))
            {
                _grid.DrawString(str, e.Rect, ContentAlignment.MiddleRight, true, _grid.Font, (e.Node.Focused && e.Column.Focused) ? Brushes.White : Brushes.Black, e.Graphics);
            }
        }

        /// <summary>
        /// Lays out a bottom panel holding the close button, and a timer that is enabled here. fill
        /// therefore starts running every 3000 ms (0xbb8) once the form's message loop runs.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            this.panel1 = new Panel();
            this.closeButton = new Button();
            this.timer1 = new Timer(this.components);
            this.panel1.SuspendLayout();
            base.SuspendLayout();
            this.panel1.Controls.Add(this.closeButton);
            this.panel1.Dock = DockStyle.Bottom;
            this.panel1.Location = new Point(0, 0x1d8);
            this.panel1.Name = "panel1";
            this.panel1.Size = new Size(0x1e3, 0x23);
            this.panel1.TabIndex = 1;
            this.closeButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.closeButton.Location = new Point(0x18c, 6);
            this.closeButton.Name = "closeButton";
            this.closeButton.Size = new Size(0x4b, 0x17);
            this.closeButton.TabIndex = 0;
            this.closeButton.Text = "Закрыть";
            this.closeButton.UseVisualStyleBackColor = true;
            this.closeButton.Click += new EventHandler(this.close_Click);
            this.timer1.Enabled = true;
            this.timer1.Interval = 0xbb8;
            this.timer1.Tick += new EventHandler(this.timer1_Tick);
            base.AutoScaleDimensions = new SizeF(6f, 13f);
            base.AutoScaleMode = AutoScaleMode.Font;
            base.ClientSize = new Size(0x1e3, 0x1fb);
            base.Controls.Add(this.panel1);
            base.MinimizeBox = false;
            base.Name = "CurrentsAnalizator";
            this.Text = "Текущее состояние тегов";
            this.panel1.ResumeLayout(false);
            base.ResumeLayout(false);
        }

        /// <summary>
        /// Maps an array ID to the image index for its tag nodes: 0 gives 2, 12 gives 3, 13 gives
        /// 4, 9 to 11 give 1, and anything else gives 0.
        /// </summary>
        private int getImageIndex(int tagType)
        {
            switch (tagType)
            {
                case 0:
                    return 2;
                case 12:
                    return 3;
                case 13:
                    return 4;
                case 9:
                case 10:
                case 11:
                    return 1;
            }
            return 0;
        }

        /// <summary>
        /// Only tag nodes produce text: their parent is an array node and their root is a device
        /// node. Device and array rows return null and stay blank.
        /// </summary>
        private string getStr(ksNode node, GridColumn column)
        {
            if ((node != null) && (node.Level == 2))
            {
                OpcDevice root = (OpcDevice) node.Root.Data;
                // The array ID goes above the 12 low bits that hold the slot index. For example,
                // array 2 and slot 5 give (2 << 12) + 5 = 8197.
                ushort tagID = (ushort) ((node.Parent.ID << 12) + node.ID);
                switch (column.ID)
                {
                    case 1:
                        return root.GetValue(tagID).ToString();

                    case 2:
                        return root.GetQuality(tagID).ToString();

                    case 3:
                        DateTime time = root.GetTime(tagID);
                        return time.ToLongTimeString();

                    case 4:
                        return root.GetTime(tagID).ToShortDateString();
                }
            }
            return null;
        }
        
        private void timer1_Tick(object sender, EventArgs e)
        {
            fill();
        }

        /// <summary>
        /// Finds the root node for device i and relies on root nodes being sorted by ID. The scan
        /// stops at the first larger ID and inserts the new node there. With IDs 1, 3, 7 and i = 5,
        /// it reaches 7 at position 2 and adds the device at index 2, which keeps the order for the
        /// next search. If no larger ID exists, the node is appended.
        /// </summary>
        ksNode getDevice(int i)
        {
            for (int j = 0; j < _tree.Nodes.Count; j++)
            {
                ksNode node = _tree.Nodes[j];
                if (node.ID == i)
                {
                    return node;
                }
                if (node.ID > i)
                {
                    return addDevice(j, i);
                }
            }
            return addDevice(_tree.Nodes.Count, i);
        }
        ksNode addDevice(int index, int id)
        {
            // The node's Data holds the device object itself, and getStr reads it back through
            // node.Root.Data.
            ksNode node = _tree.Add(null, id, string.Format("Device_{0}", id), 8);
            node.Index = index;
            node.Data = _udpData.Devices[id];
            return node;
        }
        /// <summary>
        /// Uses the same ordered find-or-insert as getDevice, one level down among a device's array
        /// nodes.
        /// </summary>
        ksNode getArrayNode(int i, ksNodes nodes)
        {
            for (int j = 0; j < nodes.Count; j++)
            {
                ksNode node = nodes[j];
                if (node.ID == i)
                {
                    return node;
                }
                if (node.ID > i)
                {
                    return addArrayNode(j, i, nodes);
                }
            }
            return addArrayNode(nodes.Count, i, nodes);
        }
        ksNode addArrayNode(int index, int id, ksNodes nodes)
        {
            // The caption comes from ItemData.getType applied to the array ID shifted into the
            // same upper bits that tag IDs use. That value equals the tag ID of slot 0 of the
            // array.
            ksNode node = _tree.Add(nodes.Owner, id, ItemData.getType((ushort) (id << 12)), 6);
            node.Index = index;
            return node;
        }
        /// <summary>
        /// Uses the same ordered find-or-insert among an array node's tag nodes. fill ignores the
        /// returned node; only its creation matters there.
        /// </summary>
        ksNode getNode(int i, ksNodes nodes)
        {
            for (int j = 0; j < nodes.Count; j++)
            {
                ksNode node = nodes[j];
                if (node.ID == i)
                {
                    return node;
                }
                if (node.ID > i)
                {
                    return addNode(j, i, nodes);
                }
            }
            return addNode(nodes.Count, i, nodes);
        }
        ksNode addNode(int index, int id, ksNodes nodes)
        {
            // The caption shows the combined tag ID, the same value getStr computes. For example,
            // array 1 and slot 3 give 4096 + 3 = 4099.
            int caption = (nodes.Owner.ID << 12) + id;
            ksNode node = _tree.Add(nodes.Owner, id, caption.ToString(), getImageIndex(nodes.Owner.ID));
            node.Index = index;
            return node;
        }
    }
}

/*
 * Lets the user build named sets of DataMan items in a two-level tree. Top-level nodes are sets,
 * and their children hold a DataMan in data. A caller assigns DataMen to fill the add drop-down
 * and Sets to load the tree. Clicking OK rebuilds Sets from the tree, so the caller reads Sets
 * after the dialog returns OK. Toolbar buttons, keys and double-click all act on the focused node,
 * and tree_PostChange recomputes which buttons are usable. Image 1 marks an item and image 2 the
 * focused item; PreChange and PostChange swap them as focus moves.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace weldeMex.KS
{
    public class DataMenEditor : Form
    {
        private System.ComponentModel.IContainer components;
        private ToolStrip toolStrip1;
        private ToolStripButton newSet;
        private ToolStripSeparator toolStripSeparator2;
        private ToolStripDropDownButton addDm;
        private ToolStripSeparator toolStripSeparator3;
        private ToolStripButton editButton;
        private ToolStripButton upButton;
        private ToolStripButton downButton;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripButton deleteButton;
        internal System.Windows.Forms.Button button1;
        internal System.Windows.Forms.Button button2;
        private ImageList imageList1;
        private Panel panel1;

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
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DataMenEditor));
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.newSet = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.addDm = new System.Windows.Forms.ToolStripDropDownButton();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.editButton = new System.Windows.Forms.ToolStripButton();
            this.upButton = new System.Windows.Forms.ToolStripButton();
            this.downButton = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.deleteButton = new System.Windows.Forms.ToolStripButton();
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.button1 = new System.Windows.Forms.Button();
            this.button2 = new System.Windows.Forms.Button();
            this.panel1 = new System.Windows.Forms.Panel();
            this.toolStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // toolStrip1
            // 
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.newSet,
            this.toolStripSeparator2,
            this.addDm,
            this.toolStripSeparator3,
            this.editButton,
            this.upButton,
            this.downButton,
            this.toolStripSeparator1,
            this.deleteButton});
            this.toolStrip1.Location = new System.Drawing.Point(0, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(212, 25);
            this.toolStrip1.TabIndex = 4;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // newSet
            // 
            this.newSet.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.newSet.Image = global::weldeMex.Properties.Resources.folder;
            this.newSet.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.newSet.Name = "newSet";
            this.newSet.Size = new System.Drawing.Size(23, 22);
            this.newSet.ToolTipText = "Add a new set";
            this.newSet.Click += new System.EventHandler(this.newSet_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(6, 25);
            // 
            // addDm
            // 
            this.addDm.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.addDm.Image = ((System.Drawing.Image)(resources.GetObject("addDm.Image")));
            this.addDm.ImageTransparentColor = System.Drawing.Color.Silver;
            this.addDm.Name = "addDm";
            this.addDm.Size = new System.Drawing.Size(29, 22);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(6, 25);
            // 
            // editButton
            // 
            this.editButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.editButton.Image = global::weldeMex.Properties.Resources._edit;
            this.editButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.editButton.Name = "editButton";
            this.editButton.Size = new System.Drawing.Size(23, 22);
            this.editButton.ToolTipText = "Edit";
            this.editButton.Click += new System.EventHandler(this.editButton_Click);
            // 
            // upButton
            // 
            this.upButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.upButton.Image = global::weldeMex.Properties.Resources.up;
            this.upButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.upButton.Name = "upButton";
            this.upButton.Size = new System.Drawing.Size(23, 22);
            this.upButton.ToolTipText = "Move up";
            this.upButton.Click += new System.EventHandler(this.upButton_Click);
            // 
            // downButton
            // 
            this.downButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.downButton.Image = global::weldeMex.Properties.Resources.down;
            this.downButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.downButton.Name = "downButton";
            this.downButton.Size = new System.Drawing.Size(23, 22);
            this.downButton.ToolTipText = "Move down";
            this.downButton.Click += new System.EventHandler(this.downButton_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 25);
            // 
            // deleteButton
            // 
            this.deleteButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.deleteButton.Image = global::weldeMex.Properties.Resources._delete;
            this.deleteButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.deleteButton.Name = "deleteButton";
            this.deleteButton.Size = new System.Drawing.Size(23, 22);
            this.deleteButton.ToolTipText = "Delete";
            this.deleteButton.Click += new System.EventHandler(this.deleteButton_Click);
            // 
            // imageList1
            // 
            this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
            this.imageList1.TransparentColor = System.Drawing.Color.Magenta;
            this.imageList1.Images.SetKeyName(0, "Папка2.bmp");
            this.imageList1.Images.SetKeyName(1, "dm.bmp");
            this.imageList1.Images.SetKeyName(2, "dm3.bmp");
            // 
            // button1
            // 
            this.button1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.button1.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.button1.Location = new System.Drawing.Point(24, 270);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(83, 23);
            this.button1.TabIndex = 6;
            this.button1.Text = "OK";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            this.button1.KeyDown += new System.Windows.Forms.KeyEventHandler(this.button1_KeyDown);
            // 
            // button2
            // 
            this.button2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.button2.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.button2.Location = new System.Drawing.Point(112, 270);
            this.button2.Name = "button2";
            this.button2.Size = new System.Drawing.Size(84, 23);
            this.button2.TabIndex = 7;
            this.button2.Text = "Cancel";
            this.button2.UseVisualStyleBackColor = true;
            this.button2.KeyDown += new System.Windows.Forms.KeyEventHandler(this.button1_KeyDown);
            // 
            // panel1
            // 
            this.panel1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.panel1.Location = new System.Drawing.Point(0, 25);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(212, 236);
            this.panel1.TabIndex = 8;
            // 
            // DataMenEditor
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(212, 299);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.button2);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.toolStrip1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
            this.MinimumSize = new System.Drawing.Size(220, 325);
            this.Name = "DataMenEditor";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "DataMenSets editor";
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        /// <summary>
        /// Built in the constructor rather than by the designer; docked into panel1 so it fills the
        /// area between the toolbar and the OK/Cancel buttons.
        /// </summary>
        ksTree tree;
        /// <summary>
        /// Replaced by a fresh object when OK is clicked, not edited in place.
        /// </summary>
        DataMenSets sets;
        /// <summary>
        /// Candidates offered in the add drop-down; null or empty keeps the add button disabled.
        /// </summary>
        List<DataMan> list;

        /// <summary>
        /// Creates the tree in code and wires its focus, drawing, double-click and key events to
        /// the handlers below.
        /// </summary>
        public DataMenEditor()
        {
            InitializeComponent();

            tree = new ksTree();
            tree.Parent = panel1;
            tree.Dock = System.Windows.Forms.DockStyle.Fill;
            tree.DrawHorzLines = false;
            tree.RowClickFocus = true;
            // imageList1 supplies index 0 for sets, 1 for items and 2 for the focused item.
            tree.defaultStyle.Images = imageList1;
            tree.defaultStyle.PlusMinusSize = 12;
            tree.PreChange += new NodeCancelEventHandler(tree_PreChange);
            tree.PlusMinusDraw += new NodePlusMunusDrawEventHandler(tree_PlusMinusDraw);
            tree.PostChange += new NodeEventHandler(tree_PostChange);
            tree.NodeDblClick += new NodeMouseEventHandler(tree_NodeDblClick);
            tree.KeyDown += new System.Windows.Forms.KeyEventHandler(tree_KeyDown);
        }

        public DataMenSets Sets
        {
            get { return sets; }
            // Builds one top-level node per set with its items as children, inside
            // BeginUpdate/EndUpdate. The PostChange call at the end runs even for null so the
            // toolbar matches the current focus.
            set
            {
                sets = value;
                if (sets != null)
                {
                    tree.BeginUpdate();
                    for (int i = 0; i < sets.Count; i++)
                    {
                        DataMen m = sets[i];
                        ksNode n = addSet(m.name);
                        for (int j = 0; j < m.Count; j++)
                            addDataMan(n, m[j]);
                    }
                    tree.EndUpdate();
                }
                tree_PostChange(null, new NodeEventArgs(tree.focusedNode));
            }
        }

        /// <summary>
        /// Adds one menu item per DataMan, tagged with that object, and appends to any items
        /// already in the drop-down. Enabling here depends only on the list, not on the focused
        /// node.
        /// </summary>
        public List<DataMan> DataMen
        {
            set
            {
                list = value;
                addDm.Enabled = (list != null && list.Count > 0);
                if (list != null)
                {
                    for (int i = 0; i < list.Count; i++)
                    {
                        ToolStripMenuItem mi = new ToolStripMenuItem(ksHelper.componentName(list[i]));
                        mi.Tag = list[i];
                        mi.Click += new EventHandler(addDmClick);
                        addDm.DropDownItems.Add(mi);
                    }
                }
            }
        }

        /// <summary>
        /// Appends the tagged DataMan under the focused node, then expands that node if needed so
        /// the new child shows.
        /// </summary>
        private void addDmClick(object sender, EventArgs e)
        {
            tree.BeginUpdate();
            ksNode n = tree.focusedNode;
            ToolStripMenuItem mi = (ToolStripMenuItem)sender;
            addDataMan(n, (DataMan)mi.Tag);
            if (!n.Expanded) n._doExpand(false);
            tree.EndUpdate();
        }

        /// <summary>
        /// Top-level set node; its text becomes the set name when OK rebuilds Sets.
        /// </summary>
        private ksNode addSet(string name)
        {
            ksNode n = tree.nodes.Add();
            n.Text = name;
            n._setRowSelect(true);
            n._setVisible(true);
            return n;
        }

        /// <summary>
        /// If filling the new child throws, the half-built node is freed and the error is
        /// swallowed, so no item is added.
        /// </summary>
        private void addDataMan(ksNode n, DataMan m)
        {
            ksNode cn = n._getChildren().Add();
            try
            {
                cn.Text = ksHelper.componentName(m);
                cn._setImageIndex(1);
                cn.data = m;
                cn._setRowSelect(true);
                cn._setVisible(true);
            }
            catch
            {
                cn._doFree();
            }
        }

        /// <summary>
        /// Runs on OK before the dialog closes. Sets and their items are read in current display
        /// order, so moves made with up/down are kept. Each child's data is cast back to DataMan.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            sets = new DataMenSets();
            for (int i = 0; i < tree.nodes.nodes.Count; i++)
            {
                ksNode n = tree.nodes[i];
                DataMen m = new DataMen();
                sets.Add(m);
                m.name = n.text;
                for (int j = 0; j < n._getChildren().nodes.Count; j++)
                    m.Add((DataMan)n._getChildren()[j].data);
            }
        }

        /// <summary>
        /// Replaces the default expander with the plus or minus image, inset 2 px into the expander
        /// rectangle.
        /// </summary>
        private void tree_PlusMinusDraw(object sender, NodePlusMinusDrawEventArgs e)
        {
            e.Graphics.DrawImage(e.Node.Expanded ? Images.minus : Images.plus, new System.Drawing.Point(e.PlusMinusRect.X + 2, e.PlusMinusRect.Y + 2));
            e.DoDefaultDraw = false;
        }

        /// <summary>
        /// Adds a set with a free name, focuses it and starts in-place editing so it can be renamed
        /// at once.
        /// </summary>
        private void newSet_Click(object sender, EventArgs e)
        {
            ksNode n = addSet(getUniqueName());
            n._setFocused(true);
            n._doEdit();
        }

        /// <summary>
        /// Tries DataMen1, DataMen2, and so on, and returns the first name no top-level set uses.
        /// With sets DataMen1 and DataMen3 present, it returns DataMen2.
        /// </summary>
        private string getUniqueName()
        {
            string name = "DataMen";
            int index = 1;
            for (; nameExists(name + index.ToString()); index++) ;
            return name + index.ToString();
        }

        private bool nameExists(string name)
        {
            for (int i = 0; i < tree.nodes.nodes.Count; i++)
                if (tree.nodes[i].Text == name) return true;
            return false;
        }

        /// <summary>
        /// Moves the focused node one place among its siblings; tree_PostChange disables this at
        /// the first position.
        /// </summary>
        private void upButton_Click(object sender, EventArgs e)
        {
            tree.focusedNode.Index--;
        }

        private void downButton_Click(object sender, EventArgs e)
        {
            tree.focusedNode.Index++;
        }

        private void deleteButton_Click(object sender, EventArgs e)
        {
            tree.focusedNode._doFree();
        }

        private void editButton_Click(object sender, EventArgs e)
        {
            tree.focusedNode._doEdit();
        }

        /// <summary>
        /// Add and edit are enabled only on a set (level 0), and add also needs a non-empty list.
        /// Up is enabled when the node is not first among its siblings, down when it is not last. A
        /// newly focused item gets image 2.
        /// </summary>
        private void tree_PostChange(object sender, NodeEventArgs e)
        {
            addDm.Enabled = (list != null && list.Count > 0 && e.Node != null && e.Node._getLevel() == 0);
            editButton.Enabled = addDm.Enabled;
            deleteButton.Enabled = (e.Node != null);
            upButton.Enabled = (e.Node != null && e.Node.index > 0);
            downButton.Enabled = (e.Node != null && e.Node.index < e.Node.owner.nodes.Count - 1);
            if (e.Node != null && e.Node._getLevel() == 1)
                e.Node._setImageIndex(2);
        }

        /// <summary>
        /// Only sets are renamed by double-click; items keep the name taken from their DataMan.
        /// </summary>
        private void tree_NodeDblClick(object sender, NodeMouseEventArgs e)
        {
            if (e.Node._getLevel() == 0)
                e.Node._doEdit();
        }

        private void tree_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.KeyCode)
            {
                // Delete removes the focused node and, for a set, its items with it.
                case System.Windows.Forms.Keys.Delete:
                    if (tree.focusedNode != null)
                        tree.focusedNode._doFree();
                    break;
                // Setting DialogResult closes the modal form as Cancel.
                case System.Windows.Forms.Keys.Escape:
                    DialogResult = System.Windows.Forms.DialogResult.Cancel;
                    break;
            }
        }

        /// <summary>
        /// Shared by both buttons so Escape cancels while either has focus.
        /// </summary>
        private void button1_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == System.Windows.Forms.Keys.Escape) DialogResult = System.Windows.Forms.DialogResult.Cancel;
        }

        /// <summary>
        /// Before focus moves away, restores image 1 on the focused item so only the newly focused
        /// item shows image 2.
        /// </summary>
        private void tree_PreChange(object sender, NodeCancelEventArgs e)
        {
            ksNode n = tree.focusedNode;
            if (n != null && n._getLevel() == 1)
                n._setImageIndex(1);
        }
    }
}

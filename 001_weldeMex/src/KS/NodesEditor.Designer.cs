namespace weldeMex.KS
{
  partial class NodesEditor
  {
    private System.ComponentModel.IContainer components = null;

    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Windows Form Designer generated code

    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(NodesEditor));
      this.panel1 = new System.Windows.Forms.Panel();
      this.invisibleBox = new System.Windows.Forms.CheckBox();
      this.button2 = new System.Windows.Forms.Button();
      this.button1 = new System.Windows.Forms.Button();
      this.imageList1 = new System.Windows.Forms.ImageList(this.components);
      this.toolStrip1 = new System.Windows.Forms.ToolStrip();
      this.RootButton = new System.Windows.Forms.ToolStripButton();
      this.ChildButton = new System.Windows.Forms.ToolStripButton();
      this.SiblingButton = new System.Windows.Forms.ToolStripButton();
      this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
      this.EditButton = new System.Windows.Forms.ToolStripButton();
      this.UpButton = new System.Windows.Forms.ToolStripButton();
      this.DownButton = new System.Windows.Forms.ToolStripButton();
      this.LeftButton = new System.Windows.Forms.ToolStripButton();
      this.RightButton = new System.Windows.Forms.ToolStripButton();
      this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
      this.DeleteButton = new System.Windows.Forms.ToolStripButton();
      this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
      this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
      this.styleButton = new System.Windows.Forms.ToolStripDropDownButton();
      this.defaultStyle = new System.Windows.Forms.ToolStripMenuItem();
      this.additionalStyles = new System.Windows.Forms.ToolStripMenuItem();
      this.toolStripSeparator5 = new System.Windows.Forms.ToolStripSeparator();
      this.dmButton = new System.Windows.Forms.ToolStripButton();
      this.styleMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
      this.defaultExt = new System.Windows.Forms.ToolStripMenuItem();
      this.dmMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
      this.noDataMenToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.panel2 = new System.Windows.Forms.Panel();
      this.panel1.SuspendLayout();
      this.toolStrip1.SuspendLayout();
      this.styleMenu.SuspendLayout();
      this.dmMenu.SuspendLayout();
      this.SuspendLayout();
      // 
      // panel1
      // 
      this.panel1.Controls.Add(this.invisibleBox);
      this.panel1.Controls.Add(this.button2);
      this.panel1.Controls.Add(this.button1);
      this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
      this.panel1.Location = new System.Drawing.Point(0, 387);
      this.panel1.Name = "panel1";
      this.panel1.Size = new System.Drawing.Size(967, 40);
      this.panel1.TabIndex = 1;
      // 
      // invisibleBox
      // 
      this.invisibleBox.AutoSize = true;
      this.invisibleBox.Location = new System.Drawing.Point(13, 12);
      this.invisibleBox.Name = "invisibleBox";
      this.invisibleBox.Size = new System.Drawing.Size(150, 17);
      this.invisibleBox.TabIndex = 2;
      this.invisibleBox.Text = "Really hide invisible nodes";
      this.invisibleBox.UseVisualStyleBackColor = true;
      this.invisibleBox.Click += new System.EventHandler(this.invisibleBox_Click);
      this.invisibleBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.button1_KeyDown);
      // 
      // button2
      // 
      this.button2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
      this.button2.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this.button2.Location = new System.Drawing.Point(880, 7);
      this.button2.Name = "button2";
      this.button2.Size = new System.Drawing.Size(75, 24);
      this.button2.TabIndex = 1;
      this.button2.Text = "Cancel";
      this.button2.UseVisualStyleBackColor = true;
      this.button2.KeyDown += new System.Windows.Forms.KeyEventHandler(this.button1_KeyDown);
      // 
      // button1
      // 
      this.button1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
      this.button1.DialogResult = System.Windows.Forms.DialogResult.OK;
      this.button1.Location = new System.Drawing.Point(799, 7);
      this.button1.Name = "button1";
      this.button1.Size = new System.Drawing.Size(75, 24);
      this.button1.TabIndex = 0;
      this.button1.Text = "OK";
      this.button1.UseVisualStyleBackColor = true;
      this.button1.Click += new System.EventHandler(this.button1_Click);
      this.button1.KeyDown += new System.Windows.Forms.KeyEventHandler(this.button1_KeyDown);
      // 
      // imageList1
      // 
      this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
      this.imageList1.TransparentColor = System.Drawing.Color.Magenta;
      this.imageList1.Images.SetKeyName(0, "checked.bmp");
      this.imageList1.Images.SetKeyName(1, "unchecked.bmp");
      this.imageList1.Images.SetKeyName(2, "ext.bmp");
      this.imageList1.Images.SetKeyName(3, "dm.bmp");
      // 
      // toolStrip1
      // 
      this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.RootButton,
            this.ChildButton,
            this.SiblingButton,
            this.toolStripSeparator1,
            this.EditButton,
            this.UpButton,
            this.DownButton,
            this.LeftButton,
            this.RightButton,
            this.toolStripSeparator2,
            this.DeleteButton,
            this.toolStripSeparator4,
            this.toolStripSeparator3,
            this.styleButton,
            this.toolStripSeparator5,
            this.dmButton});
      this.toolStrip1.Location = new System.Drawing.Point(0, 0);
      this.toolStrip1.Name = "toolStrip1";
      this.toolStrip1.Size = new System.Drawing.Size(967, 25);
      this.toolStrip1.TabIndex = 1;
      this.toolStrip1.Text = "toolStrip1";
      // 
      // RootButton
      // 
      this.RootButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
      this.RootButton.Image = weldeMex.Properties.Resources.root;
      this.RootButton.ImageTransparentColor = System.Drawing.Color.Magenta;
      this.RootButton.Name = "RootButton";
      this.RootButton.Size = new System.Drawing.Size(23, 22);
      this.RootButton.ToolTipText = "Add a root node";
      this.RootButton.Click += new System.EventHandler(this.rootButton_Click);
      // 
      // ChildButton
      // 
      this.ChildButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
      this.ChildButton.Image = weldeMex.Properties.Resources.child;
      this.ChildButton.ImageTransparentColor = System.Drawing.Color.Magenta;
      this.ChildButton.Name = "ChildButton";
      this.ChildButton.Size = new System.Drawing.Size(23, 22);
      this.ChildButton.ToolTipText = "Add a child node";
      this.ChildButton.Click += new System.EventHandler(this.childButton_Click);
      // 
      // SiblingButton
      // 
      this.SiblingButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
      this.SiblingButton.Image = weldeMex.Properties.Resources.sibling;
      this.SiblingButton.ImageTransparentColor = System.Drawing.Color.Magenta;
      this.SiblingButton.Name = "SiblingButton";
      this.SiblingButton.Size = new System.Drawing.Size(23, 22);
      this.SiblingButton.ToolTipText = "Add a sibling node";
      this.SiblingButton.Click += new System.EventHandler(this.siblingButton_Click);
      // 
      // toolStripSeparator1
      // 
      this.toolStripSeparator1.Name = "toolStripSeparator1";
      this.toolStripSeparator1.Size = new System.Drawing.Size(6, 25);
      // 
      // EditButton
      // 
      this.EditButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
      this.EditButton.Image = weldeMex.Properties.Resources._edit;
      this.EditButton.ImageTransparentColor = System.Drawing.Color.Magenta;
      this.EditButton.Name = "EditButton";
      this.EditButton.Size = new System.Drawing.Size(23, 22);
      this.EditButton.ToolTipText = "Edit the focused node";
      this.EditButton.Click += new System.EventHandler(this.editButton_Click);
      // 
      // UpButton
      // 
      this.UpButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
      this.UpButton.Image = weldeMex.Properties.Resources.up;
      this.UpButton.ImageTransparentColor = System.Drawing.Color.Magenta;
      this.UpButton.Name = "UpButton";
      this.UpButton.Size = new System.Drawing.Size(23, 22);
      this.UpButton.Click += new System.EventHandler(this.upButton_Click);
      // 
      // DownButton
      // 
      this.DownButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
      this.DownButton.Image = weldeMex.Properties.Resources.down;
      this.DownButton.ImageTransparentColor = System.Drawing.Color.Magenta;
      this.DownButton.Name = "DownButton";
      this.DownButton.Size = new System.Drawing.Size(23, 22);
      this.DownButton.Click += new System.EventHandler(this.downButton_Click);
      // 
      // LeftButton
      // 
      this.LeftButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
      this.LeftButton.Image = weldeMex.Properties.Resources.left;
      this.LeftButton.ImageTransparentColor = System.Drawing.Color.Magenta;
      this.LeftButton.Name = "LeftButton";
      this.LeftButton.Size = new System.Drawing.Size(23, 22);
      this.LeftButton.Click += new System.EventHandler(this.leftButton_Click);
      // 
      // RightButton
      // 
      this.RightButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
      this.RightButton.Image = weldeMex.Properties.Resources.right;
      this.RightButton.ImageTransparentColor = System.Drawing.Color.Magenta;
      this.RightButton.Name = "RightButton";
      this.RightButton.Size = new System.Drawing.Size(23, 22);
      this.RightButton.Click += new System.EventHandler(this.rightButton_Click);
      // 
      // toolStripSeparator2
      // 
      this.toolStripSeparator2.Name = "toolStripSeparator2";
      this.toolStripSeparator2.Size = new System.Drawing.Size(6, 25);
      // 
      // DeleteButton
      // 
      this.DeleteButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
      this.DeleteButton.Image = weldeMex.Properties.Resources._delete;
      this.DeleteButton.ImageTransparentColor = System.Drawing.Color.Magenta;
      this.DeleteButton.Name = "DeleteButton";
      this.DeleteButton.Size = new System.Drawing.Size(23, 22);
      this.DeleteButton.ToolTipText = "Delete the focused node";
      this.DeleteButton.Click += new System.EventHandler(this.deleteButton_Click);
      // 
      // toolStripSeparator4
      // 
      this.toolStripSeparator4.Name = "toolStripSeparator4";
      this.toolStripSeparator4.Size = new System.Drawing.Size(6, 25);
      // 
      // toolStripSeparator3
      // 
      this.toolStripSeparator3.Name = "toolStripSeparator3";
      this.toolStripSeparator3.Size = new System.Drawing.Size(6, 25);
      // 
      // styleButton
      // 
      this.styleButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
      this.styleButton.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.defaultStyle,
            this.additionalStyles});
      this.styleButton.Image = weldeMex.Properties.Resources.ext;
      this.styleButton.ImageTransparentColor = System.Drawing.Color.Silver;
      this.styleButton.Name = "styleButton";
      this.styleButton.Size = new System.Drawing.Size(29, 22);
      this.styleButton.ToolTipText = "Show the styles editor";
      // 
      // defaultStyle
      // 
      this.defaultStyle.Name = "defaultStyle";
      this.defaultStyle.Size = new System.Drawing.Size(163, 22);
      this.defaultStyle.Text = "Default style";
      this.defaultStyle.Click += new System.EventHandler(this.defaultStyle_Click);
      // 
      // additionalStyles
      // 
      this.additionalStyles.Name = "additionalStyles";
      this.additionalStyles.Size = new System.Drawing.Size(163, 22);
      this.additionalStyles.Text = "Additional styles";
      this.additionalStyles.Click += new System.EventHandler(this.addStyles_Click);
      // 
      // toolStripSeparator5
      // 
      this.toolStripSeparator5.Name = "toolStripSeparator5";
      this.toolStripSeparator5.Size = new System.Drawing.Size(6, 25);
      // 
      // dmButton
      // 
      this.dmButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
      this.dmButton.Image = weldeMex.Properties.Resources.dm;
      this.dmButton.ImageTransparentColor = System.Drawing.Color.Silver;
      this.dmButton.Name = "dmButton";
      this.dmButton.Size = new System.Drawing.Size(23, 22);
      this.dmButton.ToolTipText = "Show the DataMen editor";
      this.dmButton.Click += new System.EventHandler(this.dmButton_Click);
      // 
      // styleMenu
      // 
      this.styleMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.defaultExt});
      this.styleMenu.Name = "contextMenuStrip1";
      this.styleMenu.Size = new System.Drawing.Size(121, 26);
      // 
      // defaultExt
      // 
      this.defaultExt.Image = weldeMex.Properties.Resources.ext;
      this.defaultExt.ImageTransparentColor = System.Drawing.Color.Silver;
      this.defaultExt.Name = "defaultExt";
      this.defaultExt.Size = new System.Drawing.Size(120, 22);
      this.defaultExt.Tag = "-1";
      this.defaultExt.Text = "Default";
      this.defaultExt.Click += new System.EventHandler(this.extMenu_Click);
      // 
      // dmMenu
      // 
      this.dmMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.noDataMenToolStripMenuItem});
      this.dmMenu.Name = "dmMenu";
      this.dmMenu.Size = new System.Drawing.Size(145, 26);
      // 
      // noDataMenToolStripMenuItem
      // 
      this.noDataMenToolStripMenuItem.Image = weldeMex.Properties.Resources.stop;
      this.noDataMenToolStripMenuItem.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
      this.noDataMenToolStripMenuItem.ImageTransparentColor = System.Drawing.Color.Magenta;
      this.noDataMenToolStripMenuItem.Name = "noDataMenToolStripMenuItem";
      this.noDataMenToolStripMenuItem.Size = new System.Drawing.Size(144, 22);
      this.noDataMenToolStripMenuItem.Tag = "255";
      this.noDataMenToolStripMenuItem.Text = "No DataMen";
      this.noDataMenToolStripMenuItem.Click += new System.EventHandler(this.dmMenu_Click);
      // 
      // panel2
      // 
      this.panel2.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
      this.panel2.Location = new System.Drawing.Point(0, 25);
      this.panel2.Name = "panel2";
      this.panel2.Size = new System.Drawing.Size(967, 364);
      this.panel2.TabIndex = 3;
      // 
      // NodesEditor
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.ClientSize = new System.Drawing.Size(967, 427);
      this.Controls.Add(this.panel2);
      this.Controls.Add(this.toolStrip1);
      this.Controls.Add(this.panel1);
      this.MinimizeBox = false;
      this.Name = "NodesEditor";
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
      this.Text = "Nodes editor";
      this.panel1.ResumeLayout(false);
      this.panel1.PerformLayout();
      this.toolStrip1.ResumeLayout(false);
      this.toolStrip1.PerformLayout();
      this.styleMenu.ResumeLayout(false);
      this.dmMenu.ResumeLayout(false);
      this.ResumeLayout(false);
      this.PerformLayout();

    }

    #endregion

    private System.Windows.Forms.Panel panel1;
    private System.Windows.Forms.Button button2;
    private System.Windows.Forms.Button button1;
    private System.Windows.Forms.ToolStrip toolStrip1;
    private System.Windows.Forms.ToolStripButton RootButton;
    private System.Windows.Forms.ToolStripButton ChildButton;
    private System.Windows.Forms.ToolStripButton SiblingButton;
    private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
    private System.Windows.Forms.ToolStripButton EditButton;
    private System.Windows.Forms.ToolStripButton UpButton;
    private System.Windows.Forms.ToolStripButton DownButton;
    private System.Windows.Forms.ToolStripButton LeftButton;
    private System.Windows.Forms.ToolStripButton RightButton;
    private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
    private System.Windows.Forms.ToolStripButton DeleteButton;
    private System.Windows.Forms.ImageList imageList1;
    private System.Windows.Forms.CheckBox invisibleBox;
    private System.Windows.Forms.ContextMenuStrip styleMenu;
    private System.Windows.Forms.ToolStripMenuItem defaultExt;
    private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
    private System.Windows.Forms.ToolStripSeparator toolStripSeparator5;
    private System.Windows.Forms.ToolStripButton dmButton;
    private System.Windows.Forms.ContextMenuStrip dmMenu;
    private System.Windows.Forms.ToolStripMenuItem noDataMenToolStripMenuItem;
    private System.Windows.Forms.ToolStripDropDownButton styleButton;
    private System.Windows.Forms.ToolStripMenuItem defaultStyle;
    private System.Windows.Forms.ToolStripMenuItem additionalStyles;
    private System.Windows.Forms.ToolStripSeparator toolStripSeparator4;
    private System.Windows.Forms.Panel panel2;
  }
}

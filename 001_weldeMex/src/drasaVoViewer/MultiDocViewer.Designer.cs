namespace weldeMex.drasaVoViewer
{
    partial class MultiDocViewer
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MultiDocViewer));
            this.menuStrip = new System.Windows.Forms.MenuStrip();
            this.fileMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.openMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.saveAsMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.closeMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.closeAllMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem2 = new System.Windows.Forms.ToolStripSeparator();
            this.previewMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.printMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem3 = new System.Windows.Forms.ToolStripSeparator();
            this.exitMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.viewMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.tabItem = new System.Windows.Forms.ToolStripMenuItem();
            this.tileVerItem = new System.Windows.Forms.ToolStripMenuItem();
            this.tileHorzItem = new System.Windows.Forms.ToolStripMenuItem();
            this.cascadItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripSeparator();
            this.openDialog = new System.Windows.Forms.OpenFileDialog();
            this.statusStrip = new System.Windows.Forms.StatusStrip();
            this.bulletLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this.statusLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this.saveDialog = new System.Windows.Forms.SaveFileDialog();
            this.printDialog = new System.Windows.Forms.PrintDialog();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.menuStrip.SuspendLayout();
            this.statusStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // menuStrip
            // 
            this.menuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fileMenuItem,
            this.viewMenuItem});
            this.menuStrip.Location = new System.Drawing.Point(0, 0);
            this.menuStrip.Name = "menuStrip";
            this.menuStrip.Size = new System.Drawing.Size(717, 24);
            this.menuStrip.TabIndex = 1;
            this.menuStrip.Text = "menuStrip1";
            // 
            // fileMenuItem
            // 
            this.fileMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.openMenuItem,
            this.saveAsMenuItem,
            this.closeMenuItem,
            this.closeAllMenuItem,
            this.toolStripMenuItem2,
            this.previewMenuItem,
            this.printMenuItem,
            this.toolStripMenuItem3,
            this.exitMenuItem});
            this.fileMenuItem.Name = "fileMenuItem";
            this.fileMenuItem.Size = new System.Drawing.Size(48, 20);
            this.fileMenuItem.Text = "Файл";
            // 
            // openMenuItem
            // 
            this.openMenuItem.Name = "openMenuItem";
            this.openMenuItem.Size = new System.Drawing.Size(233, 22);
            this.openMenuItem.Text = "Открыть";
            this.openMenuItem.Click += new System.EventHandler(this.openMenuItem_Click);
            // 
            // saveAsMenuItem
            // 
            this.saveAsMenuItem.Enabled = false;
            this.saveAsMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("saveAsMenuItem.Image")));
            this.saveAsMenuItem.Name = "saveAsMenuItem";
            this.saveAsMenuItem.Size = new System.Drawing.Size(233, 22);
            this.saveAsMenuItem.Text = "Сохранить как";
            this.saveAsMenuItem.Click += new System.EventHandler(this.saveAsMenuItem_Click);
            // 
            // closeMenuItem
            // 
            this.closeMenuItem.Enabled = false;
            this.closeMenuItem.ImageTransparentColor = System.Drawing.Color.Fuchsia;
            this.closeMenuItem.Name = "closeMenuItem";
            this.closeMenuItem.Size = new System.Drawing.Size(233, 22);
            this.closeMenuItem.Text = "Закрыть";
            this.closeMenuItem.Click += new System.EventHandler(this.closeMenuItem_Click);
            // 
            // closeAllMenuItem
            // 
            this.closeAllMenuItem.Enabled = false;
            this.closeAllMenuItem.ImageTransparentColor = System.Drawing.Color.Fuchsia;
            this.closeAllMenuItem.Name = "closeAllMenuItem";
            this.closeAllMenuItem.Size = new System.Drawing.Size(233, 22);
            this.closeAllMenuItem.Text = "Закрыть все";
            this.closeAllMenuItem.Click += new System.EventHandler(this.closeAllMenuItem_Click);
            // 
            // toolStripMenuItem2
            // 
            this.toolStripMenuItem2.Name = "toolStripMenuItem2";
            this.toolStripMenuItem2.Size = new System.Drawing.Size(230, 6);
            // 
            // previewMenuItem
            // 
            this.previewMenuItem.Enabled = false;
            this.previewMenuItem.Name = "previewMenuItem";
            this.previewMenuItem.Size = new System.Drawing.Size(233, 22);
            this.previewMenuItem.Text = "Предварительный просмотр";
            this.previewMenuItem.Click += new System.EventHandler(this.previewMenuItem_Click);
            // 
            // printMenuItem
            // 
            this.printMenuItem.Enabled = false;
            this.printMenuItem.Name = "printMenuItem";
            this.printMenuItem.Size = new System.Drawing.Size(233, 22);
            this.printMenuItem.Text = "Печать";
            this.printMenuItem.Click += new System.EventHandler(this.printMenuItem_Click);
            // 
            // toolStripMenuItem3
            // 
            this.toolStripMenuItem3.Name = "toolStripMenuItem3";
            this.toolStripMenuItem3.Size = new System.Drawing.Size(230, 6);
            // 
            // exitMenuItem
            // 
            this.exitMenuItem.Name = "exitMenuItem";
            this.exitMenuItem.Size = new System.Drawing.Size(233, 22);
            this.exitMenuItem.Text = "Выход";
            this.exitMenuItem.Click += new System.EventHandler(this.exitMenuItem_Click);
            // 
            // viewMenuItem
            // 
            this.viewMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tabItem,
            this.tileVerItem,
            this.tileHorzItem,
            this.cascadItem,
            this.toolStripMenuItem1});
            this.viewMenuItem.Name = "viewMenuItem";
            this.viewMenuItem.Size = new System.Drawing.Size(39, 20);
            this.viewMenuItem.Text = "Вид";
            // 
            // tabItem
            // 
            this.tabItem.Checked = true;
            this.tabItem.CheckState = System.Windows.Forms.CheckState.Checked;
            this.tabItem.Image = ((System.Drawing.Image)(resources.GetObject("tabItem.Image")));
            this.tabItem.Name = "tabItem";
            this.tabItem.Size = new System.Drawing.Size(212, 22);
            this.tabItem.Text = "Закладки";
            this.tabItem.Click += new System.EventHandler(this.viewItem_Click);
            // 
            // tileVerItem
            // 
            this.tileVerItem.Image = ((System.Drawing.Image)(resources.GetObject("tileVerItem.Image")));
            this.tileVerItem.Name = "tileVerItem";
            this.tileVerItem.Size = new System.Drawing.Size(212, 22);
            this.tileVerItem.Text = "Вертикальная мозаика";
            this.tileVerItem.Click += new System.EventHandler(this.viewItem_Click);
            // 
            // tileHorzItem
            // 
            this.tileHorzItem.Image = ((System.Drawing.Image)(resources.GetObject("tileHorzItem.Image")));
            this.tileHorzItem.Name = "tileHorzItem";
            this.tileHorzItem.Size = new System.Drawing.Size(212, 22);
            this.tileHorzItem.Text = "Горизонтальная мозаика";
            this.tileHorzItem.Click += new System.EventHandler(this.viewItem_Click);
            // 
            // cascadItem
            // 
            this.cascadItem.Image = ((System.Drawing.Image)(resources.GetObject("cascadItem.Image")));
            this.cascadItem.Name = "cascadItem";
            this.cascadItem.Size = new System.Drawing.Size(212, 22);
            this.cascadItem.Text = "Каскад";
            this.cascadItem.Click += new System.EventHandler(this.viewItem_Click);
            // 
            // toolStripMenuItem1
            // 
            this.toolStripMenuItem1.Name = "toolStripMenuItem1";
            this.toolStripMenuItem1.Size = new System.Drawing.Size(209, 6);
            // 
            // openDialog
            // 
            this.openDialog.FilterIndex = 0;
            this.openDialog.Multiselect = true;
            // 
            // statusStrip
            // 
            this.statusStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.bulletLabel,
            this.statusLabel});
            this.statusStrip.Location = new System.Drawing.Point(0, 582);
            this.statusStrip.Name = "statusStrip";
            this.statusStrip.Size = new System.Drawing.Size(717, 22);
            this.statusStrip.TabIndex = 2;
            this.statusStrip.Text = "statusStrip1";
            // 
            // bulletLabel
            // 
            this.bulletLabel.Name = "bulletLabel";
            this.bulletLabel.Size = new System.Drawing.Size(22, 17);
            this.bulletLabel.Text = "     ";
            // 
            // statusLabel
            // 
            this.statusLabel.Name = "statusLabel";
            this.statusLabel.Size = new System.Drawing.Size(118, 17);
            this.statusLabel.Text = "                                     ";
            // 
            // saveDialog
            // 
            this.saveDialog.FilterIndex = -1;
            // 
            // printDialog
            // 
            this.printDialog.UseEXDialog = true;
            // 
            // tabControl1
            // 
            this.tabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControl1.Location = new System.Drawing.Point(0, 24);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(717, 558);
            this.tabControl1.TabIndex = 3;
            // 
            // MultiDocViewer
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(717, 604);
            this.Controls.Add(this.tabControl1);
            this.Controls.Add(this.statusStrip);
            this.Controls.Add(this.menuStrip);
            this.IsMdiContainer = true;
            this.MainMenuStrip = this.menuStrip;
            this.Name = "MultiDocViewer";
            this.Text = "   ";
            this.menuStrip.ResumeLayout(false);
            this.menuStrip.PerformLayout();
            this.statusStrip.ResumeLayout(false);
            this.statusStrip.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        public DocumentEvent PostOpenDocument;
        public DocumentEvent PostCloseDocument;
        protected const int DOCUMENTS_BEGINNING = 5;
        private const string CHECK = "+";

        private System.Windows.Forms.ToolStripMenuItem closeMenuItem;
        private System.Windows.Forms.ToolStripMenuItem closeAllMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem2;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem3;
        private System.Windows.Forms.ToolStripMenuItem exitMenuItem;
        private System.Windows.Forms.ToolStripMenuItem tileVerItem;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem1;
        protected System.Windows.Forms.OpenFileDialog openDialog;
        private System.Windows.Forms.TabControl tabControl1;
        private System.Windows.Forms.ToolStripStatusLabel bulletLabel;
        internal System.Windows.Forms.ToolStripStatusLabel statusLabel;
        private System.Windows.Forms.ToolStripMenuItem tileHorzItem;
        protected internal System.Collections.Generic.List<Document> _documents;
        protected System.Windows.Forms.MenuStrip menuStrip;
        protected System.Windows.Forms.StatusStrip statusStrip;
        private System.Windows.Forms.ToolStripMenuItem cascadItem;
        protected System.Windows.Forms.SaveFileDialog saveDialog;
        protected System.Windows.Forms.ToolStripMenuItem fileMenuItem;
        protected System.Windows.Forms.ToolStripMenuItem viewMenuItem;
        protected System.Windows.Forms.ToolStripMenuItem tabItem;
        protected System.Collections.Generic.List<System.Windows.Forms.Form> _forms;
        protected System.Windows.Forms.ToolStripMenuItem saveAsMenuItem;
        protected internal System.Windows.Forms.PrintDialog printDialog;
        protected internal System.Windows.Forms.ToolStripMenuItem printMenuItem;
        protected internal System.Windows.Forms.ToolStripMenuItem previewMenuItem;
        protected System.Windows.Forms.ToolStripMenuItem openMenuItem;
    }
}

namespace weldeMex.drasaVoEditor
{
    partial class ParameterizedBlockForm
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ParameterizedBlockForm));
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.addButton = new System.Windows.Forms.ToolStripDropDownButton();
            this.boolToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.stringToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.действительноеЧислоToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.uInt32ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripSeparator();
            this.pointToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.colorToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.fontToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.formatToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.выравниваниеСтрокиToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.enumToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.датавремяToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.editButton = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.deleteButton = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.downButton = new System.Windows.Forms.ToolStripButton();
            this.upButton = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.addChoiceButton = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator5 = new System.Windows.Forms.ToolStripSeparator();
            this.insertAsButton = new System.Windows.Forms.ToolStripDropDownButton();
            this.asBlockItem = new System.Windows.Forms.ToolStripMenuItem();
            this.asRectangleItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.sizeLabel = new System.Windows.Forms.ToolStripLabel();
            this.sizeBox = new System.Windows.Forms.ToolStripTextBox();
            this.CSparameterizator = new System.Windows.Forms.Panel();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.assemblyButton = new System.Windows.Forms.Button();
            this.panel2 = new System.Windows.Forms.Panel();
            this.splitContainer2 = new System.Windows.Forms.SplitContainer();
            this.label1 = new System.Windows.Forms.Label();
            this.assembliesBox = new System.Windows.Forms.TextBox();
            this.exampleButton = new System.Windows.Forms.Button();
            this.clearButton = new System.Windows.Forms.Button();
            this.codeBox = new System.Windows.Forms.RichTextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.createAssemblyButton = new System.Windows.Forms.RadioButton();
            this.assemblyBox = new System.Windows.Forms.TextBox();
            this.realAssemblyButton = new System.Windows.Forms.RadioButton();
            this.label4 = new System.Windows.Forms.Label();
            this.classnameBox = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.namespaceBox = new System.Windows.Forms.TextBox();
            this.okButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.alignStringMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.topLeftToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.topCenterToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem3 = new System.Windows.Forms.ToolStripMenuItem();
            this.middleLeftToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.middleCenterToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.middleRightToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.bottomLeftToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.bottomCenterToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.bottomRightToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.formatMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.toolStripMenuItem4 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem5 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem6 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem7 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem8 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem9 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem10 = new System.Windows.Forms.ToolStripMenuItem();
            this.choiceMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.toolStrip1.SuspendLayout();
            this.CSparameterizator.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.panel2.SuspendLayout();
            this.splitContainer2.Panel1.SuspendLayout();
            this.splitContainer2.Panel2.SuspendLayout();
            this.splitContainer2.SuspendLayout();
            this.alignStringMenu.SuspendLayout();
            this.formatMenu.SuspendLayout();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.SuspendLayout();
            // 
            // toolStrip1
            // 
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.addButton,
            this.editButton,
            this.toolStripSeparator1,
            this.deleteButton,
            this.toolStripSeparator2,
            this.downButton,
            this.upButton,
            this.toolStripSeparator3,
            this.addChoiceButton,
            this.toolStripSeparator5,
            this.insertAsButton,
            this.toolStripSeparator4,
            this.sizeLabel,
            this.sizeBox});
            this.toolStrip1.Location = new System.Drawing.Point(0, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(636, 25);
            this.toolStrip1.TabIndex = 0;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // addButton
            // 
            this.addButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.addButton.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.boolToolStripMenuItem,
            this.stringToolStripMenuItem,
            this.действительноеЧислоToolStripMenuItem,
            this.uInt32ToolStripMenuItem,
            this.toolStripMenuItem1,
            this.pointToolStripMenuItem,
            this.colorToolStripMenuItem,
            this.fontToolStripMenuItem,
            this.formatToolStripMenuItem,
            this.выравниваниеСтрокиToolStripMenuItem,
            this.enumToolStripMenuItem,
            this.датавремяToolStripMenuItem});
            this.addButton.Image = global::weldeMex.Properties.Resources.add;
            this.addButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.addButton.Name = "addButton";
            this.addButton.Size = new System.Drawing.Size(29, 22);
            this.addButton.Text = "toolStripDropDownButton1";
            this.addButton.ToolTipText = "Создать новое свойство";
            // 
            // boolToolStripMenuItem
            // 
            this.boolToolStripMenuItem.Image = global::weldeMex.Properties.Resources.black;
            this.boolToolStripMenuItem.Name = "boolToolStripMenuItem";
            this.boolToolStripMenuItem.Size = new System.Drawing.Size(212, 22);
            this.boolToolStripMenuItem.Tag = "1";
            this.boolToolStripMenuItem.Text = "Двоичное свойство";
            this.boolToolStripMenuItem.Click += new System.EventHandler(this.AddItemClick);
            // 
            // stringToolStripMenuItem
            // 
            this.stringToolStripMenuItem.Image = global::weldeMex.Properties.Resources.yellow;
            this.stringToolStripMenuItem.Name = "stringToolStripMenuItem";
            this.stringToolStripMenuItem.Size = new System.Drawing.Size(212, 22);
            this.stringToolStripMenuItem.Tag = "4";
            this.stringToolStripMenuItem.Text = "Текст";
            this.stringToolStripMenuItem.Click += new System.EventHandler(this.AddItemClick);
            // 
            // действительноеЧислоToolStripMenuItem
            // 
            this.действительноеЧислоToolStripMenuItem.Image = global::weldeMex.Properties.Resources.green;
            this.действительноеЧислоToolStripMenuItem.Name = "действительноеЧислоToolStripMenuItem";
            this.действительноеЧислоToolStripMenuItem.Size = new System.Drawing.Size(212, 22);
            this.действительноеЧислоToolStripMenuItem.Tag = "3";
            this.действительноеЧислоToolStripMenuItem.Text = "Действительное число";
            this.действительноеЧислоToolStripMenuItem.Click += new System.EventHandler(this.AddItemClick);
            // 
            // uInt32ToolStripMenuItem
            // 
            this.uInt32ToolStripMenuItem.Image = global::weldeMex.Properties.Resources.blue;
            this.uInt32ToolStripMenuItem.Name = "uInt32ToolStripMenuItem";
            this.uInt32ToolStripMenuItem.Size = new System.Drawing.Size(212, 22);
            this.uInt32ToolStripMenuItem.Tag = "2";
            this.uInt32ToolStripMenuItem.Text = "Целое число";
            this.uInt32ToolStripMenuItem.Click += new System.EventHandler(this.AddItemClick);
            // 
            // toolStripMenuItem1
            // 
            this.toolStripMenuItem1.Name = "toolStripMenuItem1";
            this.toolStripMenuItem1.Size = new System.Drawing.Size(209, 6);
            this.toolStripMenuItem1.Click += new System.EventHandler(this.AddItemClick);
            // 
            // pointToolStripMenuItem
            // 
            this.pointToolStripMenuItem.Image = global::weldeMex.Properties.Resources.point;
            this.pointToolStripMenuItem.Name = "pointToolStripMenuItem";
            this.pointToolStripMenuItem.Size = new System.Drawing.Size(212, 22);
            this.pointToolStripMenuItem.Tag = "5";
            this.pointToolStripMenuItem.Text = "Точка";
            this.pointToolStripMenuItem.Click += new System.EventHandler(this.AddItemClick);
            // 
            // colorToolStripMenuItem
            // 
            this.colorToolStripMenuItem.Image = global::weldeMex.Properties.Resources.chart_pie;
            this.colorToolStripMenuItem.Name = "colorToolStripMenuItem";
            this.colorToolStripMenuItem.Size = new System.Drawing.Size(212, 22);
            this.colorToolStripMenuItem.Tag = "6";
            this.colorToolStripMenuItem.Text = "Цвет";
            this.colorToolStripMenuItem.Click += new System.EventHandler(this.AddItemClick);
            // 
            // fontToolStripMenuItem
            // 
            this.fontToolStripMenuItem.Image = global::weldeMex.Properties.Resources.font;
            this.fontToolStripMenuItem.Name = "fontToolStripMenuItem";
            this.fontToolStripMenuItem.Size = new System.Drawing.Size(212, 22);
            this.fontToolStripMenuItem.Tag = "7";
            this.fontToolStripMenuItem.Text = "Шрифт";
            this.fontToolStripMenuItem.Click += new System.EventHandler(this.AddItemClick);
            // 
            // formatToolStripMenuItem
            // 
            this.formatToolStripMenuItem.Image = global::weldeMex.Properties.Resources.format;
            this.formatToolStripMenuItem.Name = "formatToolStripMenuItem";
            this.formatToolStripMenuItem.Size = new System.Drawing.Size(212, 22);
            this.formatToolStripMenuItem.Tag = "8";
            this.formatToolStripMenuItem.Text = "Строка форматирования";
            this.formatToolStripMenuItem.Click += new System.EventHandler(this.AddItemClick);
            // 
            // выравниваниеСтрокиToolStripMenuItem
            // 
            this.выравниваниеСтрокиToolStripMenuItem.Image = global::weldeMex.Properties.Resources.align1;
            this.выравниваниеСтрокиToolStripMenuItem.Name = "выравниваниеСтрокиToolStripMenuItem";
            this.выравниваниеСтрокиToolStripMenuItem.Size = new System.Drawing.Size(212, 22);
            this.выравниваниеСтрокиToolStripMenuItem.Tag = "9";
            this.выравниваниеСтрокиToolStripMenuItem.Text = "Выравнивание строки";
            this.выравниваниеСтрокиToolStripMenuItem.Click += new System.EventHandler(this.AddItemClick);
            // 
            // enumToolStripMenuItem
            // 
            this.enumToolStripMenuItem.Image = global::weldeMex.Properties.Resources._1;
            this.enumToolStripMenuItem.Name = "enumToolStripMenuItem";
            this.enumToolStripMenuItem.Size = new System.Drawing.Size(212, 22);
            this.enumToolStripMenuItem.Tag = "10";
            this.enumToolStripMenuItem.Text = "Выбор варианта";
            this.enumToolStripMenuItem.Click += new System.EventHandler(this.AddItemClick);
            // 
            // датавремяToolStripMenuItem
            // 
            this.датавремяToolStripMenuItem.Image = global::weldeMex.Properties.Resources.clock;
            this.датавремяToolStripMenuItem.Name = "датавремяToolStripMenuItem";
            this.датавремяToolStripMenuItem.Size = new System.Drawing.Size(212, 22);
            this.датавремяToolStripMenuItem.Tag = "11";
            this.датавремяToolStripMenuItem.Text = "Дата/время";
            this.датавремяToolStripMenuItem.Click += new System.EventHandler(this.AddItemClick);
            // 
            // editButton
            // 
            this.editButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.editButton.Image = global::weldeMex.Properties.Resources._edit;
            this.editButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.editButton.Name = "editButton";
            this.editButton.Size = new System.Drawing.Size(23, 22);
            this.editButton.Text = "toolStripButton1";
            this.editButton.ToolTipText = "Изменить название";
            this.editButton.Click += new System.EventHandler(this.editButton_Click);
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
            this.deleteButton.Text = "toolStripButton1";
            this.deleteButton.ToolTipText = "Удалить выбранное свойство";
            this.deleteButton.Click += new System.EventHandler(this.deleteButton_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(6, 25);
            // 
            // downButton
            // 
            this.downButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.downButton.Image = global::weldeMex.Properties.Resources.down;
            this.downButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.downButton.Name = "downButton";
            this.downButton.Size = new System.Drawing.Size(23, 22);
            this.downButton.Text = "toolStripButton1";
            this.downButton.ToolTipText = "Переместить выбранное свойство ниже";
            this.downButton.Click += new System.EventHandler(this.downButton_Click);
            // 
            // upButton
            // 
            this.upButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.upButton.Image = global::weldeMex.Properties.Resources.up;
            this.upButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.upButton.Name = "upButton";
            this.upButton.Size = new System.Drawing.Size(23, 22);
            this.upButton.Text = "toolStripButton1";
            this.upButton.TextImageRelation = System.Windows.Forms.TextImageRelation.TextBeforeImage;
            this.upButton.ToolTipText = "Переместить выбранное свойство выше";
            this.upButton.Click += new System.EventHandler(this.upButton_Click);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(6, 25);
            // 
            // addChoiceButton
            // 
            this.addChoiceButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.addChoiceButton.Image = global::weldeMex.Properties.Resources._1;
            this.addChoiceButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.addChoiceButton.Name = "addChoiceButton";
            this.addChoiceButton.Size = new System.Drawing.Size(23, 22);
            this.addChoiceButton.ToolTipText = "Добавить вариант выбора";
            this.addChoiceButton.Click += new System.EventHandler(this.addChoiceButton_Click);
            // 
            // toolStripSeparator5
            // 
            this.toolStripSeparator5.Name = "toolStripSeparator5";
            this.toolStripSeparator5.Size = new System.Drawing.Size(6, 25);
            // 
            // insertAsButton
            // 
            this.insertAsButton.AutoSize = false;
            this.insertAsButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.insertAsButton.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.asBlockItem,
            this.asRectangleItem});
            this.insertAsButton.Image = ((System.Drawing.Image)(resources.GetObject("insertAsButton.Image")));
            this.insertAsButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.insertAsButton.Name = "insertAsButton";
            this.insertAsButton.Size = new System.Drawing.Size(240, 22);
            this.insertAsButton.Text = "Вставлять в чертеж как блок";
            // 
            // asBlockItem
            // 
            this.asBlockItem.Checked = true;
            this.asBlockItem.CheckState = System.Windows.Forms.CheckState.Checked;
            this.asBlockItem.Name = "asBlockItem";
            this.asBlockItem.Size = new System.Drawing.Size(239, 22);
            this.asBlockItem.Tag = "0";
            this.asBlockItem.Text = "Вставлять как блок";
            this.asBlockItem.Click += new System.EventHandler(this.insertAsItemClick);
            // 
            // asRectangleItem
            // 
            this.asRectangleItem.Name = "asRectangleItem";
            this.asRectangleItem.Size = new System.Drawing.Size(239, 22);
            this.asRectangleItem.Tag = "1";
            this.asRectangleItem.Text = "Вставлять как прямоугольник";
            this.asRectangleItem.Click += new System.EventHandler(this.insertAsItemClick);
            // 
            // toolStripSeparator4
            // 
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            this.toolStripSeparator4.Size = new System.Drawing.Size(6, 25);
            // 
            // sizeLabel
            // 
            this.sizeLabel.Enabled = false;
            this.sizeLabel.Name = "sizeLabel";
            this.sizeLabel.Size = new System.Drawing.Size(136, 22);
            this.sizeLabel.Text = "Размер по умолчанию:";
            // 
            // sizeBox
            // 
            this.sizeBox.Enabled = false;
            this.sizeBox.Name = "sizeBox";
            this.sizeBox.Size = new System.Drawing.Size(60, 23);
            this.sizeBox.Text = "100; 100";
            this.sizeBox.TextBoxTextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.sizeBox.TextChanged += new System.EventHandler(this.sizeBox_TextChanged);
            // 
            // CSparameterizator
            // 
            this.CSparameterizator.Controls.Add(this.groupBox1);
            this.CSparameterizator.Controls.Add(this.label4);
            this.CSparameterizator.Controls.Add(this.classnameBox);
            this.CSparameterizator.Controls.Add(this.label3);
            this.CSparameterizator.Controls.Add(this.namespaceBox);
            this.CSparameterizator.Dock = System.Windows.Forms.DockStyle.Fill;
            this.CSparameterizator.Location = new System.Drawing.Point(3, 16);
            this.CSparameterizator.Name = "CSparameterizator";
            this.CSparameterizator.Size = new System.Drawing.Size(630, 464);
            this.CSparameterizator.TabIndex = 0;
            // 
            // groupBox1
            // 
            this.groupBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBox1.Controls.Add(this.assemblyButton);
            this.groupBox1.Controls.Add(this.panel2);
            this.groupBox1.Controls.Add(this.createAssemblyButton);
            this.groupBox1.Controls.Add(this.assemblyBox);
            this.groupBox1.Controls.Add(this.realAssemblyButton);
            this.groupBox1.Location = new System.Drawing.Point(3, 49);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(624, 412);
            this.groupBox1.TabIndex = 11;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Assembly";
            // 
            // assemblyButton
            // 
            this.assemblyButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.assemblyButton.Location = new System.Drawing.Point(594, 41);
            this.assemblyButton.Name = "assemblyButton";
            this.assemblyButton.Size = new System.Drawing.Size(25, 23);
            this.assemblyButton.TabIndex = 13;
            this.assemblyButton.Text = "...";
            this.assemblyButton.UseVisualStyleBackColor = true;
            this.assemblyButton.Click += new System.EventHandler(this.assemblyButton_Click);
            // 
            // panel2
            // 
            this.panel2.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panel2.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel2.Controls.Add(this.splitContainer2);
            this.panel2.Enabled = false;
            this.panel2.Location = new System.Drawing.Point(3, 92);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(618, 314);
            this.panel2.TabIndex = 11;
            // 
            // splitContainer2
            // 
            this.splitContainer2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer2.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
            this.splitContainer2.Location = new System.Drawing.Point(0, 0);
            this.splitContainer2.Name = "splitContainer2";
            this.splitContainer2.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitContainer2.Panel1
            // 
            this.splitContainer2.Panel1.Controls.Add(this.label1);
            this.splitContainer2.Panel1.Controls.Add(this.assembliesBox);
            this.splitContainer2.Panel1.Controls.Add(this.exampleButton);
            this.splitContainer2.Panel1.Controls.Add(this.clearButton);
            // 
            // splitContainer2.Panel2
            // 
            this.splitContainer2.Panel2.Controls.Add(this.codeBox);
            this.splitContainer2.Panel2.Controls.Add(this.label2);
            this.splitContainer2.Size = new System.Drawing.Size(616, 312);
            this.splitContainer2.SplitterDistance = 104;
            this.splitContainer2.TabIndex = 14;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(14, 10);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(143, 13);
            this.label1.TabIndex = 1;
            this.label1.Text = "Используемые C# сборки:";
            // 
            // assembliesBox
            // 
            this.assembliesBox.AcceptsTab = true;
            this.assembliesBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.assembliesBox.Font = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.assembliesBox.Location = new System.Drawing.Point(5, 26);
            this.assembliesBox.Multiline = true;
            this.assembliesBox.Name = "assembliesBox";
            this.assembliesBox.Size = new System.Drawing.Size(521, 75);
            this.assembliesBox.TabIndex = 0;
            this.assembliesBox.WordWrap = false;
            // 
            // exampleButton
            // 
            this.exampleButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.exampleButton.Location = new System.Drawing.Point(532, 30);
            this.exampleButton.Name = "exampleButton";
            this.exampleButton.Size = new System.Drawing.Size(75, 23);
            this.exampleButton.TabIndex = 8;
            this.exampleButton.Text = "Пример";
            this.exampleButton.UseVisualStyleBackColor = true;
            this.exampleButton.Click += new System.EventHandler(this.exampleButtonClick);
            // 
            // clearButton
            // 
            this.clearButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.clearButton.Location = new System.Drawing.Point(532, 59);
            this.clearButton.Name = "clearButton";
            this.clearButton.Size = new System.Drawing.Size(75, 23);
            this.clearButton.TabIndex = 9;
            this.clearButton.Text = "Очистить";
            this.clearButton.UseVisualStyleBackColor = true;
            this.clearButton.Click += new System.EventHandler(this.clearButton_Click);
            // 
            // codeBox
            // 
            this.codeBox.AcceptsTab = true;
            this.codeBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.codeBox.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.codeBox.Font = new System.Drawing.Font("Courier New", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.codeBox.Location = new System.Drawing.Point(3, 16);
            this.codeBox.Name = "codeBox";
            this.codeBox.Size = new System.Drawing.Size(610, 182);
            this.codeBox.TabIndex = 10;
            this.codeBox.Text = "";
            this.codeBox.WordWrap = false;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(4, 0);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(102, 13);
            this.label2.TabIndex = 2;
            this.label2.Text = "C# код алгоритма:";
            // 
            // createAssemblyButton
            // 
            this.createAssemblyButton.AutoSize = true;
            this.createAssemblyButton.Location = new System.Drawing.Point(15, 69);
            this.createAssemblyButton.Name = "createAssemblyButton";
            this.createAssemblyButton.Size = new System.Drawing.Size(207, 17);
            this.createAssemblyButton.TabIndex = 12;
            this.createAssemblyButton.Text = "Создать временную сборку из кода";
            this.createAssemblyButton.UseVisualStyleBackColor = true;
            this.createAssemblyButton.CheckedChanged += new System.EventHandler(this.realAssemblyButton_CheckedChanged);
            // 
            // assemblyBox
            // 
            this.assemblyBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.assemblyBox.Font = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.assemblyBox.Location = new System.Drawing.Point(7, 43);
            this.assemblyBox.Name = "assemblyBox";
            this.assemblyBox.Size = new System.Drawing.Size(587, 20);
            this.assemblyBox.TabIndex = 11;
            // 
            // realAssemblyButton
            // 
            this.realAssemblyButton.AutoSize = true;
            this.realAssemblyButton.Checked = true;
            this.realAssemblyButton.Location = new System.Drawing.Point(15, 24);
            this.realAssemblyButton.Name = "realAssemblyButton";
            this.realAssemblyButton.Size = new System.Drawing.Size(142, 17);
            this.realAssemblyButton.TabIndex = 0;
            this.realAssemblyButton.TabStop = true;
            this.realAssemblyButton.Text = "Существующая сборка";
            this.realAssemblyButton.UseVisualStyleBackColor = true;
            this.realAssemblyButton.CheckedChanged += new System.EventHandler(this.realAssemblyButton_CheckedChanged);
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(156, 7);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(63, 13);
            this.label4.TabIndex = 7;
            this.label4.Text = "ClassName:";
            // 
            // classnameBox
            // 
            this.classnameBox.Font = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.classnameBox.Location = new System.Drawing.Point(148, 23);
            this.classnameBox.Name = "classnameBox";
            this.classnameBox.Size = new System.Drawing.Size(157, 20);
            this.classnameBox.TabIndex = 6;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(10, 7);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(67, 13);
            this.label3.TabIndex = 5;
            this.label3.Text = "Namespace:";
            // 
            // namespaceBox
            // 
            this.namespaceBox.Font = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.namespaceBox.Location = new System.Drawing.Point(6, 23);
            this.namespaceBox.Name = "namespaceBox";
            this.namespaceBox.Size = new System.Drawing.Size(136, 20);
            this.namespaceBox.TabIndex = 4;
            // 
            // okButton
            // 
            this.okButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.okButton.Location = new System.Drawing.Point(471, 702);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(75, 23);
            this.okButton.TabIndex = 3;
            this.okButton.Text = "OK";
            this.okButton.UseVisualStyleBackColor = true;
            this.okButton.Click += new System.EventHandler(this.okButton_Click);
            // 
            // cancelButton
            // 
            this.cancelButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Location = new System.Drawing.Point(552, 702);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(75, 23);
            this.cancelButton.TabIndex = 4;
            this.cancelButton.Text = "Отмена";
            this.cancelButton.UseVisualStyleBackColor = true;
            // 
            // alignStringMenu
            // 
            this.alignStringMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.topLeftToolStripMenuItem,
            this.topCenterToolStripMenuItem,
            this.toolStripMenuItem3,
            this.middleLeftToolStripMenuItem,
            this.middleCenterToolStripMenuItem,
            this.middleRightToolStripMenuItem,
            this.bottomLeftToolStripMenuItem,
            this.bottomCenterToolStripMenuItem,
            this.bottomRightToolStripMenuItem});
            this.alignStringMenu.Name = "hatchMenu";
            this.alignStringMenu.Size = new System.Drawing.Size(165, 202);
            // 
            // topLeftToolStripMenuItem
            // 
            this.topLeftToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("topLeftToolStripMenuItem.Image")));
            this.topLeftToolStripMenuItem.Name = "topLeftToolStripMenuItem";
            this.topLeftToolStripMenuItem.Size = new System.Drawing.Size(164, 22);
            this.topLeftToolStripMenuItem.Tag = "1";
            this.topLeftToolStripMenuItem.Text = "ВЛЕВО-ВВЕРХ";
            this.topLeftToolStripMenuItem.Click += new System.EventHandler(this.alignItemClick);
            // 
            // topCenterToolStripMenuItem
            // 
            this.topCenterToolStripMenuItem.Image = global::weldeMex.Properties.Resources.align2;
            this.topCenterToolStripMenuItem.Name = "topCenterToolStripMenuItem";
            this.topCenterToolStripMenuItem.Size = new System.Drawing.Size(164, 22);
            this.topCenterToolStripMenuItem.Tag = "2";
            this.topCenterToolStripMenuItem.Text = "ЦЕНТР-ВВЕРХ";
            this.topCenterToolStripMenuItem.Click += new System.EventHandler(this.alignItemClick);
            // 
            // toolStripMenuItem3
            // 
            this.toolStripMenuItem3.Image = global::weldeMex.Properties.Resources.align3;
            this.toolStripMenuItem3.Name = "toolStripMenuItem3";
            this.toolStripMenuItem3.Size = new System.Drawing.Size(164, 22);
            this.toolStripMenuItem3.Tag = "3";
            this.toolStripMenuItem3.Text = "ВПРАВО-ВВЕРХ";
            this.toolStripMenuItem3.Click += new System.EventHandler(this.alignItemClick);
            // 
            // middleLeftToolStripMenuItem
            // 
            this.middleLeftToolStripMenuItem.Image = global::weldeMex.Properties.Resources.align4;
            this.middleLeftToolStripMenuItem.Name = "middleLeftToolStripMenuItem";
            this.middleLeftToolStripMenuItem.Size = new System.Drawing.Size(164, 22);
            this.middleLeftToolStripMenuItem.Tag = "4";
            this.middleLeftToolStripMenuItem.Text = "ВЛЕВО-ЦЕНТР";
            this.middleLeftToolStripMenuItem.Click += new System.EventHandler(this.alignItemClick);
            // 
            // middleCenterToolStripMenuItem
            // 
            this.middleCenterToolStripMenuItem.Image = global::weldeMex.Properties.Resources.align5;
            this.middleCenterToolStripMenuItem.Name = "middleCenterToolStripMenuItem";
            this.middleCenterToolStripMenuItem.Size = new System.Drawing.Size(164, 22);
            this.middleCenterToolStripMenuItem.Tag = "5";
            this.middleCenterToolStripMenuItem.Text = "ЦЕНТР-ЦЕНТР";
            this.middleCenterToolStripMenuItem.Click += new System.EventHandler(this.alignItemClick);
            // 
            // middleRightToolStripMenuItem
            // 
            this.middleRightToolStripMenuItem.Image = global::weldeMex.Properties.Resources.align6;
            this.middleRightToolStripMenuItem.Name = "middleRightToolStripMenuItem";
            this.middleRightToolStripMenuItem.Size = new System.Drawing.Size(164, 22);
            this.middleRightToolStripMenuItem.Tag = "6";
            this.middleRightToolStripMenuItem.Text = "ВПРАВО-ЦЕНТР";
            this.middleRightToolStripMenuItem.Click += new System.EventHandler(this.alignItemClick);
            // 
            // bottomLeftToolStripMenuItem
            // 
            this.bottomLeftToolStripMenuItem.Image = global::weldeMex.Properties.Resources.align7;
            this.bottomLeftToolStripMenuItem.Name = "bottomLeftToolStripMenuItem";
            this.bottomLeftToolStripMenuItem.Size = new System.Drawing.Size(164, 22);
            this.bottomLeftToolStripMenuItem.Tag = "7";
            this.bottomLeftToolStripMenuItem.Text = "ВЛЕВО-ВНИЗ";
            this.bottomLeftToolStripMenuItem.Click += new System.EventHandler(this.alignItemClick);
            // 
            // bottomCenterToolStripMenuItem
            // 
            this.bottomCenterToolStripMenuItem.Image = global::weldeMex.Properties.Resources.align8;
            this.bottomCenterToolStripMenuItem.Name = "bottomCenterToolStripMenuItem";
            this.bottomCenterToolStripMenuItem.Size = new System.Drawing.Size(164, 22);
            this.bottomCenterToolStripMenuItem.Tag = "8";
            this.bottomCenterToolStripMenuItem.Text = "ЦЕНТР-ВНИЗ";
            this.bottomCenterToolStripMenuItem.Click += new System.EventHandler(this.alignItemClick);
            // 
            // bottomRightToolStripMenuItem
            // 
            this.bottomRightToolStripMenuItem.Image = global::weldeMex.Properties.Resources.align9;
            this.bottomRightToolStripMenuItem.Name = "bottomRightToolStripMenuItem";
            this.bottomRightToolStripMenuItem.Size = new System.Drawing.Size(164, 22);
            this.bottomRightToolStripMenuItem.Tag = "9";
            this.bottomRightToolStripMenuItem.Text = "ВПРАВО-ЦЕНТР";
            this.bottomRightToolStripMenuItem.Click += new System.EventHandler(this.alignItemClick);
            // 
            // formatMenu
            // 
            this.formatMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItem4,
            this.toolStripMenuItem5,
            this.toolStripMenuItem6,
            this.toolStripMenuItem7,
            this.toolStripMenuItem8,
            this.toolStripMenuItem9,
            this.toolStripMenuItem10});
            this.formatMenu.Name = "hatchMenu";
            this.formatMenu.Size = new System.Drawing.Size(96, 158);
            // 
            // toolStripMenuItem4
            // 
            this.toolStripMenuItem4.Name = "toolStripMenuItem4";
            this.toolStripMenuItem4.Size = new System.Drawing.Size(95, 22);
            this.toolStripMenuItem4.Tag = "0";
            this.toolStripMenuItem4.Text = ".000";
            this.toolStripMenuItem4.Click += new System.EventHandler(this.alignItemClick);
            // 
            // toolStripMenuItem5
            // 
            this.toolStripMenuItem5.Name = "toolStripMenuItem5";
            this.toolStripMenuItem5.Size = new System.Drawing.Size(95, 22);
            this.toolStripMenuItem5.Tag = "1";
            this.toolStripMenuItem5.Text = ".00";
            this.toolStripMenuItem5.Click += new System.EventHandler(this.alignItemClick);
            // 
            // toolStripMenuItem6
            // 
            this.toolStripMenuItem6.Name = "toolStripMenuItem6";
            this.toolStripMenuItem6.Size = new System.Drawing.Size(95, 22);
            this.toolStripMenuItem6.Tag = "2";
            this.toolStripMenuItem6.Text = ".0";
            this.toolStripMenuItem6.Click += new System.EventHandler(this.alignItemClick);
            // 
            // toolStripMenuItem7
            // 
            this.toolStripMenuItem7.Name = "toolStripMenuItem7";
            this.toolStripMenuItem7.Size = new System.Drawing.Size(95, 22);
            this.toolStripMenuItem7.Tag = "3";
            this.toolStripMenuItem7.Text = ".";
            this.toolStripMenuItem7.Click += new System.EventHandler(this.alignItemClick);
            // 
            // toolStripMenuItem8
            // 
            this.toolStripMenuItem8.Name = "toolStripMenuItem8";
            this.toolStripMenuItem8.Size = new System.Drawing.Size(95, 22);
            this.toolStripMenuItem8.Tag = "4";
            this.toolStripMenuItem8.Text = "0";
            this.toolStripMenuItem8.Click += new System.EventHandler(this.alignItemClick);
            // 
            // toolStripMenuItem9
            // 
            this.toolStripMenuItem9.Name = "toolStripMenuItem9";
            this.toolStripMenuItem9.Size = new System.Drawing.Size(95, 22);
            this.toolStripMenuItem9.Tag = "5";
            this.toolStripMenuItem9.Text = "00";
            this.toolStripMenuItem9.Click += new System.EventHandler(this.alignItemClick);
            // 
            // toolStripMenuItem10
            // 
            this.toolStripMenuItem10.Name = "toolStripMenuItem10";
            this.toolStripMenuItem10.Size = new System.Drawing.Size(95, 22);
            this.toolStripMenuItem10.Tag = "6";
            this.toolStripMenuItem10.Text = "000";
            this.toolStripMenuItem10.Click += new System.EventHandler(this.alignItemClick);
            // 
            // choiceMenu
            // 
            this.choiceMenu.Name = "hatchMenu";
            this.choiceMenu.Size = new System.Drawing.Size(61, 4);
            // 
            // openFileDialog1
            // 
            this.openFileDialog1.FileName = "openFileDialog1";
            this.openFileDialog1.Filter = "DLL|*.dll|EXE|*.exe";
            // 
            // splitContainer1
            // 
            this.splitContainer1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.splitContainer1.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
            this.splitContainer1.Location = new System.Drawing.Point(0, 28);
            this.splitContainer1.Name = "splitContainer1";
            this.splitContainer1.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.groupBox2);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.groupBox3);
            this.splitContainer1.Size = new System.Drawing.Size(636, 668);
            this.splitContainer1.SplitterDistance = 181;
            this.splitContainer1.TabIndex = 5;
            // 
            // groupBox2
            // 
            this.groupBox2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBox2.Location = new System.Drawing.Point(0, 0);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(636, 181);
            this.groupBox2.TabIndex = 0;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Свойства блока:";
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.CSparameterizator);
            this.groupBox3.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBox3.Location = new System.Drawing.Point(0, 0);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(636, 483);
            this.groupBox3.TabIndex = 1;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "Поведение блока:";
            // 
            // ParameterizedBlockForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(636, 732);
            this.Controls.Add(this.splitContainer1);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.toolStrip1);
            this.Name = "ParameterizedBlockForm";
            this.Text = "Определение параметрического блока";
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.CSparameterizator.ResumeLayout(false);
            this.CSparameterizator.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.panel2.ResumeLayout(false);
            this.splitContainer2.Panel1.ResumeLayout(false);
            this.splitContainer2.Panel1.PerformLayout();
            this.splitContainer2.Panel2.ResumeLayout(false);
            this.splitContainer2.Panel2.PerformLayout();
            this.splitContainer2.ResumeLayout(false);
            this.alignStringMenu.ResumeLayout(false);
            this.formatMenu.ResumeLayout(false);
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            this.splitContainer1.ResumeLayout(false);
            this.groupBox3.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.ToolStripDropDownButton addButton;
        private System.Windows.Forms.ToolStripMenuItem boolToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem uInt32ToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem stringToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem colorToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem fontToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem formatToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem enumToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem pointToolStripMenuItem;
        private System.Windows.Forms.ToolStripButton editButton;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripButton deleteButton;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripButton downButton;
        private System.Windows.Forms.ToolStripButton upButton;
        private System.Windows.Forms.Button okButton;
        private System.Windows.Forms.Button cancelButton;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem выравниваниеСтрокиToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private System.Windows.Forms.ToolStripButton addChoiceButton;
        protected System.Windows.Forms.ContextMenuStrip alignStringMenu;
        private System.Windows.Forms.ToolStripMenuItem topLeftToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem topCenterToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem3;
        private System.Windows.Forms.ToolStripMenuItem middleLeftToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem middleCenterToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem middleRightToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem bottomLeftToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem bottomCenterToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem bottomRightToolStripMenuItem;
        protected System.Windows.Forms.ContextMenuStrip formatMenu;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem4;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem5;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem6;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem7;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem8;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem9;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem10;
        protected System.Windows.Forms.ContextMenuStrip choiceMenu;
        private System.Windows.Forms.Panel CSparameterizator;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox assembliesBox;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator5;
        private System.Windows.Forms.ToolStripDropDownButton insertAsButton;
        private System.Windows.Forms.ToolStripMenuItem asBlockItem;
        private System.Windows.Forms.ToolStripMenuItem asRectangleItem;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TextBox namespaceBox;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.TextBox classnameBox;
        private System.Windows.Forms.Button exampleButton;
        private System.Windows.Forms.Button clearButton;
        private System.Windows.Forms.RichTextBox codeBox;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.RadioButton createAssemblyButton;
        private System.Windows.Forms.TextBox assemblyBox;
        private System.Windows.Forms.RadioButton realAssemblyButton;
        private System.Windows.Forms.Button assemblyButton;
        private System.Windows.Forms.OpenFileDialog openFileDialog1;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator4;
        private System.Windows.Forms.ToolStripLabel sizeLabel;
        private System.Windows.Forms.ToolStripTextBox sizeBox;
        private System.Windows.Forms.SplitContainer splitContainer1;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.ToolStripMenuItem датавремяToolStripMenuItem;
        private System.Windows.Forms.SplitContainer splitContainer2;
        private System.Windows.Forms.ToolStripMenuItem действительноеЧислоToolStripMenuItem;
    }
}

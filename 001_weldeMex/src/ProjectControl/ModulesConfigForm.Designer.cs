namespace weldeMex.ProjectControl
{
    partial class ModulesConfigForm
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ModulesConfigForm));
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.statusLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.fileButton = new System.Windows.Forms.ToolStripDropDownButton();
            this.newProjectMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.openProjectMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.checkProjectMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.saveProjectMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.saveAsItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem2 = new System.Windows.Forms.ToolStripSeparator();
            this.exitMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.compButton = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.editButton = new System.Windows.Forms.ToolStripButton();
            this.upButton = new System.Windows.Forms.ToolStripButton();
            this.downButton = new System.Windows.Forms.ToolStripButton();
            this.deleteButton = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.channelsButton = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator8 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripSeparator5 = new System.Windows.Forms.ToolStripSeparator();
            this.settingsButton = new System.Windows.Forms.ToolStripButton();
            this.panel1 = new System.Windows.Forms.Panel();
            this.compMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.tranlatorMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.manualInputItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem11 = new System.Windows.Forms.ToolStripSeparator();
            this.retranslatorMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.messageGeneratorMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.fileMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem5 = new System.Windows.Forms.ToolStripSeparator();
            this.storageMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.sqlMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem18 = new System.Windows.Forms.ToolStripSeparator();
            this.controlMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.отказремонтToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.mnemoEditMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripSeparator();
            this.mnemoViewMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.graphicMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.messageMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem3 = new System.Windows.Forms.ToolStripSeparator();
            this.additionalSoftMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem19 = new System.Windows.Forms.ToolStripSeparator();
            this.reconfigureMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.reconfStartMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.reconfPeriodMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.reconfSignalMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem14 = new System.Windows.Forms.ToolStripSeparator();
            this.saveHostConfiFileMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.saveHostConfigMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem22 = new System.Windows.Forms.ToolStripSeparator();
            this.configureMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.notifyMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem13 = new System.Windows.Forms.ToolStripSeparator();
            this.диагностикаToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.проверитьДоступностьToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.opcMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem12 = new System.Windows.Forms.ToolStripSeparator();
            this.отменаToolStripMenuItem6 = new System.Windows.Forms.ToolStripMenuItem();
            this.routeMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.addRouteAdressItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem6 = new System.Windows.Forms.ToolStripSeparator();
            this.отменаToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.panel2 = new System.Windows.Forms.Panel();
            this.closeButton = new System.Windows.Forms.Button();
            this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
            this.saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
            this.dropMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.copyModuleItem = new System.Windows.Forms.ToolStripMenuItem();
            this.moveModuleItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem4 = new System.Windows.Forms.ToolStripSeparator();
            this.отменаToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.timeSpanMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.retranslatorMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.messageGeneratorItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem10 = new System.Windows.Forms.ToolStripSeparator();
            this.отменаToolStripMenuItem5 = new System.Windows.Forms.ToolStripMenuItem();
            this.graphicViewerMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.arhivMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem9 = new System.Windows.Forms.ToolStripSeparator();
            this.отменаToolStripMenuItem4 = new System.Windows.Forms.ToolStripMenuItem();
            this.protocolMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.udpItem = new System.Windows.Forms.ToolStripMenuItem();
            this.tcpItem = new System.Windows.Forms.ToolStripMenuItem();
            this.archiveItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem8 = new System.Windows.Forms.ToolStripSeparator();
            this.отменаToolStripMenuItem3 = new System.Windows.Forms.ToolStripMenuItem();
            this.mnemoViewerMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.storageMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.historyMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator6 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripMenuItem16 = new System.Windows.Forms.ToolStripMenuItem();
            this.mnemoStorageMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.toolStripMenuItem7 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator7 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripMenuItem15 = new System.Windows.Forms.ToolStripMenuItem();
            this.archiveFormatMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.fileFormatMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.sqlFormatMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator9 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripMenuItem20 = new System.Windows.Forms.ToolStripMenuItem();
            this.archiveAccessMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.fileAccessMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.clientAccessMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator10 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripMenuItem21 = new System.Windows.Forms.ToolStripMenuItem();
            this.sqlTypeMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.dB2ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.firebirdToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.msSqlItem = new System.Windows.Forms.ToolStripMenuItem();
            this.mySqlToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.oracleToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.postgreSQLToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator11 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripMenuItem17 = new System.Windows.Forms.ToolStripMenuItem();
            this.tcpDataSourceMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.addTcpDataSource = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator12 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripMenuItem23 = new System.Windows.Forms.ToolStripMenuItem();
            this.archiveMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.dropDbItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator13 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripMenuItem24 = new System.Windows.Forms.ToolStripMenuItem();
            this.saveFileDialog2 = new System.Windows.Forms.SaveFileDialog();
            this.statusStrip1.SuspendLayout();
            this.toolStrip1.SuspendLayout();
            this.compMenu.SuspendLayout();
            this.routeMenu.SuspendLayout();
            this.panel2.SuspendLayout();
            this.dropMenu.SuspendLayout();
            this.retranslatorMenu.SuspendLayout();
            this.graphicViewerMenu.SuspendLayout();
            this.protocolMenu.SuspendLayout();
            this.storageMenu.SuspendLayout();
            this.mnemoStorageMenu.SuspendLayout();
            this.archiveFormatMenu.SuspendLayout();
            this.archiveAccessMenu.SuspendLayout();
            this.sqlTypeMenu.SuspendLayout();
            this.tcpDataSourceMenu.SuspendLayout();
            this.archiveMenu.SuspendLayout();
            this.SuspendLayout();
            // 
            // statusStrip1
            // 
            this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.statusLabel});
            this.statusStrip1.Location = new System.Drawing.Point(0, 740);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.Size = new System.Drawing.Size(556, 22);
            this.statusStrip1.TabIndex = 3;
            this.statusStrip1.Text = "statusStrip1";
            // 
            // statusLabel
            // 
            this.statusLabel.Name = "statusLabel";
            this.statusLabel.Size = new System.Drawing.Size(31, 17);
            this.statusLabel.Text = "        ";
            // 
            // toolStrip1
            // 
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fileButton,
            this.toolStripSeparator4,
            this.compButton,
            this.toolStripSeparator1,
            this.editButton,
            this.upButton,
            this.downButton,
            this.deleteButton,
            this.toolStripSeparator3,
            this.toolStripSeparator2,
            this.channelsButton,
            this.toolStripSeparator8,
            this.toolStripSeparator5,
            this.settingsButton});
            this.toolStrip1.Location = new System.Drawing.Point(0, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(556, 25);
            this.toolStrip1.TabIndex = 4;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // fileButton
            // 
            this.fileButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.fileButton.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.newProjectMenuItem,
            this.openProjectMenuItem,
            this.checkProjectMenuItem,
            this.saveProjectMenuItem,
            this.saveAsItem,
            this.toolStripMenuItem2,
            this.exitMenuItem});
            this.fileButton.Image = ((System.Drawing.Image)(resources.GetObject("fileButton.Image")));
            this.fileButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.fileButton.Name = "fileButton";
            this.fileButton.Size = new System.Drawing.Size(60, 22);
            this.fileButton.Text = "Проект";
            this.fileButton.ToolTipText = " ";
            // 
            // newProjectMenuItem
            // 
            this.newProjectMenuItem.Image = global::weldeMex.Properties.Resources.page_white;
            this.newProjectMenuItem.Name = "newProjectMenuItem";
            this.newProjectMenuItem.Size = new System.Drawing.Size(153, 22);
            this.newProjectMenuItem.Text = "Создать";
            this.newProjectMenuItem.Click += new System.EventHandler(this.clearButton_Click);
            // 
            // openProjectMenuItem
            // 
            this.openProjectMenuItem.Image = global::weldeMex.Properties.Resources.folder_table;
            this.openProjectMenuItem.Name = "openProjectMenuItem";
            this.openProjectMenuItem.Size = new System.Drawing.Size(153, 22);
            this.openProjectMenuItem.Text = "Открыть";
            this.openProjectMenuItem.Click += new System.EventHandler(this.openButtonClick);
            // 
            // checkProjectMenuItem
            // 
            this.checkProjectMenuItem.Image = global::weldeMex.Properties.Resources.accept;
            this.checkProjectMenuItem.Name = "checkProjectMenuItem";
            this.checkProjectMenuItem.Size = new System.Drawing.Size(153, 22);
            this.checkProjectMenuItem.Text = "Проверить";
            this.checkProjectMenuItem.Click += new System.EventHandler(this.checkProjectMenuItem_Click);
            // 
            // saveProjectMenuItem
            // 
            this.saveProjectMenuItem.Image = global::weldeMex.Properties.Resources.disk;
            this.saveProjectMenuItem.Name = "saveProjectMenuItem";
            this.saveProjectMenuItem.Size = new System.Drawing.Size(153, 22);
            this.saveProjectMenuItem.Text = "Сохранить";
            this.saveProjectMenuItem.Click += new System.EventHandler(this.saveButtonClick);
            // 
            // saveAsItem
            // 
            this.saveAsItem.Name = "saveAsItem";
            this.saveAsItem.Size = new System.Drawing.Size(153, 22);
            this.saveAsItem.Text = "Сохранить как";
            this.saveAsItem.Click += new System.EventHandler(this.saveAsItem_Click);
            // 
            // toolStripMenuItem2
            // 
            this.toolStripMenuItem2.Name = "toolStripMenuItem2";
            this.toolStripMenuItem2.Size = new System.Drawing.Size(150, 6);
            // 
            // exitMenuItem
            // 
            this.exitMenuItem.Name = "exitMenuItem";
            this.exitMenuItem.Size = new System.Drawing.Size(153, 22);
            this.exitMenuItem.Text = "Выход";
            this.exitMenuItem.Click += new System.EventHandler(this.exitMenuItem_Click);
            // 
            // toolStripSeparator4
            // 
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            this.toolStripSeparator4.Size = new System.Drawing.Size(6, 25);
            // 
            // compButton
            // 
            this.compButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.compButton.Image = global::weldeMex.Properties.Resources.computer_add;
            this.compButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.compButton.Name = "compButton";
            this.compButton.Size = new System.Drawing.Size(23, 22);
            this.compButton.Tag = "9";
            this.compButton.Text = "Компьютер";
            this.compButton.ToolTipText = "Добавить компьютер";
            this.compButton.Click += new System.EventHandler(this.addItem_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 25);
            // 
            // editButton
            // 
            this.editButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.editButton.Image = global::weldeMex.Properties.Resources._edit;
            this.editButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.editButton.Name = "editButton";
            this.editButton.Size = new System.Drawing.Size(23, 22);
            this.editButton.ToolTipText = "Изменить название выбранного элемента (F2)";
            this.editButton.Click += new System.EventHandler(this.editButton_Click);
            // 
            // upButton
            // 
            this.upButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.upButton.Image = global::weldeMex.Properties.Resources.up;
            this.upButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.upButton.Name = "upButton";
            this.upButton.Size = new System.Drawing.Size(23, 22);
            this.upButton.ToolTipText = "Переместить выбранный элемент выше";
            this.upButton.Click += new System.EventHandler(this.upButton_Click);
            // 
            // downButton
            // 
            this.downButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.downButton.Image = global::weldeMex.Properties.Resources.down;
            this.downButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.downButton.Name = "downButton";
            this.downButton.Size = new System.Drawing.Size(23, 22);
            this.downButton.ToolTipText = "Переместить выбранный элемент ниже";
            this.downButton.Click += new System.EventHandler(this.downButton_Click);
            // 
            // deleteButton
            // 
            this.deleteButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.deleteButton.Image = global::weldeMex.Properties.Resources.cross;
            this.deleteButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.deleteButton.Name = "deleteButton";
            this.deleteButton.Size = new System.Drawing.Size(23, 22);
            this.deleteButton.ToolTipText = "Удалить выбранный элемент (Del)";
            this.deleteButton.Click += new System.EventHandler(this.deleteButton_Click);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(6, 25);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(6, 25);
            // 
            // channelsButton
            // 
            this.channelsButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.channelsButton.Image = global::weldeMex.Properties.Resources.table_relationship;
            this.channelsButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.channelsButton.Name = "channelsButton";
            this.channelsButton.Size = new System.Drawing.Size(23, 22);
            this.channelsButton.ToolTipText = "Показать форму \"Точки измерения\"";
            this.channelsButton.Click += new System.EventHandler(this.channelsButton_Click);
            // 
            // toolStripSeparator8
            // 
            this.toolStripSeparator8.Name = "toolStripSeparator8";
            this.toolStripSeparator8.Size = new System.Drawing.Size(6, 25);
            // 
            // toolStripSeparator5
            // 
            this.toolStripSeparator5.Name = "toolStripSeparator5";
            this.toolStripSeparator5.Size = new System.Drawing.Size(6, 25);
            // 
            // settingsButton
            // 
            this.settingsButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.settingsButton.Image = global::weldeMex.Properties.Resources.cog;
            this.settingsButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.settingsButton.Name = "settingsButton";
            this.settingsButton.Size = new System.Drawing.Size(23, 22);
            this.settingsButton.ToolTipText = "Общая конфигурация проекта";
            this.settingsButton.Click += new System.EventHandler(this.settingsButton_Click);
            // 
            // panel1
            // 
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(0, 25);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(556, 679);
            this.panel1.TabIndex = 5;
            // 
            // compMenu
            // 
            this.compMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tranlatorMenuItem,
            this.manualInputItem,
            this.toolStripMenuItem11,
            this.retranslatorMenuItem,
            this.messageGeneratorMenuItem,
            this.fileMenuItem,
            this.toolStripMenuItem5,
            this.storageMenuItem,
            this.sqlMenuItem,
            this.toolStripMenuItem18,
            this.controlMenuItem,
            this.отказремонтToolStripMenuItem,
            this.mnemoEditMenuItem,
            this.toolStripMenuItem1,
            this.mnemoViewMenuItem,
            this.graphicMenuItem,
            this.messageMenuItem,
            this.toolStripMenuItem3,
            this.additionalSoftMenuItem,
            this.toolStripMenuItem19,
            this.reconfigureMenuItem,
            this.toolStripMenuItem13,
            this.диагностикаToolStripMenuItem,
            this.opcMenuItem,
            this.toolStripMenuItem12,
            this.отменаToolStripMenuItem6});
            this.compMenu.Name = "treeMenu";
            this.compMenu.Size = new System.Drawing.Size(301, 448);
            // 
            // tranlatorMenuItem
            // 
            this.tranlatorMenuItem.Image = global::weldeMex.Properties.Resources.translator;
            this.tranlatorMenuItem.Name = "tranlatorMenuItem";
            this.tranlatorMenuItem.Size = new System.Drawing.Size(300, 22);
            this.tranlatorMenuItem.Text = "OPC транслятор";
            this.tranlatorMenuItem.Click += new System.EventHandler(this.addItem_Click);
            // 
            // manualInputItem
            // 
            this.manualInputItem.Image = global::weldeMex.Properties.Resources.comment_edit;
            this.manualInputItem.Name = "manualInputItem";
            this.manualInputItem.Size = new System.Drawing.Size(300, 22);
            this.manualInputItem.Text = "Ручной ввод данных";
            this.manualInputItem.Click += new System.EventHandler(this.addItem_Click);
            // 
            // toolStripMenuItem11
            // 
            this.toolStripMenuItem11.Name = "toolStripMenuItem11";
            this.toolStripMenuItem11.Size = new System.Drawing.Size(297, 6);
            // 
            // retranslatorMenuItem
            // 
            this.retranslatorMenuItem.Image = global::weldeMex.Properties.Resources.retranslator;
            this.retranslatorMenuItem.Name = "retranslatorMenuItem";
            this.retranslatorMenuItem.Size = new System.Drawing.Size(300, 22);
            this.retranslatorMenuItem.Tag = "11";
            this.retranslatorMenuItem.Text = "Ретранслятор";
            this.retranslatorMenuItem.Click += new System.EventHandler(this.addItem_Click);
            // 
            // messageGeneratorMenuItem
            // 
            this.messageGeneratorMenuItem.Image = global::weldeMex.Properties.Resources.email_write;
            this.messageGeneratorMenuItem.Name = "messageGeneratorMenuItem";
            this.messageGeneratorMenuItem.Size = new System.Drawing.Size(300, 22);
            this.messageGeneratorMenuItem.Tag = "14";
            this.messageGeneratorMenuItem.Text = "Генератор сообщений";
            this.messageGeneratorMenuItem.Visible = false;
            this.messageGeneratorMenuItem.Click += new System.EventHandler(this.addItem_Click);
            // 
            // fileMenuItem
            // 
            this.fileMenuItem.Image = global::weldeMex.Properties.Resources.compress;
            this.fileMenuItem.Name = "fileMenuItem";
            this.fileMenuItem.Size = new System.Drawing.Size(300, 22);
            this.fileMenuItem.Tag = "13";
            this.fileMenuItem.Text = "Архиватор данных";
            this.fileMenuItem.Click += new System.EventHandler(this.addItem_Click);
            // 
            // toolStripMenuItem5
            // 
            this.toolStripMenuItem5.Name = "toolStripMenuItem5";
            this.toolStripMenuItem5.Size = new System.Drawing.Size(297, 6);
            // 
            // storageMenuItem
            // 
            this.storageMenuItem.Image = global::weldeMex.Properties.Resources.database_gear;
            this.storageMenuItem.Name = "storageMenuItem";
            this.storageMenuItem.Size = new System.Drawing.Size(300, 22);
            this.storageMenuItem.Tag = "";
            this.storageMenuItem.Text = "Хранилище проекта";
            this.storageMenuItem.Click += new System.EventHandler(this.addItem_Click);
            // 
            // sqlMenuItem
            // 
            this.sqlMenuItem.Image = global::weldeMex.Properties.Resources.database;
            this.sqlMenuItem.Name = "sqlMenuItem";
            this.sqlMenuItem.Size = new System.Drawing.Size(300, 22);
            this.sqlMenuItem.Tag = "12";
            this.sqlMenuItem.Text = "Хранилище мнемосхем";
            this.sqlMenuItem.Click += new System.EventHandler(this.addItem_Click);
            // 
            // toolStripMenuItem18
            // 
            this.toolStripMenuItem18.Name = "toolStripMenuItem18";
            this.toolStripMenuItem18.Size = new System.Drawing.Size(297, 6);
            // 
            // controlMenuItem
            // 
            this.controlMenuItem.Image = global::weldeMex.Properties.Resources.key;
            this.controlMenuItem.Name = "controlMenuItem";
            this.controlMenuItem.Size = new System.Drawing.Size(300, 22);
            this.controlMenuItem.Text = "Управление проектом";
            this.controlMenuItem.Click += new System.EventHandler(this.addItem_Click);
            // 
            // отказремонтToolStripMenuItem
            // 
            this.отказремонтToolStripMenuItem.Image = global::weldeMex.Properties.Resources.bullet_error;
            this.отказремонтToolStripMenuItem.Name = "отказремонтToolStripMenuItem";
            this.отказремонтToolStripMenuItem.Size = new System.Drawing.Size(300, 22);
            this.отказремонтToolStripMenuItem.Tag = "27";
            this.отказремонтToolStripMenuItem.Text = "Управление признаками \"Отказ-ремонт\"";
            this.отказремонтToolStripMenuItem.Click += new System.EventHandler(this.addItem_Click);
            // 
            // mnemoEditMenuItem
            // 
            this.mnemoEditMenuItem.Image = global::weldeMex.Properties.Resources.ocv_edit;
            this.mnemoEditMenuItem.Name = "mnemoEditMenuItem";
            this.mnemoEditMenuItem.Size = new System.Drawing.Size(300, 22);
            this.mnemoEditMenuItem.Tag = "18";
            this.mnemoEditMenuItem.Text = "Редактор мнемосхем";
            this.mnemoEditMenuItem.Click += new System.EventHandler(this.addItem_Click);
            // 
            // toolStripMenuItem1
            // 
            this.toolStripMenuItem1.Name = "toolStripMenuItem1";
            this.toolStripMenuItem1.Size = new System.Drawing.Size(297, 6);
            // 
            // mnemoViewMenuItem
            // 
            this.mnemoViewMenuItem.Image = global::weldeMex.Properties.Resources.ocv;
            this.mnemoViewMenuItem.Name = "mnemoViewMenuItem";
            this.mnemoViewMenuItem.Size = new System.Drawing.Size(300, 22);
            this.mnemoViewMenuItem.Tag = "19";
            this.mnemoViewMenuItem.Text = "Просмотр мнемосхем";
            this.mnemoViewMenuItem.Click += new System.EventHandler(this.addItem_Click);
            // 
            // graphicMenuItem
            // 
            this.graphicMenuItem.Image = global::weldeMex.Properties.Resources.chart_line;
            this.graphicMenuItem.Name = "graphicMenuItem";
            this.graphicMenuItem.Size = new System.Drawing.Size(300, 22);
            this.graphicMenuItem.Tag = "20";
            this.graphicMenuItem.Text = "Просмотр графиков";
            this.graphicMenuItem.Click += new System.EventHandler(this.addItem_Click);
            // 
            // messageMenuItem
            // 
            this.messageMenuItem.Image = global::weldeMex.Properties.Resources.email_open;
            this.messageMenuItem.Name = "messageMenuItem";
            this.messageMenuItem.Size = new System.Drawing.Size(300, 22);
            this.messageMenuItem.Tag = "21";
            this.messageMenuItem.Text = "Прием сообщений";
            this.messageMenuItem.Click += new System.EventHandler(this.addItem_Click);
            // 
            // toolStripMenuItem3
            // 
            this.toolStripMenuItem3.Name = "toolStripMenuItem3";
            this.toolStripMenuItem3.Size = new System.Drawing.Size(297, 6);
            // 
            // additionalSoftMenuItem
            // 
            this.additionalSoftMenuItem.Enabled = false;
            this.additionalSoftMenuItem.Name = "additionalSoftMenuItem";
            this.additionalSoftMenuItem.Size = new System.Drawing.Size(300, 22);
            this.additionalSoftMenuItem.Text = "Дополнительное ПО";
            // 
            // toolStripMenuItem19
            // 
            this.toolStripMenuItem19.Name = "toolStripMenuItem19";
            this.toolStripMenuItem19.Size = new System.Drawing.Size(297, 6);
            // 
            // reconfigureMenuItem
            // 
            this.reconfigureMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.reconfStartMenuItem,
            this.reconfPeriodMenuItem,
            this.reconfSignalMenuItem,
            this.toolStripMenuItem14,
            this.saveHostConfiFileMenuItem,
            this.saveHostConfigMenuItem,
            this.toolStripMenuItem22,
            this.configureMenuItem,
            this.notifyMenuItem});
            this.reconfigureMenuItem.Name = "reconfigureMenuItem";
            this.reconfigureMenuItem.Size = new System.Drawing.Size(300, 22);
            this.reconfigureMenuItem.Text = "Переконфигурация";
            // 
            // reconfStartMenuItem
            // 
            this.reconfStartMenuItem.Name = "reconfStartMenuItem";
            this.reconfStartMenuItem.Size = new System.Drawing.Size(459, 22);
            this.reconfStartMenuItem.Tag = "1";
            this.reconfStartMenuItem.Text = "Проверка при старте";
            this.reconfStartMenuItem.Click += new System.EventHandler(this.reconfMenuItem_Click);
            // 
            // reconfPeriodMenuItem
            // 
            this.reconfPeriodMenuItem.Name = "reconfPeriodMenuItem";
            this.reconfPeriodMenuItem.Size = new System.Drawing.Size(459, 22);
            this.reconfPeriodMenuItem.Tag = "2";
            this.reconfPeriodMenuItem.Text = "Периодическая проверка";
            this.reconfPeriodMenuItem.Click += new System.EventHandler(this.reconfMenuItem_Click);
            // 
            // reconfSignalMenuItem
            // 
            this.reconfSignalMenuItem.Name = "reconfSignalMenuItem";
            this.reconfSignalMenuItem.Size = new System.Drawing.Size(459, 22);
            this.reconfSignalMenuItem.Tag = "3";
            this.reconfSignalMenuItem.Text = "После изменения конфигурации";
            this.reconfSignalMenuItem.Click += new System.EventHandler(this.reconfMenuItem_Click);
            // 
            // toolStripMenuItem14
            // 
            this.toolStripMenuItem14.Name = "toolStripMenuItem14";
            this.toolStripMenuItem14.Size = new System.Drawing.Size(456, 6);
            // 
            // saveHostConfiFileMenuItem
            // 
            this.saveHostConfiFileMenuItem.Image = global::weldeMex.Properties.Resources.disk;
            this.saveHostConfiFileMenuItem.Name = "saveHostConfiFileMenuItem";
            this.saveHostConfiFileMenuItem.Size = new System.Drawing.Size(459, 22);
            this.saveHostConfiFileMenuItem.Text = "Сохранить конфигурационный файл в файловой системе";
            this.saveHostConfiFileMenuItem.Click += new System.EventHandler(this.saveHostConfigFile_Click);
            // 
            // saveHostConfigMenuItem
            // 
            this.saveHostConfigMenuItem.Image = global::weldeMex.Properties.Resources.save;
            this.saveHostConfigMenuItem.Name = "saveHostConfigMenuItem";
            this.saveHostConfigMenuItem.Size = new System.Drawing.Size(459, 22);
            this.saveHostConfigMenuItem.Text = "Сохранить полную конфигурацию в файловой системе";
            this.saveHostConfigMenuItem.Click += new System.EventHandler(this.saveHostConfigMenuItem_Click);
            // 
            // toolStripMenuItem22
            // 
            this.toolStripMenuItem22.Name = "toolStripMenuItem22";
            this.toolStripMenuItem22.Size = new System.Drawing.Size(456, 6);
            // 
            // configureMenuItem
            // 
            this.configureMenuItem.Image = global::weldeMex.Properties.Resources.arrow_refresh_small;
            this.configureMenuItem.Name = "configureMenuItem";
            this.configureMenuItem.Size = new System.Drawing.Size(459, 22);
            this.configureMenuItem.Tag = "4";
            this.configureMenuItem.Text = "Изменить конфигурационный файл напрямую из центра управления";
            this.configureMenuItem.Click += new System.EventHandler(this.configureItem_Click);
            // 
            // notifyMenuItem
            // 
            this.notifyMenuItem.Image = global::weldeMex.Properties.Resources.bell;
            this.notifyMenuItem.Name = "notifyMenuItem";
            this.notifyMenuItem.Size = new System.Drawing.Size(459, 22);
            this.notifyMenuItem.Text = "Известить об изменении конфигурации";
            this.notifyMenuItem.Click += new System.EventHandler(this.notifyMenuItem_Click);
            // 
            // toolStripMenuItem13
            // 
            this.toolStripMenuItem13.Name = "toolStripMenuItem13";
            this.toolStripMenuItem13.Size = new System.Drawing.Size(297, 6);
            // 
            // диагностикаToolStripMenuItem
            // 
            this.диагностикаToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.проверитьДоступностьToolStripMenuItem});
            this.диагностикаToolStripMenuItem.Name = "диагностикаToolStripMenuItem";
            this.диагностикаToolStripMenuItem.Size = new System.Drawing.Size(300, 22);
            this.диагностикаToolStripMenuItem.Text = "Диагностика";
            // 
            // проверитьДоступностьToolStripMenuItem
            // 
            this.проверитьДоступностьToolStripMenuItem.Name = "проверитьДоступностьToolStripMenuItem";
            this.проверитьДоступностьToolStripMenuItem.Size = new System.Drawing.Size(205, 22);
            this.проверитьДоступностьToolStripMenuItem.Text = "Проверить доступность";
            this.проверитьДоступностьToolStripMenuItem.Click += new System.EventHandler(this.pingMenuItem_Click);
            // 
            // opcMenuItem
            // 
            this.opcMenuItem.Image = global::weldeMex.Properties.Resources.OpcServer;
            this.opcMenuItem.Name = "opcMenuItem";
            this.opcMenuItem.Size = new System.Drawing.Size(300, 22);
            this.opcMenuItem.Text = "Список OPC тегов";
            this.opcMenuItem.ToolTipText = "Получить конфигурацию OPC-серверов, запущенных на выбранном компьютере";
            this.opcMenuItem.Click += new System.EventHandler(this.getOpcTagsMenuItem_Click);
            // 
            // toolStripMenuItem12
            // 
            this.toolStripMenuItem12.Name = "toolStripMenuItem12";
            this.toolStripMenuItem12.Size = new System.Drawing.Size(297, 6);
            // 
            // отменаToolStripMenuItem6
            // 
            this.отменаToolStripMenuItem6.Name = "отменаToolStripMenuItem6";
            this.отменаToolStripMenuItem6.Size = new System.Drawing.Size(300, 22);
            this.отменаToolStripMenuItem6.Text = "Отмена";
            // 
            // routeMenu
            // 
            this.routeMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.addRouteAdressItem,
            this.toolStripMenuItem6,
            this.отменаToolStripMenuItem});
            this.routeMenu.Name = "treeMenu";
            this.routeMenu.Size = new System.Drawing.Size(254, 54);
            // 
            // addRouteAdressItem
            // 
            this.addRouteAdressItem.Image = global::weldeMex.Properties.Resources.control_fastforward;
            this.addRouteAdressItem.Name = "addRouteAdressItem";
            this.addRouteAdressItem.Size = new System.Drawing.Size(253, 22);
            this.addRouteAdressItem.Tag = "17";
            this.addRouteAdressItem.Text = "Добавить адрес маршрутизации";
            this.addRouteAdressItem.Click += new System.EventHandler(this.addItem_Click);
            // 
            // toolStripMenuItem6
            // 
            this.toolStripMenuItem6.Name = "toolStripMenuItem6";
            this.toolStripMenuItem6.Size = new System.Drawing.Size(250, 6);
            // 
            // отменаToolStripMenuItem
            // 
            this.отменаToolStripMenuItem.Name = "отменаToolStripMenuItem";
            this.отменаToolStripMenuItem.Size = new System.Drawing.Size(253, 22);
            this.отменаToolStripMenuItem.Text = "Отмена";
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.closeButton);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel2.Location = new System.Drawing.Point(0, 704);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(556, 36);
            this.panel2.TabIndex = 10;
            // 
            // closeButton
            // 
            this.closeButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.closeButton.Location = new System.Drawing.Point(469, 7);
            this.closeButton.Name = "closeButton";
            this.closeButton.Size = new System.Drawing.Size(75, 23);
            this.closeButton.TabIndex = 1;
            this.closeButton.Text = "Закрыть";
            this.closeButton.UseVisualStyleBackColor = true;
            this.closeButton.Click += new System.EventHandler(this.closeButton_Click);
            // 
            // openFileDialog1
            // 
            this.openFileDialog1.Filter = "Файлы проекта|*.project";
            this.openFileDialog1.FilterIndex = 0;
            // 
            // saveFileDialog1
            // 
            this.saveFileDialog1.Filter = "Файлы проекта|*.project";
            // 
            // dropMenu
            // 
            this.dropMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.copyModuleItem,
            this.moveModuleItem,
            this.toolStripMenuItem4,
            this.отменаToolStripMenuItem1});
            this.dropMenu.Name = "treeMenu";
            this.dropMenu.Size = new System.Drawing.Size(147, 76);
            // 
            // copyModuleItem
            // 
            this.copyModuleItem.Name = "copyModuleItem";
            this.copyModuleItem.Size = new System.Drawing.Size(146, 22);
            this.copyModuleItem.Text = "Копировать";
            this.copyModuleItem.Click += new System.EventHandler(this.copyModuleItem_Click);
            // 
            // moveModuleItem
            // 
            this.moveModuleItem.Name = "moveModuleItem";
            this.moveModuleItem.Size = new System.Drawing.Size(146, 22);
            this.moveModuleItem.Text = "Переместить";
            this.moveModuleItem.Click += new System.EventHandler(this.moveModuleItem_Click);
            // 
            // toolStripMenuItem4
            // 
            this.toolStripMenuItem4.Name = "toolStripMenuItem4";
            this.toolStripMenuItem4.Size = new System.Drawing.Size(143, 6);
            // 
            // отменаToolStripMenuItem1
            // 
            this.отменаToolStripMenuItem1.Name = "отменаToolStripMenuItem1";
            this.отменаToolStripMenuItem1.Size = new System.Drawing.Size(146, 22);
            this.отменаToolStripMenuItem1.Text = "Отмена";
            // 
            // timeSpanMenu
            // 
            this.timeSpanMenu.Name = "treeMenu";
            this.timeSpanMenu.Size = new System.Drawing.Size(61, 4);
            // 
            // retranslatorMenu
            // 
            this.retranslatorMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.messageGeneratorItem,
            this.toolStripMenuItem10,
            this.отменаToolStripMenuItem5});
            this.retranslatorMenu.Name = "treeMenu";
            this.retranslatorMenu.Size = new System.Drawing.Size(200, 54);
            // 
            // messageGeneratorItem
            // 
            this.messageGeneratorItem.Image = global::weldeMex.Properties.Resources.comment_edit;
            this.messageGeneratorItem.Name = "messageGeneratorItem";
            this.messageGeneratorItem.Size = new System.Drawing.Size(199, 22);
            this.messageGeneratorItem.Tag = "14";
            this.messageGeneratorItem.Text = "Генератор сообщений";
            this.messageGeneratorItem.Click += new System.EventHandler(this.addItem_Click);
            // 
            // toolStripMenuItem10
            // 
            this.toolStripMenuItem10.Name = "toolStripMenuItem10";
            this.toolStripMenuItem10.Size = new System.Drawing.Size(196, 6);
            // 
            // отменаToolStripMenuItem5
            // 
            this.отменаToolStripMenuItem5.Name = "отменаToolStripMenuItem5";
            this.отменаToolStripMenuItem5.Size = new System.Drawing.Size(199, 22);
            this.отменаToolStripMenuItem5.Text = "Отмена";
            // 
            // graphicViewerMenu
            // 
            this.graphicViewerMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.arhivMenuItem,
            this.toolStripMenuItem9,
            this.отменаToolStripMenuItem4});
            this.graphicViewerMenu.Name = "treeMenu";
            this.graphicViewerMenu.Size = new System.Drawing.Size(117, 54);
            // 
            // arhivMenuItem
            // 
            this.arhivMenuItem.Image = global::weldeMex.Properties.Resources.compress;
            this.arhivMenuItem.Name = "arhivMenuItem";
            this.arhivMenuItem.Size = new System.Drawing.Size(116, 22);
            this.arhivMenuItem.Tag = "22";
            this.arhivMenuItem.Text = "Архив";
            this.arhivMenuItem.Click += new System.EventHandler(this.addItem_Click);
            // 
            // toolStripMenuItem9
            // 
            this.toolStripMenuItem9.Name = "toolStripMenuItem9";
            this.toolStripMenuItem9.Size = new System.Drawing.Size(113, 6);
            // 
            // отменаToolStripMenuItem4
            // 
            this.отменаToolStripMenuItem4.Name = "отменаToolStripMenuItem4";
            this.отменаToolStripMenuItem4.Size = new System.Drawing.Size(116, 22);
            this.отменаToolStripMenuItem4.Text = "Отмена";
            // 
            // protocolMenu
            // 
            this.protocolMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.udpItem,
            this.tcpItem,
            this.archiveItem,
            this.toolStripMenuItem8,
            this.отменаToolStripMenuItem3});
            this.protocolMenu.Name = "treeMenu";
            this.protocolMenu.Size = new System.Drawing.Size(169, 98);
            // 
            // udpItem
            // 
            this.udpItem.Name = "udpItem";
            this.udpItem.Size = new System.Drawing.Size(168, 22);
            this.udpItem.Tag = "1";
            this.udpItem.Text = "Udp";
            this.udpItem.Click += new System.EventHandler(this.protocolItem_Click);
            // 
            // tcpItem
            // 
            this.tcpItem.Name = "tcpItem";
            this.tcpItem.Size = new System.Drawing.Size(168, 22);
            this.tcpItem.Tag = "2";
            this.tcpItem.Text = "Tcp";
            this.tcpItem.Click += new System.EventHandler(this.protocolItem_Click);
            // 
            // archiveItem
            // 
            this.archiveItem.Name = "archiveItem";
            this.archiveItem.Size = new System.Drawing.Size(168, 22);
            this.archiveItem.Text = "Чтение из архива";
            this.archiveItem.Click += new System.EventHandler(this.protocolItem_Click);
            // 
            // toolStripMenuItem8
            // 
            this.toolStripMenuItem8.Name = "toolStripMenuItem8";
            this.toolStripMenuItem8.Size = new System.Drawing.Size(165, 6);
            // 
            // отменаToolStripMenuItem3
            // 
            this.отменаToolStripMenuItem3.Name = "отменаToolStripMenuItem3";
            this.отменаToolStripMenuItem3.Size = new System.Drawing.Size(168, 22);
            this.отменаToolStripMenuItem3.Text = "Отмена";
            // 
            // mnemoViewerMenu
            // 
            this.mnemoViewerMenu.Name = "treeMenu";
            this.mnemoViewerMenu.Size = new System.Drawing.Size(61, 4);
            // 
            // storageMenu
            // 
            this.storageMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.historyMenuItem,
            this.toolStripSeparator6,
            this.toolStripMenuItem16});
            this.storageMenu.Name = "treeMenu";
            this.storageMenu.Size = new System.Drawing.Size(233, 54);
            // 
            // historyMenuItem
            // 
            this.historyMenuItem.Image = global::weldeMex.Properties.Resources.book;
            this.historyMenuItem.Name = "historyMenuItem";
            this.historyMenuItem.Size = new System.Drawing.Size(232, 22);
            this.historyMenuItem.Text = "История изменений проекта";
            this.historyMenuItem.Click += new System.EventHandler(this.historyButton_Click);
            // 
            // toolStripSeparator6
            // 
            this.toolStripSeparator6.Name = "toolStripSeparator6";
            this.toolStripSeparator6.Size = new System.Drawing.Size(229, 6);
            // 
            // toolStripMenuItem16
            // 
            this.toolStripMenuItem16.Name = "toolStripMenuItem16";
            this.toolStripMenuItem16.Size = new System.Drawing.Size(232, 22);
            this.toolStripMenuItem16.Text = "Отмена";
            // 
            // mnemoStorageMenu
            // 
            this.mnemoStorageMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItem7,
            this.toolStripSeparator7,
            this.toolStripMenuItem15});
            this.mnemoStorageMenu.Name = "treeMenu";
            this.mnemoStorageMenu.Size = new System.Drawing.Size(255, 54);
            // 
            // toolStripMenuItem7
            // 
            this.toolStripMenuItem7.Image = global::weldeMex.Properties.Resources.database;
            this.toolStripMenuItem7.Name = "toolStripMenuItem7";
            this.toolStripMenuItem7.Size = new System.Drawing.Size(254, 22);
            this.toolStripMenuItem7.Text = "Открыть хранилище мнемосхем";
            this.toolStripMenuItem7.Click += new System.EventHandler(this.mnemoStorageControlButton_Click);
            // 
            // toolStripSeparator7
            // 
            this.toolStripSeparator7.Name = "toolStripSeparator7";
            this.toolStripSeparator7.Size = new System.Drawing.Size(251, 6);
            // 
            // toolStripMenuItem15
            // 
            this.toolStripMenuItem15.Name = "toolStripMenuItem15";
            this.toolStripMenuItem15.Size = new System.Drawing.Size(254, 22);
            this.toolStripMenuItem15.Text = "Отмена";
            // 
            // archiveFormatMenu
            // 
            this.archiveFormatMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fileFormatMenuItem,
            this.sqlFormatMenuItem,
            this.toolStripSeparator9,
            this.toolStripMenuItem20});
            this.archiveFormatMenu.Name = "treeMenu";
            this.archiveFormatMenu.Size = new System.Drawing.Size(117, 76);
            // 
            // fileFormatMenuItem
            // 
            this.fileFormatMenuItem.Name = "fileFormatMenuItem";
            this.fileFormatMenuItem.Size = new System.Drawing.Size(116, 22);
            this.fileFormatMenuItem.Text = "File";
            this.fileFormatMenuItem.Click += new System.EventHandler(this.formatClick);
            // 
            // sqlFormatMenuItem
            // 
            this.sqlFormatMenuItem.Name = "sqlFormatMenuItem";
            this.sqlFormatMenuItem.Size = new System.Drawing.Size(116, 22);
            this.sqlFormatMenuItem.Text = "Sql";
            this.sqlFormatMenuItem.Click += new System.EventHandler(this.formatClick);
            // 
            // toolStripSeparator9
            // 
            this.toolStripSeparator9.Name = "toolStripSeparator9";
            this.toolStripSeparator9.Size = new System.Drawing.Size(113, 6);
            // 
            // toolStripMenuItem20
            // 
            this.toolStripMenuItem20.Name = "toolStripMenuItem20";
            this.toolStripMenuItem20.Size = new System.Drawing.Size(116, 22);
            this.toolStripMenuItem20.Text = "Отмена";
            // 
            // archiveAccessMenu
            // 
            this.archiveAccessMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fileAccessMenuItem,
            this.clientAccessMenuItem,
            this.toolStripSeparator10,
            this.toolStripMenuItem21});
            this.archiveAccessMenu.Name = "treeMenu";
            this.archiveAccessMenu.Size = new System.Drawing.Size(157, 76);
            // 
            // fileAccessMenuItem
            // 
            this.fileAccessMenuItem.Name = "fileAccessMenuItem";
            this.fileAccessMenuItem.Size = new System.Drawing.Size(156, 22);
            this.fileAccessMenuItem.Text = "Файловый";
            this.fileAccessMenuItem.Click += new System.EventHandler(this.accessClick);
            // 
            // clientAccessMenuItem
            // 
            this.clientAccessMenuItem.Name = "clientAccessMenuItem";
            this.clientAccessMenuItem.Size = new System.Drawing.Size(156, 22);
            this.clientAccessMenuItem.Text = "Клиент-сервер";
            this.clientAccessMenuItem.Click += new System.EventHandler(this.accessClick);
            // 
            // toolStripSeparator10
            // 
            this.toolStripSeparator10.Name = "toolStripSeparator10";
            this.toolStripSeparator10.Size = new System.Drawing.Size(153, 6);
            // 
            // toolStripMenuItem21
            // 
            this.toolStripMenuItem21.Name = "toolStripMenuItem21";
            this.toolStripMenuItem21.Size = new System.Drawing.Size(156, 22);
            this.toolStripMenuItem21.Text = "Отмена";
            // 
            // sqlTypeMenu
            // 
            this.sqlTypeMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.dB2ToolStripMenuItem,
            this.firebirdToolStripMenuItem,
            this.msSqlItem,
            this.mySqlToolStripMenuItem,
            this.oracleToolStripMenuItem,
            this.postgreSQLToolStripMenuItem,
            this.toolStripSeparator11,
            this.toolStripMenuItem17});
            this.sqlTypeMenu.Name = "treeMenu";
            this.sqlTypeMenu.Size = new System.Drawing.Size(185, 164);
            // 
            // dB2ToolStripMenuItem
            // 
            this.dB2ToolStripMenuItem.Name = "dB2ToolStripMenuItem";
            this.dB2ToolStripMenuItem.Size = new System.Drawing.Size(184, 22);
            this.dB2ToolStripMenuItem.Text = "DB2";
            this.dB2ToolStripMenuItem.Click += new System.EventHandler(this.serverTypeClick);
            // 
            // firebirdToolStripMenuItem
            // 
            this.firebirdToolStripMenuItem.Name = "firebirdToolStripMenuItem";
            this.firebirdToolStripMenuItem.Size = new System.Drawing.Size(184, 22);
            this.firebirdToolStripMenuItem.Text = "Firebird";
            this.firebirdToolStripMenuItem.Click += new System.EventHandler(this.serverTypeClick);
            // 
            // msSqlItem
            // 
            this.msSqlItem.Name = "msSqlItem";
            this.msSqlItem.Size = new System.Drawing.Size(184, 22);
            this.msSqlItem.Tag = "1";
            this.msSqlItem.Text = "Microsoft SQL Server";
            this.msSqlItem.Click += new System.EventHandler(this.serverTypeClick);
            // 
            // mySqlToolStripMenuItem
            // 
            this.mySqlToolStripMenuItem.Name = "mySqlToolStripMenuItem";
            this.mySqlToolStripMenuItem.Size = new System.Drawing.Size(184, 22);
            this.mySqlToolStripMenuItem.Text = "MySql";
            this.mySqlToolStripMenuItem.Click += new System.EventHandler(this.serverTypeClick);
            // 
            // oracleToolStripMenuItem
            // 
            this.oracleToolStripMenuItem.Name = "oracleToolStripMenuItem";
            this.oracleToolStripMenuItem.Size = new System.Drawing.Size(184, 22);
            this.oracleToolStripMenuItem.Text = "Oracle";
            this.oracleToolStripMenuItem.Click += new System.EventHandler(this.serverTypeClick);
            // 
            // postgreSQLToolStripMenuItem
            // 
            this.postgreSQLToolStripMenuItem.Name = "postgreSQLToolStripMenuItem";
            this.postgreSQLToolStripMenuItem.Size = new System.Drawing.Size(184, 22);
            this.postgreSQLToolStripMenuItem.Text = "PostgreSQL";
            this.postgreSQLToolStripMenuItem.Click += new System.EventHandler(this.serverTypeClick);
            // 
            // toolStripSeparator11
            // 
            this.toolStripSeparator11.Name = "toolStripSeparator11";
            this.toolStripSeparator11.Size = new System.Drawing.Size(181, 6);
            // 
            // toolStripMenuItem17
            // 
            this.toolStripMenuItem17.Name = "toolStripMenuItem17";
            this.toolStripMenuItem17.Size = new System.Drawing.Size(184, 22);
            this.toolStripMenuItem17.Text = "Отмена";
            // 
            // tcpDataSourceMenu
            // 
            this.tcpDataSourceMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.addTcpDataSource,
            this.toolStripSeparator12,
            this.toolStripMenuItem23});
            this.tcpDataSourceMenu.Name = "treeMenu";
            this.tcpDataSourceMenu.Size = new System.Drawing.Size(211, 54);
            // 
            // addTcpDataSource
            // 
            this.addTcpDataSource.Image = global::weldeMex.Properties.Resources.control_fastforward;
            this.addTcpDataSource.Name = "addTcpDataSource";
            this.addTcpDataSource.Size = new System.Drawing.Size(210, 22);
            this.addTcpDataSource.Tag = "17";
            this.addTcpDataSource.Text = "Добавить сервер данных";
            this.addTcpDataSource.Click += new System.EventHandler(this.addItem_Click);
            // 
            // toolStripSeparator12
            // 
            this.toolStripSeparator12.Name = "toolStripSeparator12";
            this.toolStripSeparator12.Size = new System.Drawing.Size(207, 6);
            // 
            // toolStripMenuItem23
            // 
            this.toolStripMenuItem23.Name = "toolStripMenuItem23";
            this.toolStripMenuItem23.Size = new System.Drawing.Size(210, 22);
            this.toolStripMenuItem23.Text = "Отмена";
            // 
            // archiveMenu
            // 
            this.archiveMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.dropDbItem,
            this.toolStripSeparator13,
            this.toolStripMenuItem24});
            this.archiveMenu.Name = "treeMenu";
            this.archiveMenu.Size = new System.Drawing.Size(229, 54);
            // 
            // dropDbItem
            // 
            this.dropDbItem.Image = global::weldeMex.Properties.Resources.database_delete;
            this.dropDbItem.Name = "dropDbItem";
            this.dropDbItem.Size = new System.Drawing.Size(228, 22);
            this.dropDbItem.Text = "Удалить базу данных архива";
            this.dropDbItem.Click += new System.EventHandler(this.dropDbItem_Click);
            // 
            // toolStripSeparator13
            // 
            this.toolStripSeparator13.Name = "toolStripSeparator13";
            this.toolStripSeparator13.Size = new System.Drawing.Size(225, 6);
            // 
            // toolStripMenuItem24
            // 
            this.toolStripMenuItem24.Name = "toolStripMenuItem24";
            this.toolStripMenuItem24.Size = new System.Drawing.Size(228, 22);
            this.toolStripMenuItem24.Text = "Отмена";
            // 
            // saveFileDialog2
            // 
            this.saveFileDialog2.Filter = "Файлы конфигурации|*.cfg";
            // 
            // ModulesConfigForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(556, 762);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.toolStrip1);
            this.Controls.Add(this.statusStrip1);
            this.Name = "ModulesConfigForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "Конфигурация системы";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ModulesConfigForm_FormClosing);
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.compMenu.ResumeLayout(false);
            this.routeMenu.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            this.dropMenu.ResumeLayout(false);
            this.retranslatorMenu.ResumeLayout(false);
            this.graphicViewerMenu.ResumeLayout(false);
            this.protocolMenu.ResumeLayout(false);
            this.storageMenu.ResumeLayout(false);
            this.mnemoStorageMenu.ResumeLayout(false);
            this.archiveFormatMenu.ResumeLayout(false);
            this.archiveAccessMenu.ResumeLayout(false);
            this.sqlTypeMenu.ResumeLayout(false);
            this.tcpDataSourceMenu.ResumeLayout(false);
            this.archiveMenu.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.StatusStrip statusStrip1;
        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripButton upButton;
        private System.Windows.Forms.ToolStripButton downButton;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.ToolStripButton channelsButton;
        private System.Windows.Forms.ToolStripMenuItem retranslatorMenuItem;
        private System.Windows.Forms.ToolStripMenuItem addRouteAdressItem;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem6;
        private System.Windows.Forms.ToolStripMenuItem отменаToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem sqlMenuItem;
        private System.Windows.Forms.ToolStripMenuItem fileMenuItem;
        private System.Windows.Forms.ToolStripMenuItem messageGeneratorMenuItem;
        private System.Windows.Forms.ToolStripButton compButton;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.Button closeButton;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator8;
        private System.Windows.Forms.ToolStripMenuItem mnemoEditMenuItem;
        private System.Windows.Forms.ToolStripMenuItem mnemoViewMenuItem;
        private System.Windows.Forms.ToolStripMenuItem graphicMenuItem;
        private System.Windows.Forms.ToolStripMenuItem messageMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem3;
        private System.Windows.Forms.ToolStripMenuItem opcMenuItem;
        internal System.Windows.Forms.ToolStripButton deleteButton;
        private System.Windows.Forms.OpenFileDialog openFileDialog1;
        private System.Windows.Forms.ToolStripDropDownButton fileButton;
        private System.Windows.Forms.ToolStripMenuItem newProjectMenuItem;
        private System.Windows.Forms.ToolStripMenuItem saveProjectMenuItem;
        private System.Windows.Forms.ToolStripMenuItem openProjectMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator4;
        private System.Windows.Forms.ToolStripMenuItem saveAsItem;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem2;
        private System.Windows.Forms.ToolStripMenuItem exitMenuItem;
        private System.Windows.Forms.ToolStripMenuItem copyModuleItem;
        private System.Windows.Forms.ToolStripMenuItem moveModuleItem;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem4;
        private System.Windows.Forms.ToolStripMenuItem отменаToolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem arhivMenuItem;
        internal System.Windows.Forms.ContextMenuStrip protocolMenu;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem10;
        private System.Windows.Forms.ToolStripMenuItem отменаToolStripMenuItem5;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem9;
        private System.Windows.Forms.ToolStripMenuItem отменаToolStripMenuItem4;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem8;
        private System.Windows.Forms.ToolStripMenuItem отменаToolStripMenuItem3;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem12;
        private System.Windows.Forms.ToolStripMenuItem отменаToolStripMenuItem6;
        private System.Windows.Forms.ToolStripButton settingsButton;
        private System.Windows.Forms.ToolStripMenuItem reconfigureMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem14;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem13;
        private System.Windows.Forms.ToolStripMenuItem saveHostConfiFileMenuItem;
        private System.Windows.Forms.ToolStripMenuItem storageMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem1;
        internal System.Windows.Forms.ContextMenuStrip compMenu;
        internal System.Windows.Forms.ContextMenuStrip routeMenu;
        internal System.Windows.Forms.ContextMenuStrip dropMenu;
        internal System.Windows.Forms.ContextMenuStrip timeSpanMenu;
        internal System.Windows.Forms.ContextMenuStrip retranslatorMenu;
        internal System.Windows.Forms.ContextMenuStrip graphicViewerMenu;
        internal System.Windows.Forms.ContextMenuStrip mnemoViewerMenu;
        internal System.Windows.Forms.SaveFileDialog saveFileDialog1;
        internal System.Windows.Forms.ToolStripMenuItem messageGeneratorItem;
        internal System.Windows.Forms.ToolStripMenuItem reconfStartMenuItem;
        internal System.Windows.Forms.ToolStripMenuItem reconfPeriodMenuItem;
        internal System.Windows.Forms.ToolStripMenuItem reconfSignalMenuItem;
        internal System.Windows.Forms.ToolStripMenuItem configureMenuItem;
        private System.Windows.Forms.ToolStripMenuItem controlMenuItem;
        internal System.Windows.Forms.ToolStripStatusLabel statusLabel;
        private System.Windows.Forms.ToolStripMenuItem notifyMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator5;
        internal System.Windows.Forms.ContextMenuStrip storageMenu;
        private System.Windows.Forms.ToolStripMenuItem historyMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator6;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem16;
        internal System.Windows.Forms.ContextMenuStrip mnemoStorageMenu;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem7;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator7;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem15;
        private System.Windows.Forms.ToolStripMenuItem отказремонтToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem диагностикаToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem проверитьДоступностьToolStripMenuItem;
        internal System.Windows.Forms.ContextMenuStrip archiveFormatMenu;
        private System.Windows.Forms.ToolStripMenuItem fileFormatMenuItem;
        private System.Windows.Forms.ToolStripMenuItem sqlFormatMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator9;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem20;
        internal System.Windows.Forms.ContextMenuStrip archiveAccessMenu;
        private System.Windows.Forms.ToolStripMenuItem fileAccessMenuItem;
        private System.Windows.Forms.ToolStripMenuItem clientAccessMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator10;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem21;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem18;
        internal System.Windows.Forms.ToolStripMenuItem archiveItem;
        internal System.Windows.Forms.ToolStripMenuItem udpItem;
        internal System.Windows.Forms.ToolStripMenuItem tcpItem;
        internal System.Windows.Forms.ToolStripButton editButton;
        internal System.Windows.Forms.ContextMenuStrip sqlTypeMenu;
        private System.Windows.Forms.ToolStripMenuItem msSqlItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator11;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem17;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem5;
        private System.Windows.Forms.ToolStripMenuItem checkProjectMenuItem;
        private System.Windows.Forms.ToolStripMenuItem additionalSoftMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem19;
        internal System.Windows.Forms.ContextMenuStrip tcpDataSourceMenu;
        private System.Windows.Forms.ToolStripMenuItem addTcpDataSource;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator12;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem23;
        private System.Windows.Forms.ToolStripMenuItem mySqlToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem postgreSQLToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem firebirdToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem oracleToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem dB2ToolStripMenuItem;
        internal System.Windows.Forms.ContextMenuStrip archiveMenu;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator13;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem24;
        internal System.Windows.Forms.ToolStripMenuItem dropDbItem;
        private System.Windows.Forms.ToolStripMenuItem saveHostConfigMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem22;
        private System.Windows.Forms.ToolStripMenuItem tranlatorMenuItem;
        private System.Windows.Forms.ToolStripMenuItem manualInputItem;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem11;
        internal System.Windows.Forms.SaveFileDialog saveFileDialog2;
    }
}

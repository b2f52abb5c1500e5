/*
 * Edits a project as a tree of computers and the modules placed on them, with a second form
 * (PointsConfigForm) holding measurement points. The form is built in one of three ways: a
 * standalone editor that works with project files, an editor loaded from a binary configuration
 * stream and the project storages, or a read-only viewer fed a configuration byte array. Toolbar
 * buttons, context menus and drag-and-drop change node data through the Tree and the node data
 * classes. Loading, saving and change tracking go through the ConfigWriter singleton, and network
 * commands to computers go through Requester. Connection settings in _settings are copied into
 * each computer before it is contacted.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.Windows.Forms;
using weldeMex.KS;
using System.IO;
using System.Globalization;
using weldeMex.Archivator;
using weldeMex.ProjectStorage;
using weldeMex.MnemoStorage;
using System.Data.SqlClient;

namespace weldeMex.ProjectControl
{
    public partial class ModulesConfigForm : Form, IFree
    {
        #region Поля и свойства
        /// <summary>
        /// Companion form for measurement points, created in init. The _pointsTree and _pointsGrid
        /// properties read through it, so it must exist before anything touches them.
        /// </summary>
        public PointsConfigForm _pointsForm;

        /// <summary>
        /// Редактируемый в данный момент узел дерева
        /// </summary>
        weldeMex.KS.ksNode _editedNode, _dragNode, _dest;

        /// <summary>
        /// Both are assigned once in init from the ModulesContainer. Every handler below assumes
        /// they are set.
        /// </summary>
        internal ModulesTree Tree { get; private set; }
        internal ModulesGrid Grid { get; private set; }

        /// <summary>
        /// Static, so every instance shares one format. Each call to init replaces it with a "."
        /// decimal separator and no group separator.
        /// </summary>
        public static NumberFormatInfo NumberFormat { get; set; }
        public static NumberStyles NumberStyles { get; set; }

        /// <summary>
        /// Дополнительные конфигурационные данные проекта
        /// </summary>
        internal Settings _settings = new Settings();

        /// <summary>
        /// Filled only by the stream constructor, from the first string in the reader.
        /// </summary>
        string _version = "";
        /// <summary>
        /// _standalone is true only for the parameterless constructor and decides whether Save may
        /// fall back to Save As. _readOnly is true only for the byte-array constructor and hides or
        /// blocks all editing.
        /// </summary>
        bool _standalone, _readOnly;

        /// <summary>
        /// Forwards to the points form. It throws if read before _pointsForm is created in init.
        /// </summary>
        internal PointsTree _pointsTree
        {
            get { return _pointsForm.Tree; }
        }
        internal PointsGrid _pointsGrid
        {
            get { return _pointsForm.Grid; }
        }
        /// <summary>
        /// Every use goes to the process-wide ConfigWriter, whose ModulesForm decides which editor
        /// it reads into and writes from.
        /// </summary>
        ConfigWriter configWriter
        {
            get { return ConfigWriter.Instance; }
        }
        #endregion

        #region Конструкторы
        /// <summary>
        /// Конструктор основного режима
        /// </summary>
        public ModulesConfigForm()
        {
            // Standalone editor: the project starts empty and is later opened from or saved to a
            // *.project file.
            _readOnly = false;
            _standalone = true;
            InitializeComponent();
            // init must run before initSingletons, because initSingletons hands _pointsForm, which
            // init creates, to Archive.
            init();
            initSingletons();
            // Snapshot of the empty project, presumably the baseline that isChanged compares
            // against.
            configWriter.createFileImages();
            // Brings the toolbar buttons in line with whatever node has focus, usually none at
            // this point.
            setButtons(Tree.FocusedNode);
        }

        /// <summary>
        /// Конструктор для изменения уже существующей конфигурации
        /// </summary>
        /// <param name="reader">Конфигурационный поток данных</param>
        internal ModulesConfigForm(BinaryReader reader)
        {
            // Edits an existing configuration. New and Open are disabled because the project is
            // tied to the storages read from the stream.
            _readOnly = false;
            _standalone = false;
            InitializeComponent();
            init();
            initSingletons();
            // Disabled before reading, so the menu stays restricted even if the read fails.
            newProjectMenuItem.Enabled = openProjectMenuItem.Enabled = false;
            try {
                // The stream order is fixed: a version string, then a ProjectControlData node
                // record, then the storage list. A different order breaks every later read.
                _version = reader.ReadString(); // версия
                ProjectControlData projectControl = (ProjectControlData)NodeData.Read(reader);
                Storages.Instance.read(reader);
            } catch (Exception e) {
                // Failures here are logged and shown, then rethrown, so the caller sees the
                // exception and the form is not used.
                addLog(string.Format("{0}: Проблема при чтении конфигурации: {1}", Text, e.Message));
                showError(string.Format("Проблема при чтении конфигурационного файла: {0}", e.Message));
                throw;
            }
            // Stays null when the storage call returns nothing. The project then stays empty.
            byte[] config = null;
            // конфигурация проекта
            try {
                // The project configuration is fetched from storage index 0 while a wait form is
                // shown. Any exception is treated as no reachable storage and is rethrown.
                config = (byte[])WaitForm.AskObject(
                    delegate() {
                        return Storages.Instance.getConfig(0);
                    });
            } catch {
                addLog(string.Format("{0}: Нет доступных хранилищ, чтобы прочитать конфигурацию проекта.", Text));
                showError("Нет доступных хранилищ, чтобы прочитать конфигурацию проекта");
                throw;
            }
            try {
                // The stored bytes are zipped, so they are unpacked before reading. A failed read
                // is swallowed and leaves whatever was loaded so far.
                if (config != null) configWriter.readFileConfig(Zip.unzip(config), true, false);
            } catch {
            }
            // The snapshot is taken after loading, so the loaded state counts as unchanged.
            configWriter.createFileImages();
            setButtons(Tree.FocusedNode);
            // Computers read from storage have no connection details yet. Each one gets the
            // protocol and ports from _settings.
            rememberConnections();
        }
        /// <summary>
        /// Конструктор для вызова формы из просмотрщиков
        /// </summary>
        /// <param name="config">Конфигурация проекта</param>
        internal ModulesConfigForm(byte[] config)
        {
            // Read-only viewer, used from the viewers. initSingletons is not called, so the main
            // editor stays the registered owner except during the read below.
            _readOnly = true;
            InitializeComponent();
            init();
            // The singletons are pointed at this form only while readFileConfig runs, because the
            // read fills whatever form ConfigWriter and Archive currently reference.
            ModulesConfigForm oldForm = configWriter.ModulesForm;
            try {
                configWriter.ModulesForm = this;
                Archive.Instance.PointsForm = _pointsForm;
                configWriter.readFileConfig(config, false, true);
            } finally {
                // The previous owners are restored in finally so that a failed read still leaves
                // the main editor wired to the singletons (none when no editor is open).
                configWriter.ModulesForm = oldForm;
                Archive.Instance.PointsForm = oldForm?._pointsForm;
            }
        }
        /// <summary>
        /// Explicit teardown used on close. It disposes the shared Requester instance, the points
        /// form, then this form.
        /// </summary>
        public void Free()
        {
            // Text is copied first so the closing log line can still use the title after the form
            // is disposed.
            string ss = Text;
            addLog(string.Format("{0}: Ликвидация формы...", ss));
            Requester.Instance.Dispose();
            _pointsForm.Dispose();
            base.Dispose();
            addLog(string.Format("{0}: Ликвидация формы OK.", ss));
        }
        /// <summary>
        /// Both helpers delegate to ConfigWriter, which works on the form it currently has
        /// registered.
        /// </summary>
        internal bool isChanged()
        {
            return configWriter.isChanged();
        }
        internal bool checkSave()
        {
            return configWriter.checkSave();
        }
        #endregion

        /// <summary>
        /// Первичная инициализация формы
        /// </summary>
        void init()
        {
            // Invariant number format for parsing and printing numbers: "1.5" parses the same on
            // any system locale, and grouping is not accepted.
            NumberFormat = new NumberFormatInfo();
            NumberFormat.NumberDecimalSeparator = ".";
            NumberFormat.NumberGroupSeparator = "";
            NumberStyles = NumberStyles.Float;

            // The container reads these static fields while it is being built, so they must be set
            // before the constructor call below.
            ModulesContainer._modulesForm = this;
            ModulesContainer._readOnly = _readOnly;
            // The container supplies the tree on the left, with SplitterDistance 260, and the grid
            // on its right. Parenting it to panel1 makes it fill the area between the toolbar and
            // the bottom panel.
            ModulesContainer container = new ModulesContainer();
            container.Parent = panel1;
            container.SplitterDistance = 260;
            container.CaptionHeight = 32;
            container.TopColor = container.BottomColor = Color.FromKnownColor(KnownColor.Control);
            // Задаем основные компоненты формы - дерево и хэдер
            Tree = (ModulesTree)container.Tree;
            // Any change in the tree refreshes the toolbar buttons for the node the event reports.
            Tree.PostChange += delegate(object sender, weldeMex.KS.NodeEventArgs e) {
                setButtons(e.Node);
            };
            // Grid keeps a back-reference to this form.
            Grid = (ModulesGrid)container.AddGrid(100, 100);
            Grid._form = this;
            // Создаем форму для работы с каналами
            _pointsForm = new PointsConfigForm(this, _readOnly);
            // The module tree gets direct access to the points tree and grid.
            Tree.PointsTree = _pointsTree;
            Tree.PointsGrid = _pointsGrid;
            // Позиционируем формы:
            // на экране - корректное рабочее пространство
            // форма настройки каналов - внутри экрана
            Rectangle rect = Screen.FromControl(this).WorkingArea;
            // The form fills the full working-area height at the left edge. The points form sits
            // to its right and takes the remaining width. For example, a working area 1920 wide
            // and this form 572 wide (556 client plus borders) leave 1348 for the points form.
            Left = rect.Left;
            Height = rect.Height;

            _pointsForm.Left = Right;
            _pointsForm.Height = Height;
            _pointsForm.Width = rect.Width - Width;
            // Starts from an empty project. In read-only mode the file name is kept.
            clear();
            // Read-only mode hides the project menu and every editing button. Drag-and-drop is
            // wired only in edit mode.
            if (_readOnly) { // только просмотр
                fileButton.Visible = toolStripSeparator4.Visible = compButton.Visible = toolStripSeparator1.Visible = editButton.Visible = upButton.Visible = downButton.Visible = deleteButton.Visible = toolStripSeparator3.Visible = false;
            } else {
                Tree.AllowDrop = true;
                Tree.DragOver += treeDragOver;
                Tree.DragDrop += treeDragDrop;
            }
            // Right-clicks open context menus in both modes. getMenu returns none in read-only
            // mode.
            Tree.MouseDown += TreeMouseDown;
        }
        void initSingletons()
        {
            // Makes this form the target of the network helper, the config writer and the archive
            // registry. The last editor to call this owns them.
            Requester.Instance.ModulesForm = this;
            ConfigWriter.Instance.ModulesForm = this;
            Archive.Instance.PointsForm = _pointsForm;
        }
        void setButtons(weldeMex.KS.ksNode node)
        {
            // All editing buttons start disabled and are enabled only for the cases below. A null
            // node leaves them all off.
            editButton.Enabled = false;
            upButton.Enabled = downButton.Enabled = false;
            deleteButton.Enabled = false;
            if (node != null) {
                // модуль или компьютер
                if (weldeMexTree.IsComputer(node) || weldeMexTree.IsModule(node)) {
                    editButton.Enabled = true;
                    // Up/down depend on the position among siblings. With 3 siblings, index 0
                    // allows only down and index 2 allows only up.
                    upButton.Enabled = node.Index > 0;
                    downButton.Enabled = node.Index < node.Owner.Count - 1;
                    deleteButton.Enabled = true;
                } else if (weldeMexTree.IsOpcFolder(node)) {
                    // An OPC folder can be deleted but not renamed or moved.
                    deleteButton.Enabled = true;
                } else {
                    // Any other node defers to the data of the module that contains it. A node
                    // outside any module keeps everything disabled.
                    weldeMex.KS.ksNode module = weldeMexTree.getModule(node);
                    if (module != null) {
                        NodeData data = (NodeData)module.Data;
                        editButton.Enabled = data.isEditable(node);
                        upButton.Enabled = data.canBeUp(node);
                        downButton.Enabled = data.canBeDown(node);
                        deleteButton.Enabled = data.isDeletable(node);
                    }
                }
            }
        }

        /// <summary>
        /// Определение свободного id для нового узла
        /// </summary>
        int getFreeHostID()
        {
            // Returns the largest computer id plus one. Ids 1, 3 and 2 give 4, and an empty tree
            // gives 1. Gaps are never reused.
            int hostId = 0;
            foreach (weldeMex.KS.ksNode node in Tree.Nodes) {
                // Every top-level node is expected to hold ComputerData.
                ComputerData data = (ComputerData)node.Data;
                if (data.id > hostId) hostId = data.id;
            }
            return hostId + 1;
        }

        /// <summary>
        /// Resets settings, both trees, the archive columns of the points grid and the UDP clients
        /// held by Requester.
        /// </summary>
        void clear()
        {
            // очищаем конфигурацию
            _settings.clear();
            // The modules tree and points tree are cleared together so points never refer to
            // computers that no longer exist.
            Tree.Nodes.Clear();
            _pointsTree.Nodes.Clear();
            _pointsGrid._arhivCol.Children.Clear();
            Requester.Instance.clearUdpClients();

            // сбрасываем путь к файлу сохранения
            if (!_readOnly) configWriter._fileName = "";
            // The status text is blanked along with the project.
            statusLabel.Text = "";
        }
        #region Обработчики событий
        /// <summary>
        /// Read-only viewers are hidden, not closed, when the user closes them, so they can be
        /// shown again. Closes for other reasons go ahead.
        /// </summary>
        private void ModulesConfigForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Only UserClosing is intercepted. Shutdown or an owner closing still disposes the
            // viewer.
            if (_readOnly) {
                if (e.CloseReason == CloseReason.UserClosing) {
                    e.Cancel = true;
                    Hide();
                    _pointsForm.Hide();
                }
            } else if (!configWriter.checkSave())
                e.Cancel = true;
            else {
                // удаляем свое окно из Configurator
                List<Form> formls = Configurator.Instance._projectControls;
                // The entry is set to null, not removed, so the positions of other forms in the
                // list stay the same.
                for (int i = 0; i < formls.Count; ++i)
                    if (formls[i] == this) formls[i] = null;
                // Free runs only after checkSave agreed to close.
                Free();
            }
        }
        /// <summary>
        /// Shared handler for every "add" item. The branch is chosen by the item's Text, so
        /// renaming a menu item in the designer changes behaviour.
        /// </summary>
        private void addItem_Click(object sender, EventArgs e)
        {
            ToolStripItem item = (ToolStripItem)sender;
            // Updates are batched, and EndUpdate runs in finally even if creation throws.
            Tree.BeginUpdate();
            try {
                // The focused node is the parent for most cases: a computer for modules, a
                // retranslator for its message generator, a routes node for routes.
                weldeMex.KS.ksNode node = Tree.FocusedNode;
                switch (item.Text) {
                    case "Компьютер":
                        // если "Добавить компьютер", нужен свободный номер ID
                        ComputerData comp = new ComputerData();
                        // Computers are top-level nodes. The id is assigned after creation, and
                        // Unassigned makes the first network call read the protocol from
                        // _settings.
                        node = comp.createNode(Tree.Nodes);
                        comp.id = getFreeHostID();
                        comp.protocol = Protocol.Unassigned; // пока не имеем ничего иного
                        break;
                    case "Генератор сообщений":
                        // Assumes the focused node is a retranslator. retranslatorMenu is only
                        // shown for that module type.
                        RetranslatorData retrData = (RetranslatorData)node.Data;
                        retrData.messageGenerator = new MessageGeneratorConfig();
                        node = retrData.createMessageGeneratorNode();
                        break;
                    case "Добавить адрес маршрутизации":
                        node = Tree.addRoute(node);
                        break;
                    case "Добавить сервер данных":
                        node = Tree.addTcpRoute(node);
                        break;
                    default:
                        // The node data type comes from the menu text. The listed viewer modules
                        // keep the default name from create, and the rest get a unique name from
                        // the tree.
                        NodeData data = NodeData.create(item.Text);
                        switch (item.Text) {
                            case "Редактор мнемосхем":
                            case "Просмотр мнемосхем":
                            case "Просмотр графиков":
                            case "Прием сообщений":
                            case "Управление признаками \"Отказ-ремонт\"":
                                break;
                            default:
                                data.name = Tree.createName(item.Text, data.GetType());
                                break;
                        }
                        // A module records the name of the computer it is added under.
                        data.host = node.Text;
                        node = data.createNode(node.Children);

                        // если добавляем архив, то сразу же вставляем его в список архивов
                        if (item.Text == "Архиватор данных") {
                            Archive.Instance.addArchive(node);
                            Tree.sortArhives();
                        }
                        break;
                }
                // The new node is revealed and focused. It goes into rename mode only if
                // editButton is enabled, which reflects the focused node at that moment.
                node.ExpandParents();
                node.ScrollInView();
                node.Focused = true;
                if (editButton.Enabled) {
                    node.Edit();
                }
            } finally {
                Tree.EndUpdate();
            }
        }
        private void editButton_Click(object sender, EventArgs e)
        {
            // Remembers which node is being renamed, then starts in-place editing.
            _editedNode = Tree.FocusedNode;
            if (_editedNode != null) _editedNode.Edit();
        }

        private void upButton_Click(object sender, EventArgs e)
        {
            move(-1);
        }
        private void downButton_Click(object sender, EventArgs e)
        {
            move(1);
        }
        /// <summary>
        /// dif is -1 for up and +1 for down. The node is moved first, and the matching list in the
        /// module data is then swapped so that data order follows tree order.
        /// </summary>
        void move(int dif)
        {
            // md is the module that contains the node. For a computer or a module, getModule is
            // expected to return a node whose Data is read below.
            weldeMex.KS.ksNode node = Tree.FocusedNode, md = weldeMexTree.getModule(node);
            node.Index += dif;
            RetranslatorData rData;
            // For a retranslator, the moved node decides which route list is reordered: plain
            // routes, message generator routes, or TCP data sources.
            if ((rData = md.Data as RetranslatorData) != null) {
                Routes routes = null;
                if (weldeMexTree.IsRetranslatorRoute(node)) {
                    routes = rData.routes;
                } else if (weldeMexTree.IsMessageGeneratorRoute(node)) {
                    routes = rData.messageGenerator.routes;
                } else if (weldeMexTree.IsRetranslatorTcpDataSource(node)) {
                    routes = rData.tcpRoutes;
                }
                // Example: a route at index 2 moved up becomes index 1, then swap(1, 2) swaps the
                // two entries in the routes collection.
                if (routes != null) routes.swap(node.Index, node.Index - dif);
            } else if (weldeMexTree.IsGraphicViewerArhiv(node)) {
                ((GraphicsViewerData)md.Data).swap(node.Index, node.Index - dif);
            } else if (weldeMexTree.IsMnemoViewerArchive(node)) {
                ((MnemoViewerData)md.Data).swapArchives(node.Index, node.Index - dif);
            }
            // The grid shows properties of the focused node, so it is repainted after a move.
            Grid.Invalidate();
            // Moving a computer that holds archives, or an archive, changes the global archive
            // order, so the archive list is re-sorted.
            if ((weldeMexTree.IsComputer(node) && Tree.containsArchive(node)) ||
                weldeMexTree.IsArchiv(node)) Tree.sortArhives();
        }
        private void deleteButton_Click(object sender, EventArgs e)
        {
            // Deletion is left to the tree. The buttons are refreshed because focus lands on
            // another node or none.
            Tree.deleteNode(Tree.FocusedNode);
            setButtons(Tree.FocusedNode);
        }
        private void clearButton_Click(object sender, EventArgs e)
        {
            // New project: the user may save or cancel first. A cancel keeps the current project.
            if (configWriter.checkSave()) {
                clear();
                // The fresh snapshot makes the empty project count as unchanged.
                configWriter.createFileImages();
            }
        }
        private void openButtonClick(object sender, EventArgs e)
        {
            // Nothing happens if the user cancels the save prompt or the file dialog.
            if (configWriter.checkSave() && openFileDialog1.ShowDialog() == DialogResult.OK) {
                try {
                    // The project is cleared before reading, so a failed read leaves the partly
                    // loaded result.
                    clear();
                    configWriter.readFileConfig(openFileDialog1.FileName);
                    // Connection details are taken from the loaded settings.
                    rememberConnections();
                } catch (Exception ex) {
                    // UserException is not shown here. Other exceptions are shown with their
                    // message.
                    if (!(ex is UserException)) MessageBox.Show(ex.Message, "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }
        private void checkProjectMenuItem_Click(object sender, EventArgs e)
        {
            new ProjectChecker(this).Show();
        }
        private void saveButtonClick(object sender, EventArgs e)
        {
            // _standalone is false for the storage-based constructor, so there an empty file name
            // does not go to Save As.
            if (_standalone && configWriter._fileName == "") saveAsItem_Click(null, EventArgs.Empty);
            // если файл уже был открыт, то пытаемся перезаписать его
            else if (configWriter.isChanged()) save(configWriter._fileName, true);
            else MessageBox.Show("Изменений нет, поэтому сохранение отклонено", "Сообщение", MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }
        internal void saveAsItem_Click(object sender, EventArgs e)
        {
            // _settings.enabled is cleared before the validity check. The else branch restores it
            // when the check fails.
            bool enabled = _settings.enabled;
            if (enabled) _settings.enabled = false;
            if (configWriter.IsOK()) {
                if (saveFileDialog1.ShowDialog() == DialogResult.OK) {
                    // Each file entry's id is reset to 0 before writing to the new file.
                    foreach (FileData fileData in _settings.files) fileData.id = 0;
                    string file = saveFileDialog1.FileName;
                    // checkOK is false because IsOK has just passed above. The file name is
                    // recorded only after the save call returns.
                    save(file, false);
                    configWriter._fileName = file;
                }
            } else _settings.enabled = enabled;
        }
        /// <summary>
        /// Shared save routine. It validates when asked, asks for a change comment, and writes on a
        /// wait form.
        /// </summary>
        void save(string file, bool checkOK)
        {
            if (checkOK && !configWriter.IsOK()) return;
            string comment = "";
            // If the comment dialog is declined, nothing is written.
            if (configWriter.askComment(out comment)) {
                WaitForm.Run(new WaitFormDelegate(() => {
                    ConfigWriter.Instance.save(file, comment);
                }));
                // Problems reported by the project storages are read from Storages.Errors. An
                // empty or null list counts as a clean save.
                List<string> errors = ProjectStorage.Storages.Instance.Errors;
                if (errors == null || errors.Count == 0)
                    MessageBox.Show("Изменения успешно сохранены", "Сообщение", MessageBoxButtons.OK, MessageBoxIcon.Information);
                else {
                    string text = "При сохранении были проблемы: ";
                    // Each storage error is shown on its own line under the header.
                    foreach (string error in errors) text += '\n' + error;
                    MessageBox.Show(text, "Сообщение", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
        }
        private void exitMenuItem_Click(object sender, EventArgs e)
        {
            Close();
        }
        private void channelsButton_Click(object sender, EventArgs e)
        {
            // A minimized points form is restored. Otherwise it is shown and brought to the front.
            if (_pointsForm.WindowState == FormWindowState.Minimized) _pointsForm.WindowState = FormWindowState.Normal;
            else {
                _pointsForm.Show();
                _pointsForm.BringToFront();
                _pointsForm.Focus();
            }
        }
        private void closeButton_Click(object sender, EventArgs e)
        {
            Close();
        }
        private void settingsButton_Click(object sender, EventArgs e)
        {
            // Settings are edited in a modal form. The project only changes on OK.
            using (SettingsForm form = new SettingsForm(_readOnly)) {
                form.setConfig(_settings);
                if (form.ShowDialog() == DialogResult.OK) {
                    // If no current protocol is set, the current connection values are stored
                    // before the new settings are applied. If nothing relevant changed, the
                    // current protocol goes back to Unassigned.
                    bool start = _settings.currentProtocol == Protocol.Unassigned;
                    if (start) _settings.storeCurrents();
                    form.getConfig(_settings);
                    if (!_settings.isCurrentsChanged()) _settings.currentProtocol = Protocol.Unassigned;
                    // удаляем ненужные файлы управления
                    List<string> paths = new List<string>();
                    // Settings files are matched by bare file name, so two paths with the same
                    // name count as one.
                    foreach (FileData file in _settings.files) paths.Add(Path.GetFileName(file.path));
                    foreach (weldeMex.KS.ksNode node in Tree.Nodes) {
                        ComputerData data = (ComputerData)node.Data;
                        // Each computer's additional software list keeps only names that are still
                        // in the settings files. The loop runs backwards so RemoveAt does not skip
                        // the next entry.
                        for (int i = data.additionalSoft.Count - 1; i >= 0; i--)
                            if (!paths.Contains(data.additionalSoft[i])) data.additionalSoft.RemoveAt(i);
                    }
                }
            }
        }
        #endregion

        #region Контекстные меню
        /// <summary>
        /// Обработчик нажатия на дереве узлов правой кнопки мыши 
        /// для некоторых объектов дерева контекстное меню реализуется явно путем
        /// добавления специальных пунктов.
        /// </summary>
        private void TreeMouseDown(object sender, MouseEventArgs e)
        {
            // Only a right-click opens a menu. The node is found from the Y coordinate alone.
            if (e.Button == MouseButtons.Right) {
                ContextMenuStrip menu = getMenu(Tree.GetNodeAt(e.Y));
                // An empty menu is not shown. fillMessageReceiverMenu, for example, leaves it
                // empty for a non-UDP receiver.
                if (menu != null && menu.Items.Count > 0) {
                    menu.Show(Tree, e.Location);
                }
            }
        }
        /// <summary>
        /// Picks, and refills where needed, the context menu for a node type. It returns null for
        /// read-only forms and for nodes without a menu.
        /// </summary>
        ContextMenuStrip getMenu(weldeMex.KS.ksNode node)
        {
            if (_readOnly) return null;
            // компьютер
            if (weldeMexTree.IsComputer(node)) {
                // The computer menu is refreshed from the node's data before it is returned.
                setCompMenuItems(node);
                return compMenu;

                // ретранслятор
            } else if (weldeMexTree.IsRetranslatorRoutes(node) || weldeMexTree.IsMessageGeneratorRoutes(node)) {
                // Both kinds of route list share routeMenu, and its item adds a route under the
                // focused node.
                return routeMenu;
            } else if (weldeMexTree.IsRetranslatorTcpRoutes(node)) {
                return tcpDataSourceMenu;
            } else if (weldeMexTree.IsModule(node)) {
                switch (weldeMexTree.getModuleAsEnum(node)) {
                    case Modules.Storage:
                        return storageMenu;
                    case Modules.MnemoStorage:
                        return mnemoStorageMenu;
                    case Modules.Translator:
                        // Translator menus are rebuilt for each opening from the OPC servers of
                        // the computer.
                        fillTimeSpanMenu(node);
                        return timeSpanMenu;
                    case Modules.Retranslator:
                        fillRetranslatorMenu(node);
                        return retranslatorMenu;
                    case Modules.GraphicViewer:
                        fillGraphicViewerMenu(node);
                        return graphicViewerMenu;
                    case Modules.MnemoViewer:
                        fillMnemoViewerMenu(node);
                        return mnemoViewerMenu;
                    case Modules.MessageReceiver:
                        fillMessageReceiverMenu(node);
                        // Message receivers reuse mnemoViewerMenu, filled by their own routine.
                        return mnemoViewerMenu;
                    case Modules.Archivator:
                        try {
                            // The drop item is enabled only if the archive database is found. The
                            // check runs on a wait form, and any exception disables the item.
                            dropDbItem.Enabled = WaitForm.AskBool(new WaitBoolDelegate(() => {
                                return dbExists(Tree.FocusedNode);
                            }));
                        } catch {
                            dropDbItem.Enabled = false;
                        }
                        return archiveMenu;
                }
            }
            return null;
        }
        /// <summary>
        /// Определение состояния каждого из пунктов меню компьютера
        /// </summary>
        void setCompMenuItems(weldeMex.KS.ksNode node)
        {
            // Sets the check marks and the period text from the computer's check mode. Direct
            // configuration follows the project setting.
            ComputerData compData = (ComputerData)node.Data;
            ConfigurationCheckMode mode = compData.configurationMode;
            reconfStartMenuItem.Checked = mode.start;
            reconfPeriodMenuItem.Checked = mode.periodical;
            reconfSignalMenuItem.Checked = mode.signal;
            // For a period of 15 the text reads "Периодическая проверка с интервалом в 15 минут".
            reconfPeriodMenuItem.Text = string.Format("Периодическая проверка с интервалом в {0} минут", mode.period);
            configureMenuItem.Enabled = _settings.allowDirectConfig;
            addAdditionalSoft(additionalSoftMenuItem, compData.additionalSoft);
            if (_readOnly) {
                // In read-only mode every item except the last and the one at position 15 is
                // disabled. In the current designer order position 15 is graphicMenuItem, so
                // reordering compMenu changes which item stays enabled.
                for (int i = 0; i < compMenu.Items.Count - 1; i++)
                    if (i != 15) {
                        ToolStripMenuItem item = compMenu.Items[i] as ToolStripMenuItem;
                        if (item != null) item.Enabled = false;
                    }
                reconfStartMenuItem.Enabled = reconfPeriodMenuItem.Enabled = reconfSignalMenuItem.Enabled = configureMenuItem.Enabled = false;
            }
        }
        void fillTimeSpanMenu(weldeMex.KS.ksNode node)
        {
            // OPC servers are looked up for the computer at the root of the translator node.
            string[] servers = _pointsTree.getHostOpcServers(node.Root.Text);
            // The old items and their handlers are dropped before the menu is rebuilt.
            timeSpanMenu.Items.Clear();
            foreach (string server in servers) {
                ToolStripMenuItem item = new ToolStripMenuItem(server);
                timeSpanMenu.Items.Add(item);
                // A server that already has a time span entry is shown but disabled, so no
                // duplicate entry is added.
                foreach (TimeSpanData data in ((TranslatorData)node.Data).timeSpans) {
                    if (data.progID == server) {
                        item.Enabled = false;
                        break;
                    }
                }
                // The handler captures node and adds both the data entry and its tree node.
                item.Click += delegate(object sender, EventArgs e) {
                    ToolStripMenuItem menuItem = (ToolStripMenuItem)sender;
                    ((TranslatorData)node.Data).timeSpans.Add(new TimeSpanData() { progID = menuItem.Text });
                    TranslatorData.addTimeSpan(node, menuItem.Text);
                    Grid.Invalidate();
                };
            }
            // Cancel is always added, so the translator menu is never empty.
            addCancelMenuItem(timeSpanMenu);
        }
        void fillGraphicViewerMenu(weldeMex.KS.ksNode viewer)
        {
            graphicViewerMenu.Items.Clear();
            GraphicsViewerData data = (GraphicsViewerData)viewer.Data;
            // One item per archive in the project. Archives the viewer already uses are disabled.
            weldeMex.KS.ksNode[] arhives = Tree.getArchives();
            foreach (weldeMex.KS.ksNode node in arhives) {
                ToolStripMenuItem item = new ToolStripMenuItem(node.Text);
                graphicViewerMenu.Items.Add(item);
                item.Image = Images.ImageList.Images[13];
                item.Enabled = !data.Arhives.Contains(node.Text);
                item.Click += delegate(object sender, EventArgs e) {
                    Tree.BeginUpdate();
                    ToolStripMenuItem menuItem = (ToolStripMenuItem)sender;
                    ((GraphicsViewerData)Tree.FocusedNode.Data).addArchiv(menuItem.Text);
                    Tree.EndUpdate();
                };
            }
            // With no archives the menu stays empty and is not shown.
            if (graphicViewerMenu.Items.Count > 0) addCancelMenuItem(graphicViewerMenu);
        }
        void fillMnemoViewerMenu(weldeMex.KS.ksNode viewer)
        {
            mnemoViewerMenu.Items.Clear();
            MnemoViewerData data = (MnemoViewerData)viewer.Data;
            ToolStripMenuItem item;
            if (!_readOnly) {
                // Archives are offered only to UDP viewers. An archive is disabled if it is
                // already linked or if isArchiveAvailableForMnemoViewer rejects it.
                if (data.Protocol == Protocol.Udp) {
                    weldeMex.KS.ksNode[] arhives = Tree.getArchives();
                    foreach (weldeMex.KS.ksNode arhive in arhives) {
                        item = new ToolStripMenuItem(arhive.Text);
                        mnemoViewerMenu.Items.Add(item);
                        item.Image = weldeMex.Properties.Resources.compress;
                        if (data.arhives.Contains(arhive.Text) || !isArchiveAvailableForMnemoViewer(arhive)) item.Enabled = false;
                        else item.Click += delegate(object sender, EventArgs e) {
                            Tree.BeginUpdate();
                            ToolStripMenuItem menuitem = (ToolStripMenuItem)sender;
                            data.arhives.Add(menuitem.Text);
                            // The archive is appended to the data, then its tree node is added for
                            // the last index.
                            MnemoViewerData.addArchive(viewer, data.arhives.Count - 1);
                            Tree.EndUpdate();
                        };
                    }
                    // A separator follows a non-empty group, and the closing Cancel item is always
                    // added.
                    if (arhives.Length > 0) mnemoViewerMenu.Items.Add("-");
                }
                weldeMex.KS.ksNode[] storages = Tree.getMnemoStorages();
                foreach (weldeMex.KS.ksNode storage in storages) {
                    item = new ToolStripMenuItem(storage.Text);
                    mnemoViewerMenu.Items.Add(item);
                    item.Image = Images.ImageList.Images[12];
                    // Mnemo storages already linked to the viewer are disabled.
                    item.Enabled = !data.storages.Contains(storage.Text);
                    item.Click += delegate(object sender, EventArgs e) {
                        ToolStripMenuItem menuItem = (ToolStripMenuItem)sender;
                        Tree.BeginUpdate();
                        // An entry is added to the data first, then its tree node is created, and
                        // the last entry is then set to the clicked item's text.
                        data.storages.Add(item.Text);
                        MnemoViewerData.addStorage(viewer);
                        data.storages[data.storages.Count - 1] = menuItem.Text;
                        Tree.EndUpdate();
                    };
                }
                if (storages.Length > 0) mnemoViewerMenu.Items.Add("-");
            }
            mnemoViewerMenu.Items.Add("Отмена");
        }
        void fillMessageReceiverMenu(weldeMex.KS.ksNode receiver)
        {
            mnemoViewerMenu.Items.Clear();
            MessageReceiverData data = (MessageReceiverData)receiver.Data;
            // Only UDP receivers in edit mode get archive items. An archive is enabled when the
            // receiver lacks it and it passes the mnemo viewer availability check.
            if (!_readOnly && data.Protocol == Protocol.Udp) {
                weldeMex.KS.ksNode[] arhives = Tree.getArchives();
                foreach (weldeMex.KS.ksNode arhive in arhives) {
                    ToolStripMenuItem item = new ToolStripMenuItem(arhive.Text);
                    mnemoViewerMenu.Items.Add(item);
                    item.Image = weldeMex.Properties.Resources.compress;
                    item.Enabled = data.getArchive(arhive.Text) == null && isArchiveAvailableForMnemoViewer(arhive);
                    item.Click += delegate(object sender, EventArgs e) {
                        Tree.BeginUpdate();
                        ToolStripMenuItem menuItem = (ToolStripMenuItem)sender;
                        data.addArchive(menuItem.Text);
                        Tree.EndUpdate();
                    };
                }
            }
            // Separator and Cancel are added only when there are archive items, so the menu
            // otherwise stays empty.
            if (mnemoViewerMenu.Items.Count > 0) {
                mnemoViewerMenu.Items.Add("-");
                mnemoViewerMenu.Items.Add("Отмена");
            }
        }
        void fillRetranslatorMenu(weldeMex.KS.ksNode node)
        {
            // Only one message generator per retranslator. The item is disabled once one exists.
            messageGeneratorItem.Enabled = !_readOnly && ((RetranslatorData)node.Data).messageGenerator == null;
        }
        /// <summary>
        /// Builds a check list of all settings files under the given item. Ticking adds or removes
        /// the file name in the computer's list.
        /// </summary>
        void addAdditionalSoft(ToolStripMenuItem item, List<string> list)
        {
            item.DropDown.Items.Clear();
            item.Enabled = _settings.files.Count > 0;
            foreach (FileData file in _settings.files) {
                ToolStripMenuItem i = new ToolStripMenuItem(Path.GetFileName(file.path));
                item.DropDown.Items.Add(i);
                i.Checked = list.Contains(i.Text);
                if (!_readOnly) {
                    // The Tag holds the list, so each click updates that computer's list directly.
                    i.Tag = list;
                    i.Click += delegate(object sender, EventArgs e) {
                        ToolStripMenuItem menu = (ToolStripMenuItem)sender;
                        List<string> l = (List<string>)menu.Tag;
                        // The check mark is toggled after the list is updated, so mark and
                        // membership stay in step.
                        if (menu.Checked) l.Remove(menu.Text);
                        else l.Add(menu.Text);
                        menu.Checked = !menu.Checked;
                    };
                }
            }
        }
        /// <summary>
        /// Appends a separator and a plain Cancel item with no handler. Picking it just closes the
        /// menu.
        /// </summary>
        void addCancelMenuItem(ContextMenuStrip menu)
        {
            menu.Items.Add("-");
            menu.Items.Add("Отмена");
        }

        /// <summary>
        /// Сохранение части конфигурации в виде конфигурационного файла
        /// </summary>
        void saveHostConfigFile_Click(object sender, EventArgs e)
        {
            // The host configuration is built before the wait form. Only the file write runs
            // inside it, and a false result from Run is reported as a failure.
            if (saveFileDialog2.ShowDialog() == DialogResult.OK) {
                byte[] config = configWriter.getHostConfig(Tree.FocusedNode);
                if (WaitForm.Run(new WaitFormDelegate(() => {
                    File.WriteAllBytes(saveFileDialog2.FileName, config);
                })))
                    MessageBox.Show("Конфигурация сохранена", "Сообщение", MessageBoxButtons.OK, MessageBoxIcon.Information);
                else showError("Попытка сохранения не удалась");
            }
        }

        /// <summary>
        /// Writes a full deployable folder for the focused computer under the chosen directory.
        /// Problems with single files are collected and shown together.
        /// </summary>
        void saveHostConfigMenuItem_Click(object sender, EventArgs e)
        {
            using (FolderBrowserDialog form = new FolderBrowserDialog()) {
                if (form.ShowDialog() == DialogResult.OK) {
                    List<string> errors = new List<string>();
                    if (WaitForm.Run(new WaitFormDelegate(() => {
                        save(Tree.FocusedNode, form.SelectedPath, errors);
                    }))) {
                        if (errors.Count == 0) {
                            MessageBox.Show("Конфигурация сохранена", "Сообщение", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        } else {
                            string text = "При сохранении были следующие проблемы:";
                            // Errors are joined with "\n\r" after the header line.
                            foreach (string s in errors) text += "\n\r" + s;
                            MessageBox.Show(text, "Сообщение", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        }
                    } else showError("Попытка сохранения не удалась");
                }
            }
        }


        /// <summary>
        /// The target is &lt;dir&gt;/&lt;computer name&gt;. Any existing folder there is deleted
        /// with its contents first, so the output reflects only the current configuration.
        /// </summary>
        void save(weldeMex.KS.ksNode node, string dir, List<string> errors)
        {
            ComputerData data = (ComputerData)node.Data;
            dir = Path.Combine(dir, node.Text);
            if (Directory.Exists(dir)) Directory.Delete(dir, true);
            Directory.CreateDirectory(dir);
            // сохраняем дополнительное ПО
            foreach (string file in data.additionalSoft) {
                try {
                    foreach (FileData fdata in _settings.files) {
                        if (Path.GetFileName(fdata.path) == file) {
                            string d = dir;
                            // A non-empty FileData.dir puts the copy in that subfolder, created on
                            // demand.
                            if (fdata.dir != "") {
                                d = Path.Combine(dir, fdata.dir);
                                if (!Directory.Exists(d)) Directory.CreateDirectory(d);
                            }
                            // File.Copy does not overwrite, so a second settings file with the
                            // same name throws here. The exception is recorded and the loop goes
                            // on with the next name.
                            File.Copy(fdata.path, Path.Combine(d, file));
                        }
                    }
                } catch (Exception ex) { errors.Add(ex.Message); }
            }
            // копируем конфигурацию
            byte[] config = configWriter.getHostConfig(node);
            try {
                // The configuration is written even if some software copies failed. A write error
                // is also only recorded.
                File.WriteAllBytes(Path.Combine(dir, weldeMexForm.CONFIG_FILE), config);
            } catch (Exception ex) { errors.Add(ex.Message); }
        }
        #endregion

        #region Смена атрибутов узлов
        /// <summary>
        /// Sets the protocol of the focused node's module from the menu text. Any text other than
        /// Udp or Tcp, such as the archive-reading item, sets Protocol.None.
        /// </summary>
        void protocolItem_Click(object sender, EventArgs e)
        {
            ToolStripMenuItem item = (ToolStripMenuItem)sender;
            Protocol p = Protocol.None;
            switch (item.Text) {
                case "Udp":
                    p = Protocol.Udp;
                    break;
                case "Tcp":
                    p = Protocol.Tcp;
                    break;
            }
            Tree.BeginUpdate();
            weldeMex.KS.ksNode module = weldeMexTree.getModule(Tree.FocusedNode);
            switch (weldeMexTree.getModuleAsEnum(module)) {
                case Modules.Storage:
                    ((ProjectStorageData)module.Data).Protocol = p;
                    break;
                case Modules.MnemoStorage:
                    ((MnemoStorageData)module.Data).Protocol = p;
                    break;
                case Modules.Translator:
                    ((TranslatorData)module.Data).Protocol = p;
                    break;
                case Modules.ManualInput:
                    ((ManualInputData)module.Data).Protocol = p;
                    break;
                case Modules.Retranslator:
                    RetranslatorData retrData = (RetranslatorData)module.Data;
                    // For a retranslator, node ID 9 sets InProtocol and ID 11 sets OutProtocol.
                    // Other IDs change nothing.
                    switch (Tree.FocusedNode.ID) {
                        case 9: retrData.InProtocol = p; break;
                        case 11: retrData.OutProtocol = p; break;
                    }
                    break;
                case Modules.Archivator:
                    ArchivatorData archData = (ArchivatorData)module.Data;
                    switch (Tree.FocusedNode.ID) {
                        // For an archiver, node ID 5 sets InProtocol and ID 10 sets Protocol.
                        case 5: archData.InProtocol = p; break;
                        case 10: archData.Protocol = p; break;
                    }
                    break;
                case Modules.MessageReceiver:
                    ((MessageReceiverData)module.Data).Protocol = p;
                    break;
                case Modules.MnemoViewer:
                    MnemoViewerData data = (MnemoViewerData)module.Data;
                    data.Protocol = p;
                    // The UDP request flag is stored when switching to TCP, and the TCP request
                    // flag becomes !async. Switching back to UDP restores the stored flag. For
                    // example request=true, async=true gives request=false under TCP and true
                    // again after returning to UDP.
                    if (p == Protocol.Tcp) {
                        data.udpRequest = data.request;
                        data.request = !data.async;
                    } else if (p == Protocol.Udp) data.request = data.udpRequest;
                    break;

            }
            Tree.EndUpdate();
        }
        void formatClick(object sender, EventArgs e)
        {
            ToolStripMenuItem item = (ToolStripMenuItem)sender;
            // Any text other than "File" means Sql.
            ArchiveFormat format = item.Text == "File" ? ArchiveFormat.File : ArchiveFormat.Sql;
            weldeMex.KS.ksNode module = weldeMexTree.getModule(Tree.FocusedNode);
            Tree.BeginUpdate();
            switch (weldeMexTree.getModuleAsEnum(module)) {
                case Modules.Storage:
                    ((ProjectStorageData)module.Data).Format = format;
                    break;
                case Modules.MnemoStorage:
                    ((MnemoStorageData)module.Data).Format = format;
                    break;
                case Modules.Archivator:
                    ArchivatorData data = (ArchivatorData)module.Data;
                    ArchiveFormat oldFormat = data.Format;
                    data.Format = format;
                    // If the new format would stop mnemo viewers from reading the archive and the
                    // user declines to unlink them, the old format is restored.
                    if (!checkMnemoViewerArchive(module)) data.Format = oldFormat;
                    break;
            }
            Tree.EndUpdate();
        }
        void accessClick(object sender, EventArgs e)
        {
            Tree.BeginUpdate();
            ToolStripMenuItem item = (ToolStripMenuItem)sender;
            // Any text other than "Файловый" means client access.
            ArchiveAccess access = (item.Text == "Файловый" ? ArchiveAccess.File : ArchiveAccess.Client);
            weldeMex.KS.ksNode module = weldeMexTree.getModule(Tree.FocusedNode);
            switch (weldeMexTree.getModuleAsEnum(module)) {
                case Modules.Storage:
                    ((ProjectStorageData)module.Data).Access = access;
                    break;
                case Modules.MnemoStorage:
                    ((MnemoStorageData)module.Data).Access = access;
                    break;
                case Modules.Archivator:
                    ArchivatorData data = (ArchivatorData)module.Data;
                    ArchiveAccess oldAccess = data.Access;
                    data.Access = access;
                    // The same rollback as for format: refusing to unlink the viewers restores the
                    // previous access.
                    if (!checkMnemoViewerArchive(module)) data.Access = oldAccess;
                    break;
            }
            Tree.EndUpdate();
        }
        void serverTypeClick(object sender, EventArgs e)
        {
            // Microsoft SQL Server is the default when the item text matches no case.
            SqlServer server = SqlServer.Microsoft_SQL_Server;
            ToolStripMenuItem item = (ToolStripMenuItem)sender;
            switch (item.Text) {
                case "Microsoft SQL Server":
                    server = SqlServer.Microsoft_SQL_Server;
                    break;
                case "MySql":
                    server = SqlServer.MySql;
                    break;
                case "PostgreSQL":
                    server = SqlServer.PostgreSql;
                    break;
                case "Firebird":
                    server = SqlServer.Firebird;
                    break;
                case "Oracle":
                    server = SqlServer.Oracle;
                    break;
                case "DB2":
                    server = SqlServer.DB2;
                    break;
            }
            weldeMex.KS.ksNode module = weldeMexTree.getModule(Tree.FocusedNode);
            switch (weldeMexTree.getModuleAsEnum(module)) {
                case Modules.Storage:
                    ((ProjectStorageData)module.Data).server = server;
                    break;
                case Modules.MnemoStorage:
                    ((MnemoStorageData)module.Data).server = server;
                    break;
                case Modules.Archivator:
                    ((ArchivatorData)module.Data).server = server;
                    break;
            }
            // Only the grid is repainted. The tree is not updated for a server type change.
            Grid.Invalidate();
        }
        void reconfMenuItem_Click(object sender, EventArgs e)
        {
            ConfigurationCheckMode mode = ((ComputerData)Tree.FocusedNode.Data).configurationMode;
            ToolStripMenuItem item = (ToolStripMenuItem)sender;
            // The item's Tag selects which flag to toggle: "1" start, "2" periodical, "3" signal,
            // matching the designer tags. The check marks are refreshed from the data the next
            // time the menu opens.
            switch ((string)item.Tag) {
                case "1":
                    mode.start = !mode.start;
                    break;
                case "2":
                    mode.periodical = !mode.periodical;
                    break;
                case "3":
                    mode.signal = !mode.signal;
                    break;
            }
        }
        #endregion

        #region Рассылка
        void pingMenuItem_Click(object sender, EventArgs e)
        {
            ComputerData data = (ComputerData)Tree.FocusedNode.Data;
            // A computer with no known connection first gets the protocol and ports from
            // _settings.
            if (data.protocol == Protocol.Unassigned) rememberHostConnection(data);
            if (WaitForm.Run(new WaitFormDelegate(() => {
                Requester.Instance.ping(data.host, data.protocol, data.port, data.centerPort);
            })))
                MessageBox.Show(string.Format("{0}: Компьютер доступен", data.host), "Результат проверки", MessageBoxButtons.OK, MessageBoxIcon.Information);
            else {
                // On failure the protocol is reset so the next call takes the connection from
                // _settings again.
                data.protocol = Protocol.Unassigned;
                showError(string.Format("{0}: Компьютер недоступен", data.host));
            }
        }

        void getOpcTagsMenuItem_Click(object sender, EventArgs e)
        {
            weldeMex.KS.ksNode selectedNode = Tree.FocusedNode;
            ComputerData data = (ComputerData)selectedNode.Data;
            // Uses the same connection fallback as ping.
            if (data.protocol == Protocol.Unassigned) rememberHostConnection(data);
            try {
                byte[] config = (byte[])WaitForm.AskObject(new WaitObjDelegate(() => {
                    return Requester.Instance.getOpcConfig(data.host, data.protocol, data.port, data.centerPort);
                }));
                // A null reply is reported as no OPC servers rather than as an error.
                if (config == null)
                    MessageBox.Show(string.Format("{0}: OPC-серверы вероятно отсутствуют.", data.host), "Сообщение", MessageBoxButtons.OK, MessageBoxIcon.Information);
                else {
                    Tree.BeginUpdate();
                    try {
                        // An existing folder in first child position is freed, so repeated
                        // requests replace the OPC listing instead of stacking copies.
                        if (weldeMexTree.IsFolder(selectedNode.Children.First))
                            selectedNode.Children.First.Free();
                        weldeMex.KS.ksNode sNode = Tree.addOpcTagsFolder(selectedNode);
                        // The reply bytes are turned into server and tag nodes under the new
                        // folder, and the folder is then revealed and focused.
                        OpcStructureReader.CreateOpcServersNodes(sNode, config);
                        sNode.ExpandParents();
                        sNode.Focused = true;
                    } finally {
                        Tree.EndUpdate();
                    }
                }
            } catch {
                // Any failure, whether in the request or while building nodes, gives the same
                // message.
                showError(string.Format("{0}: Получить opc-конфигурацию не удалось", data.host));
            }
        }

        void notifyMenuItem_Click(object sender, EventArgs e)
        {
            ComputerData data = (ComputerData)Tree.FocusedNode.Data;
            // Tells the computer its configuration changed. On success the current protocol is
            // reset and the connection is re-read from _settings.
            if (data.protocol == Protocol.Unassigned) rememberHostConnection(data);
            if (WaitForm.Run(new WaitFormDelegate(() => {
                Requester.Instance.notify(data.host, data.protocol, data.port, data.centerPort);
            }))) {
                MessageBox.Show(string.Format("{0}: Извещение доставлено", data.host), "Сообщение", MessageBoxButtons.OK, MessageBoxIcon.Information);
                _settings.currentProtocol = Protocol.Unassigned;
                rememberHostConnection(data);
            } else showError(string.Format("{0}: Доставить извещение не удалось", data.host));
        }

        void configureItem_Click(object sender, EventArgs e)
        {
            ComputerData data = (ComputerData)Tree.FocusedNode.Data;
            if (data.protocol == Protocol.Unassigned)
                rememberHostConnection(data);
            // The host configuration is packed with the current time before sending.
            byte[] config = ConfigWriter.Instance.packHostConfig(
                ConfigWriter.Instance.getHostConfig(Tree.FocusedNode), DateTime.Now);
            if (WaitForm.Run(new WaitFormDelegate(() => {
                Requester.Instance.sendConfig(data.host, config, data.protocol, data.port, data.centerPort);
            }))) {
                MessageBox.Show(string.Format("{0}: Файл конфигурации доставлен", data.host), "Сообщение", MessageBoxButtons.OK, MessageBoxIcon.Information);
                // The same follow-up as notify: the current protocol is reset and connection
                // values are copied from _settings again.
                _settings.currentProtocol = Protocol.Unassigned;
                rememberHostConnection(data);
            } else showError(string.Format("{0}: Доставить файл конфигурации не удалось", data.host));
        }
        #endregion

        #region Работа с хранилищем проекта
        void mnemoStorageControlButton_Click(object sender, EventArgs e)
        {
            // Opens the management form for the focused mnemo storage.
            MnemoStorageForm.showForm((MnemoStorageData)Tree.FocusedNode.Data);
        }

        void historyButton_Click(object sender, EventArgs e)
        {
            // The storage list is rebuilt from the tree first, so indices match the current
            // project.
            ProjectStorage.Storages.Instance.update(Tree);
            for (int i = 0; i < Storages.Instance.Count; i++) {
                // Storages are matched to the focused node by reference, not by name.
                if(Storages.Instance[i] == Tree.FocusedNode.Data) {
                    try {
                        // Each step runs on a wait form: connect, ping, check for the database,
                        // optionally create it, read the history. Every break ends the search
                        // after a failure or refusal.
                        IProjectStorage storage = (IProjectStorage)WaitForm.AskObject(() =>
                            Storages.Instance.getStorage(i));
                        try {
                            // A failed ping is turned into an exception so it reaches the "server
                            // not responding" handler.
                            if (!WaitForm.AskBool(() => storage.ping(0)))
                                throw new Exception();
                            if (!WaitForm.AskBool(() => storage.dbExists())) {
                                // A missing database is created only if the user agrees. Declining
                                // leaves without showing history.
                                if (MessageBox.Show("База данных хранилища не существует. Создать ее?",
                                    Tree.FocusedNode.Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes) {
                                    if (!WaitForm.Run(() => { storage.createDB(); })) {
                                        showError("Попытка создания базы данных для хранилища не удалась");
                                        break;
                                    }
                                } else break;
                            }
                            try {
                                HistoryData history = (HistoryData)WaitForm.AskObject(() =>
                                    storage.getHistory());
                                // The history form is given this form and the open storage and
                                // shown without blocking.
                                HistoryForm form = new HistoryForm(this, storage);
                                form.read(history);
                                form.Show();
                            } catch {
                                // A failed history read is reported separately from connection
                                // failures.
                                showError("Прочитать данные из хранилища не удалось.");
                            }
                        } catch {
                            showError("Сервер хранилища не отвечает на запрос. Возможно он не запущен.");
                            break;
                        }
                    } catch {
                        // Reached when getting the storage object fails.
                        showError("Подключиться к базе данных не удалось.");
                    }
                }
            }
        }
        #endregion

        #region Работа с архивом
        void dropDbItem_Click(object sender, EventArgs e)
        {
            if (MessageBox.Show("Действительно удалить базу данных архива?", "Нужно подтверждение",
               MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes) {
                weldeMex.KS.ksNode node = Tree.FocusedNode;
                ArchivatorData data = (ArchivatorData)node.Data;
                // The archive is made active for the moment, because the configuration used to
                // open it is built from that data. The old flag is put back after the operation.
                bool activeWas = data.active;
                if (!activeWas) data.active = true;
                byte[] config = ConfigWriter.Instance.getArchiveConfig(node);
                // A temporary archiver form drops the database on a wait form and is freed before
                // the using block disposes it.
                using (ArchivatorForm form = ArchivatorForm.Create(config)) {
                    if (WaitForm.Run(new WaitFormDelegate(() => {
                        form.dropDB();
                    }))) {
                        MessageBox.Show("База данных успешно удалена.", "Сообщение",
                                        MessageBoxButtons.OK, MessageBoxIcon.Information);
                    } else showError("Операция удаления не удалась.");
                    form.Free();
                }
                // The active flag is restored whether the drop worked or not.
                data.active = activeWas;
            }
        }
        #endregion

        #region Проверка конфигурации

        /// <summary>
        /// Returns true if the archive can still feed mnemo viewers, or if the user agrees to
        /// unlink the viewers that use it. Returns false only when the user declines.
        /// </summary>
        internal bool checkMnemoViewerArchive(weldeMex.KS.ksNode archiveNode)
        {
            if (isArchiveAvailableForMnemoViewer(archiveNode)) return true;
            weldeMex.KS.ksNode[] viewers = findMnemoViewer(archiveNode);
            if (viewers.Length > 0) {
                string s = "";
                // Each viewer is listed as "computer\viewer" on its own line.
                for (int i = 0; i < viewers.Length; i++) s += string.Format("\n{0}\\{1}", viewers[i].Root.Text, viewers[i].Text);
                // The message text is built in singular or plural form from the viewer count.
                bool single = viewers.Length == 1;
                if (MessageBox.Show(string.Format("Просмотрщик{0}мнемосхем:\r\n{1}\r\n\r\nполуча{2}т данные из этого архива. После предложенного изменения это окажется невозможным, поэтому ссылк{3} на данный архив буд{4}т удален{5}. Все равно изменить?",
                    single ? " " : "и ", s, single ? "е" : "ю", single ? "а" : "и", single ? "е" : "у", single ? "а" : "ы"),
                    "Необходимо подтверждение", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                    foreach (weldeMex.KS.ksNode viewer in viewers)
                        ((MnemoViewerData)viewer.Data).removeArchive(archiveNode.Text);
                else return false;
            }
            // Also reached when no viewer references the archive, so the change goes ahead without
            // a prompt.
            return true;
        }

        /// <summary>
        /// The archive must serve current values. A File-format archive also needs File access. Sql
        /// format with any access passes, and File format with client access fails.
        /// </summary>
        private bool isArchiveAvailableForMnemoViewer(weldeMex.KS.ksNode archiveNode)
        {
            ArchivatorData data = (ArchivatorData)archiveNode.Data;
            return data.isCurrentValuesServer &&
                (data.Format != ArchiveFormat.File || data.Access == ArchiveAccess.File);
        }

        /// <summary>
        /// Collects every mnemo viewer whose archive list names this archive, matched by node text.
        /// </summary>
        private weldeMex.KS.ksNode[] findMnemoViewer(weldeMex.KS.ksNode archive)
        {
            List<weldeMex.KS.ksNode> viewers = new List<weldeMex.KS.ksNode>();
            weldeMex.KS.ksNode[] allViewers = Tree.getMnemoViewers();
            MnemoViewerData data;
            foreach (weldeMex.KS.ksNode node in allViewers) {
                data = (MnemoViewerData)node.Data;
                foreach (string s in data.arhives)
                    if (s == archive.Text) viewers.Add(node);
            }
            return viewers.ToArray();
        }
        #endregion

        #region Перемещение и копирование
        void treeDragOver(object sender, DragEventArgs e)
        {
            // The drop is refused by default. Copy is allowed only when a module is dragged onto a
            // computer other than its current parent.
            e.Effect = DragDropEffects.None;
            weldeMex.KS.ksNode source = Tree.DraggedNode;
            if (source != null) {
                Point p = Tree.PointToClient(new Point(e.X, e.Y));
                weldeMex.KS.ksNode dest = Tree.GetNodeAt(p.Y);
                // Moving focus to the node under the cursor shows where the module will land.
                Tree.FocusedNode = dest;
                if (weldeMexTree.IsModule(source) && weldeMexTree.IsComputer(dest) && dest != source.Parent) {
                    e.Effect = DragDropEffects.Copy;
                }
            }
        }
        /// <summary>
        /// The drop target and dragged node are kept in fields because the copy or move happens
        /// later, in the dropMenu handlers.
        /// </summary>
        void treeDragDrop(object sender, DragEventArgs e)
        {
            Point p = Tree.PointToClient(new Point(e.X, e.Y));
            _dest = Tree.GetNodeAt(p.Y);
            _dragNode = Tree.DraggedNode;
            // DragEventArgs coordinates are in screen space, so the menu is shown there directly.
            dropMenu.Show(new Point(e.X, e.Y));
        }
        /// <summary>
        /// Copies the dragged module to the drop target. A copied archive also takes over the
        /// per-point archive settings of the source.
        /// </summary>
        void copyModuleItem_Click(object sender, EventArgs e)
        {
            Tree.BeginUpdate();
            weldeMex.KS.ksNode newNode = copyModule(_dragNode, _dest);
            if (weldeMexTree.IsArchiv(newNode)) {
                _pointsGrid.BeginUpdate();
                // The new archive must be registered before its index is looked up.
                Archive.Instance.addArchive(newNode);
                int oldIndex = Archive.Instance.getArchiveIndex(_dragNode), newIndex = Archive.Instance.getArchiveIndex(newNode);
                // Settings are copied from the source archive's slot to the new one for each
                // top-level point node.
                for (weldeMex.KS.ksNode node = _pointsTree.Nodes.First; node != null; node = node.Next) {
                    ArchiveInfo oldInfo = Archive.getArchiveInfo(oldIndex, node),
                        newInfo = Archive.getArchiveInfo(newIndex, node);
                    oldInfo.CopyTo(newInfo);
                }
                _pointsGrid.EndUpdate();
                Tree.sortArhives();
            }
            Tree.EndUpdate();
        }
        /// <summary>
        /// Move is done as copy plus delete. Archive columns in the points grid are switched to the
        /// new node before the source is freed.
        /// </summary>
        void moveModuleItem_Click(object sender, EventArgs e)
        {
            Tree.BeginUpdate();
            weldeMex.KS.ksNode newNode = copyModule(_dragNode, _dest);
            bool isArchive = false;
            if (weldeMexTree.IsArchiv(_dragNode)) {
                foreach (GridColumn col in _pointsTree.ArhivCols) {
                    if (col.Data == _dragNode) {
                        col.Data = newNode;
                        // The column caption is set to the new node's text.
                        col.Caption = newNode.Text;
                        _pointsGrid.Invalidate();
                    }
                }
                isArchive = true;
            }
            // The source node is freed only after its columns point at the copy.
            _dragNode.Free();
            if (isArchive) Tree.sortArhives();
            Tree.EndUpdate();
        }

        weldeMex.KS.ksNode copyModule(weldeMex.KS.ksNode source, weldeMex.KS.ksNode dest)
        {
            // The copy goes under _dest, the target saved by treeDragDrop. Node properties are
            // copied, and the data is cloned and linked back to the new node.
            weldeMex.KS.ksNode newNode = Tree.Add(_dest, 0, "", 0);
            newNode.Copy(source);
            NodeData newData = (NodeData)((NodeData)source.Data).Clone();
            newData.node = newNode;
            newNode.Data = newData;
            newNode.ExpandParents();
            newNode.ScrollInView();
            newNode.Focused = true;
            return newNode;
        }
        #endregion

        /// <summary>
        /// Shows a message box with the error icon and the "Ошибка" title.
        /// </summary>
        void showError(string s)
        {
            MessageBox.Show(s, "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        /// <summary>
        /// SQL archives connect and ask the server. Other archives count as existing only with File
        /// access and an existing directory. Client access always gives false.
        /// </summary>
        bool dbExists(weldeMex.KS.ksNode archive)
        {
            ArchivatorData data = (ArchivatorData)archive.Data;
            if (data.Format == ArchiveFormat.Sql)
                using (SqlArchive sqlArchive = new SqlArchive(data)) {
                    sqlArchive.Connect();
                    return sqlArchive.dbExists();
                }
            else return data.Access == ArchiveAccess.File && Directory.Exists(data.dir);
        }

        /// <summary>
        /// Sends the line to the main form's log.
        /// </summary>
        void addLog(string s) { weldeMexForm.Instance.addLogLine(s); }

        /// <summary>
        /// Copies the project-wide protocol and ports into every computer. UDP sets port and
        /// centerPort, TCP sets only port, and any other protocol leaves both unchanged.
        /// </summary>
        void rememberConnections()
        {
            foreach (weldeMex.KS.ksNode node in Tree.Nodes) {
                ComputerData data = (ComputerData)node.Data;
                data.protocol = _settings.protocol;
                switch (_settings.protocol) {
                    case Protocol.Udp:
                        data.port = _settings.udpPort;
                        data.centerPort = _settings.controlPort;
                        break;
                    case Protocol.Tcp:
                        data.port = _settings.tcpPort;
                        break;
                }
            }
        }
        /// <summary>
        /// The single-computer form of rememberConnections, used before a network command when the
        /// computer's protocol is Unassigned.
        /// </summary>
        void rememberHostConnection(ComputerData data)
        {
            data.protocol = _settings.protocol;
            switch (_settings.protocol) {
                case Protocol.Udp:
                    data.port = _settings.udpPort;
                    data.centerPort = _settings.controlPort;
                    break;
                case Protocol.Tcp:
                    data.port = _settings.tcpPort;
                    break;
            }
        }

    }
}

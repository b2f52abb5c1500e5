/*
 * Edits a tree of logical devices, folders and tags (measurement points) shown beside a grid, and
 * keeps it consistent with the modules form, whose channels refer to tags by device id and item
 * id. Nodes are added from a menu, moved inside the tree by drag or toolbar buttons, copied in by
 * dragging from the modules tree, renamed and deleted. Deleting, renumbering or retyping a tag
 * first looks up channel references through getReferences; the user confirms, and the references
 * are then zeroed or rewritten and the modules grid is repainted. In read-only mode the toolbar is
 * hidden and no tree editing handlers are attached. A user close hides the form, so one instance
 * is reused.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using weldeMex.KS;

namespace weldeMex.ProjectControl
{
    /// <summary>
    /// Форма настройки точек измерения
    /// </summary>
    public class PointsConfigForm : Form
    {
        #region Вложенные структуры

        /// <summary>
        /// Контейнер для размещения дерева и таблицы 
        /// </summary>
        class PointsContainer :ksContainer
        {
            /// <summary>
            /// Static so that createGrid can reach the form and the flag without constructor
            /// parameters; init sets both just before it creates a container, so they hold the
            /// values of the form initialised last.
            /// </summary>
            internal static PointsConfigForm _pointsForm;
            internal static bool _readOnly;

            /// <summary>
            /// init casts container.Tree to PointsTree, so this factory must keep returning that
            /// type.
            /// </summary>
            protected override ksTree createTree()
            {
                return new PointsTree();
            }

			/// <summary>
			/// init casts the result of AddGrid to PointsGrid, so this factory must keep returning
			/// that type.
			/// </summary>
			protected override ksGrid createGrid()
			{
                return new PointsGrid(_pointsForm,_readOnly);
			}
        }

        /// <summary>
        /// Ссылка на логическое устройство или тег
        /// </summary>
        class ListItem
        {
            /// <summary>
            /// Holds either a MessageGeneratorConfig or a MessageReceiverData.ArchiveItem; every
            /// consumer tests for the generator config and otherwise casts to ArchiveItem.
            /// </summary>
            public object obj;
            /// <summary>
            /// Set to "module/channel" text, which getReferencesAsString lists in the confirmation
            /// messages.
            /// </summary>
            public string name; 
            
            public ListItem(object o)
            {
                obj = o;
            }
        }

        #endregion
        #region Переменные

        /// <summary>
        /// Supplies the second tree for drags that start outside this form and the channels
        /// searched for references; its grid is repainted after ids change or references are
        /// cleared.
        /// </summary>
        ModulesConfigForm _modulesForm;
        /// <summary>
        /// Created only in initTree, so it exists only when the form is editable.
        /// </summary>
        weldeMex.KS.TreeDragger _dragger;
        /// <summary>
        /// Массив наименований единиц измерения
        /// </summary>
        string[] _uoms = new string[] { "", "А", "кВ", "кВт", "град.", "кг", "м", "м/сек" };
        /// <summary>
        /// Признак режима отображения
        /// </summary>
        bool _readOnly;

        #endregion
        #region Свойства

        /// <summary>
        /// Получить дерево точек
        /// </summary>
        public PointsTree Tree { get; private set; }

        /// <summary>
        /// Получить таблицу точек
        /// </summary>
        public PointsGrid Grid { get; private set; }

        /// <summary>
        /// Получить перетаскиваемый элемент
        /// </summary>
        public ksNode DraggedNode
        {
            // Non-null only while a node of this tree is being dragged; treeDragOver relies on
            // this to tell a move inside the tree from a copy out of the modules tree.
            get { return _dragger.DraggedNode; }
        }

        #endregion
        #region Конструктор

        /// <summary>
        /// Конструктор
        /// </summary>
        public PointsConfigForm(ModulesConfigForm modulesForm,bool readOnly)
        {
            // _readOnly must be set before init, because init copies it into PointsContainer and
            // uses it to decide on the toolbar and the tree handlers.
            _modulesForm = modulesForm;
            _readOnly = readOnly;
            InitializeComponent();
            init();
           
            // Runs after init because Tree is assigned there; it sets the initial button state for
            // whatever node has focus.
            setButtons(Tree.FocusedNode);

            // делаем невидимым а не закрываем, так как иначе ошибка "очень много хэндлов"
            FormClosing += (sender, e) =>
            {
                // Only a user close is cancelled; any other close reason lets the form close
                // normally.
                if (e.CloseReason == CloseReason.UserClosing)
                {
                    e.Cancel = true;
                    Hide();
                }
            };
        }       
        #endregion
        #region Открытые методы

        /// <summary>
        /// Определить наличие опрашиваемых каналов устройства OPC
        /// </summary>
        public bool ContainsChannels(string host)
        {
            // Scans only the top-level nodes (the logical devices) and returns true at the first
            // one whose host matches.
            foreach (ksNode node in Tree.Nodes)
                if (((NodeData)node.Data).host == host)
                    return true;
            return false;
        }

        /// <summary>
        /// Получить логические устройства заданного опрашиваемого устройства OPC
        /// </summary>
        public ksNode[] GetLogicDevices(string host)
        {
            // Same scan as ContainsChannels but collects every match; the array is empty when no
            // device has that host.
            List<ksNode> list = new List<ksNode>();
            foreach (ksNode node in Tree.Nodes)
                if (((NodeData)node.Data).host == host)
                    list.Add(node);
            return list.ToArray();
        }

        #endregion
        #region Закрытые методы

        ///<summary>
        /// Инициализация формы
        /// </summary>
        private void init()
        {
            // These statics must be assigned before the container is constructed, since createGrid
            // reads them.
            PointsContainer._pointsForm = this;
            PointsContainer._readOnly = _readOnly;
            ksContainer container = new PointsContainer();
            container.Parent = panel1;
            container.Dock = DockStyle.Fill;
            container.SplitterDistance = 300;
            container.CaptionHeight = 64;
            container.BottomColor = container.TopColor = Color.FromKnownColor(KnownColor.Control);

            // The cast holds because createTree returns a PointsTree.
            Tree = (PointsTree)container.Tree;
            // Read-only skips initTree, so the form gets no drag and drop, no key handling, no
            // selection filter and no delete checks.
            if (_readOnly)
            {
                toolStrip1.Visible = false;
            }
            else
            {
                initTree();
            }

            Grid = (PointsGrid)container.AddGrid(100, 100);
            // Hands the grid's archive columns to the tree; it must follow AddGrid, which creates
            // the grid.
            Tree.ArhivCols = Grid._arhivCol.Children;

            // When a device id is edited in the grid, the node still carries the old id, so the
            // search uses it with aboutDevice true and then writes the new id into every
            // referencing archive item and generator config.
            Grid.OnDeviceIdEdit += (sender, e) =>
            {
                // With aboutDevice true the item id is ignored, so the zero passed here matches
                // nothing in particular.
                ListItem[] items = getReferences(((DeviceData)e.Node.Data).id, 0, true);
                foreach (ListItem item in items)
                {
                    MessageGeneratorConfig mgc = item.obj as MessageGeneratorConfig;
                    if (mgc == null)
                    {
                        // Anything that is not a generator config is an archive item, because
                        // getReferences creates only those two kinds.
                        MessageReceiverData.ArchiveItem ai = (MessageReceiverData.ArchiveItem)item.obj;
                        ai.device = (byte)e.newID;
                    }
                    else
                    {
                        mgc.deviceID = (byte)e.newID;
                    }
                }
                // The modules grid shows these references, so it is repainted to show the new ids.
                _modulesForm.Grid.Invalidate();
            };
            // Same flow as the device edit, for one tag: the device id comes from the tag's root
            // node and only references to this tag's current id are rewritten.
            Grid.OnItemIdEdit += (sender, e) =>
            {
                ListItem[] items = getReferences(((DeviceData)e.Node.Root.Data).id, ((ItemData)e.Node.Data).id, false);
                foreach (ListItem item in items)
                {
                    MessageGeneratorConfig mgc = item.obj as MessageGeneratorConfig;
                    if (mgc == null)
                    {
                        MessageReceiverData.ArchiveItem ai = (MessageReceiverData.ArchiveItem)item.obj;
                        ai.id = (ushort)e.newID;
                    }
                    else
                    {
                        mgc.itemID = (ushort)e.newID;
                    }
                }
                _modulesForm.Grid.Invalidate();
            };
        }

        /// <summary>
        /// Инициализировать дерево
        /// </summary>
        private void initTree()
        {
            // Runs only in editable mode and attaches every handler that changes the tree.
            Tree.AllowSelection = true;
            Tree.AllowDrop = true;
            Tree.DragOver += treeDragOver;
            Tree.DragDrop += treeDragDrop;
            _dragger = new weldeMex.KS.TreeDragger(Tree);
            // Keeps the toolbar enabled state in step with the focused node.
            Tree.PostChange += (sender, e) => setButtons(e.Node);
            Tree.KeyDown += (sender, e) =>
            {
                switch (e.KeyCode)
                {
                    case Keys.Return:
                    case Keys.Space:
                    case Keys.F2:
                        // Keys act only when the matching button is enabled, so the keyboard
                        // follows the same rules as the toolbar.
                        if (editButton.Enabled) editButton_Click(null, EventArgs.Empty);
                        break;
                    case Keys.Delete:
                        if (deleteButton.Enabled) deleteButton_Click(null, EventArgs.Empty);
                        break;
                }
            };

            // Logical devices and folders cannot be selected, so a multi-selection stays free of
            // them; type_Click, setValue and checkTypeMenuOnPopup act on the selection on that
            // basis.
            Tree.PreSelect += (sender, e) =>
                e.Cancel = weldeMexTree.IsLogicDevice(e.Node) || weldeMexTree.IsFolder(e.Node);
            // Keeps the stored name equal to the text the user typed.
            Tree.PostEdit += (sender, e) => ((NodeData)e.Node.Data).name = e.Text;
            Tree.OnNodeDelete += (sender, e) =>
            {
                // A device delete is checked once for all references to any tag of that device.
                if (weldeMexTree.IsLogicDevice(e.Node))
                {
                    e.Cancel = !checkDeviceDelete(((DeviceData)e.Node.Data).id);
                }
                else if (weldeMexTree.IsFolder(e.Node))
                {
                    // Walks the folder's subtree in tree order, from the node after the folder up
                    // to the node following its last descendant. The first tag whose delete the
                    // user refuses cancels the whole delete; references of tags accepted earlier
                    // in the walk have already been cleared by checkItemDelete.
                    ksNode last = e.Node._getLastDescendant();
                    // A null last descendant means an empty folder, so there is nothing to check.
                    if (last != null)
                    {
                        byte device = ((DeviceData)e.Node.Root.Data).id;
                        for (ksNode n = e.Node.Next; n != last.Next; n = n.Next)
                        {
                            if (weldeMexTree.IsTag(n) && !checkItemDelete(device, ((ItemData)n.Data).id))
                            {
                                e.Cancel = true;
                                return;
                            }
                        }
                    }
                }
                else
                {
                    // Any node that is neither a device nor a folder is treated as a tag of its
                    // root device.
                    e.Cancel = !checkItemDelete(((DeviceData)e.Node.Root.Data).id, ((ItemData)e.Node.Data).id);
                }
                _modulesForm.Grid.Invalidate();
            };
        }

        /// <summary>
        /// Обработать перетаскивание над деревом
        /// </summary>
        void treeDragOver(object sender, DragEventArgs e)
        {
            // The effect starts as None, so every early return below refuses the drop.
            e.Effect = DragDropEffects.None;
            Point p = Tree.PointToClient(new Point(e.X, e.Y));
            // Null when the cursor is below the last row; that empty area counts as a drop that
            // creates a new device.
            ksNode node = Tree.GetNodeAt(p.Y);
            // Focus follows the cursor to show the current drop target.
            Tree.FocusedNode = node;
            if (DraggedNode != null)
            {
                // Dropping onto itself or onto its current parent would change nothing, so it is
                // refused.
                if (DraggedNode == node || DraggedNode.Parent == node)
                    return;
                // Dropping onto one of its own descendants would put the node inside itself, so it
                // is refused.
                if (node != null && DraggedNode.IsAncestorTo(node))
                    return;
                if (node == null)
                {
                    e.Effect = DragDropEffects.Move;
                    return;
                }
                else if (hostEquals(DraggedNode.Root, node.Root) && 
                    (weldeMexTree.IsLogicDevice(node) || weldeMexTree.IsFolder(node)))
                {
                    // Otherwise a move is allowed only onto a device or folder whose root device
                    // has the same host as the dragged node's root.
                    e.Effect = DragDropEffects.Move;
                    return;
                }
            }
            else
            {
                // The drag comes from the modules tree; modules themselves are refused, and other
                // nodes get Copy only when getDragVariant finds a valid case.
                ksNode source = _modulesForm.Tree.DraggedNode;
                if (source != null && !weldeMexTree.IsModule(source))
                {
                    int vars = getDragVariant(source, node);
                    if(vars != -1)
                        e.Effect = DragDropEffects.Copy;
                }
            }
        }

        /// <summary>
        /// Обработать перетаскивание в дерево
        /// </summary>
        void treeDragDrop(object sender, DragEventArgs e)
        {
            // Updates are suspended for the whole drop, and the finally block resumes them even if
            // a cast or lookup throws.
            Tree.BeginUpdate();

            try
            {
                Point p = Tree.PointToClient(new Point(e.X, e.Y));
                ksNode dest = Tree.GetNodeAt(p.Y);
                ksNode source = _dragger.DraggedNode;
                if (source != null)
                {
                    // When the node leaves its device (onto empty space or another device), its
                    // ids are released in the old device; createIDs below allots new ones in the
                    // destination.
                    if (dest == null || source.Root != dest.Root)
                    {
                        Tree.freeIDs(source);
                    }
                    if (dest == null)
                    {
                        // A drop onto empty space creates a device with the same host as the
                        // source's device, named after the dragged node.
                        dest = Tree.addDevice(((NodeData)source.Root.Data).host);
                        ((NodeData)dest.Data).name = dest.Text = source.Text;
                    }
                    ksNode node = Tree.Add(dest, 0, source.Text, source.ImageIndex);
                    node.Copy(source);
                    // A dragged logical device becomes a folder: it gets the folder image and a
                    // FolderData into which the old device data is copied.
                    if (weldeMexTree.IsLogicDevice(source))
                    {
                        node.ImageIndex = 6;
                        FolderData data = (FolderData)NodeData.create("Каталог");
                        ((NodeData)source.Data).CopyTo(data);
                        node.Data = data;
                    }
                    else
                    {
                        // Other nodes keep the same data object rather than a copy.
                        node.Data = source.Data;
                    }
                    // Inside one device the ids are kept; only a change of device needs new ones.
                    if (source.Root != dest.Root)
                        Tree.createIDs(node);
                    node.ExpandParents();
                    node.ScrollInView();
                    node.Focused = true;
                    // Freeing the source after copying completes the move.
                    source.Free();
                }
                else
                {
                    // This branch is the copy out of the modules tree; the host is taken from the
                    // text of the source's root, and getDragVariant picks the case.
                    source = _modulesForm.Tree.DraggedNode;
                    string host = source.Root.Text;
                    int vars = getDragVariant(source, dest);
                    switch (vars)
                    {
                        // An OPC server or folder dropped on empty space becomes a new device;
                        // each child is copied recursively with fresh ids.
                        case 1: // Логическое устройство: устройство, каталог
                            dest = Tree.addDevice(host);
                            ((NodeData)dest.Data).name = dest.Text = source.Text;
                            foreach (ksNode node in source.Children)
                                copyAllItems(node, dest);
                            break;
                        case 2: // Каталог: каталог, устройство, каталог OPC
                            // The source itself, tag or folder, is copied under the device or
                            // folder it was dropped on.
                            copyAllItems(source, dest);
                            break;
                        case 3: // Точка измерения
                            // Same image index on both tags: only the OPC binding and the name are
                            // overwritten, so the tag keeps its id and device, and references to
                            // it stay valid.
                            ItemData sData = (ItemData)source.Data;
                            ItemData dData = (ItemData)dest.Data;
                            dData.progID = sData.progID;
                            dData.itemID = sData.itemID;
                            dData.name = dest.Text = source.Text;
                            break;
                        case 4: // Точка измерения: устройство
                            // Different image index: the target's old id is released first, then
                            // the source data is cloned, given an id in this device, attached to
                            // the existing node, and the archive info is rebuilt.
                            DeviceData devData = (DeviceData)dest.Root.Data;
                            ItemData itemData = (ItemData)dest.Data;
                            devData.freeID(itemData.id);
                            itemData = (ItemData)((NodeData)source.Data).Clone();
                            itemData.host = source.Root.Text;
                            itemData.device = devData.id;
                            itemData.id = devData.getID(itemData.id);
                            itemData.setNode(dest);
                            itemData.name = dest.Text = source.Text;
                            Tree.createArhivInfo(dest);
                            break;
                        case 5: // Точка измерения: каталог, OPC-сервер
                            // An OPC tag dropped on empty space becomes a new device holding that
                            // single tag.
                            dest = Tree.addDevice(host);
                            DeviceData device = (DeviceData)dest.Data;
                            device.name = dest.Text = source.Text;
                            ItemData item = (ItemData)((NodeData)source.Data).Clone();
                            item.host = source.Root.Text;
                            item.device = device.id;
                            item.id = device.getID(item.id);
                            dest = item.createNode(dest.Children);
                            item.name = dest.Text = source.Text;
                            Tree.createArhivInfo(dest);
                            break;
                    }
                }
            }
            finally
            {
                Tree.EndUpdate();
            }
        }

        /// <summary>
        /// Получить вариант вставки перетаскиваемого логического устройства
        /// </summary>
        int getDragVariant(ksNode source, ksNode dest)
        {
            // Returns the case number used by treeDragDrop, or -1 to refuse. Example: an OPC tag
            // dropped onto a tag of the same host gives 3 when both nodes have the same image
            // index, and 4 when they differ; the same tag dropped on empty space gives 5.
            if (dest == null)
            {
                if (weldeMexTree.IsOpcServer(source) || weldeMexTree.IsFolder(source))
                    return 1;
                else if (weldeMexTree.IsOpcTag(source)) 
                    return 5;                
            }
            else if (hostEquals(source, dest))
            {
                if (weldeMexTree.IsLogicDevice(dest) || weldeMexTree.IsFolder(dest))
                    return 2;
                else if (weldeMexTree.IsOpcTag(dest))
                {
                    // An equal image index gives 3 for any source; a different one gives 4 only
                    // for an OPC tag.
                    if (dest.ImageIndex == source.ImageIndex)
                        return 3;
                    else if (weldeMexTree.IsOpcTag(source))
                        return 4;
                }
            }
            return -1;
        }

        /// <summary>
        /// Определить, что хост источника равен хосту приемника
        /// </summary>
        bool hostEquals(ksNode source, ksNode dest)
        {
            // Compares the hosts stored on the two root nodes, so any node of a device stands for
            // the whole device.
            return ((NodeData)source.Root.Data).host == ((NodeData)dest.Root.Data).host;
        }

        /// <summary>
        /// Скопировать все данные источника в приемник
        /// </summary>
        ksNode copyAllItems(ksNode source, ksNode dest)
        {
            // Copies recursively: a tag becomes a clone with an id from the destination device and
            // that device's id; a folder or OPC server becomes a folder whose children are copied
            // in turn. Any other kind of node is skipped and null is returned.
            ksNode node = null;
            DeviceData device = (DeviceData)dest.Root.Data;
            if (weldeMexTree.IsTag(source))
            {
                ItemData item = (ItemData)((NodeData)source.Data).Clone();
                item.id = device.getID(item.id);
                item.device = device.id;
                node = item.createNode(dest.Children);
                ((NodeData)node.Data).name = node.Text = source.Text;
                Tree.createArhivInfo(node);
            }
            else if (weldeMexTree.IsFolder(source) || weldeMexTree.IsOpcServer(source))
            {
                // The folder is created under dest before recursing, so the children land inside
                // it.
                node = NodeData.create("Каталог").createNode(dest.Children);
                ((NodeData)node.Data).name = node.Text = source.Text;
                Tree.createArhivInfo(node);
                foreach (ksNode n in source.Children)
                    copyAllItems(n, node);
            }
            return node;
        }

        /// <summary>
        /// Установить активность кнопок
        /// </summary>
        void setButtons(ksNode node)
        {
            // Only a folder or a device can receive new children; the device menu item is not in
            // this list, so adding a device is always available.
            folderMenuItem.Enabled = intMenuItem.Enabled = floatMenuItem.Enabled =
            boolMenuItem.Enabled = stringMenuItem.Enabled = timeMenuItem.Enabled = calcMenuItem.Enabled = manualMenuItem.Enabled =
                weldeMexTree.IsFolder(node) || weldeMexTree.IsLogicDevice(node);
            editButton.Enabled = node != null;
            // Up and down are enabled only while the node can move inside its own collection; for
            // example, index 0 of 3 enables down only.
            upButton.Enabled = node != null && node.Index > 0;
            downButton.Enabled = node != null && node.Index < node.Owner.Count - 1;
            leftButton.Enabled = node != null && node.Level > 1 && (weldeMexTree.IsFolder(node) || weldeMexTree.IsTag(node));
            // Right moves the node into its previous visible sibling, which is enabled only when
            // that sibling can hold children.
            rightButton.Enabled = node != null && node.PrevVisibleSibling != null && (weldeMexTree.IsFolder(node.PrevVisibleSibling) || weldeMexTree.IsLogicDevice(node.PrevVisibleSibling));
            deleteButton.Enabled = node != null;
        }

        /// <summary>
        /// Добавить элемент по кнопке
        /// </summary>
        void addItem_Click(object sender, EventArgs e)
        {
            // The case is chosen by the menu item's Text, not its Tag, so the texts below must
            // match the designer texts exactly.
            ToolStripMenuItem mi = (ToolStripMenuItem)sender;
            Tree.BeginUpdate();

            try
            {
                ksNode focusedNode = Tree.FocusedNode;
                ksNode node = null;

                switch (mi.Text)
                {
                    case "Логическое устройство":
                        // A new device starts with an empty host.
                        node = Tree.addDevice("");
                        break;
                    case "Каталог":
                        node = Tree.addFolder(Tree.FocusedNode);
                        break;
                    default:
                        string text = mi.Text;
                        bool calc = text == "Расчетный тег", manual = text == "Ручной тег";
                        // Calculated and manual tags are created as floating-point tags and then
                        // marked with calcInfo or isManual below.
                        if (calc || manual) text = "Тег с плавающей точкой";

                        ItemData item = (ItemData)NodeData.create(text);
                        node = item.createNode(focusedNode.Children);
                        if (focusedNode != null) item.host = focusedNode.Text;
                        // The mask is derived from the type text and passed to the root device to
                        // obtain an id for the new tag.
                        ushort mask = ItemData.getMask(text);
                        DeviceData device = (DeviceData)node.Root.Data;
                        item.id = device.getID(mask);
                        item.device = device.id;
                        if (calc) item.calcInfo = new CalcInfo();
                        item.isManual = manual;

                        Tree.createArhivInfo(node);                       
                        break;
                }

                // The new node is revealed, focused and put into rename mode so the user names it
                // straight away.
                node.ExpandParents();
                node.ScrollInView();
                node.Focused = true;
                node.Edit();
            }
            finally
            {
                Tree.EndUpdate();
            }
        }

        /// <summary>
        /// Связанное редактирование элемента по кнопке
        /// </summary>
        void editButton_Click(object sender, EventArgs e)
        {
            Tree.FocusedNode.Edit();
        }

        /// <summary>
        /// Переместить элемент вверх по кнопке
        /// </summary>
        void upButton_Click(object sender, EventArgs e)
        {
            // Changing Index reorders the node among its siblings; setButtons enables this only
            // when Index is above 0.
            Tree.FocusedNode.Index--;
        }

        /// <summary>
        /// Переместить элемент вниз по кнопке
        /// </summary>
        void downButton_Click(object sender, EventArgs e)
        {
            // setButtons enables this only when the node is not already last in its collection.
            Tree.FocusedNode.Index++;
        }

        /// <summary>
        /// Переместить элемент влево по кнопке
        /// </summary>
        void leftButton_Click(object sender, EventArgs e)
        {
            // Moves the node one level up: a copy sharing the same data is added to the collection
            // that holds its parent, placed just after the parent, and the original is then freed.
            // Example: a tag under a folder at index 2 lands at index 3 beside that folder.
            Tree.BeginUpdate();
            ksNode node = Tree.FocusedNode;
            ksNode parent = node.Parent.Owner.Add();
            parent.Copy(node);
            parent.Data = node.Data;
            parent.Index = node.Parent.Index + 1;
            parent.Focused = true;
            node.Free();
            Tree.EndUpdate();
        }

        /// <summary>
        /// Переместить элемент вправо по кнопке
        /// </summary>
        void rightButton_Click(object sender, EventArgs e)
        {
            // Moves the node into its previous sibling: a copy sharing the same data is added to
            // that sibling's children, the sibling is expanded so the copy can be seen, and the
            // original is freed.
            Tree.BeginUpdate();
            ksNode node = Tree.FocusedNode;
            ksNode sibling = node.PrevSibling;
            ksNode parent = sibling.Children.Add();
            parent.Copy(node);
            parent.Data = node.Data;
            if (!sibling.Expanded) sibling.Expand(false); 
            parent.Focused = true;
            node.Free();
            Tree.EndUpdate();
        }

        /// <summary>
        /// Удалить элемент по кнопке
        /// </summary>
        void deleteButton_Click(object sender, EventArgs e)
        {
            Tree.deleteNode(Tree.FocusedNode);
        }

        /// <summary>
        /// Закрыть форму
        /// </summary>
        void closeButton_Click(object sender, EventArgs e)
        {
            // Close raises FormClosing, and the handler set up in the constructor hides the form
            // instead when the reason is UserClosing.
            Close();
        }

        /// <summary>
        /// Обработать нажатие на кнопку конфигуратора единиц измерения
        /// </summary>
        private void uomButton_Click(object sender, EventArgs e)
        {
            // The dialog edits the current list, and the list is replaced only when the user
            // confirms with OK.
            using (UomsForm form = new UomsForm())
            {
                form.Uoms = _uoms;
                if (form.ShowDialog() == DialogResult.OK)
                    _uoms = form.Uoms;
            }
        }

        /// <summary>
        /// Обработать нажатие на пункт меню типов данных
        /// </summary>
        private void type_Click(object sender, EventArgs e)
        {
            // The menu text, such as "Int32", is the type name passed on; it applies to the whole
            // selection when the focused node is part of it, otherwise to the focused node only.
            string value = ((ToolStripMenuItem)sender).Text;
            ksNode node = Tree.FocusedNode;
            if (node.Selected)
                foreach (ksNode n in Tree.Selected)
                    Tree.convertType(n, value);
            else
                Tree.convertType(node, value);
            Grid.Invalidate();
        }

        /// <summary>
        /// Обработать нажатие на пункт меню формата
        /// </summary>
        private void formatItem_Click(object sender, EventArgs e)
        {
            // Index 2 selects the format property; the menu text, such as ".00", becomes the
            // format string.
            setValue(Tree.FocusedNode, ((ToolStripMenuItem)sender).Text, 2);
        }

        /// <summary>
        /// Заполнить меню единиц измерения
        /// </summary>
        internal void fillUomsMenu()
        {
            // The menu is rebuilt on every call from the current unit list, and the focused tag's
            // current unit is checked.
            uomsMenu.Items.Clear();
            string uom = ((ItemData)Tree.FocusedNode.Data).uom;
            foreach (string text in _uoms)
            {
                ToolStripMenuItem mi = new ToolStripMenuItem(text);
                // Each item's click stores its own text as the unit (index 3); the closing
                // "Отмена" item has no click handler.
                mi.Click += (sender, e) => setValue(Tree.FocusedNode, ((ToolStripMenuItem)sender).Text, 3);
                uomsMenu.Items.Add(mi);
                if (uom == text)
                    mi.Checked = true;
            }
            uomsMenu.Items.Add("-");
            uomsMenu.Items.Add("Отмена");
        }

        /// <summary>
        /// Установить значение свойства узла по индексу
        /// </summary>
        void setValue(ksNode node, string value, int index)
        {
            // Same rule as type_Click: the selection when the focused node belongs to it,
            // otherwise the focused node alone; the grid is then repainted.
            if (node.Selected)
                foreach (ksNode n in Tree.Selected)
                    setNodeValue(n, value, index);
            else
                setNodeValue(node, value, index);
            Grid.Invalidate();
        }

        /// <summary>
        /// Установить значение свойства заданного узла по индексу
        /// </summary>
        void setNodeValue(ksNode node, string value, int index)
        {
            // Index 2 sets the format on floating-point tags only, index 3 sets the unit on
            // integer or floating-point tags only; other nodes and other indexes are left
            // unchanged.
            switch (index)
            {
                case 2:
                    FloatItemData fi = node.Data as FloatItemData;
                    if (fi != null)
                        fi.format = value;
                    break;
                case 3:
                    if (weldeMexTree.IsIntTag(node) || weldeMexTree.IsFloatTag(node))
                        ((ItemData)node.Data).uom = value;
                    break;
            }
        }

        /// <summary>
        /// Получить значения узлов, на которые имеются ссылки
        /// </summary>
        private ListItem[] getReferences(byte device, ushort id, bool aboutDevice)
        {
            // Every matching archive item gets its own entry. A retranslator channel gives at
            // most one entry.
            List<ListItem> items = new List<ListItem>();
            // по всем модулям
            foreach (ksNode moduleNode in _modulesForm.Tree.Nodes)
            {
                // по всем каналам
                foreach (ksNode channelNode in moduleNode.Children)
                {
                    // проверяем на ссылки
                    ListItem item = null;

                    // если это канал получателя
                    MessageReceiverData mrd = channelNode.Data as MessageReceiverData;
                    // A receiver channel can reference many tags. With aboutDevice false and
                    // device 3, id 7, archive items (3,7) and (3,9) give one entry, for (3,7);
                    // with aboutDevice true both match.
                    if (mrd != null)
                        foreach (MessageReceiverData.ArchiveItem ai in mrd.archives)
                            if (ai.device == device)
                                if (aboutDevice || ai.id == id)
                                {
                                    ListItem aItem = new ListItem(ai);
                                    aItem.name = string.Format("{0}/{1}", moduleNode.Text, channelNode.Text);
                                    items.Add(aItem);
                                }

                    // если это канал ретранслятора
                    RetranslatorData rd = channelNode.Data as RetranslatorData;
                    // A retranslator channel has a single generator, checked the same way.
                    if (rd != null)
                        if (rd.messageGenerator != null && rd.messageGenerator.deviceID == device)
                            if (aboutDevice || rd.messageGenerator.itemID == id)
                                item = new ListItem(rd.messageGenerator);

                    // если имеются ссылки на тег, то добавляем её в список
                    if (item != null)
                    {
                        items.Add(item);
                        item.name = string.Format("{0}/{1}", moduleNode.Text, channelNode.Text);
                    }
                }
            }
            // An empty array means nothing refers to the device or tag.
            return items.ToArray();
        }

        /// <summary>
        /// Проверить, что нет ссылок на удаляемое логическое устройство
        /// </summary>
        private bool checkDeviceDelete(byte device)
        {
            // Without references the delete proceeds with no prompt; on Yes the references are
            // cleared before true is returned, and on No nothing changes.
            ListItem[] items = getReferences(device, 0, true);
            if (items.Length > 0)
            {
                if (MessageBox.Show(getReferencesAsString(items,
                    "Имеются ссылки на данное устройство:",
                    "Все равно удалить?"), "Вопрос",
                    MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No)
                    return false;
                else
                    clearReferences(items);
            }
            return true;
        }

        /// <summary>
        /// Проверить, что нет ссылок на удаляемый тег
        /// </summary>
        private bool checkItemDelete(byte device, ushort id)
        {
            // Same as checkDeviceDelete for one tag: only references with this device and id
            // count.
            ListItem[] items = getReferences(device, id, false);
            if (items.Length > 0)
            {
                if (MessageBox.Show(getReferencesAsString(items,
                    "Имеются ссылки на данный тег:",
                    "Все равно удалить?"), "Вопрос",
                    MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No)
                    return false;
                else
                    clearReferences(items);
            }
            return true;
        }

        /// <summary>
        /// Получить объединенный текст всех ссылок
        /// </summary>
        private string getReferencesAsString(ListItem[] items, string begin, string end)
        {
            // Builds the message body. Example: begin "A", names "m/c1" and "m/c2", end "B" give
            // "A", an empty line, "m/c1", "m/c2", an empty line, "B".
            string text = begin + '\n';
            foreach (ListItem item in items)
                text += '\n' + item.name;
            return text + "\n\n" + end;
        }

        /// <summary>
        /// Очистить ссылки на узлы
        /// </summary>
        private void clearReferences(ListItem[] items)
        {
            // Unlinks each reference by setting both its device and its id to zero.
            foreach (ListItem item in items)
            {
                MessageGeneratorConfig mgc = item.obj as MessageGeneratorConfig;
                if (mgc == null)
                {
                    MessageReceiverData.ArchiveItem ai = (MessageReceiverData.ArchiveItem)item.obj;
                    ai.device = 0;
                    ai.id = 0;
                }
                else
                {
                    mgc.deviceID = 0;
                    mgc.itemID = 0;
                }
            }
        }

        /// <summary>
        /// Проверить перед открытием меню типов данных
        /// </summary>
        internal bool checkTypeMenuOnPopup(ksNode node)
        {
            // The type change is refused when any selected tag, or the single focused tag, is
            // referenced; the check stops at the first referenced tag and shows only its
            // references.
            if (node.Selected)
            {
                foreach(ksNode n in Tree.Selected)
                {
                    // The cast holds because devices and folders cannot be selected, as set up by
                    // the PreSelect handler.
                    ItemData data = (ItemData)n.Data;
                    ListItem[] refs = getReferences(data.device, data.id, false);
                    if (refs.Length > 0)
                    {
                        MessageBox.Show(getReferencesAsString(refs, 
                            "На некоторые выбранные теги имеются ссылки, например:",
                            "Изменение типа не возможно."), "Сообщение", 
                            MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                        return false;
                    }
                }
            }
            else
            {
                ItemData data = (ItemData)node.Data;
                ListItem[] refs = getReferences(data.device, data.id, false);
                if (refs.Length > 0)
                {
                    MessageBox.Show(getReferencesAsString(refs,
                            "На данный тег имеются ссылки:",
                            "Изменение типа не возможно."), "Сообщение",
                            MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    return false;
                }
            }
            return true;
        }

        #endregion
        #region Код, созданный конструктором форм

        /// <summary>
        /// Owns the three context menus, which Dispose frees through it.
        /// </summary>
        private IContainer components;
        private StatusStrip statusStrip1;
        private Panel panel1;
        private ToolStrip toolStrip1;
        private ToolStripDropDownButton те;
        private ToolStripMenuItem folderMenuItem;
        private ToolStripSeparator toolStripMenuItem1;
        private ToolStripMenuItem intMenuItem;
        private ToolStripMenuItem floatMenuItem;
        private ToolStripMenuItem boolMenuItem;
        private ToolStripMenuItem stringMenuItem;
        private ToolStripMenuItem timeMenuItem;
        private ToolStripButton editButton;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripButton upButton;
        private ToolStripButton downButton;
        private ToolStripButton leftButton;
        private ToolStripButton rightButton;
        private ToolStripSeparator toolStripSeparator2;
        private ToolStripButton deleteButton;
        private ToolStripSeparator toolStripSeparator3;
        private ToolStripSeparator toolStripMenuItem2;
        private ToolStripMenuItem calcMenuItem;
        private ToolStripMenuItem deviceMenuItem;
        private ToolStripSeparator toolStripSeparator4;
        private ToolStripSeparator toolStripSeparator5;
        private ToolStripButton uomButton;
        private ToolStripMenuItem toolStripMenuItem4;
        private ToolStripMenuItem toolStripMenuItem5;
        private ToolStripMenuItem toolStripMenuItem6;
        private ToolStripMenuItem toolStripMenuItem7;
        private ToolStripMenuItem toolStripMenuItem8;
        private ToolStripMenuItem toolStripMenuItem9;
        private ToolStripMenuItem toolStripMenuItem10;
        private ToolStripSeparator toolStripMenuItem3;
        private ToolStripMenuItem отменаToolStripMenuItem;
        private ToolStripMenuItem toolStripMenuItem11;
        private ToolStripMenuItem toolStripMenuItem12;
        private ToolStripMenuItem toolStripMenuItem13;
        private ToolStripMenuItem toolStripMenuItem14;
        private ToolStripMenuItem toolStripMenuItem15;
        private ToolStripMenuItem toolStripMenuItem16;
        private ToolStripMenuItem toolStripMenuItem17;
        private ToolStripMenuItem toolStripMenuItem18;
        private ToolStripMenuItem int64ToolStripMenuItem;
        private ToolStripMenuItem decimalToolStripMenuItem;
        private ToolStripMenuItem singleToolStripMenuItem;
        private ToolStripMenuItem floatToolStripMenuItem;
        private ToolStripMenuItem stringToolStripMenuItem;
        private ToolStripMenuItem dateTimeToolStripMenuItem;
        private ToolStripSeparator toolStripMenuItem19;
        private ToolStripMenuItem отменаToolStripMenuItem1;
        private Panel panel2;
        private Button closeButton;
        private ToolStripSeparator toolStripSeparator6;
        /// <summary>
        /// The three menus are internal; uomsMenu starts empty and is filled by fillUomsMenu.
        /// </summary>
        internal ContextMenuStrip uomsMenu;
        internal ContextMenuStrip formatMenu;
        internal ContextMenuStrip typeMenu;
        private ToolStripMenuItem manualMenuItem;

        /// <summary>
        /// Освободить используемые ресурсы
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Frees the designer components, then lets the base form release its own resources.
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Создать элементы управления формы
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PointsConfigForm));
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.panel1 = new System.Windows.Forms.Panel();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.те = new System.Windows.Forms.ToolStripDropDownButton();
            this.deviceMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.folderMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripSeparator();
            this.boolMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.intMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.floatMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.stringMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.timeMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem2 = new System.Windows.Forms.ToolStripSeparator();
            this.calcMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.manualMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.editButton = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.upButton = new System.Windows.Forms.ToolStripButton();
            this.downButton = new System.Windows.Forms.ToolStripButton();
            this.leftButton = new System.Windows.Forms.ToolStripButton();
            this.rightButton = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.deleteButton = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator5 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.uomButton = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator6 = new System.Windows.Forms.ToolStripSeparator();
            this.uomsMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.formatMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.toolStripMenuItem4 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem5 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem6 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem10 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem7 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem8 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem9 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem3 = new System.Windows.Forms.ToolStripSeparator();
            this.отменаToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.typeMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.toolStripMenuItem11 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem12 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem13 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem14 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem15 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem16 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem17 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem18 = new System.Windows.Forms.ToolStripMenuItem();
            this.int64ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.decimalToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.singleToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.floatToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.stringToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.dateTimeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem19 = new System.Windows.Forms.ToolStripSeparator();
            this.отменаToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.panel2 = new System.Windows.Forms.Panel();
            this.closeButton = new System.Windows.Forms.Button();
            this.toolStrip1.SuspendLayout();
            this.formatMenu.SuspendLayout();
            this.typeMenu.SuspendLayout();
            this.panel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // statusStrip1
            // 
            this.statusStrip1.Location = new System.Drawing.Point(0, 740);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.Size = new System.Drawing.Size(1010, 22);
            this.statusStrip1.TabIndex = 5;
            this.statusStrip1.Text = "statusStrip1";
            // 
            // panel1
            // 
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(0, 25);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(1010, 679);
            this.panel1.TabIndex = 7;
            // 
            // toolStrip1
            // 
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.те,
            this.toolStripSeparator3,
            this.editButton,
            this.toolStripSeparator1,
            this.upButton,
            this.downButton,
            this.leftButton,
            this.rightButton,
            this.toolStripSeparator2,
            this.deleteButton,
            this.toolStripSeparator5,
            this.toolStripSeparator4,
            this.uomButton,
            this.toolStripSeparator6});
            this.toolStrip1.Location = new System.Drawing.Point(0, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(1010, 25);
            this.toolStrip1.TabIndex = 8;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // те
            // 
            this.те.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.deviceMenuItem,
            this.folderMenuItem,
            this.toolStripMenuItem1,
            this.boolMenuItem,
            this.intMenuItem,
            this.floatMenuItem,
            this.stringMenuItem,
            this.timeMenuItem,
            this.toolStripMenuItem2,
            this.calcMenuItem,
            this.manualMenuItem});
            this.те.Image = global::weldeMex.Properties.Resources.add;
            this.те.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.те.Name = "те";
            this.те.Size = new System.Drawing.Size(88, 22);
            this.те.Text = "Добавить";
            this.те.ToolTipText = "Добавить логические устройства, каталоги, теги";
            // 
            // deviceMenuItem
            // 
            this.deviceMenuItem.Image = global::weldeMex.Properties.Resources.box;
            this.deviceMenuItem.Name = "deviceMenuItem";
            this.deviceMenuItem.Size = new System.Drawing.Size(212, 22);
            this.deviceMenuItem.Tag = "8";
            this.deviceMenuItem.Text = "Логическое устройство";
            this.deviceMenuItem.Click += new System.EventHandler(this.addItem_Click);
            // 
            // folderMenuItem
            // 
            this.folderMenuItem.Image = global::weldeMex.Properties.Resources.folder;
            this.folderMenuItem.Name = "folderMenuItem";
            this.folderMenuItem.Size = new System.Drawing.Size(212, 22);
            this.folderMenuItem.Tag = "6";
            this.folderMenuItem.Text = "Каталог";
            this.folderMenuItem.Click += new System.EventHandler(this.addItem_Click);
            // 
            // toolStripMenuItem1
            // 
            this.toolStripMenuItem1.Name = "toolStripMenuItem1";
            this.toolStripMenuItem1.Size = new System.Drawing.Size(209, 6);
            // 
            // boolMenuItem
            // 
            this.boolMenuItem.Image = global::weldeMex.Properties.Resources.black;
            this.boolMenuItem.Name = "boolMenuItem";
            this.boolMenuItem.Size = new System.Drawing.Size(212, 22);
            this.boolMenuItem.Tag = "2";
            this.boolMenuItem.Text = "Двоичный тег";
            this.boolMenuItem.Click += new System.EventHandler(this.addItem_Click);
            // 
            // intMenuItem
            // 
            this.intMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("intMenuItem.Image")));
            this.intMenuItem.Name = "intMenuItem";
            this.intMenuItem.Size = new System.Drawing.Size(212, 22);
            this.intMenuItem.Tag = "0";
            this.intMenuItem.Text = "Целочисленный тег";
            this.intMenuItem.Click += new System.EventHandler(this.addItem_Click);
            // 
            // floatMenuItem
            // 
            this.floatMenuItem.Image = global::weldeMex.Properties.Resources.green;
            this.floatMenuItem.Name = "floatMenuItem";
            this.floatMenuItem.Size = new System.Drawing.Size(212, 22);
            this.floatMenuItem.Tag = "1";
            this.floatMenuItem.Text = "Тег с плавающей точкой";
            this.floatMenuItem.Click += new System.EventHandler(this.addItem_Click);
            // 
            // stringMenuItem
            // 
            this.stringMenuItem.Image = global::weldeMex.Properties.Resources.yellow;
            this.stringMenuItem.Name = "stringMenuItem";
            this.stringMenuItem.Size = new System.Drawing.Size(212, 22);
            this.stringMenuItem.Tag = "3";
            this.stringMenuItem.Text = "Строковый тег";
            this.stringMenuItem.Click += new System.EventHandler(this.addItem_Click);
            // 
            // timeMenuItem
            // 
            this.timeMenuItem.Image = global::weldeMex.Properties.Resources.red;
            this.timeMenuItem.Name = "timeMenuItem";
            this.timeMenuItem.Size = new System.Drawing.Size(212, 22);
            this.timeMenuItem.Tag = "4";
            this.timeMenuItem.Text = "Временной тег";
            this.timeMenuItem.Click += new System.EventHandler(this.addItem_Click);
            // 
            // toolStripMenuItem2
            // 
            this.toolStripMenuItem2.Name = "toolStripMenuItem2";
            this.toolStripMenuItem2.Size = new System.Drawing.Size(209, 6);
            // 
            // calcMenuItem
            // 
            this.calcMenuItem.Image = global::weldeMex.Properties.Resources.calc;
            this.calcMenuItem.Name = "calcMenuItem";
            this.calcMenuItem.Size = new System.Drawing.Size(212, 22);
            this.calcMenuItem.Tag = "100";
            this.calcMenuItem.Text = "Расчетный тег";
            this.calcMenuItem.Click += new System.EventHandler(this.addItem_Click);
            // 
            // manualMenuItem
            // 
            this.manualMenuItem.Image = global::weldeMex.Properties.Resources.pensil;
            this.manualMenuItem.Name = "manualMenuItem";
            this.manualMenuItem.Size = new System.Drawing.Size(212, 22);
            this.manualMenuItem.Text = "Ручной тег";
            this.manualMenuItem.Click += new System.EventHandler(this.addItem_Click);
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
            this.editButton.ToolTipText = "Изменить название выбранного элемента (F2)";
            this.editButton.Click += new System.EventHandler(this.editButton_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 25);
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
            // leftButton
            // 
            this.leftButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.leftButton.Image = global::weldeMex.Properties.Resources.left;
            this.leftButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.leftButton.Name = "leftButton";
            this.leftButton.Size = new System.Drawing.Size(23, 22);
            this.leftButton.ToolTipText = "Переместить выбранный элемент на уровень выше";
            this.leftButton.Click += new System.EventHandler(this.leftButton_Click);
            // 
            // rightButton
            // 
            this.rightButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.rightButton.Image = global::weldeMex.Properties.Resources.right;
            this.rightButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.rightButton.Name = "rightButton";
            this.rightButton.Size = new System.Drawing.Size(23, 22);
            this.rightButton.ToolTipText = "Переместить выбранный элемент в каталог";
            this.rightButton.Click += new System.EventHandler(this.rightButton_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(6, 25);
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
            // toolStripSeparator5
            // 
            this.toolStripSeparator5.Name = "toolStripSeparator5";
            this.toolStripSeparator5.Size = new System.Drawing.Size(6, 25);
            // 
            // toolStripSeparator4
            // 
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            this.toolStripSeparator4.Size = new System.Drawing.Size(6, 25);
            // 
            // uomButton
            // 
            this.uomButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.uomButton.Image = global::weldeMex.Properties.Resources.text_kerning;
            this.uomButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.uomButton.Name = "uomButton";
            this.uomButton.Size = new System.Drawing.Size(23, 22);
            this.uomButton.Text = "Ед. изм.";
            this.uomButton.ToolTipText = "Показать форму \"Единицы измерения\"";
            this.uomButton.Click += new System.EventHandler(this.uomButton_Click);
            // 
            // toolStripSeparator6
            // 
            this.toolStripSeparator6.Name = "toolStripSeparator6";
            this.toolStripSeparator6.Size = new System.Drawing.Size(6, 25);
            // 
            // uomsMenu
            // 
            this.uomsMenu.Name = "uomsMenu";
            this.uomsMenu.Size = new System.Drawing.Size(61, 4);
            // 
            // formatMenu
            // 
            this.formatMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItem4,
            this.toolStripMenuItem5,
            this.toolStripMenuItem6,
            this.toolStripMenuItem10,
            this.toolStripMenuItem7,
            this.toolStripMenuItem8,
            this.toolStripMenuItem9,
            this.toolStripMenuItem3,
            this.отменаToolStripMenuItem});
            this.formatMenu.Name = "uomsMenu";
            this.formatMenu.Size = new System.Drawing.Size(117, 186);
            // 
            // toolStripMenuItem4
            // 
            this.toolStripMenuItem4.Name = "toolStripMenuItem4";
            this.toolStripMenuItem4.Size = new System.Drawing.Size(116, 22);
            this.toolStripMenuItem4.Text = ".000";
            this.toolStripMenuItem4.Click += new System.EventHandler(this.formatItem_Click);
            // 
            // toolStripMenuItem5
            // 
            this.toolStripMenuItem5.Name = "toolStripMenuItem5";
            this.toolStripMenuItem5.Size = new System.Drawing.Size(116, 22);
            this.toolStripMenuItem5.Text = ".00";
            this.toolStripMenuItem5.Click += new System.EventHandler(this.formatItem_Click);
            // 
            // toolStripMenuItem6
            // 
            this.toolStripMenuItem6.Name = "toolStripMenuItem6";
            this.toolStripMenuItem6.Size = new System.Drawing.Size(116, 22);
            this.toolStripMenuItem6.Text = ".0";
            this.toolStripMenuItem6.Click += new System.EventHandler(this.formatItem_Click);
            // 
            // toolStripMenuItem10
            // 
            this.toolStripMenuItem10.Name = "toolStripMenuItem10";
            this.toolStripMenuItem10.Size = new System.Drawing.Size(116, 22);
            this.toolStripMenuItem10.Text = " ";
            this.toolStripMenuItem10.Click += new System.EventHandler(this.formatItem_Click);
            // 
            // toolStripMenuItem7
            // 
            this.toolStripMenuItem7.Name = "toolStripMenuItem7";
            this.toolStripMenuItem7.Size = new System.Drawing.Size(116, 22);
            this.toolStripMenuItem7.Text = "0";
            this.toolStripMenuItem7.Click += new System.EventHandler(this.formatItem_Click);
            // 
            // toolStripMenuItem8
            // 
            this.toolStripMenuItem8.Name = "toolStripMenuItem8";
            this.toolStripMenuItem8.Size = new System.Drawing.Size(116, 22);
            this.toolStripMenuItem8.Text = "00";
            this.toolStripMenuItem8.Click += new System.EventHandler(this.formatItem_Click);
            // 
            // toolStripMenuItem9
            // 
            this.toolStripMenuItem9.Name = "toolStripMenuItem9";
            this.toolStripMenuItem9.Size = new System.Drawing.Size(116, 22);
            this.toolStripMenuItem9.Text = "000";
            this.toolStripMenuItem9.Click += new System.EventHandler(this.formatItem_Click);
            // 
            // toolStripMenuItem3
            // 
            this.toolStripMenuItem3.Name = "toolStripMenuItem3";
            this.toolStripMenuItem3.Size = new System.Drawing.Size(113, 6);
            // 
            // отменаToolStripMenuItem
            // 
            this.отменаToolStripMenuItem.Name = "отменаToolStripMenuItem";
            this.отменаToolStripMenuItem.Size = new System.Drawing.Size(116, 22);
            this.отменаToolStripMenuItem.Text = "Отмена";
            // 
            // typeMenu
            // 
            this.typeMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItem11,
            this.toolStripMenuItem12,
            this.toolStripMenuItem13,
            this.toolStripMenuItem14,
            this.toolStripMenuItem15,
            this.toolStripMenuItem16,
            this.toolStripMenuItem17,
            this.toolStripMenuItem18,
            this.int64ToolStripMenuItem,
            this.decimalToolStripMenuItem,
            this.singleToolStripMenuItem,
            this.floatToolStripMenuItem,
            this.stringToolStripMenuItem,
            this.dateTimeToolStripMenuItem,
            this.toolStripMenuItem19,
            this.отменаToolStripMenuItem1});
            this.typeMenu.Name = "uomsMenu";
            this.typeMenu.Size = new System.Drawing.Size(126, 340);
            // 
            // toolStripMenuItem11
            // 
            this.toolStripMenuItem11.Name = "toolStripMenuItem11";
            this.toolStripMenuItem11.Size = new System.Drawing.Size(125, 22);
            this.toolStripMenuItem11.Tag = "0";
            this.toolStripMenuItem11.Text = "Boolean";
            this.toolStripMenuItem11.Click += new System.EventHandler(this.type_Click);
            // 
            // toolStripMenuItem12
            // 
            this.toolStripMenuItem12.Name = "toolStripMenuItem12";
            this.toolStripMenuItem12.Size = new System.Drawing.Size(125, 22);
            this.toolStripMenuItem12.Tag = "1";
            this.toolStripMenuItem12.Text = "Byte";
            this.toolStripMenuItem12.Click += new System.EventHandler(this.type_Click);
            // 
            // toolStripMenuItem13
            // 
            this.toolStripMenuItem13.Name = "toolStripMenuItem13";
            this.toolStripMenuItem13.Size = new System.Drawing.Size(125, 22);
            this.toolStripMenuItem13.Tag = "2";
            this.toolStripMenuItem13.Text = "SByte";
            this.toolStripMenuItem13.Click += new System.EventHandler(this.type_Click);
            // 
            // toolStripMenuItem14
            // 
            this.toolStripMenuItem14.Name = "toolStripMenuItem14";
            this.toolStripMenuItem14.Size = new System.Drawing.Size(125, 22);
            this.toolStripMenuItem14.Tag = "3";
            this.toolStripMenuItem14.Text = "UInt16";
            this.toolStripMenuItem14.Click += new System.EventHandler(this.type_Click);
            // 
            // toolStripMenuItem15
            // 
            this.toolStripMenuItem15.Name = "toolStripMenuItem15";
            this.toolStripMenuItem15.Size = new System.Drawing.Size(125, 22);
            this.toolStripMenuItem15.Tag = "4";
            this.toolStripMenuItem15.Text = "UInt32";
            this.toolStripMenuItem15.Click += new System.EventHandler(this.type_Click);
            // 
            // toolStripMenuItem16
            // 
            this.toolStripMenuItem16.Name = "toolStripMenuItem16";
            this.toolStripMenuItem16.Size = new System.Drawing.Size(125, 22);
            this.toolStripMenuItem16.Tag = "5";
            this.toolStripMenuItem16.Text = "UInt64";
            this.toolStripMenuItem16.Click += new System.EventHandler(this.type_Click);
            // 
            // toolStripMenuItem17
            // 
            this.toolStripMenuItem17.Name = "toolStripMenuItem17";
            this.toolStripMenuItem17.Size = new System.Drawing.Size(125, 22);
            this.toolStripMenuItem17.Tag = "6";
            this.toolStripMenuItem17.Text = "Int16";
            this.toolStripMenuItem17.Click += new System.EventHandler(this.type_Click);
            // 
            // toolStripMenuItem18
            // 
            this.toolStripMenuItem18.Name = "toolStripMenuItem18";
            this.toolStripMenuItem18.Size = new System.Drawing.Size(125, 22);
            this.toolStripMenuItem18.Tag = "7";
            this.toolStripMenuItem18.Text = "Int32";
            this.toolStripMenuItem18.Click += new System.EventHandler(this.type_Click);
            // 
            // int64ToolStripMenuItem
            // 
            this.int64ToolStripMenuItem.Name = "int64ToolStripMenuItem";
            this.int64ToolStripMenuItem.Size = new System.Drawing.Size(125, 22);
            this.int64ToolStripMenuItem.Tag = "8";
            this.int64ToolStripMenuItem.Text = "Int64";
            this.int64ToolStripMenuItem.Click += new System.EventHandler(this.type_Click);
            // 
            // decimalToolStripMenuItem
            // 
            this.decimalToolStripMenuItem.Name = "decimalToolStripMenuItem";
            this.decimalToolStripMenuItem.Size = new System.Drawing.Size(125, 22);
            this.decimalToolStripMenuItem.Tag = "9";
            this.decimalToolStripMenuItem.Text = "Decimal";
            this.decimalToolStripMenuItem.Click += new System.EventHandler(this.type_Click);
            // 
            // singleToolStripMenuItem
            // 
            this.singleToolStripMenuItem.Name = "singleToolStripMenuItem";
            this.singleToolStripMenuItem.Size = new System.Drawing.Size(125, 22);
            this.singleToolStripMenuItem.Tag = "10";
            this.singleToolStripMenuItem.Text = "Single";
            this.singleToolStripMenuItem.Click += new System.EventHandler(this.type_Click);
            // 
            // floatToolStripMenuItem
            // 
            this.floatToolStripMenuItem.Name = "floatToolStripMenuItem";
            this.floatToolStripMenuItem.Size = new System.Drawing.Size(125, 22);
            this.floatToolStripMenuItem.Tag = "11";
            this.floatToolStripMenuItem.Text = "Double";
            this.floatToolStripMenuItem.Click += new System.EventHandler(this.type_Click);
            // 
            // stringToolStripMenuItem
            // 
            this.stringToolStripMenuItem.Name = "stringToolStripMenuItem";
            this.stringToolStripMenuItem.Size = new System.Drawing.Size(125, 22);
            this.stringToolStripMenuItem.Tag = "12";
            this.stringToolStripMenuItem.Text = "String";
            this.stringToolStripMenuItem.Click += new System.EventHandler(this.type_Click);
            // 
            // dateTimeToolStripMenuItem
            // 
            this.dateTimeToolStripMenuItem.Name = "dateTimeToolStripMenuItem";
            this.dateTimeToolStripMenuItem.Size = new System.Drawing.Size(125, 22);
            this.dateTimeToolStripMenuItem.Tag = "13";
            this.dateTimeToolStripMenuItem.Text = "DateTime";
            this.dateTimeToolStripMenuItem.Click += new System.EventHandler(this.type_Click);
            // 
            // toolStripMenuItem19
            // 
            this.toolStripMenuItem19.Name = "toolStripMenuItem19";
            this.toolStripMenuItem19.Size = new System.Drawing.Size(122, 6);
            // 
            // отменаToolStripMenuItem1
            // 
            this.отменаToolStripMenuItem1.Name = "отменаToolStripMenuItem1";
            this.отменаToolStripMenuItem1.Size = new System.Drawing.Size(125, 22);
            this.отменаToolStripMenuItem1.Text = "Отмена";
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.closeButton);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel2.Location = new System.Drawing.Point(0, 704);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(1010, 36);
            this.panel2.TabIndex = 9;
            // 
            // closeButton
            // 
            this.closeButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.closeButton.Location = new System.Drawing.Point(923, 6);
            this.closeButton.Name = "closeButton";
            this.closeButton.Size = new System.Drawing.Size(75, 23);
            this.closeButton.TabIndex = 1;
            this.closeButton.Text = "Закрыть";
            this.closeButton.UseVisualStyleBackColor = true;
            this.closeButton.Click += new System.EventHandler(this.closeButton_Click);
            // 
            // PointsConfigForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1010, 762);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.toolStrip1);
            this.Controls.Add(this.statusStrip1);
            this.Name = "PointsConfigForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "Точки измерения";
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.formatMenu.ResumeLayout(false);
            this.typeMenu.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}

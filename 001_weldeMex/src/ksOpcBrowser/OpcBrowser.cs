/*
 * Lists the OPC servers on a host and loads each server's branches and items into a tree the first
 * time the server is expanded. A grid beside the tree shows the item values. A node's image index
 * also records its kind: 7 is a server, 6 is a folder and anything lower is an item coloured by
 * value type, which is all IsOpcServer, IsFolder and IsItem test. Server nodes carry their
 * ksOpcServer in Data and item nodes their OpcItem. The state icon switches monitoring of a server
 * on and off, data changes repaint the grid, and refreshing or closing the form disconnects the
 * top-level servers.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using weldeMex.KS;
using weldeMex.Opc;

namespace weldeMex.ksOpcBrowser
{
    /// <summary> Обозреватель OPC серверов и объектов</summary>
    public partial class OpcBrowser : Form
    {
        private ksTree _tree;
        private ksGrid _grid;
        private TreeDragger _dragger;

        public OpcBrowser()
        {
            InitializeComponent();
            Init();
            GetOPCServers("127.0.0.1", null);
        }

        public OpcBrowser( string host)
        {
            InitializeComponent();
            Init();
            GetOPCServers(host, null);
        }

        private void Init()
        {
            ksContainer container = new ksContainer();
            container.Parent = panel1;
            container.Dock = DockStyle.Fill;
            container.SplitterDistance = 300;
            container.CaptionHeight = 24;
            container.BottomColor = container.TopColor = Color.FromKnownColor(KnownColor.Control);

            _tree = container.Tree;
            InitTree();               

            _grid = container.AddGrid(100, 100);
            InitGrid();
        }

        private void InitTree()
        {
            // imageList1 keys: 0–5 item colours, 6 folder.png, 7 OpcServer.png. imageList2 holds
            // the state icons, unchecked at 0 and checked at 1, which show whether a server is
            // monitored.
            _tree.DefaultStyle.Images = imageList1;
            _tree.DefaultStyle.StateImages = imageList2;

            _tree.RowClickFocus = true;
            _tree.PreExpand += new NodePreExpandEventHandler(tree_PreExpand);
            _tree.StateIconClick += new NodeMouseEventHandler(tree_StateIconClick);
            _tree.PlusMinusDraw += delegate(object sender, NodePlusMinusDrawEventArgs e)
            { 
                e.Graphics.DrawImage(e.Node.Expanded? KS.Images.minus : KS.Images.plus, e.PlusMinusRect.Location);
            };
            _dragger = new TreeDragger(_tree);
        }

        private void InitGrid()
        {
            // The first argument is the column ID that GetStr switches on: 1 type, 2 value, 3
            // quality, 4 time.
            _grid.AddColumn(1, 50, "Тип", ContentAlignment.TopLeft, null);
            _grid.AddColumn(2, 70, "Значение", ContentAlignment.TopLeft, null);
            _grid.AddColumn(3, 55, "Качество", ContentAlignment.TopLeft, null);
            _grid.AddColumn(4, 50, "Время", ContentAlignment.TopLeft, null);
            _grid.AllowColumnSize = true;
            _grid.CellPaint += new CellPaintEventHandler(grid_CellPaint);
        }

        /// <summary>
        /// Формирует список OPC серверов, сконфигурированыых на компьютере.
        /// </summary>
        /// <param name="machineName">Имя (IP-адрес) компьютера</param>
        private void GetOPCServers(string machineName, ksNode root)
        {
            ThreadForm threadForm = new ThreadForm(machineName);
            try
            {
                // Nodes are added only when the ThreadForm returns OK with a server list, and the
                // form is disposed in every case.
                if (threadForm.GetOpcServers() == DialogResult.OK && threadForm._servers != null)
                {
                    this._tree.BeginUpdate();
                    foreach (ksOpcServer server in threadForm._servers)
                    {
                        ksNode node = this._tree.Add(root, 0, server.ProgID, 7);
                        // HasChildren shows an expand box before any children exist, which lets
                        // tree_PreExpand load them on demand.
                        node.HasChildren = true;
                        node.RowSelect = false;
                        node.Data = server;
                    }
                    this._tree.EndUpdate();
                }
            }
            finally
            {
                threadForm.Dispose();
            }
        }

        /// <summary> 
        /// После запроса на дополнительный список объекта
        /// подгружает дерево объютов и тэгов
        /// </summary>
        private void tree_PreExpand(object sender, NodePreExpandEventArgs e)
        {
            // Items load only on an expansion that finds the server without children; after that,
            // expansions reuse the built nodes.
            if (IsOpcServer(e.Node) && e.Node.Children.Count == 0)
            {
                GetItems(e.Node);
            }
        }

        /// <summary>
        /// Подключается к серверу, читает его объекты и строит по ним дерево
        /// </summary>
        private void GetItems(ksNode serverNode)
        {
            ksOpcServer srv = (ksOpcServer)serverNode.Data;
            try
            {
                _tree.BeginUpdate();
                serverNode.State = 0;
                try
                {
                    // The steps run in this order: connect, browse, create the items, then read
                    // them synchronously. The synchronous read supplies the values that choose the
                    // icons and fill the grid.
                    srv.Connect();
                    srv.Browse();
                    srv.CreateItems(srv.Items, srv.UpdateRate);
                    srv.ReadItemsSync();
                }
                catch (Exception ex)
                {
                    // A failure is only reported; the nodes are still built from whatever
                    // srv.Branch holds.
                    MessageBox.Show(ex.Message);
                }
                ItemsToNodes(srv.Branch, serverNode);
                SetItemsImageIndex(serverNode);
                _grid.Invalidate();
            }
            finally
            {
                _tree.EndUpdate();
            }
        }

        /// <summary> Переносит ветви и объекты сервера в узлы дерева </summary>
        private void ItemsToNodes(Branch branch, ksNode node)
        {
            // Nested Branch objects become folder nodes (icon 6, no Data) and are filled
            // recursively. Any other child is cast to OpcItem and shows icon 2 until
            // SetItemsImageIndex picks its icon.
            foreach (object child in branch)
            {
                Branch childBranch = child as Branch;
                if (childBranch != null)
                {
                    ksNode folderNode = _tree.Add(node, 0, childBranch.name, 6);
                    folderNode.RowSelect = false;
                    ItemsToNodes(childBranch, folderNode);
                }
                else
                {
                    ksNode itemNode = _tree.Add(node, 0, ((OpcItem)child).name, 2);
                    itemNode.RowSelect = false;
                    itemNode.Data = child;
                }
            }
        }

        /// <summary> Назначает значки объектам по типу их значения </summary>
        private void SetItemsImageIndex(ksNode node)
        {
            // Visits the nodes from node.Next up to node.NextSibling. For the last server,
            // NextSibling is null, so the walk ends when Next runs out.
            for (ksNode current = node.Next; current != node.NextSibling; current = current.Next)
            {
                if (!IsItem(current)) continue;

                object value = ((OpcItem)current.Data).value;
                if (value == null)
                {
                    current.ImageIndex = 5;
                    continue;
                }
                // Icons are chosen by the short type name: Int32 gives 0, Double 1, Boolean 2,
                // String 3 and DateTime 4. A null value gives 5, and other types keep 2. All of
                // these stay below 6, so IsItem still holds.
                switch (value.GetType().Name)
                {
                    case "Boolean":
                        current.ImageIndex = 2;
                        break;
                    case "String":
                        current.ImageIndex = 3;
                        break;
                    case "Single":
                    case "Double":
                        current.ImageIndex = 1;
                        break;
                    case "DateTime":
                        current.ImageIndex = 4;
                        break;
                    case "Byte":
                    case "SByte":
                    case "UInt16":
                    case "UInt32":
                    case "UInt64":
                    case "Int16":
                    case "Int32":
                    case "Int64":
                        current.ImageIndex = 0;
                        break;
                }
            }
        }

        private void tree_StateIconClick(object sender, NodeMouseEventArgs e)
        {
            ksOpcServer srv = (ksOpcServer)e.Node.Data;
            // State 0 means not monitored. The handlers are attached, the server is connected and
            // its items created if needed, and the node shows state 1 only after StartMonitor
            // succeeds.
            if (e.Node.State == 0)
            {
                try
                {
                    srv.ShutdownRequested += new ShutdownRequestEventHandler(server_ShutdownRequested);
                    srv.DataChange += new DataChangeEventHandler(group_DataChanged);
                    
                    if (!srv.IsConnected)
                    {
                        srv.Connect();
                        srv.CreateItems(srv.Items, srv.UpdateRate);
                    }

                    srv.StartMonitor(e.Node.Index);
                    e.Node.State = 1;
                }
                catch
                {
                    // On failure the handlers are detached and the connection is closed, leaving
                    // the node at state 0. Removing a new delegate works because delegates with
                    // the same target and method compare equal.
                    srv.ShutdownRequested -= new ShutdownRequestEventHandler(server_ShutdownRequested);
                    srv.DataChange -= new DataChangeEventHandler(group_DataChanged);
                    if ( srv.IsConnected ) srv.Disconnect();
                }
            }
            else
            {
                e.Node.State = 0;

                srv.ShutdownRequested -= new ShutdownRequestEventHandler(server_ShutdownRequested);
                srv.DataChange -= new DataChangeEventHandler(group_DataChanged);
                try
                {
                    // If stopping fails, the server is disconnected instead.
                    srv.StopMonitor();
                }
                catch
                {
                    srv.Disconnect();
                }
            }
        }
        private void group_DataChanged(object sender, DataChangeEventArgs e)
        {
            // Repainting makes grid_CellPaint read the current values through GetStr.
            _grid.Invalidate();
        }

        private void server_ShutdownRequested(object sender, ShutdownRequestEventArgs e)
        {
            foreach (ksNode node in _tree.Nodes)
            {
                // Matches the server that raised the event by reference and stops only the first
                // matching node.
                if (IsOpcServer(node) && node.Data != null && node.Data == sender)
                {
                    StopMonitor(node);
                    break;
                }
            }
        }

        private void StopMonitor( ksNode node )
        {
            try
            {
                ((ksOpcServer)node.Data).StopMonitor(); 
            }
            catch
            {
            }
            // The node is shown as unmonitored even if StopMonitor threw, because its exceptions
            // are swallowed.
            node.State = 0;
        }

        private void grid_CellPaint(object sender, CellPaintEventArgs e)
        {
            string str = GetStr(e.Node, e.Column);
            if (str != null)
            {
                // Values are right-aligned, and white text marks the cell whose row and column
                // both have focus.
                _grid.DrawString(str, e.Rect, ContentAlignment.MiddleRight, 
                    true, this.Font, 
                    e.Node.Focused && e.Column.Focused ? Brushes.White : Brushes.Black, 
                    e.Graphics);
            }
        }

        private void OPCBrowser_FormClosing(object sender, FormClosingEventArgs e)
        {
            Disconnect();
        }

        private void Disconnect()
        {
            foreach (ksNode node in _tree.Nodes)
            {
                if (IsOpcServer(node) && node.Data != null)
                {
                    ksOpcServer srv = (ksOpcServer)node.Data;
                    // Checked servers have monitoring stopped first; then every server node's
                    // connection is closed.
                    if (node.State == 1)
                    {
                        StopMonitor(node);
                    }
                    srv.Disconnect();
                }
            }
        }

        private string GetStr(ksNode node, GridColumn column)
        {
            if (IsItem(node))
            {
                OpcItem item = (OpcItem)node.Data;
                // Items without a value show empty cells in all four columns, quality and time
                // included.
                if (item.value != null)
                {
                    switch (column.ID)
                    {
                        case 1:
                            string propertyType = item.value.GetType().ToString();
                            // Drops the seven-character "System." prefix, so "System.Double" gives
                            // "Double".
                            return propertyType.Substring(7);
                        case 2:
                            return item.value.ToString();
                        case 3:
                            return item.quality.ToString();
                        case 4:
                            return item.time.ToLongTimeString();
                    }
                }
            }
            return null;
        } 

        /// <summary>
        /// Обновляет дерево OPC серверов
        /// </summary>
        private void refreshButton_Click(object sender, EventArgs e)
        {
            _tree.BeginUpdate();
            // Connections are closed while the old server nodes still exist, because Disconnect
            // finds the servers through them; the list is then rebuilt for the host typed in
            // compNameEdit.
            Disconnect();
            _tree.Nodes.Clear();
            GetOPCServers(compNameEdit.Text, null);
            _tree.EndUpdate();
        }

        /// <summary> Узел соответствует серверу </summary>
        public bool IsOpcServer(ksNode node)
        {
            return node != null && node.ImageIndex == 7;
        }
        /// <summary>Узел соответствует ветви-папке</summary>
        public bool IsFolder(ksNode node)
        {
            return node != null && node.ImageIndex == 6;
        }
        /// <summary>Узел соответствует объекту</summary>
        public bool IsItem(ksNode node)
        {
            // Any index below 6 counts as an item, so item icons must stay in the range 0–5.
            return node != null && node.ImageIndex < 6;
        }

        public ksTree Tree
        {
            get { return _tree; }
        }
        public ksGrid Grid
        {
            get { return _grid; }
        }
        public ksNode DraggedNode
        {
            get { return _dragger.DraggedNode; }
        }
    }
}

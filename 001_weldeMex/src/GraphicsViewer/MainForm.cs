/*
 * Builds a chart viewer window from one binary configuration stream. Each archive becomes an
 * ArchiveUnit with its own tab and channel tree on the left. On the right, tabControl2 holds a
 * list-toggle tab first, the graph pages in the middle and an adding tab last. Ticking a tree node
 * adds that channel to the current graph page, and tree ticks are rebuilt from a page's channel
 * list whenever the page is switched or its channels change. BeginDataLoad and EndDataLoad lock
 * the trees and page toolbar while data loads, and page switches are refused during that time.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using weldeMex.KS;

namespace weldeMex.GraphicsViewer
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Viewer settings, read first from the stream. Its Arhives count sets how many archive
        /// units and tree tabs are built, and its name becomes the window caption and the log
        /// prefix.
        /// </summary>
        internal GraphicsViewerData _config;

        /// <summary>
        /// Holds one unit per archive, in the same order as the pages of tabControl1, so
        /// currentTree indexes both.
        /// </summary>
        internal ArchiveUnit[] _units;
        /// <summary>
        /// Holds one panel per graph tab. The panel for tab index i sits at i - 1, because tab 0 of
        /// tabControl2 is the list toggle and the last tab adds a page.
        /// </summary>
        internal List<GraphicsPanel> _graphics;
        /// <summary>
        /// Counts BeginDataLoad calls not yet matched by EndDataLoad.
        /// </summary>
        int dataLoad = 0;
        int currentTree = 0;
        int currentPage = 0;

        public MainForm(BinaryReader reader)
        {
            InitializeComponent();
            // Disposing the form disposes each archive unit. This needs _units to be set, which
            // the constructor guarantees by rethrowing when the config could not be read.
            this.Disposed += new EventHandler(delegate(object sender, EventArgs e)
            {
                addLog(String.Format("{0}: Ликвидация формы ...", _config.name));
                foreach (ArchiveUnit unit in _units)
                {
                    unit.Dispose();
                }

                addLog(String.Format("{0}: Ликвидация формы OK.", _config.name));
            });

            tabControl2.SelectedIndex = 1;

            _graphics = new List<GraphicsPanel>();
            _graphics.Add(new GraphicsPanel(tabPage3, this));
            bool configRead = false;
            try
            {
                readConfig(reader);
                configRead = true;
                readFaultRepair();
                tabControl2.TabPages[0].BackColor = Color.White;
            
            }
            catch (Exception ex)
            {
                addLog(String.Format("{0}: Ошибка при создании формы: {1}", Text, ex.Message));
                // An unread config leaves null units behind; the fault-repair history is optional.
                if (!configRead)
                    throw;
            }
        }

        public void BeginDataLoad()
        {
            // Calls nest. After two BeginDataLoad calls the count is 2; the first EndDataLoad
            // drops it to 1 and keeps the controls disabled, and only the second re-enables them.
            dataLoad++;

            tabControl1.Enabled = false;
            ActivePage.toolStrip.Enabled = false;
        }

        public void EndDataLoad()
        {
            if (--dataLoad == 0)
            {
                tabControl1.Enabled = true;
                ActivePage.toolStrip.Enabled = true;
            }

            // Unlike the enable step, clearing the loading flag and repainting happen on every
            // call, even while outer loads are pending. This is the flag tabControl2_Selecting
            // checks to block page switches.
            ActivePage._isLoading = false;
            ActivePage.Invalidate();   
        }

        private void readConfig(BinaryReader reader)
        {
            // The stream holds, in order, a skipped string and the viewer data, then for each
            // archive its ArchivatorData, a top-level node count and the nodes. Reads must keep
            // this order.
            reader.ReadString();
            _config = ((GraphicsViewerData)NodeData.Read(reader));

            Text = _config.name;
            _units = new ArchiveUnit[_config.Arhives.Count];

            // The archive count comes from the viewer data already read, not from a count in the
            // stream.
            for (int i = 0; i < _config.Arhives.Count; i++)
            {
                ArchiveUnit unit = new ArchiveUnit(this);
                _units[i] = unit;

                unit.config = (ArchivatorData)ArchivatorData.Read(reader);
                unit.page = new TabPage(unit.config.name);
                tabControl1.TabPages.Add(unit.page);

                unit.tree = new PointsTree();
                // EndUpdate sits in finally so a failed read still closes the tree's update block
                // before the exception reaches the constructor.
                unit.tree.BeginUpdate();
                
                try
                {
                    unit.tree.Parent = unit.page;
                    unit.tree.Dock = DockStyle.Fill;
                    unit.tree.DrawHorzLines = false;
                    unit.tree.DefaultStyle.Images = Images.ImageList;
                    unit.tree.DefaultStyle.StateImages = imageList1;
                    unit.tree.AllowSelection = true;
                    unit.tree.UnselectOnCollapse = true;
                    unit.tree.UseTextRenderer = true;
                    unit.tree.StateIconClick += new NodeMouseEventHandler(tree_StateIconClick);
                    unit.tree.PreSelect += new NodeCancelEventHandler(tree_PreSelect);
                    unit.tree.MouseDown +=new MouseEventHandler(tree_MouseDown);
                    
                    int count = reader.ReadInt32();

                    while (count-- > 0)
                    {
                        addNode(unit.tree, null, reader);
                    }
                }
                finally
                {
                    unit.tree.EndUpdate();
                }
            }
        }

        /// <summary>
        /// Reads one node and its subtree depth first. Each node starts with a text and an int,
        /// both passed to tree.Add. A tag then has its ItemData and ArchiveInfo and no child count,
        /// so tags are always leaves. Other nodes have a device byte if they are logic devices,
        /// then a child count followed by that many child nodes.
        /// </summary>
        void addNode(ksTree tree, ksNode parent, BinaryReader reader)
        {
            ksNode node = tree.Add(parent, 0, reader.ReadString(), reader.ReadInt32());

            if (weldeMexTree.IsTag(node))
            {
                ItemData data = (ItemData)ItemData.Read(reader);
                data.device = (byte)node.Root.ID;
                node.Data = data;
                ArchiveInfo archInfo = ArchiveInfo.Read(reader);
                // An empty table name falls back to a name derived from the device and channel id.
                if (archInfo.table == "")
                {
                    archInfo.table = ArchiveInfo.getTableDefaultName(data.device, data.id);
                }
                data.arhivInfo.Add(archInfo);
                // The tag node's ID becomes the channel id, and state 0 shows it unticked.
                node.ID = data.id;
                node.State = 0;
                return;
            }
            else if (weldeMexTree.IsLogicDevice(node))
            {
                node.ID = reader.ReadByte();
            }

            int c = reader.ReadInt32();
            while (c-- > 0)
            {
                addNode(tree, node, reader);
            }
        }

        /// <summary>
        /// Upper limit on channels per graph page, and on nodes selected at once in a tree.
        /// </summary>
        const int MAX_CHANNELS_COUNT = 16;

        /// <summary>
        /// currentPage follows tabControl2, with the toggle tab mapped to page 0.
        /// </summary>
        public GraphicsPanel ActivePage
        {
            get { return _graphics[currentPage]; }
        } 
        public ArchiveUnit ActiveUnit
        {
            get { return _units[currentTree]; }
        } 

        /// <summary>
        /// The new page goes just before the adding tab. With tabs [toggle, page, add] the count is
        /// 3, so the page is inserted at 2 and its panel becomes _graphics[1]. Ticks are cleared
        /// because the page starts empty, and every delete button is shown because at least two
        /// pages now exist.
        /// </summary>
        private void addTab(string caption)
        {
            int index = tabControl2.TabPages.Count - 1;

            tabControl2.TabPages.Insert(index, caption);

            TabPage newTab = tabControl2.TabPages[index];
            _graphics.Add(new GraphicsPanel(newTab, this));
            newTab.BackColor = Color.White;
            clearCheckBoxes();

            for (int i = 0; i < _graphics.Count; i++)
            {
                _graphics[i].deleteTabButton.Visible = true;
            }

            tabControl2.SelectedIndex = index;
        }

        internal void removeTab(GraphicsPanel panel)
        {
            // A panel's list index plus one is its tab index.
            int remIndex = _graphics.IndexOf(panel);
            panel.Dispose();
            _graphics.RemoveAt(remIndex);
            // Selecting is unhooked so that the programmatic jump to tab 0 does not run the toggle
            // branch of tabControl2_Selecting and collapse the channel list.
            tabControl2.Selecting -= new TabControlCancelEventHandler(tabControl2_Selecting);
            tabControl2.TabPages.RemoveAt(remIndex + 1);
            // .NET lands on the toggle tab, Mono keeps the position without SelectedIndexChanged. The
            // toggle tab would leave no graph page shown, so selection moves through it to the first
            // graph page, which sets currentPage and shows the page on both.
            tabControl2.SelectedIndex = 0;
            tabControl2.SelectedIndex = 1;
            tabControl2.Selecting += new TabControlCancelEventHandler(tabControl2_Selecting);

            // Delete buttons are hidden when only one page remains, so the last page cannot be
            // closed from its panel.
            bool f = _graphics.Count > 1;

            foreach (GraphicsPanel t in _graphics)
            {
                t.deleteTabButton.Visible = f;
            }
            // Selecting was unhooked above, so the ticks are synced to the page now shown here.
            setCheckBoxes(ActivePage._grafs);
        }

        private void tabControl2_Selecting(object sender, TabControlCancelEventArgs e)
        {
            // While the active page is loading, every tab change is cancelled.
            if (ActivePage._isLoading == true)
            {
                e.Cancel = true;
                return;
            }

            if (e.TabPageIndex == 0)
            {
                // expanded holds whether the list was collapsed before the click. When the list
                // becomes visible, image 3 and the first tooltip are shown; when it is hidden,
                // image 4 and the second tooltip are shown.
                bool expanded = splitContainer1.Panel1Collapsed;
                splitContainer1.Panel1Collapsed = !expanded;

                TabPage tab0 = tabControl2.TabPages[0];
                tab0.ImageIndex = expanded ? 3 : 4;
                tab0.ToolTipText = expanded ? "Скрыть список каналов" : "Показать список каналов";
                // Cancelling keeps the toggle tab from ever becoming the selected page.
                e.Cancel = true;
            }
            else if (e.TabPageIndex == tabControl2.TabCount - 1)
            {
                addTab("");
            }
            else
            {
                // Ticks are set to match the page about to be shown, before the selection actually
                // changes.
                List<Graf> list = _graphics[e.TabPageIndex - 1]._grafs;
                setCheckBoxes(list);
            }
        }

        internal void clearCheckBoxes()
        {
            foreach (ArchiveUnit unit in _units)
            {
                clearCheckBoxes(unit.tree);
            }
        }

        internal void setCheckBoxes(List<Graf> channels)
        {
            foreach (ArchiveUnit unit in _units)
            {
                setCheckBoxes(unit.tree, channels);
            }
        }

        /// <summary>
        /// Only state 1 is reset; nodes in any other state keep it. The walk follows the tree's
        /// First/Next chain.
        /// </summary>
        private void clearCheckBoxes(ksTree tree)
        {
            tree.BeginUpdate();
            for (ksNode node = tree.Nodes.First; node != null; node = node.Next)
                if (node.State == 1)
                    node.State = 0;

            tree.EndUpdate();
        }

        /// <summary>
        /// For each channel, finds the top-level logic device whose ID equals the channel's device.
        /// It then walks that device's subtree backwards from its last descendant, stopping before
        /// the device node, and ticks the node that is the same object as the channel's node.
        /// Clearing first leaves removed channels unticked, and the cost grows with channels times
        /// nodes.
        /// </summary>
        private void setCheckBoxes(ksTree tree, List<Graf> list)
        {
            tree.BeginUpdate();
            clearCheckBoxes(tree);

            foreach (Graf gr in list)
            {
                foreach (ksNode d in tree.Nodes)
                {
                    if (weldeMexTree.IsLogicDevice(d) && d.ID == gr._item.device)
                    {
                        for (ksNode n = d.LastDescendant; n != d; n = n.Prev)
                        {
                            if (gr._node == n)
                            {
                                n.State = 1;
                                break;
                            }
                        }
                        break;
                    }
                }
            }
            tree.EndUpdate();
        }

        /// <summary>
        /// Clicking the state icon of a selected node acts on the whole selection, otherwise on
        /// that node alone. Example: a page with 14 channels and 3 selected nodes gives 14 + 3 = 17
        /// &gt; 16, so a message is shown and nothing is added.
        /// </summary>
        private void tree_StateIconClick(object sender, NodeMouseEventArgs e)
        {
            GraphicsPanel graphpan = _graphics[tabControl2.SelectedIndex - 1];
            
            ActiveUnit.tree.BeginUpdate();
            e.Node.Focused = true;

            switch (e.Node.State)
            {
                case 0: //добавить каналы
                    int cnt = 1;
                    if (e.Node.Selected) 
                        cnt = e.Node.Tree.Selected.Count;
                    if (graphpan._grafs.Count + cnt > MAX_CHANNELS_COUNT)
                        MessageBox.Show(String.Format("Ограничение не больше {0} каналов", MAX_CHANNELS_COUNT));

                    else if (e.Node.Selected)
                        graphpan.addChannels(e.Node.Tree.Selected);
                    else
                        graphpan.addChannel(e.Node);
                    break;
                case 1: //удалить
                    if (e.Node.Selected)
                        foreach (ksNode s in e.Node.Tree.Selected)
                            graphpan.removeChannel(s);
                    else 
                        graphpan.removeChannel(e.Node);
                    break;
                default: break;
            }
            // Ticks are rebuilt from the page's channel list, so they show what the panel actually
            // holds rather than the clicked state.
            setCheckBoxes(graphpan._grafs);
            ActiveUnit.tree.EndUpdate();
        }

        private void tree_PreSelect(object sender, NodeCancelEventArgs e)
        {
            // Only tag nodes can be selected, and only while fewer than MAX_CHANNELS_COUNT nodes
            // are selected.
            e.Cancel = !(weldeMexTree.IsTag(e.Node) && e.Node.Tree.Selected.Count < MAX_CHANNELS_COUNT);
        }

        private void tree_MouseDown(object sender, MouseEventArgs e)
        {
            ksTree t = (ksTree)sender;
            // The node is found by vertical position alone.
            ksNode n = t.GetNodeAt(e.Y);
            if (e.Button == System.Windows.Forms.MouseButtons.Right)
            {
                ItemData data = n != null ? n.Data as ItemData : null;
                if (data != null)
                {
                    // Listing values needs the channel to be on the current page, which state 1
                    // marks.
                    listMenuItem.Enabled = (n.State == 1);
                    propertiesMenu.Show(t.PointToScreen(e.Location));
                }
            }
        }

        internal void openAll_Click(object sender, EventArgs e)
        {
        }
        

        private void channelPropertiesItem_Click(object sender, EventArgs e)
        {
            // Acts on the focused node of the tree on the current archive tab.
            new PropertiesForm(ActiveUnit.tree.FocusedNode).ShowDialog();
        }

        private void listMenuItem_Click(object sender, EventArgs e)
        {
            ksNode node = ActiveUnit.tree.FocusedNode;
            // Every channel on the active page that was drawn from the focused node gets its own
            // value list.
            foreach (Graf g in ActivePage._grafs)
            {
                if (g._node == node)
                {
                    ActivePage.showValuesList(g);
                }
            }
        }
        private void tabControl1_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Page order in tabControl1 matches _units, since readConfig adds one page per unit in
            // the same loop.
            currentTree = tabControl1.SelectedIndex;
        }

        private void tabControl2_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Tab 0 is the toggle and is never kept selected, so it maps to page 0 instead of -1.
            currentPage = tabControl2.SelectedIndex - 1;
            if (currentPage == -1) currentPage = 0;
        }

        #region Simple

        internal FaultRepairHistory _faultRepair;
        private void readFaultRepair()
        {
            // Each history entry is attached to the matching node, by device and id, in every
            // archive tree; entries with no matching node are skipped. This runs after readConfig,
            // and a failure here is logged without failing the form.
            _faultRepair = new FaultRepairHistory();
            foreach (ItemHistory item in _faultRepair)
            {
                foreach (ArchiveUnit unit in _units)
                {
                    ksNode node = unit.tree.getNode(item.device, item.id, unit.tree.Nodes.First);
                    if (node != null)
                    {
                        ((ItemData)node.Data).faultRepairHistory = item;
                    }
                }
            }
        }

        /// <summary>
        /// Log lines go to the main application form's log.
        /// </summary>
        private void addLog(string s)
        {
            weldeMexForm.Instance.addLogLine(s);
        }

        #endregion
    }
}

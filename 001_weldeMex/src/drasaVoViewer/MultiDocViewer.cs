/*
 * Hosts several documents in one window and shows them either as tab pages or as MDI child frames
 * that are tiled, cascaded or shown as one maximized frame. Each open document owns a slot at the
 * same index in four parallel places: the _documents list, the _forms list, the tab pages, and the
 * View menu entries from DOCUMENTS_BEGINNING on. Every add and every removal must update all four
 * together. Open and InitNewDocument build a document and its slots, Close tears them down, and
 * SetView switches the display according to which View item is checked.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Collections.Generic;

namespace weldeMex.drasaVoViewer
{
  
    public partial class MultiDocViewer : Form
    {
        public MultiDocViewer()
        {
            _documents = new List<Document>();
            _forms = new List<Form>();
            InitializeComponent();
            this.DoubleBuffered = true;

            // Keeps keyboard focus on the selected tab's document. The tab index matches
            // _documents because pages are added in the same order as documents, and -1 means no
            // page is selected.
            tabControl1.SelectedIndexChanged += new EventHandler((sender, e) =>
            {
                int i = tabControl1.SelectedIndex;
                if (i != -1)
                    _documents[i].Focus();
            });
            // Closing the main window closes every remaining document, so PostCloseDocument is
            // raised for each one.
            this.FormClosed += new FormClosedEventHandler((sender, e) => { CloseAll(); });
        }

        /// <summary>
        /// Builds the document through the overridable CreateDocument and then loads the file. If
        /// loading fails, the error message is shown, the half-built document is disposed and
        /// nothing is added. On success the label is the file name without its extension, so
        /// plan.ocv gives plan.
        /// </summary>
        public void Open(string fileName)
        {
            Document doc;
            doc = CreateDocument();
            try
            {
                doc.Open(fileName);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                doc.Dispose();
                return;
            }

            doc.Name = Path.GetFileNameWithoutExtension(fileName);
            InitNewDocument(doc);
        }

        /// <summary>
        /// Frees the document's slot at index i in all four parallel places, then raises
        /// PostCloseDocument and disposes the document. The finally block disposes it even if a
        /// handler throws. When the last document is gone, the document commands are disabled.
        /// </summary>
        public void Close(Document doc)
        {
            int i = _documents.IndexOf(doc);
            _documents.RemoveAt(i);
            // Taken out of its tab page first: Mono's TabControl throws when the removed page holds the focus.
            doc.Parent = null;
            // Disposing the frame and tab page and removing the menu entry at DOCUMENTS_BEGINNING
            // + i keeps the remaining slots aligned with the shortened _documents list.
            _forms[i].Dispose();
            _forms.RemoveAt(i);
            tabControl1.TabPages[i].Dispose();
            viewMenuItem.DropDownItems.RemoveAt(DOCUMENTS_BEGINNING + i);
            if (_documents.Count == 0)
                SetDocumentMenuItemsState(false);

            try
            {
                if (PostCloseDocument != null)
                    PostCloseDocument(this, new DocumentEventArgs(doc));
            }
            finally
            {

                doc.Dispose();
            }
        }

        public void SetStatusText(string text)
        {
            statusLabel.Text = text;
        }

        #region Protected members

        /// <summary>
        /// Factory hook, so subclasses can supply their own Document type; the Open methods create
        /// documents through it.
        /// </summary>
        protected virtual Document CreateDocument()
        {
            return new Document(this);
        }

        /// <summary>
        /// The document is added before PrepareNewDocument runs. That method takes Count - 1 as the
        /// new slot index, and selecting the new tab raises SelectedIndexChanged, which reads
        /// _documents at that index.
        /// </summary>
        protected virtual void InitNewDocument(Document doc)
        {
            _documents.Add(doc);
            PrepareNewDocument(doc);
            if (PostOpenDocument != null)
                PostOpenDocument(this, new DocumentEventArgs(doc));
            SetDocumentMenuItemsState(true);
            doc.Focus();
        }

        /// <summary>
        /// Turns on or off the commands that need an open document. It is called with true on every
        /// open and with false when the last document closes.
        /// </summary>
        protected void SetDocumentMenuItemsState(bool state)
        {
            closeMenuItem.Enabled =
                closeAllMenuItem.Enabled =
                    saveAsMenuItem.Enabled =
                        previewMenuItem.Enabled =
                            printMenuItem.Enabled =
                                state;
        }

        /// <summary>
        /// Removes the check mark from the four layout items and from every document item, so
        /// afterwards only the item SetView checks is marked.
        /// </summary>
        protected void UncheckViewMenuItems()
        {
            tabItem.Checked = tileVerItem.Checked = tileHorzItem.Checked = cascadItem.Checked = false;
            int i;
            for (i = 0; i < _documents.Count; ++i)
                ((ToolStripMenuItem)viewMenuItem.DropDownItems[DOCUMENTS_BEGINNING + i]).Checked = false;
        }

        /// <summary>
        /// Creates the tab page, the MDI frame and the View entry for a document already appended
        /// to _documents. The entry goes to DOCUMENTS_BEGINNING + Count - 1, so the third document
        /// lands at position 7. Its Tag of CHECK tells SetView that it is a per-document item.
        /// </summary>
        protected void PrepareNewDocument(Document doc)
        {
            TabPage tabPage = CreateTabPage(doc);
            Form frame = CreateForm(doc);

            ToolStripMenuItem newViewMenuItem = new ToolStripMenuItem(doc.Name);
            newViewMenuItem.Tag = CHECK;
            viewMenuItem.DropDownItems.Insert(
                DOCUMENTS_BEGINNING + _documents.Count - 1,
                newViewMenuItem
            );

            newViewMenuItem.Click += new EventHandler(viewItem_Click);
            // The document is parented to the container of the current mode. In frame mode the
            // checked layout is reapplied so that it includes the new frame. If no layout item is
            // checked, a document item is checked, so SetView switches to the new document's
            // maximized frame.
            if (tabItem.Checked)
                doc.Parent = tabPage;
            else
            {
                doc.Parent = frame;
                frame.Show();
                if (tileVerItem.Checked)
                    LayoutMdi(MdiLayout.TileVertical);
                else

                    if (tileHorzItem.Checked)
                        LayoutMdi(MdiLayout.TileHorizontal);
                    else
                        if (cascadItem.Checked)
                            LayoutMdi(MdiLayout.Cascade);
                        else
                            SetView(newViewMenuItem);
            }
        }

        #endregion

        #region Private members

        private TabPage CreateTabPage(Document document)
        {
            TabPage tabPage =
                new TabPage(document.Name);
            tabControl1.TabPages.Add(tabPage);
            // Count - 1 is the new document's index because the document was appended before this
            // call.
            tabControl1.SelectedIndex = _documents.Count - 1;
            return tabPage;
        }

        private Form CreateForm(Document document)
        {
            Form frame =
                new Form
                    {
                        Text = document.Name,
                        MdiParent = this,
                        MinimizeBox = false
                    };
            // The frame goes into _forms at the same index as its document.
            _forms.Add(frame);
            // Closing a frame closes its document, except when the MDI parent itself is closing;
            // in that case CloseAll in the FormClosed handler does the teardown.
            frame.FormClosing += new FormClosingEventHandler((sender, e) =>
            {
                if (e.CloseReason != CloseReason.MdiFormClosing)
                    Close(document);
            });
            frame.Enter += new EventHandler((sender, e) => { document.Focus(); });
            return frame;
        }

        private void CloseAll()
        {
            // Walks backwards because Close removes the entry at the current index; going forward
            // would skip documents as later entries shift down.
            for (int i = _documents.Count - 1; i >= 0; --i)
                Close(_documents[i]);
        }

        #region Control handlers

        /// <summary>
        /// Applies the View item the user picked. An already checked document item refits its
        /// document, and an already checked layout item does nothing. Otherwise that item becomes
        /// the only checked one: a document item maximizes its frame, tabItem moves the documents
        /// into tabs, and the other items move them into frames laid out vertically, horizontally
        /// or cascaded.
        /// </summary>
        private void SetView(ToolStripMenuItem menuItem)
        {
            if (menuItem.Checked)
            {
                if ((string)menuItem.Tag == CHECK)
                {
                    int index = GetDocIndexFromMenuItem(menuItem);
                    _documents[index].Fit();
                }
            }
            else
            {
                UncheckViewMenuItems();
                menuItem.Checked = true;
                if ((string)menuItem.Tag == CHECK)
                    SetSingleView(GetDocIndexFromMenuItem(menuItem));
                else
                    if (menuItem == tabItem)
                        SetTabView();
                    else
                    {
                        SetTileView();
                        MdiLayout ml;
                        if (menuItem == tileVerItem)
                            ml = MdiLayout.TileVertical;
                        else
                            if (menuItem == tileHorzItem)
                                ml = MdiLayout.TileHorizontal;
                            else
                                ml = MdiLayout.Cascade;

                        LayoutMdi(ml);
                    }
            }
        }

        private void SetTabView()
        {
            // Each document is reparented to the tab page at the same index.
            for (int i = 0; i < _documents.Count; ++i)
                _documents[i].Parent = tabControl1.TabPages[i];
            tabControl1.Show();
            int index = tabControl1.SelectedIndex;
            if (index != -1)
                _documents[index].Focus();
        }

        /// <summary>
        /// Hides the tab control and moves each document into its own MDI frame, which is then
        /// shown.
        /// </summary>
        private void SetTileView()
        {
            tabControl1.Hide();
            for (int i = 0; i < _documents.Count; ++i)
            {
                _documents[i].Parent = _forms[i];
                _forms[i].Show();
            }
        }

        private void SetSingleView(int index)
        {
            // Single view is frame view with one frame maximized.
            SetTileView();
            _forms[index].WindowState = FormWindowState.Maximized;
            _documents[index].Focus();
        }

        /// <summary>
        /// Turns a View menu item into a document index from its position, so position 7 gives 2.
        /// Returns -1 if the item is not in the menu.
        /// </summary>
        private int GetDocIndexFromMenuItem(ToolStripMenuItem item)
        {
            int i = 0;
            foreach (ToolStripItem tsi in viewMenuItem.DropDownItems)
            {
                if (tsi == item)
                    return i - DOCUMENTS_BEGINNING;
                ++i;
            }
            return -1;
        }

        protected virtual void openMenuItem_Click(object sender, EventArgs e)
        {
            // Each selected file is opened on its own, and a file that fails only shows its
            // message without stopping the others.
            if (openDialog.ShowDialog() == DialogResult.OK)
                foreach (string fileName in openDialog.FileNames)
                    Open(fileName);
        }

        private void closeMenuItem_Click(object sender, EventArgs e)
        {
            // In tab mode the selected tab's document is closed. In vertical tile mode the
            // document of ActiveMdiChild is closed and the remaining frames are tiled again.
            if (tabItem.Checked)
            {
                int i = tabControl1.SelectedIndex;
                if (i > -1)
                    Close(_documents[i]);
            }
            else
            {
                if (tileVerItem.Checked)
                {
                    for (int i = 0; i < _forms.Count; ++i)
                        if (_forms[i] == ActiveMdiChild)
                        {
                            Close(_documents[i]);
                            LayoutMdi(MdiLayout.TileVertical);
                            break;
                        }
                }
                else
                {
                    // In the other frame modes, the document whose frame became active after the
                    // close goes to SetView. Its item is unchecked, so that document becomes the
                    // maximized single view.
                    for (int i = 0; i < _forms.Count; ++i)
                        if (_forms[i] == ActiveMdiChild)
                        {
                            Close(_documents[i]);
                            for (int j = 0; j < _forms.Count; ++j)
                                if (_forms[j] == this.ActiveMdiChild)
                                {
                                    SetView(
                                        (ToolStripMenuItem)
                                            viewMenuItem.DropDownItems[j + DOCUMENTS_BEGINNING]);
                                    return;
                                }
                            break;
                        }
                }
            }
        }

        private void closeAllMenuItem_Click(object sender, EventArgs e)
        {
            CloseAll();
        }

        private void saveAsMenuItem_Click(object sender, EventArgs e)
        {
            // Errors thrown by Save are shown as a message instead of propagating.
            if (saveDialog.ShowDialog() == DialogResult.OK)
                try
                {
                    ActiveDocument.Save(saveDialog.FileName);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
        }

        private void previewMenuItem_Click(object sender, EventArgs e)
        {
            // Preview and print act on ActiveDocument, which depends on the current view mode.
            ActiveDocument.Preview();
        }

        private void printMenuItem_Click(object sender, EventArgs e)
        {
            ActiveDocument.Print();
        }

        private void viewItem_Click(object sender, EventArgs e)
        {
            // One handler serves both the fixed layout items and the per-document entries.
            SetView((ToolStripMenuItem)sender);
        }

        private void exitMenuItem_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void tabControl1_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            int i = tabControl1.SelectedIndex;
            if (i != -1)
                _documents[i].Focus();
        }

        private void MultiDocViewer_FormClosed(object sender, System.Windows.Forms.FormClosedEventArgs e)
        {
            CloseAll();
        }

        #endregion

        #endregion

        public Document[] Documents
        {
            // Returns a new array, so callers cannot add entries to the internal list or remove
            // them.
            get { return _documents.ToArray(); }
        }

        public Document ActiveDocument
        {
            get
            {
                // In tab mode this is the selected tab's document; otherwise it is the document
                // whose frame is ActiveMdiChild. It is null when neither exists.
                if (tabItem.Checked)
                {
                    int index = tabControl1.SelectedIndex;
                    return index != -1 ? _documents[index] : null;
                }
                for (int i = 0; i < _forms.Count; ++i)
                    if (_forms[i] == ActiveMdiChild)
                        return _documents[i];
                return null;
            }
            set
            {
                // A document that is not open raises ArgumentException. Otherwise its View entry
                // goes through SetView, which maximizes its frame, or refits it if the entry is
                // already checked.
                int index = _documents.IndexOf(value);
                if (index == -1)
                    throw new ArgumentException();
                SetView((ToolStripMenuItem)
                    viewMenuItem.DropDownItems[DOCUMENTS_BEGINNING + index]);
            }
        }
    }
}

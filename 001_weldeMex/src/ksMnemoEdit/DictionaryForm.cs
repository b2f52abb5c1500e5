/*
 * Dictionary window: reads a sectioned text file into a tree of sections and words, and shows the
 * text of each word in a grid next to the tree. Word nodes can be dragged out of the tree;
 * sections cannot.
 */
using System;
using System.Text;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using weldeMex.KS;

namespace weldeMex.ksMnemoEdit
    {
    internal partial class DictionaryForm : Form
        {
        #region Свойства

        internal ksTree _tree;
        ksGrid _grid;
        TreeDragger _dragger;
        public ksNode DraggedNode
            {
            get { return _dragger.DraggedNode; }
            }

        #endregion

        #region Конструктор

        public DictionaryForm()
            {
            InitializeComponent();

            ksContainer container = new ksContainer ();
            container.Parent = panel2;
            container.Dock = DockStyle.Fill;
            container.CaptionHeight = 0;
            container.SplitterDistance = 175;
            _tree = container.Tree;
            _tree.DefaultStyle.Images = imageList1;
            _tree.Resize += (sender, e) => SetGridWidth ();
            _tree.PlusMinusDraw += (sender, e) => e.Graphics.DrawImage (e.Node.Expanded ? KS.Images.minus : KS.Images.plus, e.PlusMinusRect.Location);

            _dragger = new TreeDragger(_tree);
            // Section nodes use image 0 and words image 1, so this cancels drags of sections.
            _dragger.PreDrag += (sender, e) => e.Cancel = (e.Node.ImageIndex == 0);

            _grid = container.AddGrid(100, 100);
            _grid.AddColumn(1, 250, "", ContentAlignment.MiddleLeft);
            // Each word node's Data holds the text after '=' in the file; it is drawn white on the
            // focused row.
            _grid.CellPaint += (sender, e) => {
                if (e.Node != null)
                    {
                    string word = (string) e.Node.Data;
                    if (word != null)
                        _grid.DrawString(word, e.Rect, ContentAlignment.MiddleLeft, true,
                                         _grid.Font, e.Node.Focused ? Brushes.White : Brushes.Black, e.Graphics);
                    }
                };
            }
        #endregion

        #region Методы

        public void OpenFile(string fileName)
            {
            Text = Path.GetFileNameWithoutExtension(fileName);
            // The file is read in the Windows-1251 code page.
            string[] lines = File.ReadAllLines(fileName, Encoding.GetEncoding(1251));
            _tree.BeginUpdate();
            try
                {
                _tree.Nodes.Clear();
                ksNode parent = null;
                foreach (string line in lines)
                    if (line.Trim() != "")
                        {
                        // In a line like kg=kilogram, kg becomes the node text under the last
                        // section and kilogram its Data; before any section the parent is still
                        // null.
                        int r = line.IndexOf('=');
                        if (r == -1)
                            {
                            // A line without '=' becomes a top-level section only if it starts
                            // with '['; its first and last characters are cut, so [Units] gives
                            // Units. Other such lines are skipped.
                            if (line[0] == '[')
                                parent = _tree.Add(null, 0, line.Substring(1, line.Length - 2), 0);
                            }
                        else
                            _tree.Add(parent, 0, line.Substring(0, r), 1).Data = line.Substring(r + 1);
                        }
                }
            finally
                {
                _tree.EndUpdate();
                }
            }
        #endregion

        #region Обработчики событий

        private void DictionaryForm_Resize(object sender, EventArgs e)
            {
            SetGridWidth();
            }

        void SetGridWidth()
            {
            try
                {
                // The grid column takes the form width left beside the tree, less 27 pixels; any
                // exception, e.g. from a call before _grid is assigned, is ignored.
                _grid.Columns[0].Width = Width - _tree.Width - 27;
                }
            catch
                {
                }
            }

        private void closeButton_Click(object sender, EventArgs e)
            {
            Close();
            }
        #endregion
        }
    }

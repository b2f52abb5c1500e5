/*
 * Pops up a grid of all images from a node's style list and lets the user pick one with the mouse
 * or arrow keys. Choosing one writes it to the node's image index, or to its State when state
 * images are used, and then hides and disposes the control. The grid is drawn once into a bitmap
 * sized to fit. The highlight frame is drawn with reversible screen lines, so drawing the same
 * rectangle again erases it. Leaving the control, Escape, or a successful pick closes it.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;

namespace weldeMex.KS
{
    class GetImageControl : UserControl
    {
        private IContainer components;
        private ImageList imageList;
        private int columns, rows, cellWidth, cellHeight;
        private ksNode node;
        private bool state;
        /// <summary>
        /// Index to highlight when the control first paints.
        /// </summary>
        private int source_selected;
        private Bitmap bmp;
        private ksGrid grid;
        private bool first_time = true;
        /// <summary>
        /// Currently highlighted cell; -1 until the first highlight is drawn.
        /// </summary>
        private int selected = -1;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // GetImageControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Window;
            this.BorderStyle = BorderStyle.FixedSingle;
            this.Name = "GetImageControl";
            this.Size = new System.Drawing.Size(148, 148);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.GetImageControl_MouseDown);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.GetImageControl_MouseMove);
            this.Leave += new System.EventHandler(this.getImageControl_Leave);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.getImageControl_Paint);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.getImageControl_KeyDown);
            this.ResumeLayout(false);
        }

        internal GetImageControl(ksNode node, bool stateImages, int selected, ksGrid grid)
        {
            InitializeComponent();
            this.node = node;
            this.state = stateImages;
            source_selected = selected;
            this.grid = grid;
            // stateImages picks the style's StateImages instead of Images, and tryOK uses the same
            // flag to pick which node property to set.
            init(state ? node._getStyle().StateImages : node._getStyle().Images);
        }

        /// <summary>
        /// Lays out the grid and pre-renders every image into bmp, each cell adding a 2 px margin
        /// around the image.
        /// </summary>
        void init(ImageList images)
        {
            SetStyle(ControlStyles.Selectable, true);
            imageList = images;

            // количество колонок
            columns = imageList.Images.Count;
            // Fewer than 6 images sit in one row. Otherwise the column count is the rounded square
            // root, at least 3. For example, 20 images give 4 columns and 5 rows, and 6 images
            // give 3 columns and 2 rows.
            if (columns >= 6)
            {
                columns = (int)Math.Round(Math.Sqrt(columns));
                if (columns < 3)
                    columns = 3;
            }
            rows = imageList.Images.Count / columns;
            if (imageList.Images.Count % columns > 0) rows++;

            cellWidth = imageList.ImageSize.Width + 4;
            cellHeight = imageList.ImageSize.Height + 4;

            // The extra 3 px leaves room for the border. With 16x16 images and 4 columns, the
            // width is 4*20+3 = 83.
            Width = columns * cellWidth + 3;
            Height = rows * cellHeight + 3;

            bmp = new Bitmap(Width, Height);
            Graphics g = Graphics.FromImage(bmp);
            int y = 2;
            for (int row = 0; row < rows; row++)
            {
                int x = 2;
                for (int col = 0; col < columns; col++)
                {
                    int index = row * columns + col;
                    if (index < imageList.Images.Count)
                        g.DrawImage(imageList.Images[index], new Point(x, y));
                    x += cellWidth;
                }
                y += cellHeight;
            }
        }

        /// <summary>
        /// Returning true makes arrows, Return and Escape reach KeyDown instead of being used for
        /// form navigation.
        /// </summary>
        protected override bool IsInputKey(Keys keyData)
        {
            return true;
        }

        private void getImageControl_Paint(object sender, PaintEventArgs e)
        {
            e.Graphics.DrawImageUnscaled(bmp, 0, 0);
            // The first highlight waits for the first paint because the frame is drawn at
            // on-screen coordinates.
            if (first_time)
            {
                setFocus(source_selected);
                first_time = false;
            }
        }

        private int getCol(int x)
        {
            return x / cellWidth;
        }

        private int getRow(int y)
        {
            return y / cellHeight;
        }

        private int getIndex(int x, int y)
        {
            int index = getRow(y) * columns + getCol(x);
            if (index >= imageList.Images.Count)
                index = -1;
            return index;
        }

        /// <summary>
        /// Cell bounds for an index. With 4 columns, index 5 is column 1, row 1.
        /// </summary>
        private Rectangle getRect(int index)
        {
            int col = index % columns, row = index / columns;
            return new Rectangle(col * cellWidth, row * cellHeight, cellWidth, cellHeight);
        }

        /// <summary>
        /// Traces the cell outline in screen coordinates with XOR lines; calling it twice on the
        /// same rectangle restores the original pixels.
        /// </summary>
        private void drawRect(Rectangle rect)
        {
            Point[] pp = new Point[5];
            Point p = PointToScreen(rect.Location);
            pp[0] = p; p.Offset(rect.Width, 0);
            pp[1] = p; p.Offset(0, rect.Height);
            pp[2] = p; p.Offset(-rect.Width, 0);
            pp[3] = p; pp[4] = pp[0];
            for (int i = 0; i < 4; i++)
                ControlPaint.DrawReversibleLine(pp[i], pp[i + 1], Color.Black);
        }

        private void GetImageControl_MouseMove(object sender, MouseEventArgs e)
        {
            setFocus(getIndex(e.X, e.Y));
        }

        private void GetImageControl_MouseDown(object sender, MouseEventArgs e)
        {
            tryOK();
        }

        /// <summary>
        /// Out-of-range indexes are ignored, so keys cannot move past the first or last image. Left
        /// and Right wrap across row ends because they just step the index by one. The old frame is
        /// erased before the new one is drawn.
        /// </summary>
        private void setFocus(int index)
        {
            if (index >= 0 && index < imageList.Images.Count && index != selected)
            {
                if (selected != -1) drawRect(getRect(selected));
                selected = index;
                if (selected != -1) drawRect(getRect(selected));
            }
        }

        /// <summary>
        /// Does nothing until a cell has been highlighted.
        /// </summary>
        private void tryOK()
        {
            if (selected != -1)
            {
                if (state) node.State = (byte)selected;
                else node._setImageIndex(selected);
                close();
            }
        }

        /// <summary>
        /// The control removes itself after a pick or cancel, so it is single-use.
        /// </summary>
        private void close()
        {
            Visible = false;
            Dispose();
        }

        public void getImageControl_Leave(object sender, EventArgs e)
        {
            close();
        }

        private void getImageControl_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.KeyCode)
            {
                case Keys.Return:
                    tryOK();
                    break;
                case Keys.Escape:
                    close();
                    break;
                case Keys.Up:
                    setFocus(selected - columns);
                    break;
                case Keys.Down:
                    setFocus(selected + columns);
                    break;
                case Keys.Right:
                    setFocus(selected + 1);
                    break;
                case Keys.Left:
                    setFocus(selected - 1);
                    break;
            }
        }
    }
}

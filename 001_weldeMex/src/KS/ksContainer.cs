using System.Collections.Generic;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using Microsoft.Win32;

namespace weldeMex.KS
{
    /// <summary>
    /// Контейнер, содержащий таблицу и дерево. Расположение - дерево слева, таблица справа
    /// </summary>
	public class ksContainer : SplitContainer
	{
		#region Свойства
		public ksTree Tree
		{
			get { return tree; }
		}

		public List<Control> Controls
		{
			get { return myControls; }
		}

		public int CaptionHeight
		{
			get
			{
				return tree.Location.Y;
			}
			set
			{
				setCaptionHeight(value);
			}
		}

		public Color TopColor
		{
			get
			{
				return topColor;
			}
			set
			{
				// Only grids and time strips get the new color; other added controls are skipped.
				if (value != topColor)
				{
					topColor = value;
					for (int i = 0; i < myControls.Count; i++)
					{
						Control c = myControls[i];
						if (c is ksGrid)
							((ksGrid)c).CaptionTopColor = value;
						else
							if (c is ksTimeStrip)
								((ksTimeStrip)c).ScaleTopColor = value;
					}
				}
			}
		}

		public Color BottomColor
		{
			get
			{
				return bottomColor;
			}
			set
			{
				if (value != bottomColor)
				{
					bottomColor = value;
					for (int i = 0; i < myControls.Count; i++)
					{
						Control c = myControls[i];
						if (c is ksGrid)
							((ksGrid)c).CaptionBottomColor = value;
						else
							if (c is ksTimeStrip)
								((ksTimeStrip)c).ScaleBottomColor = value;
					}
				}
			}
		}

		public Panel TopPanel
		{
			get { return topPanel; }
		}
		#endregion

		private ksTree tree;

		//Коды цветов фона верхней панели
		//по умолчанию установлен XP-синий
		private Color topColor;
		private Color bottomColor;
		private Panel topPanel;

		/// <summary>
		/// Контейнер для всех дочерних контролой this (splitContainer)
		/// </summary>
		private List<Control> myControls = new List<Control>();
		private int lastWidth;
		private int lastMinWidth;
		private SplitContainer lastContainer;
		private Control lastControl;

		private System.ComponentModel.IContainer components;
		
		#region Конструктор
		public ksContainer()
		{
			InitializeComponent();
			init();
		}

		public ksContainer(IContainer container)
		{
			container.Add(this);
			InitializeComponent();
			init();
		}
		#endregion

		#region Методы установки параметров по умолчанию
		public void AddControl(Control c, int width, int minWidth)
		{
			addControl(c, width, minWidth);
		}

		public ksGrid AddGrid(int width, int minWidth)
		{
			return addGrid(width, minWidth);
		}

		public ksTimeStrip AddTimeStrip(int width, int minWidth)
		{
			return addTimeStrip(width, minWidth);
		}

		protected virtual ksTree createTree()
		{
			return new ksTree();
		}

		protected virtual ksGrid createGrid()
		{
			return new ksGrid();
		}

		protected virtual ksTimeStrip createTimeStrip()
		{
			return new ksTimeStrip();
		}

		//Методы установки параметров
		private void init()
		{
			initSC(this);
			this.SplitterDistance = 200;

			//Создание верхней панели со своим дном
			topPanel = new Panel();
			topPanel.Parent = this.Panel1;
			topPanel.Height = 36;
			topPanel.Dock = DockStyle.Top;
			topPanel.Paint += new PaintEventHandler(topPanelPaint);

			//Создание дерева
			tree = createTree();
			tree.Parent = this.Panel1;
			tree.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;

			// Set after the tree exists because setCaptionHeight moves and resizes it; colors are
			// assigned directly since no controls are added yet.
			CaptionHeight = 36;
			topColor = Color.FromArgb(221, 236, 254);
			bottomColor = Color.FromArgb(141, 178, 230);
			this.DoubleBuffered = true;
		}

		private void initSC(SplitContainer sc)
		{
			//Общие параметры Split'ов
			sc.BorderStyle = BorderStyle.Fixed3D;
			sc.SplitterWidth = 1;
			// Panel1 holds the tree, so it keeps its width when the container resizes.
			sc.FixedPanel = FixedPanel.Panel1;
			sc.Dock = DockStyle.Fill;
		}

		/// <summary>
		/// Each further control nests a new SplitContainer into the previous Panel2, moving the
		/// prior control into its Panel1. With widths 100 then 80, the new container is 100 + 80 +
		/// 10 = 190 wide and splits at 100.
		/// </summary>
		private void addControl(Control c, int width, int minWidth)
		{
			c.Dock = DockStyle.Fill;

			//Первый контрол
			if (lastControl == null)
			{
				lastContainer = this;
			}
			else
			{
                //Дальнейшие панели
                //sc.Parent - занесена предыдущая панель (lastContainer)
                //sc.Panel1 - установлена lastControl
				SplitContainer sc = new SplitContainer();
				initSC(sc);
				sc.Panel1MinSize = lastMinWidth;
				sc.Width = lastWidth + width + 10;

				// The splitter distance is set only for a non-negative width; the minimum size
				// applied first comes from the previous control.
				if (sc.Size.Width >= 0)
					sc.SplitterDistance = lastWidth;

				sc.Parent = lastContainer.Panel2;
				lastContainer = sc;
				lastControl.Parent = sc.Panel1;
			}
			c.Parent = lastContainer.Panel2;
			myControls.Add(c);
			lastControl = c;
			lastWidth = width;
			lastMinWidth = minWidth;
		}

		private ksGrid addGrid(int width, int minWidth)
		{
			//Создание таблицы с добавлением в контейнер
			ksGrid grid = createGrid();
			// If layout throws, the grid is returned as null without a tree binding, so callers
			// must check the result.
			try { addControl(grid, width, minWidth); }
			catch { return null; }
			grid.Tree = tree;
			grid.CaptionTopColor = topColor;
			grid.CaptionBottomColor = bottomColor;
			grid.CaptionHeight = CaptionHeight;
			return grid;
		}

		private ksTimeStrip addTimeStrip(int width, int minWidth)
		{
			ksTimeStrip strip = createTimeStrip();
			try { addControl(strip, width, minWidth); }
			catch { return null; }
			strip.Tree = tree;
			strip.ScaleTopColor = topColor;
			strip.ScaleBottomColor = bottomColor;
			strip.ScaleHeight = CaptionHeight;
			return strip;
		}

		//Методы, предназначенные для работы с высотой верхних панелей
		private void setCaptionHeight(int value)
		{
			//Установка параметров
            for (int i = 0; i < myControls.Count; i++) {
                Control c = myControls[i];
                if (c is ksGrid) {
                    ((ksGrid)c)._setCaptionHeight(value); //Установка высоты каждой таблицы
                }
                else if (c is ksTimeStrip) {
                    ((ksTimeStrip)c).ScaleHeight = value; //Установка высоты каждой временной линии
                }
            }
            topPanel.Height = value;         //Установка высоты верхней панели
            tree.Location = new System.Drawing.Point(0, value);
            // The tree fills Panel1 under the caption, less 3 pixels of width and 5 of height. Panel1.Size:
            // under Mono SplitterPanel.Width/Height read 0 while the form is not yet shown.
            tree.Size = new Size(Panel1.Size.Width - 3, Panel1.Size.Height - value - 5); 
			Panel1.Invalidate();
		}
		#endregion

		#region События
		private void topPanelPaint(object sender, PaintEventArgs e)
		{
			//Отрисовка верхней отступающей линии
			int h = topPanel.Height - 1;
			// No gradient when the panel is one pixel or less; the bottom line is drawn either
			// way.
			if (h > 0)
				using (System.Drawing.Drawing2D.LinearGradientBrush br = new System.Drawing.Drawing2D.LinearGradientBrush(new System.Drawing.Point(0, 0), new Point(0, h), topColor, bottomColor))
					e.Graphics.FillRectangle(br, 0, 0, tree.Width, h);
			e.Graphics.DrawLine(Pens.Gray, 0, h, topPanel.Width, h);
		}
		#endregion

		#region Component Designer generated code

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		}

		#endregion
	}
}

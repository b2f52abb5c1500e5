using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace weldeMex.KS
{
	/// <summary>
	/// Вид узла дерева: списки значков, цвет текста, отступы. Узел выбирает стиль по StyleIndex, -1 или
	/// индекс вне списка означает стиль по умолчанию.
	/// </summary>
	public class NodeStyle
	{
		internal ImageList images;
		internal ImageList stateImages;
		internal string name;
		internal Color fontColor;
		internal int verticalIndent;
		internal int plusMinusSize;
		internal Size icon;
		// Bumped by every change that alters row sizes, so trees measure their rows again.
		internal static int version;

		/// <summary>Значки узлов (ImageIndex)</summary>
		public ImageList Images
		{
			get { return images; }
			set { images = value; version++; }
		}

		/// <summary>Значки состояния (State), например флажки</summary>
		public ImageList StateImages
		{
			get { return stateImages; }
			set { stateImages = value; version++; }
		}

		public string Name
		{
			get { return name; }
			set { name = value; }
		}

		public Color FontColor
		{
			get { return fontColor; }
			set { fontColor = value; }
		}

		/// <summary>Поле над и под текстом строки при AutoHeight</summary>
		public int VerticalIndent
		{
			get { return verticalIndent; }
			set { verticalIndent = value; version++; }
		}

		/// <summary>Размер квадрата плюса/минуса</summary>
		public int PlusMinusSize
		{
			get { return plusMinusSize; }
			set { plusMinusSize = value; version++; }
		}

		/// <summary>Размер, в котором рисуется значок; пустой - размер значков списка</summary>
		public Size Icon
		{
			get { return icon; }
			set { icon = value; version++; }
		}

		public NodeStyle()
		{
			name = "Style";
			fontColor = SystemColors.WindowText;
			verticalIndent = 2;
			plusMinusSize = 9;
			icon = Size.Empty;
		}

		/// <summary>
		/// The image lists are shared by reference; everything else is copied.
		/// </summary>
		public NodeStyle Clone()
		{
			return (NodeStyle)MemberwiseClone();
		}

		/// <summary>
		/// The size an image of the node list is drawn at: Icon when set, else the list's own size,
		/// else nothing.
		/// </summary>
		internal Size getIconSize()
		{
			if (images == null)
				return Size.Empty;
			return icon.IsEmpty ? images.ImageSize : icon;
		}
	}

	/// <summary>
	/// Стили узлов дерева; узел ссылается на стиль по индексу.
	/// </summary>
	public class NodeStyles
	{
		internal ksTree tree;
		internal List<NodeStyle> styles = new List<NodeStyle>();

		public int Count
		{
			get { return styles.Count; }
		}

		public NodeStyle this[int index]
		{
			get { return styles[index]; }
		}

		public NodeStyles(ksTree owner)
		{
			tree = owner;
		}

		/// <summary>
		/// Rows are measured again, since the new style may change their heights.
		/// </summary>
		public void Add(NodeStyle style)
		{
			if (tree != null)
				tree.BeginUpdate();
			styles.Add(style);
			if (tree != null)
			{
				tree.remeasure = true;
				tree.EndUpdate();
			}
		}
	}

	/// <summary>
	/// Прямоугольники частей узла в клиентских координатах дерева (с учетом TopSpace, Indent и
	/// прокрутки).
	/// </summary>
	public class NodeGeometry
	{
		internal Rectangle row, plusMinus, state, icon, text;

		/// <summary>Вся строка узла</summary>
		public Rectangle Row
		{
			get { return row; }
		}

		/// <summary>Квадрат плюса/минуса</summary>
		public Rectangle PlusMinus
		{
			get { return plusMinus; }
		}

		/// <summary>Значок состояния (нулевой ширины, если его нет)</summary>
		public Rectangle State
		{
			get { return state; }
		}

		/// <summary>Значок узла (нулевой ширины, если его нет)</summary>
		public Rectangle Icon
		{
			get { return icon; }
		}

		/// <summary>Занятое текстом место</summary>
		public Rectangle Text
		{
			get { return text; }
		}
	}

	/// <summary>Начальное состояние узла, создаваемого ksTree.Add</summary>
	[Flags]
	public enum NodeStateFlags
	{
		None = 0,
		Expanded = 1,
		HasChildren = 2
	}

	/// <summary>
	/// Вспомогательные функции элементов KS.
	/// </summary>
	public static class ksHelper
	{
		public static TextFormatFlags GetTextFormatFlags(ContentAlignment ca)
		{
			TextFormatFlags flags = TextFormatFlags.NoPrefix;
			switch (GetHorzAlign(ca))
			{
				case StringAlignment.Center: flags |= TextFormatFlags.HorizontalCenter; break;
				case StringAlignment.Far: flags |= TextFormatFlags.Right; break;
				default: flags |= TextFormatFlags.Left; break;
			}
			switch (GetVertAlign(ca))
			{
				case StringAlignment.Center: flags |= TextFormatFlags.VerticalCenter; break;
				case StringAlignment.Far: flags |= TextFormatFlags.Bottom; break;
				default: flags |= TextFormatFlags.Top; break;
			}
			return flags;
		}

		public static StringAlignment GetHorzAlign(ContentAlignment ca)
		{
			switch (ca)
			{
				case ContentAlignment.TopCenter:
				case ContentAlignment.MiddleCenter:
				case ContentAlignment.BottomCenter:
					return StringAlignment.Center;
				case ContentAlignment.TopRight:
				case ContentAlignment.MiddleRight:
				case ContentAlignment.BottomRight:
					return StringAlignment.Far;
				default:
					return StringAlignment.Near;
			}
		}

		public static StringAlignment GetVertAlign(ContentAlignment ca)
		{
			switch (ca)
			{
				case ContentAlignment.MiddleLeft:
				case ContentAlignment.MiddleCenter:
				case ContentAlignment.MiddleRight:
					return StringAlignment.Center;
				case ContentAlignment.BottomLeft:
				case ContentAlignment.BottomCenter:
				case ContentAlignment.BottomRight:
					return StringAlignment.Far;
				default:
					return StringAlignment.Near;
			}
		}

		/// <summary>
		/// Moves r (its size kept) to the given place inside bounds; for example a 12x12 box
		/// MiddleCenter in (0, 0, 40, 20) lands at (14, 4).
		/// </summary>
		public static void AlignRectangle(Rectangle bounds, ref Rectangle r, ContentAlignment ca)
		{
			switch (GetHorzAlign(ca))
			{
				case StringAlignment.Center: r.X = bounds.X + (bounds.Width - r.Width) / 2; break;
				case StringAlignment.Far: r.X = bounds.Right - r.Width; break;
				default: r.X = bounds.X; break;
			}
			switch (GetVertAlign(ca))
			{
				case StringAlignment.Center: r.Y = bounds.Y + (bounds.Height - r.Height) / 2; break;
				case StringAlignment.Far: r.Y = bounds.Bottom - r.Height; break;
				default: r.Y = bounds.Y; break;
			}
		}

		public static int ColorToInt(Color color)
		{
			return color.ToArgb();
		}

		public static Color IntToColor(int value)
		{
			return Color.FromArgb(value);
		}

		/// <summary>
		/// The component's name in the designer, or its type name when it is not sited.
		/// </summary>
		public static string componentName(IComponent component)
		{
			if (component.Site != null && !string.IsNullOrEmpty(component.Site.Name))
				return component.Site.Name;
			return component.GetType().Name;
		}
	}
}

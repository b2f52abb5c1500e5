using System;
using System.Text;
using System.Drawing;
using System.Drawing.Drawing2D;
using weldeMex.drasaVo;
using weldeMex.KS;

namespace weldeMex.drasaVoEditor
{
	/// <summary>
	/// Класс, рисующий значения ячеек таблицы свойств
	/// </summary>
	public class PropertyRender
	{
		#region Поля
		/// <summary>
		/// Картики значений свойства <see cref="Alignment"/>
		/// </summary>
		public Image[] align;
		/// <summary>
		/// Единственный экземпляр этого класса (Singleton)
		/// </summary>
		protected static PropertyRender _instance = null;
		#endregion Поля

		#region Свойства
		/// <summary>
		/// Возвращает (при необходимости создает) единственный экземпляр этого класса (Singleton)
		/// </summary>
		public static PropertyRender Instance
		{
			get
			{
				// Created on first use; with no locking, this is only correct when called from one
				// thread.
				if (_instance == null)
					_instance = new PropertyRender();

				return _instance;
			}
		}
		#endregion Свойства

		#region Отрисовка
		#region Основные методы
		/// <summary>
		/// Рисует значение свойства <see cref="Property"/>
		/// В данном методе происходит распознавание свойства, из-за чего не рекомендуется использовать его в
		/// процессе выполнения программы - если нужно много однотипных объектов - для каждого своя
		/// мозоль - но тогда и распознавание не нужно
		/// </summary>
		public void Render(ksGrid grid, Graphics graphics, Property property,
			Rectangle rectangle, Boolean focused)
		{
			// Checks types from most to least specific; anything not matched falls back to the
			// property's ToString text.
			PropertyBool boolean = property as PropertyBool;
			if (boolean != null)
			{
				DrawBoolean(grid, graphics, boolean.Value, rectangle, focused);
				return;
			}

			PropertyColor color = property as PropertyColor;
			if (color != null)
			{
				DrawColor(graphics, color.Value, rectangle, focused);
				return;
			}

			PropertyAlignment alignment = property as PropertyAlignment;
			if (alignment != null)
			{
				DrawAlignment(graphics, rectangle, alignment.Value);
				return;
			}

			PropertyDashStyle dashstyle = property as PropertyDashStyle;
			if (dashstyle != null)
			{
				DrawLineStyle(graphics, rectangle, dashstyle.Value, dashstyle.DashPattern, focused);
				return;
			}

			PropertyFont font = property as PropertyFont;
			if (font != null)
			{
				DrawFont(grid, graphics, rectangle, font.Value, focused);
				return;
			}

			// текстура
			if (property.ID == Property.ID_BACKGROUND_TEXTURE_IMAGE)
			{
				// The texture property is found by its ID, not by type, and nothing is drawn if
				// there is no texture or bitmap.
				Texture texture = (Texture)((PropertyClass)property).Value;
				if (texture != null && texture.Bitmap != null)
					DrawTexture(graphics, rectangle, texture.Bitmap);
				return;
			}

			String @string = property.ToString();
			if (@string != null)
				grid.DrawString(@string , rectangle, ContentAlignment.MiddleRight,
					true, grid.Font, focused ? Brushes.White : Brushes.Black, graphics);
		}

		/// <summary>
		/// Рисует логическое свойство
		/// </summary>
		/// <param name="graphics">Объект <see cref="Graphics"/>, в котором происходит отрисовка</param>
		/// <param name="value">Значение свойства</param>
		/// <param name="rectangle">Прямоугольник, в котором следует рисовать свойство</param>
		/// <param name="focused">Выделен ли элемент таблицы, в который рисуется свойство</param>
		public void DrawBoolean(ksGrid grid, Graphics graphics, Boolean value,
			Rectangle rectangle, Boolean focused)
		{
			grid.DrawCheckBox(rectangle, value,
				focused ? Pens.White : Pens.Black, true, ContentAlignment.MiddleRight, graphics);
		}

		/// <summary>
		/// Рисует свойство "Цвет"
		/// </summary>
		/// <param name="graphics">Объект <see cref="Graphics"/>, в котором происходит отрисовка</param>
		/// <param name="color">Значение свойства</param>
		/// <param name="rectangle">Прямоугольник, в котором следует рисовать свойство</param>
		/// <param name="focused">Выделен ли элемент таблицы, в который рисуется свойство</param>
		public void DrawColor(Graphics graphics, Color color, Rectangle rectangle, Boolean focused)
		{
			// The swatch is 12 pixels high, sits near the vertical middle, and is at most 40
			// pixels wide at the right edge of the cell.
			rectangle.X -= 5;
			Int32 fullHeight = rectangle.Height;
			rectangle.Height = 12;
			rectangle.Y += fullHeight / 2 - 7;
			if (rectangle.Width > 40)
			{
				rectangle.X = rectangle.Right - 40;
				rectangle.Width = 40;
			}
			using (SolidBrush brush = new SolidBrush(color))
				graphics.FillRectangle(brush, rectangle);

			graphics.DrawRectangle(focused ? Pens.White : Pens.Black, rectangle);
		}

		/// <summary>
		/// Рисует свойство "Расположение"
		/// </summary>
		/// <param name="graphics">Объект <see cref="Graphics"/>, в котором происходит отрисовка</param>
		/// <param name="rectangle">Прямоугольник, в котором следует рисовать свойство</param>
		/// <param name="alignment">Значение свойства</param>
		public void DrawAlignment(Graphics graphics, Rectangle rectangle, ContentAlignment alignment)
		{
			Int32 align = Helper.AlignmentToInt(alignment);

			// AlignmentToInt is treated as 1-based: 1 to 9 picks align[0] to align[8].
			graphics.DrawImage(this.align[align - 1],
				rectangle.Right - 18, rectangle.Top);
		}

		/// <summary>
		/// Рисует свойство "Тип линии"
		/// </summary>
		/// <param name="graphics">Объект <see cref="Graphics"/>, в котором происходит отрисовка</param>
		/// <param name="rectangle">Прямоугольник, в котором следует рисовать свойство</param>
		/// <param name="style">Значение свойства</param>
		/// <param name="dashPattern">Стиль линии (если не используется <see cref="DashStyle.Custom"/>,
		/// то равен null</param>
		/// <param name="focused">Выделен ли элемент таблицы, в который рисуется свойство</param>
		public void DrawLineStyle(Graphics graphics, Rectangle rectangle, DashStyle style,
			Single[] dashPattern, Boolean focused)
		{
			// Despite the name, this is the Y of the cell's middle, where the sample line is
			// drawn.
			Int32 height = rectangle.Y + rectangle.Height / 2;
			using (Pen pen = new Pen(focused ? Color.White : Color.Black, 2.0f))
			{
				pen.DashStyle = style;
				if (style == DashStyle.Custom)
					pen.DashPattern = dashPattern;

				graphics.DrawLine(pen, rectangle.X + 5, height, rectangle.Right - 6, height);
			}
		}

		/// <summary>
		/// Рисует свойство "Шрифт"
		/// </summary>
		/// <param name="graphics">Объект <see cref="Graphics"/>, в котором происходит отрисовка</param>
		/// <param name="rectangle">Прямоугольник, в котором следует рисовать свойство</param>
		/// <param name="font">Значение свойства</param>
		/// <param name="focused">Выделен ли элемент таблицы, в который рисуется свойство</param>
		public void DrawFont(ksGrid grid, Graphics graphics, Rectangle rectangle, Font font, Boolean focused)
		{
			// Large fonts are moved down 1 or 2 pixels so the sample text sits better in the row.
			if (font.Size > 30)
				rectangle.Offset(0, 2);
			else if (font.Size > 18)
				rectangle.Offset(0, 1);
			grid.DrawString("AaBbCcDd", rectangle, ContentAlignment.MiddleLeft, true, font,
				focused ? Brushes.White : Brushes.Black, graphics);
		}


		public void DrawTexture(Graphics graphics, Rectangle rectangle, Bitmap bitmap)
		{
			// A narrower bitmap is aligned to the right of the cell; a wider one is squeezed into
			// the cell.
			Int32 delta = rectangle.Width - bitmap.Width;
			if (delta > 0)
			{
				rectangle.X += delta;
				rectangle.Width -= delta;
			}
			// Leaves one pixel at the bottom, so the cell's lower border stays visible.
			rectangle.Height--;
			graphics.DrawImage(bitmap, rectangle);
		}
		#endregion
		#region Рисовальщики
		public void DrawString(Graphics graphics, Rectangle rectangle, String @string,
			Boolean focused, ksGrid grid)
		{
			grid.DrawString(@string, rectangle, System.Drawing.ContentAlignment.MiddleRight,
				true, grid.Font, focused ? Brushes.White : Brushes.Black, graphics);
		}

		public void DrawString(Graphics graphics, Rectangle rectangle, String @string,
			Boolean focused, ksGrid grid, System.Drawing.ContentAlignment alignment)
		{
			grid.DrawString(@string, rectangle, alignment,
				true, grid.Font, focused ? Brushes.White : Brushes.Black, graphics);
		}
		#endregion Рисовальщики
		#endregion

		#region Методы
		/// <summary>
		/// Создает единственный экземпляр данного класса (Singleton)
		/// Используется механизм ленивого создания
		/// </summary>
		protected PropertyRender()
		{
			InitAlignImages();
		}

		/// <summary>
		/// Обрезает начальные и конечные пробельные символы, сокращает многострочный текст
		/// </summary>
		public String TrimMultiText(String text)
		{
			// Text longer than 20 characters is cut to 20 and gets "..."; splitting then joining
			// on single spaces turns line breaks into spaces.
			text = text.Trim();
			if (text.Length > 20)
				text = text.Substring(0, 20) + "...";

			String[] words = text.Split();
			StringBuilder builder = new StringBuilder(words[0]);
			for (Int32 i = 1; i < words.Length; i++)
				builder.Append(' ' + words[i]);

			return builder.ToString();
		}

		/// <summary>
		/// Инициализирует картинки <see cref="align"/>
		/// </summary>
		private void InitAlignImages()
		{
			// Nine images, one for each ContentAlignment value, in the order DrawAlignment
			// expects.
			this.align = new Image[9];
			this.align[0] = weldeMex.Properties.Resources.align1;
			this.align[1] = weldeMex.Properties.Resources.align2;
			this.align[2] = weldeMex.Properties.Resources.align3;
			this.align[3] = weldeMex.Properties.Resources.align4;
			this.align[4] = weldeMex.Properties.Resources.align5;
			this.align[5] = weldeMex.Properties.Resources.align6;
			this.align[6] = weldeMex.Properties.Resources.align7;
			this.align[7] = weldeMex.Properties.Resources.align8;
			this.align[8] = weldeMex.Properties.Resources.align9;
		}
		#endregion Методы
	}
}

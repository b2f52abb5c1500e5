// weldeMex.ViewsEditors.cs.drasaVo.RectangleEntity
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;

namespace weldeMex.drasaVo {
	/// <summary>
	/// Класс прямоугольного объекта
	/// </summary>
	public abstract class RectangleEntity : AngleEntity, ISize {
		// Поля

		/// <summary>
		/// Размер
		/// </summary>
        private SizeF _size = SizeF.Empty;
		// Свойства

		/// <summary>
		/// Размер
		/// </summary>
		public virtual SizeF Size {
			// The size is stored relative to Location before rotation. Rotation by Angle is
			// applied to the path around Location, not to the size.
			get { return _size; }
			set { _size = value; }
		}

		/// <summary>
		/// Ширина
		/// </summary>
        public virtual float Width {
			get { return _size.Width; }
			// This assigns into the _size field directly, not into a copy of the struct, which is
			// why the field is used here instead of the Size property.
			set { _size.Width = value; }
		}

		/// <summary>
		/// Высота
		/// </summary>
        public virtual float Height {
			get { return _size.Height; }
			set { _size.Height = value; }
		}
		// Конструкторы

		/// <summary>
		/// Конструктор
		/// </summary>
		/// <param name="type">Тип</param>
		protected RectangleEntity(int type)
			: base(type) {

		}
		// Методы

		/// <summary>
		/// Идентичны ли объекты
		/// </summary>
		/// <param name="entity">Объект</param>
		/// <returns>Результат проверки</returns>
		public override bool IsEqual(Entity entity) {
			// базовый метод
            bool b = base.IsEqual(entity);
			// идентичны ли свойства объектов
			if (b) {
				// The base check has already passed, so only the size and the angle are compared
				// here. Both use exact float equality, with no tolerance.
				RectangleEntity rectangleEntity = entity as RectangleEntity;
				return rectangleEntity != null && rectangleEntity.Size == Size &&
					rectangleEntity.Angle == Angle;
			}
			// обратно
			return b;
		}

		/// <summary>
		/// Масштабирование
		/// </summary>
		/// <param name="center">Центр масштабирования</param>
		/// <param name="scale">Масштаб</param>
		public override void Scale(PointF center, float scale) {
			// базовый метод
			base.Scale(center, scale);
			// масштабирование объекта
			Size = new SizeF(Size.Width * scale, Size.Height * scale);
		}

		/// <summary>
		/// Зеркальное отражение
		/// </summary>
		/// <param name="p1">Первая точка оси отражения</param>
		/// <param name="p2">Вторая точка оси отражения</param>
		/// <param name="doNotMirrorText">Не отражать текст</param>
		public override void Mirror(PointF p1, PointF p2, bool doNotMirrorText) {
			// положение
			PointF location = Location;
			// базовый метод сделает только свое дело
			base.Mirror(p1, p2, doNotMirrorText);
			// координаты еще не отраженного правого нижнего угла
			PointF bottomRight = new PointF(location.X, location.Y + Height);
			// если был поворот, то вернуть его сначала
			if (Angle != 0f)
				bottomRight = Geometry.RotatePoint(bottomRight,
					location, Angle);
			// отражение точки левого верхнего угла
			Location = Geometry.MirrorPoint(bottomRight, p1, p2);
			// угол оси отражения
			float degrees = (float)(Math.Atan2(p1.Y - p2.Y, p2.X - p1.X) *
				180.0 / Math.PI);
			// обратный поворот угла
			Angle = 2.0f * degrees - Angle;
		}
		#region Сериализация

		/// <summary>
		/// Запись свойств в бинарный поток
		/// </summary>
		/// <param name="writer">Бинарный писатель</param>
		protected override void WriteProperties(BinaryWriter writer) {
			// базовый метод
			base.WriteProperties(writer);
			// запись свойств
			writer.Write(Size.Width);
			// The order is width, then height, after all base fields. ReadProperties must read in
			// the same order or every later field in the stream shifts.
			writer.Write(Size.Height);
		}

		/// <summary>
		/// Чтение свойств из бинарного потока
		/// </summary>
		/// <param name="reader">Бинарный читатель</param>
		protected override void ReadProperties(BinaryReader reader) {
			// базовый метод
			base.ReadProperties(reader);
			// чтение свойств
			Width = reader.ReadSingle();
			// This uses the Width and Height setters rather than Size, so a subclass overriding
			// either setter sees each value separately.
			Height = reader.ReadSingle();
		}
		#endregion

		/// <summary>
		/// Получить прямоугольник
		/// </summary>
		/// <returns>Прямоугольник</returns>
		protected RectangleF GetRect() {
			// This rectangle is unrotated, with its top-left at Location. Callers apply Angle
			// themselves, as Arc.GetPath does.
			return new RectangleF(Location, Size);
		}

	}

}

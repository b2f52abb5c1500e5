// weldeMex.ViewsEditors.cs.drasaVo.Arc
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;

namespace weldeMex.drasaVo {
	/// <summary>
	/// Класс дуги
	/// </summary>
	public class Arc : RectangleEntity {
		// Свойства

		/// <summary>
		/// Начальный угол
		/// </summary>
		public float StartAngle { get; set; }

		/// <summary>
		/// Угол дуги
		/// </summary>
		public float CentralAngle { get; set; }
		// Конструкторы

		/// <summary>
		/// Конструктор по умолчанию
		/// </summary>
		public Arc()
			: base(ENTITY_ARC) {

		}

		/// <summary>
		/// Конструктор копирования
		/// </summary>
		/// <param name="type">Тип объекта</param>
		protected Arc(int type)
			: base(type) {

		}
		// Методы

		/// <summary>
		/// Идентичны ли объекты
		/// </summary>
		/// <param name="entity">Объект</param>
		/// <returns>Результат проверки</returns>
		public override bool IsEqual(Entity entity) {
			// сначала базовый метод
			bool b = base.IsEqual(entity);
			// если без этого достаточно
			if (b) {
				// The start and central angles are compared exactly, in degrees. A mirrored arc
				// has both angles negated, so it is not equal to the original.
				Arc arc = entity as Arc;
				b = arc != null && StartAngle == arc.StartAngle &&
					CentralAngle == arc.CentralAngle;
			}
			// обратно
			return b;
		}

		/// <summary>
		/// Инициализация
		/// </summary>
		protected override void Init() {
			// сначала базовый метод
			base.Init();
			// задание имени класса
			Name = "Дуга";
		}

		/// <summary>
		/// Получить путь фигуры
		/// </summary>
		/// <returns>Путь фигуры</returns>
		public override GraphicsPath GetPath() {
			// создание пути
			GraphicsPath path = new GraphicsPath();
			// добавление в него дуги
			try {
				// Both angles are negated because the stored angles count counterclockwise with Y
				// up, while GDI+ sweeps clockwise on a Y-down screen. For example, StartAngle 30
				// and CentralAngle 90 become AddArc(rect, -30, -90).
				path.AddArc(GetRect(), -StartAngle, -CentralAngle);
				// The arc is built in the unrotated rectangle first and then rotated about
				// Location, the same pivot RectangleEntity.Mirror uses.
				if (Angle != 0.0f)
					RotatePath(path, Location);
			}
			catch {
				// отмена преобразования вобщем
				path.Dispose();
				// GDI+ can throw, for example on a zero width or height rectangle. The path is
				// then disposed and null is returned, so callers must accept null.
				path = null;
			}
			// возврат пути
			return path;
		}

		/// <summary>
		/// Зеркальное отражение
		/// </summary>
		/// <param name="p1">Первая точка оси отражения</param>
		/// <param name="p2">Вторая точка оси отражения</param>
		/// <param name="doNotMirrorText">Не отражать текст</param>
		public override void Mirror(PointF p1, PointF p2, bool doNotMirrorText) {
			// базовый метод
			base.Mirror(p1, p2, doNotMirrorText);
			// отражение осей
			StartAngle = -StartAngle;
			// The base method has already moved Location and reflected Angle. Negating both arc
			// angles flips the sweep direction so the arc is drawn on the mirrored side.
			CentralAngle = -CentralAngle;
		}
		#region Сериализация

		/// <summary>
		/// Запись свойств в бинарный поток
		/// </summary>
		/// <param name="writer">Бинарный писатель</param>
		protected override void WriteProperties(BinaryWriter writer) {
			// базовый метод
			base.WriteProperties(writer);
			// запись свойств дуги
			writer.Write(StartAngle);
			// The order is the start angle, then the central angle, written after the rectangle's
			// width and height. ReadProperties must match it exactly.
			writer.Write(CentralAngle);
		}

		/// <summary>
		/// Чтение свойств из бинарного потока
		/// </summary>
		/// <param name="reader">Бинарный читатель</param>
		protected override void ReadProperties(BinaryReader reader) {
			// базовый метод
			base.ReadProperties(reader);
			// чтение свойств дуги
			StartAngle = reader.ReadSingle();
			CentralAngle = reader.ReadSingle();
		}
		#endregion

		/// <summary>
		/// These Property.ID_* ids select which editable properties are shown for an arc.
		/// </summary>
		public override int[] GetProperties() {
			return new int[] { Property.ID_ID, Property.ID_LOCATION, Property.ID_WIDTH, Property.ID_HEIGHT, Property.ID_START_ANGLE, Property.ID_CENTRAL_ANGLE, Property.ID_ANGLE };
		}

		/// <summary>
		/// An arc reports itself as its only arc component.
		/// </summary>
		public override Arc[] GetArcs() {
			return new Arc[] { this };
		}

	}

}

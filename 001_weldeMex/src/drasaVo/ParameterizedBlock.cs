// weldeMex.ViewsEditors.cs.drasaVo.ParameterizedBlock
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using weldeMex.MacroCode;

namespace weldeMex.drasaVo {

	/// <summary>
	/// This is a block whose inner drawing and user properties are copies taken from its
	/// specification, so editing one instance leaves the specification and the other instances
	/// unchanged. The IList members work directly on the inner drawing and do not set any layer or
	/// index on the items.
	/// </summary>
	public class ParameterizedBlock : Block, IList<Entity> {
		// Поля

		/// <summary>
		/// Внутренние объекты
		/// </summary>
		private List<Entity> _items = new List<Entity>();

		#region IList

		/// <summary>
		/// Добавить объект
		/// </summary>
		/// <param name="item">Объект</param>
		public void Add(Entity item) {
			_items.Add(item);
		}

		/// <summary>
		/// Очистить коллекцию
		/// </summary>
		public void Clear() {
			_items.Clear();
		}

		/// <summary>
		/// Содержит ли коллекция объект
		/// </summary>
		/// <param name="item">Объект</param>
		/// <returns>Результат проверки</returns>
		public bool Contains(Entity item) {
			return _items.Contains(item);
		}

		/// <summary>
		/// Скопировать коллекцию в массив
		/// </summary>
		/// <param name="array">Массив</param>
		/// <param name="arrayIndex">Индекс в массиве</param>
		public void CopyTo(Entity[] array, int arrayIndex) {
			_items.CopyTo(array, arrayIndex);
		}

		/// <summary>
		/// Число элементов в колллекции
		/// </summary>
		public int Count {
			get { return _items.Count; }
		}

		/// <summary>
		/// Индекс объекта
		/// </summary>
		/// <param name="entity">Объект</param>
		/// <returns>Индекс объекта</returns>
		public int IndexOf(Entity entity) {
			return _items.IndexOf(entity);
		}

		/// <summary>
		/// Вставить значение в указанный индекс
		/// </summary>
		/// <param name="index">Индекс</param>
		/// <param name="entity">Объект</param>
		public void Insert(int index, Entity entity) {
			_items.Insert(index, entity);
		}

		/// <summary>
		/// Только для чтения
		/// </summary>
		public bool IsReadOnly {
			get { return false; }
		}

		/// <summary>
		/// Удалить объект
		/// </summary>
		/// <param name="item">Объект</param>
		/// <returns>Объект удален</returns>
		public bool Remove(Entity item) {
			return _items.Remove(item);
		}

		/// <summary>
		/// Удалить по индексу
		/// </summary>
		/// <param name="index">Индекс</param>
		public void RemoveAt(int index) {
			_items.RemoveAt(index);
		}

		/// <summary>
		/// Получить перечислитель
		/// </summary>
		/// <returns>Перечислитель</returns>
		public IEnumerator<Entity> GetEnumerator() {
			// This is an iterator, so modifying _items while enumerating throws on the next step,
			// including from inside Dispose.
			foreach (Entity t in _items)
				yield return t;
		}
		#endregion

		/// <summary>
		/// Получить перечислитель
		/// </summary>
		/// <returns>Перечислитель</returns>
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
			return GetEnumerator();
		}

		/// <summary>
		/// Освобождение не-управляемых ресурсов
		/// и завершение
		/// </summary>
		public override void Dispose() {
			// освобождение объектов
			foreach (Entity entity in this)
				entity.Dispose();
			// очистка коллекции
			Clear();
			// базовый метод
			base.Dispose();
		}

		/// <summary>
		/// Объект по индексу
		/// </summary>
		/// <param name="index">Индекс</param>
		/// <returns>Объект</returns>
		public Entity this[int index] {
			get { return _items[index]; }
			// Replacing an item does not dispose the old one. The caller keeps ownership of it.
			set { _items[index] = value; }
		}

        /// <summary>
        /// These user properties belong to this instance. Init and Clone fill the list with clones,
        /// never with the specification's own objects.
        /// </summary>
        private List<Property> _properties = new List<Property>();
        /// <summary>
        /// Список пользовательских свойств
        /// </summary>
        public IList<Property> Properties {
            get { return _properties; }
        }

		// Методы

		/// <summary>
		/// Конструктор по умолчанию
		/// </summary>
		public ParameterizedBlock()
			: base(ENTITY_PARAMETERIZED_BLOCK) {

		}
		/// <summary>
		/// Конструктор
		/// </summary>
		/// <param name="specification">Спецификация</param>
		public ParameterizedBlock(ParameterizedBlockSpecification specification, Draft draft)
			: base(ENTITY_PARAMETERIZED_BLOCK) {
			// инициализация
			Init(specification, draft);
		}

		/// <summary>
		/// Конструктор копирования
		/// </summary>
		/// <param name="id">Идентификатор</param>
		protected ParameterizedBlock(int id)
			: base(id) {

		}

		/// <summary>
		/// Конструктор
		/// </summary>
		/// <param name="id">Идентификатор</param>
		/// <param name="specification">Блок спецификации</param>
		protected ParameterizedBlock(int id,
			ParameterizedBlockSpecification specification, Draft draft)
			: base(id) {
			// инициализация
			Init(specification, draft);
		}

		/// <summary>
		/// Инициализация
		/// </summary>
		/// <param name="specification">Спецификация</param>
		private void Init(ParameterizedBlockSpecification specification, Draft draft) {
			// задание ссылки на спецификацию
			Specification = specification;
			// задание идентификатора из спецификации
			SpecificationID = specification.ID;
			// задание чертежа
			_draft = draft;
			// копирование объектов внутреннего рисунка
			foreach (Entity entity in specification) _items.Add(entity.Clone());
			// копирование свойств
			foreach (Property property in specification.Properties)
				_properties.Add(property.Clone());
		}

		/// <summary>
		/// Получить путь фигуры
		/// </summary>
		/// <returns>Путь фигуры</returns>
		public override GraphicsPath GetPath() {
			// возврат объединения путей
			return GetPath(_items);
		}

		/// <summary>
		/// Отрисовка
		/// </summary>
		/// <param name="graphics">Поверхность отрисовки</param>
		/// <param name="matrix">Матрица преобразовани</param>
		public override void Render(Graphics graphics, Matrix matrix) {
			// базовый метод
			Render(graphics, matrix, _items);
		}

		/// <summary>
		/// Параметризовать
		/// </summary>
		public void Parameterize() {
			// для краткости и сокращения доступа
			Code code = ((ParameterizedBlockSpecification)Specification).Code;
			// Only the two known code kinds provide an object. Any other kind leaves macroCode
			// null, and Parameterize then does nothing.
			object macroCode = null;
			// получить код
			if (code is CSCode)
				macroCode = ((CSCode)code).MacroCode;
			else if (code is NETAssemblyCode)
				macroCode = ((NETAssemblyCode)code).Code;
			// есть код ?
			if (macroCode != null) {
				// при необходимости приведение типа
				IParameterizator parameterizator = macroCode as IParameterizator;
				// параметризовать
				if (parameterizator != null) 
					parameterizator.Execute(this, this.Draft);
			}
		}

		/// <summary>
		/// Видима ли точка для курсора
		/// </summary>
		/// <param name="point">Точка курсора</param>
		/// <returns>Результат проверки</returns>
		public override bool IsVisible(PointF point) {
			// ссли свой фон непрозрачен
			if (Background != null && !Background.IsTransparentForMouseClick())
				return _areaInfo.IsVisible(point);
			// иначе проверяется каждый элемент
			int i = 0;
			for (int j = 0; i < _areaInfos.Count && j < Count; j++) {
				// ссылка на объект
				Entity entity = _items[j];
				if (!entity.Visible) continue;
				// временные зоны просмотра объекта
				AreaInfo ai = entity._areaInfo;
				// The item's own area info is swapped for the one this block computed for it, so
				// hit testing uses the item's placement inside the block. It is restored
				// afterwards, before returning. Render stored one area per visible item, in order.
				entity._areaInfo = _areaInfos[i++];
				// видим ли
				bool b = entity.IsVisible(point);
				// возврат зоны просмотра
				entity._areaInfo = ai;
				// если объект видим
				if (b) return b;
			}
			// точка не видна
			return false;
		}
		#region Работа с объектом

		/// <summary>
		/// Копировать объект
		/// </summary>
		/// <returns>Копия объекта</returns>
		public override Entity Clone() {
			// создание копии
			ParameterizedBlock entity = (ParameterizedBlock)base.Clone();
			// создание нового внутреннего рисунка
			entity._items = new List<Entity>();
			// копирование объектов
			for (int i = 0; i < Count; i++) entity.Add(this[i].Clone());
			// создание нового списка
			entity._properties = new List<Property>();
			// копирование свойств
			for (int i = 0; i < Properties.Count; i++)
				entity.Properties.Add(Properties[i].Clone());
			// возврат копии
			return entity;
		}

		/// <summary>
		/// Зеркальное отражение
		/// </summary>
		/// <param name="p1">Первая точка оси отражения</param>
		/// <param name="p2">Вторая точка оси отражения</param>
		/// <param name="doNotMirrorText">Не отражать текст</param>
		public override void Mirror(PointF p1, PointF p2, bool doNotMirrorText) {
			// отражение точки привязки
			Location = Geometry.MirrorPoint(Location, p1, p2);
			// отражение переднего плана
			if (Foreground != null)
				Foreground.Mirror(p1, p2, doNotMirrorText);
			// отражение фона
			if (Background != null)
				Background.Mirror(p1, p2, doNotMirrorText);
			// угол оси отражения
			float degrees = (float)(Math.Atan2(p1.Y - p2.Y, p2.X - p1.X) *
				180.0 / Math.PI);
			// обратный поворот угла
			Angle = 2.0f * degrees - Angle;
			// переключение флага зеркального отражения
			Mirrored = !Mirrored;
		}

		/// <summary>
		/// Идентичны ли объекты
		/// </summary>
		/// <param name="entity">Объект</param>
		/// <returns>Результат проверки</returns>
		public override bool IsEqual(Entity entity) {
			// базовый метод
			bool b = base.IsEqual(entity);
			// если пока еще истина
			if (b) {
				// приведение типа
				ParameterizedBlock parameterizedBlock = entity as ParameterizedBlock;
				// идентичны ли
				b = parameterizedBlock != null && Count == parameterizedBlock.Count &&
					Properties.Count == parameterizedBlock.Properties.Count;
				// идентичны ли
				if (b) {
					// проверка идентичности каждого и объекта
					for (int i = 0; i < Count; i++)
						if (!this[i].IsEqual(parameterizedBlock[i])) return false;
					// проверка идентичности каждого свойства
					for (int i = 0; i < Properties.Count; i++)
						if (!Properties[i].IsEqual(parameterizedBlock.Properties[i])) return false;
				}
			}
			// обратно
			return b;
		}
		#endregion

		#region Сериализация

		/// <summary>
		/// Запись свойств в бинарный поток
		/// </summary>
		/// <param name="writer">Бинарный писатель</param>
		protected override void WriteProperties(BinaryWriter writer) {
			// базовый метод
			base.WriteProperties(writer);
			// запись числа свойств
			writer.Write(_properties.Count);
			// запись свойств
			foreach (Property property in _properties)
				property.Write(writer);
		}

		/// <summary>
		/// Чтение свойств из бинарного потока
		/// </summary>
		/// <param name="reader">Бинарный читатель</param>
		protected override void ReadProperties(BinaryReader reader) {
			// базовый метод
			base.ReadProperties(reader);
			// чтение числа свойств
			int count = reader.ReadInt32();
			// очистка внутренней коллекции
			_properties.Clear();
			// чтение свойств
			while (count-- > 0) {
				// Property.Read creates the right subclass from the stream. The count read above
				// must match exactly what WriteProperties wrote.
				Property property = Property.Read(reader);
				_properties.Add(property);
			}
		}

        /// <summary>
        /// Действие после чтения чертежа
        /// </summary>
        /// <param name="draft">Чертеж</param>
        public override void PostDraftRead(Draft draft) {
            // Only the property count and property values are stored in the file, not the inner
            // drawing. That drawing is rebuilt here from the specification after the whole draft
            // has been read.
            base.PostDraftRead(draft);    // базовый метод
            // The cast uses 'as', so paramBlockSpec is null when the specification is some other
            // kind. ResolveProperties would then receive null from the dereference.
            ParameterizedBlockSpecification paramBlockSpec = Specification as ParameterizedBlockSpecification;
            // Properties are merged only when the specification comes from an external library.
            // Otherwise the stored property list is kept exactly as it was read.
            if (Specification.ExternalLibrary != null)
                ResolveProperties(paramBlockSpec.Properties); // условие объединения свойств 
            // Items are appended, not replaced, so running this twice on the same instance would
            // duplicate the inner drawing.
            foreach (Entity entity in Specification) // копирование внутренних объектов блока спецификации
                _items.Add(entity.Clone());
        }

		#endregion

		/// <summary>
		/// Получить массив доступных свойств
		/// </summary>
		/// <returns></returns>
		public override int[] GetProperties() {
			// список свойств
			List<int> list = new List<int>();
			// основные свойства
			list.Add(Property.ID_ID);
			// This follows the same id scheme as Arc.GetProperties: ID_ID and ID_LOCATION first and
			// ID_ANGLE last, with the middle ids chosen by the insert mode.
			list.Add(Property.ID_LOCATION);
			// свойства в зависимости от способа вставки
            if (((ParameterizedBlockSpecification)Specification).InsertAs == InsertAs.block) {
				// With as-is insertion, only ID_BLOCK_SCALE is offered, in place of the ID_WIDTH and
				// ID_HEIGHT pair.
				list.Add(Property.ID_BLOCK_SCALE);
			}
			else {
				list.Add(Property.ID_WIDTH);
				list.Add(Property.ID_HEIGHT);
			}
			// завершающее свойство
			list.Add(Property.ID_ANGLE);
			// возврат
			return list.ToArray();
		}

		/// <summary>
		/// Получить массив имен свойств
		/// определяемых пользователем
		/// </summary>
		/// <returns>Массив имен свойств</returns>
		public string[] GetUserProperties() {
			// список имен
			List<string> list = new List<string>();
			// перебор всех свойств
			for (int i = 0; i < Properties.Count; i++) {
				// получить имя
				string name = Properties[i].EngName;
				// если такое имя не задано
				if (name == null || name == "") continue;
				// добавить в список
				list.Add(name);
			}
			// возврат массива
			return list.ToArray();
		}

		/// <summary>
		/// Получить индекс пользовательского свойства
		/// </summary>
		/// <param name="property">Свойство</param>
		/// <returns>Индекс</returns>
		public int GetUserPropertyIndex(Property property) {
			// перебор всех свойств
			for (int i = 0; i < Properties.Count; i++)
                if ((object)property == (object)Properties[i]) 
                    return i;
			// не найдено
			return -1;
		}

		/// <summary>
		/// Разрешить конфликты свойств в спецификации
		/// и экземпляре блока
		/// </summary>
		/// <param name="specProperties">Свойства спецификации</param>
		private void ResolveProperties(Properties specProperties) {
			// ссылка на новые свойства
			List<Property> newProperties = new List<Property>();
			// перебор свойств спецификации
			foreach (Property specProperty in specProperties) {
				// новое свойство
				Property newProperty = specProperty.Clone();
				// добавить в список
				newProperties.Add(newProperty);
				// перебор свойств экземпляра блока
				foreach (Property property in _properties)
					// если имена совпадают
					if (property.Name == newProperty.Name) {
						// задать значение
						SetPropertyValue(newProperty, property);
						// прервать цикл
						break;
					}
			}
			// очистка текущих свойств
			_properties.Clear();
			// копирование ссылок
			_properties.AddRange(newProperties);
		}

		/// <summary>
		/// Установить значение свойств
		/// </summary>
		/// <param name="newProperty">Приемник</param>
		/// <param name="property">Источник</param>
		public static void SetPropertyValue(Property newProperty, Property property) {
			// The new property's type wins. The value is copied only when the source is the same
			// type, so a property whose type changed in the specification keeps the
			// specification's default. Types not listed below are left untouched.
			PropertyBool propertyBool = newProperty as PropertyBool;
			if (propertyBool != null) {
				PropertyBool source = property as PropertyBool;
				if (source != null)
					propertyBool.Value = source.Value;
				return;
			}
			PropertySingle propertySingle = newProperty as PropertySingle;
			if (propertySingle != null) {
				PropertySingle source = property as PropertySingle;
				if (source != null)
					propertySingle.Value = source.Value;
				return;
			}
			PropertyInt32 propertyInt32 = newProperty as PropertyInt32;
			if (propertyInt32 != null) {
				PropertyInt32 source = property as PropertyInt32;
				if (source != null)
					propertyInt32.Value = source.Value;
				return;
			}
			PropertyString propertyString = newProperty as PropertyString;
			if (propertyString != null) {
				PropertyString source = property as PropertyString;
				if (source != null)
					propertyString.Value = source.Value;
				return;
			}
			PropertyPoint propertyPoint = newProperty as PropertyPoint;
			if (propertyPoint != null) {
				PropertyPoint source = property as PropertyPoint;
				if (source != null)
					propertyPoint.Value = source.Value;
				return;
			}
			PropertyColor propertyColor = newProperty as PropertyColor;
			if (propertyColor != null) {
				PropertyColor source = property as PropertyColor;
				if (source != null)
					propertyColor.Value = source.Value;
				return;
			}
			PropertyFont propertyFont = newProperty as PropertyFont;
			if (propertyFont != null) {
				PropertyFont source = property as PropertyFont;
				// The font is cloned so that this property never shares a Font instance, which is
				// disposable, with the source.
				if (source != null)
					propertyFont.Value = (Font)source.Value.Clone();
				return;
			}
			PropertyFormat propertyFormat = newProperty as PropertyFormat;
			if (propertyFormat != null) {
				PropertyFormat source = property as PropertyFormat;
				if (source != null)
					propertyFormat.Value = source.Value;
				return;
			}
			PropertyAlignment propertyAlignment = newProperty as PropertyAlignment;
			if (propertyAlignment != null) {
				PropertyAlignment source = property as PropertyAlignment;
				if (source != null)
					propertyAlignment.Value = source.Value;
				return;
			}
			PropertyEnum propertyEnum = newProperty as PropertyEnum;
			if (propertyEnum != null) {
				PropertyEnum source = property as PropertyEnum;
				// For an enum property, the selected index is copied rather than a value. If the
				// specification's list is shorter, the index can point past its end.
				if (source != null)
					propertyEnum.CurrentIndex = source.CurrentIndex;
				return;
			}
        }
        /// <summary>
        /// A format that is empty or made of dots and zeros picks the rounding. ".0" to ".000" give
        /// one to three decimals. "" rounds to a whole number. "0" to "0000" round to tens through
        /// ten-thousands. Any other format falls back to value.ToString().
        /// </summary>
        public string Format(float value, string format)
        {
            string clearFormat = format;
            switch (clearFormat){
                case ".000":
                    return value.ToString("F3");
                case ".00":
                    return value.ToString("F2");
                case ".0":
                    return value.ToString("F1");
                case "":
                    return value.ToString("F0");
                case "0":
                    // This rounds to the nearest ten by dividing, formatting with no decimals,
                    // parsing the text back and multiplying. For example, 1234.5 becomes 123.45,
                    // then "123", then 1230. It relies on the current culture both when formatting
                    // and when parsing.
                    return (double.Parse((value / 10d).ToString("F0")) * 10d).ToString();
                case "00":
                    return (double.Parse((value / 100d).ToString("F0")) * 100d).ToString();
                case "000":
                    return (double.Parse((value / 1000d).ToString("F0")) * 1000d).ToString();
                case "0000":
                    return (double.Parse((value / 10000d).ToString("F0")) * 10000d).ToString();
                default:
                    return value.ToString();
            }
        }

    }
}

// weldeMex.ViewsEditors.cs.drasaVo.PropertyColor
using System.Drawing;
using System.IO;

namespace weldeMex.drasaVo {
    /// <summary>
    /// Класс свойства цвета
    /// </summary>
    public class PropertyColor : Property {
        // Свойства

        /// <summary>
        /// Значение
        /// </summary>
        public Color Value { get; set; }

        #region Конструкторы

        /// <summary>
        /// Конструктор по умолчанию
        /// </summary>
        public PropertyColor()
            : base(Property.TYPE_COLOR) {
        }

        #endregion

        /// <summary>
        /// Запись в бинарный файл
        /// </summary>
        /// <param name="writer">Последовательный писатель</param>
        public override void Write(BinaryWriter writer) {
            // базовый метод
            base.Write(writer);
            // запись значения
            writer.Write(Value.ToArgb());
        }

        /// <summary>
        /// Чтение свойств из бинарного файла
        /// </summary>
        /// <param name="reader">Последовательный читатель</param>
        public override void ReadProperties(BinaryReader reader) {
            // базовый метод
            base.ReadProperties(reader);
            // чтение значения
            Value = Color.FromArgb(reader.ReadInt32());
        }

        /// <summary>
        /// Получить строку из свойства
        /// </summary>
        /// <returns>Строка со значением свойства</returns>
        public override string ToString() {
            // A colour property has no text form, so this returns an empty string and callers must
            // not count on it for display.
            return "";
        }

        /// <summary>
        /// Копирование свойства в другое
        /// </summary>
        /// <param name="property">Другое свойство</param>
        public override void AssignTo(Property property) {
            ((PropertyColor)property).Value = Value;
        }

        /// <summary>
        /// Обмен значениями между текущим объектом и другим
        /// </summary>
        /// <param name="property">Свойство</param>
        public override void Swap(Property property) {
            // временное хранилище
            Color temp = Value;
            // обмен
            Value = ((PropertyColor)property).Value;
            ((PropertyColor)property).Value = temp;
        }

        /// <summary>
        /// Идентично ли другому
        /// </summary>
        /// <param name="property">Свойство</param>
        /// <returns>Результат проверки</returns>
        public override bool IsEqual(Property property) {
            // базовый метод
            bool b = base.IsEqual(property);
            // временная ссылка
            if (b) {
                // Color equality compares the stored value, name and known-colour state, not only
                // the ARGB value. A colour read back with FromArgb may therefore differ from a
                // named colour that has the same ARGB.
                PropertyColor propertyColor = property as PropertyColor;
                b = propertyColor != null && Value == propertyColor.Value;
            }
            // обратно
            return b;
        }
    }

}

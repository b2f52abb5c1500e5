// weldeMex.ViewsEditors.cs.drasaVo.RectangleParameterizedBlock
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;

namespace weldeMex.drasaVo {
    /// <summary>
    /// Класс прямоугольного параметризованного блока
    /// </summary>
    public class RectangleParameterizedBlock : ParameterizedBlock, ISize {
        /// <summary>
        /// Размер
        /// </summary>
        private SizeF _size = SizeF.Empty;

        #region ISize
        /// <summary>
        /// Размер
        /// </summary>
        public virtual SizeF Size {
            // This size belongs to the block itself and is separate from the sizes of the inner
            // items. It is saved after the base block data.
            get { return _size; }
            set { _size = value; }
        }

        /// <summary>
        /// Ширина
        /// </summary>
        public virtual float Width {
            get { return _size.Width; }
            // This writes into the field directly, because assigning through the Size property
            // would only change a copy of the struct.
            set { _size.Width = value; }
        }

        /// <summary>
        /// Высота
        /// </summary>
        public virtual float Height {
            get { return _size.Height; }
            set { _size.Height = value; }
        }
        #endregion

        /// <summary>
        /// Конструктор по умолчанию
        /// </summary>
        public RectangleParameterizedBlock()
            : base(ENTITY_RECTANGLE_PARAMETERIZED_BLOCK) {
        }

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="specification">Спецификация</param>
        public RectangleParameterizedBlock(ParameterizedBlockSpecification specification, Draft draft)
            : base(ENTITY_RECTANGLE_PARAMETERIZED_BLOCK, specification, draft) {
            // размер
            Size = specification.DefaultSize;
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
                RectangleParameterizedBlock rectanglePararmetizedBlock =
                        entity as RectangleParameterizedBlock;
                // идентична ли
                b = rectanglePararmetizedBlock != null &&
                        rectanglePararmetizedBlock.Size == Size;
            }
            // обратно
            return b;
        }

        /// <summary>
        /// Запись свойств в бинарный поток
        /// </summary>
        /// <param name="writer">Бинарный писатель</param>
        protected override void WriteProperties(BinaryWriter writer) {
            // базовый метод
            base.WriteProperties(writer);
            // запись свойств
            writer.Write(Width);
            // The width and height come last, after the user property list. ReadProperties depends
            // on the same order.
            writer.Write(Height);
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
            // Both values are read after the base block has read its property count and
            // properties.
            Height = reader.ReadSingle();
        }
    }

}

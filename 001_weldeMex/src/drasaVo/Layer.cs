// weldeMex.ViewsEditors.cs.drasaVo.Layer
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;

namespace weldeMex.drasaVo {

    /// <summary>
    /// Класс слоя
    /// </summary>
    public class Layer : EntitiesCollection, IDisposable {
        // Поля

        /// <summary>
        /// Шрифт для обхода ошибки GDI+
        /// </summary>
        private Font _font;

        // Свойства

        /// <summary>
        /// Видимый
        /// </summary>
        public bool Visible { get; set; }

        /// <summary>
        /// Выбираемый
        /// </summary>
        public bool Selectable { get; set; }

        /// <summary>
        /// Цвет контуров для выбора
        /// </summary>
        public Color Color { get; set; }

        /// <summary>
        /// Наименование
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Пользовательские данные
        /// </summary>
        public object Tag { get; set; }

        /// <summary>
        /// Внутренний идентикатор для сериализации
        /// </summary>
        internal ulong internalID { get; set; }

        // Методы

        /// <summary>
        /// Конструктор
        /// </summary>
        public Layer() {
            // доступность
            Visible = Selectable = true;
            // цвет
            Color = Color.Transparent;
            // имя
            Name = "Слой";
            // шрифт для обхода ошибки GDI+
            _font = new Font(FontFamily.GenericSansSerif, 8.25f);
        }

        /// <summary>
        /// Освобождение ресурсов
        /// </summary>
        public virtual void Dispose() {
            // освобождение шрифта
            _font.Dispose();
            // освобождение ссфлок на объекты
            foreach (Entity entity in this) entity.Dispose();
        }

        /// <summary>
        /// Копирование слоя
        /// </summary>
        /// <returns>Копия слоя</returns>
        public Layer Clone() {
            // создание слоя
            Layer layer = new Layer();
            // задание свойств
            layer.Visible = Visible;
            // The internalID is not copied, so the clone is given a fresh id the first time it is
            // written.
            layer.Selectable = Selectable;
            // The Tag is not copied. The clone's font is its own, created in its constructor.
            layer.Color = Color;
            layer.Name = Name;
            // перебор объектов
            foreach (Entity entity in this)
                layer.Add(entity.Clone());
            // возврат
            return layer;
        }
        #region Сериализация

        /// <summary>
        /// Записать слой в двоичный поток
        /// </summary>
        /// <param name="writer">Бинарный писатель</param>
        public virtual void Write(BinaryWriter writer) {
            // распределение идентификатора
            if (internalID == 0UL)
                internalID = Draft._internalID++;
            // запись ссылочного параметра
            writer.Write(internalID);
            // запись имени
            writer.Write(Name);
            // запись цвета
            writer.Write(Color.ToArgb());
            // запись флага видимости
            writer.Write(Visible);
            // запись флага доступности
            writer.Write(Selectable);
            // число объектов
            writer.Write(Count);
            // запись объектов
            foreach (Entity entity in this) entity.Write(writer);
        }

        /// <summary>
        /// Прочитать слой из двоичного потока
        /// </summary>
        /// <param name="reader">Бинарный читатель</param>
        public virtual void Read(BinaryReader reader) {
            // чтение ссылочного параметра
            internalID = reader.ReadUInt64();
            // чтение имени
            Name = reader.ReadString();
            // чтение цвета
            Color = Color.FromArgb(reader.ReadInt32());
            // чтение флага видиомости
            Visible = reader.ReadBoolean();
            // чтение флага доступности
            Selectable = reader.ReadBoolean();
            // очистка от предыдущих объектов
            foreach (Entity entity in this) entity.Dispose();
            // The old entities are disposed before Clear. Clear only unlinks them, and the list
            // still holds them when they are disposed.
            Clear();
            // число объектов
            int count = reader.ReadInt32();
            // чтение объектов
            while (count-- > 0) {
                // читаем объект
                Entity entity = Entity.Read(reader);
                // заносим в слой
                Add(entity);
            }
        }
        #endregion

        /// <summary>
        /// Отрисовка слоя
        /// </summary>
        /// <param name="graphics">Поверхность отрисовки</param>
        /// <param name="rectangle">Область экрана</param>
        /// <param name="region">Область отсечения</param>
        /// <param name="angle">Угол поворота</param>
        /// <param name="scale">Масштаб</param>
        /// <param name="offset">Смещение курсора</param>
        public virtual void Render(Graphics graphics, RectangleF rectangle,
                Region region, float angle, float scale, PointF offset) {
            // сохранение старой области
            Region oldRegion = graphics.Clip;
            // The previous clip is restored in finally, so an exception during rendering does not
            // leave the caller's Graphics clipped.
            try {
                // установка области пересечения
                Region ownRegion = region == null ? Geometry.CalcRegion(rectangle, angle) : null;
                graphics.Clip = region ?? ownRegion;
                // вычисление суммарной матрицы преобразования
                using (Matrix matrix = Geometry.CalcMatrix(rectangle.Location,
                        angle, scale, offset)) {
                    // отрисовка содержимого слоя
                    Render(graphics, matrix);
                    // освобождение области отсечения
                    if (ownRegion != null) ownRegion.Dispose();
                }
            }
            finally {
                // восстановление старой области
                graphics.Clip = oldRegion;
            }
        }

        /// <summary>
        /// Отрисовка слоя
        /// </summary>
        /// <param name="graphics">Поверхность отрисовки</param>
        /// <param name="matrix">Матрица преобразований</param>
        protected internal virtual void Render(Graphics graphics, Matrix matrix) {
            // ошибка GDI+
            SomeErrorInGdi();
            // если цвет слоя прозрачный, то...
            if (Color.A == 0) {
                // рисовать объекты цветами, заданными в них
                int i = -1;
                // This loop restarts after any exception from one entity and carries on from the
                // next index. i has already passed the failing entity, so a throwing entity is
                // skipped and does not stop the whole layer from drawing.
                while (true) {
                    try {
                        // i starts at -1 and is incremented before the test, so the first pass
                        // covers indexes 0 to Count-1.
                        while ((i = i + 1) < Count) {
                            // ссылка на объект
                            Entity entity = this[i];
                            // рисуется только если видим
                            if (entity.Visible)
                                entity.Render(graphics, matrix);
                        }
                    }
                    catch {
                        // при ошибке продолжить со следующего объекта
                        continue;
                    }
                    // This break is reached only once every entity has been tried.
                    break;
                }
                // A transparent layer colour means each entity draws with its own colours. The
                // override path below runs only when the layer colour is not transparent.
                return;
            }
            // создание карандаша
            PenForeground pen = new PenForeground();
            // The pen is disposed in finally, whatever happens with the entities.
            try {
                // задание цвета
                pen.Color = Color;
                // рисование объектов
                foreach (Entity entity in this)
                    // рисуется только если видим
                    if (entity.Visible)
                        try {
                            // привязки
                            Foreground foreground = entity.Foreground;
                            // The entity's own foreground and background are kept here so they can
                            // be put back after drawing with the layer colour.
                            Background background = entity.Background;
                            // задействованный в операции текстовый блок
                            StringEntity stringEntity = entity as StringEntity;
                            // временное назначение привязок
                            if (stringEntity == null) {
                                // A non-text entity is drawn outline only, in the layer colour,
                                // with no fill.
                                entity.Foreground = pen;
                                // The entity's own foreground and background are put back in the
                                // finally below, even if Render throws.
                                entity.Background = null;
                            }
                            else {
                                // A string with no foreground keeps none. Its text is drawn only
                                // when it had one.
                                if (foreground != null)
                                    stringEntity.Foreground = pen;
                                // The string's box is filled with the layer colour. This
                                // background is created for each entity and disposed right after
                                // drawing.
                                stringEntity.Background = new SolidBackground(Color);
                            }
                            // отрисовка со временными привязками
                            try {
                                entity.Render(graphics, matrix);
                            }
                            finally {
                                // обратное назначение привязок
                                if (stringEntity == null) {
                                    entity.Foreground = foreground;
                                    entity.Background = background;
                                }
                                else {
                                    // The temporary background is disposed before the original is put
                                    // back, so the entity never holds a disposed background.
                                    stringEntity.Background.Dispose();
                                    stringEntity.Foreground = foreground;
                                    stringEntity.Background = background;
                                }
                            }
                        }
                        catch {
                        }
            }
            finally {
                // освобождение карандаша
                if (pen != null) ((IDisposable)pen).Dispose();
            }
        }

        /// <summary>
        /// Получить объект, к чьему контуру
        /// находится указанная точка
        /// </summary>
        /// <param name="point">Точка</param>
        /// <param name="pen">Карандаш проверки</param>
        /// <returns>Объект слоя или ссылка на null, когда объектов нет</returns>
        public Entity GetEntityOutlineAt(PointF point, Pen pen) {
            // для доступа к очерредному по счету объекту
            for (int i = Count - 1; i >= 0; i--) {
                // находится ли точка в контуре объекта
                if (this[i].IsAtOutline(point, pen))
                    // вернуть найденный объект
                    return this[i];
            }
            // объект, содержащий точку не найден
            return null;
        }

        /// <summary>
        /// Получить объект, содержащий указанную точку
        /// </summary>
        /// <param name="point">Точка</param>
        /// <returns>Объект слоя или ссылка на null, когда объектов нет</returns>
        public Entity GetEntityAt(PointF point) {
            // для доступа к очерредному по счету объекту
            for (int i = Count - 1; i >= 0; i--) {
                // видим ли точка в соответствующих координатах (рисунок)
                if (this[i].IsVisible(point))
                    // вернуть найденный объект
                    return this[i];
            }
            // объект, содержащий точку не найден
            return null;
        }

        /// <summary>
        /// Получить индекс позиции объекта
        /// </summary>
        /// <param name="spec">Спецификация</param>
        /// <param name="startIndex">Начальный индекс</param>
        /// <returns>Индекс или -1 если позиции нет</returns>
        public int GetIndexOf(BlockSpecification spec, int startIndex) {
            // перебор объектов
            for (int i = startIndex; i < Count; i++) {
                // блок
                Block block = this[i] as Block;
                // если этот объект нужный экземпляр блока
                if (block != null && block.SpecificationID == spec.ID)
                    // вернуть его индекс
                    return i;
            }
            // экземпляр блока не найден
            return -1;
        }

        #region Переопределения коллекции Entities

        /// <summary>
        /// Очистка
        /// </summary>
        public override void Clear() {
            // обнуления слоя объектов
            foreach (Entity entity in this) {
                // The entities are detached first, before the list is emptied, so none of them
                // keeps a reference to this layer.
                entity.Layer = null;
                entity.Index = -1;
            }
            // очистка объектов
            base.Clear();
        }

        /// <summary>
        /// Добавить объект
        /// </summary>
        /// <param name="item">Объект</param>
        public override void Add(Entity item) {
            // базовый метод
            base.Add(item);
            // текущий слой объекта
            item.Layer = this;
            // индекс объекта
            item.Index = Count - 1;
        }

        /// <summary>
        /// Добавить диапазон объектов
        /// </summary>
        /// <param name="range">Объекты</param>
        public override void AddRange(Entity[] range) {
            // базовый метод
            base.AddRange(range);
            // индекс
            int index = Count - range.Length;
            // перебор объектов
            foreach (Entity entity in range) {
                // текущий слой объекта
                entity.Layer = this;
                // индекс объекта
                entity.Index = index++;
            }
        }

        /// <summary>
        /// Вставить объект по индексу
        /// </summary>
        /// <param name="index">Индекс</param>
        /// <param name="entity">Объект</param>
        public override void Insert(int index, Entity entity) {
            // базовый метод
            base.Insert(index, entity);
            // текущий слой объекта
            entity.Layer = this;
            // перебор всех последующих зарегистрированных
            // объектов
            for (int i = index; i < Count; i++)
                // индекс слоя
                this[i].Index = i;
        }

        /// <summary>
        /// Вставить диапазон объектов по индексу
        /// </summary>
        /// <param name="index">Индекс</param>
        /// <param name="range">Объекты</param>
        public override void InsertRange(int index, Entity[] range) {
            // базовый метод
            base.InsertRange(index, range);
            // перебор вставленных объектов
            foreach (Entity entity in range) {
                // текущий слой объекта
                entity.Layer = this;
                // индекс объекта
                entity.Index = index++;
            }
            // перебор всех последующих зарегистрированных
            // объектов
            for (int i = index; i < Count; i++)
                // индекс слоя
                this[i].Index = i;
        }

        /// <summary>
        /// Удалить объект
        /// </summary>
        /// <param name="item">Объект</param>
        /// <returns>Объект найден и удален</returns>
        public override bool Remove(Entity item) {
            // текущий индекс
            int index = item.Index;
            // базовый метод
            if (base.Remove(item)) {
                // обнуление слоя
                item.Layer = null;
                // обнуление индекса
                item.Index = -1;
                // перебор всех последующих зарегистрированных
                // объектов
                for (int i = index; i < Count; i++)
                    // индекс слоя
                    this[i].Index--;
                // успех
                return true;
            }
            // неудача
            return false;
        }

        /// <summary>
        /// Удалить объект по индексу
        /// </summary>
        /// <param name="index">Индекс</param>
        public override void RemoveAt(int index) {
            // удаляемый объект
            Entity entity = this[index];
            // базовый метод
            base.RemoveAt(index);
            // обнуление слоя
            entity.Layer = null;
            // обнуление индекса
            entity.Index = -1;
            // перебор всех последующих зарегистрированных
            // объектов
            for (int i = index; i < Count; i++)
                // индекс слоя
                this[i].Index--;
        }

        /// <summary>
        /// Удалить диапазон объектов
        /// </summary>
        /// <param name="index">Индекс</param>
        /// <param name="count">Счетчик</param>
        public override void RemoveRange(int index, int count) {
            // перебор удаляемых объектов
            for (int i = 0; i < count; i++) {
                // текущий объект
                Entity entity = this[index + i];
                // обнуление слоя
                entity.Layer = null;
                // обнуление индекса
                entity.Index = -1;
            }
            // базовый метод
            base.RemoveRange(index, count);
            // перебор всех последующих зарегистрированных
            // объектов
            for (int i = index; i < Count; i++)
                // индекс слоя
                this[i].Index = i;
        }
        #endregion

        /// <summary>
        /// Кавалерийский наскок на GDI+
        /// </summary>
        private void SomeErrorInGdi() {
            // ошибка непопятная, но есть вот здесь
            // если нет DrawString, то элемент PictureBox
            // не перерисовывается
            // создание фиктивного изображения
            using (Bitmap bitmap = new Bitmap(1, 1))
            // GDI+ способен забыть даже себя
            using (Graphics graphics = Graphics.FromImage(bitmap)) {
                // включение сглаживания
                graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
                // развлекаем GDI+, заставляя его вычислять что-то
                graphics.DrawString(" ", _font, Brushes.Black, Point.Empty);
            }
        }
    }

}

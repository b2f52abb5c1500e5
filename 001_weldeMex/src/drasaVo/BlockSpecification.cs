/*
 * Holds a named, serializable list of entities that block instances refer to, and creates those
 * instances from it. The entity list is either stored inline or, when ExternalLibrary is set,
 * replaced in the stream by just the library path, so Write and Read must agree on that flag
 * before any entity data. Write assigns internalID from the static counter on Draft the first time
 * the specification is saved. Clone deep-copies the entities but leaves internalID and Tag at
 * their defaults, and Dispose disposes every entity before emptying the list.
 */
using System.Collections.Generic;
using System.IO;

namespace weldeMex.drasaVo
{
    /// <summary>
    /// Представляет спецификацию блока
    /// </summary>
    public class BlockSpecification : IList<Entity>, System.IDisposable, System.ICloneable
    {
        #region Свойства

        /// <summary>
        /// Возвращает или задает идентификатор
        /// </summary>
        public string ID { get; set; }
        /// <summary>
        /// Возвращает или задает внутренний идентификатор
        /// </summary>
        internal ulong internalID { get; set; }
        /// <summary>
        /// Возвращает или задает пользовательский объект
        /// </summary>
        public object Tag { get; set; }
        /// <summary>
        /// Возвращает или задает внешнюю библиотеку
        /// </summary>
        public string ExternalLibrary { get; set; }

        #endregion

        #region Методы

        /// <summary>
        /// Создает блок для чертежа
        /// </summary>
        /// <param name="draft">Чертеж, в котором будет создан блок</param>
        /// <returns>Созданный блок</returns>
        public virtual Block CreateBlock(Draft draft)
        {
            // The block keeps both the ID and the object reference. Draft.CorrectReferences later
            // looks the specification up again by SpecificationID, so the two must name the same
            // specification.
            return new Block() {SpecificationID = ID, Specification = this, Draft = draft};
        }

        #endregion

        #region Реализация интерфейса IList<Entity>

        public int Count { get { return _items.Count; } }
        public bool IsReadOnly { get { return false; } }
        public void Add(Entity item) { _items.Add(item); }
        public void Clear() { _items.Clear(); }
        public bool Contains(Entity item) { return _items.Contains(item); }
        public void CopyTo(Entity[] array, int arrayIndex) { _items.CopyTo(array, arrayIndex); }
        public int IndexOf(Entity item) { return _items.IndexOf(item); }
        public void Insert(int index, Entity item) { _items.Insert(index, item); }
        public bool Remove(Entity item) { return _items.Remove(item); }
        public void RemoveAt(int index) { _items.RemoveAt(index); }
        /// <summary>
        /// The iterator walks the live list, so adding or removing entities while enumerating makes
        /// List's enumerator throw on its next step.
        /// </summary>
        public IEnumerator<Entity> GetEnumerator() { foreach (var e in _items) yield return e; }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }

        public virtual void Dispose()
        {
            // Each entity is disposed before Clear, and the specification itself stays usable, but
            // empty, afterwards.
            foreach (var e in this) e.Dispose();
            Clear();
        }

        #endregion

        #region Реализация интерфейса IList<Entity>

        public Entity this[int index]
        {
            get { return _items[index]; }
            set { _items[index] = value; ; }
        }

        #endregion

        #region Методы (ввод/вывод и дублирование/сравнение)

        /// <summary>
        /// Производит запись в переданный BinaryWriter
        /// </summary>
        /// <param name="writer">BinaryWriter для записи</param>
        public virtual void Write(BinaryWriter writer)
        {
            writer.Write(ID);
            // A flag int selects the layout. A 0 means the entity count and the entities follow
            // inline. A 1 means only the library path follows and no entities are written, because
            // Draft.ResolveExternalBlocks reloads them from that library during Read.
            if (ExternalLibrary == null)
            {
                writer.Write((int)0);
                writer.Write(_items.Count);
                foreach (var entity in _items) entity.Write(writer);
            }
            else
            {
                writer.Write((int)1);
                writer.Write(ExternalLibrary);
            }
            // An ID is drawn from the shared counter only on the first write. For example, if the
            // counter is 1000, internalID becomes 1000 and the counter 1001, and later saves reuse
            // 1000.
            if (internalID == 0) internalID = Draft._internalID++;
            writer.Write(internalID);
        }

        /// <summary>
        /// Производит чтение из переданного BinaryReader
        /// </summary>
        /// <param name="reader">BinaryReader для чтения</param>
        public virtual void Read(BinaryReader reader)
        {
            ID = reader.ReadString();
            // Existing entities are dropped first, so Read replaces the list rather than appending
            // to it. ExternalLibrary is assigned only in the external branch; in the inline branch
            // it keeps whatever value it had before.
            _items.Clear();
            if (reader.ReadInt32() == 0)
            {
                var count = reader.ReadInt32();
                while (count-- > 0) _items.Add(Entity.Read(reader));
            }
            else
            {
                ExternalLibrary = reader.ReadString();
            }
            internalID = reader.ReadUInt64();
        }

        /// <summary>
        /// Дублирует объект
        /// </summary>
        /// <returns>Дубликат объекта</returns>
        public virtual object Clone()
        {
            var clone = new BlockSpecification();
            clone.ID = ID;
            clone.ExternalLibrary = ExternalLibrary;
            foreach (var entity in _items) clone.Add(entity.Clone());
            return clone;
        }

        /// <summary>
        /// Определяет, является ли заданная спецификация эквивалентной текущей
        /// </summary>
        /// <param name="specification">Спецификация для сравнения</param>
        /// <returns>True, если спецификация эквивалентна текущей, иначе - False</returns>
        public virtual bool IsEqual(BlockSpecification specification)
        {
            var specification1 = specification as BlockSpecification;
            // Equal means the same ID, the same entity count, the same runtime type, and then
            // pairwise entity equality in list order. A null argument yields false, and
            // short-circuiting keeps GetType from being called on it.
            var result = specification1 != null && ID == specification1.ID && _items.Count == specification1.Count &&
                GetType() == specification.GetType();
            if (result)
            {
                for (var i = 0; i < _items.Count; i++)
                    if (!_items[i].IsEqual(specification1[i])) return false;
            }
            return result;
        }

        public bool ContainsStringsOnly()
        {
            // An empty specification returns true, since the loop has nothing to reject.
            foreach (var item in this)
                if (item.Type != Entity.ENTITY_STRING) return false;
            return true;
        }

        #endregion

        #region Поля

        /// <summary>
        /// Представляет внутреннее хранилище объектов спецификации блока
        /// </summary>
        private List<Entity> _items = new List<Entity>();

        #endregion
    }
}

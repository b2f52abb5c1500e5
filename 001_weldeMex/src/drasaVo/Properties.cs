/*
 * Holds a block's properties in order, and copies, compares and stores them as a whole by calling
 * the matching method of each element. Write puts the count first, and Read uses that count to
 * know how many properties follow.
 */
using System.Collections.Generic;
using System.IO;

namespace weldeMex.drasaVo
{
    /// <summary>
    /// Список свойств параметризованного блока. В файле: количество, затем каждое свойство.
    /// </summary>
    public class Properties : List<Property>
    {
        /// <summary>
        /// Полная копия: каждое свойство клонируется
        /// </summary>
        public object Clone()
        {
            Properties clone = new Properties();
            foreach (Property property in this) clone.Add(property.Clone());
            return clone;
        }

        public bool IsEqual(Properties properties)
        {
            // Order matters: the same properties in a different order compare unequal.
            if (properties == null || properties.Count != Count) return false;
            for (int i = 0; i < Count; i++)
                if (!this[i].IsEqual(properties[i])) return false;
            return true;
        }

        public void Write(BinaryWriter writer)
        {
            writer.Write(Count);
            foreach (Property property in this) property.Write(writer);
        }

        public void Read(BinaryReader reader)
        {
            Clear();
            int count = reader.ReadInt32();
            while (count-- > 0) Add(Property.Read(reader));
        }
    }
}

using System;
using System.Drawing;
using System.Collections.Generic;
using System.IO;

namespace weldeMex.drasaVo
{
    /// <summary>
    /// Represents a collection of unique drawing fonts and tool for working with them.
    /// </summary>
    public class Fonts : IList<Font>, IDisposable, ICloneable
    {
        public object Tag { get; set; }

        /// <summary>
        /// Gets the number of elements contained in the collection.
        /// </summary>
        public int Count
        {
            get { return _list.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public void Add(Font item)
        {
            _list.Add(item);
        }

        public void Clear()
        {
            _list.Clear();
        }
        
        public bool Contains(Font item)
        {
            return _list.Contains(item);
        }

        public void CopyTo(Font[] array, int arrayIndex)
        {
            _list.CopyTo(array, arrayIndex);
        }

        public int IndexOf(Font item)
        {
            return _list.IndexOf(item);
        }

        public void Insert(int index, Font item)
        {
            _list.Insert(index, item);
        }

        public bool Remove(Font item)
        {
            return _list.Remove(item);
        }

        public void RemoveAt(int index)
        {
            _list.RemoveAt(index);
        }

        public IEnumerator<Font> GetEnumerator()
        {
            // Enumeration runs over the live list, so changing the collection while iterating
            // throws.
            foreach (Font item in _list)
                yield return item;
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Fonts are disposed, not merely removed, so anything still referencing one of them is
        /// left holding a disposed font.
        /// </summary>
        public void Dispose()
        {
            foreach (Font font in _list)
                font.Dispose();

            Clear();
        }

        /// <summary>
        /// Gets a font at specified position in the collection.
        /// </summary>
        /// <param name="index">The zero-based index of <see cref="Font"/>
        /// to get.</param>
        /// <returns>A <see cref="Font"/> at specified position in the collection.</returns>
        public Font this[int index]
        {
            get { return _list[index]; }
            set { _list[index] = value; }
        }

        /// <summary>
        /// Adds a font if that is unique and return its position in the collection
        /// if it is not unique.
        /// </summary>
        /// <param name="font">A <see cref="Font"/> to add.</param>
        /// <returns>A position of font in the collection.</returns>
        public int AddFont(Font font)
        {
            // Uniqueness is judged by family name, size and style, not by reference. For example,
            // two separate Arial 10 Bold instances resolve to the same index.
            int index = Find(font);

            if (index == -1)
            {
                Add(font);
                // The font was appended, so its index is Count - 1.
                return Count - 1;
            }
            else
                return index;
        }

        /// <summary>
        /// Copies the elements of the collection to a new array.
        /// </summary>
        /// <returns>An array containing <see cref="Font"/> element.</returns>
        public Font[] ToArray()
        {
            return _list.ToArray();
        }

        /// <summary>
        /// Gets unique fonts of collection of entity objects.
        /// </summary>
        /// <param name="entities">Collection of entity objects.</param>
        /// <returns>Array of unique fonts.</returns>
        public static Font[] GetUsedFonts(ICollection<Entity> entities)
        {
            // The returned array holds the entities' own Font instances, not copies. The temporary
            // collection is never disposed.
            Fonts fonts = new Fonts();

            foreach (Entity entity in entities)
            {
                StringEntity se = entity as StringEntity;
                if (se != null)
                    if (fonts.Find(se.Font) == -1)
                        fonts.Add(se.Font);

                ParameterizedBlock pb = entity as ParameterizedBlock;
                if (pb != null)
                {
                    // Parameterized blocks are searched recursively, and their fonts are merged
                    // with the same uniqueness rule.
                    Font[] items = GetUsedFonts(pb);
                    foreach (Font font in items)
                        fonts.AddFont(font);
                }
            }
            
            return fonts.ToArray();
        }

        /// <summary>
        /// Stores fonts information to a stream.
        /// </summary>
        /// <param name="writer">A binary writer to save data to a stream.</param>
        public void Write(BinaryWriter writer)
        {
            // The layout is an int count, then per font the family name, float size and int style.
            // The size unit is not stored.
            writer.Write(this.Count);

            foreach (Font font in this)
            {
                writer.Write(font.FontFamily.Name);
                writer.Write(font.Size);
                writer.Write((int)font.Style);
            }
        }

        /// <summary>
        /// Restores fonts information from a stream.
        /// </summary>
        /// <param name="reader">Binary reader to read data.</param>
        public void Read(BinaryReader reader)
        {
            int count = reader.ReadInt32();
            // Read appends to the existing items without clearing or deduplicating. A count of
            // zero or less reads nothing.
            while (count-- > 0)
            {
                string font = reader.ReadString();
                float size = reader.ReadSingle();
                FontStyle style = (FontStyle)reader.ReadInt32();
                // This constructor uses points as the unit. A family that is not installed falls
                // back to a default family instead of failing.
                Font f = new Font(font, size, style);
                Add(f);
            }
        }

        /// <summary>
        /// Creates a new object that is a copy of the current instance.
        /// </summary>
        /// <returns>A new object that is a copy of this instance.</returns>
        public object Clone()
        {
            Fonts fonts = new Fonts();

            // Each font is cloned, so disposing the copy does not affect this collection. Tag is
            // not copied.
            foreach (Font font in _list)
                fonts.Add((Font)font.Clone());

            return fonts;
        }

        /// <summary>
        /// Finds specified font in this <see cref="Fonts"/>
        /// </summary>
        /// <param name="font">A specified font</param>
        /// <returns>A position of specified font.</returns>
        private int Find(Font font)
        {
            for (int i = 0; i < Count; i++)
            {
                Font f = this[i];
                // Size is compared exactly as a float, so 10f and 10.0001f count as different
                // fonts.
                if (f.FontFamily.Name == font.FontFamily.Name &&
                    f.Size == font.Size &&
                    f.Style == font.Style)
                    return i;
            }
            return -1;
        }

        private List<Font> _list = new List<Font>();
    }
}

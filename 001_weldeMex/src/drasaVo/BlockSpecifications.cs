/*
 * Keeps BlockSpecification objects in a dictionary keyed by their ID, so membership, removal and
 * lookup go by ID rather than by reference. Write and Read must use the same format: an entry
 * count, then for each entry an int flag (1 for ParameterizedBlockSpecification, 0 otherwise)
 * followed by that entry's own data. The collection also clones each member, disposes each member,
 * and finds the specifications whose blocks refer to a given one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace weldeMex.drasaVo
{
    public class BlockSpecifications : ICollection<BlockSpecification>, IDisposable, ICloneable
    {
        /// <summary>
        /// Dictionary.Add throws ArgumentException when an item with the same ID is already
        /// present.
        /// </summary>
        private Dictionary<string, BlockSpecification> items = new Dictionary<string, BlockSpecification>();

        public object Tag { get; set; }

        #region ICollection<BlockSpecification> Members

        public int Count
        {
            get { return items.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public void Add(BlockSpecification item)
        {
            items.Add(item.ID, item);
        }

        public void Clear()
        {
            items.Clear();
        }

        public bool Contains(BlockSpecification item)
        {
            return items.ContainsKey(item.ID);
        }

        public void CopyTo(BlockSpecification[] array, int arrayIndex)
        {
            items.Values.CopyTo(array, arrayIndex);
        }

        public bool Remove(BlockSpecification item)
        {
            return items.Remove(item.ID);
        }

        #endregion

        #region IEnumerable<BlockSpecification> Members

        /// <summary>
        /// Walks the keys and looks each value up, so changing the collection during the loop
        /// throws InvalidOperationException. The order is the dictionary's order, which is not
        /// guaranteed.
        /// </summary>
        public IEnumerator<BlockSpecification> GetEnumerator()
        {
            foreach (string id in items.Keys)
            {
                yield return items[id];
            }
        }

        #endregion

        #region IEnumerable Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Each member is disposed before the dictionary is emptied, so the collection is empty
        /// afterwards.
        /// </summary>
        public virtual void Dispose()
        {
           foreach(BlockSpecification s in this)
           {
               s.Dispose();
           }
            Clear();
        }

        #endregion

        /// <summary>
        /// TryGetValue leaves result null when the key is absent, so a missing ID gives null rather
        /// than an exception.
        /// </summary>
        public BlockSpecification Find(string key)
        {
            BlockSpecification result=null;
            items.TryGetValue(key, out result);
            return result;
        }

        public void Write(BinaryWriter writer)
        {
            writer.Write(Count);
            foreach (BlockSpecification spec in this)
            {
                // Read uses this flag to build the right type before calling its Read. The check
                // uses "is", so any subclass of ParameterizedBlockSpecification also writes 1.
                if(spec is ParameterizedBlockSpecification)writer.Write((int)1);
                else writer.Write((int)0);

                spec.Write(writer);
            }
        }

        public void Read(BinaryReader reader)
        {
            // Loading replaces the current contents. A repeated ID in the stream makes Add throw,
            // which leaves only the entries read before it.
            Clear();

            int count = reader.ReadInt32();
            while (count-- > 0)
            {
                BlockSpecification spec;

                if (reader.ReadInt32() == 1)
                {
                    spec = new ParameterizedBlockSpecification();
                }
                else
                {
                    spec = new BlockSpecification();
                }

                spec.Read(reader);
                Add(spec);
            }

        }

        #region ICloneable Members

        /// <summary>
        /// Each member is copied through its own Clone. Tag is not copied.
        /// </summary>
        public virtual object Clone()
        {
            BlockSpecifications result=new BlockSpecifications();

            foreach (BlockSpecification spec in items.Values)
            {
                result.Add((BlockSpecification)spec.Clone());
            }

            return result;
        }

        #endregion

        /// <summary>
        /// The inner loop does not stop at the first match. For example, if spec A holds two blocks
        /// that refer to B, the result is [A, A].
        /// </summary>
        public BlockSpecification[] GetWhichContainsBlock(BlockSpecification spec)
        {
            List<BlockSpecification> result = new List<BlockSpecification>();
            foreach (BlockSpecification s in this)
            {
                foreach (Entity entity in s)
                {
                    Block block = entity as Block;
                    if (block != null && block.SpecificationID == spec.ID)
                    {
                        result.Add(s);
                    }
                }
            }



            return result.ToArray();
        }

    }
}

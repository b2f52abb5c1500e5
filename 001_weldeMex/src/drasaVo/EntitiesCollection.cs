/*
 * Wraps a List<Entity> as an IList<Entity>. Its mutating members are virtual so that a subclass
 * can intercept additions and removals. Most members forward straight to the list. Clear differs:
 * before emptying the list, it detaches each entity by setting its Layer to null and its Index to
 * -1.
 */
using System;
using System.Collections.Generic;

namespace weldeMex.drasaVo
{
	public class EntitiesCollection : IList<Entity>
	{
		List<Entity> _entities = new List<Entity>();

		#region Collection methods
		#region Access members
		public int Count
		{
			get { return _entities.Count; }
		}

		public bool IsReadOnly { get { return false; } }

		public bool Contains(Entity item)
		{
			return _entities.Contains(item);
		}

		public int IndexOf(Entity entity)
		{
			return _entities.IndexOf(entity);
		}

		public void CopyTo(Entity[] array, int arrayIndex)
		{
			_entities.CopyTo(array, arrayIndex);
		}

		#endregion

		#region Enumerator
		/// <summary>
		/// The iterator walks the live list, so changing the collection during a foreach makes
		/// List's enumerator throw on the next step.
		/// </summary>
		public IEnumerator<Entity> GetEnumerator()
		{
			foreach (Entity entity in _entities)
				yield return entity;
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
		#endregion

		#region Adding, deleting
		public Entity this[int index]
		{
			get { return _entities[index]; }
			set { _entities[index] = value; }
		}

		public virtual void Clear()
		{
			// Detaching runs before _entities.Clear while the members are still reachable; the
			// Remove methods here leave Layer and Index as they are.
			foreach (Entity entity in this)
			{
				entity.Layer = null;
				entity.Index = -1;
			}
			_entities.Clear();
		}

		public virtual void Add(Entity item)
		{
			_entities.Add(item);
		}

		public virtual void AddRange(Entity[] range)
		{
			_entities.AddRange(range);
		}

		public virtual void Insert(int index, Entity entity)
		{
			_entities.Insert(index, entity);
		}

		public virtual void InsertRange(int index, Entity[] range)
		{
			_entities.InsertRange(index, range);
		}

		public virtual bool Remove(Entity item)
		{
			return _entities.Remove(item);
		}

		public virtual void RemoveAt(int index)
		{
			_entities.RemoveAt(index);
		}

		public virtual void RemoveRange(int index, int count)
		{
			_entities.RemoveRange(index, count);
		}

		public void RemoveLast()
		{
			// On an empty collection Count - 1 is -1, and the list throws
			// ArgumentOutOfRangeException.
			RemoveAt(Count - 1);
		}
		#endregion

		public Entity[] ToArray()
		{
			return _entities.ToArray();
		}
		#endregion
	}
}

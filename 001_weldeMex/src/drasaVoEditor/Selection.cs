/*
 * Keeps the ordered list of drawing entities chosen in the DraftEdit and raises Change when the
 * list is modified. BeginUpdate and EndUpdate keep a nesting counter, so calls made inside a
 * batch, including nested batches, hold back their notifications and the outermost EndUpdate
 * raises Change once. Click and rectangle selection read the plus and minus keys from HeldKeys to
 * decide whether to add, remove or replace.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Drawing;
using weldeMex.drasaVo;

namespace weldeMex.drasaVoEditor
{
	public class Selection : IEnumerable
	{
		private List<Entity> _items = new List<Entity>();

		/// <summary>
		/// Nesting depth of BeginUpdate calls. RunChange stays silent while it is above zero, so
		/// every BeginUpdate needs a matching EndUpdate.
		/// </summary>
		private int _updateCount;

		public event EventHandler Change;

		public DraftEdit DraftEdit { get; set; }

		public int Count
		{
			get
			{
				return _items.Count;
			}
		}

		// user32 is not there under Mono: the editor window records the keys held down (KeyPreview).
		internal static readonly HashSet<Keys> HeldKeys = new HashSet<Keys>();
		/// <summary>
		/// Follows the Win32 sign convention: -1 means the key is held, so callers test for a value
		/// below zero.
		/// </summary>
		private static short GetAsyncKeyState(Keys key) { return (short)(HeldKeys.Contains(key) ? -1 : 0); }

        public Selection(DraftEdit draftEdit)
		{
			DraftEdit = draftEdit;
		}

		public Entity this[int index]
		{
			get
			{
				return _items[index];
			}
			// Replaces the item without checking for duplicates and raises no Change.
			set
			{
				_items[index] = value;
			}
		}

		public Entity[] ToArray()
		{
			return _items.ToArray();
		}

		public bool Contains(Entity entity)
		{
			return _items.Contains(entity);
		}

		public bool IsSelected(Entity entity)
		{
			return Contains(entity);
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		private IEnumerator<Entity> GetEnumerator()
		{
			foreach (Entity entity in _items)
			{
				yield return entity;
			}
		}

		public void Clear()
		{
			_items.Clear();
            RunChange();

		}

		public void Select(Entity entity)
		{
			_items.Clear();
			_items.Add(entity);
			RunChange();
		}


		public void Select(Entity[] entities)
		{
			_items.Clear();
			_items.AddRange(entities);
			RunChange();
		}

		public void SelectAll()
		{
			BeginUpdate();
			try
			{
				_items.Clear();
				foreach (Layer layer in DraftEdit.Draft.Layers)
				{
					if (layer.Visible && layer.Selectable)
					{
						foreach (Entity entity in layer)
						{
							if (entity.Visible)
							{
								_items.Add(entity);
							}
						}
					}
				}
			}
			finally
			{
				EndUpdate();
			}
		}

		public void Add(Entity entity)
		{
			if (_items.IndexOf(entity) == -1)
			{
				_items.Add(entity);
				RunChange();
			}
		}

		public void AddToSelected(Entity entity)
		{
			bool exist = (_items.IndexOf(entity) != -1);

			BeginUpdate();

			// Plus adds the entity if it is absent, minus removes it if present, and neither key
			// replaces the selection with this one entity. The pending update keeps Select from
			// notifying, so Change fires once, at EndUpdate.
			if (GetAsyncKeyState(Keys.Add) < 0)
			{
				if (!exist)
				{
					_items.Add(entity);
				}
			}
			else if (GetAsyncKeyState(Keys.Subtract) < 0)
			{
				if (exist)
				{
					_items.Remove(entity);
				}
			}
			else
			{
				Select(entity);
			}

			EndUpdate();
		}
		

		public void SelectRectangle(int x1, int y1, int x2, int y2)
		{
            Rectangle rect = Geometry.NormalizeRectangle(x1, y1, x2, y2);
			Entity[] entities;

			// The drag direction chooses the rule. Dragging from x 10 to 50 takes overlapped
			// entities, and dragging from 50 to 10 takes crossed ones.
			if (x1 < x2)
			{
                entities = DraftEdit.GetOverlappedPrivitives(rect);
			}
			else
			{
                entities = DraftEdit.GetCrossedPrimitives(rect);
			}

			BeginUpdate();

			if (GetAsyncKeyState(Keys.Subtract) < 0)
			{
				TryRemove(entities);
			}
			else
			{
				if (GetAsyncKeyState(Keys.Add) >= 0)
				{
					_items.Clear();
				}

				// Entities already in the selection are skipped, so holding plus never lists
				// them twice.
				foreach (Entity entity in entities)
				{
					if (!_items.Contains(entity))
					{
						_items.Add(entity);
					}
				}
			}

			EndUpdate();
		}


		private void TryRemove(Entity[] entities)
		{
			// Called inside SelectRectangle's batch, the counter goes from 1 to 2 and back to 1,
			// so no Change fires until the outer EndUpdate.
			BeginUpdate();

			foreach (Entity entity in entities)
			{
				TryRemove(entity);
			}

			EndUpdate();
		}

		public void TryRemove(Entity entity)
		{
			int index = _items.IndexOf(entity);

			if (index != -1)
			{
				_items.RemoveAt(index);
				RunChange();
			}
		}

		public void BeginUpdate()
		{
			_updateCount++;
		}

		public void EndUpdate()
		{
			_updateCount--;
			// Change is raised even when the batch changed nothing.
			RunChange();
		}

		private void RunChange()
		{
			if (_updateCount == 0 && Change != null)
			{
				Change(this, EventArgs.Empty);
			}
		}
	}
}

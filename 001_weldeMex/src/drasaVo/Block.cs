/*
 * Places a shared block specification into a drawing: each specification entity is cloned,
 * transformed by the block's mirror flag, angle, scale and location, then drawn or added to a path
 * and disposed. Only the specification ID is saved, so PostDraftRead must look the specification
 * up after loading. Render keeps one area record per visible specification entity, and until it
 * runs, IsVisible without an opaque background returns false.
 */
using System;
using System.IO;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Collections.Generic;

namespace weldeMex.drasaVo
	{
	public class Block : AngleEntity
		{
		#region Свойства

		protected Draft _draft;
		protected string _specificationID;
		public string SpecificationID
			{
			set
				{
				_specificationID = value;
				// Setting the ID also renames the block to the fixed prefix plus the ID.
				Name = "Блок " + _specificationID;
				}
			get { return _specificationID; }
			}

		public BlockSpecification Specification { get; set; }
		public float BlockScale { get; set; }
		public bool Mirrored { get; set; }
		public Draft Draft
			{
			set { _draft = value; }
			get { return _draft; }
			}

		protected List<AreaInfo> _areaInfos = new List<AreaInfo>();

		#endregion

		#region Конструкторы

		public Block () : base (ENTITY_BLOCK)
			{
			BlockScale = 1;
			}

		protected Block(int entityID) : base(entityID)
			{
			BlockScale = 1;
			}
		#endregion

		#region Методы

		public override void PostDraftRead (Draft draft)
			{
			Draft = draft;
			// Only the ID is read from the file; the specification object is resolved here from
			// the draft's block list.
			Specification = draft.Blocks.Find (SpecificationID);
			}

		public override GraphicsPath GetPath()
			{
			return GetPath (Specification);
			}

		protected GraphicsPath GetPath(ICollection<Entity> entities)
			{
			GraphicsPath path = new GraphicsPath();
			// A missing specification gives an empty path, not null.
			if (entities == null)
				return path;
			foreach (Entity e in entities)
				{
				// A clone is transformed so the shared specification entity keeps its coordinates;
				// it is disposed even if building its path fails.
				Entity clone = e.Clone();
				try
					{
					Transform(clone);
					GraphicsPath ePath = clone.GetPath();
					if (ePath != null && ePath.PointCount > 0)
						path.AddPath(ePath, false);
					}
				finally
					{
					if (clone != null) clone.Dispose();
					}
				}
			return path;
			}

		public override void Render(Graphics graphics, Matrix matrix)
			{
			Render (graphics, matrix, Specification);
			}

		protected void Render(Graphics graphics, Matrix matrix, ICollection<Entity> entities)
			{
			// With no own fill or outline, the block is drawn entity by entity and its area is
			// built from theirs; otherwise the base class draws it.
			if (Foreground == null && Background == null)
				{
				ClearAreaInfo();
				GraphicsPath pathWithoutAreaInfo = new GraphicsPath();
				foreach (Entity e in entities ?? new List<Entity>())
					if (e.Visible)
						{
						Entity clone = e.Clone();
						try
							{
							Transform(clone);
							clone.Render(graphics, matrix);
							// The clone's area record is kept in the list and detached from the
							// clone before disposal.
							_areaInfos.Add(clone._areaInfo);
							if (clone._areaInfo.AreaPath != null && clone._areaInfo.AreaPath.PointCount > 0)
								pathWithoutAreaInfo.AddPath(clone._areaInfo.AreaPath, false);
							clone._areaInfo = null;
							}
						finally
							{
							if (clone != null) clone.Dispose();
							}
						}
				_areaInfo.Remember(pathWithoutAreaInfo, System.Drawing.Pens.Black);
				}
			else
				base.Render(graphics, matrix);
			}

		public void Transform(Entity entity)
			{
			PointF zero = new PointF(0, 0);
			// Order matters: flip over the horizontal axis, rotate and scale about the
			// specification origin, then move to Location, so the block turns and scales about its
			// insertion point.
			if (Mirrored)
				entity.Mirror(zero, zero + new Size(10, 0), false);
			entity.Rotate(zero, Angle);
			entity.Scale(zero, BlockScale);
			entity.Move(Location.X, Location.Y);
			}

		public override bool IsVisible(PointF point)
			{
			if (Background != null && !Background.IsTransparentForMouseClick())
				return _areaInfo.IsVisible(point);
			// Render stored one area per visible entity, in order. Each is placed into its visible
			// specification entity for the query, then the entity's own area is put back.
			int i = 0;
			for (int j = 0; i < _areaInfos.Count && j < Specification.Count; j++)
				{
				Entity s = Specification[j];
				if (!s.Visible)
					continue;
				AreaInfo s_info = s._areaInfo;
				s._areaInfo = _areaInfos[i++];
				bool result = s.IsVisible(point);
				s._areaInfo = s_info;
				if (result)
					return true;
				}
			return false;
			}

		#region Clone, IsEqual

		public override Entity Clone()
			{
			var clone = base.Clone();
			(clone as Block)._areaInfos = new List<AreaInfo>();
			return clone;
			}

		public override bool IsEqual(Entity entity)
			{
			bool result = base.IsEqual(entity);
			if (result)
				{
				var block = entity as Block;
				result = block != null && SpecificationID == block.SpecificationID &&
					BlockScale == block.BlockScale && Mirrored == block.Mirrored;
				if (result)
					result = Specification.IsEqual(block.Specification);
				}
			return result;
			}
		#endregion

		void ClearAreaInfo()
			{
			foreach (AreaInfo info in _areaInfos)
				info.Clear();
			_areaInfos.Clear();
			}

		public override void Scale(PointF center, float scale)
			{
			base.Scale(center, scale);
			// Scales multiply: scaling by 2 and then by 1.5 leaves BlockScale at 3.
			BlockScale *= scale;
			}

		public override void Mirror(PointF p1, PointF p2, bool doNotMirrorText)
			{
			base.Mirror(p1, p2, doNotMirrorText);
			// Reflecting an orientation over a line at a degrees gives 2a minus the angle; e.g. a
			// horizontal line (a = 0) turns Angle 30 into -30. Mirrored toggles so Transform adds
			// the matching flip.
			float a = (float)(Math.Atan2(p1.Y - p2.Y, p2.X - p1.X) * 180.0 / Math.PI);
			Angle = 2 * a - Angle;
			Mirrored = !Mirrored;
			}

		protected override void WriteProperties (BinaryWriter writer)
			{
			base.WriteProperties (writer);
			writer.Write (SpecificationID);
			writer.Write (BlockScale);
			writer.Write (Mirrored);
			}

		protected override void ReadProperties (BinaryReader reader)
			{
			base.ReadProperties (reader);
			SpecificationID = reader.ReadString ();
			BlockScale = reader.ReadSingle ();
			Mirrored = reader.ReadBoolean ();
			}

		public bool CanBeInserted(Draft draft)
			{
			BlockSpecification bs = draft.Blocks.Find(SpecificationID);
			// Same object in the target draft means no conflict; if the draft lacks the ID, nested
			// blocks are checked recursively; otherwise the draft's specification must match in
			// content.
			if (bs == Specification) return true;
			if (bs == null)
				{
				foreach (Entity e in Specification)
					{
					Block block = e as Block;
					if (block != null && !block.CanBeInserted(draft))
						return false;
					}
				return true;
				}
			return bs.IsEqual(Specification);
			}

		public override int[] GetProperties()
			{
			return new[] {Property.ID_ID, Property.ID_LOCATION, Property.ID_BLOCK_SCALE, Property.ID_ANGLE};
			}
		#endregion
		}
	}

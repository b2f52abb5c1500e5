/*
 * Abstract base for area fill styles. Each subclass reports an integer ID from the BACKGROUND_
 * constants, paints itself inside a path, follows its entity through move, scale, rotate and
 * mirror, and serializes its own fields. Write puts the ID before the subclass fields. Read
 * expects the caller to have already consumed that ID. It asks Manager.Instance for a matching
 * instance and then lets that instance read its fields, so writer and reader must agree on field
 * order.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;

namespace weldeMex.drasaVo
{
	public abstract class Background : IDisposable
	{
		public const int BACKGROUND_NONE = 0;
		public const int BACKGROUND_SOLID = 1;
		public const int BACKGROUND_HATCH = 2;
		public const int BACKGROUND_TEXTURE = 3;
		public const int BACKGROUND_GRADIENT = 4;
		public const int BACKGROUND_PATH_GRADIENT = 5;
		public const int BACKGROUND_WINDOW = 6;

		protected internal abstract int ID { get; }

		protected abstract void WriteProperties(BinaryWriter writer);
		protected abstract void ReadProperties(BinaryReader reader);

		public virtual Background Clone()
		{
			// MemberwiseClone is shallow, so subclasses whose reference fields must not be shared
			// need their own override.
			return (Background)this.MemberwiseClone();
		}

		public virtual bool IsEqual(Background background)
		{
			// Base equality compares only the kind, so two instances of a subclass without an
			// override always count as equal.
			return (this.ID == background.ID);
		}

		public virtual void Dispose()
		{
			// Nothing to do
		}

		#region Blackground affine transofm
		public virtual void Render(Graphics graphics, Entity entity, GraphicsPath path, Matrix matrix)
		{
			// Nothing to do
		}

		public virtual void Move(float dx, float dy)
		{
			// Nothing to do
		}

		public virtual void Scale(PointF center, float scale)
		{
			// Nothing to do
		}

		public virtual void Rotate(PointF center, float angle)
		{
			// Nothing to do
		}

		public virtual void Mirror(PointF p1, PointF p2, bool doNotMirrorText)
		{
			// Nothing to do
		}
		#endregion

		#region IO
		public void Write(BinaryWriter writer)
		{
			writer.Write(this.ID);
			WriteProperties(writer);
		}

		public static Background Read(int id, BinaryReader reader)
		{
			Background background = Manager.Instance.CreateBackground(id);
			background.ReadProperties(reader);
			return background;
		}
		#endregion

		public virtual void PostDraftRead(Draft draft)
		{
			// Nothing to do
		}

		public virtual bool IsTransparentForMouseClick()
		{
			return false;
		}

		public virtual int[] GetProperties()
		{
			return null;
		}
	}
}

/*
 * Base for entities that carry an orientation angle: it keeps the angle normalized, adds rotation
 * amounts to it, saves and loads it after the base entity fields, and lets subclasses turn a GDI+
 * path about a center by that angle.
 */
using System.IO;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace weldeMex.drasaVo
	{
	public abstract class AngleEntity : Entity
		{
		#region Свойства

		float _angle;
		public float Angle
			{
			get { return _angle; }
			set { _angle = Geometry.NormalizeAngle(value); }
			}



		#endregion

		#region Конструктор

		protected AngleEntity(int type) : base(type){	}

		#endregion

		#region Методы
		public override void Rotate(PointF center, float angle)
			{
			base.Rotate (center, angle);
			// The turn is added to the stored angle, which the setter normalizes again.
			Angle += angle;
			}

		protected override void WriteProperties (BinaryWriter writer)
			{
			base.WriteProperties (writer);
			writer.Write (Angle);
			}

		protected override void ReadProperties (BinaryReader reader)
			{
			base.ReadProperties (reader);
			Angle = reader.ReadSingle ();
			}

		protected void RotatePath(GraphicsPath path, PointF center)
			{
			using (var matrix = new Matrix ()) {
				matrix.Translate (center.X, center.Y);
				matrix.Rotate (-Angle);
				matrix.Translate (-center.X, -center.Y);
				path.Transform (matrix);
				}
			}

		#endregion
		}
	}

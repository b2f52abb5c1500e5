/*
 * Defines an ellipse drawn inside its bounding rectangle: it builds the drawing path, lists the
 * properties the editor exposes and describes the shape as one full arc.
 */
using System;
using System.Drawing.Drawing2D;
using System.Xml.Serialization;

namespace weldeMex.drasaVo
{
	public class Ellipse : RectangleEntity
	{
		#region Creation

		public Ellipse()
			: base(Entity.ENTITY_ELLIPSE)
		{
		}

		protected override void Init()
		{
			base.Init();

			Name = "Эллипс";
		}

		#endregion

		#region Override methods

		public override GraphicsPath GetPath()
		{
			var path = new GraphicsPath();
			var rc = GetRect();

			// A zero width or height draws a line between opposite corners instead; a rectangle at
			// (2,3) of size 0 by 10 gives a segment from (2,3) to (2,13).
			if ( this.Width == 0 || this.Height == 0f )
			{
				path.AddLine( rc.Location, rc.Location + rc.Size );
			}
			else
			{
				path.AddEllipse( rc );
			}

			// Rotation about Location is applied only for a nonzero Angle.
			if ( Angle != 0 )
			{
				RotatePath( path, Location );
			}

			return path;
		}

		public override Int32[] GetProperties()
		{
			return new[]
				{
					Property.ID_LOCATION_X,
					Property.ID_LOCATION_Y,
					Property.ID_WIDTH,
					Property.ID_HEIGHT,
					Property.ID_ANGLE
				};
		}
        
		public override Arc[] GetArcs()
		{
			var arc = new Arc
			{
				X = X, Y = Y, Width = Width, Height = Height,
				CentralAngle = 360F
			};
			return new[] {arc};
		}

		#endregion
	}
}

/*
 * Regular polygon entity with a center Location, a radius from center to each vertex, an
 * orientation angle and at least three vertices, six by default. Its outline and edges are built
 * by rotating a first vertex around the center, and radius and vertex count are saved after the
 * angle fields.
 */
using System;
using System.IO;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace weldeMex.drasaVo
	{
	public class RegularPolygon : AngleEntity
		{
		#region Свойства

		public float Radius { get; set; }

		public int VertexCount
			{
			set
				{
				// Fewer than three vertices is rejected, including when a stored file is read.
				if (value <= 2) throw new ArgumentException ("Количество вершин многоугольника должно быть не меньше 3");
				_vertexCount = value;
				}
			get { return _vertexCount; }
			}
		int _vertexCount = 6;


		#endregion

		#region Конструктор

		public RegularPolygon() : base (ENTITY_NRECT)
			{
			}
		#endregion

		#region методы

		#region IsEqual

		public override bool IsEqual(Entity entity)
			{
			bool result = base.IsEqual (entity);
			if (result)
				{
				var polygon = entity as RegularPolygon;
				result = polygon != null && Radius == polygon.Radius && VertexCount == polygon.VertexCount;
				}
			return result;
			}
		#endregion
		protected override void Init ()
			{
			base.Init();
			Name = "Многоугольник";
		}

		public override GraphicsPath GetPath()
			{
			GraphicsPath path = new GraphicsPath();
			try
				{
				PointF[] points = new PointF[VertexCount];
				// Vertices are evenly spaced: six vertices are 60 degrees apart. The first is
				// Location with Y reduced by Radius, turned by Angle; each other vertex is that
				// one turned by a multiple of the step.
				float angle = (float)(360.0 / VertexCount);
				points[0] = new PointF(Location.X, Location.Y - Radius);
				if (Angle != 0)
					points[0] = Geometry.RotatePoint(points[0], Location, Angle);
				for (int i = 1; i < points.Length; i++)
					points[i] = Geometry.RotatePoint(points[0], Location, angle * i);
				path.AddPolygon(points);
				}
			catch
				{
				// Any failure in building the outline yields null instead of a path.
				path.Dispose();
				path = null;
				}
			return path;
			}

		public override void Scale(PointF center, float scale)
			{
			base.Scale (center, scale);
			Radius *= scale;
			}

		public override void Mirror (PointF p1, PointF p2, bool doNotMirrorText)
			{
			base.Mirror (p1, p2, doNotMirrorText);
			// As in Block, the angle becomes twice the mirror line's direction minus the old
			// angle.
			float a = (float) (Math.Atan2 (p1.Y - p2.Y, p2.X - p1.X) * 180.0 / Math.PI);
			Angle = 2 * a - Angle;
			}

		protected override void WriteProperties (BinaryWriter writer)
			{
			base.WriteProperties (writer);
			writer.Write (Radius);
			writer.Write (VertexCount);
			}

		protected override void ReadProperties (BinaryReader reader)
			{
			base.ReadProperties (reader);
			Radius = reader.ReadSingle ();
			VertexCount = reader.ReadInt32 ();
			}

		public override RectangleF[] GetLines()
			{
			var lines = new RectangleF[VertexCount];
			PointF prevPoint = new PointF (X, Y - Radius);
			prevPoint = Geometry.RotatePoint(prevPoint, Location, Angle);
			for (int i = 0; i < VertexCount; i++)
				{
				// Each edge starts at the previous vertex; the next vertex's X and Y are stored in
				// the rectangle's size fields.
				PointF currentPoint = Geometry.RotatePoint(prevPoint, Location, 360f / VertexCount);
				lines[i] = new RectangleF(prevPoint, new SizeF(currentPoint.X, currentPoint.Y));
				prevPoint = currentPoint;
				}
			return lines;
			}

		public override int[] GetProperties()
			{
			return new[]{Property.ID_ID,Property.ID_LOCATION,Property.ID_REGULAR_POLYGON_VERTEX_COUNT,Property.ID_REGULAR_POLYGON_RADIUS,Property.ID_ANGLE};
			}
		#endregion
		}
	}

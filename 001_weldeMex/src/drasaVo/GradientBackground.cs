/*
 * Fills an area with a two-colour linear gradient between two stored points. Render maps those
 * points through the supplied matrix, when there is one, and builds a temporary brush on each
 * call, so the gradient line follows the same transform as the path. Move, Scale, Rotate and
 * Mirror shift both points together with the entity, which keeps the gradient attached to its
 * shape. WriteProperties and ReadProperties share one fixed field order.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;

namespace weldeMex.drasaVo
{
	public class GradientBackground : Background
	{
		protected internal override int ID
		{
			get { return Background.BACKGROUND_GRADIENT; }
		}

		public Color Color1 { get; set; }
		public Color Color2 { get; set; }
		public PointF Point1 { get; set; }
		public PointF Point2 { get; set; }
		public WrapMode WrapMode { get; set; }

		public GradientBackground()
		{
			Color1 = Color.Black;
			Color2 = Color.White;
			Point1 = new PointF(0.0f, 0.0f);
			Point2 = new PointF(100.0f, 100.0f);
			WrapMode = WrapMode.Tile;
		}

		public override bool IsEqual(Background background)
		{
			GradientBackground gradientBackground = background as GradientBackground;
			// Every stored field must match; null or a background of another kind gives false
			// through the as cast.
			return (gradientBackground != null &&
				Color1 == gradientBackground.Color1 && Color2 == gradientBackground.Color2 &&
				Point1 == gradientBackground.Point1 && Point2 == gradientBackground.Point2 &&
				WrapMode == gradientBackground.WrapMode);
		}

		public override void Render(Graphics graphics, Entity entity, GraphicsPath path, Matrix matrix)
		{
			// A fresh array is transformed, so Point1 and Point2 themselves keep their
			// untransformed coordinates.
			PointF[] points = { Point1, Point2 };
			if (matrix != null)
				matrix.TransformPoints(points);
			using (LinearGradientBrush brush = new LinearGradientBrush(points[0], points[1], Color1, Color2))
			{
				brush.WrapMode = this.WrapMode;
				graphics.FillPath(brush, path);
			}
		}

		public override void Move(float dx, float dy)
		{
			this.Point1 += new SizeF(dx, dy);
			this.Point2 += new SizeF(dx, dy);
		}

		public override void Scale(PointF center, float scale)
		{
			this.Point1 = Geometry.ScalePoint(this.Point1, center, scale);
			this.Point2 = Geometry.ScalePoint(this.Point2, center, scale);
		}

		public override void Rotate(PointF center, float angle)
		{
			this.Point1 = Geometry.RotatePoint(this.Point1, center, angle);
			this.Point2 = Geometry.RotatePoint(this.Point2, center, angle);
		}

		public override void Mirror(PointF p1, PointF p2, bool doNotMirrorText)
		{
			this.Point1 = Geometry.MirrorPoint(this.Point1, p1, p2);
			this.Point2 = Geometry.MirrorPoint(this.Point2, p1, p2);
		}

		#region IO
		/// <summary>
		/// Layout is two ARGB ints, four floats for the points, then the wrap mode as an int;
		/// ReadProperties consumes them in exactly this order.
		/// </summary>
		protected override void WriteProperties(BinaryWriter writer)
		{
			writer.Write(Color1.ToArgb());
			writer.Write(Color2.ToArgb());
			writer.Write(Point1.X);
			writer.Write(Point1.Y);
			writer.Write(Point2.X);
			writer.Write(Point2.Y);
			writer.Write((int)WrapMode);
		}

		protected override void ReadProperties(BinaryReader reader)
		{
			Color1 = Color.FromArgb(reader.ReadInt32());
			Color2 = Color.FromArgb(reader.ReadInt32());
			Point1 = new PointF(reader.ReadSingle(), reader.ReadSingle());
			Point2 = new PointF(reader.ReadSingle(), reader.ReadSingle());
			WrapMode = (WrapMode)reader.ReadInt32();
		}
		#endregion

		public override int[] GetProperties()
		{
			return new[] { Property.ID_BACKGROUND_GRADIENT_COLOR1, Property.ID_BACKGROUND_GRADIENT_COLOR2, Property.ID_BACKGROUND_GRADIENT_POINT1, Property.ID_BACKGROUND_GRADIENT_POINT2, Property.ID_BACKGROUND_GRADIENT_FLIP };
		}

		/// <summary>
		/// Spans the gradient diagonally from 10 units above-left to 10 units below-right of the
		/// entity's bounds. For bounds (0,0,100,50), Point1 is (-10,-10) and Point2 is (110,60).
		/// Under TileFlipX, Point2 becomes the midpoint (50,25), so one tile covers half the span
		/// and the flipped repeat covers the rest.
		/// </summary>
		public void SetInitialPoints(Entity entity)
		{
			GraphicsPath path = entity.GetPath();
			RectangleF bounds = path.GetBounds();
			Point1 = new PointF(bounds.Left - 10, bounds.Top - 10);
			Point2 = new PointF(bounds.Right + 10, bounds.Bottom + 10);
			if (WrapMode == WrapMode.TileFlipX)
				Point2 = new PointF((Point2.X + Point1.X) / 2, (Point2.Y + Point1.Y) / 2);
		}
	}
}

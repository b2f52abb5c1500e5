/*
 * Caches one drawn area's path, bounds and optional pen-widened region, and answers point and
 * rectangle hit tests against them. Remember first disposes the previous geometry through Clear.
 * RememberRegions fills the widened region separately, and IsCrossed stays false until it runs.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace weldeMex.drasaVo
{
	public class AreaInfo : IDisposable
	{
		public GraphicsPath AreaPath { get; set; }
		public Region WidenRegion { get; set; }
		public RectangleF Bounds { get; set; }

		public void Dispose()
		{
			Clear();
		}

		public virtual void Clear()
		{
			if (AreaPath != null) AreaPath.Dispose();
			if (WidenRegion != null) WidenRegion.Dispose();
			AreaPath = null;
			WidenRegion = null;
			Bounds = RectangleF.Empty;
		}

		public void Remember(GraphicsPath areaPath, Pen pen)
		{
			Clear();
			AreaPath = areaPath;
			if (areaPath != null)
			{
				Bounds = AreaPath.GetBounds();
			}
		}

		public void RememberRegions(GraphicsPath path, Pen pen)
		{
			// The path is cloned because Widen alters the path it is called on; the caller's path
			// stays unchanged.
			using (GraphicsPath widenPath = (GraphicsPath)path.Clone())
			{
				widenPath.Widen(pen);
				WidenRegion = new Region(widenPath);
			}
		}

		public virtual bool IsAtOutline(PointF point, Pen pen)
		{
			return AreaPath != null && AreaPath.IsOutlineVisible(point, pen);
		}

		public virtual bool IsVisible(PointF point)
		{
			return AreaPath != null && AreaPath.IsVisible(point);
		}

		public virtual bool IsOverlapped(RectangleF rectangle)
		{
			// This is true only when the whole bounding box lies inside the rectangle, not when
			// they merely intersect.
			return AreaPath != null && rectangle.Contains(Bounds);
		}

		public virtual bool IsCrossed(RectangleF rectangle)
		{
			return WidenRegion != null && WidenRegion.IsVisible(rectangle);
		}
	}
}

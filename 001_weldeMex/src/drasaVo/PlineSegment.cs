/*
 * Holds one polyline segment: its end points, start and end widths, and bulge, which IsEqual
 * compares field by field.
 */
using System.Drawing;

namespace weldeMex
{
namespace drasaVo
{
    /// <summary>
	/// Class describes polyline segment
	/// </summary>
	public class PlineSegment
	{
        public PointF Point1
        {
            get;
            set;
        }

        public PointF Point2
        {
            get;
            set;
        }

        public float StartWidth
        {
            get;
            set;
        }

        public float EndWidth
        {
            get;
            set;
        }

        /// <summary>
        /// Zero means a straight segment; otherwise the tangent of a quarter of the arc's central
        /// angle, whose sign sets the arc's direction.
        /// </summary>
        public float Bulge
        {
            get;
            set;
        }

		// Compare two segments
		public bool IsEqual( PlineSegment segment )
		{
			// Exact equality with no tolerance, so values that differ only by rounding compare
			// unequal.
			return ( ( Point1 == segment.Point1 ) &&
					 ( Point2 == segment.Point2 ) &&
					 ( StartWidth == segment.StartWidth ) &&
					 ( EndWidth == segment.EndWidth ) &&
					 ( Bulge == segment.Bulge ) );
		}
	}
}
}

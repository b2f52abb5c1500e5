using System;
using System.Drawing.Drawing2D;
using System.IO;
using System.Collections.Generic;
using System.Drawing;

namespace weldeMex
{
namespace drasaVo
{
    /// <summary>
	/// Class describes polyline with optional width along segments
	/// </summary>
	public class Pline : Line, ICollection<PlineSegment>
	{
		#region Constructors

		public Pline() : base( Entity.ENTITY_PLINE )
		{
			this.Name = "Полилиния";

			_areaInfo.Dispose( );
			_areaInfo = new PlineAreaInfo( );
		}

		#endregion

		#region Properties

		// Closed property
		public override bool Closed
		{
			get { return base.Closed; }
			set
			{
				if ( base.Closed != value )
				{
                    base.Closed = value;

					// update width and bulge collections
					if ( value == true )
					{
                        // Closing the polyline adds a closing segment whose widths copy the
                        // previous end width and whose bulge is zero. Opening it drops that last
                        // entry again. This keeps the three lists the same length as SegmentCount.
                        float width = ( _width2.Count == 0 ) ? 0 : _width2[_width2.Count - 1];

						_width1.Add( width );
						_width2.Add( width );
						_bulge.Add( 0 );
					}
					else
					{
						int index = _width1.Count - 1;

						_width1.RemoveAt( index );
						_width2.RemoveAt( index );
						_bulge.RemoveAt( index );
					}
				}
			}
		}

		// Gets the number of segments in polyline
		public int SegmentCount
		{
			// Location is the first vertex and is stored apart from _points. An open polyline
			// therefore has one segment fewer than its vertex count.
			get { return ( this.Closed ) ? this.Count : this.Count - 1; }
		}

		#endregion

		#region ICollection<PlineSegment> Members

        /// <summary>
        /// Gets list of all segment bulges.
        /// </summary>
        /// <value>Collection of all segment bulges.</value>
        public IList<float> SegmentBulges
        {
            get { return _bulge; }
        }

        /// <summary>
        /// Gets list of segment start widths
        /// </summary>
        /// <value>Collection of segment start widths</value>
        public IList<float> SegmentStartWidths
        {
            get { return _width1; }
        }

        /// <summary>
        /// Gets list of segment end widths
        /// </summary>
        public IList<float> SegmentEndWidths
        {
            get { return _width2; }
        }

		// Add new segment
		public void Add( PlineSegment segment )
		{
			// A new segment must start at the current last vertex, because only its end point is
			// stored.
			if ( segment.Point1 != this[this.Count - 1] )
			{
				throw new ArgumentException( "Несоответствие начальной точки сегмента" );
			}

            AddSegment( segment.Point2, segment.StartWidth, segment.EndWidth, segment.Bulge );
		}

		public bool Contains( PlineSegment segment )
		{
			return ( ( this.IndexOf( segment ) == -1 ) ? false : true );
		}

		public void CopyTo( PlineSegment[] array, int arrayIndex )
		{
            foreach ( PlineSegment segment in GetSegments( ) )
            {
                array[arrayIndex++] = segment;
            }
		}

		public bool Remove( PlineSegment segment )
		{
			int index = IndexOf( segment );

			if ( index == -1 )
			{
				return false;
			}

			RemoveAt( index );
			return true;
		}

		// Enumerate all segments
		public IEnumerator<PlineSegment> GetEnumerator( )
		{
			foreach ( PlineSegment segment in GetSegments( ) )
			{
				yield return segment;
			}
		}

		#endregion

        /// <summary>
        /// Entry i of _width1, _width2 and _bulge belongs to the segment ending at _points[i]. When
        /// the polyline is closed, one extra trailing entry holds the closing segment. All three
        /// lists must change together.
        /// </summary>
        public List<float> _width1 = new List<float>( );
        private List<float> _width2 = new List<float>( );
        private List<float> _bulge = new List<float>( );

		#region Methods of the class

		// Create a copy of the polyline
		public override Entity Clone( )
		{
			Pline clone = (Pline) base.Clone( );

			// width and bulge
			clone._width1 = new List<float>( );
			clone._width1.AddRange( _width1 );
			clone._width2 = new List<float>( );
			clone._width2.AddRange( _width2 );
			clone._bulge = new List<float>( );
			clone._bulge.AddRange( _bulge );

			// area information
			clone._areaInfo = new PlineAreaInfo( );

			return clone;
		}

		// Compare two entities
		public override bool IsEqual( Entity entity )
		{
			bool ret = base.IsEqual( entity );

			if ( ret )
			{
				Pline pline = entity as Pline;
				ret = ( pline != null ) &&
					  ( _width1.Count == pline._width1.Count ) &&
					  ( _width2.Count == pline._width2.Count ) &&
					  ( _bulge.Count == pline._bulge.Count );

				if ( ret )
				{
					// width and bulge
					for ( int i = 0; i < _width1.Count; i++ )
					{
						if ( ( _width1[i] != pline._width1[i] ) ||
							 ( _width2[i] != pline._width2[i] ) ||
							 ( _bulge[i] != pline._bulge[i] ) )
						{
							ret = false;
							break;
						}
					}
				}
			}

			return ret;
		}

		// Scale the entity
		public override void Scale( PointF center, float scale )
		{
			base.Scale( center, scale );

			// scale width and bulge
			for ( int i = 0; i < _width1.Count; i++ )
			{
				_width1[i] *= scale;
				_width2[i] *= scale;
			}
		}

		// Mirroring relative to a line passing through two points
		public override void Mirror( PointF p1, PointF p2, bool doNotMirrorText )
		{
			base.Mirror( p1, p2, doNotMirrorText );

			for ( int i = 0; i < _bulge.Count; i++ )
			{
				// Mirroring reverses the arc direction, so every bulge changes sign. Widths are
				// unaffected.
				_bulge[i] *= -1;
			}
		}

		// Reverse the entity
		public override void Reverse( )
		{
			base.Reverse( );

			// reverse width
			List<float> tmp = _width1;
			_width1.Reverse( );
			_width2.Reverse( );
			_width1 = _width2;
			_width2 = tmp;

			// reverse bulge
			_bulge.Reverse( );
			// Reversing the direction of travel flips which side each arc bulges to.
			for ( int i = 0; i < _bulge.Count; i++ )
			{
				_bulge[i] *= -1;
			}
		}

		// Add new vertex
		public override void Add( PointF point )
		{
			// add the point
			base.Add( point );
            // add width and bulge, before the closing segment's entry of a closed polyline
            InsertLine( this.Closed ? _width1.Count - 1 : _width1.Count, ( _width2.Count == 0 ) ? 0 : _width2[_width2.Count - 1] );
		}

		// Clear the collection
		public override void Clear( )
		{
			base.Clear( );
			// width and bulge
			_width1.Clear( );
			_width2.Clear( );
			_bulge.Clear( );
			// a closed polyline keeps the entry of its closing segment
			if ( this.Closed )
				AddLine( 0 );
		}

		// Insert new vertex at specified position
		public override void Insert( int index, PointF point )
		{
			// insert the point
			base.Insert( index, point );

			// insert width and bulge
            float width = ( ( _width2.Count == 0 ) || ( index == 0 ) ) ? 0 : _width2[Math.Min( index, _width2.Count ) - 1];

			if ( --index < 0 )
				index = 0;

			InsertLine( index, width );
		}

		// Remove specified point
		public override bool Remove( PointF point )
		{
			// check if it is the first point
			if ( this.Location == point )
			{
				// remove first point from line and  PolyLine
				RemoveAt( 0 );
				return true;
			}

			// check if it is a vertex
			for ( int i = 0; i < _points.Count; i++ )
			{
				// _points[i] is the vertex at overall index i + 1, because Location is index 0.
				if ( _points[i] == point )
				{
					// add information about removed segment
					RemoveAt( i + 1 );

					return true;
				}
			}

			return false;
		}

		// Remove from collection by index
		public override void RemoveAt( int index )
		{
			if ( index == 0 )
			{
				// remove the point
				this.Location = _points[0];
				_points.RemoveAt( 0 );

				// width and bulge
				_RemoveAt( 0 );
			}
			else
			{
				// remove the point
				_points.RemoveAt( index - 1 );

				// width and bulge
				_RemoveAt( index - 1 );
			}
		}

		// Add vertexes
		public override void AddVertexes( PointF[] points )
		{
			int count = _width2.Count;
            float width = ( count == 0 ) ? 0 : _width2[count - 1];

			foreach ( PointF point in points )
			{
                AddSegment( point, width, width, 0 );
			}
		}

		// Insert vertexes at specified position
		public override void InsertVertexes( int index, PointF[] points )
		{
			base.InsertVertexes( index, points );

			if ( index == 0 )
			{
				for ( int i = 0; i < points.Length; i++ )
				{
					InsertLine( 0, 0 );
				}
			}
			else
			{
				for ( int i = 0; i < points.Length; i++ )
				{
					InsertLine( index - 1, ( _width2.Count == 0 ) ? 0 : _width2[Math.Min( index, _width2.Count ) - 1] );
				}
			}
		}

		// Remove vertexes at specified position
		public override void RemoveVertexes( int index, int count )
		{
			base.RemoveVertexes( index, count );

			// remove width and bulge
			_width1.RemoveRange( index - 1, count );
			_width2.RemoveRange( index - 1, count );
			_bulge.RemoveRange( index - 1, count );
		}

		// Remove last vertex
		public override void RemoveLastVertex( )
		{
			if ( this.Count > 1 )
			{
				int index = _points.Count - 1;

				// remove old point
				_points.RemoveAt( index );
				_RemoveAt( index );
			}
		}
		#endregion

		#region interactions with external classes. Methods for PlineEditDocument

		// Add new segment
		public void AddSegment( PointF point, float width1, float width2, float bulge )
		{
			// add point of vertex
			_points.Add( point );

			if ( this.Closed )
			{
				// In a closed polyline, the closing segment's data must stay last, so new segments
				// are inserted before it.
				int index = _width1.Count - 1;
				_width1.Insert( index, width1 );
				_width2.Insert( index, width2 );
				_bulge.Insert( index, bulge );
			}
			else
			{
				_width1.Add( width1 );
				_width2.Add( width2 );
				_bulge.Add( bulge );
			}
		}

		// Insert new segment
		public void InsertSegment( int index, PointF point,
			float width1, float width2, float bulge )
		{
			// Insert the vertex
			InsertVertex( index, point );

			// Insert width and bulge
			if ( --index < 0 )
				index = 0;

			_width1.Insert( index, width1 );
			_width2.Insert( index, width2 );
			_bulge.Insert( index, bulge );
		}

		// Get copy of all segments
		public PlineSegment[] GetSegments( )
		{
			// The loop fills one segment per stored point. For a closed polyline, the array has
			// one more slot, which is filled after the loop.
			PlineSegment[] ret = new PlineSegment[this.SegmentCount];

			// copy all segments
			for ( int i = 0; i < _points.Count; i++ )
			{
				ret[i] = new PlineSegment( )
				{
					Point1 = ( i == 0 ) ? this.Location : _points[i - 1],
					Point2 = _points[i],
					StartWidth = _width1[i],
					EndWidth = _width2[i],
					Bulge = _bulge[i]
				};
			}

			// additional segment if polyline is closed
			if ( this.Closed )
			{
				int index = _width1.Count - 1;

				ret[ret.Length - 1] = new PlineSegment( )
				{
					Point1 = _points[_points.Count - 1],
					Point2 = this.Location,
					StartWidth = _width1[index],
					EndWidth = _width2[index],
					Bulge = _bulge[index]
				};
			}

			return ret;
		}

		// Get index of segment
		public int IndexOf( PlineSegment segment )
		{
			for ( int i = 0; i < _points.Count; i++ )
			{
				// Segments are matched by value, not by reference. The first segment equal in
				// every field is the one found.
				if ( ( _points[i] == segment.Point2 ) &&
					 ( _width1[i] == segment.StartWidth ) &&
					 ( _width2[i] == segment.EndWidth ) &&
					 ( _bulge[i] == segment.Bulge ) )
				{
					if ( i == 0 )
					{
						if ( this.Location == segment.Point1 )
							return i;
					}
					else
					{
						if ( _points[i - 1] == segment.Point1 )
							return i;
					}
				}
			}

			return -1;
		}

		// Calculate circle number by bulge
        public static void BulgeToArc( PointF point1, PointF point2, double bulge,
			ref float startAngle, ref float angle, ref float radius, ref float centerX, ref float centerY )
		{
			double x1	= point1.X;
			double y1	= point1.Y;
			double x2	= point2.X;
			double y2	= point2.Y;
			// The bulge is the tangent of a quarter of the arc's included angle, so a is half the
			// cotangent of half that angle. For example, bulge 1 gives a = 0, which puts the
			// center at the chord midpoint and makes a half circle.
			double a	= ( 1 / bulge - bulge ) / 2;

			// circle center
			centerX = (float) ( ( -( y2 - y1 ) * a + x1 + x2 ) / 2 );
			centerY = (float) ( (  ( x2 - x1 ) * a + y1 + y2 ) / 2 );
			// radius
			double temp;
			temp = centerX - point1.X;
			double dx = temp;
			temp *= temp;
			double sqr = temp;
			temp = centerY - point1.Y;
			double dy = temp;
			temp *= temp;
			sqr += temp;
			radius = (float) Math.Sqrt( sqr );

			// angle
			angle = (float) ( 720 * Math.Atan( bulge ) / Math.PI );

			// start angle
			startAngle = (float) ( Math.Atan2(
				y1 - centerY,
				x1 - centerX ) * 180.0 / Math.PI );
		}

		// Calculate bulge by angle (degrees) of arc
		public static float ArcToBulge( float angle )
		{
			// This is the inverse of the angle formula in BulgeToArc. An angle of 180 degrees
			// gives tan(pi/4) = 1.
			return (float) Math.Tan( angle * Math.PI / 720 );
		}

		// Calculate radius of segment
		public static float CalcRadius( PointF point1, PointF point2, double bulge )
		{
			float startAngle = 0, angle = 0, radius = 0, cx = 0, cy = 0;

			BulgeToArc( point1, point2, bulge,
				ref startAngle, ref angle, ref radius, ref cx, ref cy );

			return radius;
		}

		// Calculate center of radius of segment
		public static PointF CalcCenter( PointF point1, PointF point2, double bulge )
		{
			float startAngle = 0, angle = 0, radius = 0, cx = 0, cy = 0;

			BulgeToArc( point1, point2, bulge,
				ref startAngle, ref angle, ref radius, ref cx, ref cy );

			return new PointF( cx, cy );
		}

		// Calculate radius of segment
		public float CalcRadius( int segmentIndex )
		{
			PlineSegment[] segments = this.GetSegments( );
			PlineSegment   segment = segments[segmentIndex];

			if ( segment.Bulge == 0 )
			{
				// if segment is line
				return float.NaN;
			}

			return CalcRadius( segment.Point1, segment.Point2, segment.Bulge );
		}

		// Calculate bulge by specified radius
		public static float CalcBulge( PointF point1, PointF point2, float radius )
		{
			float dx = point2.X - point1.X;
			float dy = point2.Y - point1.Y;
			double sqr = dx * dx + dy * dy;
			double len = Math.Sqrt( sqr );

			// check for max possible radius
			if ( len > Math.Abs( radius ) * 2 )
				return float.NaN;


			// This is the included angle of the arc whose chord is len: 2*asin(len/2r). A negative
			// radius yields a negative angle and so a negative bulge.
			len = 2 * Math.Asin( len / ( 2 * radius ) );
			len = len * 180 / Math.PI;

			return (float) Math.Tan( len * Math.PI / 720.0 );
		}

		/// <summary>
		/// This finds the bulge of the arc through point1, point2 and point. It solves for the
		/// circle center (fA, b) from two perpendicular-bisector equations, then takes the swept
		/// angle with its sign set by which side of the chord the point lies on.
		/// </summary>
		public static float CalcBulge( PointF point1, PointF point2, PointF point )
		{
			PointF k = point1;
			PointF t = point2;
			float x = point.X;
			float y = point.Y;
			double temp1 = k.X * k.X - t.X * t.X + k.Y * k.Y - t.Y * t.Y;
			double temp2 = 2 * ( k.Y - t.Y );
			double temp3 = 2 * ( k.X - t.X );
			double temp4 = k.X * k.X - x * x + k.Y * k.Y - y * y;
			double temp5 = 2 * ( k.Y - y );
			double temp6 = 2 * ( k.X - x );
			double temp7 = temp3 * temp4 - temp1 * temp6;
			double temp8 = temp3 * temp5 - temp2 * temp6;
			double b = temp7 / temp8;
			double fA;
			// The divisor temp6 is the x difference from point1 to point. When it is near zero,
			// the other equation is used to avoid dividing by a tiny value.
			if ( Math.Abs( temp6 ) > 0.01 )
				fA = ( temp4 - b * temp5 ) / temp6;
			else
				fA = ( temp1 - b * temp2 ) / temp3;
            double dAngle1 = 180 + Math.Atan2( b - k.Y, fA - k.X ) * 180 / Math.PI;
            double dAngle2 = 180 + Math.Atan2( b - t.Y, fA - t.X ) * 180 / Math.PI;
            double dAngle3 = Math.Atan2( t.Y - k.Y, t.X - k.X ) * 180 / Math.PI;
            double dAngle4 = Math.Atan2( y - k.Y, x - k.X ) * 180 / Math.PI;
            double dAngle5 = dAngle3 - dAngle4;
            double dAngle6 = dAngle2 - dAngle1;
            // This wraps the direction difference into (-180, 180], so its sign tells which side
            // of the chord the point is on.
            if ( dAngle5 > 180 )
                dAngle5 -= 360;
            else if ( dAngle5 < -180 )
                dAngle5 += 360;
            // The swept angle is made positive, in (0, 360), for one side, and negative, in (-360,
            // 0], for the other. The bulge sign then matches the arc direction.
            if ( dAngle5 > 0 )
            {
                if ( dAngle6 < 0 )
                    dAngle6 += 360;
            }
            else
            {
                dAngle6 -= 360;
                if ( dAngle6 < -360 )
                    dAngle6 += 360;
            }
            double fTan = Math.Tan(dAngle6 * Math.PI / 720);
            return (float)fTan;
		}

		// Calculate bulge of segment
		public float CalcBulge( int segmentIndex, float radius )
		{
			PlineSegment[] segments = this.GetSegments( );
			PlineSegment   segment = segments[segmentIndex];

			return CalcBulge( segment.Point1, segment.Point2, radius );
		}

		#endregion

		#region Rendering and conversion

		public override void Render( Graphics graphics, Matrix matrix )
		{
			// clear area information
			_areaInfo.Clear( );

			// calculate the path
			GraphicsPath[] pathes = GetOutlinePathes( matrix );
			GraphicsPath path = GetOutlinePath( pathes );

			if ( path != null )
			{
				// check for special case of empty path
				if ( ( path.PointCount == 0 ) ||
					 ( ( path.PointCount == 2 ) &&
					   ( path.PathPoints[0] == path.PathPoints[1] ) ) )
				{
					// do nothing
				}
				else
				{
					// change smooth mode
					SmoothingMode sm = graphics.SmoothingMode;
					graphics.SmoothingMode = Smooth ? SmoothingMode.AntiAlias : SmoothingMode.None;

					// render background
					if ( this.Background != null )
						this.Background.Render( graphics, this, path, matrix );

					// check if polyline is just a line
					if ( IsConstantWidth( ) )
					{
						// draw path as it is
						using ( Pen p = GetPen( ) )
						{
							// get correct width of the line
							p.Width = _width1[0] * ( ( matrix == null ) ? 1 : matrix.Elements[0] );

							graphics.DrawPath( p, path );
							// save path
							_areaInfo.Remember( path, p );
						}
					}
					else
					{
						// replace pathes for segments with not zero width
						ReplaceNotZeroWidthSegmentPathes( pathes, matrix );

						// draw filled pathes for segments with not zero width
						Region region = GetPlineRegion( pathes, matrix );

						if ( region != null )
						{
							using ( Brush brush = new SolidBrush( GetPenColor( ) ) )
							{
								graphics.FillRegion( brush, region );
							}
						}

						// save pathes
						( (PlineAreaInfo) _areaInfo ).Remember( path, pathes, region );
					}

					// restore grahpics settings
					graphics.SmoothingMode = sm;
				}
			}
		}

		// Get total path of polyline
		private GraphicsPath GetOutlinePath( GraphicsPath[] array )
		{
			GraphicsPath path = new GraphicsPath( );

			foreach ( GraphicsPath p in array )
			{
				path.AddPath( p, true );
			}

			return path;
		}

		// Get pathes of all segments with zero width
		private GraphicsPath[] GetOutlinePathes( Matrix matrix )
		{
            GraphicsPath[] array = new GraphicsPath[this.SegmentCount];
			int i = 0;

			foreach ( PlineSegment segment in this.GetSegments( ) )
			{
				array[i++] = GetSegmentZeroWidthPath( segment );
			}

			if ( matrix != null )
			{
				foreach ( GraphicsPath path in array )
				{
					path.Transform( matrix );
				}
			}

			return array;
		}

		// Get path of segment
		private GraphicsPath GetSegmentZeroWidthPath( PlineSegment segment )
		{
			GraphicsPath path = new GraphicsPath( );

			if ( segment.Bulge == 0f )
			{
				path.AddLine( segment.Point1, segment.Point2 );
			}
			else
			{
				float startAngle = 0, angle = 0, radius = 0, centerX = 0, centerY = 0;

				BulgeToArc( segment.Point1, segment.Point2, segment.Bulge,
					ref startAngle, ref angle, ref radius, ref centerX, ref centerY );

				//add arc
				if ( radius > 0 )
				{
					RectangleF rc = new RectangleF( centerX - radius, centerY - radius, 2 * radius, 2 * radius );

					path.AddArc( rc, (float) startAngle, (float) angle );
				}
			}

			return path;
		}

		// Get path for segment
		private GraphicsPath GetSegmentPath( PlineSegment segment )
		{
			if ( segment.Bulge == 0f )
			{
				return GetLineSegmentPath( segment );
			}

			return GetArcSegmentPath( segment );
		}

		// Get path for segment
		private GraphicsPath GetLineSegmentPath( PlineSegment segment )
		{
			GraphicsPath path = new GraphicsPath( );

			float dx = segment.Point2.X - segment.Point1.X;
			float dy = segment.Point2.Y - segment.Point1.Y;
			double angle = Math.Atan2( dy, dx );
			// collection of points
			List<PointF> pts = new List<PointF>( );

			// start of segment
			if ( segment.StartWidth == 0 )
			{
				pts.Add( segment.Point1 );
			}
			else
			{
				// making a perpendicular
				float startY = (float) ( ( segment.StartWidth / 2 ) * Math.Sin( angle ) );
				float startX = (float) ( ( segment.StartWidth / 2 ) * Math.Cos( angle ) );

				pts.Add( new PointF( segment.Point1.X - startY, segment.Point1.Y + startX ) );
				pts.Add( new PointF( segment.Point1.X + startY, segment.Point1.Y - startX ) );
			}

			// end of segment
			if ( segment.EndWidth == 0 )
			{
				pts.Add( segment.Point2 );
			}
			else
			{
				float endY = (float) ( ( segment.EndWidth / 2 ) * Math.Sin( angle ) );
				float endX = (float) ( ( segment.EndWidth / 2 ) * Math.Cos( angle ) );

                pts.Add( new PointF( segment.Point2.X + endY, segment.Point2.Y - endX ) );
				pts.Add( new PointF( segment.Point2.X - endY, segment.Point2.Y + endX ) );
			}

			// add lines
			path.AddLines( pts.ToArray( ) );
			path.CloseFigure( );

			return path;
		}

		// Get path for segment
		private GraphicsPath GetArcSegmentPath( PlineSegment segment )
		{
			// A wide arc is drawn as eight sub-arcs per border. This lets the width change step by
			// step from StartWidth to EndWidth.
			const int count = 8;
			GraphicsPath path = new GraphicsPath( );
			float initialAngle = 0, angle = 0, radius = 0, centerX = 0, centerY = 0;

			// calculate initial angle, radius and center
			BulgeToArc( segment.Point1, segment.Point2, segment.Bulge,
				ref initialAngle, ref angle, ref radius, ref centerX, ref centerY );

			// first line of segment
			PointF p1, p2;

			if ( segment.StartWidth == 0 )
			{
                p1 = p2 = segment.Point1;
			}
			else
			{
				float a;
				float x, y;

				a = (float) ( ( initialAngle + 90 ) * Math.PI / 180 );

				x = (float) ( ( segment.StartWidth / 2 ) * Math.Sin( a ) );
				y = (float) ( ( segment.StartWidth / 2 ) * Math.Cos( a ) );

				p1 = new PointF( segment.Point1.X - x, segment.Point1.Y + y );
				p2 = new PointF( segment.Point1.X + x, segment.Point1.Y - y );

				path.AddLine( p1, p2 );
			}

            float startAngle = initialAngle;
			// Each sub-arc spans one eighth of the angle, so its bulge is tan(atan(bulge)/8).
			float bulge = (float) Math.Tan( Math.Atan( segment.Bulge ) / count );
			float step = 0, width;
			int i;
			PointF p3;

			// leading arc
			for ( i = 0; i < count; i++ )
			{
				startAngle += angle / count;
				// The outer border sits at radius plus half the width interpolated at step i+1.
				// For example, widths 4 to 0 at step 4 give radius + 1.
				width = radius + (float) ( segment.StartWidth - ( i + 1 ) * ( segment.StartWidth - segment.EndWidth ) / count ) / 2;

				p3 = new PointF( );
                p3.X = (float)(centerX + width * Math.Cos(startAngle * Math.PI / 180));
                p3.Y = (float)(centerY + width * Math.Sin(startAngle * Math.PI / 180));

				// calculate small arc
				float arcAngle = 0, cx = 0, cy = 0, rr = 0;

				BulgeToArc( p2, p3, bulge, ref arcAngle, ref step, ref rr, ref cx, ref cy );

				// add sub-arc
				path.AddArc( new RectangleF( cx - rr, cy - rr, rr * 2, rr * 2 ), arcAngle, step );

				p2 = p3;
			}

			// closing line to second border arc
			if ( segment.EndWidth != 0 )
			{
				float a;
				float x, y;

				a = (float) ( ( initialAngle + angle + 90 ) * Math.PI / 180 );

				x = (float) ( ( segment.EndWidth / 2 )   * Math.Sin( a ) );
				y = (float) ( ( segment.EndWidth / 2 ) * Math.Cos( a ) );

				p2 = new PointF( segment.Point2.X - x, segment.Point2.Y + y );

				path.AddLine( new PointF( segment.Point2.X + x, segment.Point2.Y - y ), p2 );
			}

			// back arc
			for ( i = count-1; i >= 0; i-- )
			{
				// set new angle
				startAngle -= angle / count;

				// arc width
				width = radius - (float) ( segment.StartWidth - i * ( segment.StartWidth - segment.EndWidth ) / count ) / 2;

				// calculate new point
				p3 = new PointF( );

				p3.X = (float) ( centerX + width * Math.Cos( startAngle * Math.PI / 180 ) );
				p3.Y = (float) ( centerY + width * Math.Sin( startAngle * Math.PI / 180 ) );

				// calculate small arc
				float arcAngle = 0, cx = 0, cy = 0, rr = 0;

				BulgeToArc( p2, p3, -bulge, ref arcAngle, ref step, ref rr, ref cx, ref cy );

				// small arc
				if ( rr > 0.0001 )
				{
					path.AddArc( new RectangleF( cx - rr, cy - rr, rr * 2, rr * 2 ), arcAngle, step );
				}

				p2 = p3;
			}

			return path;
		}

		// Replace pathes with not zero width
		private void ReplaceNotZeroWidthSegmentPathes( GraphicsPath[] array, Matrix matrix )
		{
			int i = 0;

			foreach ( PlineSegment segment in this.GetSegments( ) )
			{
				// replace arc with filled region
				if ( ( segment.StartWidth != 0 ) || ( segment.EndWidth != 0 ) )
				{
                    array[i] = GetSegmentPath(segment);

					if ( matrix != null )
						array[i].Transform( matrix );
				}

				i++;
			}
		}

		private Pen GetPen( )
		{
			PenForeground brush = this.Foreground as PenForeground;

			if ( brush == null )
			{
				return new Pen( Color.Black );
			}
			else
			{
				Pen pen = new Pen( brush.Color );
				pen.DashStyle = brush.Style;
				// set dash pattern since it is settable
				if ( brush.DashPattern != null )
				    pen.DashPattern = brush.DashPattern;
				return pen;
			}
		}

		private Color GetPenColor( )
		{
			PenForeground brush = this.Foreground as PenForeground;

			return ( brush == null ) ? Color.Black : brush.Color;
		}

		private Region GetPlineRegion( GraphicsPath[] pathes, Matrix matrix )
		{
			Region reg = null;
			PlineSegment[] segments = this.GetSegments( );

			for ( int i = 0; i < segments.Length; i++ )
			{
				PlineSegment segment = segments[i];

				if ( segment.StartWidth != 0 || segment.EndWidth != 0 )
				{
					// add separate path of segment
					if ( reg == null )
					{
						reg = new Region( pathes[i] );
					}
					else
					{
						reg.Union( pathes[i] );
					}

					// check if it is necessary to add joining circle
					float diameter = CalcJoinDiameter( segment,
						( i < segments.Length - 1 ) ? segments[i + 1] : null );

					if ( diameter > 0 )
					{
						using ( GraphicsPath path = GetJoinPath( segment.Point2, diameter ) )
						{
							if ( matrix != null )
								path.Transform( matrix );

							reg.Union( path );
						}
					}
				}
				else
				{
					// add modified path
					try
					{
						using ( GraphicsPath path = (GraphicsPath) pathes[i].Clone( ) )
						{
							// A zero-width segment is widened to a one-pixel outline so it still
							// shows up in the filled region. Widening failures are ignored.
							path.Widen( Pens.Black );

							if ( reg == null )
							{
								reg = new Region( path );
							}
							else
							{
								reg.Union( path );
							}
						}
					}
					catch
					{
					}
				}
			}

			return reg;
		}

		// Calculate diameter of joining between two sgments
		float CalcJoinDiameter( PlineSegment segment1, PlineSegment segment2 )
		{
			if ( segment2 == null )
				return 0;

			return Math.Min( segment1.EndWidth, segment2.StartWidth );
		}

		// Get path for joining two segments
		private GraphicsPath GetJoinPath( PointF point, float diameter )
		{
			GraphicsPath path = new GraphicsPath( );

			path.AddEllipse( point.X - diameter / 2, point.Y - diameter / 2, diameter, diameter );

			return path;
		}
		#endregion

		#region Persistence

		public override int[] GetProperties( )
		{
			List<int> list = new List<int>( );

			// some pline properties
			list.Add( Property.ID_ID );

			// segment properties
			PlineSegment[] segments = GetSegments( );

			foreach ( PlineSegment segment in segments )
			{
				// Each segment contributes the same five property codes. An open polyline adds one
				// extra set.
				list.Add( Property.ID_POINT );
				list.Add( Property.ID_PLINE_SEGMENT_BULGE );
				list.Add( Property.ID_PLINE_SEGMENT_RADIUS );
				list.Add( Property.ID_PLINE_SEGMENT_START_WIDTH );
				list.Add( Property.ID_PLINE_SEGMENT_END_WIDTH );
			}

			if ( !this.Closed )
			{
				list.Add( Property.ID_POINT );
				list.Add( Property.ID_PLINE_SEGMENT_BULGE );
				list.Add( Property.ID_PLINE_SEGMENT_RADIUS );
				list.Add( Property.ID_PLINE_SEGMENT_START_WIDTH );
				list.Add( Property.ID_PLINE_SEGMENT_END_WIDTH );
			}

			list.Add( Property.ID_CLOSED );

			return list.ToArray( );
		}

		protected override void WriteProperties( BinaryWriter writer )
		{
			// parent class properties
			base.WriteProperties( writer );

			// all segment properties
			writer.Write( _width1.Count );

			for ( int i = 0; i < _width1.Count; i++ )
			{
				writer.Write( _width1[i] );
				writer.Write( _width2[i] );
				writer.Write( _bulge[i] );
			}
		}

		protected override void ReadProperties( BinaryReader reader )
		{
			// parent class properties
			base.ReadProperties( reader );

			// all segment properties
			int n = reader.ReadInt32( );

			for ( int i = 0; i < n; i++ )
			{
				// The values are written through the indexer, so the lists must already hold n
				// entries, normally created when base.ReadProperties restores the points.
				_width1[i] = reader.ReadSingle( );
				_width2[i] = reader.ReadSingle( );
				_bulge[i] = reader.ReadSingle( );
			}
		}

		#endregion

        #region Width and bulge collections support

        /// <summary>
        /// Add line with specific width.
        /// </summary>
        /// <param name="width">Line width.</param>
        private void AddLine( float width )
        {
            _width1.Add( width );
            _width2.Add( width );
            _bulge.Add( 0 );
        }

        /// <summary>
        /// Insert line with specific width at specified index.
        /// </summary>
        /// <param name="index">Index in width and bulge collections.</param>
        /// <param name="width">Line width.</param>
        private void InsertLine( int index, float width )
        {
            _width1.Insert( index, width );
            _width2.Insert( index, width );
            _bulge.Insert( index, 0 );
        }

        /// <summary>
        /// Remove line at specified index from width and bulge collection.
        /// </summary>
        /// <param name="index">Index.</param>
        private void _RemoveAt( int index )
        {
            _width1.RemoveAt( index );
            _width2.RemoveAt( index );
            _bulge.RemoveAt( index );
        }

        /// <summary>
        /// Check if all line segments or arcs have the same width.
        /// </summary>
        private bool IsConstantWidth( )
        {
            // _width1 must not be empty when this runs. A polyline with no segment data would
            // throw here.
            float width = _width1[0];

            for ( int i = 0; i < _width1.Count; i++ )
            {
                if ( ( width != _width1[i] ) ||
                     ( width != _width2[i] ) )
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Check if all line segments or arcs have zero bulge.
        /// </summary>
        private bool HasLinesOnly( )
        {
            for ( int i = 0; i < _bulge.Count; i++ )
            {
                if ( _bulge[i] != 0 )
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Check if all line segments or arcs have non-zero bulge.
        /// </summary>
        private bool HasArcsOnly( )
        {
            for ( int i = 0; i < _bulge.Count; i++ )
            {
                if ( _bulge[i] == 0 )
                {
                    return false;
                }
            }

            return true;
        }
        #endregion

        #region IPrimive support

        /// <summary>
        /// Gets the primitives of the entity
        /// </summary>
        public override RectangleF[] GetLines( )
        {
            // go through all segments of polyline
            List<PlineSegment> edges = new List<PlineSegment>( );

            foreach ( PlineSegment segment in GetSegments( ) )
            {
                if ( segment.Bulge == 0 )
                {
                    edges.Add( segment );
                }
            }

            // group zero-bulge segmenst to lines
            RectangleF[] lines = new RectangleF[edges.Count];

            for ( int i = 0; i < edges.Count; i++ )
            {
                // The second point is stored in the Size field, so Width and Height carry the end
                // coordinates and not a size.
                lines[i] = new RectangleF( edges[i].Point1, new SizeF( edges[i].Point2.X, edges[i].Point2.Y ) );
            }

            return lines;
        }

        /// <summary>
        /// Gets the primitives of the entity
        /// </summary>
        public override Arc[] GetArcs( )
        {
            // go through all segments of polyline
            List<Arc> edges = new List<Arc>( );

            foreach ( PlineSegment segment in GetSegments( ) )
            {
                if ( segment.Bulge != 0 )
                {
                    edges.Add( SegmentToArc( segment ) );
                }
            }

            return edges.ToArray( );
        }
        #endregion

        #region Segment support
        // Convert pline segment to arc
        public Arc SegmentToArc( PlineSegment segment )
        {
            if ( segment.Bulge != 0 )
            {
                float startAngle = 0, angle = 0, radius = 0, cx = 0, cy = 0;

                BulgeToArc( segment.Point1, segment.Point2, segment.Bulge,
                    ref startAngle, ref angle, ref radius, ref cx, ref cy );

                // create arc
                Arc arc = new Arc( );

                arc.X = cx - radius;
                arc.Y = cy - radius;
                arc.Width = radius * 2;
                arc.Height = radius * 2;

                // set start angle and rotation angle
                arc.StartAngle = -startAngle;
                arc.CentralAngle = -angle;

                return arc;
            }

            return null;
        }
        #endregion
	}
}
}

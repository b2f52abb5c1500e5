/*
 * Static 2D helpers for a drawing model in screen coordinates (Y grows downward). Angles are in
 * degrees, and a positive angle turns counterclockwise on screen, as both RotatePoint and
 * CalcAngle show. An ellipse or arc is described by a bounding box whose top-left corner is also
 * the pivot of its own rotation, so most routines rotate the input into the ellipse's unrotated
 * frame, solve there, and rotate the answer back. Intersection solvers mark a missing point with
 * float.MaxValue in an X coordinate, and the entity-level entry points dispatch on Entity.Type and
 * collect crossings into a List<PointF>.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace weldeMex.drasaVo
{
    public static class Geometry
    {
        /// <summary>
        /// Works on the by-value copy of the struct, so the caller's point changes only if it
        /// assigns the result.
        /// </summary>
        public static PointF Offset(PointF p, float dx, float dy)
        {
            p.X += dx;
            p.Y += dy;
            return p;
        }

        /// <summary>
        /// Moves p along the ray from center by the factor scale; p (2, 3), center (0, 0), scale 2
        /// gives (4, 6), and scale 1 returns p unchanged.
        /// </summary>
        public static PointF ScalePoint(PointF p, PointF center, float scale)
        {
            p.X = center.X + (p.X - center.X) *scale;
            p.Y = center.Y + (p.Y - center.Y) * scale;
            return p;
        }

        /// <summary>
        /// Converts the offset from center to polar form, turns it and converts back; p (10, 0),
        /// center (0, 0), angle 90 gives (0, -10), which is above the center on a Y-down screen.
        /// </summary>
        public static PointF RotatePoint(PointF p, PointF center, float angle)
        {
            double dx = p.X - center.X;
            double dy = p.Y - center.Y;
            double r = Math.Sqrt(dx*dx + dy*dy);
            double a = Math.Atan2(dy, dx);

            // Subtracting the angle makes positive angles counterclockwise on screen, the same
            // sense that CalcAngle reports.
            a -= angle*Math.PI/180;

            dx = r*Math.Cos(a);
            dy = r*Math.Sin(a);

            return new PointF((float)(center.X + dx), (float)(center.Y + dy));
        }

        /// <summary>
        /// Reflects p across the infinite line through p1 and p2; a vertical line is handled on its
        /// own because its slope is undefined.
        /// </summary>
        public static PointF MirrorPoint(PointF p, PointF p1, PointF p2)
        {
            if (p1.X == p2.X)
            {
                p.X = (float)(p.X + 2.0f * (p1.X - p.X));
                return p;
            }
            else
            {
                // b and k are the intercept and slope of y = kx + b through p1 and p2; k is taken
                // from whichever point has a non-zero X, so the division is defined.
                double b = (p2.Y * p1.X - p1.Y * p2.X) / (p1.X - p2.X);
                double k = p1.X != 0 ? (p1.Y - b) / p1.X : (p2.Y - b) / p2.X;
                double a1 = Math.Atan(k);
                // k1 equals 1/k, so y = -k1·x + b1 is the perpendicular through p, and (x, y) is
                // its foot on the mirror line. Example: line through (0, 0) and (1, 1) with p (2,
                // 0) gives b 0, k 1, k1 1, b1 2, foot (1, 1), result (0, 2).
                double k1 = Math.Tan(Math.PI/2 - a1);
                double b1 = p.Y + k1 * p.X;
                double x = (b1 - b) / (k + k1);
                double y = k * x + b;
                // p1 is a by-value copy, reused here to hold the mirrored point; the caller's p1
                // is not affected.
                p1.X = (float)(p.X + 2 * (x - p.X));
                p1.Y = (float)(p.Y + 2 * (y - p.Y));
                return p1;
            }
        }

        /// <summary>
        /// Brings a into [-180, 180] by whole turns; 370 becomes 10, -190 becomes 170, and 180 and
        /// -180 are both left as they are.
        /// </summary>
        public static float NormalizeAngle(float a)
        {
            while (a > 180)
                a -= 360;

            while (a < -180)
                a += 360;

            return a;
        }

        /// <summary>
        /// Builds a rectangle with non-negative size from two opposite corners given in any order;
        /// (5, 8) and (1, 2) give X 1, Y 2, Width 4, Height 6.
        /// </summary>
        public static Rectangle NormalizeRectangle(int x1, int y1, int x2, int y2)
        {
            Rectangle r = new Rectangle();
            r.X = x1 < x2 ? x1 : x2;
            r.Y = y1 < y2 ? y1 : y2;
            r.Width = Math.Abs(x1 - x2);
            r.Height = Math.Abs(y1 - y2);
            return r;
        }

        public static RectangleF NormalizeRectangle(float x1, float y1, float x2, float y2)
        {
            RectangleF r = new RectangleF();
            r.X = x1 < x2 ? x1 : x2;
            r.Y = y1 < y2 ? y1 : y2;
            r.Width = Math.Abs(x1 - x2);
            r.Height = Math.Abs(y1 - y2);
            return r;
        }

        /// <summary>
        /// Composes a shift by -offset, a rotation by -angle, a uniform scale and a shift to
        /// location; every step after the first uses MatrixOrder.Append, so points are transformed
        /// in exactly that sequence.
        /// </summary>
        public static Matrix CalcMatrix(PointF location, float angle, float scale, PointF offset)
        {
            // Returns null when every step would be the identity, so callers must test for null; a
            // returned Matrix is IDisposable and is left to the caller to dispose.
            if (location != PointF.Empty || angle != 0.0f || scale != 1.0f || offset.X != 0.0f || offset.Y != 0.0f)
            {
                Matrix matrix = new Matrix();
                if (offset.X != 0.0f || offset.Y != 0.0f)
                    matrix.Translate(-offset.X, -offset.Y);

                // GDI+ turns a positive angle clockwise on a Y-down surface, so -angle keeps the
                // counterclockwise convention of RotatePoint.
                if (angle != 0.0f)
                    matrix.Rotate(-angle, MatrixOrder.Append);

                if (scale != 1.0f)
                    matrix.Scale(scale, scale, MatrixOrder.Append);

                if (location != PointF.Empty)
                    matrix.Translate(location.X, location.Y, MatrixOrder.Append);

                return matrix;
            }
            else
                return null;
        }

        /// <summary>
        /// The Region is turned about the rectangle's top-left corner rather than its center; it is
        /// IDisposable and belongs to the caller.
        /// </summary>
        public static Region CalcRegion(RectangleF rectangle, float angle)
        {
            Region region = new Region(rectangle);
            if (angle != 0.0f)
            {
                using (Matrix matrix = new Matrix())
                {
                    matrix.RotateAt(-angle, rectangle.Location);
                    region.Transform(matrix);
                }
            }
            return region;
        }

        public static float CalcRadius(PointF center, PointF point)
        {
            float x = center.X - point.X;
            float y = center.Y - point.Y;
            return (float)Math.Sqrt(x*x+y*y);
        }

        /// <summary>
        /// Undoes the ellipse rotation about (x, y), then returns the ray direction from the box
        /// center to point, within [-180, 180]. This is the angle that CalcEllipsePoint takes.
        /// Example: box (0, 0, 10, 10) with no rotation gives 90 for point (5, 0) and 0 for point
        /// (10, 5).
        /// </summary>
        public static float CalcEllipseAngle(PointF point, float x, float y, float width, float height, float angle)
        {
            if (angle != 0.0f)
                point = RotatePoint(point, new PointF(x, y), -angle);

            x = point.X - x - width/2;
            y = point.Y - y - height/2;
            return (float)(-Math.Atan2(y,x)*180/Math.PI);
        }

        public static float CalcEllipseAngle(PointF point, RectangleF rect, float angle)
        {
            return CalcEllipseAngle(point, rect.X, rect.Y, rect.Width, rect.Height, angle);
        }

        /// <summary>
        /// Returns the sweep from startAngle to currentAngle, picking the alternative that differs
        /// by a full turn when that keeps the sweep close to prevCentralAngle.
        /// </summary>
        public static float CalcCentralAngle(float startAngle, float currentAngle,float prevCentralAngle)
        {
            if(startAngle<0)
                startAngle += 360;

            if (currentAngle < 0)
                currentAngle += 360;

            float centralAngle = currentAngle - startAngle;

            // A change of more than 100 degrees from the previous sweep is taken as a wrap.
            // Example: start 10, current 5, previous 350 gives a raw sweep of -5, which differs by
            // 355, so it becomes 355.
            if (Math.Abs(centralAngle - prevCentralAngle) > 100)
            {
                if (centralAngle < 0)
                    centralAngle += 360;
                else
                    centralAngle -= 360;

                // Once the previous sweep is past 300 degrees in either direction, these checks
                // stop the new sweep from flipping sign.
                if (prevCentralAngle > 300 && centralAngle < 0)
                    centralAngle += 360;
                if (prevCentralAngle < -300 && centralAngle > 0)
                    centralAngle -= 360;
            }

            return centralAngle;
        }

        public static PointF CalcRectangleCenter(PointF location, SizeF size)
        {
            return new PointF(location.X + size.Width / 2, location.Y + size.Height / 2);
        }

        public static float CalcAngle(PointF center, PointF point)
        {
            float dx = point.X - center.X;
            float dy = point.Y - center.Y;
            return (float)(-Math.Atan2(dy,dx)*180/Math.PI);
        }

        public static float CalcDistance(PointF point1, PointF point2)
        {
            float dx = point2.X - point1.X;
            float dy = point2.Y - point1.Y;
            return (float)Math.Sqrt(dx * dx + dy * dy);
        }

        /// <summary>
        /// Intersects the infinite lines through point1-point2 and point3-point4; whether the point
        /// lies on either segment is left to callers (see Belongs). X is float.MaxValue when a
        /// segment has zero length, or when the slopes are equal in the general sloped case.
        /// </summary>
        public static PointF CalcIntersection(
            PointF point1,
            PointF point2,
            PointF point3,
            PointF point4)
        {
            float x1 = point1.X, y1 = point1.Y;
            float x2 = point2.X, y2 = point2.Y;
            float x3 = point3.X, y3 = point3.Y;
            float x4 = point4.X, y4 = point4.Y;

            PointF point = PointF.Empty;

            if (x1 != x2 || y1 != y2)
            {   // не вырожденный отрезок 1
                if (x3 != x4 || y3 != y4)
                {   // не вырожденный отрезок 2
                    double k1, b1;

                    if (x1 == x2)
                    {   // первая прямая вертикальна
                        point.X = x1;
                        k1 = (y4 - y3) / (x4 - x3);
                        b1 = y3 - k1 * x3;
                        point.Y = (float)(k1 * point.X + b1);
                        return point;
                    }

                    double k, b;

                    if (x3 == x4)
                    {   // вторая прямая вертикальна
                        point.X = x3;
                        k = (y2 - y1) / (x2 - x1);
                        b = y1 - k * x1;
                        point.Y = (float)(k * point.X + b);
                        return point;
                    }

                    double k2;

                    if (y1 == y2)
                    {   // первая прямая горизонтальна
                        point.Y = y1;
                        k1 = (y4 - y3) / (x4 - x3);
                        b1 = y3 - k1 * x3;
                        point.X = (float)((point.Y - b1) / k1);
                        return point;
                    }

                    if (y3 == y4)
                    {   // вторая прямая горизонтальна
                        point.Y = y3;
                        k = (y2 - y1)/(x2 - x1);
                        b = y1 - k*x1;
                        point.X = (float)((point.Y - b)/k);
                        return point;
                    }

                    // обе прямые наклонны
                    k2 = (y2 - y1) / (x2 - x1);
                    k1 = (y4 - y3) / (x4 - x3);

                    if (k2 != k1)
                    {   // прямые не параллельны. вычисляем точку пересечения
                        // Solves k2(x - x1) + y1 = k1(x - x3) + y3 for x. Example: (0, 0)-(2, 2)
                        // against (0, 2)-(2, 0) gives k2 1, k1 -1, x = 2 / 2 = 1, y = 1.
                        point.X = (float)((k2 * x1 - k1 * x3 - y1 + y3) / (k2 - k1));
                        point.Y = (float)(k2 * point.X - k2 * x1 + y1);
                        return point;
                    }
                }
           }

            point.X = float.MaxValue;
            return point;
        }

        /// <summary>
        /// Intersects the infinite line through p1 and p2 with the ellipse of arc and keeps only
        /// points inside the arc's span. Up to two points are packed in one RectangleF: Location is
        /// the first point and (Width, Height) the second. An X or Width of float.MaxValue marks a
        /// missing point.
        /// </summary>
        public static RectangleF CalcIntersection(PointF p1, PointF p2, Arc arc)
        {
            PointF location = arc.Location;
            // The ellipse is turned about its own top-left corner, so rotating the corner and p2
            // about p1 by -Angle makes the ellipse axis-aligned, and the line still passes through
            // p1.
            if (arc.Angle != 0)
            {
                p2 = RotatePoint(p2, p1, -arc.Angle);
                location = RotatePoint(arc.Location, p1, -arc.Angle);
            }

            // The center is kept as a SizeF so the PointF operators can shift by it; after the
            // shift the ellipse is x²/a² + y²/b² = 1 around the origin.
            SizeF center = new SizeF(location.X + arc.Width / 2, location.Y + arc.Height / 2);

            p1 -= center;
            p2 -= center;

            RectangleF p = new RectangleF(float.MaxValue, 0, float.MaxValue, 0);

            double halfWidth = arc.Width/2f;
            double halfHeight = arc.Height/2f;
            double det = 0;

            // For the vertical line x = p1.X the solutions are y = ±b·sqrt(1 - x²/a²); det is set
            // to 2 only so that the second point is transformed back below.
            if (p1.X == p2.X)
            {
                double swrt = halfHeight * Math.Sqrt(1 - p1.X*p1.X/(halfWidth*halfWidth));
                p.X = p1.X;
                p.Y = (float)swrt;
                p.Width = p1.X;
                p.Height = (float)(-swrt);
                det = 2.0f;
            }
            else
            {
                double k = (p2.Y - p1.Y) / (p2.X - p1.X);
                double b = p1.Y - k * p1.X;

                // Substituting y = kx + b gives a·x² + _b·x + _c = 0. Example: a circle of size 4
                // centered on the origin against y = 0 gives a 0.25, _b 0, _c -1, det 1, so x = -2
                // and x = 2.
                double a = 1 / (halfWidth * halfWidth) + k * k / (halfHeight * halfHeight);
                double _b = 2 * k * b / (halfHeight * halfHeight);
                double _c = b * b / (halfHeight * halfHeight) - 1;

                det = _b * _b - 4.0f * a * _c;
                // A negative discriminant means the line misses the ellipse, and both slots keep
                // the float.MaxValue marker.
                if (det < 0)
                    return p;

                // A tangent yields one point, and the Width slot is marked empty.
                if (det == 0)
                {
                    p.X = (float)(-_b / (2.0f * a));
                    p.Y = (float)(k * p.X + b);
                    p.Width = float.MaxValue;
                }
                else
                {
                    det = Math.Sqrt(det);
                    p.X = (float)((-_b - det) / (2.0f * a));
                    p.Y = (float)(k * p.X + b);
                    p.Width = (float)((-_b + det) / (2.0f * a));
                    p.Height = (float)(k * p.Width + b);
                }
            }

            // For a partial arc each point's angle from the center is checked with IsBetween. If
            // the first point fails, the second moves into Location, so a lone survivor is always
            // in the first slot.
            if (Math.Abs(arc.CentralAngle) < 360)
            {
                if (p.Width != float.MaxValue)
                {
                    double _angle = -Math.Atan2(p.Height, p.Width) * 180 / Math.PI;
                    if (!IsBetween(arc.StartAngle, arc.CentralAngle, (float)_angle))
                        p.Width = float.MaxValue;
                }
                if (p.X != float.MaxValue)
                {
                    double _angle = -Math.Atan2(p.Y, p.X) * 180 / Math.PI;
                    if (!IsBetween(arc.StartAngle, arc.CentralAngle, (float)_angle))
                    {
                        p.X = p.Width;
                        p.Y = p.Height;
                        p.Width = float.MaxValue;
                    }
                }
            }

            // The shift is undone and then the rotation about p1; each slot is transformed only
            // when it holds a point.
            p1 += center;
            if (p.X != float.MaxValue)
            {
                p.Location += center;
                p.Location = RotatePoint(p.Location, p1, arc.Angle);
            }

            if (det > 0 && p.Width != float.MaxValue)
            {
                PointF pp = new PointF(p.Width, p.Height);
                pp += center;
                pp = RotatePoint(pp, p1, arc.Angle);
                p.Width = pp.X;
                p.Height = pp.Y;
            }

            return p;
        }

        /// <summary>
        /// Tells whether angle lies strictly inside the sweep from startAngle through centralAngle,
        /// with a 1e-4 margin so both ends count as outside. A sweep of exactly 360 accepts every
        /// angle. A negative sweep is rewritten as the equal positive one starting at its far end.
        /// </summary>
        public static bool IsBetween(float startAngle, float centralAngle, float angle)
        {
            const double E = 1e-4;
            if (centralAngle == 360)
                return true;
            if (centralAngle < 0)
            {
                startAngle += centralAngle;
                centralAngle = -centralAngle;
            }
            // Shifts angle by whole turns into (startAngle, startAngle + 360]. Example: start 350,
            // sweep 20, angle 5 becomes 365, which lies between 350 and 370, so the result is
            // true.
            while (angle > startAngle)
                angle -= 360.0f;
            angle += 360.0f;

            return angle > startAngle + E && angle < startAngle + centralAngle - E;
        }

        /// <summary>
        /// Returns the foot of the perpendicular from point to the infinite line through (x1, y1)
        /// and (x2, y2); vertical and horizontal lines are answered directly.
        /// </summary>
        public static PointF Perpendicular(PointF point, float x1, float y1, float x2, float y2)
        {
            if (x1 == x2)
                return new PointF(x1, point.Y);

            if (y1 == y2)
                return new PointF(point.X, y1);

            double k = (y2 - y1) / (x2 - x1);
            double b = (x2 * y1 - x1 * y2) / (x2 - x1);
            // k becomes the perpendicular slope and b its intercept through point. A second point
            // 100 units to the right along that line lets CalcIntersection find the foot.
            k = -1 / k;
            b = point.Y - k * point.X;

            PointF p = new PointF((float)(point.X + 100f), (float)(k * (point.X + 100f) + b));
            return CalcIntersection(new PointF(x1, y1), new PointF(x2, y2), point, p);
        }

        /// <summary>
        /// Вычисля координаты точки на контуре эллипса
        /// </summary>
        /// <param name="x">x-координата верхнего левого угла эллипса</param>
        /// <param name="y">y-координата верхнего левого угла эллипса</param>
        /// <param name="width">ширина эллипса</param>
        /// <param name="height">высота эллипса</param>
        /// <param name="angle">угол точки</param>
        public static PointF CalcEllipsePoint(float x, float y, float width, float height, float ellipseAngle, float angle)
        {
            // X = float.MaxValue marks that no axis case has matched yet. ellipseAngle turns the
            // result about the top-left corner (x, y), the pivot the other ellipse routines use.
            PointF p = new PointF(float.MaxValue, 0);

            if (angle < 0) angle += 360;
            while (angle >= 360) angle -= 360;

            float halfWidth = width / 2;
            float halfHeight = height / 2;

            // The four axis directions are placed directly, because the slope formula below breaks
            // down at 90 and 270.
            if (angle == 0)
                p = new PointF(x + halfWidth + halfWidth, y + halfHeight);
            else if (angle == 90)
                p = new PointF(x + halfWidth, y);
            else if(angle == 180)
                p = new PointF(x, y + halfHeight);
            else if (angle == 270)
                p = new PointF(x + halfWidth, y + halfHeight + halfHeight);

            if (p.X == float.MaxValue)
            {
                float slope = (float)Math.Tan(-angle * Math.PI / 180);

                // For the ray y = slope·x from the center, the crossing has |dx| = a / sqrt(1 +
                // (slope·a/b)²), written here as a·cos(atan(...)). _dy then follows from the
                // ellipse equation, and the quadrant sets the signs. Example: width 4, height 2 at
                // (0, 0), angle 45 gives _dx and _dy of about 0.894, so the point is (2.894,
                // 0.106).
                float _dx = (float)((halfWidth) * Math.Cos(Math.Atan(slope * halfWidth / halfHeight)));
                float _dy = (float)((halfHeight) * Math.Sqrt(1 - (_dx * _dx) / (halfWidth * halfWidth)));

                if (angle < 90)
                    p = new PointF(x + halfWidth + _dx, y + halfHeight - _dy);
                else if (angle < 180)
                    p = new PointF(x + width / 2 - _dx, y + halfHeight - _dy);
                else if (angle < 270)
                    p = new PointF(x + width / 2 - _dx, y + halfHeight + _dy);
                else
                    p = new PointF(x + width / 2 + _dx, y + halfHeight + _dy);
            }

            if (ellipseAngle != 0)
                p = RotatePoint(p, new PointF(x, y), ellipseAngle);

            return p;
        }

        /// <summary>
        /// Вычисля координаты точки на контуре эллипса
        /// </summary>
        /// <param name="angle">угол точки</param>
        public static PointF CalcEllipsePoint(RectangleF rect, float ellipseAngle, float angle)
        {
            return CalcEllipsePoint(rect.X, rect.Y, rect.Width, rect.Height, ellipseAngle, angle);
        }

        // Найти ближайшую точку от точки point до эллипса, отцентрированного в location,
        // размера size и с углом наклона ellipseAngle
        public static PointF EllipsePerpendicular(PointF point, PointF location, SizeF size, float ellipseAngle)
        {
            // The search runs in the ellipse's unrotated frame; the rotation about location is
            // undone here and reapplied on return.
            point = RotatePoint(point, location, -ellipseAngle);

            float halfWidth = size.Width / 2;
            float halfHeight = size.Height / 2;

            PointF center = location + new SizeF(halfWidth, halfHeight);

            PointF p;

            // Points on the horizontal or vertical line through the center are answered directly;
            // a point at the center itself maps to the left end.
            if (point == center || point.Y == center.Y)
                p = Offset(center, point.X > center.X ? halfWidth : -halfWidth, 0f);
            else if (point.X == center.X)
                p = Offset(center, 0f, point.Y > center.Y ? halfHeight : -halfHeight);
            else
            {
                float angle = CalcAngle(center, point);

                if (halfWidth == halfHeight)
                {   // Эллипс является окружностью, поэтому нет нужды искать ближайшую точку,
                    // ее легко найти по углу angle
                    p = CalcEllipsePoint(location.X, location.Y, size.Width, size.Height, 0f, angle);
                }
                else
                {   // Угол angle не подходит, потому что Atan2 не учитывает искаженность эллипса
                    // и все вычисления будут не точными. Для точных вычислений используем метод
                    // последовательного приближения.

                    while (angle < 0) angle += 360;

                    float startAngle;

                    // Вычисляем четверть, где находится точка
                    if (angle < 90) startAngle = 0;
                    else if (angle < 180) startAngle = 90;
                    else if (angle < 270) startAngle = 180;
                    else startAngle = 270;

                    // Угол endAngle вычисляем к startAngle + 90, потому что а четверти у окружности
                    // происходит наиболее резкое сокращение расстояния между точкой и окружностью.
                    float endAngle = startAngle + 90;

                    // Each pass narrows the bracket to at most a tenth of its width, so starting
                    // from 90 degrees it falls below 0.001 after five passes.
                    while (endAngle - startAngle > 0.001f)
                    {
                        PointF range = _CalcRange(point, new RectangleF(location, size), startAngle, endAngle);
                        startAngle = range.X;
                        endAngle = range.Y;
                    }

                    p = CalcEllipsePoint(location.X, location.Y, size.Width, size.Height, 0f, startAngle);
                }
            }

            return RotatePoint(p, location, ellipseAngle);
        }

        /// <summary>
        /// Найти ближайшую точку на дуге к точке point
        /// </summary>
        /// <param name="point">точка, до которой ищется бижайшая точка</param>
        /// <param name="location">верхний левый угол эллипса</param>
        /// <param name="size">размер эллипса</param>
        /// <param name="startAngle">стартовый угол дуги</param>
        /// <param name="centralAngle">центральный угол дуги</param>
        /// <param name="angle">поворот эллипса относительно его центра</param>
        public static PointF ArcNearestPoint(PointF point, PointF location, SizeF size, float startAngle, float centralAngle, float angle)
        {
            // As in EllipsePerpendicular, the point is brought into the unrotated frame around
            // location.
            point = RotatePoint(point, location, -angle);

            float _startAngle = startAngle;
            float _endAngle = startAngle + centralAngle;

            // Math.Abs lets a negative centralAngle work. _CalcMinRange clamps at both ends, so
            // the bracket never leaves the arc's span and the result can be an end point of the
            // arc.
            while (Math.Abs(_startAngle-_endAngle) > 0.001f)
            {
                PointF p = _CalcMinRange(point, new RectangleF(location, size), _startAngle, _endAngle);
                _startAngle = p.X;
                _endAngle = p.Y;
            }

            // The point is found in the unrotated frame; the ellipse's rotation is applied once,
            // below.
            PointF p1 = CalcEllipsePoint(location.X, location.Y, size.Width, size.Height, 0f, _startAngle);

            return RotatePoint(p1, location, angle);
        }

        /// <summary>
        /// Entity type codes are grouped by whether the entity provides line segments, arcs or
        /// both. ENTITY_PIE and ENTITY_PLINE appear in both groups.
        /// </summary>
        public static PointF[] GetLineIntersection(PointF point1, PointF point2, Entity entity, bool belongs)
        {
            // Segment crossings are collected first, then arc crossings.
            List<PointF> points = new List<PointF>();
            switch (entity.Type)
            {
                case Entity.ENTITY_LINE:
                case Entity.ENTITY_RECTANGLE:
                case Entity.ENTITY_PIE:
                case Entity.ENTITY_NRECT:
                case Entity.ENTITY_POLYGON:
                case Entity.ENTITY_PLINE:
                    {
                        foreach (RectangleF r in entity.GetLines())
                        {
                            // GetLines packs each segment as a RectangleF, with (X, Y) as its
                            // start and (Width, Height) as its end. belongs selects crossings
                            // inside point1-point2 (true) or on its extension (false); a crossing
                            // must always lie on the entity's segment.
                            GetLinesIntersection(points, point1, point2, new PointF(r.X, r.Y), new PointF(r.Width, r.Height), belongs, true);
                        }
                    }
                    break;
            }

            switch (entity.Type)
            {
                case Entity.ENTITY_ELLIPSE:
                case Entity.ENTITY_CIRCLE:
                case Entity.ENTITY_ARC:
                case Entity.ENTITY_PIE:
                case Entity.ENTITY_PLINE:
                    {
                        foreach (Arc a in entity.GetArcs())
                        {
                            GetLineWithArcIntersection(points, point1, point2, a, belongs);
                        }
                    }
                    break;
            }

            return points.ToArray();
        }

        public static void GetLinesIntersection(List<PointF> list, PointF point1, PointF point2, PointF point3, PointF point4, bool belongs1, bool belongs2)
        {
            PointF p = CalcIntersection(point1, point2, point3, point4);

            // A crossing is kept only when its on-segment status matches belongs1 and belongs2; a
            // float.MaxValue result adds nothing.
            if (p.X != float.MaxValue && Belongs(p, point1, point2) == belongs1 && Belongs(p, point3, point4) == belongs2)
                list.Add(p);
        }

        /// <summary>
        /// Unlike GetArcWithLineIntersection, this honours the arc's span and lets _belongs choose
        /// points inside or outside point1-point2.
        /// </summary>
        public static void GetLineWithArcIntersection(List<PointF> list, PointF point1, PointF point2, Arc arc, bool _belongs)
        {
            RectangleF p = CalcIntersection(point1, point2, arc);

            PointF _p = p.Location;

            if (_p.X != float.MaxValue && Belongs(_p, point1, point2) == _belongs)
                list.Add(_p);

            _p = new PointF(p.Width, p.Height);

            if (_p.X != float.MaxValue && Belongs(_p, point1, point2) == _belongs)
                list.Add(_p);
        }

        // находим все точки пересечения линии с эллипсом
        // есть три класса точек: 
        //                          - лежащие на контуре пересечения эллипса и прямой,
        //                          - лежащие на контуре пересечения эллипса с линией, продолжающей прямую, в одну сторону,
        //                          - лежащие на контуре пересечения эллипса с линией, продолжающей прямую, в другую сторону.
        // Для каждого класса индексы в вычисляемом массиве составляют отдельную арифметическую прогрессию
        // с шагом 3
        public static PointF[] GetEllipseIntersections(float x, float y, float width, float height, float angle, Entity entity)
        {
            // A full-sweep Arc represents the ellipse so that the line and arc solvers can be
            // reused; it is disposed before returning.
            Arc arc = new Arc();
            arc.X = x;
            arc.Y = y;
            arc.Width = width;
            arc.Height = height;
            arc.StartAngle = 0;
            arc.CentralAngle = 360.0f;
            arc.Angle = angle;

            List<PointF> points = new List<PointF>();

            switch (entity.Type)
            {
                case Entity.ENTITY_LINE:
                case Entity.ENTITY_RECTANGLE:
                case Entity.ENTITY_PIE:
                case Entity.ENTITY_NRECT:
                case Entity.ENTITY_POLYGON:
                case Entity.ENTITY_PLINE:
                    {
                        foreach (RectangleF r in entity.GetLines())
                            GetArcWithLineIntersection(points, arc, r.Location, new PointF(r.Width, r.Height));
                    }
                    break;
            }

            switch (entity.Type)
            {
                case Entity.ENTITY_ELLIPSE: //ellipse we try to find intersection ellipse by ellipse like ee(in array) ee(ellipse) ee(in arc)
                    {
                        Ellipse e = entity as Ellipse;
                        using (Arc _arc = new Arc())
                        {
                            _arc.Location = e.Location;
                            _arc.Size = e.Size;
                            _arc.StartAngle = 0;
                            _arc.CentralAngle = 360;
                            GetArcArcIntersection(points, arc, _arc);
                        }
                        break;
                    }
                case Entity.ENTITY_CIRCLE: //circle we try to find intersection circle by circle like ee(in array) ee(circle) ee(in arc)
                    {
                     
                        Circle c = entity as Circle;
                        using (Arc _arc = new Arc())
                        {
                            // The box corner is found by subtracting the radius from the circle's
                            // Location, so Location is treated as the center.
                            _arc.Location = c.Location - new SizeF(c.Radius, c.Radius);
                            _arc.Size = new SizeF(c.Radius * 2, c.Radius * 2);
                            _arc.StartAngle = 0;
                            _arc.CentralAngle = 360;
                            GetArcArcIntersection(points, arc, _arc);
                        }
                        break;
                    }
                case Entity.ENTITY_ARC: //arc we try to find intersection like arc by arc without central angle only first parameter of arc use
                case Entity.ENTITY_PIE: //arc in polyline - obsolete contain arc for show arc in polyline convert arc to lines with arcs
                    {
                        Arc _arc = (Arc)entity;
                        float startAngle = _arc.StartAngle;
                        float centralAngle = _arc.CentralAngle;
                        // The entity's own span is widened to a full turn for the call and then
                        // restored, so crossings with its whole underlying ellipse are found.
                        _arc.StartAngle = 0;
                        _arc.CentralAngle = 360;
                        GetArcArcIntersection(points, arc, _arc);
                        _arc.StartAngle = startAngle;
                        _arc.CentralAngle = centralAngle;
                        break;
                    }
                case Entity.ENTITY_PLINE:    //polyline with arcs we try to find polyline and arc intersection
                    {
                        // Each Arc from GetArcs is disposed right after use.
                        foreach (Arc _arc in entity.GetArcs())
                        {
                            GetArcArcIntersection(points, arc, _arc);
                            _arc.Dispose();
                        }
                        break;
                    }
                // Bezier and curve entities add no crossings.
                case Entity.ENTITY_BEZIER:
                    break;
                case Entity.ENTITY_CURVE:
                    break;
            }

            arc.Dispose();

            return points.ToArray();
        }

        public static PointF[] GetEllipseIntersections(RectangleF rect, float angle, Entity entity)
        {
            return GetEllipseIntersections(rect.X, rect.Y, rect.Width, rect.Height, angle, entity);
        }

        public static void GetArcWithLineIntersection(List<PointF> list, Arc arc, PointF point1, PointF point2)
        {
            // The span is set to a full turn only around the solver call, so crossings anywhere on
            // the ellipse are found; only points within point1-point2 are kept.
            float angle = arc.CentralAngle;
            arc.CentralAngle = 360;
            RectangleF p = CalcIntersection(point1, point2, arc);
            arc.CentralAngle = angle;

            PointF _p = p.Location;

            if (_p.X != float.MaxValue && Belongs(_p, point1, point2))
                list.Add(_p);

            _p = new PointF(p.Width, p.Height);

            if (_p.X != float.MaxValue && Belongs(_p, point1, point2))
                list.Add(_p);
        }

        /// <summary>
        /// Inclusive bounding-box test. For a point on the line through point1 and point2 it means
        /// the point lies on the segment.
        /// </summary>
        public static bool Belongs(PointF point, PointF point1, PointF point2)
        {
            return point.X >= Math.Min(point1.X, point2.X) &&
                   point.X <= Math.Max(point1.X, point2.X) &&
                   point.Y >= Math.Min(point1.Y, point2.Y) &&
                   point.Y <= Math.Max(point1.Y, point2.Y);
        }

        /// <summary>
        /// Approximates a1 as a closed polyline of 361 points, one per degree, intersects each
        /// chord with the full ellipse of a2, and drops points outside a2's span; a1's own span is
        /// not used. A crossing that falls exactly on a shared vertex can be reported by both
        /// neighbouring chords.
        /// </summary>
        public static void GetArcArcIntersection(List<PointF> list, Arc a1, Arc a2)
        {
            List<PointF> points = GetEllipsePoints(a1);

            for (int i = 0; i < points.Count - 1; i++)
            {
                PointF p1 = points[i];
                PointF p2 = points[i + 1];
                int c0 = list.Count;
                GetArcWithLineIntersection(list, a2, p1, p2);

                // Only this chord's new points, from index c0 on, are checked, walking backwards
                // so that RemoveAt does not shift entries still to be visited.
                for (int i1 = list.Count - 1; i1 >= c0; i1--)
                {
                    float angle = CalcEllipseAngle(list[i1], a2.X, a2.Y, a2.Width, a2.Height, a2.Angle);
                    if (!IsBetween(a2.StartAngle, a2.CentralAngle, angle))
                        list.RemoveAt(i1);
                }
            }

        }

        /// <summary>
        /// Rotates the corner by -Angle about the origin, builds the axis-aligned outline there and
        /// rotates each point back by Angle. This reproduces the ellipse turned about its own
        /// top-left corner, as in CalcEllipsePoint.
        /// </summary>
        private static List<PointF> GetEllipsePoints(Arc arc)
        {
            List<PointF> list = new List<PointF>();
            PointF center = new PointF(0, 0);
            PointF p = RotatePoint(new PointF(arc.X, arc.Y), center, -arc.Angle);

            float halfWidth = arc.Width / 2;
            float halfHeight = arc.Height / 2;
            float x0 = p.X + halfWidth;
            float y0 = p.Y + halfHeight;

            // Steps 0 through 360 inclusive give 361 points whose first and last coincide, which
            // closes the outline.
            for (int angle = 0; angle <= 360; ++angle)
            {
                float radian = (float)(angle * Math.PI / 180);
                float _x = (float)(halfWidth * Math.Cos(radian));
                float _y = (float)(halfHeight * Math.Sin(radian));

                p.X = _x + x0;
                p.Y = _y + y0;

                list.Add(RotatePoint(p, center, arc.Angle));
            }

            return list;
        }

        /// <summary>
        /// Samples 21 evenly spaced angles and stops at the first sample that is not closer than
        /// the best so far. It returns a two-step bracket centred on the previous sample, which is
        /// the current minimum.
        /// </summary>
        private static PointF _CalcRange(PointF point, RectangleF rectangle, float startAngle, float endAngle)
        {
            float min = float.MaxValue;
            float delta = (endAngle - startAngle) / 20.0f;
            for (int i = 0; i <= 20; ++i)
            {
                PointF p = CalcEllipsePoint(rectangle.X, rectangle.Y, rectangle.Width, rectangle.Height, 0.0f, startAngle + i * delta);
                float d = CalcDistance(point, p);
                if (d < min)
                    min = d;
                else if (min != float.MaxValue)
                {
                    // Example: distances fall until i = 5 and rise there, giving start + 3·delta
                    // to start + 5·delta around sample 4; with i = 1 the bracket begins one step
                    // before startAngle.
                    float beginAngle = startAngle + (i - 2) * delta;
                    return new PointF(beginAngle, beginAngle + 2 * delta);
                }
            }
            // If the distance keeps falling to the end, the last step is returned.
            return new PointF(endAngle - delta, endAngle);
        }

        /// <summary>
        /// Unlike _CalcRange, this scans all 21 samples and keeps the first smallest one, so the
        /// bracket stays within [startAngle, endAngle]: one step at either end, or two steps around
        /// an inner minimum.
        /// </summary>
        private static PointF _CalcMinRange(PointF point, RectangleF rectangle, float startAngle, float endAngle)
        {
            float min = float.MaxValue;
            int index = -1;
            float delta = (endAngle - startAngle) / 20.0f;
            for (int i = 0; i <= 20; ++i)
            {
                PointF p = CalcEllipsePoint(rectangle.X, rectangle.Y, rectangle.Width, rectangle.Height, 0.0f, startAngle + i * delta);
                float d = CalcDistance(point, p);
                if (d < min)
                {
                    min = d;
                    index = i;
                }
            }
            if (index == 0)     //start point
                return new PointF(startAngle, startAngle + delta);
            if (index == 20)    //end point
                return new PointF(endAngle - delta, endAngle);

            startAngle = startAngle + (index - 1) * delta;
            return new PointF(startAngle, startAngle + 2 * delta);
        }
    }
}

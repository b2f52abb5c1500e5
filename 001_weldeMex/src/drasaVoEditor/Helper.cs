using System;
using System.Drawing;
using weldeMex.drasaVo;

namespace weldeMex.drasaVoEditor
{
    /// <summary>
    /// Вспомогательный класс, необходим для размещения частоиспользуемых функций
    /// </summary>
    public class Helper
    {
        /// <summary>
        /// Перевод числа в строку и форматирование в соответствии с NumberFormat
        /// </summary>
        /// <param name="value">Число, которое нужно перевести в строку</param>
        public static string Format(float value)
        {
            // Uses Editor.NumberFormat rather than the current culture, so the text parses back
            // with ParsePoint whatever the user's locale is.
            return string.Format(Editor.NumberFormat, "{0:F}", value);
        }

        /// <summary>
        /// Перевод точек в строку и форматирование в соответствии с NumberFormat
        /// </summary>
        /// <param name="point">Точка, которую нужно перевести в строку</param>
        public static string FormatPoint(PointF point)
        {
            // The "; " separator is what ParsePoint splits on, so the decimal separator in
            // NumberFormat must not be ';' or a round trip breaks.
            return string.Format(Editor.NumberFormat, "{0:F}; {1:F}", point.X, point.Y);
        }

        /// <summary>
        /// Перобразование строк в точки
        /// </summary>
        /// <param name="text">То, что нужно преобразовать</param>
        public static PointF ParsePoint(string text)
        {
            // Splits at the first ';' only; with "1.5; 2" X parses from "1.5" and Y from " 2". A
            // second ';' stays in the Y text and makes float.Parse throw.
            int k = text.IndexOf(';');
            if (k == -1)
            {
                throw new ArgumentException("Неверный формат строки");
            }

            // Bad numbers throw FormatException from float.Parse, not the ArgumentException above,
            // so callers should catch both.
            return new PointF(float.Parse(text.Substring(0, k), Editor.NumberFormat),
                float.Parse(text.Substring(k + 1), Editor.NumberFormat));
        }

        /// <summary>
        /// Получение ключевых точек графического примитива
        /// </summary>
        /// <param name="entity">Графический примитив, у которого получают ключевые точки</param>
        /// <returns>Возвращает массив ключевых точек графического примитива</returns>
        public static PointF[] GetKeyPoints(Entity entity)
        {
            // Pline is tested before PointsEntity, so if Pline derives from PointsEntity it keeps
            // its arc midpoints. Swapping these checks would drop them.
            Pline pl = entity as Pline;
            if (pl != null)
            {
                return GetPlineKeyPoints(pl);
            }

            PointsEntity pe = entity as PointsEntity;
            if (pe != null)
            {
                return GetPointsEntityKeyPoints(pe);
            }

            Circle cir = entity as Circle;
            if (cir != null)
            {
                // Holds the radius despite its name. The four points are the top, right, bottom
                // and left of the circle, e.g. centre (10,10) with radius 5 gives (10,5), (15,10),
                // (10,15), (5,10).
                var diameter = cir.Radius;
                return new[]
                {
                    new PointF(cir.X, cir.Y - diameter),
                    new PointF(cir.X + diameter, cir.Y),
                    new PointF(cir.X, cir.Y + diameter),
                    new PointF(cir.X - diameter, cir.Y)
                };
            }

            RegularPolygon poly = entity as RegularPolygon;
            if (poly != null)
            {
                return GetRegularPolygonKeyPoints(poly);
            }

            // Shapes that only have a size get one key point, the corner Location + Size, before
            // rotation. Types not matched above and without ISize give null, not an empty array.
            PointF[] res = null;
            var s = entity as ISize;
            if (s != null)
            {
                res = new[] {entity.Location + s.Size};
            }

            if (res != null)
            {
                // Rotation about Location runs only for the ISize corner point; the branches above
                // return their own points unrotated here.
                float angle = GetAngle(entity);
                if (angle != 0f)
                {
                    for (int i = 0; i < res.Length; i++)
                    {
                        res[i] = Geometry.RotatePoint(res[i], entity.Location, angle);
                    }
                }
            }

            return res;
        }

        /// <summary>
        /// Изменение координат точек
        /// </summary>
        /// <param name="draftEdit">Реальная проекция "мировых координат"</param>
        /// <param name="points">Изменяемые точки</param>
        public static void PointsToView(DraftEdit draftEdit, PointF[] points)
        {
            for (int i = 0; i < points.Length; i++)
            {
                points[i] = draftEdit.PointToView(points[i]);
            }
        }

        /// <summary>
        /// Изменение координат точек
        /// </summary>
        /// <param name="draftEdit">Реальная проекция "мировых координат"</param>
        /// <param name="points">Изменяемые точки</param>
        public static void PointsToDraft(DraftEdit draftEdit, PointF[] points)
        {
            for (int i = 0; i < points.Length; i++)
            {
                points[i] = draftEdit.PointToDraft(points[i]);
            }
        }

        /// <summary>
        /// Получение ключевых точек объекта type PointsEntity
        /// </summary>
        /// <param name="entity"> PointsEntity </param>
        /// <returns>Возвращает массив ключевых точек объекта type PointsEntity</returns>
        private static PointF[] GetPointsEntityKeyPoints(PointsEntity entity)
        {
            // Index 0 is left out, since it is Location and is handled apart from the key points.
            // An entity with Count 0 makes the length -1 and throws.
            var res = new PointF[entity.Count - 1];
            for (int i = 0; i < res.Length; i++)
            {
                res[i] = entity[i + 1];
            }

            return res;
        }

        /// <summary>
        /// Получение ключевых точек объекта type Pline
        /// </summary>
        /// <param name="pline"> Pline </param>
        /// <returns>Возвращает массив ключевых точек объекта type Pline</returns>
        private static PointF[] GetPlineKeyPoints(Pline pline)
        {
            var res = new System.Collections.Generic.List<PointF>();
            res.AddRange(GetPointsEntityKeyPoints(pline));

            float x, y, Radius, StartAngle, CentralAngle;
            foreach (PlineSegment segment in pline.GetSegments())
            {
                if (segment.Bulge != 0f)
                {
                    // The ref outputs are reset before each call so values from the previous
                    // segment never leak in.
                    CentralAngle = StartAngle = Radius = y = x = 0f;
                    Pline.BulgeToArc(segment.Point1, segment.Point2, segment.Bulge,
                        ref StartAngle, ref CentralAngle, ref Radius, ref x, ref y);
                    // A zero radius means the arc was degenerate, and no midpoint is added for it.
                    if (Radius > 0)
                    {
                        // The arc midpoint is Point1 turned by half the central angle about the
                        // centre. The negative sign matches the screen Y-down angle direction that
                        // BulgeToArc uses.
                        res.Add(Geometry.RotatePoint(segment.Point1, new PointF(x, y),
                            -CentralAngle / 2));
                    }
                }
            }

            return res.ToArray();
        }

        /// <summary>
        /// Получение ключевых точек объекта type RegularPolygon
        /// </summary>
        /// <param name="polygon"> RegularPolygon </param>
        /// <returns>Возвращает массив ключевых точек объекта type RegularPolygon</returns>
        private static PointF[] GetRegularPolygonKeyPoints(RegularPolygon polygon)
        {
            // For example, a hexagon gives a step of 60 degrees. A VertexCount of 0 throws on
            // res[0] below.
            var step = 360f/polygon.VertexCount;
            var res = new PointF[polygon.VertexCount];
            // The first vertex sits straight above the centre (Y down), then the polygon's own
            // angle is applied. The rest follow clockwise by -step.
            var p = new PointF(polygon.Location.X, polygon.Location.Y - polygon.Radius);
            if (polygon.Angle != 0f)
            {
                p = Geometry.RotatePoint(p, polygon.Location, polygon.Angle);
            }

            res[0] = p;
            for (int i = 1; i < polygon.VertexCount; i++)
            {
                p = Geometry.RotatePoint(p, polygon.Location, -step);
                res[i] = p;
            }

            return res;
        }

        /// <summary>
        /// Получение угла объекта
        /// </summary>
        /// <param name="entity"> Entity</param>
        /// <returns>Возвращает угол, на который нужно повернуть объект</returns>
        public static float GetAngle(Entity entity)
        {
            AngleEntity ae = entity as AngleEntity;
            // Entities that are not AngleEntity count as unrotated, angle 0.
            return ((float) ((ae == null) ? 0 : ae.Angle));
        }

        /// <summary>
        /// Преобразование выравнивание текста в целочисленное значение
        /// </summary>
        /// <param name="alignment">Выравнивание</param>
        /// <returns>Возвращает целочисленное значение</returns>
        public static int AlignmentToInt(ContentAlignment alignment)
        {
            // The codes are one-based: TopLeft is 1 and BottomRight is 9. The order of _alignments
            // fixes these numbers, so reordering it changes saved values.
            for (int i = 0; i < _alignments.Length; i++)
            {
                if (_alignments[i] == alignment)
                {
                    return i + 1;
                }
            }

            throw new ArgumentException();
        }

        /// <summary>
        /// Преоброзование целочисленного значения в выравнивание текста
        /// </summary>
        /// <param name="i">Пеобразуемое целочисленное значение</param>
        /// <returns>Возвращает выравнивание</returns>
        public static ContentAlignment IntToAlignment(int i)
        {
            // Only 1..9 are valid; 0 or 10 throw IndexOutOfRangeException.
            return _alignments[i - 1];
        }

        private static ContentAlignment[] _alignments = new[]
        {
            ContentAlignment.TopLeft, ContentAlignment.TopCenter, ContentAlignment.TopRight,
            ContentAlignment.MiddleLeft, ContentAlignment.MiddleCenter, ContentAlignment.MiddleRight,
            ContentAlignment.BottomLeft, ContentAlignment.BottomCenter, ContentAlignment.BottomRight
        };

        /// <summary>
        /// Проверка, лежит ли точка в прямоугольнике, заданном двумя углами
        /// </summary>
        /// <param name="point">Точка</param>
        /// <param name="x1">X координата первой точки</param>
        /// <param name="y1">Y координата первой точки</param>
        /// <param name="x2">X координата второй точки</param>
        /// <param name="y2">Y координата второй точки</param>
        /// <returns>Возвращает true, если заданная точка лежит в прямоугольнике {(x1, y1), (x2, y2)}, иначе false</returns>
        private static bool Belongs(PointF point, float x1, float y1, float x2, float y2)
        {
            // The bounds are inclusive and either corner order is allowed, so vertical and
            // horizontal segments give a zero-width box that still holds points on them.
            return point.X >= Math.Min(x1, x2) && point.X <= Math.Max(x1, x2) &&
                    point.Y >= Math.Min(y1, y2) && point.Y <= Math.Max(y1, y2);
        }

        /// <summary>
        /// Определение сегмента примитива, ближайшего к курсору мыши
        /// </summary>
        /// <param name="point">Позиция курсора мыхи</param>
        /// <param name="entity">Графический примитив</param>
        /// <returns>Возвращает индекс ближайшего сегмента или -1</returns>
        public static int WhichIndex(PointF point, Entity entity)
        {
            var points = new System.Collections.Generic.List<PointF>();

            // The index returned below counts only the points collected here, in GetLines or
            // GetSegments order. Types not listed collect nothing and give -1.
            switch (entity.Type)
            {
                case Entity.ENTITY_LINE:
                case Entity.ENTITY_RECTANGLE:
                case Entity.ENTITY_CURVE:
                    foreach (RectangleF line in entity.GetLines())
                    {
                        // line.Size holds the end point, not a width/height, so it is turned into
                        // a PointF by adding it to the origin.
                        points.Add(_CalcPoint(point, line.Location,
                            new PointF() + line.Size));
                    }

                    break;
                case Entity.ENTITY_NRECT:
                case Entity.ENTITY_POLYGON:
                    foreach (RectangleF line in entity.GetLines())
                    {
                        points.Add(_CalcPoint(point, line.Location,
                            new PointF() + line.Size));
                    }

                    break;
                case Entity.ENTITY_PLINE:
                    float x, y, Radius, StartAngle, CentralAngle;
                    PlineSegment[] segments = ((Pline) entity).GetSegments();
                    foreach (PlineSegment segment in segments)
                    {
                        if (segment.Bulge == 0f)
                        {
                            points.Add(_CalcPoint(point, segment.Point1, segment.Point2));
                        }
                        else
                        {
                            CentralAngle = StartAngle = Radius = y = x = 0f;
                            Pline.BulgeToArc(segment.Point1, segment.Point2, segment.Bulge,
                                ref StartAngle, ref CentralAngle,
                                ref Radius, ref x, ref y);
                            // The arc is passed as its bounding square around the centre. The
                            // angles are negated to match the sign convention ArcNearestPoint
                            // expects.
                            points.Add(Geometry.ArcNearestPoint(point, new PointF(x - Radius, y - Radius),
                                new SizeF(Radius*2, Radius*2), -StartAngle, -CentralAngle, 0f));
                        }
                    }

                    break;
            }

            int index = -1;
            PointF p;
            var temp = Double.MaxValue;

            for (int i = 0; i < points.Count; i++)
            {
                p = points[i];
                // float.MaxValue marks a foot of perpendicular that lies outside its segment. Such
                // a point is skipped but still takes an index, so indices stay matched to
                // segments.
                if (p.X != float.MaxValue)
                {
                    float x = point.X - p.X;
                    float y = point.Y - p.Y;
                    var r = Math.Sqrt(x*x + y*y);
                    // A strict comparison means the first of two equally near segments wins.
                    if (temp > r)
                    {
                        temp = r;
                        index = i;
                    }
                }
            }

            return index;
        }

        /// <summary>
        /// Вычисление основания перпендикуляра из точки на отрезок
        /// </summary>
        /// <param name="point">Позиция курсора мыхи</param>
        /// <param name="point1">Начало отрезка</param>
        /// <param name="point2">Конец отрезка</param>
        /// <returns>Возвращает координаты вычисленной точки; X равен float.MaxValue, если точка вне отрезка</returns>
        private static PointF _CalcPoint(PointF point, PointF point1, PointF point2)
        {
            PointF p3 = Geometry.Perpendicular(point, point1.X, point1.Y, point2.X, point2.Y);
            // A foot of perpendicular lying past either end of the segment is marked with X =
            // float.MaxValue so that WhichIndex ignores it.
            if (!Belongs(p3, point1.X, point1.Y, point2.X, point2.Y))
                p3.X = float.MaxValue;

            return p3;
        }

        /// <summary>
        /// Определение, какую из 2 конечных точек линии мы выбрали
        /// </summary>
        /// <param name="draftEdit">Окно для реальной проекции "мировых координат"</param>
        /// <param name="point">Позиция курсора мыхи</param>
        /// <param name="entity">Графический примитив</param>
        /// <returns>Возвращает 0 - первая точка 1-я, 1- вторая точка, -1 - не выбрана точка</returns>
        public static int EntityEndClick(DraftEdit draftEdit, PointF point, Entity entity)
        {
            switch (entity.Type)
            {
                case Entity.ENTITY_LINE:
                case Entity.ENTITY_BEZIER:
                case Entity.ENTITY_CURVE:
                case Entity.ENTITY_PLINE:
                    // Closed lines have no free ends, so neither end can be picked.
                    if (IsClosedEntity(entity)) return -1;
                    if (draftEdit.IsNearlyEqual(entity.Location, point))
                    {
                        return 0;
                    }

                    var pe = entity as PointsEntity;
                    // The cast assumes every type in this case is a PointsEntity. Otherwise pe is
                    // null and this throws.
                    if (draftEdit.IsNearlyEqual(pe[pe.Count - 1], point))
                    {
                        return 1;
                    }

                    break;
                case Entity.ENTITY_ARC:
                    // Start and end come back packed into a RectangleF: the start in X/Y, the end
                    // in Width/Height.
                    RectangleF result = GetArcEnds((Arc) entity);
                    if (draftEdit.IsNearlyEqual(new PointF(result.X, result.Y), point))
                    {
                        return 0;
                    }

                    if (draftEdit.IsNearlyEqual(new PointF(result.Width, result.Height), point))
                    {
                        return 1;
                    }
                    break;
            }
            return -1;
             
        }

        /// <summary>
        /// Проверка, является ли полилиния замкнутой 
        /// </summary>
        /// <param name="entity">Графический примитив</param>
        public static bool IsClosedEntity(Entity entity)
        {
            switch (entity.Type)
            {
                case Entity.ENTITY_LINE:
                case Entity.ENTITY_CURVE:
                case Entity.ENTITY_PLINE:
                    // The cast assumes lines, curves and polylines all derive from Line.
                    return ((Line) entity).Closed;
                case Entity.ENTITY_RECTANGLE:
                case Entity.ENTITY_POLYGON:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Определение, находится ли курсор на точке или нет
        /// </summary>
        /// <param name="point">Позиция курсора мыхи</param>
        /// <param name="x">X координата точки</param>
        /// <param name="y">Y координата точки</param>
        /// <returns>Возвращает true, если курсор над точкой, иначе false</returns>
        public static bool IsOverPoint(PointF point, float x, float y)
        {
            // The hit box is 6x6 around the point, in whatever units the caller passes.
            // RectangleF.Contains excludes the right and bottom edges.
            var rect = new RectangleF(x - 3, y - 3, 6, 6);
            return rect.Contains(point);
        }

        /// <summary>
        /// Получение координат концов объекта type Arc 
        /// </summary>
        /// <param name="arc"> Arc </param>
        /// <returns>Возвращает начало дуги в Location и конец дуги в Width и Height</returns>
        private static RectangleF GetArcEnds(Arc arc)
        {
            // The float.MaxValue in X is overwritten at once by the Location assignment.
            var result = new RectangleF(float.MaxValue, 0, 0, 0);
            result.Location = Geometry.CalcEllipsePoint(
                arc.X, arc.Y,
                arc.Width, arc.Height,
                arc.Angle,
                arc.StartAngle);

            var p = Geometry.CalcEllipsePoint(
                arc.X, arc.Y, arc.Width, arc.Height, arc.Angle,
                arc.StartAngle + arc.CentralAngle);
            result.Width = p.X;
            result.Height = p.Y;

            return result;
        }
    }
}

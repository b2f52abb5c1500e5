using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;

using weldeMex.drasaVo;


namespace weldeMex.drasaVoEditor
{
    /// <summary>
    /// The command for trimming.
    /// </summary>
    /// <remarks>Команда обрезки.</remarks>
    public class TrimCommand : EditCommand
    {
        #region Fields

        // Trimmed pieces. When trimming step by step the elements of lists are cut switched.
        private List<Entity> _source;	// Edited elements. Редактируемые элементы
        /// <summary>
        /// Each index i in _source, _object and _part2 describes one cut. Undo and redo swap the
        /// stored snapshot with the live state, so the same three lists serve both directions.
        /// </summary>
        private List<Entity> _object;	// Editing elements. Редактирующие элементы
        private List<Entity> _part2;	// Parts removed from editing elements. Части удалённые из редактирующих элементов

        // Support for undo / redo steps.
        private List<Entity> _undoSource;
        private List<Entity> _undoObject;
        private List<Entity> _undoPart2;

        #endregion


        #region Constructors

        public TrimCommand(DraftEdit draftEdit) : base(draftEdit, Command.ID_TRIM) { }

        #endregion


        #region Methods

        public override Command Clone()
        {
            // The copy starts with no recorded steps; only the editor reference is carried over.
            return new TrimCommand(DraftEdit);
        }

        // Creating input props.
        protected override void CreateInputs()
        {
            base.CreateInputs();

            // A single point input. Each valid click performs one cut, and the command keeps
            // asking for points until Escape.
            InputStep step = new InputStep("Щелкните на отрезке, который нужно обрезать (Esc - завершить команду):", new PropertyPoint(), "");
            // CheckPoint always rejects the value, so the input step never completes and the user
            // can keep clicking to trim.
            step.CheckValue += new CheckValueEventHandler(CheckPoint);
            Inputs.Add(step);
        }
        // Key is releasing.
        public override void KeyDown(KeyEventArgs e, string text)
        {
            // Escape ends the command. If at least one cut was made, the result is committed and
            // any undone steps are discarded. With no cuts, the command is rolled back.
            if (e.KeyCode == Keys.Escape)
            {
                if (_source != null && _source.Count > 0)
                {
                    RemoveUndo();
                    Commit();
                    e.Handled = true;
                }
                else
                    Rollback();
            }
        }


        /// <summary>
        /// Check of the clicking for the intersecting line.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        /// <remarks>Проверка щелчка на пересекаемом отрезке.</remarks>
        private void CheckPoint(object sender, CheckValueEventArgs e)
        {
            // Rejecting the value keeps the command on the same input step. Trimming happens as a
            // side effect, not by accepting the point.
            e.OK = false;

            PointF point = (PointF)e.Value;
            // Hit testing works in view coordinates, while the trim routines take the drawing
            // point.
            PointF viewPoint = DraftEdit.PointToView(point);

            Entity entity = DraftEdit.GetEntityOutlineAt(viewPoint);
            if (entity != null)
            {
                TryTrim(entity, point);
            }
        }
        /// <summary>
        /// Get key points.
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        /// <remarks>Получить ключевые точки.</remarks>
        private PointF[] GetKeyPoints(Entity entity)
        {
            // Each rectangle holds one segment: Location is its start point, and Width and Height
            // are its end point, not a size.
            RectangleF[] rects = entity.GetLines();
            Line line = entity as Line;
            // An open Line gets one more key point, the end of its last segment. A closed Line's
            // last segment ends back at the first point, so nothing is added.
            int extraLength = line == null || line.Closed ? 0 : 1;
            PointF[] points = new PointF[rects.Length + extraLength];

            for (int i = 0; i < rects.Length; i++)
                points[i] = rects[i].Location;
            
            if (extraLength==1)
            {
                RectangleF r = rects[rects.Length - 1];
                points[points.Length - 1] = new PointF(r.Width, r.Height);
            }

            return points;
        }
        /// <summary>
        /// Try cut off the piece of relating to entity, that is nearest to the point.
        /// </summary>
        /// <param name="entity"></param>
        /// <param name="point"></param>
        /// <remarks>Попытаться обрезать часть связанную с элементом, ближайшую к точке.</remarks>
        private void TryTrim(Entity entity, PointF point)
        {
            // The editor is only refreshed when a cut was actually made. Unsupported entity types
            // fall through and leave ok false.
            bool ok = false;

            switch (entity.Type)
            {
                case Entity.ENTITY_ARC:
                    ok = TrimArc((Arc)entity, point);
                    break;

                case Entity.ENTITY_ELLIPSE:
                case Entity.ENTITY_CIRCLE:
                    ok = TrimEllipseOrCircle(entity, point);
                    break;

                case Entity.ENTITY_LINE:
                case Entity.ENTITY_POLYGON:
                case Entity.ENTITY_RECTANGLE:
                case Entity.ENTITY_NRECT:
                    ok = TrimLines(entity, point);
                    break;

                case Entity.ENTITY_PLINE:
                    ok = TrimPline((Pline)entity, point);
                    break;
            }

            if (ok)
            {
                DraftEdit.NeedsRefresh = true;
                DraftEdit.Control.Invalidate();
            }
        }

        /// <summary>
        /// Trim the arc.
        /// </summary>
        /// <param name="arc"></param>
        /// <param name="point"></param>
        /// <returns></returns>
        /// <remarks>Обрезать дугу.</remarks>
        private bool TrimArc(Arc arc, PointF point)
        {
            // The point of trimming doesn't affect a sequence that the remained parts get.
            // Точка обрезки не влияет на последовательность в которой получаются оставшиейся части.
            float d1 = float.MaxValue;
            // float.MaxValue means "no crossing found on this side". Every later test compares
            // against it.
            float d2 = float.MaxValue;
            float ca1, ca2, sa2;
            ca1 = ca2 = sa2 = float.MaxValue;

            // d1 and d2 receive ellipse angles of the nearest crossing on each side of the click,
            // or stay float.MaxValue.
            GetNearestArcIntersectionPoints(point, arc, ref d1, ref d2);
            if (d1 != float.MaxValue || d2 != float.MaxValue)
            {
                // The clone is the snapshot for undo. The arc itself is edited in place and stays
                // the first remaining piece.
                Arc source = (Arc)arc.Clone();
                Arc part2 = arc;

                // Crossings on both sides mean the middle piece is removed. Two arcs remain, so a
                // copy is inserted after the original to become the second piece.
                if (d1 != float.MaxValue && d2 != float.MaxValue)
                {
                    // Removing middle piece.
                    // Удаление средней части.
                    part2 = (Arc)arc.Clone();
                    AddPart2(arc, part2, false);
                }

                // Calc start angle and central angle.
                // Рассчитать начальный и центральный углы.
                CalcSA(d1, d2, arc.StartAngle, arc.CentralAngle, ref ca1, ref sa2, ref ca2);

                // Correct the old arc.
                // Откорректировать старую дугу.
                if (d1 != float.MaxValue)
                    arc.CentralAngle = -ca1;
                
                
                // With only d2 found, part2 is the arc itself, so the start is moved forward and
                // the first piece disappears.
                if (d2 != float.MaxValue)
                {
                    // Correct the new arc.
                    // Откорректировать новую дугу.
                    part2.CentralAngle = -ca2;
                    part2.StartAngle = -sa2;
                }

                // part2 is recorded only when it is a separate entity. Null tells undo and redo
                // that there is nothing extra to remove or reinsert.
                RememberStep(source, arc, part2 == arc ? null : part2);

                return true;
            }

            return false;
        }
        /// <summary>
        /// Trim the circle or ellipse.
        /// </summary>
        /// <param name="entity"></param>
        /// <param name="point"></param>
        /// <returns></returns>
        /// <remarks>Обрезать круг или эллипс.</remarks>
        private bool TrimEllipseOrCircle(Entity entity, PointF point)
        {
            RectangleF rect;
            // A circle is turned into its bounding square, so one ellipse path serves both shapes.
            rect = new RectangleF();

            // Receive a data.
            // Получить данные.
            float angle = 0;
            Circle circle = entity as Circle;

            if (circle != null)
            {
                rect.X = circle.X - circle.Radius;
                rect.Y = circle.Y - circle.Radius;
                rect.Width = rect.Height = circle.Radius * 2;
            }
            else
            {
                Ellipse ellipse = entity as Ellipse;
                rect.Location = ellipse.Location;
                rect.Size = ellipse.Size;
                angle = ellipse.Angle;
            }

            // We'll find every point of crossing.
            // Отыскать все точки пересечения.
            PointF[] points = GetEllipseIntersectionPoints(rect.Location, rect.Size, angle);

            // A closed curve needs at least two crossings to have a piece between them. With zero
            // or one crossing, nothing is cut.
            if (points.Length > 1)
            {
                float clickAngle = Geometry.CalcEllipseAngle(point, rect, angle);
                float a1 = float.MaxValue; // Rotation angle on the right. Angle to the right.
                float a2 = float.MaxValue; // Rotation angle on the left. Angle to the left.
                foreach (PointF point2 in points)
                {
                    float pointAngle = Geometry.CalcEllipseAngle(point2, rect, angle);
                    // da is folded into (-180, 180]. For example, a crossing at 350 with a click
                    // at 10 gives -20, not 340.
                    float da = Geometry.NormalizeAngle(pointAngle - clickAngle);
                    if (da > 180)
                        da -= 360;

                    // a1 keeps the nearest crossing behind the click and a2 the nearest ahead.
                    // Each point is also tried wrapped the other way round, so crossings all on
                    // one side still fill both a1 and a2.
                    if (da < 0)
                    {
                        if (Math.Abs(da) < Math.Abs(a1)) a1 = da;
                        if (Math.Abs(360 + da) < Math.Abs(a2)) a2 = 360 + da;
                    }
                    else
                    {
                        if (Math.Abs(da) < Math.Abs(a2)) a2 = da;
                        if (Math.Abs(da - 360) < Math.Abs(a1)) a1 = da - 360;
                    }
                }

                // Worked example: crossings at 30 and 100 with a click at 60 give a1 = -30 and a2
                // = 40. Then ca = 360 - 70 = 290 and sa = 30, so the kept arc is the 290 degrees
                // outside the clicked gap.
                float ca = 360 - (Math.Abs(a1) + Math.Abs(a2));
                float sa = clickAngle + a1;
                if (a1 > 0) ca = -ca;

                Arc part2 = new Arc { Location = rect.Location, Size = rect.Size, StartAngle = sa, CentralAngle = -ca, Angle = angle };
                // The closed shape is replaced by the arc at the same layer position. The original
                // circle or ellipse becomes the undo snapshot.
                AddPart2(entity, part2, true);
                RememberStep(entity, part2, null);

                return true;
            }

            return false;
        }
        /// <summary>
        /// Trim the line, rectangle, polyline or solid.
        /// </summary>
        /// <param name="entity"></param>
        /// <param name="point"></param>
        /// <remarks>Обрезать линию, прямоугольник, полилинию или смесь.</remarks>
        private bool TrimLines(Entity entity, PointF point)
        {
            int index1 = -1;

            // We find an index for the array of rectangles bounded polyline.

            // Отыскать индекс для массива прямоугольников ограничивающих полилинию.
            int index2 = GetClickVertexIndex(entity, point);

            if (index2 != -1)
                index1 = index2 - 1;
            else
            {
                // When no vertex was hit, both searches start in the segment under the click. If
                // no segment is found either, index1 stays -1 and the backward search returns
                // nothing.
                int whichIndex = Helper.WhichIndex(point, entity);
                if (whichIndex != -1)
                    index1 = index2 = whichIndex;
            }

            PointF newPoint1 = GetNearestCrossPoint(point, entity, true, ref index1);

            // The forward search needs a valid start index. Without a hit segment it starts from
            // the first one.
            if (index2 == -1)
                index2 = 0;

            PointF newPoint2 = GetNearestCrossPoint(point, entity, false, ref index2);

            if (newPoint1.X != float.MaxValue || newPoint2.X != float.MaxValue)
            {
                // What must be returned.
                // Что надо вернуть.
                Entity source = entity;
                Line line;

                // Convert the rectangle and solid to a line.
                // Преобрзовать прямоугольник и смесь в линию.
                switch (entity.Type)
                {
                    case Entity.ENTITY_RECTANGLE:
                    case Entity.ENTITY_NRECT:
                    case Entity.ENTITY_POLYGON:
                        // Everything is destroyed while all points converting in polyline.
                        // Всё разрушается т.к. все точки преобразуются в полилинию.
                        RectangleF[] rects = entity.GetLines();
                        line = new Line();
                        line.Foreground = entity.Foreground;
                        line.Background = entity.Background;
                        line.Smooth = entity.Smooth;
                        line.Location = rects[0].Location;
                        
                        for (int i = 0; i < rects.Length; i++)
                            line.AddVertex(new PointF(rects[i].Width, rects[i].Height));

                        // The new Line takes the original's place in its layer, keeping draw
                        // order.
                        AddPart2(entity, line, true);
                        entity = line;
                        break;

                    case Entity.ENTITY_LINE:
                        source = entity.Clone();
                        var l = entity as Line;
                        // A closed Line is opened by appending its first point as the last vertex.
                        // This keeps the closing segment, so vertex indices match the segments
                        // searched above.
                        if (l.Closed)
                        {
                            l.Closed = false;
                            l.AddVertex(l.Location);
                        }

                        break;
                }

                line = entity as Line;
                Line part2 = null;

                // Crossings on both sides remove the middle: line keeps the head and the clone
                // part2 keeps the tail.
                if (newPoint1.X != float.MaxValue && newPoint2.X != float.MaxValue)
                {
                    // Removing middle piece.
                    // Удаление средней части.
                    
                    part2 = (Line)line.Clone();
                    AddPart2(entity, part2, false);
                }

                // Remove extra points and so on - it's moved the point of crossing.
                // Отрезать лишние точки и далее - перемещаем точку пересечения.
                if (newPoint1.X != float.MaxValue)
                {
                    // Vertices 0..index1 are kept. Index1 is the segment holding the backward
                    // crossing, and the crossing becomes the new end point.
                    for (int i = line.Count - 1; i > index1; i--)
                    {
                        line.RemoveAt(i);
                    }

                    line.AddVertex(newPoint1);
                }

                if (newPoint2.X != float.MaxValue)
                {
                    // With only a forward crossing, the line itself loses its head.
                    if (part2 == null) part2 = line;
                    // Always removing vertex 1 deletes vertices 1..index2. Moving Location then
                    // replaces vertex 0, so the piece starts at the crossing inside segment
                    // index2.
                    for (int i = 1; i <= index2; i++)
                        part2.RemoveAt(1);

                    part2.Location = newPoint2;
                }

                // If the line part became zero-length - remove the line.
                // Если остался отрезок нулевой длины - удалить отрезок.
                RemoveIfZeroLength(line);
                if (part2 != line && part2 != null)
                    RemoveIfZeroLength(part2);

                RememberStep(source, line, part2 == line ? null : part2);

                return true;
            }

            return false;
        }
        /// <summary>
        /// Trim the polyline.
        /// </summary>
        /// <param name="pline"></param>
        /// <param name="point"></param>
        /// <returns></returns>
        /// <remarks>Обрезать полилинию.</remarks>
        private bool TrimPline(Pline pline, PointF point)
        {
            int d1 = -1;

            // Saving points of crossing.
            // Сохранить точки пересечения.
            int d2 = GetClickVertexIndex(pline, point);
            // Same vertex and segment search as TrimLines, using segment indices of the Pline.
            if (d2 != -1)
                d1 = d2 - 1;
            else
            {
                int whichIndex = Helper.WhichIndex(point, pline);
                if (whichIndex != -1)
                    d1 = d2 = whichIndex;
            }

            // The start angles are only set when the crossing lies on a bulged segment. They are
            // the ellipse angles of the crossing point.
            float startAngle1 = float.MaxValue, startAngle2 = float.MaxValue;
            PointF newPoint1 = GetPlineSegmentCrossPoint(point, pline, true, ref d1, ref startAngle1);
            if (d2 == -1)
                d2 = 0;

            PointF newPoint2 = GetPlineSegmentCrossPoint(point, pline, false, ref d2, ref startAngle2);

            if (newPoint1.X != float.MaxValue || newPoint2.X != float.MaxValue)
            {
                Entity source = pline.Clone();
                // segments is taken before the closing segment is added and before vertices are
                // removed. The bulge tests below read the original segment data.
                PlineSegment[] segments = pline.GetSegments();
                PlineSegment segment;


                // Опустить замыкание если есть.
                if (pline.Closed)
                {
                    pline.Closed = false;
                    segment = segments[segments.Length - 1];
                    pline.AddSegment(pline.Location, segment.StartWidth, segment.EndWidth, segment.Bulge);
                }

                Pline part2 = pline;

                if (newPoint1.X != float.MaxValue && newPoint2.X != float.MaxValue)
                {
                    part2 = (Pline)pline.Clone();
                    AddPart2(pline, part2, false);
                }
                if (newPoint1.X != float.MaxValue)
                {
                    // Отрезать всё за новой конечной точкой.
                    for (int i = pline.Count - 1; i > d1 + 1; i--)
                    {
                        pline.RemoveVertexAt(i);
                    }

                    // Отрезать часть сегмента.
                    if (segments[d1].Bulge != 0)
                    {
                        using (Arc arc = SegmentToArc(segments[d1]))
                        {
                            pline.SegmentBulges[d1] =
                                Pline.ArcToBulge(arc.StartAngle - startAngle1);
                        }
                    }

                    pline[d1 + 1] = newPoint1;
                }

                if (newPoint2.X != float.MaxValue)
                {
                    // Removing the first d2 vertices makes segment d2 the new segment 0. Its start
                    // is then moved to the crossing.
                    for (int i = 0; i < d2; i++)
                    {
                        part2.RemoveVertexAt(0);
                    }
                    
                    // The remaining sweep of the shortened first arc runs from the crossing angle
                    // to the old arc end, which sets the new bulge.
                    if (segments[d2].Bulge != 0)
                    {
                        using (Arc arc = SegmentToArc(segments[d2]))
                        {
                            part2.SegmentBulges[0] =
                                Pline.ArcToBulge(-arc.CentralAngle + (startAngle2 - arc.StartAngle));
                        }
                    }

                    part2[0] = newPoint2;
                }

                RememberStep(source, pline, part2 == pline ? null : part2);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Get all points of ellipse crossing.
        /// </summary>
        /// <param name="location"></param>
        /// <param name="size"></param>
        /// <param name="angle"></param>
        /// <returns></returns>
        /// <remarks>Отыскать все точки пересечения с эллипсом.</remarks>
        private PointF[] GetEllipseIntersectionPoints(PointF location, SizeF size, float angle)
        {
            // Crossings are collected against every entity the command lists, with no filtering by
            // side or range. Callers pick the ones they need.
            List<PointF> points = new List<PointF>();

            foreach (Entity entity in Entities)
            {
                PointF[] entityPoints = Geometry.GetEllipseIntersections(location.X, location.Y, size.Width, size.Height, angle, entity);

                if (entityPoints.Length > 0)
                    points.AddRange(entityPoints);
            }

            return points.ToArray();
        }
        /// <summary>
        /// Get all points of line crossing.
        /// </summary>
        /// <param name="point1"></param>
        /// <param name="point2"></param>
        /// <returns></returns>
        /// <remarks>Отыскать все точки пересечения с прямой.</remarks>
        private PointF[] GetLineIntersectionPoints(PointF point1, PointF point2)
        {
            List<PointF> points = new List<PointF>();

            foreach (Entity entity in Entities)
            {
                PointF[] entityPoints = Geometry.GetLineIntersection(point1, point2, entity, true);

                if (entityPoints.Length > 0)
                    points.AddRange(entityPoints);
            }

            return points.ToArray();
        }
        /// <summary>
        /// Get the point angle relatively the ellipse center between start and end points. It may be inside arc range or may be not.
        /// </summary>
        /// <param name="clickPoint"></param>
        /// <param name="arc"></param>
        /// <returns></returns>
        /// <remarks>Отыскать угол точки относительно центра эллипса между начальной и конечной точками. Он может попадать в диапаон дуги или нет.</remarks>
        private float GetClickAngle(PointF clickPoint, Arc arc)
        {
            // This writes back into the passed arc. Its StartAngle is raised in steps of 360 until
            // it is at least -180.
            while (arc.StartAngle < -180)
                arc.StartAngle += 360;

            PointF p1 = Geometry.CalcEllipsePoint(arc.X, arc.Y, arc.Width, arc.Height, arc.Angle, arc.StartAngle);
            PointF p2 = Geometry.CalcEllipsePoint(arc.X, arc.Y, arc.Width, arc.Height, arc.Angle, arc.StartAngle + arc.CentralAngle);
            PointF vp = DraftEdit.PointToView(clickPoint);

            // A click at either end of the arc returns that end's exact angle. This avoids a
            // slightly different angle from the general calculation.
            if (DraftEdit.IsNearlyEqual(p1, vp))
                return arc.StartAngle;

            if (DraftEdit.IsNearlyEqual(p2, vp))
                return arc.StartAngle + arc.CentralAngle;

            return Geometry.CalcEllipseAngle(clickPoint, arc.X, arc.Y, arc.Width, arc.Height, arc.Angle);
        }
        /// <summary>
        /// Convert the cyclic -180 .. 180 angle to a angle in range 0 .. 360.
        /// </summary>
        /// <param name="angle"></param>
        /// <returns></returns>
        /// <remarks>Привести циклический угол -180 .. 180 к углу в диапазоне 0 .. 360.</remarks>
        private float NormalizeAngle(float angle)
        {
            while (angle > 360) angle -= 360;
            while (angle <= 0) angle += 360;

            return angle;
        }
        /// <summary>
        /// Get crossing points of relating to the straight line or ellipse entity, which are nearest to the passed point.
        /// </summary>
        /// <param name="point"></param>
        /// <param name="arc"></param>
        /// <param name="d1"></param>
        /// <param name="d2"></param>
        /// <remarks>Отыскать ближние точки пересечения для элемента связанного с прямой или эллипсом элемента, ближайшие к переданной точке.</remarks>
        private void GetNearestArcIntersectionPoints(PointF point, Arc arc, ref float d1, ref float d2)
        {
            PointF[] points = GetEllipseIntersectionPoints(arc.Location, arc.Size, arc.Angle);

            // With no crossings, d1 and d2 keep whatever the caller passed in.
            if (points.Length == 0) return;

            float a1 = float.MaxValue;
            float a2 = float.MaxValue;
            float clickAngle = GetClickAngle(point, arc);

            foreach (PointF p in points)
            {
                float angle = Geometry.CalcEllipseAngle(p, arc.X, arc.Y, arc.Width, arc.Height, arc.Angle);
                
                // If point is set into a party of arc - process it.
                // Если попадает в дугу - обработать её.
                if (Geometry.IsBetween(arc.StartAngle, arc.CentralAngle, angle))
                {
                    float a = arc.StartAngle;
                    float ca = arc.StartAngle + arc.CentralAngle;
                    float a0 = clickAngle;
                    float a1_ = angle;
                    // Angles are shifted so the arc starts at 0. This allows comparison without
                    // wrap-around. For example, start 300, crossing 20 becomes 80.
                    ca -= a;
                    a0 -= a;
                    a1_ -= a;
                    a = 0;
                    ca = NormalizeAngle(ca);
                    a0 = NormalizeAngle(a0);
                    a1_ = NormalizeAngle(a1_);
                    // A crossing numerically before the click lies toward the start. A negative
                    // central angle reverses the sweep, so the side is flipped.
                    bool ccw = a0 > a1_;
                    if (arc.CentralAngle < 0)
                        ccw = !ccw;

                    float da = Math.Abs(a0 - a1_);

                    if (ccw)
                    {
                        // Only the smallest angular distance per side is kept, so d1 is the
                        // nearest crossing toward the start and d2 the nearest toward the end.
                        if (da < a1)
                        {
                            a1 = da;
                            d1 = angle;
                        }
                    }
                    else
                    {
                        if (da < a2)
                        {
                            a2 = da;
                            d2 = angle;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Calculate local angles a1, sa2 & ca2.
        /// When trimming arc it divides in two arcs, with calculating angles.
        /// 1. Start angle of 1st arc. All others are same.
        /// 2. Central angle of 1st arc.
        /// 3. Central angle of 2nd arc.
        /// 4. Start angle of 2nd arc. Central remains the same.
        /// </summary>
        /// <param name="d1"></param>
        /// <param name="d2"></param>
        /// <param name="sa"></param>
        /// <param name="ca"></param>
        /// <param name="ca1"></param>
        /// <param name="sa2"></param>
        /// <param name="ca2"></param>
        /// <remarks>Вычислить локальные углы a1, sa2 & ca2. При разделении дуги обрезкой - дуга делится на две дуги, которым нужно рассчитать углы.
        /// 1. Начальный угол первой дуги. Всё остальное считается непосредственно.
        /// 2. Центральный угол первой дуги.
        /// 3. Центральный угол второй дуги.
        /// 4. Начальный угол второй дуги. Центральный остаётся неизменным.</remarks>
        private void CalcSA(float d1, float d2, float sa, float ca, ref float ca1, ref float sa2, ref float ca2)
        {
            // s and e are made continuous along the sweep. For a positive sweep e >= s, and for a
            // negative one s >= e. For example, s = 300 and e = 40 with ca = 100 gives e = 400.
            float s = Geometry.NormalizeAngle(sa);
            float e = Geometry.NormalizeAngle(sa + ca);
            if (ca < 0)
            {
                // Rotate back.
                // Поворот в обратную сторону.
                if (s < e) s += 360;
            }
            else if (s > e) e += 360;
            
            if (d1 != float.MaxValue)
            {
                if (ca >= 0)
                {
                    // Modify point angle into start & end angles.
                    // Привести угол точки к начальному и конечному углам.
                    while (d1 > e)
                        d1 -= 360;

                    while (d1 < s)
                        d1 += 360;
                }
                else
                {
                    // Modify point angle into start & end angles.
                    // Привести угол точки к начальному и конечному углам.
                    while (d1 < e)
                        d1 += 360;

                    while (d1 > s)
                        d1 -= 360;
                }

                // ca1 is s minus the crossing. The caller negates it, so for s = 10 and d1 = 50
                // the arc keeps a 40-degree sweep.
                ca1 = s - d1;
            }

            if (d2 != float.MaxValue)
            {
                if (ca >= 0)
                {
                    // Modify point angle into start & end angles.
                    // Привести угол точки к начальному и конечному углам.
                    while (d2 > e)
                        d2 -= 360;

                    while (d2 < s)
                        d2 += 360;

                    // The kept sweep of the second piece runs from d2 to e. For example, ca = 100,
                    // s = 10, d2 = 80 leaves 30.
                    ca -= d2 - s;
                    ca2 = -ca;

                    // The second piece starts where its remaining sweep ends at e, for example 110
                    // - 30 = 80.
                    s = Geometry.NormalizeAngle(e - ca);
                    sa2 = -s;
                }
                else
                {
                    sa2 = -d2;

                    // For a negative sweep, the second piece runs from d2 on. Its length is taken
                    // relative to the original start and kept at or below 360.
                    float d3 = d2 - sa;
                    ca = d3 - ca;
                    if (ca > 360) ca -= 360;

                    ca2 = ca;
                }
            }
        }
        /// <summary>
        /// Get index of bounding rectangle, oriented to entity center for closest vertex of polyline or pline, that was clicked.
        /// </summary>
        /// <param name="entity"></param>
        /// <param name="point"></param>
        /// <returns></returns>
        /// <remarks>Отыскать индекс ограничивающего прямоугольника, ориентированного по центру элемента, для ближнего узла
        /// полилинии, по которой был произведен щелчок.</remarks>
        private int GetClickVertexIndex(Entity entity, PointF point)
        {
            RectangleF[] rects;

            Pline pline = entity as Pline;
            if (pline != null)
            {
                PlineSegment[] segments = pline.GetSegments();
                rects = new RectangleF[segments.Length];
                for (int i = 0; i < segments.Length; i++)
                {
                    var segment = segments[i];
                    // Pline segments are packed the same way as GetLines: start in Location, end
                    // in Width and Height.
                    rects[i] = new RectangleF(segment.Point1, new SizeF(segment.Point2.X, segment.Point2.Y));
                }
            }
            else
            {
                rects = entity.GetLines();
            }

            int lastIndex = rects.Length - 1;

            // Check for Width, Height!
            if (Helper.IsOverPoint(new PointF(rects[lastIndex].Width, rects[lastIndex].Height), point.X, point.Y))
                return lastIndex + 1;

            // The search goes backwards, so when vertices overlap the highest index wins.
            for (int index = lastIndex; index >= 0; index--)
            {
                if (Helper.IsOverPoint(rects[index].Location, point.X, point.Y))
                    return index;
            }

            return -1;
        }
        /// <summary>
        /// Find the point of crossing, which is nearest to the point, for the piece of entity, oriented to entity center.
        /// </summary>
        /// <param name="point"></param>
        /// <param name="entity"></param>
        /// <param name="directionToBegin"></param>
        /// <param name="segmentIndex"></param>
        /// <returns></returns>
        /// <remarks>Отыскать ближайшую к точке точку пересечения для части элемента, ориентированного относительно центра.</remarks>
        private PointF GetNearestCrossPoint(PointF point, Entity entity, bool directionToBegin, ref int segmentIndex)
        {
            // The X of float.MaxValue marks "not found" for callers.
            PointF newPoint = new PointF(float.MaxValue, 0);
            RectangleF[] rects = entity.GetLines();

            for (int i = segmentIndex; i >= 0 && i < rects.Length; )
            {
                RectangleF rectF = rects[i];
                PointF p1 = rectF.Location;
                PointF p2 = new PointF(rectF.Width, rectF.Height);
                // The first segment is searched from the click. Later segments are searched from
                // their own start or end, so crossings behind the walk direction are never used.
                newPoint = GetLineSegmentCrossPoint(point, p1, p2, directionToBegin);

                if (newPoint.X != float.MaxValue)
                {
                    // Get index!
                    segmentIndex = i;

                    return newPoint;
                }

                if (directionToBegin)
                {
                    // Save it only if we didn't find it.
                    // Сохранить точку только если не нашли её.
                    point = p1;
                    i--;
                }
                else
                {
                    point = p2;
                    i++;
                }
            }

            return newPoint;
        }
        /// <summary>
        /// Get the point of line crossing: line start point at click point, line end point in direction to begin/end of polyline segment.
        /// </summary>
        /// <param name="point"></param>
        /// <param name="point1"></param>
        /// <param name="point2"></param>
        /// <param name="directionToBegin"></param>
        /// <returns></returns>
        /// <remarks>Получить точку пересения прямой: начало прямой - заданная в щелчке точка, конец прямой - в направлени к началу/концу сегмента полилинии.</remarks>
        private PointF GetLineSegmentCrossPoint(PointF point, PointF point1, PointF point2, bool directionToBegin)
        {
            PointF newPoint = new PointF(float.MaxValue, float.MaxValue);
            PointF[] points = GetLineIntersectionPoints(point1, point2);
            // dx and dy point from point2 to point1, so a crossing with the same sign lies toward
            // the segment start.
            float dx = point1.X - point2.X;
            float dy = point1.Y - point2.Y;

            // The axis with the larger extent decides direction and distance. A near-vertical
            // segment compares Y, which avoids dividing by or comparing tiny X values.
            if (Math.Abs(dx) < Math.Abs(dy))
            {
                foreach (PointF p in points)
                {
                    float iy = p.Y - point.Y;
                    // This reads as (same sign) == directionToBegin. Searching toward the start
                    // takes crossings on point1's side, and otherwise the opposite side. The
                    // float.MaxValue start makes the first match always win.
                    if (Math.Sign(dy) == Math.Sign(iy) == directionToBegin &&
                      Math.Abs(newPoint.Y - point.Y) > Math.Abs(iy))
                        newPoint = p;
                }
            }
            else
            {
                foreach (PointF p in points)
                {
                    float ix = p.X - point.X;
                    if (Math.Sign(dx) == Math.Sign(ix) == directionToBegin &&
                      Math.Abs(newPoint.X - point.X) > Math.Abs(ix))
                        newPoint = p;
                }
            }

            return newPoint;
        }
        /// <summary>
        /// Get a segment point of polyline, which is crossing with line from point to nearest available point.
        /// </summary>
        /// <param name="point"></param>
        /// <param name="pline"></param>
        /// <param name="directionToBegin"></param>
        /// <param name="segmentIndex"></param>
        /// <param name="crossAngle"></param>
        /// <returns></returns>
        /// <remarks>Получить точку сегмента полилинии, пересекающегося с прямой от нашей точки до ближайешй точки в наличии.</remarks>
        private PointF GetPlineSegmentCrossPoint(PointF point, Pline pline, bool directionToBegin, ref int segmentIndex, ref float crossAngle)
        {
            PointF newPoint = new PointF(float.MaxValue, 0);
            PlineSegment[] segments = pline.GetSegments();
            // The reference point starts at the click and moves to each walked vertex, as in
            // GetNearestCrossPoint.
            PointF newPoint1 = point;

            for (int i = segmentIndex; i >= 0 && i < segments.Length; )
            {
                PlineSegment segment = segments[i];
                if (segment.Bulge == 0)
                {
                    newPoint = GetLineSegmentCrossPoint(newPoint1, segment.Point1, segment.Point2, directionToBegin);
                    if (newPoint.X != float.MaxValue)
                    {
                        segmentIndex = i;
                        break;
                    }
                }
                else
                {
                    // Bulged segments are searched as arcs, and the angle is returned through
                    // crossAngle for the later bulge update. The temporary arc is disposed after
                    // use.
                    using (Arc arc = SegmentToArc(segment))
                    {
                        crossAngle = GetSegmentCrossAngle(newPoint1, arc, directionToBegin);

                        if (crossAngle != float.MaxValue)
                        {
                            segmentIndex = i;
                            newPoint = Geometry.CalcEllipsePoint(arc.X, arc.Y, arc.Width, arc.Height, arc.Angle, crossAngle);

                            break;
                        }
                    }
                }

                if (directionToBegin)
                {
                    newPoint1 = segment.Point1;
                    i--;
                }
                else
                {
                    newPoint1 = segment.Point2;
                    i++;
                }
            }

            return newPoint;
        }
        /// <summary>
        /// Convert polyline segment to arc.
        /// </summary>
        /// <param name="segment"></param>
        /// <returns></returns>
        /// <remarks>Преобразовать сегмент полилинии в дугу.</remarks>
        private Arc SegmentToArc(PlineSegment segment)
        {
            float startAngle = 0;
            float centralAngle = 0;
            float radius = 0;
            float x = 0;
            float y = 0;
            // BulgeToArc returns a centre and radius. The arc is built as the bounding square of
            // that circle.
            Pline.BulgeToArc(segment.Point1, segment.Point2, segment.Bulge,
              ref startAngle, ref centralAngle, ref radius, ref x, ref y);

            return new Arc
            {
                X = x - radius,
                Y = y - radius,
                Width = radius * 2,
                Height = radius * 2,
                StartAngle = -startAngle,
                CentralAngle = -centralAngle
            };
        }
        /// <summary>
        /// Get an angle of point cross for polyline arc which is nearest to the entered point.
        /// </summary>
        /// <param name="point"></param>
        /// <param name="arc"></param>
        /// <param name="directionToBegin"></param>
        /// <returns></returns>
        /// <remarks>Получить угол точки пересечения для дуги полилинии, ближайшей к заданной точке.</remarks>
        private float GetSegmentCrossAngle(PointF point, Arc arc, bool directionToBegin)
        {
            float point1Angle = float.MaxValue;
            float point2Angle = float.MaxValue;
            GetNearestArcIntersectionPoints(point, arc, ref point1Angle, ref point2Angle);

            // point1Angle is the crossing toward the arc start and point2Angle the one toward its
            // end.
            return directionToBegin ? point1Angle : point2Angle;
        }
        /// <summary>
        /// Check: if the figure is too short - remove she.
        /// </summary>
        /// <param name="entity"></param>
        /// <remarks>Проверить: если фигура слишком короткая - удаляем фигуру.</remarks>
        private void RemoveIfZeroLength(Entity entity)
        {
            switch (entity.Type)
            {
                case Entity.ENTITY_LINE:
                case Entity.ENTITY_PLINE:
                    Line line = entity as Line;
                    // Only a two-point line with both points equal counts as zero length. Longer
                    // lines are never removed here.
                    if (line.Count == 2 && line.Location == line[1])
                    {
                        int objIndex;
                        foreach (Layer layer in DraftEdit.Draft.Layers)
                        {
                            objIndex = layer.IndexOf(line);
                            if (objIndex != -1)
                            {
                                layer.RemoveAt(objIndex);
                                break;
                            }
                        }
                    }
                    
                    break;
            }
        }
        /// <summary>
        /// Add second entity fragment for partial deleted entity.
        /// </summary>
        /// <param name="source"></param>
        /// <param name="part2"></param>
        /// <param name="replace"></param>
        /// <remarks>Добавить второй элемент фрагмента для частично удалённого элемента.</remarks>
        private void AddPart2(Entity source, Entity part2, bool replace)
        {
            int objIndex;
            foreach (Layer layer in DraftEdit.Draft.Layers)
            {
                objIndex = layer.IndexOf(source);
                if (objIndex != -1)
                {
                    // part2 is inserted right after source, so the two pieces stay next to each
                    // other in draw order. Undo of rect steps depends on this.
                    layer.Insert(objIndex + 1, part2);
                    
                    // Removal comes after insertion, so objIndex still points to source and part2
                    // slides into its place.
                    if (replace)
                        layer.RemoveAt(objIndex);

                    break;
                }
            }
        }
        /// <summary>
        /// Remember reset steps.
        /// </summary>
        /// <param name="source"></param>
        /// <param name="object"></param>
        /// <param name="part2"></param>
        /// <remarks>Запоминание шагов сброса.</remarks>
        private void RememberStep(Entity source, Entity @object, Entity part2)
        {
            // The three lists are created together and always grow together, keeping one index per
            // step.
            if (_source == null)
            {
                _source = new List<Entity>();
                _object = new List<Entity>();
                _part2 = new List<Entity>();
            }

            _source.Add(source);
            _object.Add(@object);
            _part2.Add(part2);
        }
        /// <summary>
        /// Remove Undo steps for steps list.
        /// </summary>
        /// <remarks>Очистка шагов отката сброса шагов списка.</remarks>
        private void RemoveUndo()
        {
            _undoSource = null;
            _undoObject = null;
            _undoPart2 = null;
        }

        protected override void OnUndo()
        {
            // Full undo goes newest to oldest, since later cuts may act on pieces made by earlier
            // ones.
            int i = _source.Count;
            while (--i >= 0)
                _UndoStep(i, _source[i], _object[i], _part2[i]);
        }
        protected override void OnRedo()
        {

            // Full redo replays oldest to newest for the same reason.
            int i = -1;
            while (++i < _source.Count)
                _RedoStep(i, _source[i], _object[i], _part2[i]);
        }
        public override void UndoStep()
        {
            int i = _source.Count - 1;
            if (i >= 0)
            {
                if (_undoSource == null)
                {
                    _undoSource = new List<Entity>();
                    _undoObject = new List<Entity>();
                    _undoPart2 = new List<Entity>();
                }

                // Undo!
                _UndoStep(i, _source[i], _object[i], _part2[i]);

                // Move the step to undo list.
                // Переместить шаг в список сброса.
                _undoSource.Add(_source[i]);
                _undoObject.Add(_object[i]);
                _undoPart2.Add(_part2[i]);

                // Remove the step from main list.
                // Удалить шаг из основного списка.
                _source.RemoveAt(i);
                _object.RemoveAt(i);
                _part2.RemoveAt(i);

                DraftEdit.NeedsRefresh = true;
                DraftEdit.Control.Invalidate();
            }
        }
        public override void RedoStep()
        {
            if (_undoSource != null && _undoSource.Count > 0)
            {
                // The most recently undone step is redone first.
                int i = _undoSource.Count - 1;
                Entity source = _undoSource[i];
                Entity @object = _undoObject[i];
                Entity part2 = _undoPart2[i];

                _undoSource.RemoveAt(i);
                _undoObject.RemoveAt(i);
                _undoPart2.RemoveAt(i);

                _source.Add(source);
                _object.Add(@object);
                _part2.Add(part2);

                // Index could be changed!
                // В связи с удалением шагов индекс мог измениться.
                i = _source.Count - 1;

                // Redo!
                _RedoStep(i, source, @object, part2);

                DraftEdit.NeedsRefresh = true;
                DraftEdit.Control.Invalidate();
            }
        }

        private void _UndoStep(int i, Entity source, Entity @object, Entity part2)
        {
            switch(source.Type)
            {
                case Entity.ENTITY_ARC:
                    UndoArcStep(i, source, @object, part2);
                    break;
                case Entity.ENTITY_CIRCLE:
                case Entity.ENTITY_ELLIPSE:
                    UndoCircleStep(i, source, @object, part2);
                    break;
                case Entity.ENTITY_RECTANGLE:
                case Entity.ENTITY_NRECT:
                case Entity.ENTITY_POLYGON:
                    UndoRectStep(i, source, @object, part2);
                    break;
                case Entity.ENTITY_LINE:
                    UndoLineStep(i, source, @object, part2);
                    break;
                case Entity.ENTITY_PLINE:
                    UndoPlineStep(i, source, @object, part2);
                    break;
            }
        }
        private void _RedoStep(int i, Entity source, Entity @object, Entity part2)
        {
            switch (source.Type)
            {
                case Entity.ENTITY_ARC:
                    RedoArcStep(i, source, @object, part2);
                    break;
                case Entity.ENTITY_CIRCLE:
                case Entity.ENTITY_ELLIPSE:
                    RedoCircleStep(i, source, @object, part2);
                    break;
                case Entity.ENTITY_RECTANGLE:
                case Entity.ENTITY_NRECT:
                case Entity.ENTITY_POLYGON:
                    RedoRectStep(i, source, @object, part2);
                    break;
                case Entity.ENTITY_LINE:
                    RedoLineStep(i, source, @object, part2);
                    break;
                case Entity.ENTITY_PLINE:
                    RedoPlineStep(i, source, @object, part2);
                    break;
            }
        }
        private void UndoArcStep(int i, Entity source, Entity @object, Entity part2)
        {
            // The current cut state is stored in place of the snapshot, so a later redo can bring
            // it back. The live arc object is reused, so other steps that reference it stay valid.
            _source[i] = @object.Clone();
            Arc arcObj = @object as Arc;
            Arc arcSrc = source as Arc;

            arcObj.Location = arcSrc.Location;
            arcObj.Size = arcSrc.Size;
            arcObj.StartAngle = arcSrc.StartAngle;
            arcObj.CentralAngle = arcSrc.CentralAngle;

            if (part2 != null)
            {
                int objIndex;
                foreach (Layer layer in DraftEdit.Draft.Layers)
                {
                    objIndex = layer.IndexOf(part2);
                    if (objIndex != -1)
                    {
                        layer.RemoveAt(objIndex);
                        break;
                    }
                }
            }
        }
        private void UndoCircleStep(int i, Entity source, Entity @object, Entity part2)
        {
            int objIndex;
            foreach (Layer layer in DraftEdit.Draft.Layers)
            {
                // The circle or ellipse was replaced by an arc. Undo puts the original back at the
                // arc's layer position.
                objIndex = layer.IndexOf(@object);
                if (objIndex != -1)
                {
                    layer.RemoveAt(objIndex);
                    layer.Insert(objIndex, source);
                    break;
                }
            }
        }
        private void UndoLineStep(int i, Entity source, Entity @object, Entity part2)
        {
            // Vertices are copied into the existing object rather than swapping entities, so layer
            // membership and references from other steps are kept.
            _source[i] = @object.Clone();
            Line lineObj = @object as Line;
            Line lineSrc = source as Line;

            lineObj.Clear();
            lineObj.Location = lineSrc.Location;
            for (int j = 1; j < lineSrc.Count; j++)
                lineObj.AddVertex(lineSrc[j]);
            // The snapshot was taken before the closed line was opened, so undo restores the
            // Closed flag too.
            lineObj.Closed = lineSrc.Closed;

            if (part2 != null)
            {
                int objIndex;
                foreach (Layer layer in DraftEdit.Draft.Layers)
                {
                    objIndex = layer.IndexOf(part2);
                    if (objIndex != -1)
                    {
                        layer.RemoveAt(objIndex);
                        break;
                    }
                }
            }
        }
        private void UndoRectStep(int i, Entity source, Entity @object, Entity part2)
        {
            int objIndex;
            foreach (Layer layer in DraftEdit.Draft.Layers)
            {
                objIndex = layer.IndexOf(@object);
                if (objIndex != -1)
                {
                    layer.RemoveAt(objIndex);
                    // Remove 2nd half of broken up rect.
                    // Удалить вторую половину разрушенного прямоугольника.
                    if (part2 != null) layer.RemoveAt(objIndex);
                    layer.Insert(objIndex, source);

                    break;
                }
            }
        }
        private void UndoPlineStep(int i, Entity source, Entity @object, Entity part2)
        {
            _source[i] = @object.Clone();
            Pline plineObj = @object as Pline;
            Pline plineSrc = source as Pline;

            plineObj.Clear();

            plineObj.Location = plineSrc.Location;
            for (int j = 1; j < plineSrc.Count; j++)
                plineObj.AddVertex(plineSrc[j]);
            plineObj.Closed = plineSrc.Closed;

            // Bulges and widths are copied per segment. This assumes the rebuilt vertex list gives
            // plineObj at least as many segments as the snapshot.
            for (int j = 0; j < plineSrc.SegmentBulges.Count; j++)
            {
                plineObj.SegmentBulges[j] = plineSrc.SegmentBulges[j];
                plineObj.SegmentStartWidths[j] = plineSrc.SegmentStartWidths[j];
                plineObj.SegmentEndWidths[j] = plineSrc.SegmentEndWidths[j];
            }

            if (part2 != null)
            {
                int objIndex;
                foreach (Layer layer in DraftEdit.Draft.Layers)
                {
                    objIndex = layer.IndexOf(part2);
                    if (objIndex != -1)
                    {
                        layer.RemoveAt(objIndex);
                        break;
                    }
                }
            }
        }
        private void RedoArcStep(int i, Entity source, Entity @object, Entity part2)
        {
            // Mirrors UndoArcStep. The swap stores the pre-cut state again so the step can be
            // undone once more.
            _source[i] = @object.Clone();
            Arc arcObj = @object as Arc;
            Arc arcSrc = source as Arc;

            arcObj.Location = arcSrc.Location;
            arcObj.Size = arcSrc.Size;
            arcObj.StartAngle = arcSrc.StartAngle;
            arcObj.CentralAngle = arcSrc.CentralAngle;

            if (part2 != null)
                AddPart2(arcObj, part2, false);
        }
        private void RedoCircleStep(int i, Entity source, Entity @object, Entity part2)
        {
            int objIndex;
            foreach (Layer layer in DraftEdit.Draft.Layers)
            {
                objIndex = layer.IndexOf(source);
                if (objIndex != -1)
                {
                    layer.RemoveAt(objIndex);
                    layer.Insert(objIndex, @object);
                    break;
                }
            }
        }
        private void RedoLineStep(int i, Entity source, Entity @object, Entity part2)
        {
            _source[i] = @object.Clone();
            Line lineObj = @object as Line;
            Line lineSrc = source as Line;

            lineObj.Clear();

            lineObj.Location = lineSrc.Location;
            for (int j = 1; j < lineSrc.Count; j++)
                lineObj.AddVertex(lineSrc[j]);
            // The stored state after a cut is always open, since trimming opens closed lines.
            lineObj.Closed = false;

            if (part2 != null)
                AddPart2(lineObj, part2, false);
        }
        private void RedoRectStep(int i, Entity source, Entity @object, Entity part2)
        {
            int objIndex;
            foreach (Layer layer in DraftEdit.Draft.Layers)
            {
                objIndex = layer.IndexOf(source);
                if (objIndex != -1)
                {
                    // The rebuilt Line returns to the original shape's position, followed by its
                    // second piece when one exists.
                    layer.RemoveAt(objIndex);
                    layer.Insert(objIndex, @object);

                    if (part2 != null)
                        layer.Insert(objIndex + 1, part2);

                    break;
                }
            }
        }
        private void RedoPlineStep(int i, Entity source, Entity @object, Entity part2)
        {
            _source[i] = @object.Clone();
            Pline plineObj = @object as Pline;
            Pline plineSrc = source as Pline;

            // Opened first, so the vertex rebuild does not add a closing segment.
            plineObj.Closed = false;
            plineObj.Clear();
            plineObj.Location = plineSrc.Location;
            for (int j = 1; j < plineSrc.Count; j++)
                plineObj.AddVertex(plineSrc[j]);
            for (int j = 0; j < plineSrc.SegmentBulges.Count; j++)
            {
                plineObj.SegmentBulges[j] = plineSrc.SegmentBulges[j];
                plineObj.SegmentStartWidths[j] = plineSrc.SegmentStartWidths[j];
                plineObj.SegmentEndWidths[j] = plineSrc.SegmentEndWidths[j];
            }

            if (part2 != null)
                AddPart2(plineObj, part2, false);
        }

        #endregion
    }
}

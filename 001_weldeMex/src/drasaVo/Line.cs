/*
 * Holds a polyline as Location plus the remaining vertices in _points, so vertex i above zero
 * lives at _points[i - 1]. Any insert or remove at index 0 must move a point between Location and
 * the list. The ICollection members and the PointsEntity vertex overrides call into each other
 * through virtual methods and end in base calls, so an override of Add or RemoveAt also governs
 * AddVertex and RemoveVertexAt. GetPath and GetLines turn the vertices into a drawable figure and
 * into segments, closing the figure when Closed is set.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;

namespace weldeMex.drasaVo
{
    /// <summary>
    /// Ломаная линия (отрезок - ломаная из двух вершин). Индексы вершин общие: 0 - это Location.
    /// Методы коллекции виртуальные: Pline и Curve ведут через них свои данные.
    /// </summary>
    public class Line : PointsEntity, ICollection<PointF>
    {
        public Line()
            : base(ENTITY_LINE)
        {
        }

        public Line(int kind)
            : base(kind)
        {
        }

        public Line(int kind, PointF[] points, bool closed)
            : base(kind, points)
        {
            Closed = closed;
        }

        public Line(PointF[] points, bool closed)
            : this(ENTITY_LINE, points, closed)
        {
        }

        protected override void Init()
        {
            base.Init();
            Name = "Линия";
        }

        /// <summary>
        /// Замкнута ли линия (последняя вершина соединяется с первой)
        /// </summary>
        public virtual bool Closed { get; set; }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public override void AddVertex(PointF point)
        {
            // Routes through the virtual Add, so a subclass that overrides Add also sees vertices
            // added through AddVertex.
            Add(point);
        }

        public override void RemoveVertexAt(int index)
        {
            // Goes through the virtual RemoveAt. RemoveAt calls base.RemoveVertexAt rather than
            // this override, which stops the two methods from calling each other endlessly.
            RemoveAt(index);
        }

        public virtual void Add(PointF point)
        {
            _points.Add(point);
        }

        /// <summary>
        /// Удаляет все вершины, кроме Location
        /// </summary>
        public virtual void Clear()
        {
            _points.Clear();
        }

        public bool Contains(PointF point)
        {
            // Location is checked separately because _points does not hold vertex 0.
            return Location == point || _points.Contains(point);
        }

        public void CopyTo(PointF[] array, int arrayIndex)
        {
            // Copies the full vertex list that GetPoints returns.
            GetPoints().CopyTo(array, arrayIndex);
        }

        public virtual void Insert(int index, PointF point)
        {
            InsertVertex(index, point);
        }

        public virtual bool Remove(PointF point)
        {
            // Removes only the first vertex equal to point, going through the virtual RemoveAt.
            for (int i = 0; i < Count; i++)
                if (this[i] == point)
                {
                    RemoveAt(i);
                    return true;
                }
            return false;
        }

        public virtual void RemoveAt(int index)
        {
            base.RemoveVertexAt(index);
        }

        /// <summary>
        /// Меняет порядок вершин на обратный; последняя вершина становится Location
        /// </summary>
        public virtual void Reverse()
        {
            // Example: vertices A, B, C become C, B, A, so Location becomes C and _points is
            // refilled with B, A.
            PointF[] points = GetPoints();
            Array.Reverse(points);
            Location = points[0];
            _points.Clear();
            for (int i = 1; i < points.Length; i++)
                _points.Add(points[i]);
        }

        public virtual void AddVertexes(PointF[] points)
        {
            _points.AddRange(points);
        }

        public virtual void InsertVertexes(int index, PointF[] points)
        {
            // An empty array returns here, before points[0] would be read.
            if (points.Length == 0) return;
            // At index 0 the old Location moves into _points and points[0] becomes Location. The
            // remaining points go in front in reverse so they keep their order: Location A with
            // _points [B], inserting X, Y, Z, gives X, Y, Z, A, B. Other indices shift by one
            // because _points starts at vertex 1.
            if (index == 0)
            {
                _points.Insert(0, Location);
                Location = points[0];
                for (int i = points.Length - 1; i > 0; i--)
                    _points.Insert(0, points[i]);
            }
            else
                _points.InsertRange(index - 1, points);
        }

        public virtual void RemoveVertexes(int index, int count)
        {
            // At index 0 the vertex just after the removed range becomes Location, and the first
            // count entries of _points, including that vertex's old slot, are dropped: A, B, C, D
            // with count 2 gives C, D.
            if (index == 0)
            {
                Location = this[count];
                _points.RemoveRange(0, count);
            }
            else
                _points.RemoveRange(index - 1, count);
        }

        public override GraphicsPath GetPath()
        {
            // Меньше двух вершин - линии нет.
            if (Count < 2) return null;
            GraphicsPath path = new GraphicsPath();
            try
            {
                // If AddLines throws, the path is disposed and null is returned, so callers must
                // handle null here as well as in the case of fewer than two vertices.
                path.AddLines(GetPoints());
                if (Closed) path.CloseFigure();
            }
            catch
            {
                path.Dispose();
                path = null;
            }
            return path;
        }

        /// <summary>
        /// Отрезки между соседними вершинами (у замкнутой - и последний к первой). Вторая точка
        /// хранится в Size.
        /// </summary>
        public override RectangleF[] GetLines()
        {
            PointF[] points = GetPoints();
            List<RectangleF> lines = new List<RectangleF>();
            for (int i = 1; i < points.Length; i++)
                lines.Add(new RectangleF(points[i - 1], new SizeF(points[i].X, points[i].Y)));
            // Example: closed A, B, C gives AB, BC and CA. A two-vertex line gets no closing
            // segment, which would only repeat AB backwards.
            if (Closed && points.Length > 2)
                lines.Add(new RectangleF(points[points.Length - 1], new SizeF(points[0].X, points[0].Y)));
            return lines.ToArray();
        }

        public override bool IsEqual(Entity entity)
        {
            bool equal = base.IsEqual(entity);
            if (equal)
            {
                Line line = entity as Line;
                // Base equality is checked first, and then Closed must also match.
                equal = line != null && line.Closed == Closed;
            }
            return equal;
        }

        public override int[] GetProperties()
        {
            // Appends the Closed property to the base property list.
            List<int> list = new List<int>(base.GetProperties());
            list.Add(Property.ID_CLOSED);
            return list.ToArray();
        }

        protected override void WriteProperties(BinaryWriter writer)
        {
            base.WriteProperties(writer);
            // Written after the base data, matching the read order in ReadProperties.
            writer.Write(Closed);
        }

        /// <summary>
        /// Closed читается после вершин: Pline при замыкании добавляет данные сегмента.
        /// </summary>
        protected override void ReadProperties(BinaryReader reader)
        {
            base.ReadProperties(reader);
            Closed = reader.ReadBoolean();
        }
    }
}

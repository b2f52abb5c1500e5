/*
 * Keeps a shape's vertices as Location plus a list of the rest, and presents them as one
 * zero-based sequence in which index 0 is Location and index i is _points[i - 1]. The indexer,
 * Count, GetPoints and enumeration all apply this offset. The insert and remove methods shift
 * Location and the list together, so the sequence stays in order. Transforms, cloning, comparison
 * and file I/O call the base class first and then handle the stored vertices.
 */
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;

namespace weldeMex.drasaVo
{
    /// <summary>
    /// Объект, заданный списком вершин. Вершина 0 - это Location, в _points хранятся вершины 1..n.
    /// </summary>
    public abstract class PointsEntity : Entity, IEnumerable<PointF>
    {
        protected List<PointF> _points = new List<PointF>();

        protected PointsEntity(int type)
            : base(type)
        {
        }

        protected PointsEntity(int type, PointF[] points)
            : base(type)
        {
            // An empty array leaves Location as the base constructor set it and stores no
            // vertices.
            if (points.Length > 0)
            {
                Location = points[0];
                for (int i = 1; i < points.Length; i++)
                    _points.Add(points[i]);
            }
        }

        /// <summary>
        /// Количество вершин вместе с Location
        /// </summary>
        public int Count
        {
            // Never below 1, because Location always counts even when the list is empty.
            get { return _points.Count + 1; }
        }

        public PointF this[int index]
        {
            get { return index == 0 ? Location : _points[index - 1]; }
            set
            {
                if (index == 0) Location = value;
                else _points[index - 1] = value;
            }
        }

        /// <summary>
        /// Все вершины, начиная с Location
        /// </summary>
        public PointF[] GetPoints()
        {
            PointF[] points = new PointF[Count];
            points[0] = Location;
            _points.CopyTo(points, 1);
            return points;
        }

        public virtual void AddVertex(PointF point)
        {
            _points.Add(point);
        }

        /// <summary>
        /// Вставка вершины с общим индексом; при индексе 0 новая вершина становится Location.
        /// </summary>
        public void InsertVertex(int index, PointF point)
        {
            // Example with vertices A, B, C: InsertVertex(0, X) pushes A into the list and gives
            // X, A, B, C. InsertVertex(2, Y) inserts at list index 1 and gives A, B, Y, C.
            if (index == 0)
            {
                _points.Insert(0, Location);
                Location = point;
            }
            else
                _points.Insert(index - 1, point);
        }

        public virtual void RemoveVertexAt(int index)
        {
            // Removing vertex 0 promotes the first stored vertex to Location, so this case needs
            // at least one stored vertex.
            if (index == 0)
            {
                Location = _points[0];
                _points.RemoveAt(0);
            }
            else
                _points.RemoveAt(index - 1);
        }

        public virtual void RemoveLastVertex()
        {
            // Location is never removed here; with only Location left the call does nothing.
            if (_points.Count > 0)
                _points.RemoveAt(_points.Count - 1);
        }

        public IEnumerator<PointF> GetEnumerator()
        {
            // Iterates over the array built by GetPoints, so changing vertices inside a foreach
            // does not disturb the loop.
            foreach (PointF point in GetPoints())
                yield return point;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public override Entity Clone()
        {
            PointsEntity clone = (PointsEntity)base.Clone();
            // The clone gets a list of its own, so editing the clone's vertices leaves this
            // entity's list untouched.
            clone._points = new List<PointF>(_points);
            return clone;
        }

        public override bool IsEqual(Entity entity)
        {
            bool equal = base.IsEqual(entity);
            if (equal)
            {
                PointsEntity pointsEntity = entity as PointsEntity;
                // Stored vertices must match one by one in the same order, so the same outline
                // listed in reverse counts as different.
                equal = pointsEntity != null && pointsEntity._points.Count == _points.Count;
                for (int i = 0; equal && i < _points.Count; i++)
                    equal = pointsEntity._points[i] == _points[i];
            }
            return equal;
        }

        public override void Move(float dx, float dy)
        {
            base.Move(dx, dy);
            for (int i = 0; i < _points.Count; i++)
                _points[i] = new PointF(_points[i].X + dx, _points[i].Y + dy);
        }

        public override void Scale(PointF center, float scale)
        {
            base.Scale(center, scale);
            for (int i = 0; i < _points.Count; i++)
                _points[i] = Geometry.ScalePoint(_points[i], center, scale);
        }

        public override void Rotate(PointF center, float angle)
        {
            base.Rotate(center, angle);
            for (int i = 0; i < _points.Count; i++)
                _points[i] = Geometry.RotatePoint(_points[i], center, angle);
        }

        public override void Mirror(PointF p1, PointF p2, bool doNotMirrorText)
        {
            base.Mirror(p1, p2, doNotMirrorText);
            for (int i = 0; i < _points.Count; i++)
                _points[i] = Geometry.MirrorPoint(_points[i], p1, p2);
        }

        public override int[] GetProperties()
        {
            List<int> list = new List<int>();
            list.Add(Property.ID_ID);
            list.Add(Property.ID_POINTS_COUNT);
            // Adds one ID_POINT per vertex, Location included: three vertices give ID_ID,
            // ID_POINTS_COUNT, ID_POINT, ID_POINT, ID_POINT.
            for (int i = 0; i < Count; i++)
                list.Add(Property.ID_POINT);
            return list.ToArray();
        }

        protected override void WriteProperties(BinaryWriter writer)
        {
            base.WriteProperties(writer);
            // The count written leaves out Location, and ReadProperties reads exactly that many
            // X/Y pairs back.
            writer.Write(_points.Count);
            foreach (PointF point in _points)
            {
                writer.Write(point.X);
                writer.Write(point.Y);
            }
        }

        /// <summary>
        /// Вершины добавляются через AddVertex, так что наследники (Pline) ведут свои списки.
        /// </summary>
        protected override void ReadProperties(BinaryReader reader)
        {
            base.ReadProperties(reader);
            // Clearing first makes a read replace any vertices the entity already had instead of
            // appending to them.
            _points.Clear();
            int count = reader.ReadInt32();
            while (count-- > 0)
                AddVertex(new PointF(reader.ReadSingle(), reader.ReadSingle()));
        }
    }
}

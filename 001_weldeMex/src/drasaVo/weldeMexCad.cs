/*
 * Provides the drawing-model pieces for polyline hit-testing, a binary-serialised dash style, a
 * layer collection and a textured background fill. The layer collection draws its layers in list
 * order and hit-tests them in reverse, so the last layer acts as the topmost one for both drawing
 * and picking. Adding or removing a layer first raises a cancellable pre-event and then a
 * notification event. The texture background writes its texture as an index into the draft's
 * texture list, and PostDraftRead must run after ReadProperties before Texture is set.
 */
using System;
using System.IO;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.Collections.Generic;
using System.Collections;
using System.Windows.Forms;
using System.Xml;			// XmlReader, XmlWriter
using System.Xml.Schema;	// XmlSchemaFacet



namespace weldeMex.drasaVo
{
    /// <summary>
    /// Keeps the geometry used to hit-test a polyline area: the outline paths, a region, and a fill
    /// path, which is used only by IsVisible.
    /// </summary>
    public class PlineAreaInfo : AreaInfo
    {
        public GraphicsPath[] OutlinePathes { get; set; }
        public Region PathRegion { get; set; }
        public GraphicsPath Path { get; set; }

        /// <summary>
        /// Disposes and clears the outline paths and the region after the base state is cleared;
        /// Path is only referenced here and is not disposed or reset.
        /// </summary>
        public override void Clear()
        {
            base.Clear();

            if (OutlinePathes != null)
            {
                foreach (GraphicsPath gp in OutlinePathes)
                    gp.Dispose();
                OutlinePathes = null;
            }

            if (PathRegion != null)
            {
                PathRegion.Dispose();
                PathRegion = null;
            }
        }

        /// <summary>
        /// Stores the three geometry objects and rebuilds AreaPath by appending every outline path
        /// without connecting figures, then takes Bounds from that combined path; outlinePathes
        /// must not be null, or the loop throws.
        /// </summary>
        public void Remember(GraphicsPath path, GraphicsPath[] outlinePathes, Region pathRegion)
        {
            Path = path;
            OutlinePathes = outlinePathes;
            PathRegion = pathRegion;
            AreaPath = new GraphicsPath();
            foreach (GraphicsPath gp in outlinePathes)
                AreaPath.AddPath(gp, false);
            Bounds = AreaPath.GetBounds();
        }

        /// <summary>
        /// Without outline paths the base test is used; otherwise a point counts as on the outline
        /// when it lies on AreaPath's stroke for the given pen, or anywhere inside PathRegion.
        /// </summary>
        public override bool IsAtOutline(PointF point, Pen pen)
        {
            if (OutlinePathes == null)
                return base.IsAtOutline(point, pen);

            return (AreaPath != null && AreaPath.IsOutlineVisible(point, pen))
                   || (PathRegion != null && PathRegion.IsVisible(point));
        }

        /// <summary>
        /// Interior hits use only Path when outline paths are present, so a point inside PathRegion
        /// but outside Path is not visible here.
        /// </summary>
        public override bool IsVisible(PointF point)
        {
            if (OutlinePathes == null)
                return base.IsVisible(point);

            return (Path != null && Path.IsVisible(point));
        }
    }
    /// <summary>
    /// Dash-style property with an optional custom dash pattern.
    /// </summary>
    public class PropertyDashStyle : Property
    {
        public DashStyle Value { get; set; }
        public float[] DashPattern { get; set; }

        public PropertyDashStyle()
            : base(Property.TYPE_DASHSTYLE)
        { Value = DashStyle.Solid; }

        /// <summary>
        /// Binary layout after the base data: the style as int, the pattern length as int, with 0
        /// when there is no pattern, then each float of the pattern.
        /// </summary>
        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);
            writer.Write((int)Value);
            if (DashPattern == null)
                writer.Write(0);
            else
            {
                writer.Write(DashPattern.Length);
                foreach (float f in DashPattern) {
                    float ff = f;
                    writer.Write(ff);
                }
            }
        }

        /// <summary>
        /// Reads exactly the layout written by Write, so the two methods must change together.
        /// </summary>
        public override void ReadProperties(BinaryReader reader)
        {
            base.ReadProperties(reader);
            Value = (DashStyle)reader.ReadInt32();
            int l = reader.ReadInt32();
            // A stored length of 0 becomes null, so an empty array that is written is read back as
            // null; for example, a pattern of {3, 1} is written as 2, 3.0, 1.0 and read back as a
            // two-element array.
            if (l == 0)
                DashPattern = null;
            else if (l < 0)
                throw new InvalidDataException("Invalid dash pattern length.");
            else
            {
                List<float> pattern = new List<float>();
                for (int i = 0; i < l; i++)
                    pattern.Add(reader.ReadSingle());
                DashPattern = pattern.ToArray();
            }
        }

        /// <summary>
        /// The target receives the same array reference, so editing the elements of one pattern
        /// also changes the other.
        /// </summary>
        public override void AssignTo(Property property)
        {
            (property as PropertyDashStyle).Value = Value;
            (property as PropertyDashStyle).DashPattern = DashPattern;
        }

        /// <summary>
        /// Only the dash style is exchanged; both DashPattern values stay where they were.
        /// </summary>
        public override void Swap(Property property)
        {
            DashStyle dashStyle = Value;
            Value = (property as PropertyDashStyle).Value;
            (property as PropertyDashStyle).Value = dashStyle;
        }

        /// <summary>
        /// Equal only when the base properties match, the other object is a PropertyDashStyle with
        /// the same style, and the patterns are both null or have the same length and elements. For
        /// example, {2, 2} against {2, 3} fails at index 1.
        /// </summary>
        public override bool IsEqual(Property property)
        {
            bool result = base.IsEqual(property);
            if (result)
            {
                PropertyDashStyle pds = property as PropertyDashStyle;
                result = pds != null && Value == pds.Value;
                if (result)
                {
                    if (DashPattern == null)
                    {
                        if (pds.DashPattern != null)
                            result = false;
                    }
                    else if (pds.DashPattern == null || pds.DashPattern.Length != DashPattern.Length)
                        result = false;
                    else
                        for (int i = 0; i < DashPattern.Length; i++)
                            if (DashPattern[i] != pds.DashPattern[i])
                                return false;
                }
            }
            return result;
        }
    }
    /// <summary>
    /// Ordered list of layers that raises events around adds and removes and offers rendering,
    /// binary I/O and hit-testing across the layers.
    /// </summary>
    public class Layers : ICollection<Layer>, IDisposable
    {
        #region Fields

        private List<Layer> _layers = new List<Layer>();
        private LayerCancelEventHandler _preLayerAdd;
        private LayerCancelEventHandler _preLayerRemove;
        private LayerEventHandler _layerAdded;
        private LayerEventHandler _layerRemoved;

        #endregion

        #region Events

        public event LayerCancelEventHandler PreLayerAdd { 
            add { _preLayerAdd += value; } 
            remove { _preLayerAdd -= value; } 
        }
        public event LayerCancelEventHandler PreLayerRemove {
            add { _preLayerRemove += value; }
            remove { _preLayerRemove -= value; } 
        }
        public event LayerEventHandler LayerAdded {
            add { _layerAdded += value; }
            remove { _layerAdded -= value; } 
        }
        public event LayerEventHandler LayerRemoved {
            add { _layerRemoved += value; }
            remove { _layerRemoved -= value; } 
        }
        #endregion

        #region Properties

        public object Tag { get; set; }
        public int Count { get { return _layers.Count; } }
        public bool IsReadOnly { get { return false; } }

        #endregion

        #region Methods

        /// <summary>
        /// A PreLayerAdd handler can set Cancel to skip the add; LayerAdded fires only after the
        /// layer is actually in the list.
        /// </summary>
        public void Add(Layer item)
        {
            if (_preLayerAdd != null)
            {
                LayerCancelEventArgs e = new LayerCancelEventArgs(item);
                _preLayerAdd(this, e);
                if (e.Cancel)
                    return;
            }
            _layers.Add(item);
            if (_layerAdded != null)
                _layerAdded(this, new LayerEventArgs(item));
        }

        /// <summary>
        /// Removes from the last index down through RemoveAt, so each removal goes through Remove
        /// and its events, and a layer whose removal is cancelled stays in the list.
        /// </summary>
        public void Clear()
        {
            for (int i = _layers.Count - 1; i >= 0; i--)
                RemoveAt(i);
        }

        public bool Contains(Layer item)
        {
            return _layers.Contains(item);
        }

        public void CopyTo(Layer[] array, int arrayIndex)
        {
            _layers.CopyTo(array, arrayIndex);
        }

        /// <summary>
        /// A cancelled removal returns false before the list is touched; otherwise LayerRemoved is
        /// raised whether or not the layer was found, and the return value tells which.
        /// </summary>
        public bool Remove(Layer item)
        {
            if (_preLayerRemove != null)
            {
                LayerCancelEventArgs e = new LayerCancelEventArgs(item);
                _preLayerRemove(this, e);
                if (e.Cancel)
                    return false;
            }
            bool result = _layers.Remove(item);
            if (_layerRemoved != null)
                _layerRemoved(this, new LayerEventArgs(item));
            return result;
        }

        public IEnumerator<Layer> GetEnumerator()
        {
            foreach (Layer item in _layers)
                yield return item;
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Disposes each layer but leaves the layers in the list.
        /// </summary>
        public virtual void Dispose()
        {
            foreach (Layer layer in this)
                layer.Dispose();
        }

        public Layer this[int index]
        {
            get { return _layers[index]; }
            set { _layers[index] = value; }
        }

        /// <summary>
        /// Returns the first layer, in list order, whose name matches exactly, or null when there
        /// is none.
        /// </summary>
        public Layer Find(string name)
        {
            foreach (Layer layer in this)
                if (layer.Name == name)
                    return layer;
            return null;
        }

        /// <summary>
        /// Same cancel and notify sequence as Add, but places the layer at the given index.
        /// </summary>
        public void Insert(int index, Layer layer)
        {
            if (_preLayerAdd != null)
            {
                LayerCancelEventArgs e = new LayerCancelEventArgs(layer);
                _preLayerAdd(this, e);
                if (e.Cancel)
                    return;
            }
            _layers.Insert(index, layer);
            if (_layerAdded != null)
                _layerAdded(this, new LayerEventArgs(layer));
        }

        /// <summary>
        /// Goes through Remove, so the removal can be cancelled by a handler.
        /// </summary>
        public void RemoveAt(int index)
        {
            Remove(this[index]);
        }

        public int IndexOf(Layer layer)
        {
            return _layers.IndexOf(layer);
        }

        /// <summary>
        /// Lazily yields the entities of each layer in order, from the first layer to the last.
        /// </summary>
        public IEnumerable<Entity> GetEntities()
        {
            foreach (Layer layer in _layers)
                foreach (Entity entity in layer)
                    yield return entity;
        }

        /// <summary>
        /// Deep-copies each layer by adding it straight to the inner list, so no events fire, and
        /// no handlers or Tag are carried over to the copy.
        /// </summary>
        public Layers Clone()
        {
            Layers result = new Layers();
            foreach (Layer layer in _layers)
                result._layers.Add(layer.Clone());
            return result;
        }

        /// <summary>
        /// Writes the layer count followed by the data of each layer, in list order.
        /// </summary>
        public virtual void Write(BinaryWriter writer)
        {
            writer.Write(Count);
            foreach (Layer layer in this)
                layer.Write(writer);
        }

        /// <summary>
        /// Reads the count first, then disposes and removes the current layers, then creates the
        /// new ones.
        /// </summary>
        public virtual void Read(BinaryReader reader)
        {
            int count = reader.ReadInt32();
            foreach (Layer layer in this)
                layer.Dispose();
            Clear();
            while (count-- > 0)
            {
                Layer layer = new Layer();
                // The layer is added before its data is read, so LayerAdded handlers see an empty
                // layer.
                Add(layer);
                layer.Read(reader);
            }
        }
        /// <summary>
        /// Clips to the given region or, if there is none, to a region computed from the rectangle
        /// and angle, then draws through a matrix built from location, angle, scale and offset.
        /// </summary>
        public void Render(Graphics graphics, RectangleF rectangle, Region region, float angle, float scale, PointF offset)
        {
            // The previous clip is restored in the finally block, so the caller's Graphics state
            // is kept even when drawing throws.
            Region oldClip = graphics.Clip;
            try
            {
                // Graphics.Clip stores a copy of the region, so the region computed here is not
                // kept by the Graphics object and is disposed here.
                Region ownRegion = region == null ? Geometry.CalcRegion(rectangle, angle) : null;
                graphics.Clip = region ?? ownRegion;
                using (Matrix matrix = Geometry.CalcMatrix(rectangle.Location, angle, scale, offset))
                {
                    Render(graphics, matrix);
                    if (ownRegion != null)
                        ownRegion.Dispose();
                }
            }
            finally
            {
                graphics.Clip = oldClip;
            }
        }

        /// <summary>
        /// Skips hidden layers; later layers are drawn over earlier ones.
        /// </summary>
        internal void Render(Graphics graphics, Matrix matrix)
        {
            foreach (Layer layer in this)
                if (layer.Visible)
                    layer.Render(graphics, matrix);
        }

        /// <summary>
        /// Searches from the last layer to the first, so the topmost selectable and visible layer
        /// that reports an entity wins.
        /// </summary>
        public Entity GetEntityOutlineAt(PointF point, Pen pen)
        {
            for (int i = Count - 1; i >= 0; i--)
            {
                Layer layer = this[i];
                if (layer.Selectable && layer.Visible)
                {
                    Entity entity = layer.GetEntityOutlineAt(point, pen);
                    if (entity != null)
                        return entity;
                }
            }
            return null;
        }

        /// <summary>
        /// Same top-down search as GetEntityOutlineAt, but tests interiors through each layer's
        /// GetEntityAt.
        /// </summary>
        public Entity GetEntityAt(PointF point)
        {
            for (int i = Count - 1; i >= 0; i--)
            {
                Layer layer = this[i];
                if (layer.Selectable && layer.Visible)
                {
                    Entity entity = layer.GetEntityAt(point);
                    if (entity != null)
                        return entity;
                }
            }
            return null;
        }

        /// <summary>
        /// Tests each entity from last to first within each layer from last to first, checking the
        /// outline with the pen before the interior, so the topmost entity hit in either way is
        /// returned.
        /// </summary>
        public Entity EntityAt(PointF point, Pen pen)
        {
            for (int n = Count - 1; n >= 0; n--)
            {
                Layer layer = this[n];
                if (layer.Selectable && layer.Visible)
                    for (int i = layer.Count - 1; i >= 0; i--)
                    {
                        Entity entity = layer[i];
                        if (entity.IsAtOutline(point, pen))
                            return entity;
                        if (entity.IsVisible(point))
                            return entity;
                    }
            }

            return null;
        }

        /// <summary>
        /// Exchanges the two layers directly, so no add or remove events are raised.
        /// </summary>
        public void Swap(int i, int j)
        {
            Layer layer = _layers[i];
            _layers[i] = _layers[j];
            _layers[j] = layer;
        }

        public Layer[] ToArray()
        {
            Layer[] result = new Layer[Count];
            CopyTo(result, 0);
            return result;
        }

        public Layer[] GetVisibleLayers()
        {
            List<Layer> result = new List<Layer>();
            foreach (Layer layer in this)
                if (layer.Visible)
                    result.Add(layer);
            return result.ToArray();
        }

        #endregion
    }
    public class LayerEventArgs : EventArgs
    {
        #region Fields

        public Layer Layer;

        #endregion

        #region Constructors

        public LayerEventArgs(Layer layer)
        { Layer = layer; }

        #endregion
    }
    /// <summary>
    /// Handlers set Cancel to true to stop the pending add or remove.
    /// </summary>
    public class LayerCancelEventArgs : LayerEventArgs
    {
        #region Fields

        public bool Cancel;

        #endregion

        #region Constructors

        public LayerCancelEventArgs(Layer layer) : base(layer) { Cancel = false; }

        #endregion
    }
    public delegate void LayerEventHandler(object sender, LayerEventArgs e);
    public delegate void LayerCancelEventHandler(object sender, LayerCancelEventArgs e);
    /// <summary>
    /// Background that fills an entity's path with a tiled or wrapped bitmap texture.
    /// </summary>
    public class TextureBackground : Background
    {
        /// <summary>
        /// Texture position within Textures, with -1 meaning no texture; it is set by
        /// ReadProperties and WriteProperties and used by PostDraftRead.
        /// </summary>
        private int _textureIndex;
        /// <summary>
        /// Holds the negated angle; the Angle property negates again, so callers get back the value
        /// they set.
        /// </summary>
        private float _angle;

        protected internal override int ID { get { return BACKGROUND_TEXTURE; } }

        #region Properties

        public Texture Texture { get; set; }
        public float TextureScale { get; set; }
        public float Angle { get { return -_angle; } set { _angle = -value; } }
        public WrapMode Wrap { get; set; }
        public Textures Textures { get; set; }

        #endregion

        #region Constructors

        public TextureBackground()
        {
            TextureScale = 1;
            Wrap = WrapMode.Tile;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Equal only when scale, angle, wrap mode and texture all match; a texture without a
        /// bitmap makes the result false, even when the background is compared with itself.
        /// </summary>
        public override bool IsEqual(Background background)
        {
            TextureBackground tb = background as TextureBackground;
            if (tb == null
                || TextureScale != tb.TextureScale
                || Angle != tb.Angle
                || Wrap != tb.Wrap)
                return false;
            if (Texture == null)
            {
                if (tb.Texture != null)
                    return false;
            }
            else
            {
                if (tb.Texture == null || Texture.Bitmap == null)
                    return false;
                if (!Texture.Equals(tb.Texture))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Builds the brush transform in append order: texture scale, then the first element of the
        /// view matrix, then rotation by -Angle, then translation to the entity location mapped
        /// through the matrix, so the texture stays anchored to the entity. For example, a
        /// TextureScale of 2 and a matrix element of 0.5 draw the bitmap at its natural size.
        /// </summary>
        public override void Render(Graphics graphics, Entity entity, GraphicsPath path, System.Drawing.Drawing2D.Matrix matrix)
        {
            if (Texture == null || Texture.Bitmap == null)
                return;
            using (TextureBrush brush = new TextureBrush(Texture.Bitmap, Wrap))
            {
                brush.ScaleTransform(TextureScale, TextureScale, MatrixOrder.Append);
                // Only the first matrix element is applied, used as a uniform scale for both axes.
                if (matrix != null)
                    brush.ScaleTransform(matrix.Elements[0], matrix.Elements[0], MatrixOrder.Append);
                brush.RotateTransform(-Angle, MatrixOrder.Append);
                // The entity location is transformed with the matrix so that the texture origin
                // follows the entity on screen.
                PointF point = entity.Location;
                if (matrix != null)
                {
                    PointF[] points = new PointF[] { point };
                    matrix.TransformPoints(points);
                    point = points[0];
                }
                brush.TranslateTransform(point.X, point.Y, MatrixOrder.Append);
                graphics.FillPath(brush, path);
            }
        }

        /// <summary>
        /// Resolves the index stored by ReadProperties against the draft's texture list; an index
        /// of -1 gives no texture.
        /// </summary>
        public override void PostDraftRead(Draft draft)
        {
            Textures = draft.Textures;
            if (_textureIndex == -1)
                Texture = null;
            else
                Texture = Textures[_textureIndex];
        }

        /// <summary>
        /// Writes the texture index, or -1 when there is none, then the wrap mode, angle and scale,
        /// in the order that ReadProperties expects; the index is also kept in _textureIndex.
        /// </summary>
        protected override void WriteProperties(BinaryWriter writer)
        {
            if (Texture == null)
                writer.Write(-1);
            else
            {
                _textureIndex = Textures.IndexOf(Texture);
                writer.Write(_textureIndex);
            }
            writer.Write((int)Wrap);
            writer.Write(Angle);
            writer.Write(TextureScale);
        }

        /// <summary>
        /// Stores only the texture index here; Texture stays unresolved until PostDraftRead runs.
        /// </summary>
        protected override void ReadProperties(BinaryReader reader)
        {
            _textureIndex = reader.ReadInt32();
            Wrap = (WrapMode)reader.ReadInt32();
            Angle = reader.ReadSingle();
            TextureScale = reader.ReadSingle();
        }
        /// <summary>
        /// Lists the IDs of the four properties this background exposes: image, wrap, scale and
        /// angle.
        /// </summary>
        public override int[] GetProperties()
        {
            return new int[] { Property.ID_BACKGROUND_TEXTURE_IMAGE, Property.ID_BACKGROUND_TEXTURE_WRAP, Property.ID_BACKGROUND_TEXTURE_SCALE, Property.ID_BACKGROUND_TEXTURE_ANGLE };
        }

        #endregion
    }
}

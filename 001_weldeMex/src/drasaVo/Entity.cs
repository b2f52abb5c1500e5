/*
 * Defines the abstract drawing shape: a location, optional Foreground and Background styles, a
 * smoothing flag and hit-test data kept in an AreaInfo. Subclasses supply the outline through
 * GetPath. Render transforms that path, fills it through the Background, strokes it with the pen
 * from GetPen and has _areaInfo remember the stroked path, so the hit tests answer for the last
 * rendered position. Move, Scale, Rotate and Mirror change Location and pass the same change to
 * both styles. Write stores the type code and a cross-reference id ahead of the properties, and
 * Read uses that code to rebuild the right subclass through Manager.
 */
using System;
using System.IO;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace weldeMex.drasaVo
	{
	public abstract class Entity : IDisposable
		{
		#region Константы

		/// <summary>
		/// Type codes written as the first int of each record and handed back to Manager by Read;
		/// the values are not contiguous (13 is followed by 37).
		/// </summary>
		public const int ENTITY_NONE = 0;
		public const int ENTITY_LINE = 1;
		public const int ENTITY_RECTANGLE = 2;
		public const int ENTITY_ELLIPSE = 3;
		public const int ENTITY_CIRCLE = 4;
		public const int ENTITY_ARC = 5;
		public const int ENTITY_BEZIER = 6;
		public const int ENTITY_CURVE = 7;
		public const int ENTITY_PIE = 8;
		public const int ENTITY_STRING = 9;
		public const int ENTITY_IMAGE = 10;
		public const int ENTITY_NRECT = 11;
		public const int ENTITY_BLOCK = 12;
		public const int ENTITY_POLYGON = 13;
		public const int ENTITY_STRING2 = 37;
		public const int ENTITY_TEXT = 38;
		public const int ENTITY_PLINE = 39;
		public const int ENTITY_PARAMETERIZED_BLOCK = 40;
		public const int ENTITY_RECTANGLE_PARAMETERIZED_BLOCK = 41;
		#endregion

		#region Свойства

		public string ID { get; set; }
		public object Tag { get; set; }
		private bool _visible = true;
		public bool Visible
			{
			set { _visible = value; }
			get { return _visible; }
			}

		private PointF _location;
		public PointF Location
			{
			get			{ return _location; }
			set			{ _location = value; }
			}
		/// <summary>
		/// Writes go to the _location field because PointF is a struct: assigning Location.X would
		/// only change a returned copy, and it does not compile.
		/// </summary>
		public float X
			{
			get			{ return Location.X; }
			set			{ _location.X = value; }
			}
		public float Y
			{
			get			{ return Location.Y; }
			set			{ _location.Y = value; }
			}

		/// <summary>
		/// Setting a new value disposes the previous Foreground, so the entity owns its style and
		/// an old style must not be used after it is replaced.
		/// </summary>
		public Foreground Foreground
			{
			set
				{
				if (_foreground != null)
					_foreground.Dispose();
				_foreground = value;
				}
			get { return _foreground; }
			}
		private Foreground _foreground;
		public Background Background
			{
			set
				{
				if (_background != null)
					_background.Dispose();
				_background = value;
				}
			get { return _background; }
			}
		private Background _background;
		public bool Smooth { get; set; }
		public string Name{get;protected set;}
		#endregion

		#region Поля

		private readonly Pen _defaultPen = new Pen(Color.Black, 0);
		/// <summary>
		/// Zero means no id has been assigned yet; Write then takes the next number from
		/// Draft._internalID, and Read restores the stored one.
		/// </summary>
		internal ulong internalID{get;set;}//для перекрёстных ссылок при записи/чтении
		#endregion

		#region access

		private readonly int _type;
		public int Type { get { return _type; } }
		protected internal AreaInfo _areaInfo = new AreaInfo();

		#endregion

		#region Конструктор

		/// <summary>
		/// Init is called from the base constructor, so an override runs after the subclass's field
		/// initializers but before its constructor body.
		/// </summary>
		protected Entity(int type)
			{
			_type = type;
			Init();
			}
		#endregion

		#region Методы

		public abstract GraphicsPath GetPath();
		protected virtual void Init(){}
		public virtual void Dispose()
			{
			if (Foreground != null) Foreground.Dispose();
			if (Background != null) Background.Dispose();
			if (_areaInfo != null) _areaInfo.Dispose();
			}
		/// <summary>
		/// MemberwiseClone copies every field. The styles are then cloned so that the copy and the
		/// original never dispose each other's. The fresh AreaInfo leaves the clone without
		/// hit-test data until it is rendered.
		/// </summary>
		public virtual Entity Clone()
			{
			var clone = (Entity)this.MemberwiseClone ();
			if (clone._foreground != null) clone._foreground = clone._foreground.Clone();
			if (clone._background != null) clone._background = clone._background.Clone();
			clone._areaInfo = new AreaInfo();
			return clone;
			}

		#region IsEqual

		/// <summary>
		/// Two entities match when ID, Type, Location and Smooth are equal and each style is either
		/// null on both sides or reported equal by the other entity's style; Tag, Visible and Name
		/// are not compared.
		/// </summary>
		public virtual bool IsEqual(Entity entity)
			{
			bool result = false;
			if (entity != null)
				{
				result = entity.ID == ID && entity.Type == Type &&
					entity.Location == Location && entity.Smooth == Smooth;
				if (result)
					{
					if (entity.Foreground == null) result = Foreground == null;
					else result = entity.Foreground.IsEqual(Foreground);
					}
				if (result)
					{
					if (entity.Background == null) result = Background == null;
					else result = entity.Background.IsEqual(Background);
					}
				}
			return result;
			}
		#endregion

		#region Render and check coordinates

		/// <summary>
		/// The background is drawn before the outline so the stroke lies on top. The smoothing mode
		/// is restored afterwards so later drawing on the same Graphics is unaffected.
		/// </summary>
		public virtual void Render(Graphics graphics, Matrix matrix)
			{
			GraphicsPath path = GetPath();
			if (path != null)
				{
				// The path is transformed in place, so the area remembered below is in transformed
				// coordinates and hit-test points must be in the same space.
				if (matrix != null) path.Transform(matrix);
				var oldSmoothingMode = graphics.SmoothingMode;
				graphics.SmoothingMode = Smooth ? SmoothingMode.AntiAlias : SmoothingMode.None;
				if (Background != null)
					Background.Render(graphics, this, path, matrix);

				Pen pen = GetPen(matrix);
				if (pen != null)
					{
					graphics.DrawPath(pen, path);
					// Only a stroked path is remembered; with a null pen the earlier hit-test data
					// stays.
					_areaInfo.Remember(path, pen);
					}

				graphics.SmoothingMode = oldSmoothingMode;
				}
			}

		public virtual bool IsAtOutline(PointF point, Pen pen)
			{
			return _areaInfo.IsAtOutline(point, pen);
			}
		public virtual bool IsVisible(PointF point)
			{
			// Returns false when there is no background or its background lets clicks through.
			return (Background != null && !Background.IsTransparentForMouseClick() && _areaInfo.IsVisible(point));
			}
		public virtual bool IsOverlapped(RectangleF rectangle)
			{
			return _areaInfo.IsOverlapped(rectangle);
			}
		public virtual bool IsCrossed(RectangleF rectangle)
			{
			return _areaInfo.IsCrossed(rectangle);
			}
		#endregion

		public virtual int[] GetProperties()
			{
			return null;
			}

		public virtual void Move(float dx, float dy)
			{
			// Adding a SizeF offsets the point: (10, 5) moved by (2, -1) gives (12, 4). The styles
			// are then moved by the same amount.
			Location += new SizeF(dx, dy);
			if (Foreground != null) Foreground.Move(dx, dy);
			if (Background != null) Background.Move(dx, dy);
			}

		public virtual void Scale(PointF center, float scale)
			{
			Location = Geometry.ScalePoint(Location, center, scale);
			if (Foreground != null) Foreground.Scale(center, scale);
			if (Background != null) Background.Scale(center, scale);
			}

		public virtual void Rotate(PointF center, float angle)
			{
			Location = Geometry.RotatePoint(Location, center, angle);
			if (Foreground != null) Foreground.Rotate(center, angle);
			if (Background != null) Background.Rotate(center, angle);
			}

		public virtual void Mirror(PointF p1, PointF p2, bool doNotMirrorText)
			{
			Location = Geometry.MirrorPoint(Location, p1, p2);
			if (Foreground != null) Foreground.Mirror (p1, p2, doNotMirrorText);
			if (Background != null) Background.Mirror (p1, p2, doNotMirrorText);
			}

		#region Write and Read

		public void Write(BinaryWriter writer)
			{
			writer.Write (_type);
			// The id is assigned once, on the first write, and reused on later writes so
			// references between records stay stable.
			if (internalID == 0) internalID = Draft._internalID++;
			writer.Write (internalID);
			WriteProperties(writer);
			}

		public static Entity Read(BinaryReader reader)
			{
			int type = reader.ReadInt32();
			Entity entity = Manager.Instance.CreateEntity(type);
			entity.internalID = reader.ReadUInt64();
			entity.ReadProperties(reader);
			return entity;
			}

		public virtual void PostDraftRead (Draft draft)
			{
			if (Foreground != null) Foreground.PostDraftRead (draft);
			if (Background != null) Background.PostDraftRead (draft);
			}

		/// <summary>
		/// Layout: ID (empty string for null), X, Y, foreground, background, Smooth, with a missing
		/// style written as int 0. ReadProperties must read the fields in exactly this order.
		/// </summary>
		protected virtual void WriteProperties(BinaryWriter writer)
			{
			writer.Write(ID	?? "");
			writer.Write(Location.X);
			writer.Write(Location.Y);
			if (Foreground == null) writer.Write(0);
			else Foreground.Write(writer);
			if (Background == null) writer.Write(0);
			else Background.Write(writer);
			writer.Write(Smooth);
			}

		protected virtual void ReadProperties(BinaryReader reader)
			{
			ID = reader.ReadString();
			if (ID == "") ID = null;
			Location = new PointF(reader.ReadSingle(), reader.ReadSingle());
			// In each style slot, 0 means no style; any other value is passed as the code to
			// Foreground.Read or Background.Read.
			int type = reader.ReadInt32();
			if (type == 0)
				Foreground = null;
			else
				Foreground = drasaVo.Foreground.Read(type, reader);
			type = reader.ReadInt32();
			if (type == 0)
				Background = null;
			else
				Background = drasaVo.Background.Read(type, reader);
			Smooth = reader.ReadBoolean();
			}
		#endregion

		public virtual RectangleF[] GetLines(){return null;}
		public virtual Arc[] GetArcs(){return null;}
		/// <summary>
		/// Without a Foreground, a single black pen of width 0 is used; GDI+ draws a zero-width pen
		/// one pixel wide at any scale.
		/// </summary>
		internal virtual Pen GetPen(Matrix matrix)
			{
			if (Foreground != null)
				return Foreground.GetPen(matrix);
			return _defaultPen;
			}

        public Layer Layer { get; internal set; }

        public int Index { get; internal set; }

		#endregion
		}
	}

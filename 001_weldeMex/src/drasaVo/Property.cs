/*
 * Defines the base for typed, named entity properties and a static table that holds one prototype
 * per property ID, each with a getter and a setter delegate. Init fills Properties once through
 * CreateEntityProperties, which calls Create for each ID. Create picks a concrete subclass through
 * PropertyClassFactory for TYPE_CLASS or through PropertyFactory otherwise, then attaches the
 * names and delegates. A caller reads an entity field by invoking GetValue, which copies it into
 * the property's Value, and writes it back with SetValue, which copies Value into the entity.
 * Write and Read handle the shared header in the same order, and Read then hands the reader to
 * ReadProperties so a subclass can load its own data.
 */
#region Using directives
using System;
using System.Globalization;
using System.IO;
using System.Drawing;
using System.Drawing.Drawing2D;
#endregion

namespace weldeMex.drasaVo
{
    /// <summary>
    /// Property class
    /// </summary>
    public abstract class Property
    {
        /// <summary>
        /// Type codes. Each concrete subclass passes one of these to the constructor, and Read and
        /// Create use the code to choose the subclass. They are a separate numbering from the ID
        /// codes below, so the same number can mean different things in Type and in ID.
        /// </summary>
        public const int TYPE_NONE = 0;
        public const int TYPE_BOOL = 1;
        public const int TYPE_BYTE = 2;
        public const int TYPE_SBYTE = 3;
        public const int TYPE_UINT16 = 4;
        public const int TYPE_UINT32 = 5;
        public const int TYPE_UINT64 = 6;
        public const int TYPE_INT16 = 7;
        public const int TYPE_INT32 = 8;
        public const int TYPE_INT64 = 9;
        public const int TYPE_DECIMAL = 10;
        public const int TYPE_SINGLE = 11;
        public const int TYPE_DOUBLE = 12;
        public const int TYPE_CHAR = 13;
        public const int TYPE_STRING = 14;
        public const int TYPE_COLOR = 15;
        public const int TYPE_FONT = 16;
        public const int TYPE_FORMAT = 17;
        public const int TYPE_ENUM = 18;
        public const int TYPE_CLASS = 19;
        public const int TYPE_POINT = 20;
        public const int TYPE_ARRAY = 21;
        public const int TYPE_ALIGNMENT = 22;
        public const int TYPE_DASHSTYLE = 23;
        public const int TYPE_HATCHSTYLE = 24;
        public const int TYPE_WRAPMODE = 25;
        public const int TYPE_DATETIME = 26;

        /// <summary>
        /// Property IDs. Besides naming the entity field a property edits, each value is the index
        /// of its prototype in Properties. The array built in CreateEntityProperties must therefore
        /// be at least one longer than the largest ID, which here is 70, giving 71 slots. ID_NONE,
        /// slot 0, gets no prototype and stays null.
        /// </summary>
        public const int ID_NONE = 0;
        public const int ID_ID = 1;
        public const int ID_LOCATION = 2;
        public const int ID_LOCATION_X = 3;
        public const int ID_LOCATION_Y = 4;
        public const int ID_POINT = 5;
        public const int ID_POINT_X = 6;
        public const int ID_POINT_Y = 7;
        public const int ID_POINTS_COUNT = 8;
        public const int ID_CLOSED = 9;
        public const int ID_SIZE = 10;
        public const int ID_WIDTH = 11;
        public const int ID_HEIGHT = 12;
        public const int ID_RECTANGLE_RADIUS = 13;
        public const int ID_CIRCLE_RADIUS = 14;
        public const int ID_START_ANGLE = 15;
        public const int ID_CENTRAL_ANGLE = 16;
        public const int ID_REGULAR_POLYGON_VERTEX_COUNT = 17;
        public const int ID_REGULAR_POLYGON_RADIUS = 18;
        public const int ID_STRING = 19;
        public const int ID_STRING_FONT = 20;
        public const int ID_STRING_FONT_NAME = 21;
        public const int ID_STRING_FONT_SIZE = 22;
        public const int ID_STRING_FONT_STYLE = 23;
        public const int ID_STRING_ALIGNMENT = 24;
        public const int ID_ANGLE = 25;
        public const int ID_BLOCK_SCALE = 26;
        public const int ID_IMAGE_SCALE_X = 27;
        public const int ID_IMAGE_SCALE_Y = 28;
        public const int ID_FOREGROUND = 29;
        public const int ID_FOREGROUND_PEN = 30;
        public const int ID_FOREGROUND_PEN_WIDTH = 31;
        public const int ID_FOREGROUND_PEN_COLOR = 32;
        public const int ID_FOREGROUND_PEN_STYLE = 33;
        public const int ID_FOREGROUND_PEN_PATTERN = 34;
        public const int ID_SMOOTH = 35;
        public const int ID_BACKGROUND = 36;
        public const int ID_BACKGROUND_DEFAULT = 37;
        public const int ID_BACKGROUND_SOLID = 38;
        public const int ID_BACKGROUND_HATCH = 39;
        public const int ID_BACKGROUND_TEXTURE = 40;
        public const int ID_BACKGROUND_GRADIENT = 41;
        public const int ID_BACKGROUND_PATH_GRADIENT = 42;
        public const int ID_BACKGROUND_WINDOW = 43;
        public const int ID_BACKGROUND_SOLID_COLOR = 44;
        public const int ID_BACKGROUND_HATCH_BACKCOLOR = 45;
        public const int ID_BACKGROUND_HATCH_STYLE = 46;
        public const int ID_BACKGROUND_HATCH_FORECOLOR = 47;
        public const int ID_BACKGROUND_TEXTURE_IMAGE = 48;
        public const int ID_BACKGROUND_TEXTURE_WRAP = 49;
        public const int ID_BACKGROUND_TEXTURE_ANGLE = 50;
        public const int ID_BACKGROUND_TEXTURE_SCALE = 51;
        public const int ID_BACKGROUND_GRADIENT_COLOR1 = 52;
        public const int ID_BACKGROUND_GRADIENT_COLOR2 = 53;
        public const int ID_BACKGROUND_GRADIENT_POINT1 = 54;
        public const int ID_BACKGROUND_GRADIENT_POINT2 = 55;
        public const int ID_BACKGROUND_GRADIENT_POINT1X = 56;
        public const int ID_BACKGROUND_GRADIENT_POINT1Y = 57;
        public const int ID_BACKGROUND_GRADIENT_POINT2X = 58;
        public const int ID_BACKGROUND_GRADIENT_POINT2Y = 59;
        public const int ID_BACKGROUND_GRADIENT_FLIP = 60;
        public const int ID_BACKGROUND_PATH_GRADIENT_CENTRAL_COLOR = 61;
        public const int ID_BACKGROUND_PATH_GRADIENT_COLOR_COUNT = 62;
        public const int ID_BACKGROUND_PATH_GRADIENT_COLOR = 63;
        public const int ID_BACKGROUND_PATH_GRADIENT_CENTER = 64;
        public const int ID_BACKGROUND_PATH_GRADIENT_CENTER_X = 65;
        public const int ID_BACKGROUND_PATH_GRADIENT_CENTER_Y = 66;
        public const int ID_PLINE_SEGMENT_BULGE = 67;
        public const int ID_PLINE_SEGMENT_START_WIDTH = 68;
        public const int ID_PLINE_SEGMENT_END_WIDTH = 69;
        public const int ID_PLINE_SEGMENT_RADIUS = 70;

        /// <summary>
        /// Copies the entity's current value into this property's Value. Each delegate casts both
        /// arguments to the concrete kinds it expects, so pairing it with the wrong property
        /// subclass or entity kind throws InvalidCastException.
        /// </summary>
        public Action<Property, Entity> GetValue;
        /// <summary>
        /// Copies this property's Value back into the entity, the reverse of GetValue. Some setters
        /// below ignore Value and only replace an object, such as the background-kind and pen-kind
        /// flags.
        /// </summary>
        public Action<Property, Entity> SetValue;

        /// <summary>
        /// Set once in the constructor and exposed read-only through Type, so a property's type
        /// code cannot change after the subclass is built.
        /// </summary>
        private int _type;

        /// <summary>
        /// Subclasses implement copying a value to another property and exchanging values with it;
        /// the base gives no default.
        /// </summary>
        public abstract void AssignTo(Property property);
        public abstract void Swap(Property property);

        /// <summary>
        /// Static, so a single number format and style setting holds for every property instance in
        /// the process.
        /// </summary>
        public static NumberFormatInfo NumberFormat { get; set; }
        public static NumberStyles NumberStyles { get; set; }
        /// <summary>
        /// Prototype table indexed by ID. It is null until Init runs.
        /// </summary>
        public static Property[] Properties { get; set; }

        /// <summary>
        /// Selects which entity field the property edits. It doubles as the index into Properties
        /// and as the value tested by IsTexture and IsObject.
        /// </summary>
        public int ID { get; set; }
        public String Name { get; set; }
        public String EngName { get; set; }
        /// <summary>
        /// Extra data slot. The delegates for indexed items (points, surround colours and polyline
        /// segments) unbox it as an Int32 index. For those IDs it must hold a boxed int within the
        /// target collection's range, or the unboxing or the indexing fails.
        /// </summary>
        public Object Tag { get; set; }

        /// <summary>
        /// Конструктор класса Property
        /// </summary>
        /// <param name="type"></param>
        protected Property(int type)
        {
            // Starts at ID_NONE (0). Create or Read assigns the real ID afterwards.
            this._type = type;
            this.ID = 0;
        }

        /// <summary>
        /// Must run before Properties is read, because the table stays null until this call.
        /// </summary>
        public static void Init()
        {
            // Builds the table only on the first call. Later calls keep the existing array, so
            // repeated Init calls do not replace prototypes that callers already hold.
            if (Properties == null)
            {
                Properties = CreateEntityProperties();
            }
        }

        /// <summary>
        /// Записать свойство в файл
        /// </summary>
        /// <param name="writer"></param>
        public virtual void Write(BinaryWriter writer)
        {
            // Header layout: an Int32 type code, an Int32 ID, then Name and EngName as
            // length-prefixed strings. Read consumes the same fields in the same order, so
            // changing one side without the other breaks every saved stream.
            writer.Write(_type);
            writer.Write(ID);
            // BinaryWriter.Write(string) throws on null, so a missing name is written as an empty
            // string. After a round trip that name comes back as "" rather than null, and IsEqual
            // then reports a difference from the original, because null == "" is false.
            writer.Write( Name == null ? "" : Name );
            writer.Write( EngName == null ? "" : EngName );
        }

        /// <summary>
        /// Прочитать свойство из файла
        /// </summary>
        /// <param name="reader">binary reader</param>
        /// <returns>Созданное свойство</returns>
        public static Property Read(BinaryReader reader)
        {
            Property property = null;

            // The type code comes first because it decides which subclass to instantiate before
            // any later field can be interpreted.
            Int32 propertyType = reader.ReadInt32();
            if (propertyType == Property.TYPE_CLASS)
            {
                // For TYPE_CLASS the stream carries a second Int32 directly after the type code.
                // PropertyClassFactory receives that value, not TYPE_CLASS, to choose the
                // class-valued subclass.
                Int32 IDType = reader.ReadInt32();
                property = PropertyClassFactory.Instance.Create(IDType);
            }
            else
                property = PropertyFactory.Instance.Create( propertyType );

            // The header fields follow in the order the base Write emits them.
            property.ID = reader.ReadInt32();
            property.Name = reader.ReadString();
            property.EngName = reader.ReadString();

            // The subclass payload is read last, after the header. A subclass that overrides
            // ReadProperties must consume exactly what its Write override appended after the
            // header, or the next property in the stream is misread.
            property.ReadProperties(reader);

            return property;
        }

        /// <summary>
        /// The base has no payload to read. Subclasses that hold a value override this.
        /// </summary>
        public virtual void ReadProperties(BinaryReader reader)
        {
        }

        /// <summary>
        /// Клонировать объект
        /// </summary>
        /// <returns>Клонированный объект</returns>
        public virtual Property Clone()
        {
            // MemberwiseClone makes a shallow copy. The GetValue and SetValue delegates, Tag and
            // any reference-typed field are shared with the original rather than duplicated. A
            // clone of a prototype from Properties therefore still reads and writes the same
            // entity field.
            return (Property)this.MemberwiseClone();
        }

        public virtual Boolean IsEqual(Property property)
        {
            // Compares only the header: ID, type code and both names, with ordinal string
            // equality. Values are not compared at this level, and a null argument yields false.
            return property != null &&
                this.ID == property.ID &&
                this.Type == property.Type &&
                this.Name == property.Name &&
                this.EngName == property.EngName;
        }

        /// <summary>
        /// Разобрать текст редактора свойства
        /// </summary>
        /// <param name="text">текст редактора</param>
        /// <returns>результат разбора</returns>
        public virtual ParseResult Parse( String text )
        {
            // By default any text is rejected. Subclasses that can be edited as text override
            // this.
            return ParseResult.bad;
        }

        /// <summary>
        /// Выдать строковое представление свойства
        /// </summary>
        public virtual String ToString()
        {
            // A base property has no textual form, so it yields an empty string.
            return "";
        }

        /// <summary>
        /// Does nothing by default. Subclasses decide how the text and the FromStringEnum mode map
        /// onto their value.
        /// </summary>
        public virtual void FromString( String @string, FromStringEnum type )
        {
        }

        public int Type
        {
            get { return this._type; }
        }

        /// <summary>
        /// These predicates test only the type code, so each is true for every property created
        /// with that code, whatever its ID. IsFloat matches TYPE_SINGLE and IsLineStyle matches
        /// TYPE_DASHSTYLE.
        /// </summary>
        public Boolean IsFloat()
        {
            return this.Type == Property.TYPE_SINGLE;
        }
        public Boolean IsDouble()
        {
            return this.Type == Property.TYPE_DOUBLE;
        }
        public Boolean IsInt()
        {
            return this.Type == Property.TYPE_INT32;
        }
        public Boolean IsInt64()
        {
            return this.Type == Property.TYPE_INT64;
        }
        public Boolean IsBool()
        {
            return this.Type == Property.TYPE_BOOL;
        }
        public Boolean IsString()
        {
            return this.Type == Property.TYPE_STRING;
        }
        public Boolean IsPoint()
        {
            return this.Type == Property.TYPE_POINT;
        }
        public Boolean IsColor()
        {
            return this.Type == Property.TYPE_COLOR;
        }
        public Boolean IsAlignment()
        {
            return this.Type == Property.TYPE_ALIGNMENT;
        }
        public Boolean IsLineStyle()
        {
            return this.Type == Property.TYPE_DASHSTYLE;
        }
        public Boolean IsFont()
        {
            return this.Type == Property.TYPE_FONT;
        }
        public Boolean IsDateTime()
        {
            return this.Type == Property.TYPE_DATETIME;
        }
        public Boolean IsEnum()
        {
            return this.Type == Property.TYPE_ENUM;
        }
        public Boolean IsFormat()
        {
            return this.Type == Property.TYPE_FORMAT;
        }
        public Boolean IsTexture()
        {
            // Unlike the type predicates, this one and IsObject test the ID. Only the texture
            // image property counts here, not the wrap, angle or scale texture IDs.
            switch (this.ID)
            {
                case Property.ID_BACKGROUND_TEXTURE_IMAGE:
                    return true;
            }
            return false;
        }
        public Boolean IsObject()
        {
            // True only for the two composite properties, the whole foreground and the whole
            // background, both of which are created as TYPE_CLASS.
            switch( this.ID )
            {
                case Property.ID_FOREGROUND:
                case Property.ID_BACKGROUND:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Builds one prototype: it chooses the subclass by type code, then stamps in the ID, both
        /// names and both delegates. For TYPE_CLASS, the code passed to PropertyClassFactory is
        /// chosen from the ID. ID_STRING_FONT maps to TYPE_FONT, and every other ID falls back to
        /// TYPE_BOOL. For example, ID_FOREGROUND, ID_BACKGROUND and ID_BACKGROUND_TEXTURE_IMAGE all
        /// reach the factory with TYPE_BOOL.
        /// </summary>
        private static Property Create(int id, int propertyType, String rusName, String engName, Action<Property, Entity> getValue, Action<Property, Entity> setValue)
        {
            Property property;
            if (propertyType == Property.TYPE_CLASS)
            {
                int IDType = Property.TYPE_BOOL;
                switch (id)
                {
                    case Property.ID_STRING_FONT:
                        IDType = Property.TYPE_FONT;
                        break;
                    default: break;
                }
                property = PropertyClassFactory.Instance.Create(IDType);
            }
            else
                property = PropertyFactory.Instance.Create(propertyType);

            // The factory product starts with ID 0 from the constructor. These assignments turn it
            // into the prototype for this ID.
            property.ID = id;
            property.Name = rusName;
            property.EngName = engName;
            property.GetValue = getValue;
            property.SetValue = setValue;

            return property;
        }

        /// <summary>
        /// Stores value into the property's Value. It is the shared helper used by most
        /// single-precision getters, and it throws InvalidCastException if the property is not a
        /// PropertySingle.
        /// </summary>
        private static void GetSingle(Property property, Single value)
        {
            ((PropertySingle)property).Value = value;
        }

        /// <summary>
        /// Fills slots 1 through 70 with one prototype each and leaves slot 0 null. Each entry
        /// pairs a getter that copies an entity field into the property with a setter that copies
        /// it back. Each delegate casts the entity, or its Foreground or Background, to the
        /// concrete kind that owns the field, so a prototype may be applied only to entities of
        /// that kind.
        /// </summary>
        private static Property[] CreateEntityProperties()
        {
            // 71 slots, so that index 70 (ID_PLINE_SEGMENT_RADIUS) fits. Adding an ID above 70
            // requires enlarging this array, or the assignment throws IndexOutOfRangeException.
            Property[] properties = new Property[71];
            // ID and Location belong to every Entity, so these delegates need no cast of the
            // entity.
            properties[Property.ID_ID] = Create(Property.ID_ID, Property.TYPE_STRING, "ID", "ID",
                delegate(Property property, Entity entity)
                { ((PropertyString)property).Value = entity.ID; },
                delegate(Property property, Entity entity)
                { entity.ID = ((PropertyString)property).Value; });
            properties[Property.ID_LOCATION] = Create(Property.ID_LOCATION, Property.TYPE_POINT, "Точка вставки", "Location",
                delegate(Property property, Entity entity)
                { ((PropertyPoint)property).Value = entity.Location; },
                delegate(Property property, Entity entity)
                { entity.Location = ((PropertyPoint)property).Value; });
            // X and Y are exposed as separate single-precision properties alongside the combined
            // Location point, so one coordinate can be edited alone.
            properties[Property.ID_LOCATION_X] = Create(Property.ID_LOCATION_X, Property.TYPE_SINGLE, "X", "X",
                delegate(Property property, Entity entity)
                { Property.GetSingle(property, entity.X); },
                delegate(Property property, Entity entity)
                { entity.X = ((PropertySingle)property).Value; });
            properties[Property.ID_LOCATION_Y] = Create(Property.ID_LOCATION_Y, Property.TYPE_SINGLE, "Y", "Y",
                delegate(Property property, Entity entity)
                { Property.GetSingle(property, entity.Y); },
                delegate(Property property, Entity entity)
                { entity.Y = ((PropertySingle)property).Value; });
            // Indexed points: Tag holds the point index, and the entity must be a PointsEntity
            // whose indexer accepts that index.
            properties[Property.ID_POINT] = Create(Property.ID_POINT, Property.TYPE_POINT, "Точка", "Point",
                delegate(Property property, Entity entity)
                { ((PropertyPoint)property).Value = ((PointsEntity)entity)[(Int32)(property.Tag)]; },
                delegate(Property property, Entity entity)
                { ((PointsEntity)entity)[(Int32)(property.Tag)] = ((PropertyPoint)property).Value; });
            properties[Property.ID_POINT_X] = Create(Property.ID_POINT_X, Property.TYPE_SINGLE, "X", "Point.X",
                delegate(Property property, Entity entity)
                { Property.GetSingle(property, ((PointsEntity)entity)[(Int32)(property.Tag)].X); },
                delegate(Property property, Entity entity)
                { PointF point = ((PointsEntity)entity)[(Int32)(property.Tag)];
                    // PointF is a value type and the indexer returns a copy. The coordinate is
                    // therefore changed on a local copy and the whole point is written back.
                    // Assigning X directly on the indexer result would not compile.
                    point.X = ((PropertySingle)property).Value;
                    ((PointsEntity)entity)[(Int32)(property.Tag)] = point; });
            properties[Property.ID_POINT_Y] = Create(Property.ID_POINT_Y, Property.TYPE_SINGLE, "Y", "Point.Y",
                delegate(Property property, Entity entity)
                { Property.GetSingle(property, ((PointsEntity)entity)[(Int32)(property.Tag)].Y); },
                delegate(Property property, Entity entity)
                {
                    PointF point = ((PointsEntity)entity)[(Int32)(property.Tag)];
                    point.Y = ((PropertySingle)property).Value;
                    ((PointsEntity)entity)[(Int32)(property.Tag)] = point;
                });
            properties[Property.ID_POINTS_COUNT] = Create(Property.ID_POINTS_COUNT, Property.TYPE_INT32, "Количество точек", "",
                delegate(Property property, Entity entity)
                { ((PropertyInt32)property).Value = ((PointsEntity)entity).Count; },
                delegate(Property property, Entity entity)
                {
                });
            // Closed belongs to Line, so this prototype works only on Line entities or types
            // derived from it.
            properties[Property.ID_CLOSED] = Create(Property.ID_CLOSED, Property.TYPE_BOOL, "Замкнута", "Closed",
                delegate(Property property, Entity entity)
                { ((PropertyBool)property).Value = ((Line)entity).Closed; },
                delegate(Property property, Entity entity)
                { ((Line)entity).Closed = ((PropertyBool)property).Value; });
            // Size travels as a PointF, with X holding Width and Y holding Height. The entity is
            // reached through ISize with as, so an entity that lacks ISize gives null, and the
            // member access then throws NullReferenceException.
            properties[Property.ID_SIZE] = Create(Property.ID_SIZE, Property.TYPE_POINT, "Размер", "Size",
                delegate(Property property, Entity entity)
                {
                    ISize ie = entity as ISize;
                    ((PropertyPoint)property).Value = new PointF(ie.Width, ie.Height);
                },
                delegate(Property property, Entity entity)
                {
                    ISize ie = entity as ISize;
                    PointF point = ((PropertyPoint)property).Value;
                    // Converts back by taking X as the width and Y as the height. For example,
                    // point (40, 25) becomes a 40 x 25 SizeF, assigned through Size in one step.
                    ie.Size = new SizeF(point.X, point.Y);
                });
            // Width and Height each edit one dimension through ISize and share the same as-cast
            // precondition as Size.
            properties[Property.ID_WIDTH] = Create(Property.ID_WIDTH, Property.TYPE_SINGLE, "Ширина", "Width",
                delegate(Property property, Entity entity)
                { Property.GetSingle(property, (entity as ISize).Width); },
                delegate(Property property, Entity entity)
                { (entity as ISize).Width = ((PropertySingle)property).Value; });
            properties[Property.ID_HEIGHT] = Create(Property.ID_HEIGHT, Property.TYPE_SINGLE, "Высота", "Height",
                delegate(Property property, Entity entity)
                { Property.GetSingle(property, (entity as ISize).Height); },
                delegate(Property property, Entity entity)
                { (entity as ISize).Height = ((PropertySingle)property).Value; });
            // Separate radius IDs exist because each reads a different entity kind: ksRectangle
            // here, and Circle, RegularPolygon and Pline below. They share a display name but not
            // a cast.
            properties[Property.ID_RECTANGLE_RADIUS] = Create(Property.ID_RECTANGLE_RADIUS, Property.TYPE_SINGLE, "Радиус", "Radius",
                delegate(Property property, Entity entity)
                { Property.GetSingle(property, ((ksRectangle)entity).Radius); },
                delegate(Property property, Entity entity)
                { ((ksRectangle)entity).Radius = ((PropertySingle)property).Value; });
            properties[Property.ID_CIRCLE_RADIUS] = Create(Property.ID_CIRCLE_RADIUS, Property.TYPE_SINGLE, "Радиус", "Radius",
                delegate(Property property, Entity entity)
                { Property.GetSingle(property, ((Circle)entity).Radius); },
                delegate(Property property, Entity entity)
                { ((Circle)entity).Radius = ((PropertySingle)property).Value; });
            // The Arc angles pass through unchanged in both directions, so their units are
            // whatever Arc stores.
            properties[Property.ID_START_ANGLE] = Create(Property.ID_START_ANGLE, Property.TYPE_SINGLE, "Начальный угол", "StartAngle",
                delegate(Property property, Entity entity)
                { Property.GetSingle(property, ((Arc)entity).StartAngle); },
                delegate(Property property, Entity entity)
                { ((Arc)entity).StartAngle = ((PropertySingle)property).Value; });
            properties[Property.ID_CENTRAL_ANGLE] = Create(Property.ID_CENTRAL_ANGLE, Property.TYPE_SINGLE, "Центральный угол", "CentralAngle",
                delegate(Property property, Entity entity)
                { Property.GetSingle(property, ((Arc)entity).CentralAngle); },
                delegate(Property property, Entity entity)
                { ((Arc)entity).CentralAngle = ((PropertySingle)property).Value; });
            // The vertex count is an Int32 property, so it goes through PropertyInt32 rather than
            // GetSingle.
            properties[Property.ID_REGULAR_POLYGON_VERTEX_COUNT] = Create(Property.ID_REGULAR_POLYGON_VERTEX_COUNT, Property.TYPE_INT32, "Количество вершин", "VertexCount",
                delegate(Property property, Entity entity)
                { ((PropertyInt32)property).Value = ((RegularPolygon)entity).VertexCount; },
                delegate(Property property, Entity entity)
                { ((RegularPolygon)entity).VertexCount = ((PropertyInt32)property).Value; });
            properties[Property.ID_REGULAR_POLYGON_RADIUS] = Create(Property.ID_REGULAR_POLYGON_RADIUS, Property.TYPE_SINGLE, "Радиус", "Radius",
                delegate(Property property, Entity entity)
                { Property.GetSingle(property, ((RegularPolygon)entity).Radius); },
                delegate(Property property, Entity entity)
                { ((RegularPolygon)entity).Radius = ((PropertySingle)property).Value; });
            // Text-related getters and setters from here to the alignment entry all cast the
            // entity to StringEntity.
            properties[Property.ID_STRING] = Create(Property.ID_STRING, Property.TYPE_STRING, "Text", "Text",
                delegate(Property property, Entity entity)
                { ((PropertyString)property).Value = ((StringEntity)entity).Text; },
                delegate(Property property, Entity entity)
                { ((StringEntity)entity).Text = ((PropertyString)property).Value; });
            // Whole-font property. It is declared TYPE_CLASS, and Create turns that into a
            // TYPE_FONT subclass, which the delegates then cast to PropertyFont.
            properties[Property.ID_STRING_FONT] = Create(Property.ID_STRING_FONT, Property.TYPE_CLASS, "Шрифт", "Fon",
                delegate(Property property, Entity entity)
                { ((PropertyFont)property).Value = ((StringEntity)entity).Font; },
                delegate(Property property, Entity entity)
                { ((StringEntity)entity).Font = ((PropertyFont)property).Value; });
            // The family name is read from the font's FontFamily. Each font-part setter builds a
            // new Font from the entity's current font and replaces only one of family name, size
            // or style.
            properties[Property.ID_STRING_FONT_NAME] = Create(Property.ID_STRING_FONT_NAME, Property.TYPE_STRING, "Шрифт", "FontName",
                delegate(Property property, Entity entity)
                { ((PropertyString)property).Value = ((StringEntity)entity).Font.FontFamily.Name; },
                delegate(Property property, Entity entity)
                { StringEntity stringEntity = (StringEntity)entity;
                    // For example, changing the name of an Arial 12 Bold font to Verdana yields
                    // Verdana 12 Bold, because size and style are copied from the current font.
                    stringEntity.Font = new Font( ((PropertyString)property).Value, stringEntity.Font.Size, stringEntity.Font.Style ); });
            properties[Property.ID_STRING_FONT_SIZE] = Create(Property.ID_STRING_FONT_SIZE, Property.TYPE_SINGLE, "Размер", "FontSize",
                delegate(Property property, Entity entity)
                { Property.GetSingle(property, ((StringEntity)entity).Font.Size); },
                delegate(Property property, Entity entity)
                { StringEntity stringEntity = (StringEntity)entity;
                    // Keeps the family and style and swaps only the em size. For example, Arial 12
                    // Bold with the value 16 becomes Arial 16 Bold.
                    stringEntity.Font = new Font( stringEntity.Font.FontFamily.Name, ((PropertySingle)property).Value, stringEntity.Font.Style ); });
            // The style round-trips as the Int32 value of the FontStyle flags. Bold | Italic reads
            // as 3, and writing 3 back restores both flags.
            properties[Property.ID_STRING_FONT_STYLE] = Create(Property.ID_STRING_FONT_STYLE, Property.TYPE_INT32, "Стиль", "FontStyle",
                delegate(Property property, Entity entity)
                { ((PropertyInt32)property).Value = (Int32)((StringEntity)entity).Font.Style; },
                delegate(Property property, Entity entity)
                { StringEntity stringEntity = (StringEntity)entity;
                    stringEntity.Font = new Font( stringEntity.Font.FontFamily.Name, stringEntity.Font.Size, (FontStyle)((PropertyInt32)property).Value ); });
            properties[Property.ID_STRING_ALIGNMENT] = Create(Property.ID_STRING_ALIGNMENT, Property.TYPE_ALIGNMENT, "Выравнивание", "Alignment",
                delegate(Property property, Entity entity)
                { ((PropertyAlignment)property).Value = ((StringEntity)entity).Alignment; },
                delegate(Property property, Entity entity)
                { ((StringEntity)entity).Alignment = ((PropertyAlignment)property).Value; });
            // Rotation applies to any AngleEntity. Block and ImageEntity below add their own scale
            // fields.
            properties[Property.ID_ANGLE] = Create(Property.ID_ANGLE, Property.TYPE_SINGLE, "Поворот", "Rotation",
                delegate(Property property, Entity entity)
                  { Property.GetSingle(property, ((AngleEntity)entity).Angle); },
                  delegate(Property property, Entity entity)
                  { ((AngleEntity)entity).Angle = ((PropertySingle)property).Value; });
            properties[Property.ID_BLOCK_SCALE] = Create(Property.ID_BLOCK_SCALE, Property.TYPE_SINGLE, "Масштаб", "BlockScale",
                  delegate(Property property, Entity entity)
                  { Property.GetSingle(property, ((Block)entity).BlockScale); },
                  delegate(Property property, Entity entity)
                  { ((Block)entity).BlockScale = ((PropertySingle)property).Value; });
            // Image scale is stored per axis, so X and Y scaling are separate properties.
            properties[Property.ID_IMAGE_SCALE_X] = Create(Property.ID_IMAGE_SCALE_X, Property.TYPE_SINGLE, "Масштаб по оси X", "ImageScaleX",
                  delegate(Property property, Entity entity)
                  { Property.GetSingle(property, ((ImageEntity)entity).ScaleX); },
                  delegate(Property property, Entity entity)
                  { ((ImageEntity)entity).ScaleX = ((PropertySingle)property).Value;} );
            properties[Property.ID_IMAGE_SCALE_Y] = Create(Property.ID_IMAGE_SCALE_Y, Property.TYPE_SINGLE, "Масштаб по оси Y", "ImageScaleY",
                  delegate(Property property, Entity entity)
                  { Property.GetSingle(property, ((ImageEntity)entity).ScaleY); },
                  delegate(Property property, Entity entity)
                  { ((ImageEntity)entity).ScaleY = ((PropertySingle)property).Value; });
            // Composite foreground: the property's value is the entity's Foreground object, and
            // the setter casts it back to Foreground.
            properties[Property.ID_FOREGROUND] = Create(Property.ID_FOREGROUND, Property.TYPE_CLASS, "Foreground", "",
                  delegate(Property property, Entity entity)
                  { ((PropertyClass)property).Value = entity.Foreground; },
                  delegate(Property property, Entity entity)
                  { entity.Foreground = (Foreground)((PropertyClass)property).Value; });
            // Pen-kind flag. The getter reports whether the foreground is a PenForeground. The
            // setter does not read the flag; it always installs a fresh PenForeground, discarding
            // the previous pen's width, colour and pattern.
            properties[Property.ID_FOREGROUND_PEN] = Create(Property.ID_FOREGROUND_PEN, Property.TYPE_BOOL, "", "",
                  delegate(Property property, Entity entity)
                  { ((PropertyBool)property).Value = entity.Foreground is PenForeground; },
                  delegate(Property property, Entity entity)
                  { entity.Foreground = new PenForeground(); });
            // With no foreground, the pen getters report defaults (width 0, colour Black, empty
            // pattern) instead of failing. A non-null foreground must be a PenForeground for the
            // casts to succeed. The pen setters have no null check and expect a PenForeground to
            // be present, as ID_FOREGROUND_PEN's setter guarantees.
            properties[Property.ID_FOREGROUND_PEN_WIDTH] = Create(Property.ID_FOREGROUND_PEN_WIDTH, Property.TYPE_SINGLE, "Толщина", "",
                  delegate(Property property, Entity entity)
                  { Property.GetSingle(property, entity.Foreground == null ? 0 : ((PenForeground)entity.Foreground).Width); },
                  delegate(Property property, Entity entity)
                  { ((PenForeground)entity.Foreground).Width = ((PropertySingle)property).Value; });
            properties[Property.ID_FOREGROUND_PEN_COLOR] = Create(Property.ID_FOREGROUND_PEN_COLOR, Property.TYPE_COLOR, "Цвет", "",
                  delegate(Property property, Entity entity)
                  { ((PropertyColor)property).Value = entity.Foreground == null ? Color.Black : ((PenForeground)entity.Foreground).Color; },
                  delegate(Property property, Entity entity)
                  { ((PenForeground)entity.Foreground).Color = ((PropertyColor)property).Value; });
            properties[Property.ID_FOREGROUND_PEN_STYLE] = Create(Property.ID_FOREGROUND_PEN_STYLE, Property.TYPE_DASHSTYLE, "Стиль", "",
                  delegate(Property property, Entity entity)
                  { PropertyDashStyle propertyDashStyle = (PropertyDashStyle)property;
                    // Starts from Solid with no pattern and overwrites both only when the
                    // foreground is a PenForeground. Because as is used instead of a cast, any
                    // other foreground, or none, also yields these defaults.
                    propertyDashStyle.Value = DashStyle.Solid;
                    propertyDashStyle.DashPattern = null;
                    PenForeground penForeground = entity.Foreground as PenForeground;
                    if ( penForeground != null )
                    {
                        propertyDashStyle.Value = penForeground.Style;
                        propertyDashStyle.DashPattern = penForeground.DashPattern;
                    } },
                   delegate(Property property, Entity entity)
                  { PropertyDashStyle propertyDashStyle = (PropertyDashStyle)property;
                    // Unlike the getter, the setter has no fallback. Style and dash pattern are
                    // copied onto the PenForeground together, so the two always come from the same
                    // edit.
                    PenForeground penForeground = entity.Foreground as PenForeground;
                    penForeground.Style = propertyDashStyle.Value;
                    penForeground.DashPattern = propertyDashStyle.DashPattern; });
            // Dash pattern as text: PenForeground.PenPatternToString formats it for display, and
            // PenForeground.ParsePattern turns the edited text back into a pattern.
            properties[Property.ID_FOREGROUND_PEN_PATTERN] = Create(Property.ID_FOREGROUND_PEN_PATTERN, Property.TYPE_STRING, "", "",
                  delegate(Property property, Entity entity)
                  { ((PropertyString)property).Value = entity.Foreground == null ? "" : PenForeground.PenPatternToString(((PenForeground)entity.Foreground).DashPattern); },
                  delegate(Property property, Entity entity)
                  { ((PenForeground)entity.Foreground).DashPattern = PenForeground.ParsePattern(((PropertyString)property).Value); });
            properties[Property.ID_SMOOTH] = Create(Property.ID_SMOOTH, Property.TYPE_BOOL, "Сглаживание", "",
                  delegate(Property property, Entity entity)
                  { ((PropertyBool)property).Value = entity.Smooth; },
                  delegate(Property property, Entity entity)
                  { entity.Smooth = ((PropertyBool)property).Value; });
            // Composite background, mirroring ID_FOREGROUND with a cast to Background.
            properties[Property.ID_BACKGROUND] = Create(Property.ID_BACKGROUND, Property.TYPE_CLASS, "Фон", "",
                  delegate(Property property, Entity entity)
                  { ((PropertyClass)property).Value = entity.Background; },
                  delegate(Property property, Entity entity)
                  { entity.Background = (Background)((PropertyClass)property).Value; });
            // Background-kind flags. Each getter tests the type of the current background. Each
            // setter does not read the flag; it installs a new background of its own kind. The
            // default kind is represented by null, so selecting it clears the background.
            properties[Property.ID_BACKGROUND_DEFAULT] = Create(Property.ID_BACKGROUND_DEFAULT, Property.TYPE_BOOL, "По умолчанию", "",
                  delegate(Property property, Entity entity)
                  { ((PropertyBool)property).Value = entity.Background == null; },
                  delegate(Property property, Entity entity)
                  { entity.Background = null; });
            // Because a fresh instance is always created, choosing a kind drops every setting of
            // the previous background, even when the previous background was already of that kind.
            properties[Property.ID_BACKGROUND_SOLID] = Create(Property.ID_BACKGROUND_SOLID, Property.TYPE_BOOL, "Заливка", "",
                  delegate(Property property, Entity entity)
                  { ((PropertyBool)property).Value = entity.Background is SolidBackground; },
                  delegate(Property property, Entity entity)
                  { entity.Background = new SolidBackground(); });
            properties[Property.ID_BACKGROUND_HATCH] = Create(Property.ID_BACKGROUND_HATCH, Property.TYPE_BOOL, "Штриховка", "",
                  delegate(Property property, Entity entity)
                  { ((PropertyBool)property).Value = entity.Background is HatchBackground; },
                  delegate(Property property, Entity entity)
                  { entity.Background = new HatchBackground(); });
            properties[Property.ID_BACKGROUND_TEXTURE] = Create(Property.ID_BACKGROUND_TEXTURE, Property.TYPE_BOOL, "Текстура", "",
                  delegate(Property property, Entity entity)
                  { ((PropertyBool)property).Value = entity.Background is TextureBackground; },
                  delegate(Property property, Entity entity)
                  { entity.Background = new TextureBackground(); });
            properties[Property.ID_BACKGROUND_GRADIENT] = Create(Property.ID_BACKGROUND_GRADIENT, Property.TYPE_BOOL, "Градиент", "",
                  delegate(Property property, Entity entity)
                  { ((PropertyBool)property).Value = entity.Background is GradientBackground; },
                  delegate(Property property, Entity entity)
                  { entity.Background = new GradientBackground(); });
            properties[Property.ID_BACKGROUND_PATH_GRADIENT] = Create(Property.ID_BACKGROUND_PATH_GRADIENT, Property.TYPE_BOOL, "Градиент по контуру", "",
                  delegate(Property property, Entity entity)
                  { ((PropertyBool)property).Value = entity.Background is PathGradientBackground; },
                  delegate(Property property, Entity entity)
                  { entity.Background = new PathGradientBackground(); });
            properties[Property.ID_BACKGROUND_WINDOW] = Create(Property.ID_BACKGROUND_WINDOW, Property.TYPE_BOOL, "Окно", "",
                  delegate(Property property, Entity entity)
                  { ((PropertyBool)property).Value = entity.Background is WindowBackground; },
                  delegate(Property property, Entity entity)
                  { entity.Background = new WindowBackground(); });
            // The solid colour reads as Transparent when no background is set. Otherwise the
            // background must be a SolidBackground for the cast to succeed.
            properties[Property.ID_BACKGROUND_SOLID_COLOR] = Create(Property.ID_BACKGROUND_SOLID_COLOR, Property.TYPE_COLOR, "Цвет", "",
                  delegate(Property property, Entity entity)
                  { if (entity.Background == null)
                      ((PropertyColor)property).Value = Color.Transparent;
                      else
                      ((PropertyColor)property).Value = ((SolidBackground)entity.Background).Color; },
                  delegate(Property property, Entity entity)
                  { ((SolidBackground)entity.Background).Color = ((PropertyColor)property).Value; });
            // Hatch, texture, gradient and path-gradient properties assume the background already
            // has the matching kind. They cast without a null check, so the corresponding
            // kind-flag setter has to run first.
            properties[Property.ID_BACKGROUND_HATCH_BACKCOLOR] = Create(Property.ID_BACKGROUND_HATCH_BACKCOLOR, Property.TYPE_COLOR, "Цвет фона", "",
                  delegate(Property property, Entity entity)
                  { ((PropertyColor)property).Value = ((HatchBackground)entity.Background).BackColor; },
                  delegate(Property property, Entity entity)
                  { ((HatchBackground)entity.Background).BackColor = ((PropertyColor)property).Value; });
            properties[Property.ID_BACKGROUND_HATCH_STYLE] = Create(Property.ID_BACKGROUND_HATCH_STYLE, Property.TYPE_HATCHSTYLE, "Стиль", "",
                  delegate(Property property, Entity entity)
                  { ((PropertyHatchStyle)property).Value = ((HatchBackground)entity.Background).Style; },
                  delegate(Property property, Entity entity)
                  { ((HatchBackground)entity.Background).Style = ((PropertyHatchStyle)property).Value; });
            properties[Property.ID_BACKGROUND_HATCH_FORECOLOR] = Create(Property.ID_BACKGROUND_HATCH_FORECOLOR, Property.TYPE_COLOR, "Цвет линий", "",
                  delegate(Property property, Entity entity)
                  { ((PropertyColor)property).Value = ((HatchBackground)entity.Background).ForeColor; },
                  delegate(Property property, Entity entity)
                  { ((HatchBackground)entity.Background).ForeColor = ((PropertyColor)property).Value; });
            // The texture image is TYPE_CLASS, so Create requests it from PropertyClassFactory
            // with TYPE_BOOL. On the way back, the value is cast to Texture.
            properties[Property.ID_BACKGROUND_TEXTURE_IMAGE] = Create(Property.ID_BACKGROUND_TEXTURE_IMAGE, Property.TYPE_CLASS, "Изображение", "",
                  delegate(Property property, Entity entity)
                  { ((PropertyClass)property).Value = ((TextureBackground)entity.Background).Texture; },
                  delegate(Property property, Entity entity)
                  { ((TextureBackground)entity.Background).Texture = (Texture)((PropertyClass)property).Value; });
            // Wrap goes through PropertyWrapMode, using the WrapMode enum from
            // System.Drawing.Drawing2D.
            properties[Property.ID_BACKGROUND_TEXTURE_WRAP] = Create(Property.ID_BACKGROUND_TEXTURE_WRAP, Property.TYPE_WRAPMODE, "Укладка", "",
                  delegate(Property property, Entity entity)
                  { ((PropertyWrapMode)property).Value = ((TextureBackground)entity.Background).Wrap; },
                  delegate(Property property, Entity entity)
                  { ((TextureBackground)entity.Background).Wrap = ((PropertyWrapMode)property).Value; });
            properties[Property.ID_BACKGROUND_TEXTURE_ANGLE] = Create(Property.ID_BACKGROUND_TEXTURE_ANGLE, Property.TYPE_SINGLE, "Поворот", "TextureAngle",
                  delegate(Property property, Entity entity)
                  { Property.GetSingle(property, ((TextureBackground)entity.Background).Angle); },
                  delegate(Property property, Entity entity)
                  { ((TextureBackground)entity.Background).Angle = ((PropertySingle)property).Value; });
            properties[Property.ID_BACKGROUND_TEXTURE_SCALE] = Create(Property.ID_BACKGROUND_TEXTURE_SCALE, Property.TYPE_SINGLE, "Масштаб", "",
                  delegate(Property property, Entity entity)
                  { Property.GetSingle(property, ((TextureBackground)entity.Background).TextureScale); },
                  delegate(Property property, Entity entity)
                  { ((TextureBackground)entity.Background).TextureScale = ((PropertySingle)property).Value; });
            properties[Property.ID_BACKGROUND_GRADIENT_COLOR1] = Create(Property.ID_BACKGROUND_GRADIENT_COLOR1, Property.TYPE_COLOR, "Цвет 1", "",
                  delegate(Property property, Entity entity)
                  { ((PropertyColor)property).Value = ((GradientBackground)entity.Background).Color1; },
                  delegate(Property property, Entity entity)
                  { ((GradientBackground)entity.Background).Color1 = ((PropertyColor)property).Value; });
            properties[Property.ID_BACKGROUND_GRADIENT_COLOR2] = Create(Property.ID_BACKGROUND_GRADIENT_COLOR2, Property.TYPE_COLOR, "Цвет 2", "",
                  delegate(Property property, Entity entity)
                  { ((PropertyColor)property).Value = ((GradientBackground)entity.Background).Color2; },
                  delegate(Property property, Entity entity)
                  { ((GradientBackground)entity.Background).Color2 = ((PropertyColor)property).Value; });
            properties[Property.ID_BACKGROUND_GRADIENT_POINT1] = Create(Property.ID_BACKGROUND_GRADIENT_POINT1, Property.TYPE_POINT, "Точка 1", "",
                  delegate(Property property, Entity entity)
                  { ((PropertyPoint)property).Value = ((GradientBackground)entity.Background).Point1; },
                  delegate(Property property, Entity entity)
                  { ((GradientBackground)entity.Background).Point1 = ((PropertyPoint)property).Value; });
            properties[Property.ID_BACKGROUND_GRADIENT_POINT2] = Create(Property.ID_BACKGROUND_GRADIENT_POINT2, Property.TYPE_POINT, "Точка 2", "",
                  delegate(Property property, Entity entity)
                  { ((PropertyPoint)property).Value = ((GradientBackground)entity.Background).Point2; },
                  delegate(Property property, Entity entity)
                  { ((GradientBackground)entity.Background).Point2 = ((PropertyPoint)property).Value; });
            // The gradient end points are also editable one coordinate at a time. Each setter
            // builds a new PointF from the edited coordinate and the other coordinate read from
            // the current point. For example, Point1 (10, 20) with X set to 5 becomes (5, 20).
            properties[Property.ID_BACKGROUND_GRADIENT_POINT1X] = Create(Property.ID_BACKGROUND_GRADIENT_POINT1X, Property.TYPE_SINGLE, "X", "",
                  delegate(Property property, Entity entity)
                  { Property.GetSingle(property, ((GradientBackground)entity.Background).Point1.X); },
                  delegate(Property property, Entity entity)
                  { GradientBackground gradientBackground = (GradientBackground)entity.Background;
                    gradientBackground.Point1 = new PointF( ((PropertySingle)property).Value, gradientBackground.Point1.Y ); });
            properties[Property.ID_BACKGROUND_GRADIENT_POINT1Y] = Create(Property.ID_BACKGROUND_GRADIENT_POINT1Y, Property.TYPE_SINGLE, "Y", "",
                  delegate(Property property, Entity entity)
                  { Property.GetSingle(property, ((GradientBackground)entity.Background).Point1.Y); },
                  delegate(Property property, Entity entity)
                  { GradientBackground gradientBackground = (GradientBackground)entity.Background;
                    gradientBackground.Point1 = new PointF( gradientBackground.Point1.X, ((PropertySingle)property).Value ); });
            properties[Property.ID_BACKGROUND_GRADIENT_POINT2X] = Create(Property.ID_BACKGROUND_GRADIENT_POINT2X, Property.TYPE_SINGLE, "X", "",
                  delegate(Property property, Entity entity)
                  { Property.GetSingle(property, ((GradientBackground)entity.Background).Point2.X); },
                  delegate(Property property, Entity entity)
                  { GradientBackground gradientBackground = (GradientBackground)entity.Background;
                    gradientBackground.Point2 = new PointF( ((PropertySingle)property).Value, gradientBackground.Point2.Y ); });
            properties[Property.ID_BACKGROUND_GRADIENT_POINT2Y] = Create(Property.ID_BACKGROUND_GRADIENT_POINT2Y, Property.TYPE_SINGLE, "Y", "",
                  delegate(Property property, Entity entity)
                  { Property.GetSingle(property, ((GradientBackground)entity.Background).Point2.Y); },
                  delegate(Property property, Entity entity)
                  { GradientBackground gradientBackground = (GradientBackground)entity.Background;
                    gradientBackground.Point2 = new PointF( gradientBackground.Point2.X, ((PropertySingle)property).Value ); });
            // Flip maps WrapMode to a bool: any mode other than Tile reads as true. Writing true
            // stores TileFlipXY and writing false stores Tile. So a background with
            // WrapMode.TileFlipX reads as true and, if written back unchanged, becomes TileFlipXY.
            properties[Property.ID_BACKGROUND_GRADIENT_FLIP] = Create(Property.ID_BACKGROUND_GRADIENT_FLIP, Property.TYPE_BOOL, "Flip", "",
                  delegate(Property property, Entity entity)
                  { ((PropertyBool)property).Value = ((GradientBackground)entity.Background).WrapMode != WrapMode.Tile; },
                  delegate(Property property, Entity entity)
                  { ((GradientBackground)entity.Background).WrapMode = ((PropertyBool)property).Value ? WrapMode.TileFlipXY : WrapMode.Tile; });
            properties[Property.ID_BACKGROUND_PATH_GRADIENT_CENTRAL_COLOR] = Create(Property.ID_BACKGROUND_PATH_GRADIENT_CENTRAL_COLOR, Property.TYPE_COLOR, "Центральный цвет", "",
                  delegate(Property property, Entity entity)
                  { ((PropertyColor)property).Value = ((PathGradientBackground)entity.Background).CenterColor; },
                  delegate(Property property, Entity entity)
                  { ((PathGradientBackground)entity.Background).CenterColor = ((PropertyColor)property).Value; });
            // The colour count is read as the current length of SurroundColors.
            properties[Property.ID_BACKGROUND_PATH_GRADIENT_COLOR_COUNT] = Create(Property.ID_BACKGROUND_PATH_GRADIENT_COLOR_COUNT, Property.TYPE_INT32, "Количество контурных цветов", "",
                  delegate(Property property, Entity entity)
                  { ((PropertyInt32)property).Value = ((PathGradientBackground)entity.Background).SurroundColors.Length; },
                  delegate(Property property, Entity entity)
                  {
                      // The requested count is clamped to 1..255 before allocating. A value of 0
                      // or any negative value gives one colour, and 300 gives 255.
                      int n = ((PropertyInt32)property).Value;
                      if (n < 1)
                          n = 1;
                      if (n > 255)
                          n = 255;
                      PathGradientBackground pathGradientBackground = ((PathGradientBackground)entity.Background);
                      // A new array replaces the old one, and only the first min(new, old) colours
                      // are copied. Growing from 3 colours to 5 keeps the 3 and leaves the last 2
                      // at default(Color). Shrinking from 5 to 2 keeps the first 2.
                      Color[] newSurroundColors = new Color[n];
                      // n is reused here as the copy count. Capping it at the old length keeps the
                      // loop from reading past the existing array.
                      if (n > pathGradientBackground.SurroundColors.Length)
                          n = pathGradientBackground.SurroundColors.Length;
                      for (int i = 0; i < n; i++)
                          newSurroundColors[i] = pathGradientBackground.SurroundColors[i];
                      pathGradientBackground.SurroundColors = newSurroundColors;
                  });
            // Individual surround colour: Tag is the index into SurroundColors and must be below
            // the count last set through ID_BACKGROUND_PATH_GRADIENT_COLOR_COUNT.
            properties[Property.ID_BACKGROUND_PATH_GRADIENT_COLOR] = Create(Property.ID_BACKGROUND_PATH_GRADIENT_COLOR, Property.TYPE_COLOR, "Контурный цвет", "",
                  delegate(Property property, Entity entity)
                  { ((PropertyColor)property).Value = ((PathGradientBackground)entity.Background).SurroundColors[(Int32)(property.Tag)]; },
                  delegate(Property property, Entity entity)
                  { ((PathGradientBackground)entity.Background).SurroundColors[(Int32)(property.Tag)] = ((PropertyColor)property).Value; });
            properties[Property.ID_BACKGROUND_PATH_GRADIENT_CENTER] = Create(Property.ID_BACKGROUND_PATH_GRADIENT_CENTER, Property.TYPE_POINT, "Центр", "",
                  delegate(Property property, Entity entity)
                  { ((PropertyPoint)property).Value = ((PathGradientBackground)entity.Background).Center; },
                  delegate(Property property, Entity entity)
                  { ((PathGradientBackground)entity.Background).Center = ((PropertyPoint)property).Value; });
            // Center X and Y follow the same rebuild-the-point pattern as the gradient end points,
            // keeping the untouched coordinate from the current Center.
            properties[Property.ID_BACKGROUND_PATH_GRADIENT_CENTER_X] = Create(Property.ID_BACKGROUND_PATH_GRADIENT_CENTER_X, Property.TYPE_SINGLE, "X", "",
                delegate(Property property, Entity entity)
                { Property.GetSingle(property, ((PathGradientBackground)entity.Background).Center.X); },
                delegate(Property property, Entity entity)
                { PathGradientBackground pathGradientBackground = (PathGradientBackground)entity.Background;
                    pathGradientBackground.Center = new PointF( ((PropertySingle)property).Value, pathGradientBackground.Center.Y ); });
            properties[Property.ID_BACKGROUND_PATH_GRADIENT_CENTER_Y] = Create(Property.ID_BACKGROUND_PATH_GRADIENT_CENTER_Y, Property.TYPE_SINGLE, "Y", "",
                  delegate(Property property, Entity entity)
                  { Property.GetSingle(property, ((PathGradientBackground)entity.Background).Center.Y); },
                  delegate(Property property, Entity entity)
                  { PathGradientBackground pathGradientBackground = (PathGradientBackground)entity.Background;
                    pathGradientBackground.Center = new PointF( pathGradientBackground.Center.X, ((PropertySingle)property).Value ); });
            // Polyline segment properties: Tag is the segment index into Pline's per-segment bulge
            // and width collections. These getters assign Value directly instead of calling
            // GetSingle, with the same effect.
            properties[Property.ID_PLINE_SEGMENT_BULGE] = Create(Property.ID_PLINE_SEGMENT_BULGE, Property.TYPE_SINGLE, "Кривизна", "Bulge",
                delegate(Property property, Entity entity)
                { ((PropertySingle)property).Value = ((Pline)entity).SegmentBulges[(Int32)(property.Tag)]; },
                delegate(Property property, Entity entity)
                { ((Pline)entity).SegmentBulges[(Int32)(property.Tag)] = ((PropertySingle)property).Value; });
            properties[Property.ID_PLINE_SEGMENT_START_WIDTH] = Create(Property.ID_PLINE_SEGMENT_START_WIDTH, Property.TYPE_SINGLE, "Начальная толщина", "StartWidth",
                delegate(Property property, Entity entity)
                { ((PropertySingle)property).Value = ((Pline)entity).SegmentStartWidths[(Int32)(property.Tag)]; },
                delegate(Property property, Entity entity)
                { ((Pline)entity).SegmentStartWidths[(Int32)(property.Tag)] = ((PropertySingle)property).Value; });
            properties[Property.ID_PLINE_SEGMENT_END_WIDTH] = Create(Property.ID_PLINE_SEGMENT_END_WIDTH, Property.TYPE_SINGLE, "Конечная толщина", "EndWidth",
                delegate(Property property, Entity entity)
                { ((PropertySingle)property).Value = ((Pline)entity).SegmentEndWidths[(Int32)(property.Tag)]; },
                delegate(Property property, Entity entity)
                { ((Pline)entity).SegmentEndWidths[(Int32)(property.Tag)] = ((PropertySingle)property).Value; });
            // Radius is not stored. The getter derives it for the segment through CalcRadius, and
            // the setter converts the requested radius back into a bulge through CalcBulge.
            properties[Property.ID_PLINE_SEGMENT_RADIUS] = Create(Property.ID_PLINE_SEGMENT_RADIUS, Property.TYPE_SINGLE, "Радиус", "Radius",
                delegate(Property property, Entity entity)
                { ((PropertySingle)property).Value = ((Pline)entity).CalcRadius( (Int32)(property.Tag) ); },
                delegate(Property property, Entity entity)
                {
                    int i = (Int32)(property.Tag);
                    float bulge = ((Pline)entity).CalcBulge(i, ((PropertySingle)property).Value);
                    // CalcBulge signals an impossible radius with NaN. Throwing before the
                    // assignment leaves the segment's existing bulge unchanged.
                    if (float.IsNaN(bulge))
                        throw new ArgumentException( "Недопустимый радиус" );
                    ((Pline)entity).SegmentBulges[i] = bulge;
                });

            // This array is what Init stores in Properties, with slot 0 left null.
            return properties;
        }
    }
}

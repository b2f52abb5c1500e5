/*
 * Parses DXF drawing text into a Draft made of layers, block specifications and drawing entities.
 * openDXF trims the lines and looks for SECTION records, and ReadSection sends each section to the
 * header, tables, blocks or entities reader. Every reader takes group code and value lines in
 * pairs through a shared ref index; when it reaches a code-0 record that belongs to its caller, it
 * steps back two lines so the caller reads that record again. The version read from HEADER is kept
 * in acadVer, and ConvertCodePage checks it for every later string. Entities are mirrored across
 * the X axis as they are read. Then text-only blocks are expanded in place, and the drawing is
 * shifted and scaled by a power of two into a box with a 5-unit margin.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Text;
using System.IO;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;

namespace weldeMex.drasaVo
{
    /// <summary>
    /// Holds acadVer between calls, so a DXFreader instance carries state from one openDXF call to
    /// the next.
    /// </summary>
    public class DXFreader
    {
        #region Variables
        /// <summary>
        /// Set by ReadHeader and read by ConvertCodePage. openDXF never resets it, so a file with
        /// no $ACADVER keeps whatever value the previous file left on this instance.
        /// </summary>
        string acadVer = "ACAD1009"; // default(AutoCAD 13)
        /// <summary>
        /// One polyline vertex as parsed, before BuildPline turns the vertices into Pline segments.
        /// </summary>
        private class Vertex
        {
            /// <summary>
            /// bulge is the DXF arc factor of the segment that starts at this vertex; 0 means the
            /// segment is straight, and ContainsArcs checks for that.
            /// </summary>
            public float x, y, bulge;
            /// <summary>
            /// Start and end width of the segment that starts here. Both begin at the polyline's
            /// default widths and are overwritten by per-vertex codes 40 and 41.
            /// </summary>
            public float w1, w2;
        }
        /// <summary>
        /// Collects a POLYLINE or LWPOLYLINE record (vertices, closed flag, color, layer) so both
        /// formats can be built by the same BuildPline code.
        /// </summary>
        private class _Pline
        {
            public bool closed;
            /// <summary>
            /// Black means no explicit color was read; BuildPline only sets a pen when the color
            /// differs from Black.
            /// </summary>
            public Color color = Color.Black;
            public string layer = "";
            public List<Vertex> vertexes = new List<Vertex>();
        }
        #endregion

        #region Properties
        /// <summary>
        /// Used for every float.Parse in this reader. The int.Parse calls (colors, flags, alignment
        /// codes) take no provider and use the current culture.
        /// </summary>
        NumberFormatInfo NumberFormat { get; set; }
        #endregion

        #region Constructor
        public DXFreader(NumberFormatInfo numberFormat)
        {
            this.NumberFormat = numberFormat;
        }
        #endregion

        #region Methods
        /// <summary>
        /// открыть и прочитать по нормам сапра
        /// </summary>
        public Draft openDXF(string fileName)
        {
            // Reads the whole file as code page 1251. For newer versions, ConvertCodePage later
            // turns the value strings back into bytes and reads them as UTF-8.
            return openDXF(File.ReadAllLines(fileName, Encoding.GetEncoding(1251)));
        }
        /// <summary>
        /// открыть и прочитать по нормам сапра
        /// </summary>
        public Draft openDXF(string[] lines)
        {

            // Trimming writes back into the caller's array, so a caller that passes lines sees
            // them trimmed after the call.
            Draft draft = new Draft();

            // удаление пробелов в начале и конце
            for (int i = 0; i < lines.Length; i++)
                lines[i] = lines[i].Trim();

            // чтение блоков
            int index = 0;
            // A DXF file is a run of two-line groups, a code line and then a value line. Only "0
            // SECTION" pairs are handled here, and everything between sections, such as the
            // closing EOF, is skipped.
            while (index < lines.Length)
            {
                string type = lines[index++];
                string value = lines[index++];
                if (type == "0" && value == "SECTION")
                {
                    ReadSection(draft, lines, ref index);
                }
            }
            // всякие полезные операции
            ConvertTextBlocksToText(draft);
            FitSize(draft);

            return draft;
        }

        /// <summary>
        /// For header versions AC1021, AC1024 and AC1027, the 1251-decoded string is encoded back
        /// to its original bytes and decoded again as UTF-8. For example, a Cyrillic word stored as
        /// UTF-8 first shows up as pairs of 1251 characters and comes back whole. Any other version
        /// returns the string unchanged.
        /// </summary>
        private string ConvertCodePage(string s)
        {
            if (acadVer == "AC1021" || acadVer == "AC1024" || acadVer == "AC1027")
            {
                byte[] bytes = Encoding.GetEncoding(1251).GetBytes(s);
                s = Encoding.UTF8.GetString(bytes);
            }
            return s;
        }

        #region ReadSection
        /// <summary>
        /// Считать секции DXF
        /// </summary>
        private void ReadSection(Draft draft, string[] lines, ref int i)
        {
            // Handles the body of one section. The "2" value right after SECTION picks the reader.
            // Each reader stops at ENDSEC by stepping back, so this loop then reads "0 ENDSEC"
            // itself and returns.
            while (i < lines.Length)
            {
                string type  = lines[i++];
                string value = lines[i++];
                switch (type)
                {
                    case "0":
                        if (value == "ENDSEC")
                            return;
                        break;
                    case "2":
                        switch (value)
                        {
                            case "HEADER":
                                ReadHeader(lines, ref i);
                                break;
                            case "TABLES":
                                ReadTables(draft, lines, ref i);
                                break;
                            case "BLOCKS":
                                // Every specification is added to draft.Blocks before its nested
                                // INSERT references are resolved. The lookup therefore sees only
                                // the specifications added so far, including the current one.
                                foreach (BlockSpecification specification in ReadBlocks(lines, ref i))
                                {
                                    draft.Blocks.Add(specification);
                                    foreach (Entity p in specification)
                                    {
                                        Block block = p as Block;
                                        if (block != null)
                                            block.Specification = draft.Blocks.Find(block.SpecificationID);
                                    }
                                }
                                break;
                            case "ENTITIES":
                                ReadEntities(draft, lines, ref i);
                                break;
                        }
                        break;
                }
            }
        }

        #region ReadHeader
        /// <summary>
        /// Skips header variables until ENDSEC. It steps back so ReadSection consumes the ENDSEC
        /// pair.
        /// </summary>
        private void ReadHeader(string[] lines, ref int i)
        {
            while (i < lines.Length)
            {
                string type  = lines[i++];
                string value = lines[i++];
                if (type == "0" && value == "ENDSEC")
                {
                    i -= 2;
                    return;
                }
                else if (value == "$ACADVER")
                {
                    // The $ACADVER value is the line after a further code line, so one line is
                    // skipped and the next one becomes the version.
                    i += 1;
                    acadVer = lines[i++];
                }
            }
        }
        #endregion

        #region ReadTables
        /// <summary>
        /// Only LAYER tables are read. TABLE and ENDTAB markers and the groups of other tables are
        /// passed over until ENDSEC.
        /// </summary>
        private void ReadTables(Draft draft, string[] lines, ref int i)
        {
            while (i < lines.Length)
            {
                string type  = lines[i++];
                string value = lines[i++];
                switch (type)
                {
                    case "0":
                        switch (value)
                        {
                            case "ENDSEC":
                                i -= 2;
                                return;
                            case "ENDTAB":
                                // закончить чтение таблицы
                                break;
                            case "TABLE":
                                // начало таблицы
                                break;
                        }
                        break;
                    case "2":
                        if (value == "LAYER")
                            ReadLayers(draft, lines, ref i);
                        break;
                }
            }
        }
        #region ReadLayers
        /// <summary>
        /// Adds one Layer for each "0 LAYER" record. It stops at ENDTAB and steps back so
        /// ReadTables sees the marker and goes on to the next table.
        /// </summary>
        private void ReadLayers(Draft draft, string[] lines, ref int i)
        {
            while (i < lines.Length)
            {
                string type  = lines[i++];
                string value = lines[i++];
                switch (type)
                {
                    case "0":
                        if (value == "LAYER")
                            draft.Layers.Add(ReadLayer(lines, ref i));
                        else if (value == "ENDTAB")
                        {
                            i -= 2;
                            return;
                        }
                        break;
                }
            }
        }
        #region ReadLayer
        /// <summary>
        /// Fills one layer from its groups until the next code-0 record. It steps back so
        /// ReadLayers can check whether another LAYER or the ENDTAB follows.
        /// </summary>
        private Layer ReadLayer(string[] lines, ref int i)
        {
            Layer layer = new Layer();
            while (i < lines.Length)
            {
                string type  = lines[i++];
                string value = lines[i++];
                switch (type)
                {
                    case "2": // имя слоя
                        layer.Name = value;
                        break;
                    case "70": // блокировка слоя
                        // Flags are compared as text: only a value of exactly "0" leaves the layer
                        // selectable, and any set flag bit locks it.
                        layer.Selectable = value == "0";
                        break;
                    case "62": // цвет слоя
                        int color = int.Parse(value);
                        // A negative color code hides the layer. Its sign also keeps it from
                        // matching the cases below, so "-3" sets Visible to false and leaves Color
                        // as it was.
                        layer.Visible = color >= 0;
                        switch (color)
                        {
                            case 1: layer.Color = Color.Red; break;
                            case 2: layer.Color = Color.Brown; break;
                            case 3: layer.Color = Color.Green; break;
                            case 4: layer.Color = Color.Aqua; break;
                            case 5: layer.Color = Color.Blue; break;
                            case 6: layer.Color = Color.Magenta; break;
                        }
                        break;
                    case "0": // конец слоя
                        i -= 2;
                        return layer;
                }
            }
            return layer;
        }
        #endregion
        #endregion
        #endregion
        #region ReadBlocks
        /// <summary>
        /// Collects block definitions until ENDSEC. Entities between BLOCK and ENDBLK go into the
        /// current specification through the same entity readers the ENTITIES section uses.
        /// </summary>
        private List<BlockSpecification> ReadBlocks(string[] lines, ref int i)
        {
            List<BlockSpecification> blocks = new List<BlockSpecification>();
            BlockSpecification block = null;
            string layer = null;
            // True while reading the codes that directly follow BLOCK, before its first entity.
            bool header = false;
            while (i < lines.Length)
            {
                string type  = lines[i++];
                string value = lines[i++];
                Entity entity = null;
                switch (type)
                {
                    case "0":
                        // Recomputed on every code-0 record, so the flag ends as soon as the
                        // block's first entity or ENDBLK arrives.
                        header = value == "BLOCK";
                        switch (value)
                        {
                            case "ENDSEC":
                                i -= 2;
                                return blocks;
                            case "BLOCK":
                                block = new BlockSpecification();
                                break;
                            case "ENDBLK":
                                // пустые блоки не добавляем
                                if (block.Count > 0)
                                    blocks.Add(block);
                                block = null;
                                break;
                            case "LINE":
                            case "CIRCLE":
                            case "SOLID":
                            case "ARC":
                                // The layer filled in by the entity readers is not applied to
                                // block contents; they are added to the specification whatever
                                // their layer.
                                entity = ReadEntity(value, lines, ref i, ref layer);
                                break;
                            case "ELLIPSE":
                                entity = ReadEllipse(lines, ref i, ref layer);
                                break;
                            case "TEXT":
                                entity = ReadText(lines, ref i, ref layer);
                                break;
                            case "MTEXT":
                                entity = ReadMText(lines, ref i, ref layer);
                                break;
                            case "POLYLINE":
                            case "LWPOLYLINE":
                                // A polyline can yield several entities, so they are added here
                                // one by one rather than through the single-entity path below.
                                List<Entity> entities = ReadPolyline(value, lines, ref i, ref layer);
                                foreach (Entity p in entities)
                                    block.Add(p);
                                break;
                            case "INSERT":
                                entity = ReadBlock(lines, ref i, ref layer);
                                break;
                        }
                        break;
                    case "2":
                        // The code-2 value of the BLOCK record becomes its ID, matched later
                        // against INSERT names.
                        if (header)
                            block.ID = ConvertCodePage(value);
                        break;
                }
                // Only the single-entity cases set entity; records the reader does not handle
                // leave it null and are skipped.
                if (entity != null)
                    block.Add(entity);
            }
            return blocks;
        }
        #endregion
        #region ReadEntities
        /// <summary>
        /// читать набор объектов
        /// в DXF формате это последняя секция
        /// </summary>
        /// <param name="draft">куда вставлять объекты</param>
        /// <param name="lines">строки драфта</param>
        /// <param name="i">с какой строки начинать чтение</param>
        private void ReadEntities(Draft draft, string[] lines, ref int i)
        {
            while (i < lines.Length)
            {
                string type  = lines[i++];
                string value = lines[i++];
                if (type == "0")
                {
                    string layer = "";
                    Entity e = null;
                    switch (value)
                    {
                        case "ENDSEC":
                            i -= 2;
                            return;
                        case "LINE":
                        case "CIRCLE":
                        case "SOLID":
                        case "ARC":
                            e = ReadEntity(value, lines, ref i, ref layer);
                            break;
                        case "ELLIPSE":
                            e = ReadEllipse(lines, ref i, ref layer);
                            break;
                        case "TEXT":
                            e = ReadText(lines, ref i, ref layer);
                            // A TEXT or MTEXT whose text is empty or whitespace once trimmed is
                            // dropped rather than added.
                            if (((StringEntity)e).Text.Trim() == "")
                                e = null;
                            break;
                        case "MTEXT":
                            e = ReadMText(lines, ref i, ref layer);
                            if (((StringEntity)e).Text.Trim() == "")
                                e = null;
                            break;
                        case "POLYLINE":
                        case "LWPOLYLINE":
                            // ReadPolyline sets layer from the polyline header, so all of its
                            // entities go to that one layer.
                            List<Entity> entities = ReadPolyline(value, lines, ref i, ref layer);
                            foreach (Entity p in entities)
                                _Add(draft, layer, p);
                            break;
                        case "INSERT":
                            e = ReadBlock(lines, ref i, ref layer);
                            Block block = (Block)e;
                            // Relies on the BLOCKS section having been read before ENTITIES, so
                            // the referenced specification is already in draft.Blocks.
                            block.Specification = draft.Blocks.Find(block.SpecificationID);
                            break;
                    }
                    if (e != null)
                        _Add(draft, layer, e);
                }
            }
        }

        #region ReadEntity
        /// <summary>
        /// Reads LINE, CIRCLE, SOLID and ARC records. Codes shared by all types are handled in one
        /// place and the rest by entity type. The record ends at the next code 0, which is stepped
        /// back over for the caller.
        /// </summary>
        private Entity ReadEntity(string entityType, string[] lines, ref int i, ref string layer)
        {
            Entity e = CreateEntity(entityType);
            PenForeground foreground = new PenForeground();
            // The pen is kept in a local so the SOLID fill below can copy the color that code 62
            // set on it.
            e.Foreground = foreground;
            while (i < lines.Length)
            {
                string type  = lines[i++];
                string value = lines[i++];
                switch (type)
                {
                    case "8":
                        layer = ConvertCodePage(value);
                        break;
                    case "0":
                        i -= 2;
                        // закрасить заливку
                        if (e.Type == Entity.ENTITY_POLYGON)
                            e.Background = new SolidBackground(foreground.Color);
                        // Mirroring is done after every coordinate is read, because arcs and
                        // polygons are built from values that arrive across several groups.
                        MirrorEntity(e);
                        return e;
                    case "10":
                    case "20":
                    // Code 39 is taken as the pen width.
                    case "39":
                    case "62":
                        ReadEntityCommon(e, type, value);
                        break;
                    default:
                        switch (e.Type)
                        {
                            case Entity.ENTITY_LINE:
                                if (type == "11" || type == "21")
                                    ReadLineProperty((Line)e, type, value);
                                break;
                            case Entity.ENTITY_CIRCLE:
                                if (type == "40")
                                    ((Circle)e).Radius = float.Parse(value, NumberFormat);
                                break;
                            case Entity.ENTITY_POLYGON:
                                ReadPolygonProperty((Polygon)e, type, value);
                                break;
                            case Entity.ENTITY_ARC:
                                ReadArcProperty((Arc)e, type, value);
                                break;
                        }
                        break;
                }
            }
            return null;
        }
        /// <summary>
        /// Shared by all readers for the insertion point (10/20), pen width (39) and color (62).
        /// The casts require the entity's Foreground to be a PenForeground before 39 or 62 arrives.
        /// </summary>
        private void ReadEntityCommon(Entity entity, string key, string value)
        {
            switch (key)
            {
                case "10":
                    entity.X = float.Parse(value, NumberFormat);
                    break;
                case "20":
                    entity.Y = float.Parse(value, NumberFormat);
                    break;
                case "39":
                    ((PenForeground)entity.Foreground).Width = float.Parse(value, NumberFormat);
                    break;
                case "62":
                    ((PenForeground)entity.Foreground).Color = GetColor(value);
                    break;
            }
        }
        /// <summary>
        /// The end point arrives as two groups. Code 11 adds a vertex whose Y is held at
        /// float.MaxValue, and code 21 then sets the Y of the last vertex; for example, 11 "5" then
        /// 21 "7" gives (5, 7). This depends on 11 coming before 21.
        /// </summary>
        private void ReadLineProperty(Line line, string key, string value)
        {
            switch (key)
            {
                case "11":
                    line.AddVertex(new PointF(float.Parse(value, NumberFormat), float.MaxValue));
                    break;
                case "21":
                    int i = line.Count - 1;
                    line[i] = new PointF(line[i].X, float.Parse(value, NumberFormat));
                    break;
            }
        }
        /// <summary>
        /// SOLID corners 2, 3 and 4 come as 11/21, 12/22 and 13/23. If the first corner is at index
        /// 0 and the groups come in that order, 11 and 12 add indexes 1 and 2, and 13 is then
        /// inserted at index 2. The fourth corner therefore comes before the third in the vertex
        /// list. Because 23 arrives after the insert, it sets the Y of that new index 2, just as 22
        /// set the earlier corner at 2.
        /// </summary>
        private void ReadPolygonProperty(Polygon polygon, string key, string value)
        {
            switch (key)
            {
                case "11":
                    polygon.AddVertex(new PointF(float.Parse(value, NumberFormat), float.MaxValue));
                    break;
                case "21":
                    polygon[1] = new PointF(polygon[1].X, float.Parse(value, NumberFormat));
                    break;
                case "12":
                    polygon.AddVertex(new PointF(float.Parse(value, NumberFormat), float.MaxValue));
                    break;
                case "13":
                    polygon.InsertVertex(2, new PointF(float.Parse(value, NumberFormat), float.MaxValue));
                    break;
                case "22":
                case "23":
                    polygon[2] = new PointF(polygon[2].X, float.Parse(value, NumberFormat));
                    break;
            }
        }
        /// <summary>
        /// The arc is kept as a bounding box plus angles, not as a center and radius.
        /// </summary>
        private void ReadArcProperty(Arc arc, string key, string value)
        {
            switch (key)
            {
                case "40":
                    float r = float.Parse(value, NumberFormat);
                    // Codes 10/20 hold the center, so subtracting the radius moves X/Y to the box
                    // corner. For example, center (10, 10) with r 3 gives X = 7, Y = 7 and a 6 by
                    // 6 box. This needs 10/20 to come before 40.
                    arc.X -= r;
                    arc.Y -= r;
                    arc.Width = arc.Height = r * 2;
                    break;
                case "50":
                    arc.StartAngle = float.Parse(value, NumberFormat);
                    break;
                case "51":
                    float end = float.Parse(value, NumberFormat);
                    // перевод конечного угла дуги в CentralAngle
                    end -= arc.StartAngle;
                    if (end < 0)
                        end += 360;
                    arc.CentralAngle = end;
                    break;
            }
        }
        #endregion

        #region ReadEllipse
        /// <summary>
        /// An ELLIPSE is turned into an Arc, not an Ellipse. Groups are collected first, and the
        /// box and angles are worked out once the next code-0 record shows the entity has ended.
        /// </summary>
        private Entity ReadEllipse(string[] lines, ref int i, ref string layer)
        {
            Arc arc = new Arc();
            arc.Foreground = new PenForeground();
            float ratio = 0, a = 0, b = 0, start = 0, end = 0;
            while (i < lines.Length)
            {
                string type  = lines[i++];
                string value = lines[i++];
                switch (type)
                {
                    case "0":
                        i -= 2;
                        // Codes 11/21 are the major-axis end point relative to the center. For
                        // example, a = 3 and b = 4 gives a rotation of -53.13 degrees and a
                        // semi-major axis of 5; with ratio 0.5 the semi-minor axis is 2.5, so the
                        // box is 10 by 5.
                        arc.Angle = -(float)(Math.Atan2(b, a) * 180 / Math.PI);
                        float axisX = (float)Math.Sqrt(a * a + b * b);
                        float axisY = axisX * ratio;
                        // The unrotated box corner, center minus both semi-axes, is rotated about
                        // the center (still held in Location from 10/20) so the rotated box keeps
                        // the same center.
                        arc.Location = Geometry.RotatePoint(new PointF(arc.X - axisX, arc.Y - axisY), arc.Location, arc.Angle);
                        arc.Width = axisX * 2;
                        arc.Height = axisY * 2;
                        // Codes 41/42 are parameters in radians. A full ellipse, 0 to 2π, gives a
                        // start of 0 and a sweep of 360.
                        arc.StartAngle = (float)(start * 180 / Math.PI);
                        // Wrapped like ReadArcProperty, so an end parameter below start still
                        // gives a positive sweep.
                        if (end < start)
                            end += (float)(2 * Math.PI);
                        arc.CentralAngle = (float)((end - start) * 180 / Math.PI);
                        MirrorEntity(arc);
                        return arc;
                    case "8":
                        layer = ConvertCodePage(value);
                        break;
                    case "10":
                    case "20":
                    case "39":
                    case "62":
                        ReadEntityCommon(arc, type, value);
                        break;
                    case "11":
                        a = float.Parse(value, NumberFormat);
                        break;
                    case "21":
                        b = float.Parse(value, NumberFormat);
                        break;
                    case "40":
                        ratio = float.Parse(value, NumberFormat);
                        break;
                    case "41":
                        start = float.Parse(value, NumberFormat);
                        break;
                    case "42":
                        end = float.Parse(value, NumberFormat);
                        break;
                }
            }
            return null;
        }
        #endregion

        #region ReadText
        /// <summary>
        /// Builds a single-line text entity. The font, the alignment from codes 72/73 and the
        /// mirroring can only be applied once all groups are read, so they wait for the next code-0
        /// record.
        /// </summary>
        private Entity ReadText(string[] lines, ref int i, ref string layer)
        {
            StringEntity text = new StringEntity();
            // Height starts at 1 so that text without code 40 still gets a usable font size.
            float height = 1, x1 = 0, y1 = 0;
            int v72 = 0, v73 = 0;
            while (i < lines.Length)
            {
                string type  = lines[i++];
                string value = lines[i++];
                switch (type)
                {
                    case "0":
                        i -= 2;
                        text.Font = new Font(FontFamily.GenericMonospace, height);
                        SetAlignment(text, v72, v73, x1, y1);
                        MirrorEntity(text);
                        return text;
                    case "8":
                        layer = ConvertCodePage(value);
                        break;
                    case "10":
                    case "20":
                    case "39":
                        ReadEntityCommon(text, type, value);
                        break;
                    case "40":
                        height = float.Parse(value, NumberFormat);
                        break;
                    case "50":
                        // The angle is negated here, as INSERT and MTEXT angles are, so rotation
                        // matches the Y-mirrored coordinates.
                        text.Angle = -float.Parse(value, NumberFormat);
                        break;
                    case "1":
                        text.Text = ConvertCodePage(value);
                        break;
                    case "72":
                        v72 = int.Parse(value);
                        break;
                    case "73":
                        v73 = int.Parse(value);
                        break;
                    case "11":
                        x1 = float.Parse(value, NumberFormat);
                        break;
                    case "21":
                        y1 = float.Parse(value, NumberFormat);
                        break;
                    case "62":
                        // A text color is shown as a fill behind the text, and code 0 or any
                        // unmapped code, which gives Black, leaves no fill. No pen is set on TEXT
                        // here.
                        Color color = GetColor(value);
                        if (color != Color.Black)
                            text.Background = new SolidBackground(color);
                        break;
                }
            }
            return null;
        }
        /// <summary>
        /// v72 is the horizontal code and v73 the vertical code. Any combination that moves the
        /// text places it at the second point from 11/21 instead of the insertion point.
        /// Combinations not listed keep the insertion point and the existing Alignment.
        /// </summary>
        private void SetAlignment(StringEntity s, int v72, int v73, float x1, float y1)
        {
            switch (v72)
            {
                case 0:
                    switch (v73)
                    {
                        case 0:
                            // as is
                            break;
                        case 3:
                            s.Alignment = ContentAlignment.BottomLeft;
                            s.X = x1; s.Y = y1;
                            break;
                        case 2:
                            s.Alignment = ContentAlignment.MiddleLeft;
                            s.X = x1; s.Y = y1;
                            break;
                        case 1:
                            // With v72 0 and v73 1, only Y is taken from the second point and
                            // Alignment is left as it is.
                            s.Y = y1;
                            break;
                    }
                    break;
                case 1:
                    s.X = x1; s.Y = y1;
                    s.Alignment = ContentAlignment.TopCenter;
                    switch (v73)
                    {
                        case 0: case 1:
                            // as is
                            break;
                        case 3:
                            s.Alignment = ContentAlignment.BottomCenter;
                            break;
                        case 2:
                            s.Alignment = ContentAlignment.MiddleCenter;
                            break;
                    }
                    break;
                case 2:
                    s.X = x1; s.Y = y1;
                    s.Alignment = ContentAlignment.TopRight;
                    switch (v73)
                    {
                        case 0:
                        case 1:
                            // as is
                            break;
                        case 3:
                            s.Alignment = ContentAlignment.BottomRight;
                            break;
                        case 2:
                            s.Alignment = ContentAlignment.MiddleRight;
                            break;
                    }
                    break;
                case 3:
                case 5:
                    // as is
                    break;
                case 4:
                    s.X = x1; s.Y = y1;
                    s.Alignment = ContentAlignment.MiddleCenter;
                    break;
            }
        }
        #endregion

        #region ReadMText
        /// <summary>
        /// Builds multi-line text. Code 3 chunks and the code 1 text are joined in the order they
        /// appear, and the format codes are handled in CorrectMText before mirroring.
        /// </summary>
        private Entity ReadMText(string[] lines, ref int i, ref string layer)
        {
            MultiString text = new MultiString();
            text.Foreground = new PenForeground();
            float height = 1;
            while (i < lines.Length)
            {
                string type  = lines[i++];
                string value = lines[i++];
                switch (type)
                {
                    case "0":
                        i -= 2;
                        text.Font = new Font(FontFamily.GenericMonospace, height);
                        CorrectMText(text);
                        MirrorEntity(text);
                        return text;
                    case "8":
                        layer = ConvertCodePage(value);
                        break;
                    case "10":
                    case "20":
                    case "62":
                        ReadEntityCommon(text, type, value);
                        break;
                    case "40":
                        height = float.Parse(value, NumberFormat);
                        break;
                    case "41":
                        text.Width = float.Parse(value, NumberFormat);
                        break;
                    case "50":
                        text.Angle = -float.Parse(value, NumberFormat);
                        break;
                    case "1":
                    case "3":
                        text.Text += ConvertCodePage(value);
                        break;
                }
            }
            return null;
        }
        /// <summary>
        /// Splits on backslashes. A part starting with P is a paragraph break and becomes a
        /// newline, so "A\PB" becomes "A", newline, "B". A doubled backslash leaves an empty part,
        /// which adds one literal backslash, and the next part is copied unchanged: "A\\PB" becomes
        /// "A\PB". For any other code only the backslash is removed, so "A\Lb" becomes "ALb".
        /// </summary>
        private void CorrectMText(MultiString text)
        {
            string[] parts = text.Text.Split('\\');
            StringBuilder builder = new StringBuilder(parts[0]);
            int i = 1;
            bool prevSlash = false;
            while (i < parts.Length)
            {
				String part = parts[i++];
                if (part.Length == 0)
                {
                    builder.Append('\\');
                    prevSlash = true;
                    continue;
                }
                if (prevSlash || part[0] != 'P')
                {
                    builder.Append(part);
                }
                else if (part[0] == 'P')
                {
                    builder.Append('\n' + part.Substring(1));
                }
                prevSlash = false;
            }
            text.Text = builder.ToString();
        }
        #endregion

        #region ReadPolyline
        /// <summary>
        /// Reads either polyline format into a _Pline, builds it as a single Pline and mirrors the
        /// result. The polyline's own layer then replaces the caller's layer through the ref
        /// parameter.
        /// </summary>
        private List<Entity> ReadPolyline(string plineType, string[] lines, ref int i, ref string layer)
        {
            _Pline pline;
            if (plineType == "POLYLINE")
                pline = ReadPolyline(lines, ref i);
            else
                pline = ReadLWPolyline(lines, ref i);
            List<Entity> entities = BuildPline(pline, true);
            foreach (Entity e in entities)
                MirrorEntity(e);
            layer = pline.layer;
            return entities;
        }
        /// <summary>
        /// Reads an old-style POLYLINE. Header codes set the flags, color and default widths. Each
        /// VERTEX record is handed to ReadVertex, and the loop returns at SEQEND after stepping
        /// back over it.
        /// </summary>
        private _Pline ReadPolyline(string[] lines, ref int i)
        {
            _Pline pline = new _Pline();
            float width1 = 0;
            float width2 = 0;
            while (i < lines.Length)
            {
                string type  = lines[i++];
                string value = lines[i++];
                switch (type)
                {
                    case "0":
                        if (value == "SEQEND")
                        {
                            // The SEQEND pair is left for the caller. In ReadEntities it is then
                            // read as a code-0 record that matches no case.
                            i -= 2;
                            return pline;
                        }
                        else if (value == "VERTEX")
                        {
                            Vertex vertex = new Vertex();
                            pline.vertexes.Add(vertex);
                            // Defaults read so far in the header are copied in first, and
                            // per-vertex codes 40/41 in ReadVertex then override them.
                            vertex.w1 = width1;
                            vertex.w2 = width2;
                            ReadVertex(vertex, lines, ref i);
                        }
                        break;
                    case "8":
                        pline.layer = ConvertCodePage(value);
                        break;
                    case "70":
                        // Bit 1 of the flags marks a closed polyline. For example, a value of 1 is
                        // closed, and so is 129, while 128 is open.
                        pline.closed = (int.Parse(value) & 1) == 1;
                        break;
                    case "39":
                        // Code 39 here sets both default widths.
                        width1 = width2 = float.Parse(value, NumberFormat);
                        break;
                    case "40":
                        width1 = float.Parse(value, NumberFormat);
                        break;
                    case "41":
                        width2 = float.Parse(value, NumberFormat);
                        break;
                    case "62":
                        pline.color = GetColor(value);
                        break;
                }
            }
            return null;
        }
        /// <summary>
        /// Reads one vertex's groups until the next VERTEX or SEQEND and steps back so ReadPolyline
        /// handles that record.
        /// </summary>
        private void ReadVertex(Vertex vertex, string[] lines, ref int i)
        {
            while (i < lines.Length)
            {
                string type  = lines[i++];
                string value = lines[i++];
                switch (type)
                {
                    case "0":
                        if (value == "SEQEND" || value == "VERTEX")
                        {
                            i -= 2;
                            return;
                        }
                        break;
                    case "10":
                        vertex.x = float.Parse(value, NumberFormat);
                        break;
                    case "20":
                        vertex.y = float.Parse(value, NumberFormat);
                        break;
                    case "40":
                        vertex.w1 = float.Parse(value, NumberFormat);
                        break;
                    case "41":
                        vertex.w2 = float.Parse(value, NumberFormat);
                        break;
                    case "42":
                        vertex.bulge = float.Parse(value, NumberFormat);
                        break;
                }
            }
        }

        /// <summary>
        /// In LWPOLYLINE all vertices are inline. Each code 10 starts a new vertex, and the
        /// 20/40/41/42 codes that follow apply to it. The record ends at the next code 0, which is
        /// stepped back over.
        /// </summary>
        private _Pline ReadLWPolyline(string[] lines, ref int i)
        {
            _Pline pline = new _Pline();
            float width1 = 0;
            float width2 = 0;
            Vertex vertex = null;
            while (i < lines.Length)
            {
                string type  = lines[i++];
                string value = lines[i++];
                switch (type)
                {
                    case "0":
                        i -= 2;
                        return pline;
                    case "8":
                        pline.layer = ConvertCodePage(value);
                        break;
                    case "10":
                        vertex = new Vertex();
                        pline.vertexes.Add(vertex);
                        // Code 43 sets both defaults, but only vertices created after it receive
                        // them.
                        vertex.w1 = width1;
                        vertex.w2 = width2;
                        vertex.x = float.Parse(value, NumberFormat);
                        break;
                    case "20":
                        vertex.y = float.Parse(value, NumberFormat);
                        break;
                    case "40":
                        vertex.w1 = float.Parse(value, NumberFormat);
                        break;
                    case "41":
                        vertex.w2 = float.Parse(value, NumberFormat);
                        break;
                    case "42":
                        vertex.bulge = float.Parse(value, NumberFormat);
                        break;
                    case "43":
                        width1 = width2 = float.Parse(value, NumberFormat);
                        break;
                    case "62":
                        pline.color = GetColor(value);
                        break;
                    case "70":
                        pline.closed = (int.Parse(value) & 1) == 1;
                        break;
                }
            }
            return null;
        }
        #endregion

        #region ReadBlock
        /// <summary>
        /// Reads an INSERT reference. Instead of calling MirrorEntity, it flips Y and the angle
        /// itself.
        /// </summary>
        private Entity ReadBlock(string[] lines, ref int i, ref string layer)
        {
            Block block = new Block();
            while (i < lines.Length)
            {
                string type  = lines[i++];
                string value = lines[i++];
                switch (type)
                {
                    case "0":
                        i -= 2;
                        // отражение по вертикали
                        block.Y = -block.Y;
                        block.Angle = -block.Angle;
                        return block;
                    case "2":
                        block.SpecificationID = ConvertCodePage(value);
                        break;
                    case "8":
                        layer = ConvertCodePage(value);
                        break;
                    case "10":
                    case "20":
                        ReadEntityCommon(block, type, value);
                        break;
                    case "41":
                        // Only the X scale factor is read, and its absolute value is used as one
                        // scale for the whole block.
                        block.BlockScale = Math.Abs(float.Parse(value, NumberFormat));
                        break;
                    case "50":
                        block.Angle = -float.Parse(value, NumberFormat);
                        break;
                }
            }
            return null;
        }
        #endregion

        /// <summary>
        /// общая функция для создания любого объекта
        /// </summary>
        private Entity CreateEntity(string @string)
        {
            switch (@string)
            {
                case "LINE":
                case "RAY":
                case "XLINE":
                    return new Line();
                case "CIRCLE":
                    return new Circle();
                case "SOLID":
                    return new Polygon();
                case "ARC":
                    return new Arc();
                case "POLYLINE":
                case "LWPOLYLINE":
                    return new Pline();
                case "TEXT":
                    return new StringEntity();
                case "ELLIPSE":
                    return new Ellipse();
                case "MTEXT":
                    return new MultiString();
                case "INSERT":
                    return new Block();
            }
            return null;
        }

        /// <summary>
        /// определить цвет
        /// </summary>
        private Color GetColor(string value)
        {
            // Supports only color indexes 1 to 6, the same ones as ReadLayer. Every other value,
            // such as 0, 7 or 256, gives Black, which the callers also treat as no explicit color.
            switch (value)
            {
                case "1": return Color.Red;
                case "2": return Color.Brown;
                case "3": return Color.Green;
                case "4": return Color.Aqua;
                case "5": return Color.Blue;
                case "6": return Color.Magenta;
            }
            return Color.Black;
        }

        // отражение относительно горизонтальной оси
        private void MirrorEntity(Entity p)
        {
            // The axis runs through (0, 0) and (100, 0), which is the X axis itself, so each Y
            // becomes -Y. That turns DXF's Y-up coordinates into the Y-down coordinates used for
            // drawing.
            PointF zero = new PointF(0, 0);
            PointF mirr = new PointF(100, 0);
            p.Mirror(zero, mirr, true);
        }

        /// <summary>
        /// конвертирование в строки
        /// </summary>
        private void ConvertTextBlocksToText(Draft draft)
        {
            // Expands block specifications that contain only strings into separate string
            // entities, using the count that draft.BlockCount returns. Each specification handles
            // only one occurrence, and specifications with any other count are left unchanged.
            foreach (BlockSpecification specification in draft.Blocks)
            {
                if (specification.ContainsStringsOnly())
                {
                    switch (draft.BlockCount(specification))
                    {
                        case 0:
                            // With a count of 0, the reference is expanded only if exactly one
                            // other specification contains it. The first matching reference in
                            // that specification is then replaced.
                            BlockSpecification[] blocks = draft.Blocks.GetWhichContainsBlock(specification);
                            if (blocks.Length == 1)
                            {
                                BlockSpecification instance = blocks[0];
                                for (int j = 0; j < instance.Count; j++)
                                {
                                    Block block = instance[j] as Block;
                                    if (block != null && block.SpecificationID == specification.ID)
                                    {
                                        int k = j;
                                        instance.RemoveAt(k);
                                        foreach (Entity p in specification)
                                        {
                                            Entity clone = p.Clone();
                                            block.Transform(clone);
                                            // Clones take the removed reference's position in
                                            // order. For example, a reference at index 4 whose
                                            // specification holds 3 strings is replaced by clones
                                            // at indexes 4, 5 and 6. Each clone is moved by
                                            // block.Transform, and the shared specification is
                                            // left unchanged.
                                            instance.Insert(k++, clone);
                                        }
                                        break;
                                    }
                                }
                            }
                            break;
                        case 1:
                            foreach (Layer layer in draft.Layers)
                            {
                                // With a count of 1, the search starts at index 0 of each layer,
                                // and only the first layer holding the reference has it expanded.
                                int j = layer.GetIndexOf(specification, 0);
                                if (j != -1)
                                {
                                    Block block = (Block)layer[j];
                                    layer.RemoveAt(j);
                                    foreach (Entity p in specification)
                                    {
                                        Entity clone = p.Clone();
                                        block.Transform(clone);
                                        layer.Insert(j++, clone);
                                    }
                                    break; // foreach (Layer layer)
                                }
                            }
                            break;
                    }
                }
            }
        }
 
        /// <summary>
        /// подогнать размер чертежа
        /// </summary>
        /// <param name="draft"></param>
        private void FitSize(Draft draft)
        {
            // The starting values let any real bounding box replace them. If they are still there
            // after the loop, no entity had points, and the draft is left unchanged.
            float xBeg = float.MaxValue;
            float yBeg = float.MaxValue;
            float xEnd = float.MinValue;
            float yEnd = float.MinValue;
            foreach (Layer layer in draft.Layers)
            {
                foreach (Entity entity in layer)
                {
                    // Entities with no path or an empty one add nothing to the bounds.
                    GraphicsPath path = entity.GetPath();
                    if (path != null && path.PointCount > 0)
                    {
                        RectangleF rect = path.GetBounds();
                        if (rect.X < xBeg)
                            xBeg = rect.X;
                        if (rect.Y < yBeg)
                            yBeg = rect.Y;
                        if (rect.Right > xEnd)
                            xEnd = rect.Right;
                        if (rect.Bottom > yEnd)
                            yEnd = rect.Bottom;
                    }
                }
            }
            if (xBeg != float.MaxValue && yBeg != float.MaxValue && xEnd != float.MinValue && yEnd != float.MinValue)
            {
                float width = xEnd - xBeg;
                float height = yEnd - yBeg;
                float scale = 1;
                // Scale is halved until both sides are at most 2000. For example, 5000 by 3000
                // becomes 1250 by 750 at scale 0.25. Below, while both sides are positive, scale
                // is doubled until both are at least 50: 20 by 10 becomes 160 by 80 at scale 8.
                while (width > 2000 || height > 2000)
                {
                    width /= 2;
                    height /= 2;
                    scale /= 2;
                }
                // If either side is zero, for example a drawing of one horizontal line, the growth
                // loop does not run.
                while ((width < 50 || height < 50) && width > 0 && height > 0)
                {
                    width *= 2;
                    height *= 2;
                    scale *= 2;
                }
                foreach (Layer layer in draft.Layers)
                    foreach (Entity entity in layer)
                    {
                        // The bounds corner is moved to the origin first, so scaling about
                        // PointF.Empty keeps it there. The 5-unit shift then leaves a margin that
                        // the +10 on Size repeats on the far side.
                        entity.Move(-xBeg, -yBeg);
                        entity.Scale(PointF.Empty, scale);
                        entity.Move(5, 5);
                    }
                draft.Size = new SizeF((int)width + 10, (int)height + 10);
            }
        }
        #region IsConstantWidth
        /// <summary>
        /// The first vertex's start width is the reference value. The result is false as soon as
        /// any start or end width differs from it, and true for an empty vertex list.
        /// </summary>
        private bool IsConstantWidth(_Pline pline)
        {
            float width = float.NaN;
            foreach (Vertex vertex in pline.vertexes)
            {
                if (float.IsNaN(width))
                    width = vertex.w1;
                if (width != vertex.w1 || width != vertex.w2)
                    return false;
            }
            return true;
        }
        #endregion
        #region ContainsArcs
        /// <summary>
        /// Reports whether any vertex has a nonzero bulge, which means at least one segment is an
        /// arc.
        /// </summary>
        private bool ContainsArcs(_Pline pline)
        {
            foreach (Vertex vertex in pline.vertexes)
                if (vertex.bulge != 0)
                    return true;
            return false;
        }
        #endregion
        #region BuildPline
        /// <summary>
        /// With asSinglePline set, all vertices become the segments of one Pline. With it cleared,
        /// the list is returned empty.
        /// </summary>
        private List<Entity> BuildPline(_Pline pline, bool asSinglePline)
        {
            List<Entity> entities = new List<Entity>();
            if (asSinglePline)
            {
                if (pline.closed)
                    pline.vertexes.Add(pline.vertexes[0]);
                Pline ln = new Pline();
                if (pline.color != Color.Black)
                    ln.Foreground = new PenForeground() { Color = pline.color };
                for (int i = 0; i < pline.vertexes.Count - 1; i++)
                {
                    Vertex v1 = pline.vertexes[i];
                    Vertex v2 = pline.vertexes[i + 1];
                    if (i == 0)
                        ln.Location = new PointF(v1.x, v1.y);
                    // Each segment takes its widths and bulge from its start vertex. With fewer
                    // than two vertices no segment is added and Location is not set.
                    ln.AddSegment(new PointF(v2.x, v2.y), v1.w1, v1.w2, v1.bulge);
                }
                ln.Closed = pline.closed;
                entities.Add(ln);
            }
            return entities;
        }
        #endregion

        /// <summary>
        /// добавить (вставить) объект
        /// </summary>
        private void _Add(Draft draft, string layer, Entity p)
        {
            // A layer is matched by exact name. When no layer matches, including records that had
            // no code 8, the entity goes to the first layer, which must exist.
            foreach (Layer l in draft.Layers)
                if (l.Name == layer)
                {
                    l.Add(p);
                    return;
                }
            draft.Layers[0].Add(p);
        }
        #endregion
        #endregion
        #endregion
    }
}

/*
 * Models a drawing made of layers, block specifications, textures and fonts, and handles its
 * rendering, binary persistence and printing. Save and Open wrap the binary Write/Read pair in Zip
 * compression. Write first runs Correct, which prunes unused blocks and rebuilds the texture and
 * font tables. Read restores the sections in the fixed order textures, fonts, blocks, layers,
 * events, then lets each entity relink to this draft. Rendering clips to the draft's bounds and
 * restores the caller's clip afterwards, while printing keeps the page range and area in fields
 * that the PrintPage handlers read and advance from page to page.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.IO;
using System.Windows.Forms;

namespace weldeMex.drasaVo
{
    /// <summary>
    /// Представляет чертеж
    /// </summary>
    public partial class Draft : System.IDisposable, System.ICloneable
    {
        #region Свойства

        /// <summary>
        /// Возвращает или задает текстуры чертежа
        /// </summary>
        public Textures Textures
        {
            get { return _textures; }
            set
            {
                // All four collection setters reject null, so Clear, Write, Clone and rendering
                // can use the collections without checking them.
                if (value == null) throw new System.ArgumentException("Свойство Draft.Textures не может быть NULL");
                _textures = value;
            }
        }
        /// <summary>
        /// Возвращает или задает шрифты чертежа
        /// </summary>
        public Fonts Fonts
        {
            get { return _fonts; }
            set
            {
                if (value == null) throw new System.ArgumentException("Свойство Draft.Fonts не может быть NULL");
                _fonts = value;
            }
        }
        /// <summary>
        /// Возвращает или задает спецификации блоков чертежа
        /// </summary>
        public BlockSpecifications Blocks
        {
            get { return _blocks; }
            set
            {
                if (value == null) throw new System.ArgumentException("Свойство Draft.Blocks не может быть NULL");
                _blocks = value;
            }
        }
        /// <summary>
        /// Возвращает объекты чертежа
        /// </summary>
        public Layers Layers
        {
            get { return _layers; }
            set
            {
                if (value == null) throw new System.ArgumentException("Свойство Draft.Layers не может быть NULL");
                _layers = value;
            }
        }
        /// <summary>
        /// Возвращает или задает размер чертежа
        /// </summary>
        public SizeF Size { get; set; }
        /// <summary>
        /// Возвращает ширину чертежа
        /// </summary>
        public float Width { get { return Size.Width; } set { Size = new SizeF(value, Height); } }
        /// <summary>
        /// Возвращает высоту чертежа
        /// </summary>
        public float Height { get { return Size.Height; } set { Size = new SizeF(Width, value); } }
        /// <summary>
        /// Возвращает или задает имя файла, в котором хранится чертеж
        /// </summary>
        public string FileName { get; set; }
        /// <summary>
        /// Возвращает или задает версию чертежа
        /// </summary>
        public string Version { get; set; }
        /// <summary>
        /// Возвращает или задает автора чертежа
        /// </summary>
        public string Author { get; set; }
        /// <summary>
        /// Возвращает или задает время создания чертежа
        /// </summary>
        public string Created { get; set; }
        /// <summary>
        /// Возвращает или задает информацию об авторских правах чертежа
        /// </summary>
        public string Copyright { get; set; }
        /// <summary>
        /// Возвращает или задает события чертежа
        /// </summary>
        public DraftEvents Events { get; set; }
        /// <summary>
        /// Возвращает или задает пользовательский объект
        /// </summary>
        public object Tag { get; set; }
        /// <summary>
        /// Возвращает или задает внутренний идентификатор
        /// </summary>
        internal ulong internalID { get; set; }

        #endregion

        #region Конструкторы

        /// <summary>
        /// Создает новый пустой чертеж
        /// </summary>
        public Draft()
        {
            Initialize();
        }
        /// <summary>
        /// Создает новый чертеж и загружает его из файла
        /// </summary>
        /// <param name="fileName">Имя файла с исходными данными для создания чертежа</param>
        public Draft(string fileName)
        {
            // Initialize must run first: it creates the empty collections that Open's Clear and
            // Read then fill.
            Initialize();
            Open(fileName);
        }

        #endregion

        #region Методы

        /// <summary>
        /// Освобождает ресурсы, потребляемые чертежом
        /// </summary>
        public virtual void Dispose()
        {
            // Events is null whenever the last Read found the events flag 0, so each part is
            // checked before being disposed.
            if (Events != null) Events.Dispose();
            if (Blocks != null) Blocks.Dispose();
            if (Textures != null) Textures.Dispose();
            if (Fonts != null) Fonts.Dispose();
            if (Layers != null) Layers.Dispose();
        }
        /// <summary>
        /// Создает полную копию чертежа
        /// </summary>
        /// <returns>Копия чертежа</returns>
        public virtual object Clone()
        {
            // Correct runs before copying, so the clone starts from pruned blocks and rebuilt
            // texture and font tables. CorrectReferences maps entities by table position, so it
            // depends on each cloned table keeping the original's order.
            Correct();
            // MemberwiseClone copies every field, including the collection references and _matrix.
            // Each collection is replaced below; until then the clone shares them with this draft.
            var clone = (Draft)MemberwiseClone();
            clone.Textures = (Textures)Textures.Clone();
            clone.Fonts = (Fonts)Fonts.Clone();
            clone.Blocks = (BlockSpecifications)Blocks.Clone();
            clone.Layers = (Layers)Layers.Clone();
            if (Events != null)
            {
                clone.Events = (DraftEvents)Events.Clone();
                // The cloned events are pointed back at the clone so that they act on the copy
                // rather than on this draft.
                clone.Events._draft = clone;
            }

            // Cloned entities still point at this draft's textures, fonts and specifications. Each
            // one is relinked to the clone's counterpart, using this draft's tables to find the
            // matching index or ID.
            foreach (var layer in clone.Layers)
                foreach (var entity in layer)
                    CorrectReferences(entity, clone);

            foreach (var spec in clone.Blocks)
                foreach (var entity in spec)
                    CorrectReferences(entity, clone);

            return clone;
        }
        /// <summary>
        /// Очищает чертеж
        /// </summary>
        public virtual void Clear()
        {
            // Only the four collections are emptied; Size, the metadata strings, Events and
            // FileName keep their values.
            Blocks.Clear();
            Textures.Clear();
            Fonts.Clear();
            Layers.Clear();
        }

        /// <summary>
        /// Отображает чертеж
        /// </summary>
        /// <param name="graphics">Поверхность для рисования</param>
        /// <param name="rectangle">Отображаемый прямоугольник</param>
        /// <param name="region">Отображаемая область</param>
        /// <param name="angle">Угол</param>
        /// <param name="scale">Масштаб</param>
        /// <param name="offset">Смещения</param>
        public virtual void Render(Graphics graphics, RectangleF rectangle, Region region, float angle, float scale, PointF offset)
        {
            // The caller's clip is saved and restored in finally, so an exception during layer
            // rendering does not leave the Graphics clipped to the draft.
            var savedClip = graphics.Clip;
            try
            {
                // The clip is the draft's scaled, offset rectangle intersected with the target
                // rectangle, rotated when the angle is non-zero, and further narrowed by the
                // caller's region when one is given. The region is disposed once rendering ends.
                using (var clipRegion = CalcDraftRegion(rectangle, offset, scale, angle))
                {
                    if (region != null) clipRegion.Intersect(region);
                    graphics.Clip = clipRegion;
                    Layers.Render(graphics, rectangle, clipRegion, angle, scale, offset);
                }
            }
            finally
            {
                graphics.Clip = savedClip;
            }
        }

        public virtual void RenderLayer(Graphics graphics, Layer layer, RectangleF rectangle, Region region, float angle, float scale, PointF offset)
        {
            var savedClip = graphics.Clip;
            try
            {
                using (var clipRegion = CalcDraftRegion(rectangle, offset, scale, angle))
                {
                    if (region != null) clipRegion.Intersect(region);
                    graphics.Clip = clipRegion;
                    // Unlike Render, this replaces the shared _matrix field with a new transform
                    // built from location, angle, scale and offset. The previous matrix is
                    // disposed first, and only the given layer is drawn with the new one.
                    if (_matrix != null) _matrix.Dispose();
                    _matrix = Geometry.CalcMatrix(rectangle.Location, angle, scale, offset);
                    layer.Render(graphics, _matrix);
                }
            }
            finally
            {
                graphics.Clip = savedClip;
            }
        }

        /// <summary>
        /// Сохраняет чертеж в растровом формате
        /// </summary>
        /// <param name="fileName">Имя файла для сохранения</param>
        /// <param name="width">Ширина исходного изображения</param>
        /// <param name="height">Высота исходного изображения</param>
        /// <param name="scale">Масштаб исходного изображения</param>
        /// <param name="offset">Сдвиг исходного изображения</param>
        public void SaveAsBitmap(string fileName, int width, int height, float scale, PointF offset)
        {
            // The draft is rendered unrotated and clipped to the whole bitmap, and the white clear
            // gives a background wherever no entity draws. The file format comes from the
            // extension, with BMP used for unknown extensions even though the file name keeps its
            // own.
            using (var image = new Bitmap(width, height))
            {
                using (var g = Graphics.FromImage(image))
                {
                    g.Clear(Color.White);
                    var rect = new RectangleF(0, 0, width, height);
                    using (var region = new Region(rect))
                        Layers.Render(g, rect, region, 0, scale, offset);
                }
                image.Save(fileName, ImageFormatFromExtension(System.IO.Path.GetExtension(fileName)));
            }
        }

        /// <summary>
        /// Производит сохранение чертежа в файл
        /// </summary>
        /// <param name="fileName">Имя файла для сохранения</param>
        public virtual void Save(string fileName)
        {
            // ToBytes serializes through Write, which runs Correct, so saving also prunes blocks
            // and rebuilds the texture and font tables in memory. FileName is set only after the
            // file has been written.
            var bytes = Zip.zip(ToBytes());
            File.WriteAllBytes(fileName, bytes);
            FileName = fileName;
        }
        /// <summary>
        /// Производит сохранение чертежа в поток
        /// </summary>
        /// <param name="stream">Поток для сохранения</param>
        public virtual void Save(Stream stream)
        {
            // Disposing the BinaryWriter also closes the stream it was given. ToBytes depends on
            // MemoryStream.ToArray still working after the stream is closed.
            using (var writer = new BinaryWriter(stream)) Write(writer);
        }

        public virtual void Open(string fileName)
        {
            // The file is decompressed before parsing, mirroring Save. FileName is assigned last
            // because Open(byte[]) blanks it.
            var bytes = File.ReadAllBytes(fileName);
            bytes = Zip.unzip(bytes);
            Open(bytes);
            FileName = fileName;
        }

        public virtual void Open(byte[] bytes)
        {
            // The collections are emptied before Read refills them, so loading replaces the
            // current content rather than merging with it.
            Clear();
            FileName = "";
            using (var stream = new MemoryStream(bytes))
            using (var reader = new BinaryReader(stream))
                Read(reader);
            // Parameterization runs only after Read has loaded and relinked everything.
            // GetParamBlocks walks only the layers, so parameterized blocks that sit inside
            // specifications are not run here.
            Parameterize(GetParamBlocks());
        }

        /// <summary>
        /// Производит чтение из переданного BinaryReader'а
        /// </summary>
        /// <param name="reader">BinaryReader для чтения</param>
        public virtual void Read(BinaryReader reader)
        {
            // Fields must be read in exactly the order Write emits them: four strings, internalID,
            // two floats for the size, then the four sections and finally the events flag.
            Version = reader.ReadString();
            Author = reader.ReadString();
            Created = reader.ReadString();
            Copyright = reader.ReadString();
            internalID = reader.ReadUInt64();
            Size = new SizeF(reader.ReadSingle(), reader.ReadSingle());
            Textures.Read(reader);
            Fonts.Read(reader);
            // External specifications are filled in right after Blocks loads, before any layer
            // entity is read or relinked.
            Blocks.Read(reader);
            ResolveExternalBlocks();
            Layers.Read(reader);
            // PostDraftRead runs only once every section is loaded, so anything an entity looks up
            // on this draft is already present; specifications are handled before layers.
            foreach (var spec in Blocks)
                foreach (var entity in spec)
                    entity.PostDraftRead(this);
            foreach (var layer in Layers)
                foreach (var entity in layer)
                    entity.PostDraftRead(this);
            // A flag of 0 means no events section follows. Any other value creates events bound to
            // this draft and reads them.
            if (reader.ReadInt32() == 0)
                Events = null;
            else
            {
                Events = new DraftEvents(this);
                Events.Read(reader);
            }
        }

        /// <summary>
        /// Производит запись в переданный BinaryWriter
        /// </summary>
        /// <param name="writer">BinaryWriter для записи</param>
        public virtual void Write(BinaryWriter writer)
        {
            // Correct changes the draft itself before writing: unused specifications are removed
            // and the texture and font tables are replaced.
            Correct();
            writer.Write(Version);
            writer.Write(Author);
            writer.Write(Created);
            writer.Write(Copyright);
            // The draft's ID is drawn from the static counter only on the first save and then
            // kept, in the same way as BlockSpecification.internalID.
            if (internalID == 0) internalID = _internalID++;
            writer.Write(internalID);
            // The size is written as two floats, matching the two ReadSingle calls in Read.
            writer.Write(Width);
            writer.Write(Height);
            Textures.Write(writer);
            Fonts.Write(writer);
            Blocks.Write(writer);
            Layers.Write(writer);
            if (Events == null)
                writer.Write((int)0);
            else
            {
                writer.Write((int)1);
                Events.Write(writer);
            }
        }

        /// <summary>
        /// Получает массив байт, представляющий чертеж
        /// </summary>
        /// <returns>Массив байт</returns>
        public byte[] ToBytes()
        {
            using (var stream = new MemoryStream())
            {
                Save(stream);
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Выводит предварительный просмотр печати листа
        /// </summary>
        public void PrintPreviewSinglePage()
        {
            // The PrintSinglePage handler fits the whole draft onto one page for the preview.
            using (var dialog = new System.Windows.Forms.PrintPreviewDialog())
            {
                var printDoc = new System.Drawing.Printing.PrintDocument();
                printDoc.PrintPage += new System.Drawing.Printing.PrintPageEventHandler(PrintSinglePage);
                dialog.Document = printDoc;
                dialog.ShowDialog();
            }
        }
        /// <summary>
        /// Осуществляет печать листа
        /// </summary>
        /// <param name="dialog">Настройки печати</param>
        public void PrintSinglePage(System.Windows.Forms.PrintDialog dialog)
        {
            // Printing happens only if the user confirms the dialog, and the chosen printer
            // settings are copied onto a new document.
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                var printDoc = new System.Drawing.Printing.PrintDocument();
                printDoc.PrinterSettings = dialog.PrinterSettings;
                printDoc.PrintPage += new System.Drawing.Printing.PrintPageEventHandler(PrintSinglePage);
                printDoc.Print();
            }
        }
        /// <summary>
        /// Выводит предварительный просмотр печати нескольких листов
        /// </summary>
        /// <param name="size">Размер печатаемой области в миллиметрах</param>
        public void PrintPreviewMultiPage(Size size)
        {
            using (var dialog = new System.Windows.Forms.PrintPreviewDialog())
            {
                var printDoc = new System.Drawing.Printing.PrintDocument();
                _printPageNumber = 1;
                printDoc.PrintPage += new System.Drawing.Printing.PrintPageEventHandler(PrintMultiPage);
                dialog.Document = printDoc;
                // Each count is a product of two ceiling divisions. columns counts tiles 297 wide
                // by 210 tall and rows counts tiles 210 wide by 297 tall. For example, a 500 by
                // 400 area gives columns = 2*2 = 4 and rows = 3*2 = 6.
                var columns = ((size.Width / 297) + (size.Width % 297 > 0 ? 1 : 0)) * ((size.Height / 210) + (size.Height % 210 > 0 ? 1 : 0));
                var rows = ((size.Width / 210) + (size.Width % 210 > 0 ? 1 : 0)) * ((size.Height / 297) + (size.Height % 297 > 0 ? 1 : 0));
                // The orientation that needs fewer sheets is chosen: if columns exceeds rows the
                // page is 210 by 297, otherwise 297 by 210. In the example 4 < 6, so pages are 297
                // by 210. The preview grid uses floor division: max(1, 500/297) = 1 column and
                // max(1, 400/210) = 1 row.
                var pageWidth = columns > rows ? 210 : 297;
                var pageHeight = columns > rows ? 297 : 210;
                dialog.PrintPreviewControl.Columns = Math.Max(1, size.Width / pageWidth);
                dialog.PrintPreviewControl.Rows = Math.Max(1, size.Height / pageHeight);
                _fromPage = 1;
                // The last page is the smaller count, 4 in the example. The PrintPage handler
                // reads _fromPage, _toPage and _printSize from these fields.
                _toPage = (columns < rows) ? columns : rows;
                _printSize = size;
                dialog.ShowDialog();
            }
        }
        /// <summary>
        /// Осуществляет печать нескольких листов
        /// </summary>
        /// <param name="size">Размер печатаемой области в миллиметрах</param>
        /// <param name="dialog">Настройки печати</param>
        public void PrintMultiPage(Size size, System.Windows.Forms.PrintDialog dialog)
        {
            // The page counts are computed the same way as in the preview. The dialog is
            // pre-filled with pages 1 through the smaller count.
            var columns = ((size.Width / 297) + (size.Width % 297 > 0 ? 1 : 0)) * ((size.Height / 210) + (size.Height % 210 > 0 ? 1 : 0));
            var rows = ((size.Width / 210) + (size.Width % 210 > 0 ? 1 : 0)) * ((size.Height / 297) + (size.Height % 297 > 0 ? 1 : 0));
            dialog.PrinterSettings.FromPage = 1;
            dialog.PrinterSettings.ToPage = columns > rows ? rows : columns;
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                _printSize = size;
                 // A FromPage of 0 from the dialog is treated as page 1.
                 _fromPage = dialog.PrinterSettings.FromPage == 0 ? 1 : dialog.PrinterSettings.FromPage;
                _toPage = dialog.PrinterSettings.ToPage;
                // Printing starts at the chosen first page, and the PrintPage handler advances the
                // counter by one for each page.
                _printPageNumber = _fromPage;
                var printDoc = new System.Drawing.Printing.PrintDocument();
                printDoc.PrinterSettings = dialog.PrinterSettings;
                printDoc.PrintPage += new System.Drawing.Printing.PrintPageEventHandler(PrintMultiPage);
                printDoc.Print();
            }
        }

        /// <summary>
        /// Fits the whole draft onto the printable area. Silver corner marks 50 units long outline
        /// the area, and the area is turned 90 degrees when its orientation differs from the
        /// draft's. The smaller of the two axis scales keeps the aspect ratio.
        /// </summary>
        private void PrintSinglePage(object sender, System.Drawing.Printing.PrintPageEventArgs e)
        {
            e.Graphics.Clear(Color.White);
            var printRect = e.PageSettings.PrintableArea;
            // When the page is landscape but the area is reported taller than wide, its width and
            // height are swapped so the area matches the page orientation.
            if ((e.PageSettings.Landscape) && (printRect.Height > printRect.Width))
            {
                var temp = printRect.Width;
                printRect.Width = printRect.Height;
                printRect.Height = temp;
            }
            e.Graphics.DrawLine(System.Drawing.Pens.Silver, printRect.X, printRect.Y, printRect.X + 50, printRect.Y);
            e.Graphics.DrawLine(System.Drawing.Pens.Silver, printRect.X, printRect.Y, printRect.X, printRect.Y + 50);
            e.Graphics.DrawLine(System.Drawing.Pens.Silver, printRect.Right, printRect.Y, printRect.Right - 50, printRect.Y);
            e.Graphics.DrawLine(System.Drawing.Pens.Silver, printRect.Right, printRect.Y, printRect.Right, printRect.Y + 50);
            e.Graphics.DrawLine(System.Drawing.Pens.Silver, printRect.X, printRect.Bottom, printRect.X + 50, printRect.Bottom);
            e.Graphics.DrawLine(System.Drawing.Pens.Silver, printRect.X, printRect.Bottom, printRect.X, printRect.Bottom - 50);
            e.Graphics.DrawLine(System.Drawing.Pens.Silver, printRect.Right, printRect.Bottom, printRect.Right - 50, printRect.Bottom);
            e.Graphics.DrawLine(System.Drawing.Pens.Silver, printRect.Right, printRect.Bottom, printRect.Right, printRect.Bottom - 50);
            var scale = 1.0f;
            var angle = 0.0f;
            var offset = PointF.Empty;
            var isPrintRectLandscape = printRect.Width > printRect.Height;
            var isDraftLandscape = Width > Height;
            // When the orientations differ, the origin moves to the area's bottom-left corner and
            // the sides swap so that a 90-degree rotation fits the draft. For example, an 1100 by
            // 850 area for a 600 by 800 draft becomes 850 wide by 1100 tall.
            if (isPrintRectLandscape != isDraftLandscape)
            {
                printRect.Y += printRect.Height;
                var temp = printRect.Width;
                printRect.Width = printRect.Height;
                printRect.Height = temp;
                angle = 90;
            }
            // Continuing the example, scaleX = 850/600 ≈ 1.417 and scaleY = 1100/800 = 1.375, so
            // the scale is 1.375. Then offset.X = (600 - 850/1.375)/2 ≈ -9.1 and offset.Y = 0,
            // which centres the draft along the axis that has spare room.
            var scaleX = printRect.Width / Width;
            var scaleY = printRect.Height / Height;
            scale = (scaleX < scaleY) ? scaleX : scaleY;
            offset.X = (Width - (printRect.Width / scale)) / 2f;
            offset.Y = (Height - (printRect.Height / scale)) / 2f;
            Render(e.Graphics, printRect, null, angle, scale, offset);
        }
        /// <summary>
        /// Prints one tile per call. It picks the page size by the same rule as the preview and
        /// finds the tile's column and row from _printPageNumber. It then shrinks the draft to one
        /// page and scales and shifts every layer entity so that tile lands at the origin. After
        /// PrintSinglePage prints it, the moves and the scaling are undone.
        /// </summary>
        private void PrintMultiPage(object sender, System.Drawing.Printing.PrintPageEventArgs e)
        {
            var columns = ((_printSize.Width / 297) + (_printSize.Width % 297 > 0 ? 1 : 0)) * ((_printSize.Height / 210) + (_printSize.Height % 210 > 0 ? 1 : 0));
            var rows = ((_printSize.Width / 210) + (_printSize.Width % 210 > 0 ? 1 : 0)) * ((_printSize.Height / 297) + (_printSize.Height % 297 > 0 ? 1 : 0));
            var pageWidth = columns > rows ? 210 : 297;
            var pageHeight = columns > rows ? 297 : 210;
            var pageCountX = _printSize.Width / pageWidth + ((_printSize.Width % pageWidth) > 0 ? 1 : 0);
            // Pages are numbered row by row from 1. For example, with pageCountX = 2, page 3 gives
            // pageY = 1 and pageX = 0.
            var pageY = (_printPageNumber - 1) / pageCountX;
            var pageX = (_printPageNumber - 1) - (pageY * pageCountX);
            var size = Size;
            try
            {
                // Dividing the integer print size by the float draft size gives float ratios. The
                // smaller ratio fits the draft into the print area: a 500 by 400 area over an 800
                // by 600 draft gives min(0.625, 0.667) = 0.625.
                var scaleX = _printSize.Width / Width;
                var scaleY = _printSize.Height / Height;
                var scale = Math.Min(scaleX, scaleY);
                // The draft is resized to a single page so that PrintSinglePage fits just one
                // tile. The finally block restores the original size even if printing throws.
                Width = pageWidth;
                Height = pageHeight;
                foreach (var layer in Layers)
                    foreach (var entity in layer)
                    {
                        entity.Scale(PointF.Empty, scale);
                        entity.Move(-pageWidth * pageX, -pageHeight * pageY);
                    }
                PrintSinglePage(sender, e);
                // The shift and the scaling are reversed in the opposite order, so entities return
                // to their original places up to floating-point rounding.
                foreach (var layer in Layers)
                    foreach (var entity in layer)
                    {
                        entity.Move(pageWidth * pageX, pageHeight * pageY);
                        entity.Scale(PointF.Empty, 1 / scale);
                    }
            }
            finally
            {
                Size = size;
            }
            // The counter is compared and then incremented, so pages from _printPageNumber through
            // _toPage are printed. After the last page it resets to _fromPage, so a new print pass
            // starts from the first page again.
            e.HasMorePages = ((_printPageNumber++ < _toPage));
            if (!e.HasMorePages)
                _printPageNumber = _fromPage;
        }

        /// <summary>
        /// Получает список используемых в заданном массиве объектов спецификаций блоков
        /// </summary>
        /// <param name="draft">Чертеж, который содержит объекты</param>
        /// <param name="entities">Массив объектов, из которого получить список спецификаций</param>
        /// <returns>Список спецификаций, используемых в объектах заданного массива объектов</returns>
        public static List<BlockSpecification> GetUsedBlocks(Draft draft, Entity[] entities)
        {
            // First collects the specifications used directly by the given entities, then walks
            // the growing list so blocks nested inside those specifications are added too. The
            // index loop picks up entries appended during the walk, and GetBlocks' IndexOf check
            // prevents repeats, so a cycle of specifications still ends.
            var list = new List<BlockSpecification>();
            GetBlocks(list, entities);
            for (var i = 0; i < list.Count; i++) GetBlocks(list, list[i]);
            return list;
        }

        #endregion
    }
}

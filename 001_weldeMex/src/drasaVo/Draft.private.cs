/*
 * Performs the draft's private upkeep: pruning specifications that no layer reaches, rebuilding
 * the texture and font tables so equal items are shared, relinking cloned entities, running
 * parameterized blocks, and pulling externally stored specifications in from library files during
 * Read. Correct chains the pruning and the two rebuilds and runs before Write and Clone. A static
 * counter supplies internal IDs to drafts and specifications on their first save.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;

namespace weldeMex.drasaVo
{
    public partial class Draft
    {
        #region Const

        /// <summary>
        /// Initialize stamps new drafts with this version string, and Read overwrites it with the
        /// value stored in the file.
        /// </summary>
        private const string CURRENT_VERSION = "v2.0";

        #endregion

        #region Field

        /// <summary>
        /// The counter is shared by all drafts and specifications and is incremented on each first
        /// save. Its starting value comes from the clock's binary form when the class is first
        /// used.
        /// </summary>
        internal static ulong _internalID = (ulong)DateTime.Now.ToBinary();

        /// <summary>
        /// These four print fields carry the page range, the print area and the current page
        /// between the public print methods and the PrintPage handler.
        /// </summary>
        private int _fromPage;
        private int _toPage;
        private Size _printSize;
        private int _printPageNumber;
        private BlockSpecifications _blocks;
        private Textures _textures;
        private Fonts _fonts;
        private Layers _layers;
        /// <summary>
        /// Set by RenderLayer and kept after it returns; it is internal, so other classes in the
        /// assembly can read it.
        /// </summary>
        internal Matrix _matrix;

        #endregion

        #region Private methods

        /// <summary>
        /// Корректирует чертеж
        /// </summary>
        private void Correct()
        {
            // Blocks are pruned before CorrectTextures walks the specifications, so textures used
            // only by removed specifications drop out of the rebuilt table.
            this.KillUnusedBlocks();
            this.CorrectTextures();
            this.CorrectFonts();
        }
        /// <summary>
        /// Удаляет неиспользуемые спецификации блоков
        /// </summary>
        private void KillUnusedBlocks()
        {
            var entities = new List<Entity>();
            // Only layer entities count as roots, so a specification reached only through another
            // unused specification is removed as well.
            foreach (var layer in Layers) entities.AddRange(layer);
            var usedBlocks = Draft.GetUsedBlocks(this, entities.ToArray());
            // The specifications are copied to an array so that removing them does not change the
            // collection being enumerated.
            var blocks = new BlockSpecification[Blocks.Count];
            Blocks.CopyTo(blocks, 0);
            foreach (var block in blocks)
                if (usedBlocks.IndexOf(block) == -1) Blocks.Remove(block);
        }
        /// <summary>
        /// Adds each Block's specification once, in first-seen order. Other entities are skipped,
        /// and nested blocks are left to the caller's loop.
        /// </summary>
        private static void GetBlocks(List<BlockSpecification> list, ICollection<Entity> entities)
        {
            foreach (var entity in entities)
            {
                var block = entity as Block;
                if (block != null && list.IndexOf(block.Specification) == -1) list.Add(block.Specification);
            }
        }
        /// <summary>
        /// Корректирует текстуры
        /// </summary>
        private void CorrectTextures()
        {
            // The table is rebuilt from scratch, so textures that no entity uses are left out.
            // When Find returns a match, the background is switched to that texture; otherwise the
            // background's own texture is added.
            var textures = new Textures();
            foreach (var layer in Layers)
                foreach (var entity in layer)
                    CheckTexture(entity, textures);
            foreach (var spec in Blocks)
                foreach (var entity in spec)
                    CheckTexture(entity, textures);
            Textures = textures;
        }
        private void CheckTexture(Entity entity, Textures textures)
        {
            var background = entity.Background as TextureBackground;
            if (background != null)
            {
                var texture = textures.Find(background.Texture);
                if (texture == null)
                    textures.Add(background.Texture);
                else
                    background.Texture = texture;
                // Every texture background is pointed at the new table, which CorrectTextures then
                // installs as Textures.
                background.Textures = textures;
            }
            // Parameterized blocks are recursed into through their own entities, whereas plain
            // blocks are covered by the specification loop in CorrectTextures.
            var block = entity as ParameterizedBlock;
            if (block != null)
                foreach (var blockEntity in block)
                    CheckTexture(blockEntity, textures);
        }
        /// <summary>
        /// Корректирует шрифты
        /// </summary>
        private void CorrectFonts()
        {
            // Fonts are keyed by family, size and style, so equal fonts collapse to one shared
            // instance. Fonts in the old table that no entity uses are disposed before the table
            // is refilled.
            var fonts = new Hashtable();
            foreach (var layer in Layers)
                foreach (var entity in layer)
                    CheckEntity(entity, fonts);
            foreach (Font font in Fonts) if (!fonts.ContainsValue(font)) font.Dispose();
            Fonts.Clear();
            foreach (Font font in fonts.Values) Fonts.Add(font);
        }
        private void CheckEntity(Entity entity, Hashtable fonts)
        {
            var stringEntity = entity as StringEntity;
            if (stringEntity != null)
            {
                // Each string entity is pointed at this draft's Fonts table, which CorrectFonts
                // clears and refills after the walk.
                stringEntity.Fonts = Fonts;
                var key = FontToKey(stringEntity.Font);
                if (fonts.ContainsKey(key))
                    stringEntity.Font = (Font)fonts[key];
                else
                    fonts.Add(key, stringEntity.Font);
                return;
            }
            var block = entity as Block;
            if (block != null)
                foreach (var blockEntity in block.Specification)
                    CheckEntity(blockEntity, fonts);
        }
        private string FontToKey(Font font)
        {
            // The key is a plain concatenation: for example, family Sans, size 10 and style 1 give
            // "Sans101".
            return font.FontFamily.Name + font.Size.ToString() + ((int)font.Style).ToString();
        }

        /// <summary>
        /// Преобразует спецификации и экземпляры блоков согласно алгоритму параметризации
        /// </summary>
        public void Parameterize(ParameterizedBlock[] blocks)
        {
            // A block whose Parameterize throws is skipped. The catch goes back to the outer loop,
            // and the inner loop resumes at the next index because i was already advanced. The
            // outer loop ends once every block has been tried, or at once for an empty array.
            var i= -1;
            while (true)
            {
                try
                {
                    while (++i < blocks.Length)
                        blocks[i].Parameterize();
                }
                catch
                {
                    continue;
                }
                break;
            }
        }

        /// <summary>
        /// Получает количество экземпляров используемых в чертеже блоков
        /// </summary>
        /// <param name="spec">Спецификация блоков, используемых в чертеже</param>
        /// <returns>Количество экземпляров блоков</returns>
        public int BlockCount(BlockSpecification spec)
        {
            // Counts only top-level layer blocks whose SpecificationID matches, not instances
            // nested inside specifications.
            var count = 0;
            foreach (var layer in Layers)
                foreach (var entity in layer)
                {
                    var block = entity as Block;
                    if (block != null && block.SpecificationID == spec.ID) count++;
                }
            return count;
        }

        /// <summary>
        /// Only layer entities are scanned, so parameterized blocks nested within specifications
        /// are not returned.
        /// </summary>
        public ParameterizedBlock[] GetParamBlocks()
        {
            var result = new List<ParameterizedBlock>();
            foreach (var layer in Layers)
                foreach (var entity in layer)
                {
                    var block = entity as ParameterizedBlock;
                    if (block != null) result.Add(block);
                }
            return result.ToArray();
        }

        /// <summary>
        /// Производит чтение внешнего блока
        /// </summary>
        /// <param name="library">Путь к библиотеке</param>
        /// <param name="specificationID">Уникальный номер</param>
        protected virtual Draft ReadExternalBlock(string library, string specificationID)
        {
            // The library begins with a version string that must equal "1.0", then a boolean that
            // is skipped, then a count of top-level entries, each parsed by ReadDraft. The first
            // match is returned, and null means the ID was not found. A missing library file
            // throws out of Open.
            using (var sr = new FileStream(library, FileMode.Open))
            using (var reader = new BinaryReader(sr))
            {
                var version = reader.ReadString();
                if (version != "1.0") return null;
                reader.ReadBoolean();
                var count = reader.ReadInt32();
                while (count-- > 0)
                {
                    var result = ReadDraft(reader, specificationID);
                    if (result != null) return result;
                }
                return null;
            }
        }

        /// <summary>
        /// Разрешение ссылок на внешние блоки
        /// </summary>
        private void ResolveExternalBlocks()
        {
            // A snapshot is iterated because resolving a specification can add new entries to
            // Blocks.
            var specs = new BlockSpecification[Blocks.Count];
            Blocks.CopyTo(specs, 0);
            foreach (var spec in specs)
            {
                if (spec.ExternalLibrary == null) continue;
                var defDraft = ReadExternalBlock(spec.ExternalLibrary, spec.ID);
                if (defDraft == null) continue;
                foreach (var eSpec in defDraft.Blocks)
                {
                    // The matching specification receives clones of the library's entities and,
                    // when parameterized, its code and properties. Other library specifications
                    // are added as clones only if their ID is not already present, which brings in
                    // the definitions they depend on.
                    if (eSpec.ID == spec.ID)
                    {
                        foreach (var e in eSpec) spec.Add(e.Clone());
                        if (spec is ParameterizedBlockSpecification)
                            CopyParameterizedProperties((ParameterizedBlockSpecification)eSpec, (ParameterizedBlockSpecification)spec);
                    }
                    else if (Blocks.Find(eSpec.ID) == null)
                        Blocks.Add((BlockSpecification)eSpec.Clone());
                }
            }
        }

        /// <summary>
        /// Reads one library entry recursively. A flag of 0 marks a group with a name and a child
        /// count; any other value marks a named draft. A draft matches when its first layer's first
        /// entity is a Block with the requested ID, and entries that do not match are still read in
        /// full to advance the stream.
        /// </summary>
        private Draft ReadDraft(BinaryReader reader, string specificationID)
        {
            if (reader.ReadInt32() == 0)
            {
                reader.ReadString();
                var n = reader.ReadInt32();
                while (n-- > 0)
                {
                    var result = ReadDraft(reader, specificationID);
                    if (result != null) return result;
                }
            }
            else
            {
                reader.ReadString();
                var subDraft = new Draft();
                subDraft.Read(reader);
                if (subDraft.Layers.Count > 0 && subDraft.Layers[0].Count > 0)
                    if (subDraft.Layers[0][0] is Block && ((Block)subDraft.Layers[0][0]).SpecificationID == specificationID)
                        return subDraft;
            }
            return null;
        }
        private void CopyParameterizedProperties(ParameterizedBlockSpecification source, ParameterizedBlockSpecification dest)
        {
            // Properties are cloned and appended to the existing ones. Code is shared by
            // reference, while InsertAs and DefaultSize are copied as values.
            foreach (var p in source.Properties) dest.Properties.Add(p.Clone());
            dest.Code = source.Code;
            dest.InsertAs = source.InsertAs;
            dest.DefaultSize = source.DefaultSize;
        }

        internal Region CalcDraftRegion(RectangleF rectangle, PointF offset, float scale, float angle)
        {
            // Gives the draft's bounds on screen: the target origin shifted back by offset times
            // scale, sized by the scaled draft. For example, a rectangle at (10,20), offset (5,0),
            // scale 2 and an 800 by 600 draft give (0,20,1600,1200) before the intersection.
            var draftRectangle = new RectangleF(rectangle.X - offset.X * scale, rectangle.Y - offset.Y * scale, Width * scale,
                Height * scale);
            var clipRegion = new Region(draftRectangle);
            clipRegion.Intersect(rectangle);
            // The region is rotated by the negative angle about the target's top-left corner.
            if (angle != 0) using (var matrix = new Matrix()) { matrix.RotateAt(-angle, rectangle.Location); clipRegion.Transform(matrix); }
            return clipRegion;
        }

        /// <summary>
        /// Инициализирует чертеж
        /// </summary>
        private void Initialize()
        {
            // The collections are set through the properties, so they pass the null checks. The
            // metadata strings start empty so that Write has values to write.
            Blocks = new BlockSpecifications();
            Textures = new Textures();
            Fonts = new Fonts();
            Layers = new Layers();
            Size = new SizeF(800, 600);
            Version = CURRENT_VERSION;
            Author = "";
            Created = "";
            Copyright = "";
            internalID = 0;
        }
        private ImageFormat ImageFormatFromExtension(string ext)
        {
            // Case is ignored by upper-casing the extension, and any extension not listed falls
            // back to BMP.
            switch (ext.ToUpper())
            {
                case ".BMP":
                    return ImageFormat.Bmp;
                case ".GIF":
                    return ImageFormat.Gif;
                case ".JPG":
                case ".JPEG":
                    return ImageFormat.Jpeg;
                case ".PNG":
                    return ImageFormat.Png;
                case ".TIF":
                case ".TIFF":
                    return ImageFormat.Tiff;
                case ".EMF":
                    return ImageFormat.Emf;
                case ".WMF":
                    return ImageFormat.Wmf;
                case ".ICO":
                    return ImageFormat.Icon;
                default:
                    return ImageFormat.Bmp;
            }
        }

        /// <summary>
        /// Maps one entity onto the clone: texture and font by their position in this draft's
        /// tables, and block specification by ID. It therefore needs the entity's texture and font
        /// to be present in this draft's tables.
        /// </summary>
        private void CorrectReferences(Entity entity, Draft draft)
        {
            var background = entity.Background as TextureBackground;
            if (background != null)
            {
                var index = Textures.IndexOf(background.Texture);
                background.Texture = draft.Textures[index];
            }
            var text = entity as StringEntity;
            if (text != null)
            {
                var index = Fonts.IndexOf(text.Font);
                text.Font = draft.Fonts[index];
            }
            var block = entity as Block;
            if (block != null)
            {
                block.Specification = draft.Blocks.Find(block.SpecificationID);
                block.Draft = draft;
            }
        }

        #endregion
    }
}

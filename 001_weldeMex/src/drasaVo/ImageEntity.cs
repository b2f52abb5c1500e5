/*
 * Draws a bitmap texture with its corner at Location, stretched by ScaleX and ScaleY, as a draft
 * entity that can be transformed, cloned, compared and serialized. Size derives the drawn extent
 * from the bitmap's pixel size and the two scales. GetPath and Render both rely on Size, and Scale
 * keeps it in step by multiplying the scales. WriteProperties and ReadProperties must keep the
 * same field order: base data, ScaleX, ScaleY, a presence flag, then the texture.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;

namespace weldeMex.drasaVo
{
    /// <summary>
    /// Картинка: растровое изображение с левым верхним углом в Location, растянутое по осям на
    /// ScaleX и ScaleY. Изображение хранится в самом объекте (как текстура, в Base64).
    /// </summary>
    public class ImageEntity : Entity
    {
        public Texture Texture { get; set; }
        public float ScaleX { get; set; }
        public float ScaleY { get; set; }

        public ImageEntity()
            : base(ENTITY_IMAGE)
        {
            // Both scales start at 1, so the image is drawn at its pixel size until it is scaled.
            ScaleX = ScaleY = 1;
        }

        public ImageEntity(string fileName)
            : this()
        {
            Texture = new Texture(fileName);
        }

        protected override void Init()
        {
            base.Init();
            Name = "Изображение";
        }

        public SizeF Size
        {
            get
            {
                // With no texture or bitmap the size is empty. For example, a 100×50 bitmap with
                // ScaleX 2 and ScaleY 0.5 gives 200×25.
                if (Texture == null || Texture.Bitmap == null) return SizeF.Empty;
                return new SizeF(Texture.Bitmap.Width * ScaleX, Texture.Bitmap.Height * ScaleY);
            }
        }

        public override GraphicsPath GetPath()
        {
            GraphicsPath path = new GraphicsPath();
            // The outline is an axis-aligned rectangle in draft coordinates, with no matrix
            // applied.
            path.AddRectangle(new RectangleF(Location, Size));
            return path;
        }

        public override void Render(Graphics graphics, Matrix matrix)
        {
            if (Texture != null && Texture.Bitmap != null)
            {
                // Левый верхний, правый верхний и левый нижний углы задают положение картинки.
                PointF[] corners = { Location, new PointF(X + Size.Width, Y), new PointF(X, Y + Size.Height) };
                // Transforming the three corners, rather than the bitmap, lets DrawImage map the
                // picture onto the resulting parallelogram, so rotation and skew in the matrix
                // carry over to it.
                if (matrix != null) matrix.TransformPoints(corners);
                graphics.DrawImage(Texture.Bitmap, corners);
            }
            // The base rendering runs after the picture is drawn and also runs when there is no
            // bitmap.
            base.Render(graphics, matrix);
        }

        public override void Scale(PointF center, float scale)
        {
            base.Scale(center, scale);
            // Base scaling runs first, then the stretch factors are multiplied: ScaleX 1.5 scaled
            // by 2 becomes 3, doubling the drawn width.
            ScaleX *= scale;
            ScaleY *= scale;
        }

        public override Entity Clone()
        {
            ImageEntity clone = (ImageEntity)base.Clone();
            // The texture is cloned separately so the copy does not hold the same Texture object,
            // which Dispose on either one would otherwise release for both.
            if (Texture != null) clone.Texture = (Texture)Texture.Clone();
            return clone;
        }

        public override void Dispose()
        {
            base.Dispose();
            if (Texture != null) Texture.Dispose();
        }

        public override bool IsEqual(Entity entity)
        {
            bool equal = base.IsEqual(entity);
            if (equal)
            {
                ImageEntity image = entity as ImageEntity;
                // Two null textures count as equal, while one null and one present texture do not.
                equal = image != null && image.ScaleX == ScaleX && image.ScaleY == ScaleY &&
                    (Texture == null ? image.Texture == null : image.Texture != null && Texture.IsEqual(image.Texture));
            }
            return equal;
        }

        public override int[] GetProperties()
        {
            return new int[] { Property.ID_ID, Property.ID_LOCATION, Property.ID_IMAGE_SCALE_X, Property.ID_IMAGE_SCALE_Y };
        }

        protected override void WriteProperties(BinaryWriter writer)
        {
            base.WriteProperties(writer);
            writer.Write(ScaleX);
            writer.Write(ScaleY);
            // The flag is written before the texture so ReadProperties knows whether texture data
            // follows.
            writer.Write(Texture != null);
            if (Texture != null) Texture.Write(writer);
        }

        protected override void ReadProperties(BinaryReader reader)
        {
            base.ReadProperties(reader);
            ScaleX = reader.ReadSingle();
            ScaleY = reader.ReadSingle();
            if (reader.ReadBoolean())
            {
                Texture = new Texture();
                Texture.Read(reader);
            }
            else
                Texture = null;
        }
    }
}

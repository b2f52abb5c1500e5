/*
 * Keeps a font setting as a System.Drawing.Font, defaulting to a 10-point generic sans-serif font,
 * and writes it to and reads it from a binary stream after the base property data. Assign copies
 * the font by cloning it, Swap exchanges the two font references, and equality adds a Font
 * comparison to the base check.
 */
using System;
using System.IO;

namespace weldeMex.drasaVo
{
	public class PropertyFont : Property
	{
		public System.Drawing.Font Value {get; set;}

		public PropertyFont() : base(Property.TYPE_FONT)
		{
			SetDefaultFont();
		}

		public override void Write(BinaryWriter writer)
		{
			base.Write(writer);
			// A leading int flag says whether font data follows: 0 means none, 1 means the family
			// name, the size and the style as an int.
			if (Value == null) writer.Write(0);
			else
			{
				writer.Write(1);
				writer.Write(Value.FontFamily.Name);
				writer.Write(Value.Size);
				writer.Write((int)Value.Style);
			}
		}

		public override void ReadProperties(BinaryReader reader)
		{
			base.ReadProperties(reader);
			
            // A 0 flag means no font was written, so the default font is restored rather than
            // keeping whatever Value held before.
            if (reader.ReadInt32() == 0)
            {
                SetDefaultFont();
                return;
            }

            String  family = reader.ReadString();
			float size = reader.ReadSingle();
			System.Drawing.FontStyle style = (System.Drawing.FontStyle)reader.ReadInt32();
			Value = new System.Drawing.Font(family, size, style);
		}

		private void SetDefaultFont()
		{
			Value = new System.Drawing.Font(System.Drawing.FontFamily.GenericSansSerif, 10F);
		}

		/// <summary>
		/// Disposes the target's current font before giving it a clone, so the two properties end
		/// up holding separate Font instances.
		/// </summary>
		public override void AssignTo(Property property)
		{
			((PropertyFont)property).Value.Dispose();
			((PropertyFont)property).Value = (System.Drawing.Font)this.Value.Clone();
		}

        public override void Swap(Property property)
		{
			System.Drawing.Font font = this.Value;
			this.Value = ((PropertyFont)property).Value;
			((PropertyFont)property).Value = font;
		}

        public override bool IsEqual(Property property)
		{
			bool result = base.IsEqual(property);

			if (result)
			{
				PropertyFont p = property as PropertyFont;
				result = (p != null) && (this.Value.Equals(p.Value));
		
			}
			return result;
		}
	}
}

/*
 * Property holding a ContentAlignment value, defaulting to TopLeft. Write and ReadProperties first
 * handle the base fields, then the value as an int, so the two orders must stay matched. AssignTo
 * and Swap cast the other property directly and expect a PropertyAlignment, while IsEqual tests
 * the type first.
 */
using System.Drawing;
using System.IO;

namespace weldeMex.drasaVo
{
    public class PropertyAlignment : Property
    {
        public ContentAlignment Value { get; set; }
        public PropertyAlignment()
            : base(Property.TYPE_ALIGNMENT)
        {
            this.Value = ContentAlignment.TopLeft;
        }
        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);
            writer.Write((int)this.Value);
        }
        public override void ReadProperties(BinaryReader reader)
        {
            base.ReadProperties(reader);
            // Reads the int written by Write and casts it back to ContentAlignment.
            this.Value = (ContentAlignment)reader.ReadInt32();
        }
        public override void AssignTo(Property property)
        {
            ((PropertyAlignment)property).Value = Value;
        }
        public override void Swap(Property property)
        {
            ContentAlignment clr = this.Value;
            this.Value = ((PropertyAlignment)property).Value;
            ((PropertyAlignment)property).Value = clr;
        }
        /// <summary>
        /// Equal only when the base comparison succeeds, the other is a PropertyAlignment, and the
        /// values match.
        /// </summary>
        public override bool IsEqual(Property property)
        {
            bool equal = base.IsEqual(property);
            if (equal)
            {
                PropertyAlignment other = property as PropertyAlignment;
                equal = other != null && this.Value == other.Value;
            }
            return equal;
        }
    }
}

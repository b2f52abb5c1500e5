using System.Drawing.Drawing2D;
using System.IO;

namespace weldeMex.drasaVo
{
    /// <summary>
    /// Represents a drawing's property that defines drawing's fill style.
    /// </summary>
    public class PropertyHatchStyle : Property
    {
        /// <summary>
        /// Gets or sets hatch style value.
        /// </summary>
        public HatchStyle Value { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="PropertyHatchStyle"/>.
        /// </summary>
        public PropertyHatchStyle() : base(Property.TYPE_HATCHSTYLE) 
        {
            // New instances default to BackwardDiagonal.
            Value = HatchStyle.BackwardDiagonal;
        }

        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);
            // The hatch value follows the base fields as an int, and ReadProperties reads it back
            // in the same position.
            writer.Write((int)Value);
        }

        public override void ReadProperties(BinaryReader reader)
        {
            base.ReadProperties(reader);
            // Any int is cast without a range check.
            Value = (HatchStyle)reader.ReadInt32();
        }

        /// <summary>
        /// Assigns value of this object to another property.
        /// </summary>
        /// <param name="property">Copy destination.</param>
        public override void AssignTo(Property property)
        {
            ((PropertyHatchStyle)property).Value = Value;
        }

        /// <summary>
        /// Gets the string that represents the value of this property.
        /// </summary>
        public override string ToString()
        {
            return Value.ToString();
        }
        
        /// <summary>
        /// Swaps draft's and Ex draft's value of a drawing's property.
        /// </summary>
        /// <param name="property">A property value to change with this drawing's property value.</param>
        public override void Swap(Property property)
        {
            // The argument must be a PropertyHatchStyle, otherwise the cast throws. Both instances
            // end up holding each other's value.
            HatchStyle hs = Value;
            Value = ((PropertyHatchStyle)property).Value;
            ((PropertyHatchStyle)property).Value = hs;
        }

        public override bool IsEqual(Property property)
        {
            // The value is compared only when the base properties match and the other object is a
            // PropertyHatchStyle.
            bool isEqual = base.IsEqual(property);
            if (isEqual)
            {
                PropertyHatchStyle item = property as PropertyHatchStyle;
                isEqual = (item != null &&
                    Value == item.Value);
            }
            return isEqual;
        }
    }
}

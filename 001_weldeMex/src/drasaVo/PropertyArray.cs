/*
 * Property holding an ordered list of child properties, serialized after the base header as a
 * count followed by each child's own record; children are read back through the base Read. A null
 * list and an empty list are both written as count 0, and both read back as null. Clone and
 * AssignTo copy children with Clone, so copies share no child objects with the source.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace weldeMex.drasaVo
{
    public class PropertyArray : Property
    {
        public PropertyArray()
            : base(Property.TYPE_ARRAY)
        {
        }

        public IList<Property> Value { get; set; }

        /// <summary>
        /// The count and children follow whatever base.Write emits, and ReadProperties consumes
        /// them in the same order after base.ReadProperties.
        /// </summary>
        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);

            if (Value == null)
            {
                writer.Write(0);
                return;
            }

            writer.Write(Value.Count);

            foreach (Property property in Value)
                property.Write(writer);
        }

        public override void ReadProperties(BinaryReader reader)
        {
            base.ReadProperties(reader);

            int count = reader.ReadInt32();
            if (count == 0)
            {
                Value = null;
                return;
            }

            Value = new List<Property>();

            // count-- > 0 reads exactly count children; a negative count reads none and leaves an
            // empty list.
            while (count-- > 0)
                Value.Add(Read(reader));
        }

        public override Property Clone()
        {
            PropertyArray property = new PropertyArray();

            if (Value != null)
            {
                List<Property> _value = new List<Property>();
                foreach (Property current in Value)
                    _value.Add(current.Clone());

                property.Value = _value;
            }

            return property;
        }

        /// <summary>
        /// Replaces the target's items with clones, keeping the target's own list instance when it has one.
        /// </summary>
        public override void AssignTo(Property property)
        {
            if (((PropertyArray)property).Value == null)
                ((PropertyArray)property).Value = new List<Property>();
            else
                ((PropertyArray)property).Value.Clear();

            if (Value == null)
                return;

            foreach (Property current in Value)
                ((PropertyArray)property).Value.Add(current.Clone());
        }

        /// <summary>
        /// Exchanges contents in place through a temporary copy, so both list instances keep their
        /// identity while their items move across. If either side has no list, the references are exchanged.
        /// </summary>
        public override void Swap(Property property)
        {
            PropertyArray property1 = (PropertyArray)property;
            if (Value == null || property1.Value == null)
            {
                IList<Property> temp = Value;
                Value = property1.Value;
                property1.Value = temp;
                return;
            }

            List<Property> value = new List<Property>();

            foreach (Property current in Value)
                value.Add(current);

            Value.Clear();

            foreach (Property current in property1.Value)
                Value.Add(current);

            property1.Value.Clear();

            foreach (Property current in value)
                property1.Value.Add(current);
        }

        public override bool IsEqual(Property property)
        {
            bool isEqual = base.IsEqual(property);

            if (isEqual)
            {
                PropertyArray property1 = property as PropertyArray;
                // Counts are compared with null treated as empty, so a null list matches an empty
                // one; children are then compared pairwise in order with Equals.
                isEqual = property1 != null && (property1.Value == null ? 0 : property1.Value.Count) == (Value == null ? 0 : Value.Count);
                if (isEqual)
                {
                    for (int index = 0; Value != null && index < Value.Count; ++index)
                    {
                        if (!Value[index].Equals(property1.Value[index]))
                            return false;
                    }
                }
            }

            return isEqual;
        }
    }

}

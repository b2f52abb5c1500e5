using System;
using System.Drawing;

namespace weldeMex.drasaVo
{
    /// <summary>
    /// Represents a drawing's property with X and Y components for a draft entity.
    /// </summary>
    public class PropertyPoint : Property
    {
        public PropertySingle X { get; set; }
        public PropertySingle Y { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="PropertyPoint"/>.
        /// </summary>
        public PropertyPoint() : base(Property.TYPE_POINT) 
        {
            // Each point owns its own X and Y components.
            X = new PropertySingle();
            Y = new PropertySingle();
        }

        public PointF Value
        {
            // Get builds a new PointF each time. Set writes into the existing components rather
            // than replacing them.
            get { return new PointF(X.Value, Y.Value); }
            set
            {
                X.Value = value.X;
                Y.Value = value.Y;
            }
        }

        public override Property Clone()
        {
            // X and Y are replaced with their own clones so the copy shares no component with this
            // instance.
            PropertyPoint p = (PropertyPoint)base.Clone();
            p.X = (PropertySingle)X.Clone();
            p.Y = (PropertySingle)Y.Clone();
            return p;
        }

        public override bool IsEqual(Property property)
        {
            bool isEqual = base.IsEqual(property);
            if (isEqual)
            {
                PropertyPoint item = property as PropertyPoint;
                isEqual = (item != null &&
                    X.Equals(item.X) &&
                    Y.Equals(item.Y));
            }
            return isEqual;
        }

        public override ParseResult Parse(string text)
        {
            // The text is split at the first ';'. For example, "1.5; 2" gives X "1.5" and Y " 2".
            // Text without ';' is rejected.
            int ind = text.IndexOf(';');
            if (ind == -1)
                return ParseResult.bad;

            ParseResult result = X.Parse(text.Substring(0, ind));

            // Y is parsed only after X succeeds. If Y then fails, X has already been updated.
            if (result == ParseResult.good)
            {
                result = this.Y.Parse(text.Substring(ind + 1));
                return result;
            }
            else
                return result;
        }

        public override string ToString()
        {
            // With two decimal digits, (1.5, 2) prints as "1.50; 2.00", which Parse splits back at
            // ';'. Finer digits are rounded away.
            return string.Format(Property.NumberFormat, "{0:F}; {1:F}", X.Value, Y.Value);
        }

        public override void AssignTo(Property property)
        {
            ((PropertyPoint)property).X = (PropertySingle)X.Clone();
            ((PropertyPoint)property).Y = (PropertySingle)Y.Clone();
        }

        /// <summary>
        /// Swaps draft's and Ex draft's value of a drawing's property.
        /// </summary>
        /// <param name="property">A property value to change with this drawing's property value.</param>
        public override void Swap(Property property)
        {
            // Only the numeric values are exchanged. Both objects keep their own PropertySingle
            // components.
            float x = X.Value;
            float y = Y.Value;

            X.Value = ((PropertyPoint)property).X.Value;
            Y.Value = ((PropertyPoint)property).Y.Value;

            ((PropertyPoint)property).X.Value = x;
            ((PropertyPoint)property).Y.Value = y;
        }

        /// <summary>
        /// Gets a point from draft entity.
        /// </summary>
        /// <param name="entity">A draft or Ex draft entity to get value from.</param>
        /// <param name="index">An index of the point to get.</param>
        /// <returns>A <see cref="PointF"/> value for specified entity and index.</returns>
        public static PointF GetPoint(Entity entity, int index)
        {
            // This uses the shared registry instance, and Tag selects which point of the entity is
            // read. The entry keeps this Tag and Value afterwards, so nested or concurrent use of
            // it would interfere.
            PropertyPoint prop = (PropertyPoint)Property.Properties[Property.ID_POINT];
            prop.Tag = index;
            prop.GetValue(prop, entity);
            return prop.Value;
        }

        /// <summary>
        /// Sets a point to draft entity.
        /// </summary>
        /// <param name="entity">A draft or Ex draft entity to set value.</param>
        /// <param name="index">An index of the point to set.</param>
        /// <param name="point">A <see cref="PointF"/> value to set.</param>
        public static void SetPoint(Entity entity, int index, PointF point)
        {
            PropertyPoint prop = (PropertyPoint)Property.Properties[Property.ID_POINT];
            prop.Tag = index;
            // Value must be set before SetValue, which takes the point from prop.
            prop.Value = point;
            prop.SetValue(prop, entity);
        }
    }
}

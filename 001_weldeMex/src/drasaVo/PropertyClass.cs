/*
 * Carries an arbitrary object value tagged with a subtype number that is fixed at construction.
 * Write emits only the base Property fields, so the object value itself is never serialized.
 * Assignment and equality both require matching subtypes.
 */
using System;
using System.IO;

namespace weldeMex.drasaVo
{
	public class PropertyClass : Property
	{
		public const int TYPE_OBJECT = 1;

		public object Value { get; set; }
		private int _subtype;

		public PropertyClass(int subtype) : base(Property.TYPE_CLASS)
		{
			_subtype = subtype;
		}

		public override void Write(BinaryWriter writer)
		{
			base.Write(writer);
		}

		public override void ReadProperties(BinaryReader reader)
		{
		}

		public override void AssignTo(Property property)
		{
			PropertyClass p = property as PropertyClass;
			if (p != null && p.Subtype == Subtype)
			{
				p.Value = Value;
			}
			else
			{
				throw new ArgumentException("Разные типы классов");
			}
		}

		public override void Swap(Property property)
		{
			object temp = Value;
			Value = ((PropertyClass)property).Value;
			((PropertyClass)property).Value = temp;
		}

		public override string ToString()
		{
			if (Value != null)
				return Value.ToString();
			return "";
		}

		public override Property Clone()
		{
			PropertyClass property = (PropertyClass)base.Clone();
			// Only a value that implements ICloneable gets a fresh copy here; any other value
			// stays as base.Clone left it.
			if (Value is ICloneable)
				property.Value = (Value as ICloneable).Clone();
			return property;
		}

		public override bool IsEqual(Property property)
		{
			bool result = base.IsEqual(property);
			if (result)
			{
				PropertyClass pc = property as PropertyClass;
				// object.Equals accepts null on either side, so two null values with the same
				// subtype compare equal.
				result = (pc != null && Subtype == pc.Subtype && object.Equals(Value, pc.Value));
			}
			return result;
		}

		internal int Subtype
		{
			get { return _subtype; }
		}
	}
}

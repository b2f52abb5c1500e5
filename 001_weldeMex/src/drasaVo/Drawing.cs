/*
 * Three property types that store one value each: a WrapMode, an Int64 with Min and Max bounds,
 * and a choice from a list of strings. Each writes the base data first and then its own fields,
 * and reads them back in the same order after the base fields. IsEqual first checks the base
 * comparison and then the type and fields. AssignTo and Swap move only the value part between two
 * properties of the same type.
 */
using System;
using System.Drawing.Drawing2D;
using System.IO;

namespace weldeMex.drasaVo
{
  /// <summary>
  /// Значение типа WrapMode.
  /// </summary>
  public class PropertyWrapMode : Property
  {
    /// <summary>
    /// Режим обтекания.
    /// </summary>
    public WrapMode Value { get; set; }
    
    /// <summary>
    /// Конструктор PropertyWrapMode.
    /// </summary>
    public PropertyWrapMode()
      : base(Property.TYPE_WRAPMODE)
    {
      // A new property starts at Tile until a value is assigned or read.
      Value = WrapMode.Tile;
    }

    public override void Write(BinaryWriter writer)
    {
      base.Write(writer);
      // The mode is written as Int32, so ReadProperties must read exactly four bytes in the same
      // place after the base fields.
      writer.Write((Int32)Value);
    }

    public override void ReadProperties(BinaryReader reader)
    {
      base.ReadProperties(reader);
      // Casting an Int32 to the enum does not check that the number is a defined WrapMode member.
      Value = (WrapMode)reader.ReadInt32();
    }

    public override void AssignTo(Property property)
    {
      ((PropertyWrapMode)property).Value = Value;
    }

    public override string ToString()
    {
      return Value.ToString();
    }

    public override void Swap(Property property)
    {
      WrapMode tmp = Value;
      Value = ((PropertyWrapMode)property).Value;
      ((PropertyWrapMode)property).Value = tmp;
    }

    public override bool IsEqual(Property property)
    {
      bool result = base.IsEqual(property);
      if (result)
      {
        PropertyWrapMode property1 = property as PropertyWrapMode;
        // Comparing with a property of another type gives false rather than an exception.
        result = (property1 != null && Value == property1.Value);
      }
      return result;
    }
  }

  /// <summary>
  /// Значение типа Int64.
  /// </summary>
  public class PropertyInt64 : Property
  {
    /// <summary>
    /// Значение.
    /// </summary>
    public Int64 Value { get; set; }

    /// <summary>
    /// Минимальное значение.
    /// </summary>
    public Int64 Min { get; set; }

    /// <summary>
    /// Максимальное значение.
    /// </summary>
    public Int64 Max { get; set; }

    /// <summary>
    /// Конструктор PropertyInt64.
    /// </summary>
    public PropertyInt64()
      : base(Property.TYPE_INT64)
    {
      // These bounds cover the full Int64 range, so Parse accepts any number that fits until
      // narrower limits are set.
      Min = Int64.MinValue;
      Max = Int64.MaxValue;
    }

    public override void Write(BinaryWriter writer)
    {
      base.Write(writer);
      // The order Value, Min, Max must match ReadProperties.
      writer.Write(Value);
      writer.Write(Min);
      writer.Write(Max);
    }

    public override void ReadProperties(BinaryReader reader)
    {
      base.ReadProperties(reader);
      Value = reader.ReadInt64();
      Min = reader.ReadInt64();
      Max = reader.ReadInt64();
    }

    /// <summary>
    /// The bounds are inclusive. With Min 0 and Max 100, "150" gives aboveMax, "abc" gives bad, and
    /// in both cases Value is left unchanged, while "42" sets Value to 42 and gives good.
    /// </summary>
    public override ParseResult Parse(string text)
    {
      Int64 x;

      if (Int64.TryParse(text, out x))
      {
        if (x < Min)
          return ParseResult.belowMin;

        if (x > Max)
          return ParseResult.aboveMax;

        Value = x;
        return ParseResult.good;
      }

      return ParseResult.bad;
    }

    public override string ToString()
    {
      return Value.ToString();
    }

    public override void FromString(string @string, FromStringEnum type)
    {
      // Unlike Parse, this uses Int64.Parse, which throws on text that is not a number or is out
      // of range. It also does not check Min and Max.
      Int64 tmp = Int64.Parse(@string);
      switch (type)
      {
        case FromStringEnum.value:
          Value = tmp;
          break;
        case FromStringEnum.min:
          Min = tmp;
          break;
        case FromStringEnum.max:
          Max = tmp;
          break;
      }
    }

    /// <summary>
    /// Only Value is copied here and in Swap, while IsEqual also compares Min and Max.
    /// </summary>
    public override void AssignTo(Property property)
    {
      ((PropertyInt64)property).Value = Value;
    }

    public override void Swap(Property property)
    {
      Int64 tmp = Value;
      Value = ((PropertyInt64)property).Value;
      ((PropertyInt64)property).Value = tmp;
    }

    public override bool IsEqual(Property property)
    {
      bool result = base.IsEqual(property);
      if (result)
      {
        PropertyInt64 property1 = property as PropertyInt64;
        result = (
          property1 != null  && 
          Value == property1.Value && 
          Min == property1.Min && 
          Max == property1.Max
          );
      }
      return result;
    }
  }

  /// <summary>
  /// Значение из набора возможных строк.
  /// </summary>
  public class PropertyEnum : Property
  {
    /// <summary>
    /// Набор возможных значений.
    /// </summary>
    public string[] PossibleValues { get; set; }

    /// <summary>
    /// Индекс текущего значения.
    /// </summary>
    public int CurrentIndex 
    {
      get { return _currentIndex; }
      
      set
      {
        // -1 means no selection. With no list only -1 is accepted; with a list the range is -1 to
        // Length-1. For example, a list of 3 accepts -1, 0, 1 and 2, and 3 throws.
        if (PossibleValues == null && value != -1)
          throw new ArgumentException();
        if (PossibleValues != null && (value < -1 || value >= PossibleValues.Length))
          throw new ArgumentException();
        _currentIndex = value;
      }
    }
    int _currentIndex = -1;

    /// <summary>
    /// Текущее значение.
    /// </summary>
    public string Value
    {
      get 
      {
        // With no selection, Value and ToString return null.
        if (CurrentIndex == -1)
          return null; 
        return PossibleValues[CurrentIndex];
      }
    }
    
    /// <summary>
    /// Конструктор PropertyEnum.
    /// </summary>
    public PropertyEnum()
      : base(Property.TYPE_ENUM)
    {
    }

    public override void Write(BinaryWriter writer)
    {
      base.Write(writer);
      
      // A null list is written as count 0, so it reads back as an empty array, not as null.
      if (PossibleValues == null)
        writer.Write(0);
      else
      {
        writer.Write(PossibleValues.Length);
        foreach (string value in PossibleValues)
          writer.Write(value);
      }
      // The index goes after the list, so that on reading the setter checks it against the rebuilt
      // list.
      writer.Write(CurrentIndex);
    }

    public override void ReadProperties(BinaryReader reader)
    {
      base.ReadProperties(reader);
      PossibleValues = null;
      int length = reader.ReadInt32();
      
      // A stored count of 0 gives an empty array, and the index that follows must then be -1, or
      // the setter throws.
      PossibleValues = new string[length];
      for (int i = 0; i < length; i++)
        PossibleValues[i] = reader.ReadString();
      CurrentIndex = reader.ReadInt32();
    }
           
    /// <summary>
    /// Получает индекс заданного текста.
    /// </summary>
    /// <param name="value">текст, индекс которой ищется</param>
    /// <returns>найденный индекс</returns>
    public int IndexOf(string value)
    {
      if (PossibleValues != null)
        for (int i = 0; i < PossibleValues.Length; i++)
          if (PossibleValues[i] == value)
            return i;
      return -1;
    }

    /// <summary>
    /// Only exact matches count, and the first one wins. If nothing matches, the current index
    /// stays as it is and the result is bad.
    /// </summary>
    public override ParseResult Parse(string text)
    {
      if (PossibleValues != null)
        for (int i = 0; i < PossibleValues.Length; i++)
          if (PossibleValues[i] == text)
          {
            CurrentIndex = i;
            return ParseResult.good;
          }

      return ParseResult.bad;
    }

    public override string ToString()
    {
      return Value;
    }

    /// <summary>
    /// The list is set before the index, so the index is checked against the new list.
    /// </summary>
    public override void AssignTo(Property property)
    {
      ((PropertyEnum)property).PossibleValues = PossibleValues;
      ((PropertyEnum)property).CurrentIndex = CurrentIndex;
    }

    public override void Swap(Property property)
    {
      Int32 tmp = CurrentIndex;
      // Each index is checked against the list of the property that receives it, so an index past
      // the end of the other list throws ArgumentException.
      CurrentIndex = ((PropertyEnum)property).CurrentIndex;
      ((PropertyEnum)property).CurrentIndex = tmp;
    }

    public override bool IsEqual(Property property)
    {
      bool result = base.IsEqual(property);
      if (result)
      {
        PropertyEnum property2 = property as PropertyEnum;
        // A null list equals an empty one, as both are written as an empty list.
        result =
          (property2 != null) &&
          CurrentIndex == property2.CurrentIndex &&
          (PossibleValues ?? new string[0]).Length == (property2.PossibleValues ?? new string[0]).Length;

        // The entries are compared only after the counts match. When this list is null, the other
        // one is null or empty, and there is nothing to loop over.
        if (result && PossibleValues != null)
          for (int i = 0; i < PossibleValues.Length; i++)
            if (PossibleValues[i] != property2.PossibleValues[i])
              return false; ;
      }
      return result;
    }
  }
}

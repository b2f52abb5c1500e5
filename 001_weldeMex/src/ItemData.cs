/*
 * Models tag items. A common base stores identifiers, unit, formula, flags, a device byte, a
 * 16-bit id and optional calculation info, and typed subclasses add limits and formats. Each write
 * calls the base first and read mirrors it field for field, so the stream holds node data, the
 * archive list, item fields, then subclass fields. The id's high nibble encodes the value type:
 * getMask turns a type name or image index into that code and getType reads it back, matching the
 * tables DeviceData.getID allocates from.
 */
using System;
using System.Collections.Generic;
using System.IO;
using weldeMex.KS;
using System.Windows.Forms;

namespace weldeMex
{
    public class ItemData : ArchiveInfoNodeData
    {
        public string itemID = "";
        public string progID = "";
        public string uom = "";
        public bool isHidden;
        public string formula = "";
        public FaultRepairState faultRepair;
        public ItemHistory faultRepairHistory;
        public byte device;
        public ushort id;
        public CalcInfo calcInfo;
        public bool isManual;

        /// <summary>
        /// Copies item fields onto another ItemData, which may be a different subclass; a target
        /// that is not an ItemData gets only the base copy.
        /// </summary>
        public override void CopyTo(NodeData data)
        {
            base.CopyTo(data);
            var item = data as ItemData;
            if (item != null)
            {
                item.itemID = this.itemID;
                item.progID = this.progID;
                // The unit is copied only when the target is an integer or floating-point item, so
                // converting to a bool, string or date-time item leaves the target's unit as it
                // was.
                if (data is IntItemData || data is FloatItemData)
                {
                    item.uom = this.uom;
                }
                item.isHidden = this.isHidden;
                item.formula = this.formula;
                // These fields and the ones below are assigned as they are, with no Clone call.
                item.faultRepair = this.faultRepair;
                item.faultRepairHistory = this.faultRepairHistory;
                item.device = this.device;
                item.id = this.id;
                item.calcInfo = this.calcInfo;
                item.isManual = this.isManual;
            }
        }

        /// <summary>
        /// faultRepair and faultRepairHistory are not written, so they do not survive a save and
        /// load. The order of fields here must match read exactly.
        /// </summary>
        public override void write(BinaryWriter writer)
        {
            base.write(writer);
            writer.Write(itemID);
            writer.Write(progID);
            writer.Write(uom);
            writer.Write(isHidden);
            writer.Write(isManual);
            writer.Write(formula);
            writer.Write(device);
            writer.Write(id);
            // An Int32 flag, 0 or 1, tells read whether a CalcInfo block follows.
            if (calcInfo == null)
            {
                writer.Write(0);
            }
            else
            {
                writer.Write(1);
                calcInfo.Write(writer);
            }
        }

        public override void read(BinaryReader reader)
        {
            base.read(reader);
            itemID = reader.ReadString();
            progID = reader.ReadString();
            uom = reader.ReadString();
            isHidden = reader.ReadBoolean();
            isManual = reader.ReadBoolean();
            formula = reader.ReadString();
            device = reader.ReadByte();
            id = reader.ReadUInt16();
            // Any flag other than 1 skips CalcInfo and leaves calcInfo as it was, so a stream
            // written with a null calcInfo reads back without one.
            if (reader.ReadInt32() == 1)
            {
                calcInfo = CalcInfo.Read(reader);
            }
        }

        /// <summary>
        /// Maps a type name to the 4-bit type code placed in the top of an id; unknown names throw.
        /// The name can be a .NET primitive type name or one of the default tag names set by the
        /// item subclass constructors. For example, "Int32" and IntItemData's default name both
        /// give 0x7000.
        /// </summary>
        public static ushort getMask(string type)
        {
            switch (type)
            {
                case "Двоичный тег":
                case "Boolean":
                    return 0x0;
                case "Byte":
                    return 0x1000;
                case "SByte":
                    return 0x2000;
                case "UInt16":
                    return 0x3000;
                case "UInt32":
                    return 0x4000;
                case "UInt64":
                    return 0x5000;
                case "Int16":
                    return 0x6000;
                case "Целочисленный тег":
                case "Int32":
                    return 0x7000;
                case "Int64":
                    return 0x8000;
                case "Decimal":
                    return 0x9000;
                case "Single":
                    return 0xA000;
                case "Тег с плавающей точкой":
                case "Double":
                    return 0xB000;
                case "Строковый тег":
                case "String":
                    return 0xC000;
                case "Временной тег":
                case "DateTime":
                    return 0xD000;
                default:
                    throw new Exception();
            }
        }

        /// <summary>
        /// Reverses the name mapping and looks only at the top four bits: 0x7003 &amp; 0xF000 is
        /// 0x7000, which yields "Int32". Codes 0xE000 and 0xF000 throw, and the localized names are
        /// never returned.
        /// </summary>
        public static string getType(ushort id)
        {
            switch (id & 0xF000)
            {
                case 0x0000:
                    return "Boolean";
                case 0x1000:
                    return "Byte";
                case 0x2000:
                    return "SByte";
                case 0x3000:
                    return "UInt16";
                case 0x4000:
                    return "UInt32";
                case 0x5000:
                    return "UInt64";
                case 0x6000:
                    return "Int16";
                case 0x7000:
                    return "Int32";
                case 0x8000:
                    return "Int64";
                case 0x9000:
                    return "Decimal";
                case 0xA000:
                    return "Single";
                case 0xB000:
                    return "Double";
                case 0xC000:
                    return "String";
                case 0xD000:
                    return "DateTime";
                default:
                    throw new Exception();
            }
        }

        /// <summary>
        /// Derives the same code from the item's image index, agreeing with getMask(string) for the
        /// subclass default names. An image index outside the five item kinds throws.
        /// </summary>
        public ushort getMask()
        {
            switch (imageIndex)
            {
                case (int)ProjectImage.integerItem:
                    return 0x7000;
                case (int)ProjectImage.floatItem:
                    return 0xB000;
                case (int)ProjectImage.boolItem:
                    return 0x0;
                case (int)ProjectImage.stringItem:
                    return 0xC000;
                case (int)ProjectImage.dateTimeItem:
                    return 0xD000;
                default:
                    throw new Exception();
            }
        }



        /// <summary>
        /// Binds this data to a tree node both ways: the node's image follows imageIndex, and its
        /// Data points back to this object.
        /// </summary>
        public void setNode(ksNode node)
        {
            this.node = node;
            node.imageIndex = imageIndex;
            node.Data = this;
        }

        /// <summary>
        /// Compact exchange format of name, id, progID and itemID; translatorRead consumes the same
        /// order.
        /// </summary>
        public void translatorWrite(BinaryWriter writer)
        {
            writer.Write(name);
            writer.Write(id);
            writer.Write(progID);
            writer.Write(itemID);
        }

        public void translatorRead(BinaryReader reader)
        {
            name = reader.ReadString();
            id = reader.ReadUInt16();
            progID = reader.ReadString();
            itemID = reader.ReadString();
        }

        /// <summary>
        /// Writes image index, name and id, the same layout as DeviceData.mnemoEditorWrite but with
        /// a 16-bit id instead of a byte.
        /// </summary>
        public void mnemoEditorWrite(BinaryWriter writer)
        {
            writer.Write(imageIndex);
            writer.Write(name);
            writer.Write(id);
        }
    }
    public class IntItemData : ItemData
    {
        /// <summary>
        /// Limits default to the full Int32 range, so a new item is never out of limit.
        /// </summary>
        public int min = int.MinValue;
        public int max = int.MaxValue;
        public int bottomAvar = int.MinValue;
        public int bottomPred = int.MinValue;
        public int topPred = int.MaxValue;
        public int topAvar = int.MaxValue;

        public IntItemData()
        {
            name = "Целочисленный тег";
            imageIndex = (int)ProjectImage.integerItem;
        }

        /// <summary>
        /// The six bounds are copied only when the target is also an IntItemData; other targets get
        /// just the base item fields.
        /// </summary>
        public override void CopyTo(NodeData data)
        {
            base.CopyTo(data);
            var item = data as IntItemData;
            if (item != null)
            {
                item.min = this.min;
                item.max = this.max;
                item.bottomAvar = this.bottomAvar;
                item.bottomPred = this.bottomPred;
                item.topPred = this.topPred;
                item.topAvar = this.topAvar;
            }
        }

        public override void write(BinaryWriter writer)
        {
            base.write(writer);
            writer.Write(min);
            writer.Write(max);
            writer.Write(bottomAvar);
            writer.Write(bottomPred);
            writer.Write(topPred);
            writer.Write(topAvar);
        }

        public override void read(BinaryReader reader)
        {
            base.read(reader);
            min = reader.ReadInt32();
            max = reader.ReadInt32();
            bottomAvar = reader.ReadInt32();
            bottomPred = reader.ReadInt32();
            topPred = reader.ReadInt32();
            topAvar = reader.ReadInt32();
        }

        /// <summary>
        /// Only min and max are tested; the bottom and top bounds are not consulted here. With min
        /// 0 and max 100, 101 is out of limit and 100 is not.
        /// </summary>
        public bool isOutOfLimit(int value)
        {
            return (value < min ||
                        value > max);
        }
    }

    public class FloatItemData : ItemData
    {
        public double min = double.MinValue;
        public double max = double.MaxValue;
        public double bottomAvar = double.MinValue;
        public double bottomPred = double.MinValue;
        public double topPred = double.MaxValue;
        public double topAvar = double.MaxValue;
        public string format = ".0";
        public double aperture = 0.5;
        public bool aperturePercent = true;

        public FloatItemData()
        {
            name = "Тег с плавающей точкой";
            imageIndex = (int)ProjectImage.floatItem;
        }

        public override void CopyTo(NodeData data)
        {
            base.CopyTo(data);
            var item = data as FloatItemData;
            if (item != null)
            {
                item.min = this.min;
                item.max = this.max;
                item.bottomAvar = this.bottomAvar;
                item.bottomPred = this.bottomPred;
                item.topPred = this.topPred;
                item.topAvar = this.topAvar;
                item.format = this.format;
                item.aperture = this.aperture;
                item.aperturePercent = this.aperturePercent;
            }
        }

        /// <summary>
        /// The doubles come first, then format and the aperture pair; read must use the same order.
        /// </summary>
        public override void write(BinaryWriter writer)
        {
            base.write(writer);
            writer.Write(min);
            writer.Write(max);
            writer.Write(bottomAvar);
            writer.Write(bottomPred);
            writer.Write(topPred);
            writer.Write(topAvar);
            writer.Write(format);
            writer.Write(aperture);
            writer.Write(aperturePercent);
        }

        public override void read(BinaryReader reader)
        {
            base.read(reader);
            min = reader.ReadDouble();
            max = reader.ReadDouble();
            bottomAvar = reader.ReadDouble();
            bottomPred = reader.ReadDouble();
            topPred = reader.ReadDouble();
            topAvar = reader.ReadDouble();
            format = reader.ReadString();
            aperture = reader.ReadDouble();
            aperturePercent = reader.ReadBoolean();
        }

        /// <summary>
        /// Every comparison with NaN is false, so a NaN value is never reported out of limit.
        /// </summary>
        public bool isOutOfLimit(double value)
        {
            return (value < min ||
                        value > max);
        }
    }

    /// <summary>
    /// Bool and string items add nothing beyond a default name and image index, which getMask()
    /// uses to pick their type code.
    /// </summary>
    public class BoolItemData : ItemData
    {
        public BoolItemData()
        {
            name = "Двоичный тег";
            imageIndex = (int)ProjectImage.boolItem;
        }
    }
    public class StringItemData : ItemData
    {
        public StringItemData()
        {
            name = "Строковый тег";
            imageIndex = (int)ProjectImage.stringItem;
        }
    }
    public class DateTimeItemData : ItemData
    {
        /// <summary>
        /// Defaults span the whole DateTime range.
        /// </summary>
        public DateTime min = DateTime.MinValue;
        public DateTime max = DateTime.MaxValue;
        public DateTime bottomAvar = DateTime.MinValue;
        public DateTime bottomPred = DateTime.MinValue;
        public DateTime topPred = DateTime.MaxValue;
        public DateTime topAvar = DateTime.MaxValue;

        public DateTimeItemData()
        {
            name = "Временной тег";
            imageIndex = (int)ProjectImage.dateTimeItem;
        }

        public override void CopyTo(NodeData data)
        {
            base.CopyTo(data);
            var item = data as DateTimeItemData;
            if (item != null)
            {
                item.min = this.min;
                item.max = this.max;
                item.bottomAvar = this.bottomAvar;
                item.bottomPred = this.bottomPred;
                item.topPred = this.topPred;
                item.topAvar = this.topAvar;
            }
        }

        /// <summary>
        /// ToBinary packs the ticks together with the DateTime Kind into one Int64, and FromBinary
        /// in read restores both.
        /// </summary>
        public override void write(BinaryWriter writer)
        {
            base.write(writer);
            writer.Write(min.ToBinary());
            writer.Write(max.ToBinary());
            writer.Write(bottomAvar.ToBinary());
            writer.Write(bottomPred.ToBinary());
            writer.Write(topPred.ToBinary());
            writer.Write(topAvar.ToBinary());
        }

        public override void read(BinaryReader reader)
        {
            base.read(reader);
            min = DateTime.FromBinary(reader.ReadInt64());
            max = DateTime.FromBinary(reader.ReadInt64());
            bottomAvar = DateTime.FromBinary(reader.ReadInt64());
            bottomPred = DateTime.FromBinary(reader.ReadInt64());
            topPred = DateTime.FromBinary(reader.ReadInt64());
            topAvar = DateTime.FromBinary(reader.ReadInt64());
        }

        /// <summary>
        /// DateTime comparison uses ticks only and ignores Kind.
        /// </summary>
        public bool isOutOfLimit(DateTime value)
        {
            return (value < min ||
                        value > max);
        }
    }
}

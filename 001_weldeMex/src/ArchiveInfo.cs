/*
 * Describes how one channel is archived: the on/off and conditional switches, the inherited
 * assembly, namespace and class names of the condition code, a time window, an aperture, a step in
 * seconds, a target table and a display name. It can copy itself, compare itself, and write and
 * read itself in a fixed binary field order.
 */
using System;
using System.IO;
using weldeMex.MacroCode;

namespace weldeMex {
    /// <summary>
    /// Описывает архивацию канала за заданное время
    /// </summary>
    public class ArchiveInfo : NETAssemblyCode {
        /// <summary>
        /// Both switches start off, so a new instance does not archive until configured.
        /// </summary>
        public bool doArhiv = false;		                // Быть ли архивированию, вкл/выкл
        public bool conditionIsOn = false;					// условное архивирование (по алгоритму)

        /// <summary>
        /// Шаг архивирования в секундах
        /// </summary>
        public int freq = 0;

        /// <summary>
        /// MinValue is the default for both ends of the window.
        /// </summary>
        public DateTime startTime = DateTime.MinValue;
        public DateTime finishTime = DateTime.MinValue;
        /// <summary>
        /// With aperturePercent true the 0.5 is read relative to the range.
        /// </summary>
        public Double aperture = 0.5;
        public Boolean aperturePercent = true;  // проценты от диапазона
        public String table = ""; // имя таблицы, куда будут записываться данные

        public String prim = ""; // мнемосхема, на которой происходит вычисление. Больше не попад. в интерфейс, хотя обрабатывается.

        /// <summary>
        /// Копирует значения свойств в другой экземпляр
        /// </summary>
        public void CopyTo(ArchiveInfo info) {
            // prim is not copied, so the target keeps its own value.
            info.doArhiv = this.doArhiv;
            info.conditionIsOn = this.conditionIsOn;
            info.AssemblyName = this.AssemblyName;
            info.NamespaceName = this.NamespaceName;
            info.ClassName = this.ClassName;
            info.startTime = this.startTime;
            info.finishTime = this.finishTime;
            info.aperture = this.aperture;
            info.aperturePercent = this.aperturePercent;
            info.freq = this.freq;
            info.table = this.table;
        }

        /// <summary>
        /// Свойства эквиваленты
        /// </summary>
        public Boolean Equals(ArchiveInfo info) {
            // prim is also left out here, so two infos that differ only in prim count as equal.
            return info.doArhiv == this.doArhiv
                && info.conditionIsOn == this.conditionIsOn
                && info.AssemblyName == this.AssemblyName
                && info.NamespaceName == this.NamespaceName
                && info.ClassName == this.ClassName
                && info.startTime == this.startTime
                && info.finishTime == this.finishTime
                && info.aperture == this.aperture
                && info.aperturePercent == this.aperturePercent
                && info.freq == this.freq
                && info.table == this.table;
        }

        /// <summary>
        /// Записывает свойства в поток
        /// </summary>
        public new void Write(BinaryWriter writer) {
            // Hides the inherited Write instead of overriding it, so a call through a base-typed
            // reference writes the base format.
            writer.Write(doArhiv);
            writer.Write(conditionIsOn);
            writer.Write(AssemblyName);
            writer.Write(NamespaceName);
            writer.Write(ClassName);
            // ToBinary keeps the DateTime Kind, and Read restores it with FromBinary.
            writer.Write(startTime.ToBinary());
            writer.Write(finishTime.ToBinary());
            writer.Write(aperture);
            writer.Write(aperturePercent);
            writer.Write(freq);
            writer.Write(table);
            writer.Write(prim);
        }

        /// <summary>
        /// Читает свойства из потока
        /// </summary>
        public static ArchiveInfo Read(BinaryReader reader) {
            // The fields must be read in exactly the order Write puts them, with prim last; any
            // change to one method needs the same change in the other.
            return new ArchiveInfo() {
                doArhiv = reader.ReadBoolean(),
                conditionIsOn = reader.ReadBoolean(),
                AssemblyName = reader.ReadString(),
                NamespaceName = reader.ReadString(),
                ClassName = reader.ReadString(),
                startTime = DateTime.FromBinary(reader.ReadInt64()),
                finishTime = DateTime.FromBinary(reader.ReadInt64()),
                aperture = reader.ReadDouble(),
                aperturePercent = reader.ReadBoolean(),
                freq = reader.ReadInt32(),
                table = reader.ReadString(),
                prim = reader.ReadString()
            };
        }

        /// <summary>
        /// Таблица архива по умолчанию
        /// </summary>
        public static String getTableDefaultName(Byte deviceID, UInt16 id) {
            // The name is "Device", the device number, an underscore and the text from
            // ItemData.getType for the id.
            return String.Format("Device{0}_{1}", deviceID, ItemData.getType(id));
        }
    }
}

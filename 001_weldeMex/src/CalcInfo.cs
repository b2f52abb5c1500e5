using System;
using System.IO;
using weldeMex.MacroCode;

namespace weldeMex {
    /// <summary>
    /// Описывает расчет канала: сборка с алгоритмом (ICalcItem), формула качества, апертура и периоды
    /// </summary>
    public class CalcInfo : NETAssemblyCode {
        /// <summary>
        /// Fields are written and read in one fixed order by Write and Read; any change must be
        /// made in both.
        /// </summary>
        public String FormulaQuality = "";  // формула расчета качества
        public Double aperture = 0;
        public Boolean aperturePercent = false;  // апертура в процентах
        public int calcInterval = 0;  // периодичность расчета, сек
        public int transmitInterval = 0;  // макс. промежуток между посылками, сек (0 - не задан)
        public bool disabled = false;  // расчет выключен

        /// <summary>
        /// Записывает свойства в поток
        /// </summary>
        public new void Write(BinaryWriter writer) {
            writer.Write(AssemblyName);
            writer.Write(NamespaceName);
            writer.Write(ClassName);
            writer.Write(FormulaQuality);
            writer.Write(aperture);
            writer.Write(aperturePercent);
            writer.Write(calcInterval);
            writer.Write(transmitInterval);
            writer.Write(disabled);
        }

        /// <summary>
        /// Читает свойства из потока
        /// </summary>
        public static CalcInfo Read(BinaryReader reader) {
            return new CalcInfo() {
                AssemblyName = reader.ReadString(),
                NamespaceName = reader.ReadString(),
                ClassName = reader.ReadString(),
                FormulaQuality = reader.ReadString(),
                aperture = reader.ReadDouble(),
                aperturePercent = reader.ReadBoolean(),
                calcInterval = reader.ReadInt32(),
                transmitInterval = reader.ReadInt32(),
                disabled = reader.ReadBoolean()
            };
        }
    }
}

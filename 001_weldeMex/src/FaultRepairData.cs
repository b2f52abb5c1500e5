/*
 * Configuration node of the fault-repair module: a fixed name and icon index, plus a version
 * number stored after the base node fields.
 */
using System.IO;

namespace weldeMex
{
    /// <summary>
    /// Класс хранит конфигурацию модуля управления признаками "Отказ-ремонт".
    /// </summary>
    public class FaultRepairData : NodeData
    {
		/// <summary>Версия структуры данных.</summary>
		public int version = 1;

        public FaultRepairData()
        {
            name = "Управление признаками \"Отказ-ремонт\"";
            imageIndex = 27;
        }

        public override void write(BinaryWriter writer)
        {
            base.write(writer);
            writer.Write(version);
        }

        /// <summary>
        /// Fields must be read in the order write stores them: base fields first, then version.
        /// </summary>
        public override void read(BinaryReader reader)
        {
            base.read(reader);
            version = reader.ReadInt32();
        }
    }
}

/*
 * Configuration node of the project control module. It sets its display name and icon, and after
 * the base NodeData fields it serializes only a version number.
 */
using System.IO;

namespace weldeMex
{
    /// <summary>
    /// Класс хранит конфигурацию модуля управления проектом.
    /// </summary>
    public class ProjectControlData : NodeData
    {
		/// <summary>Версия структуры данных.</summary>
		public int version = 1;

        public ProjectControlData()
        {
            name = "Управление проектом";
            imageIndex = 26;
        }

        public override void write(BinaryWriter writer)
        {
            base.write(writer);
            // The version is written after the base fields, so read must consume them in the same
            // order.
            writer.Write(version);
        }

        public override void read(BinaryReader reader)
        {
            base.read(reader);
            version = reader.ReadInt32();
        }
    }
}

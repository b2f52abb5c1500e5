/*
 * Editor node settings with a default name and image index 18, the index MenuManager treats
 * specially. write emits the base node data and then one Int32 version, and read must consume them
 * in that same order.
 */
using System.IO;

namespace weldeMex
{
    /// <summary>
    /// Класс хранит конфигурацию редактора мнемосхем.
    /// </summary>
    public class MnemoEditorData : NodeData
    {
		/// <summary>Версия структуры данных.</summary>
		public int version = 1;
	
        public MnemoEditorData()
        {
            name = "Редактор мнемосхем";
            imageIndex = 18;
		}

        public override void write(BinaryWriter writer)
        {
            base.write(writer);
			writer.Write( version);
        }

        public override void read(System.IO.BinaryReader reader)
        {
            base.read(reader);
			version  = reader.ReadInt32();
        }

    }
}

using System;

namespace weldeMex
{
    /// <summary>
    /// Serialized fields follow the base ones in a fixed order: version, configuration mode, id.
    /// config, protocol and the ports are not written.
    /// </summary>
    public class ComputerData : AdditionalSoftNodeData
    {
		/// <summary>Версия структуры данных.</summary>
		public int version = 1;
		
        /// <summary>
        /// Режим проверки конфигурации.
        /// </summary>
        public ConfigurationCheckMode configurationMode = new ConfigurationCheckMode();

        /// <summary>
        /// Сконвертированная конфигурация для отправки в модуль.
        /// </summary>
        public byte[] config;

        /// <summary>
        /// ID.
        /// </summary>
        public Int32 id;

        //Это служебная информация.
        internal Protocol protocol;
        internal ushort port;
        internal ushort centerPort;

        public ComputerData()
        {
            name = "Компьютер";
            imageIndex = 9;
                        
            host = name; //<- Чтобы при отправке mailSlot была не пустой.
		}

        public override void write(System.IO.BinaryWriter writer)
        {
            base.write(writer);
			// write and read must keep the same order, or every later field is read from the wrong
			// offset.
			writer.Write( version);
            configurationMode.write(writer);
            writer.Write(id);
        }

        public override void read(System.IO.BinaryReader reader)
        {
            base.read(reader);
			// The stored version replaces the default 1, and no check is made on it.
			version  = reader.ReadInt32();
            configurationMode.read(reader);
            id = reader.ReadInt32();
        }

    }

    /// <summary>
    /// Режим проверки конфигурации.
    /// </summary>
    public class ConfigurationCheckMode
    {
        /// <summary>
        /// Отсылать при запуске.
        /// </summary>
        public Boolean start = true;

        /// <summary>
        /// Периодическая отправка конфигурации. Онлайн-синхронизация.
        /// </summary>
        public Boolean periodical;

        /// <summary>
        /// Выдавать SIGNAL при совпадении конфигурации, откликаться по запросу.
        /// </summary>
        public Boolean signal;

        /// <summary>
        /// Период в минутах.
        /// </summary>
        public Int32 period = 5;

        /// <summary>
        /// Fixed 7 bytes: three booleans of one byte each, then a 4-byte period.
        /// </summary>
        public void write(System.IO.BinaryWriter writer)
        {
            writer.Write(start);
            writer.Write(periodical);
            writer.Write(signal);
            writer.Write(period);
        }

        public void read(System.IO.BinaryReader reader)
        {
            start = reader.ReadBoolean();
            periodical = reader.ReadBoolean();
            signal = reader.ReadBoolean();
            period = reader.ReadInt32();
        }

        public ConfigurationCheckMode Clone()
        {
            // Shallow copy. All fields are value types, so the clone is independent.
            return (ConfigurationCheckMode)this.MemberwiseClone();
        }
    }
}

using System;
using System.Collections.Generic;
using System.IO;

namespace weldeMex.Device
{
	/// <summary>
	/// Значение тега (прибор, ID, измерение) в архиве и в ответах архива.
	/// Запись: byte device, uint16 id, значение по типу id>>12 (как в OPC-пакете), uint16 quality, int64 time.
	/// </summary>
	public class Item
	{
		public byte device;
		public ushort id;
		public Measure measure;

		public Item()
		{
			measure = new Measure();
		}

		public Item(byte device, ushort id, object value, ushort quality, DateTime time)
		{
			this.device = device;
			this.id = id;
			measure = new Measure() { value = value, quality = quality, time = time };
		}

		public object Clone()
		{
			return new Item(device, id, measure.value, measure.quality, measure.time);
		}

		public void write(BinaryWriter writer)
		{
			writer.Write(device);
			writer.Write(id);
			OpcDevice.writeValue(writer, measure.value, OpcDevice.GetTypeIndex(id));
			writer.Write(measure.quality);
			writer.Write(measure.time.ToBinary());
		}

		public static Item read(BinaryReader reader)
		{
			byte device = reader.ReadByte();
			ushort id = reader.ReadUInt16();
			object value = OpcDevice.readValue(reader, OpcDevice.GetTypeIndex(id));
			ushort quality = reader.ReadUInt16();
			return new Item(device, id, value, quality, DateTime.FromBinary(reader.ReadInt64()));
		}

		/// <summary>Записи подряд до конца массива (распакованного)</summary>
		public static Item[] read(byte[] bytes)
		{
			List<Item> list = new List<Item>();
			using (MemoryStream ms = new MemoryStream(bytes))
			{
				using (BinaryReader reader = new BinaryReader(ms))
				{
					while (ms.Position < ms.Length)
						list.Add(read(reader));
				}
			}
			return list.ToArray();
		}

		/// <summary>Записи подряд, сжатые (Zip.zip); null даёт пустой список</summary>
		public static byte[] toBytes(Item[] items)
		{
			using (MemoryStream ms = new MemoryStream())
			{
				using (BinaryWriter writer = new BinaryWriter(ms))
				{
					if (items != null)
						foreach (Item item in items)
							item.write(writer);
					writer.Flush();
					return Zip.zip(ms.ToArray());
				}
			}
		}
	}
}

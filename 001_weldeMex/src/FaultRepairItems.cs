using System;
using System.Collections.Generic;
using System.IO;

namespace weldeMex
{
	/// <summary>Признаки "Отказ-ремонт" одного тега</summary>
	public class FaultRepairItemState
	{
		public byte device;
		public ushort id;
		public FaultRepairState state;
	}

	/// <summary>Состояние тега с момента time</summary>
	public class ItemState
	{
		public DateTime time;
		public FaultRepairState state;
	}

	/// <summary>История признаков одного тега по времени</summary>
	public class ItemHistory : List<ItemState>
	{
		public byte device;
		public ushort id;
	}
}

namespace weldeMex.ProjectControl
{
	/// <summary>
	/// Одна запись журнала "Отказ-ремонт": время, оператор, комментарий и отмеченные теги.
	/// Теги хранятся так же, как их пишет PointsTree.getFaultRepair: zip(int n; n раз byte device,
	/// ushort id, int state).
	/// </summary>
	public class FaultRepairItems
	{
		public DateTime time;
		public string user = "";
		public string comment = "";
		public FaultRepairItemState[] items = new FaultRepairItemState[0];

		/// <summary>Теги в формате PointsTree.getFaultRepair</summary>
		public byte[] itemsToBytes()
		{
			using (MemoryStream stream = new MemoryStream())
			using (BinaryWriter writer = new BinaryWriter(stream))
			{
				writer.Write(items.Length);
				foreach (FaultRepairItemState item in items)
				{
					writer.Write(item.device);
					writer.Write(item.id);
					writer.Write((int)item.state);
				}
				return Zip.zip(stream.ToArray());
			}
		}

		/// <summary>Пустой или отсутствующий блок даёт пустой список</summary>
		public static FaultRepairItemState[] readItems(byte[] bytes)
		{
			if (bytes == null || bytes.Length == 0)
				return new FaultRepairItemState[0];
			using (BinaryReader reader = new BinaryReader(new MemoryStream(Zip.unzip(bytes))))
			{
				FaultRepairItemState[] result = new FaultRepairItemState[reader.ReadInt32()];
				for (int i = 0; i < result.Length; i++)
					result[i] = new FaultRepairItemState() { device = reader.ReadByte(), id = reader.ReadUInt16(), state = (FaultRepairState)reader.ReadInt32() };
				return result;
			}
		}

		/// <summary>Вся запись: время, оператор, комментарий, блок тегов с длиной</summary>
		public byte[] toBytes()
		{
			using (MemoryStream stream = new MemoryStream())
			using (BinaryWriter writer = new BinaryWriter(stream))
			{
				byte[] bytes = itemsToBytes();
				writer.Write(time.ToBinary());
				writer.Write(user);
				writer.Write(comment);
				writer.Write(bytes.Length);
				writer.Write(bytes);
				return stream.ToArray();
			}
		}

		public void read(byte[] bytes)
		{
			using (BinaryReader reader = new BinaryReader(new MemoryStream(bytes)))
				read(reader);
		}

		private void read(BinaryReader reader)
		{
			time = DateTime.FromBinary(reader.ReadInt64());
			user = reader.ReadString();
			comment = reader.ReadString();
			items = readItems(reader.ReadBytes(reader.ReadInt32()));
		}

		public void read(string path)
		{
			read(File.ReadAllBytes(path));
		}

		public void write(string path)
		{
			File.WriteAllBytes(path, toBytes());
		}

		/// <summary>История: int n, затем n записей toBytes с длиной</summary>
		public static byte[] historyToBytes(FaultRepairItems[] history)
		{
			using (MemoryStream stream = new MemoryStream())
			using (BinaryWriter writer = new BinaryWriter(stream))
			{
				writer.Write(history.Length);
				foreach (FaultRepairItems items in history)
				{
					byte[] bytes = items.toBytes();
					writer.Write(bytes.Length);
					writer.Write(bytes);
				}
				return stream.ToArray();
			}
		}

		public static FaultRepairItems[] readHistory(byte[] bytes)
		{
			using (BinaryReader reader = new BinaryReader(new MemoryStream(bytes)))
			{
				FaultRepairItems[] result = new FaultRepairItems[reader.ReadInt32()];
				for (int i = 0; i < result.Length; i++)
				{
					result[i] = new FaultRepairItems();
					result[i].read(reader.ReadBytes(reader.ReadInt32()));
				}
				return result;
			}
		}
	}
}

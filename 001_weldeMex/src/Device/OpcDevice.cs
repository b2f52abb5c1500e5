/*
 * Keeps tag values for a virtual device in memory and moves them through binary packets and
 * streams. Each 16-bit id splits into a type index (high 4 bits) and an item index (low 12 bits).
 * Each type has three parallel 4096-slot arrays for value, quality and time, created on the first
 * SetValue for that type. Store decodes incoming records into those arrays and raises OnStoreItem.
 * CreateUdpPacket encodes selected ids and passes the bytes to Zip.zip, and write/read save and
 * restore every slot that has a time.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace weldeMex.Device
{
	/// <summary>
	/// Базовый класс UDP-устройств.
	/// </summary>
	public class UdpDevice
	{
		/// <summary>
		/// Created by the first constructor call; each constructor adds its instance and the
		/// finalizer removes it.
		/// </summary>
		public static List<UdpDevice> udpDevices;

		public byte ID { get; set; }
		public object Tag { get; set; }
		public bool Enabled { get; set; }

		public UdpDevice()
		{
			Enabled = true;

			if (udpDevices == null)
				udpDevices = new List<UdpDevice>();

			udpDevices.Add(this);
		}

		~UdpDevice()
		{
			udpDevices.Remove(this);
		}

		public virtual void Store(byte[] buffer)
		{
		}
	}

	/// <summary>
	/// Класс виртуального OPC-устройства.
	/// </summary>
	public class OpcDevice : UdpDevice
	{
		public static byte PACKET_TYPE_OPC = 5;

		#region Основные функции

		/// <summary>
		/// Example: id 12293 (0x3005) gives type 3, since 12293 &gt;&gt; 12 = 3, and GetItemIndex
		/// gives item 5, since 12293 &amp; 4095 = 5.
		/// </summary>
		public static byte GetTypeIndex(ushort id)
		{
			return (byte)(id >> 12);
		}

		public static ushort GetItemIndex(ushort id)
		{
			return (ushort)(id & 4095);
		}

		/// <summary>
		/// Types 14 and 15 have no case in createDataArrays, so their arrays stay null after this
		/// call.
		/// </summary>
		public void CheckID(ushort id)
		{
			byte i = GetTypeIndex(id);

			if (_data[i] == null)
				createDataArrays(i);
		}

		/// <summary>
		/// Returns null when the type's arrays were never created.
		/// </summary>
		public object GetValue(ushort id)
		{
			Array a = GetDataArray(id);

			if (a != null)
			{
				int i = GetItemIndex(id);
				return a.GetValue(i);
			}

			return null;
		}

		public ushort GetQuality(ushort id)
		{
			byte t = GetTypeIndex(id);
			Array a = _qualities[t];

			if (a == null)
				return 0;

			int i = GetItemIndex(id);
			return ((ushort[])a)[i];
		}

		/// <summary>
		/// DateTime.MinValue also marks a slot that was never set, and write skips such slots.
		/// </summary>
		public DateTime GetTime(ushort id)
		{
			byte t = GetTypeIndex(id);
			Array a = _times[t];

			if (a == null)
				return DateTime.MinValue;

			int i = GetItemIndex(id);
			return ((DateTime[])a)[i];
		}

		public Item GetItem(ushort id)
		{
			return new Item(0, id, GetValue(id), GetQuality(id), GetTime(id));
		}

		/// <summary>
		/// Fills an existing Item in place instead of allocating a new one.
		/// </summary>
		public void GetItem(ushort id, Item item)
		{
			item.measure.value = GetValue(id);
			item.measure.quality = GetQuality(id);
			item.measure.time = GetTime(id);
		}

		/// <summary>
		/// CheckID must run first so the first write for a type allocates its arrays. checkValue
		/// converts the value to the array's element type, so a boxed int 1 for type 0 is stored as
		/// true. An out-of-range value, such as 300 for type 1, throws from Convert.
		/// </summary>
		public void SetValue(ushort id, object value)
		{
			if (!Enabled)
				return;

			CheckID(id);
			Array a = GetDataArray(id);

			if (a == null)
				return;

			int i = GetItemIndex(id);

			value = checkValue(GetTypeIndex(id), value);
			a.SetValue(value, i);
		}

		/// <summary>
		/// Does not call CheckID, so the quality of a type with no stored value yet is dropped;
		/// SetItem, Store and read call SetValue first for this reason.
		/// </summary>
		public void SetQuality(ushort id, ushort quality)
		{
			if (!Enabled)
				return;

			byte t = GetTypeIndex(id);
			Array a = _qualities[t];

			if (a == null)
				return;

			int i = GetItemIndex(id);

			((ushort[])a)[i] = quality;
		}

		public void SetTime(ushort id, DateTime time)
		{
			if (!Enabled)
				return;

			byte t = GetTypeIndex(id);
			Array a = _times[t];

			if (a == null)
				return;

			int i = GetItemIndex(id);

			((DateTime[])a)[i] = time;
		}

		public void SetItem(Item item)
		{
			SetValue(item.id, item.measure.value);
			SetQuality(item.id, item.measure.quality);
			SetTime(item.id, item.measure.time);
		}

		#endregion

		public event StoreItemEventHandler OnStoreItem;

		/// <summary>
		/// Record layout: ushort id, a value encoded by readValue for its type, ushort quality,
		/// then time as an Int64 from DateTime.ToBinary. The first two bytes are skipped, and a
		/// ushort count sets how many records follow.
		/// </summary>
		public override void Store(byte[] buffer)
		{
			using (MemoryStream ms = new MemoryStream(buffer))
			{
				using (BinaryReader br = new BinaryReader(ms))
				{
					br.ReadByte();	//packetID
					br.ReadByte();	//deviceID
					ushort i = br.ReadUInt16();
				
					while (i-- > 0)
					{
						ushort id = br.ReadUInt16();
						object value = readValue(br, GetTypeIndex(id));
						ushort quality = br.ReadUInt16();
						DateTime time = DateTime.FromBinary(br.ReadInt64());
						SetValue(id, value);
						SetQuality(id, quality);
						SetTime(id, time);

						// Fires only for an enabled device with subscribers; the event args carry
						// this device's ID.
						if (OnStoreItem != null && Enabled)
							OnStoreItem(this, new ItemEventArgs(ID, id, value, quality, time));
					}
				}
			}
		}

		/// <summary>
		/// Indexed by type index 0..15, of which createDataArrays fills only 0..13.
		/// </summary>
		internal Array[] _data = new Array[16];
		internal Array[] _qualities = new Array[16];
		internal Array[] _times = new Array[16];

		#region ---=== Сборка и разборка UDP-пакетов ===---

		/// <summary>
		/// Ids whose value is null are dropped first, so the written count matches the records.
		/// Returns null when no id has a value.
		/// </summary>
		public byte[] CreateUdpPacket(byte packetID, int[] items)
		{
			items = selectExistingValues(items);

			if (items.Length == 0)
				return null;

			byte[] buffer;

			using (MemoryStream ms = new MemoryStream())
			{
				using (BinaryWriter bw = new BinaryWriter(ms))
				{
					bw.Write(packetID);
					bw.Write(ID);
					bw.Write((ushort)items.Length);

					foreach (int i in items)
					{
						ushort id = (ushort)i;

						bw.Write(id);
						object value = GetValue(id);

						if (value != null)
						{
							writeValue(bw, value, GetTypeIndex(id));
							bw.Write(GetQuality(id));
							bw.Write(GetTime(id).ToBinary());
						}
					}

					buffer = Zip.zip(ms.ToArray());
				}
			}

			return buffer;
		}

		#endregion
		#region ---=== Запись и чтение в файл ===---

		/// <summary>
		/// Inverse of the two index helpers: CalcID(3, 5) = 3 * 4096 + 5 = 12293.
		/// </summary>
		public ushort CalcID(byte array, int index)
		{
			return (ushort)((array << 12) + index);
		}

		/// <summary>
		/// Records go to a side buffer because their count is known only after the loop. The count
		/// is written as Int32 and the bytes follow with no length prefix, so read depends on the
		/// count.
		/// </summary>
		public void write(BinaryWriter writer)
		{
			using (MemoryStream ms = new MemoryStream())
			{
				using (BinaryWriter bw = new BinaryWriter(ms))
				{
					int i = 0;
			
					for (int j = 0; j < _data.Length; j++)
					{
						if (_data[j] != null)
						{
							DateTime[] times = (DateTime[])_times[j];
						
							for (int k = 0; k < times.Length; k++)
							{
								// Only slots with a time other than MinValue are saved, so a slot
								// that has a value but no time is skipped.
								if (times[k] != DateTime.MinValue)
								{
									ushort id = CalcID((byte)j, k);
									bw.Write(id);
									object value = _data[j].GetValue(k);
									writeValue(bw, value, GetTypeIndex(id));
									bw.Write((ushort)_qualities[j].GetValue(k));
									bw.Write(times[k].ToBinary());
									i++;
								}
							}
						}
					}

					writer.Write(i);
					writer.Write(ms.ToArray());
				}
			}
		}

		/// <summary>
		/// Reads what write produced. On a disabled device the records are still consumed from the
		/// stream but nothing is stored.
		/// </summary>
		public void read(BinaryReader reader)
		{
			int i = reader.ReadInt32();

			while (i-- > 0)
			{
				ushort id = reader.ReadUInt16();
				object value = readValue(reader, GetTypeIndex(id));
				SetValue(id, value);
				SetQuality(id, reader.ReadUInt16());
				SetTime(id, DateTime.FromBinary(reader.ReadInt64()));
			}
		}

		#endregion

		int[] selectExistingValues(int[] items)
		{
			List<int> existingItems = new List<int>();

			foreach (int i in items)
			{
				if (GetValue((ushort)i) != null)
					existingItems.Add(i);
			}

			return existingItems.ToArray();
		}

		Array GetDataArray(ushort id)
		{
			return _data[GetTypeIndex(id)];
		}

		/// <summary>
		/// All three arrays are allocated together, so a quality and time array exists whenever a
		/// data array does.
		/// </summary>
		void createDataArrays(byte i)
		{
			Array a = null;

			switch (i)
			{
				case 0: a = new bool[4096]; break;
				case 1: a = new byte[4096]; break;
				case 2: a = new sbyte[4096]; break;
				case 3: a = new ushort[4096]; break;
				case 4: a = new uint[4096]; break;
				case 5: a = new ulong[4096]; break;
				case 6: a = new short[4096]; break;
				case 7: a = new int[4096]; break;
				case 8: a = new long[4096]; break;
				case 9: a = new decimal[4096]; break;
				case 10: a = new float[4096]; break;
				case 11: a = new double[4096]; break;
				case 12: a = new string[4096]; break;
				case 13: a = new DateTime[4096]; break;
			}

			if (a != null)
			{
				_data[i] = a;
				_qualities[i] = new ushort[4096];
				_times[i] = new DateTime[4096];
			}
		}

		#region ---=== Чтение и запись значений в поток ===---

		/// <summary>
		/// The cast must match the boxed type exactly; a boxed int with tagType 8 throws
		/// InvalidCastException. DateTime goes out as its ToBinary Int64, and types 14 and 15 write
		/// nothing.
		/// </summary>
		public static void writeValue(BinaryWriter writer, object value, int tagType)
		{
			switch (tagType)
			{
				case 0: writer.Write((bool)value); break;
				case 1: writer.Write((byte)value); break;
				case 2: writer.Write((sbyte)value); break;
				case 3: writer.Write((ushort)value); break;
				case 4: writer.Write((uint)value); break;
				case 5: writer.Write((ulong)value); break;
				case 6: writer.Write((short)value); break;
				case 7: writer.Write((int)value); break;
				case 8: writer.Write((long)value); break;
				case 9: writer.Write((decimal)value); break;
				case 10: writer.Write((float)value); break;
				case 11: writer.Write((double)value); break;
				case 12: writer.Write((string)value); break;
				case 13: writer.Write(((DateTime)value).ToBinary()); break;
			}
		}

		/// <summary>
		/// Mirrors writeValue and returns null for types 14 and 15 without reading anything.
		/// </summary>
		public static object readValue(BinaryReader reader, int tagType)
		{
			object value = null;

			switch (tagType)
			{
				case 0: value = reader.ReadBoolean(); break;
				case 1: value = reader.ReadByte(); break;
				case 2: value = reader.ReadSByte(); break;
				case 3: value = reader.ReadUInt16(); break;
				case 4: value = reader.ReadUInt32(); break;
				case 5: value = reader.ReadUInt64(); break;
				case 6: value = reader.ReadInt16(); break;
				case 7: value = reader.ReadInt32(); break;
				case 8: value = reader.ReadInt64(); break;
				case 9: value = reader.ReadDecimal(); break;
				case 10: value = reader.ReadSingle(); break;
				case 11: value = reader.ReadDouble(); break;
				case 12: value = reader.ReadString(); break;
				case 13: value = DateTime.FromBinary(reader.ReadInt64()); break;
			}

			return value;
		}

		/// <summary>
		/// For the Convert cases, null becomes the type's default, such as 0 or DateTime.MinValue.
		/// For strings, null or DBNull becomes an empty string, and any other non-string value
		/// throws from the cast.
		/// </summary>
		public static object checkValue(int tagType, object value)
		{
			switch (tagType)
			{
				case 0: value = Convert.ToBoolean(value); break;
				case 1: value = Convert.ToByte(value); break;
				case 2: value = Convert.ToSByte(value); break;
				case 3: value = Convert.ToUInt16(value); break;
				case 4: value = Convert.ToUInt32(value); break;
				case 5: value = Convert.ToUInt64(value); break;
				case 6: value = Convert.ToInt16(value); break;
				case 7: value = Convert.ToInt32(value); break;
				case 8: value = Convert.ToInt64(value); break;
				case 9: value = Convert.ToDecimal(value); break;
				case 10: value = Convert.ToSingle(value); break;
				case 11: value = Convert.ToDouble(value); break;
				case 12: value = (value == null || value is DBNull) ? "" : (string)value; break;
				case 13: value = Convert.ToDateTime(value); break;
			}

			return value;
		}

		#endregion
	}

	public class ItemEventArgs : EventArgs
	{
		public byte device;
		public ushort id;
		public object value;
		public ushort quality;
		public DateTime time;

		public ItemEventArgs(byte device, ushort id, object value, ushort quality, DateTime time)
		{
			this.device = device;
			this.id = id;
			this.value = value;
			this.quality = quality;
			this.time = time;
		}
	}
}

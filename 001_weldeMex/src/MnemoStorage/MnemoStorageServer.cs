/*
 * Serves a mnemo-scheme store kept in files, answering requests either as already-read byte arrays
 * or directly on a network stream. Both process overloads dispatch on a StorageRequest code, parse
 * the binary parameters, call the shared FileMnemoStorageController and encode its result. Private
 * helpers build the reply layouts for structures, drafts and history and decode the save and trim
 * payloads. Most failures become _errorBytes or a zero byte in the reply rather than an exception.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.IO;

namespace weldeMex.MnemoStorage
{
	public class MnemoStorageServer : StorageServer
	{
		#region Variables

		/// <summary>Данные об архиве</summary>
		private MnemoStorageData _data;

		/// <summary>Процессор</summary>
		private FileMnemoStorageController _controller;

		#endregion

		/// <summary>Конструктор</summary>
		/// <param name="reader"></param>
		public MnemoStorageServer(BinaryReader reader)
			: base(reader)
		{
			// The base constructor has already read _config from the reader; the cast throws
			// unless it is MnemoStorageData.
			_data = (MnemoStorageData)_config;

			// With any format other than File, no controller is created here.
			if (_data.Format == ArchiveFormat.File)
			{
				_controller = new FileMnemoStorageController(_data.dir);

				// Run is started only for Client access.
				if (_data.Access == ArchiveAccess.Client)
					Run();
			}
		}

		#region Methods

		/// <summary>Извлечь структуру</summary>
		/// <param name="structure">Упакованная структура</param>
		/// <param name="historyID">ID структуры</param>
		/// <returns>Структура</returns>
		internal static byte[] extractStructure(byte[] structure, int historyID)
		{
			// The packed buffer is a run of records, each an Int32 id, an Int32 length and that
			// many bytes; the first record with a matching id is returned.
			byte[] bytes = null;
			using (MemoryStream ms = new MemoryStream(structure))
			using (BinaryReader reader = new BinaryReader(ms))
				while (ms.Position < ms.Length)
				{
					int id = reader.ReadInt32();
					bytes = reader.ReadBytes(reader.ReadInt32());
					if (id == historyID)
						return bytes;
				}
			// When no id matched, id 0 yields the last record's bytes and any other id yields
			// null; an empty buffer gives null either way. Example: records (3, A) and (7, B) with
			// historyID 0 return B.
			return historyID == 0 ? bytes : null;
		}

		/// <summary>Записать черновик в файл</summary>
		/// <param name="dir">Папка</param>
		/// <param name="id">ID</param>
		/// <param name="bytes">Байты</param>
		internal static void writeDraftFile(string dir, int id, byte[] bytes)
		{
			// Creates the folder on first use; the file is named after the id, so id 12 gives
			// 12.dat, and an existing file is overwritten.
			if (!Directory.Exists(dir))
				Directory.CreateDirectory(dir);
			string path = Path.Combine(dir, String.Format("{0}.dat", id));
			File.WriteAllBytes(path, bytes);
		}

		/// <summary>Обработать запрос</summary>
		/// <param name="request">Запрос</param>
		/// <param name="bytes">Параметр - массив байт</param>
		/// <returns>Ответ на запрос</returns>
		protected override byte[] process(int request, byte[] bytes)
		{
			// Cases that return directly build their own reply; the rest leave it in result for
			// the shared return.
			byte[] result;
			switch (request)
			{
				// extractID reads the first four bytes of the parameter as the id.
				case (int)StorageRequest.GetObject: return getStructure(extractID(bytes));
				case (int)StorageRequest.GetData: return getDraft(extractID(bytes));
				case (int)StorageRequest.GetFreeDataID:
					using (MemoryStream ms = new MemoryStream())
					using (BinaryWriter writer = new BinaryWriter(ms))
					{
						try
						{
							// The id goes out as four bytes; if the controller throws, the raw
							// _errorBytes are written instead.
							writer.Write(_controller.getFreeDraftID());
						}
						catch
						{
							writer.Write(_errorBytes);
						}
						result = ms.ToArray();
					}
					break;
				case (int)StorageRequest.GetObjects: return getFullHistory();

				case (int)StorageRequest.SaveStructure:
				case (int)StorageRequest.TrimHistory:
				case (int)StorageRequest.DropDB:
				case (int)StorageRequest.CreateDB:
					try
					{
						switch (request)
						{
							case (int)StorageRequest.SaveStructure: save(bytes); break;
							case (int)StorageRequest.TrimHistory: trim(bytes); break;
							case (int)StorageRequest.DropDB: _controller.dropDB(); break;
							case (int)StorageRequest.CreateDB: _controller.createDB(); break;
						}
						// A single byte 1 reports success for all four write-like requests; any
						// exception turns the reply into _errorBytes.
						result = new[] { (byte)1 };
					}
					catch { result = _errorBytes; }
					break;

				case (int)StorageRequest.DBExists: return new[] { (byte)(_controller.dbExists() ? 1 : 0) };
				case (int)StorageRequest.GetConnectionIndent: return new[] { (byte)1 };

				default:
					// An unknown request code yields a null reply.
					return null;
			}
			return result;
		}

		/// <summary>Обработать запрос</summary>
		/// <param name="stream"></param>
		protected override void process(NetworkStream stream)
		{
			// The first byte selects the request; ReadByte returns -1 at end of stream, which
			// matches no case and gets no reply.
			int request = stream.ReadByte();
			int value;
			switch (request)
			{
				case (int)StorageRequest.GetObject: ksTcpClient.writeBytes(stream, getStructure(ksTcpClient.readInt(stream))); return;
				case (int)StorageRequest.GetData: ksTcpClient.writeBytes(stream, getDraft(ksTcpClient.readInt(stream))); return;
				case (int)StorageRequest.GetFreeDataID:
					{
						// int.MinValue stays as the reply when the controller throws.
						value = int.MinValue;
						try { value = _controller.getFreeDraftID(); }
						catch { }
						ksTcpClient.writeInt(stream, value);
					}
					return;
				case (int)StorageRequest.GetObjects: ksTcpClient.writeBytes(stream, getFullHistory()); return;

				case (int)StorageRequest.SaveStructure:
				case (int)StorageRequest.TrimHistory:
				case (int)StorageRequest.DropDB:
				case (int)StorageRequest.CreateDB:
					try
					{
						switch (request)
						{
							// Parameters follow the request byte in the same stream and are read
							// with the ksTcpClient helpers.
							case (int)StorageRequest.SaveStructure: save(ksTcpClient.readBytes(stream)); break;
							case (int)StorageRequest.TrimHistory: trim(ksTcpClient.readBytes(stream)); break;
							case (int)StorageRequest.DropDB: _controller.dropDB(); break;
							case (int)StorageRequest.CreateDB: _controller.createDB(); break;
						}
						// The reply is one byte: 1 on success, 0 if reading the parameters or the
						// controller call threw.
						stream.WriteByte(1);
					}
					catch
					{
						stream.WriteByte(0);
					}
					break;

				case (int)StorageRequest.DBExists: stream.WriteByte((byte)(_controller.dbExists() ? 1 : 0)); return;
				case (int)StorageRequest.GetConnectionIndent: stream.WriteByte(1); break;
			}
		}

		/// <summary>Получить структуру</summary>
		/// <param name="historyID">ID структуры</param>
		/// <returns>Структура</returns>
		private byte[] getStructure(int historyID)
		{
			try
			{
				byte[] bytes = _controller.getStructure(historyID);
				// A missing structure is answered with _emptyBytes, an exception with _errorBytes.
				return bytes == null ? _emptyBytes : bytes;
			}
			catch
			{
			}
			return _errorBytes;
		}

		/// <summary>Получить черновик</summary>
		/// <param name="id">ID</param>
		/// <returns>Черновик</returns>
		private byte[] getDraft(int id)
		{
			// The controller fills this object, looked up by the id set here.
			MnemoStorageDraftData data = new MnemoStorageDraftData();
			data.id = id;
			try
			{
				_controller.getDraft(data);
				using (MemoryStream ms = new MemoryStream())
				using (BinaryWriter writer = new BinaryWriter(ms))
				{
					// Reply layout: Int64 time from DateTime.ToBinary, the name as a
					// length-prefixed string, an Int32 byte count, then the bytes; save reads
					// drafts with the same field types.
					writer.Write(data.time.ToBinary());
					writer.Write(data.name);
					writer.Write(data.bytes.Length);
					writer.Write(data.bytes);
					return ms.ToArray();
				}
			}
			catch
			{
			}
			return _errorBytes;
		}

		/// <summary>Получить историю</summary>
		/// <returns>История</returns>
		private byte[] getFullHistory()
		{
			try
			{
				// A null from either controller call becomes _emptyBytes, so the reply always
				// holds two length-prefixed blocks.
				byte[] history = _controller._getHistory();
				byte[] structure = _controller._getStructure();
				if (history == null) history = _emptyBytes;
				if (structure == null) structure = _emptyBytes;
				using (MemoryStream ms = new MemoryStream())
				using (BinaryWriter writer = new BinaryWriter(ms))
				{
					// Layout: Int32 history length, history bytes, Int32 structure length,
					// structure bytes.
					writer.Write(history.Length);
					writer.Write(history);
					writer.Write(structure.Length);
					writer.Write(structure);
					return ms.ToArray();
				}
			}
			catch
			{
			}
			return _errorBytes;
		}

		/// <summary>Сохранить</summary>
		/// <param name="bytes"></param>
		private void save(byte[] bytes)
		{
			using (MemoryStream ms = new MemoryStream(bytes))
			using (BinaryReader reader = new BinaryReader(ms))
			{
				// The payload order must match the sender: user, comment, Int32-prefixed
				// structure, the history flag, then an Int32 draft count.
				string user = reader.ReadString();
				string comment = reader.ReadString();
				byte[] structure = reader.ReadBytes(reader.ReadInt32());
				bool history = reader.ReadBoolean();

				List<MnemoStorageDraftData> drafts = new List<MnemoStorageDraftData>();
				int count = reader.ReadInt32();
				while (count-- > 0)
				{
					// Each draft record is id, name, an Int64 time for DateTime.FromBinary, then
					// Int32-prefixed bytes; a truncated payload throws EndOfStreamException, which
					// the process methods turn into a failure reply.
					int id = reader.ReadInt32();
					string name = reader.ReadString();
					DateTime time = DateTime.FromBinary(reader.ReadInt64());
					byte[] draftBytes = reader.ReadBytes(reader.ReadInt32());
					drafts.Add(new MnemoStorageDraftData() { id = id, name = name, time = time, bytes = draftBytes });
				}

				_controller.save(user, comment, structure, drafts.ToArray(), history);
			}
		}

		/// <summary>Обрезать историю</summary>
		/// <param name="bytes"></param>
		private void trim(byte[] bytes)
		{
			using (MemoryStream ms = new MemoryStream(bytes))
			using (BinaryReader reader = new BinaryReader(ms))
			{
				// The payload holds two lists back to back, history ids first, then draft ids.
				List<int> historyIDs = readIDs(reader);
				List<int> draftsIDs = readIDs(reader);
				_controller.trimHistory(historyIDs.ToArray(), draftsIDs.ToArray());
			}
		}

		/// <summary>
		/// Only the first Int32 is read; extra bytes are ignored, and fewer than four bytes throw.
		/// </summary>
		private int extractID(byte[] bytes)
		{
			using (MemoryStream ms = new MemoryStream(bytes))
			using (BinaryReader reader = new BinaryReader(ms))
				return reader.ReadInt32();
		}

		private List<int> readIDs(BinaryReader reader)
		{
			// Each list is an Int32 count followed by that many Int32 ids; a negative count makes
			// the array allocation throw.
			int[] array = new int[reader.ReadInt32()];
			for (int i = 0; i < array.Length; i++) array[i] = reader.ReadInt32();
			List<int> result = new List<int>();
			result.AddRange(array);
			return result;
		}

		#endregion
	}
}

using System;
using System.Net.Sockets;

namespace weldeMex.Device
{
	/// <summary>
	/// Carries the TcpClient right after the connection is made.
	/// </summary>
	public class PostTcpConnectEventArgs : EventArgs
	{
		#region Variables

		/// <summary>Соединение</summary>
		public TcpClient client;

		#endregion

		public PostTcpConnectEventArgs(TcpClient client) { this.client = client; }
	}

	/// <summary>
	/// The constructor keeps the caller's array reference, so handlers and the raiser share one
	/// array.
	/// </summary>
	public class PostRequestEventArgs : EventArgs
	{
		#region Variables

		/// <summary>Элементы</summary>
		public Item[] Items;

		#endregion

		public PostRequestEventArgs(Item[] items) { this.Items = items; }
	}

	/// <summary>Элемент хранения значений для программ, которые сохраняют данные только в текстовых файлах</summary>
	public class TextMessageItem
	{
		#region Variables

		/// <summary>Архив данных</summary>
		public ArchivatorData archive;

		/// <summary>ID прибора</summary>
		public byte device;

		/// <summary>ID сигнала</summary>
		public ushort id;

		/// <summary>Интервал</summary>
		public int interval;

		/// <summary>SQL-соединение</summary>
		public System.Data.Common.DbConnection connection;

		/// <summary>Процессор для программ, которые сохраняют данные только в текстовых файлах</summary>
		public Archivator.FileArchivatorController controller;

		#endregion

		/// <summary>
		/// connection and controller are not set here and stay null until the caller assigns them.
		/// </summary>
		public TextMessageItem(ArchivatorData archive, byte device, ushort id, int interval)
		{
			this.archive = archive;
			this.device = device;
			this.id = id;
			this.interval = interval;
		}
	}
}

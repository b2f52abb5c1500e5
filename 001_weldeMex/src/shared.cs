using System;
using System.Windows.Forms;

namespace weldeMex
{
	#region Enum values

	/// <summary>Модули программы</summary>
	public enum Modules
	{
		/// <summary>Нет</summary>
		None,

		/// <summary>kControl</summary>
		Control,

		/// <summary>KFaultRepair</summary>
		FaultRepair,

		/// <summary>KMnemoEditor</summary>
		MnemoEditor,

		/// <summary>Хранилище</summary>
		Storage,

		/// <summary>Хранилище мнемосхем</summary>
		MnemoStorage,

		/// <summary>Транслятор</summary>
		Translator,

		/// <summary>Ретранслятор</summary>
		Retranslator,

		/// <summary>Архиватор</summary>
		Archivator,

		/// <summary>Просмотр мнемосхем</summary>
		MnemoViewer,

		/// <summary>Графический просмотр</summary>
		GraphicViewer,

		/// <summary>Приём сообщений</summary>
		MessageReceiver,

		/// <summary>Ручной ввод</summary>
		ManualInput
	}

	/// <summary>
	/// None is 0, so an unset Protocol field reads as None; Unassigned is a separate value.
	/// </summary>
	public enum Protocol
	{
		/// <summary>Не выбран</summary>
		None,

		/// <summary>UDP</summary>
		Udp,

		/// <summary>TCP/IP</summary>
		Tcp,

		/// <summary>Не выделено</summary>
		Unassigned
	}

	/// <summary>Вариант устройства для архивирования</summary>
	public enum ArchiveFormat
	{
		/// <summary>Sql-сервер</summary>
		Sql,

		/// <summary>Файл</summary>
		File
	}

	/// <summary>
	/// Доступ к архиву
	/// </summary>
	public enum ArchiveAccess
	{
		/// <summary>Автономный</summary>
		File,

		/// <summary>Средство доступа</summary>
		Client
	}

	/// <summary>Тип базы данных</summary>
	public enum SqlServer
	{
		/// <summary>Microsoft SQL Server</summary>
		Microsoft_SQL_Server,

		/// <summary>
		/// Values follow declaration order from 0, so inserting a member before the end changes
		/// every stored number after it.
		/// </summary>
		MySql,

		PostgreSql,

		Firebird,

		Oracle,

		DB2
	}

	/// <summary>Статус неисправности и ремонта</summary>
	public enum FaultRepairState
	{
		/// <summary>Корректно</summary>
		None,

		/// <summary>Неисправно</summary>
		Fault,

		/// <summary>Ремонтируется</summary>
		Repair,

		/// <summary>Неисправно и ремонтируется</summary>
		FaultRepair
	}

	#endregion

	#region Interfaces

	/// <summary>Интерфейс для освобождения ресурсов</summary>
	internal interface IFree { void Free(); }

	/// <summary>Интерфейс для событий отображения</summary>
	internal interface IOnFirstShow { void OnFirstShow(); }

	/// <summary>Интерфейс сервера хранилища</summary>
	public interface IStorageServer
	{
		/// <summary>Вариант устройства для архивирования</summary>
		ArchiveFormat Format { get; set; }

		/// <summary>Доступ к архиву</summary>
		ArchiveAccess Access { get; set; }

		/// <summary>Протокол</summary>
		Protocol Protocol { get; set; }

		/// <summary>UDP-порт</summary>
		ushort udpPort { get; set; }

		/// <summary>TCP/IP адрес</summary>
		string tcpIP { get; set; }

		/// <summary>TCP-порт</summary>
		ushort tcpPort { get; set; }
	}

	/// <summary>Интерфейс для sql-базы данных</summary>
	public interface ISqlConnection
	{
		/// <summary>Тип базы данных</summary>
		SqlServer server { get; set; }

		/// <summary>Строка для подключения к базе данных</summary>
		string connectionString { get; set; }

		/// <summary>Имя базы</summary>
		string dbName { get; set; }
	}

	#endregion

	#region Delegates

	/// <summary>Делегат метода Invoke. Вызывает метод сразу после обработки сообщений</summary>
	internal delegate void InvokeDelegate();

	/// <summary>Событие сокета</summary>
	/// <param name="connection">Соединение</param>
	public delegate void SocketEvent(ConnectionInfo connection);

	/// <summary>Событие UDP-клиента</summary>
	/// <param name="sender">Отправитель</param>
	/// <param name="e">Аргументы</param>
	public delegate void UdpClientEventHandler(object sender, UdpClientEventArgs e);

	#endregion

	#region Wait delegates

	/// <summary>
	/// Parameterless delegates that differ only by return type: int, bool, object or none.
	/// </summary>
	public delegate int WaitIntDelegate();
	public delegate bool WaitBoolDelegate();
	public delegate object WaitObjDelegate();
	public delegate void WaitFormDelegate();

	#endregion
}

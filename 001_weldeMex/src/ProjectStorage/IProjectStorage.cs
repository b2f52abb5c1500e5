using System;
using weldeMex.MnemoStorage;
using weldeMex.ProjectControl;

namespace weldeMex.ProjectStorage
{
	/// <summary>Хранилище проекта: история конфигураций, конфигурации хостов, файлы и "Отказ-ремонт"</summary>
	public interface IProjectStorage
	{
		#region Methods

		/// <summary>Проверить связь с хранилищем</summary>
		bool ping(int id);

		/// <summary>Получить конфигурацию проекта (0 - последнюю)</summary>
		byte[] getConfig(int id);

		/// <summary>Получить конфигурацию хоста</summary>
		byte[] getHostConfig(int id);

		/// <summary>Получить файл</summary>
		byte[] getFile(int id);

		/// <summary>Получить последнее состояние "Отказ-ремонт"</summary>
		byte[] getFaultRepair();

		/// <summary>Получить историю изменений проекта</summary>
		HistoryData getHistory();

		/// <summary>Получить историю "Отказ-ремонт"</summary>
		FaultRepairItems[] getFaultRepairHistory();

		/// <summary>Получить свободный ID файла</summary>
		int getFreeID();

		/// <summary>Получить максимальный ID хоста</summary>
		int getHostMaxID();

		DateTime getHostConfigTime(int id);

		DateTime getFileTime(int id);

		DateTime getFaultRepairTime();

		/// <summary>Сохранить версию проекта</summary>
		void saveConfig(DateTime time, string user, string comment, byte[] config, FileData[] files, ComputerData[] hosts);

		/// <summary>Сохранить конфигурацию хоста</summary>
		void saveHost(int id, string host, DateTime time, byte[] bytes);

		/// <summary>Сохранить состояние "Отказ-ремонт"</summary>
		void saveFaultRepair(FaultRepairItems items);

		/// <summary>Урезать историю до указанной версии</summary>
		void trimHistory(int id);

		/// <summary>Откатить историю до указанной версии</summary>
		void deleteHistory(int id);

		bool dbExists();

		void createDB();

		void dropDB();

		/// <summary>Скопировать содержимое другого хранилища</summary>
		void copy(IProjectStorage source);

		void Dispose();

		#endregion
	}
}

namespace weldeMex.MnemoStorage
{
	/// <summary>Хранение данных</summary>
	public interface IMnemoStorage
	{
		#region Methods

		/// <summary>Получить объект</summary>
		/// <param name="historyID">ID записи</param>
		/// <returns>История</returns>
		byte[] getStructure(int historyID);

		/// <summary>Получить данные</summary>
		/// <param name="data">Данные</param>
		void getDraft(MnemoStorageDraftData data);

		/// <summary>Получить ID свободного черновика</summary>
		/// <returns>ID</returns>
		int getFreeDraftID();

		/// <summary>Получить историю</summary>
		/// <returns>История</returns>
		HistoryData getHistory();

		/// <summary>Сохранить в базу</summary>
		/// <param name="user">Имя оператора</param>
		/// <param name="comment">Комментарий</param>
		/// <param name="structure">Данные объекта мнемосхемы</param>
		/// <param name="newDrafts">Новые данные черновиков</param>
		/// <param name="history">Добавить запись в историю?</param>
		void save(string user, string comment, byte[] structure, MnemoStorageDraftData[] newDrafts, bool history);

		/// <summary>
		/// Removes the history records and drafts whose IDs are given.
		/// </summary>
		void trimHistory(int[] historyIDs, int[] draftsIDs);

		/// <summary>
		/// Existence check only; createDB and dropDB do the changes.
		/// </summary>
		bool dbExists();

		void createDB();

		void dropDB();

		/// <summary>
		/// Declared here instead of inheriting IDisposable, so a using statement needs a cast.
		/// </summary>
		void Dispose();

		#endregion
	}
}

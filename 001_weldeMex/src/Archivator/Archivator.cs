using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Windows.Forms;
using weldeMex.KS;
using weldeMex.MacroCode;
using weldeMex.Device;

namespace weldeMex.Archivator {
    /// <summary>
    /// Список параметров архивации
    /// </summary>
    public class ArchivatorItem : ArchiveInfo {
        /// <summary>
        /// Cleared when the value changes, set once it has been written to the table.
        /// </summary>
        public bool saved = false; // параметр записан (после последнего изменения)
        public Device.Item item = new Device.Item(); // значение параметра
    }

    /// <summary>
    /// Список значений параметров архивации
    /// </summary>
    public class ArchivatorItems : List<ArchivatorItem> {
        /// <summary>
        /// Environment.TickCount value when the values were received, used to age the list.
        /// </summary>
        public int tickCount; // время получения (TickCount)
        public int count; // максимальное кол-во
    }

    /// <summary>
    /// Параметры события записи значений в таблицу архива
    /// </summary>
    public class SaveTableEventArgs : EventArgs {
        public object[] list; // список значений
        public string table; // таблица, в которую пишутся данные
        /// <summary>
        /// Passed on to saveList alongside the values.
        /// </summary>
        public int tickCount; // количество тиков, прошедших с создания списка значений
        // Конструктор
        // ----------------------------------------------------
        public SaveTableEventArgs(object[] list, string table, int tickCount) {
            this.list = list;
            this.table = table;
            this.tickCount = tickCount;
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using weldeMex.Device;
using weldeMex;
using System.IO;

namespace weldeMex.Archivator
{
    /// <summary>
    /// Контролер базы данных, который сохраняет записанные с ACH2.0.0 данные в формате ACH1.0.0
    /// на диск. В формате ACH1.0.0 записанные данные находятся в папках.
    /// </summary>
    public class FileArchivatorController : IArchive
    {
        private static string SESSION_FILE = "Sessions.dat";
        private static string CURRENTS_FILE = "Currents.dat";

        /// <summary>
        /// Событие запуска сжатия данных в факовую базу данных.
        /// </summary>
        public event EventHandler OnCompressStart;

        /// <summary>
        /// Событие окончания сжатия данных в факовую базу данных.
        /// </summary>
        public event EventHandler OnCompressEnd;

        /// <summary>
        /// Событие окончания успешного сжатия данных в факовую базу данных.
        /// </summary>
        public event EventHandler OnCompressOK;

        /// <summary>
        /// Событие возникновения ошибки при сжатии данных в факовую базу данных.
        /// </summary>
        public event ErrorEventHandler OnCompressError;

        private string _dir; // корневой каталог записанных данных
        private string _currentDir = ""; // текущий каталог записи данных
        private bool _isCompressing; // флаг сжатия данных в факовую базу данных
        private object _lockObj = new object(); // объект синхронизации для потока

        /// <summary>
        /// Создает контролер базы данных.
        /// </summary>
        /// <param name="dir">Название корневого каталога записанных данных.</param>
        public FileArchivatorController(string dir)
        {
            _dir = dir;
        }

        /// <summary>
        /// Проверка наличия базы данных.
        /// </summary>
        /// <returns>True - если корневой каталог записанных данных существует; иначе - false.</returns>
        public bool dbExists()
        {
            return Directory.Exists(_dir);
        }

        /// <summary>
        /// Возвращает массив интервалов документированного периода архивирования.
        /// </summary>
        public Range[] getWorkSessions()
        {
            // Получить полное название файла регистрации последнего периода записи.
            FileWorkSessions sesionList = new FileWorkSessions(getSessionFileName(), getLastDir());
            sesionList.read();
            
            return sesionList.ToArray();
        }

        /// <summary>
        /// Читает информацию обо всех источниках информации на момент остановки сервера.
        /// </summary>
        /// <returns>Массив источников информации.</returns>
        public Item[] getCurrents()
        {
            string fileName = getCurrentsFileName();
            if (File.Exists(fileName))
            {
                // временный список для хранения информации обо всех источниках
                List<Item> list = new List<Item>();
                // The currents file is one zipped block of Item records read until the stream
                // ends; an empty file gives an empty array, a missing file gives null.
                using (MemoryStream ms = new MemoryStream(Zip.unzip(File.ReadAllBytes(fileName))))
                {
                    using (BinaryReader br = new BinaryReader(ms))
                    {
                        while (ms.Position < ms.Length)
                            list.Add(Item.read(br));
                    }
                }
                return list.ToArray();
            }
            return null;
        }

        /// <summary>
        /// Читает информацию о заданном источнике на момент остановки сервера.
        /// </summary>
        /// <param name="device">Адрес устройства.</param>
        /// <param name="id">Id источника информации.</param>
        /// <returns>Информация о источнике.</returns>
        public Item getCurrent(byte device, ushort id)
        {
            string fileName = getCurrentsFileName();
            if (File.Exists(fileName))
            {
                using (MemoryStream ms = new MemoryStream(Zip.unzip(File.ReadAllBytes(fileName))))
                {
                    using (BinaryReader br = new BinaryReader(ms))
                    {
                        while (ms.Position < ms.Length)
                        {
                            Item item = Item.read(br);
                            // Returns the first record matching both device and id; null when none
                            // matches or the file is missing.
                            if (item.device == device && item.id == id)
                                return item;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Возвращает массив значений из файла с указанным временем.
        /// </summary>
        /// <param name="table">Название файла.</param>
        /// <param name="time">Дата и время, в которую сделана запись файла.</param>
        /// <returns>Массив источников информации с заданным временем записи в указанную таблицу.
        /// Источник может встречаться в массиве несколько раз.</returns>
        public Item[] getTable(string table, DateTime time)
        {
            // полный путь к запрошенному файлу
            string dir = getPath(time);
            // полный путь к текущему каталогу
            string currdir = getPath(DateTime.Now);

            // сгенерировать название файла
            string fileName = Path.Combine(dir, table);
            // Only today's folder holds raw .dat files; any other day is read from the .zip made
            // by compress.
            if (dir == currdir) fileName += ".dat";
            else fileName += ".zip";

            if (File.Exists(fileName))
            {
                // прочитать данные из файла в массив данных
                byte[] data = File.ReadAllBytes(fileName);
                // если файл из другого каталога, распаковать данные
                if (dir != currdir) data = Zip.unzip(data);

                // временный список для хранения данных
                List<Item> list = new List<Item>();
                using (MemoryStream ms = new MemoryStream(data))
                {
                    using (BinaryReader br = new BinaryReader(ms))
                    {
                        while (ms.Position < ms.Length)
                            list.Add(Item.read(br));
                    }
                }
                return list.ToArray();
            }
            return null;
        }

        /// <summary>
        /// Отключается от базы данных.
        /// </summary>
        public void Dispose()
        { }

        public void saveItems(ArchivatorItem[] items, string table)
        {
            // Path is resolved before the lock, so a day change between here and the write still
            // writes to the folder chosen here.
            string fileName = getPath(table);

            // Shares the lock with checkCurrentTime so a write never goes to a folder that is
            // being switched.
            lock (_lockObj)
            {
                // Append adds records to the end of the day's file and creates it if missing; the
                // stream is closed with the writer.
                FileStream fs = new FileStream(fileName, FileMode.Append);
                using (BinaryWriter bw = new BinaryWriter(fs))
                {
                    foreach (ArchivatorItem item in items)
                        item.item.write(bw);
                }
            }
        }

        public void saveCurrents(ArchivatorItem[] items)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                using (BinaryWriter bw = new BinaryWriter(ms))
                {
                    foreach (ArchivatorItem item in items)
                        if (item.item.measure.value != null) // тег, ещё не полученный, не пишется
                            item.item.write(bw);
                    // The whole file is rewritten each time, so it holds only the latest set of
                    // values.
                    File.WriteAllBytes(getCurrentsFileName(), Zip.zip(ms.ToArray()));
                }
            }
        }

        public void checkCurrentTime(string[] tables)
        {
            // вернуть нажатие, если идет процесс сжатия данных
            if (_isCompressing) return;

            string dir = getPath(DateTime.Now);
            // проверить текущий каталог
            if (_currentDir != dir)
            {
                lock (_lockObj)
                {
                    // вызвать процесс сжатия данных
                    if (_currentDir == "")
                    {
                        string lastdir = getLastDir();
                        if ((lastdir != null) && (lastdir != dir))
                            new System.Threading.Thread(new System.Threading.ParameterizedThreadStart(compress)).Start(lastdir);
                    }
                    else new System.Threading.Thread(new System.Threading.ParameterizedThreadStart(compress)).Start(_currentDir);

                    if (!Directory.Exists(dir))
                        Directory.CreateDirectory(dir);

                    // создать файлы таблиц в этом каталоге
                    _currentDir = dir;
                    // Empty table files are created up front so getTable finds a .dat file for
                    // today even before the first save.
                    foreach (string table in tables)
                    {
                        string fileName = getPath(table);
                        if (!File.Exists(fileName))
                            File.Create(fileName).Dispose();
                    }
                }
            }
        }

        private void compress(object obj)
        {
            // Set on the worker thread, so checkCurrentTime may start another thread before this
            // flag is seen.
            _isCompressing = true;
            if (OnCompressStart != null)
                OnCompressStart(this, EventArgs.Empty);
            try
            {
                // тут по идее можно было бы использовать System.IO.Compression.GZipStream
                // но чет он у меня работает как-то не так, как надо - размер файлов
                // после компрессирования остается неизменным, поэтому будем использовать
                // свой вариант.
                // обрабатываем в параллельном потоке
                string dir = (string)obj;
                // получить список файлов в директории
                string[] files = Directory.GetFiles(dir, "*.dat");
                // скомпрессировать - сжать
                foreach (string file in files)
                {
                    // прочесть данные из файла
                    byte[] buff = File.ReadAllBytes(file);
                    // преобразовать
                    buff = Zip.zip(buff);
                    // записать в другое расширение (zip)
                    File.WriteAllBytes(Path.ChangeExtension(file, "zip"), buff);
                    // удалить изначальный файл
                    File.Delete(file);
                }
                if (OnCompressOK != null)
                    OnCompressOK(this, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                if (OnCompressError != null) OnCompressError(this, new ErrorEventArgs(ex));
            }
            finally
            {
                if (OnCompressEnd != null)
                    OnCompressEnd(this, EventArgs.Empty);
                _isCompressing = false;
            }
        }

        // поиск последней директории с информацией, то есть получения через 3 подкаталога
        public string getLastDir()
        {
            // Walks year, month, day levels, taking the highest number at each; e.g. 2023/12/31
            // and 2024/1/5 give 2024/1/5.
            string dir = getLastDir(_dir);
            if (dir != null)
            {
                dir = getLastDir(dir);
                if (dir != null)
                {
                    return getLastDir(dir);
                }
            }
            return null;
        }

        // поиск последней директории с числами
        private string getLastDir(string dir)
        {
            if (Directory.Exists(dir))
            {
                string[] dirs = Directory.GetDirectories(dir);
                int num = -1;
                foreach (string d in dirs)
                {
                    int i = -1;
                    // Names that are not integers are skipped; a level with no numeric folder
                    // makes the result null.
                    if (int.TryParse(Path.GetFileNameWithoutExtension(d), out i))
                        if (num < i) num = i;
                }
                if (num == -1) return null;
                return Path.Combine(dir, num.ToString());
            }
            return null;
        }

        internal string getPath(DateTime time)
        {
            // Numbers are not zero-padded, so folder names compare correctly only as integers, not
            // as text.
            return Path.Combine(_dir, time.Year.ToString(), time.Month.ToString(), time.Day.ToString());
        }

        internal string getPath(string table)
        {
            // Before the first checkCurrentTime the table file lies directly in the root folder.
            if (_currentDir == "")
                return Path.Combine(_dir, table);

            return Path.Combine(_currentDir, table);
        }

        private string getCurrentsFileName()
        {
            return Path.Combine(_dir, CURRENTS_FILE);
        }

        public string getSessionFileName()
        {
            return Path.Combine(_dir, SESSION_FILE);
        }
    }
}

using System;
using System.IO;
using System.Windows.Forms;
using System.Collections.Generic;

namespace weldeMex.ProjectControl
{
    ///<summary>
    ///Данные о файле проекта
    ///</summary>
    public class FileData
    {
        ///<summary>
        ///Конструктор объекта
        ///</summary>
        public FileData()
        {
        }

        /// <summary>
        /// Shallow copy: strings are shared, and the network buffer array is shared with the
        /// original.
        /// </summary>
        public FileData Clone()
        {
            return (FileData)MemberwiseClone();
        }

        ///<summary>
        ///Проверяет, существует ли файл
        ///</summary>
        ///<returns>False, если файл не существует или его размер
        ///или время последнего изменения не совпадает с записями в базе</returns>
        public bool exists()
        {
            // Checks the copy in the destination directory beside the executable, not the original
            // path.
            string path = getDestinationName();
            
            if (File.Exists(path))
            {
                FileInfo file = new FileInfo(path);
                // Both size and timestamp must match exactly; a touched file with the same size
                // still counts as missing.
                return file.Length == size && file.LastWriteTime == time;
            }
            else
                return false;
        }
        ///<summary>
        ///Выровнять данные по входному файлу
        ///</summary>
        public void correct(string path)
        {
            if (File.Exists(path))
            {
                FileInfo file = new FileInfo(path);
                // Resets id to 0, which marks the entry as changed for Files.isChanged.
                this.path = path;
                this.id = 0;
                this.size = file.Length;
                this.time = file.LastWriteTime;
            }
        }

        public string getDestinationName()
        {
            // Only the file name of path is kept; the source directory is dropped and replaced by
            // dir under the executable's folder.
            return Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), 
                dir, Path.GetFileName(path));
        }
        ///<summary>
        ///Записывает объект в поток
        ///</summary>
        public void write(BinaryWriter writer)
        {
            // Field order here must match read exactly, since the stream has no field tags.
            writer.Write(id);
            writer.Write(path);
            writer.Write(dir);
            writer.Write(size);
            // ToBinary keeps the DateTimeKind, so FromBinary restores the same local or UTC time.
            writer.Write(time.ToBinary());
            writer.Write(comment);
            writer.Write(ID);
        }
        ///<summary>
        ///Читает объект из потока
        ///</summary>
        public static FileData read(BinaryReader reader)
        {
            FileData data = new FileData();
            data.id = reader.ReadInt32();
            data.path = reader.ReadString();
            data.dir = reader.ReadString();
            data.size = reader.ReadInt64();
            data.time = DateTime.FromBinary(reader.ReadInt64());
            data.comment = reader.ReadString();
            data.ID = reader.ReadUInt64();            
            return data;
        }
        ///<summary>
        ///Идентификатор файла
        ///</summary>
        public int id;
        ///<summary>
        ///Полный путь к файлу
        ///</summary>
        public string path = "";
        ///<summary>
        ///Директория назначения
        ///</summary>
        public string dir = "";
        ///<summary>
        ///Размер файла
        ///</summary>
        public long size;
        ///<summary>
        ///Время последней записи
        ///</summary>
        public DateTime time;
        ///<summary>
        ///Комментарии
        ///</summary>
        public string comment = "";
        ///<summary>
        ///Уникальный идентификатор
        ///</summary>
        public ulong ID;
        ///<summary>
        ///Буфер для передачи файла по сети
        ///</summary>
        internal byte[] bytes;     
    }
    ///<summary>
    ///Список файлов проекта
    ///</summary>    
    public class Files : List<FileData>
    {
        ///<summary>
        ///Конструктор
        ///</summary>
        public Files()
        {
        }
        ///<summary>
        ///Записать в поток
        ///</summary>
        ///<param name="writer">Бинарный поток записи</param>
        public void write(BinaryWriter writer)
        {
            // Count prefix lets read know how many records follow.
            writer.Write(Count);
            foreach (FileData data in this)
                data.write(writer); 
        }
        ///<summary>
        ///Прочитать объект из потока
        ///</summary>
        public void read(BinaryReader reader)
        {
            // Clears first, so reading replaces the list rather than appending to it.
            Clear();
            int i = reader.ReadInt32();
            while (i-- > 0)
                Add(FileData.read(reader)); 
        }
        ///<summary>
        ///Проверяет, были ли файлы изменены
        ///</summary>
        public bool isChanged()
        {
            // An id of 0 marks a file added or re-synced by correct and not yet stored.
            foreach (FileData data in this)
                if (data.id == 0) return true;
            return false;
        }
    }    
}

using System.IO;
using System.Collections.Generic;

namespace weldeMex.ProjectControl
{
    ///<summary>
    ///Класс информации о пользователе
    ///</summary>
    public class UserData
    {
        ///<summary>
        ///Имя пользователя
        ///</summary>
        public string name = "Пользователь";
        ///<summary>
        ///Пароль пользователя
        ///</summary>
        public string password = "";
        ///<summary>
        ///Уникальный идентификатор
        ///</summary>
        public ulong ID;

        /// <summary>
        /// Shallow copy; name and password strings are shared, which is harmless because strings
        /// are immutable.
        /// </summary>
        public UserData Clone()
        {
            return (UserData)MemberwiseClone();
        }
    }
    ///<summary>
    ///Список пользователей
    ///</summary>
    public class Users : List<UserData>
    {
        ///<summary>
        ///Записать в поток
        ///</summary>
        ///<param name="writer">Бинарный поток записи</param>
        public void write(BinaryWriter writer)
        {
            // Record layout is count, then name, password and ID per user; read must follow the
            // same order.
            writer.Write(Count);
            foreach (UserData item in this)
            {
                writer.Write(item.name);
                writer.Write(item.password);                
                writer.Write(item.ID);
            }
        }
        ///<summary>
        ///Прочитать из потока
        ///</summary>
        ///<param name="reader">Бинарный поток чтения</param>
        public void read(BinaryReader reader)
        {
            Clear();
            // Object initializers run in written order, so the three reads consume name, password
            // and ID in stream order.
            int i = reader.ReadInt32();
            while (i-- > 0)
                Add(new UserData()
                {
                    name = reader.ReadString(),
                    password = reader.ReadString(),
                    ID = reader.ReadUInt64()
                });
                
        }
    }
}

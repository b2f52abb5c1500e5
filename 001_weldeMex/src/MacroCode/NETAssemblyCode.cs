/*
 * Holds the assembly, namespace and class names that identify a .NET class, and can create an
 * instance of that class from an assembly stored beside the running program. Write adds the three
 * names after the base data and ReadProperties reads them back in the same order. IsEqual and
 * Clone work from the names alone.
 */
using System;
using System.Reflection; // подключаем сборку
using System.IO;// подключаем пространство имён

namespace weldeMex.MacroCode
{
    /// <summary>
    /// Код .Net сборки
    /// </summary>
    public class NETAssemblyCode : Code
    {
        /// <summary>
        /// Код сборки
        /// </summary>
        public object Code { get; set; }

        /// <summary>
        /// Имя .Net сборки
        /// </summary>
        public string AssemblyName { get; set; }

        /// <summary>
        /// Имя пространства имён
        /// </summary>
        public string NamespaceName { get; set; }

        /// <summary>
        /// Имя класса
        /// </summary>
        public string ClassName { get; set; }

        /// <summary>
        /// .Net сборка
        /// </summary>
        public NETAssemblyCode()
            : base(KIND_NET_ASSEMBLY) {
            // Empty strings instead of nulls let Write run on a new instance, since BinaryWriter
            // cannot write a null string.
            AssemblyName = NamespaceName = ClassName = "";
        }

        /// <summary>
        /// Извлекает сборку
        /// </summary>
        public void ExtractAlgorithm() {
            // Cleared first, so a failed extraction leaves Code null instead of holding an older
            // instance.
            Code = null;
            string path = System.IO.Path.GetDirectoryName(
                                Assembly.GetExecutingAssembly().Location);
            Assembly assembly = Assembly.LoadFrom(Path.Combine(path, AssemblyName));
            // GetType returns null for an unknown name, and Activator.CreateInstance then throws
            // before the null check is reached.
            Type type = assembly.GetType(NamespaceName + '.' + ClassName);
            Code = Activator.CreateInstance(type);
            if (Code == null)
                throw new ArgumentException("Ошибка при создании класса " + ClassName);
        }

        // Методы
        // -------------------------------------------------------

        public override void Write(BinaryWriter writer) {
            base.Write(writer);
            writer.Write(AssemblyName);
            writer.Write(NamespaceName);
            writer.Write(ClassName);
        }

        public override void ReadProperties(BinaryReader reader) {
            // The same three strings, in the same order, that Write appends after the base data.
            AssemblyName = reader.ReadString();
            NamespaceName = reader.ReadString();
            ClassName = reader.ReadString();
        }

        public override object Clone() {
            // A shallow copy: the clone shares the same Code instance.
            return MemberwiseClone();
        }

        public override bool IsEqual(Code code) {
            NETAssemblyCode assCode = code as NETAssemblyCode;
            // Only the three names are compared, so two instances that hold different Code objects
            // still count as equal.
            return assCode != null
                && AssemblyName == assCode.AssemblyName
                && NamespaceName == assCode.NamespaceName
                && ClassName == assCode.ClassName;
        }
    }
}

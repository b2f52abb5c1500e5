/*
 * Keeps C# source text, the assemblies it references and the name of one class, compiles the text
 * in memory at run time and puts an instance of that class in MacroCode. MacroCode stays null
 * until Compile succeeds, and Compile clears it first, so a failed compile leaves no old instance
 * behind. Write stores the base data and then these fields, and ReadProperties reads them back in
 * the same order. IsEqual compares only the stored text fields, never the compiled instance.
 */
using System;
using System.CodeDom.Compiler;
using System.IO;
using System.Reflection;
using System.Text;
using Microsoft.CSharp;

namespace weldeMex.MacroCode
{
    /// <summary>
    /// Исходный код C#, компилируемый во время работы программы
    /// </summary>
    public class CSCode : Code
    {
        /// <summary>
        /// Сборки, на которые ссылается код (имена файлов или пути)
        /// </summary>
        public string[] Assemblies { get; set; }

        public string NamespaceName { get; set; }

        public string ClassName { get; set; }

        /// <summary>
        /// Исходный код
        /// </summary>
        public string Code { get; set; }

        /// <summary>
        /// Экземпляр класса NamespaceName.ClassName из скомпилированной сборки
        /// </summary>
        public object MacroCode { get; private set; }

        /// <summary>
        /// Strings start empty rather than null because Write passes them to BinaryWriter.Write,
        /// which throws on null.
        /// </summary>
        public CSCode()
            : base(KIND_CS) {
            Assemblies = new string[0];
            NamespaceName = ClassName = Code = "";
        }

        /// <summary>
        /// Компилирует код в памяти и создаёт экземпляр класса. Сама программа добавляется к
        /// сборкам всегда: код работает с её типами (weldeMex.drasaVo).
        /// </summary>
        public void Compile() {
            MacroCode = null;
            CompilerParameters parameters = new CompilerParameters();
            parameters.GenerateInMemory = true;
            parameters.GenerateExecutable = false;
            foreach (string assembly in Assemblies)
                if (assembly.Trim() != "") parameters.ReferencedAssemblies.Add(assembly.Trim());
            parameters.ReferencedAssemblies.Add(Assembly.GetExecutingAssembly().Location);
            CompilerResults results;
            using (CSharpCodeProvider provider = new CSharpCodeProvider())
                results = provider.CompileAssemblyFromSource(parameters, Code);
            if (results.Errors.HasErrors) {
                StringBuilder message = new StringBuilder("Ошибки компиляции:");
                // Warnings are left out of the message, and each error keeps its line and column
                // in the source text.
                foreach (CompilerError error in results.Errors)
                    if (!error.IsWarning)
                        message.AppendFormat("\n({0},{1}): {2}", error.Line, error.Column, error.ErrorText);
                throw new ArgumentException(message.ToString());
            }
            // The type is looked up by the joined full name. A null result means no such type
            // exists in the compiled assembly, and that is turned into an exception.
            MacroCode = results.CompiledAssembly.CreateInstance(NamespaceName + '.' + ClassName);
            if (MacroCode == null)
                throw new ArgumentException("Ошибка при создании класса " + ClassName);
        }

        public override void Write(BinaryWriter writer) {
            base.Write(writer);
            // The count goes first so ReadProperties knows how many strings to read.
            writer.Write(Assemblies.Length);
            foreach (string assembly in Assemblies) writer.Write(assembly);
            writer.Write(NamespaceName);
            writer.Write(ClassName);
            writer.Write(Code);
        }

        /// <summary>
        /// Fields must be read in exactly the order Write wrote them, so a change to one method
        /// needs the same change in the other.
        /// </summary>
        public override void ReadProperties(BinaryReader reader) {
            Assemblies = new string[reader.ReadInt32()];
            for (int i = 0; i < Assemblies.Length; i++) Assemblies[i] = reader.ReadString();
            NamespaceName = reader.ReadString();
            ClassName = reader.ReadString();
            Code = reader.ReadString();
        }

        /// <summary>
        /// Копия делит с оригиналом скомпилированный экземпляр
        /// </summary>
        public override object Clone() {
            CSCode code = (CSCode)MemberwiseClone();
            // Only the array is copied, so edits to the copy's list do not reach the original.
            code.Assemblies = (string[])Assemblies.Clone();
            return code;
        }

        public override bool IsEqual(Code code) {
            CSCode csCode = code as CSCode;
            if (csCode == null || NamespaceName != csCode.NamespaceName || ClassName != csCode.ClassName
                || Code != csCode.Code || Assemblies.Length != csCode.Assemblies.Length)
                return false;
            // Order matters, so the same assemblies in a different order count as unequal.
            for (int i = 0; i < Assemblies.Length; i++)
                if (Assemblies[i] != csCode.Assemblies[i]) return false;
            return true;
        }

        public override void Dispose() {
            // Only the reference is cleared, and Compile must run again before MacroCode can be
            // used.
            MacroCode = null;
        }
    }
}

using System;
using System.IO;

namespace weldeMex.MacroCode
{
    /// <summary>
    /// Макрокод: текст Lua, исходный код C# или класс .Net сборки. В поток первым пишется вид
    /// кода, по нему Read создаёт нужный класс.
    /// </summary>
    public abstract class Code : IDisposable
    {
        public const int KIND_LUA = 0;
        public const int KIND_CS = 1;
        public const int KIND_NET_ASSEMBLY = 2;

        /// <summary>
        /// Вид кода
        /// </summary>
        public int Kind { get; private set; }

        protected Code(int kind) {
            Kind = kind;
        }

        public virtual void Write(BinaryWriter writer) {
            writer.Write(Kind);
        }

        public static Code Read(BinaryReader reader) {
            Code code;
            int kind = reader.ReadInt32();
            switch (kind) {
                case KIND_LUA: code = new LuaCode(); break;
                case KIND_CS: code = new CSCode(); break;
                case KIND_NET_ASSEMBLY: code = new NETAssemblyCode(); break;
                default: throw new InvalidDataException("Неизвестный вид макрокода " + kind);
            }
            code.ReadProperties(reader);
            return code;
        }

        /// <summary>
        /// Читает то, что пишет Write после вида кода
        /// </summary>
        public abstract void ReadProperties(BinaryReader reader);

        public abstract object Clone();

        public abstract bool IsEqual(Code code);

        public virtual void Dispose() {
        }
    }
}

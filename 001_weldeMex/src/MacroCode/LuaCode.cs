/*
 * Lua script text as macro code: Write puts the kind and then the text, and Code.Read, after
 * reading the kind, calls ReadProperties to read the text back.
 */
using System.IO;

namespace weldeMex.MacroCode
{
    /// <summary>
    /// Текст сценария Lua
    /// </summary>
    public class LuaCode : Code
    {
        public string Code { get; set; }

        public LuaCode()
            : base(KIND_LUA) {
            Code = "";
        }

        public override void Write(BinaryWriter writer) {
            base.Write(writer);
            writer.Write(Code);
        }

        public override void ReadProperties(BinaryReader reader) {
            Code = reader.ReadString();
        }

        /// <summary>
        /// A shallow copy is enough here, because the only field of its own is an immutable string.
        /// </summary>
        public override object Clone() {
            return MemberwiseClone();
        }

        public override bool IsEqual(Code code) {
            LuaCode luaCode = code as LuaCode;
            return luaCode != null && Code == luaCode.Code;
        }
    }
}

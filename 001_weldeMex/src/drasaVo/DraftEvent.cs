using System;
using System.Windows.Forms;
using System.IO;
using weldeMex.MacroCode;

namespace weldeMex.drasaVo
{
    /// <summary>
    /// Represents event of a draft object.
    /// </summary>
    public class DraftEvent : ICloneable, IDisposable
    {
        /// <summary>
        /// Gets or sets a value that indicates whether event has been enabled.
        /// </summary>
        public bool Enabled { get; set; }

        /// <summary>
        /// Gets or sets various macrocodes to carry out actions of event.
        /// </summary>
        public LuaCode      LuaCode { get; set; }
        public CSCode       CSCode { get; set; }
        public NETAssemblyCode      NETAssemblyCode { get; set; }

        internal ulong internalID { get; set; }

        /// <summary>
        /// Stores draft event information to a stream.
        /// </summary>
        /// <param name="writer">A binary writer to save data to a stream.</param>
        public void Write(BinaryWriter writer)
        {
            // The write order is Enabled, then the Lua, C# and assembly codes (each with an int
            // presence flag), then internalID. Read consumes the fields in exactly this order, so
            // both methods must change together.
            writer.Write(Enabled);
            WriteCode(LuaCode,          writer);
            WriteCode(CSCode,           writer);
            WriteCode(NETAssemblyCode,  writer);

            // The ID is assigned lazily from the shared Draft counter on the first save and stays
            // fixed once nonzero. An event that has never been written keeps 0.
            if (internalID == 0)
                internalID = Draft._internalID++;

            writer.Write(internalID);
        }

        /// <summary>
        /// Restore draft event information from a stream.
        /// </summary>
        /// <param name="reader">Binary reader to read data.</param>
        public void Read(BinaryReader reader)
        {
            Enabled = reader.ReadBoolean();

            // A zero flag means the code was absent when saved. Any other value means a serialized
            // code follows.
            if (reader.ReadInt32() == 0)
                LuaCode = null;
            else
                LuaCode = (LuaCode)Code.Read(reader);

            if (reader.ReadInt32() == 0)
                CSCode = null;
            else
            {
                CSCode = (CSCode)Code.Read(reader);
                // A compile failure is only reported in a message box. The loaded code object is
                // kept, and reading continues with the next field.
                try { CSCode.Compile(); }
                catch (Exception e)
                { MessageBox.Show(e.Message);  }
            }

            if (reader.ReadInt32() == 0)
                NETAssemblyCode = null;
            else
            {
                NETAssemblyCode = (NETAssemblyCode)Code.Read(reader);
                try { NETAssemblyCode.ExtractAlgorithm(); }
                catch (Exception e)
                {  MessageBox.Show(e.Message);  }
            }

            internalID = reader.ReadUInt64();
        }

        /// <summary>
        /// Creates a new object that is a copy of the current instance.
        /// </summary>
        /// <returns>A new copy of the current object.</returns>
        public virtual object Clone()
        {
            // Clone leaves internalID at 0, so the copy receives a fresh ID on its first Write
            // rather than sharing this one.
            DraftEvent de = new DraftEvent
            {
                Enabled = this.Enabled,
            };
            
            if (LuaCode != null)
                de.LuaCode = (LuaCode)this.LuaCode.Clone();
            
            if (CSCode != null)
                de.CSCode = (CSCode)this.CSCode.Clone();

            if (NETAssemblyCode != null)
                de.NETAssemblyCode = (NETAssemblyCode)this.NETAssemblyCode.Clone();

            return de;
        }

        /// <summary>
        /// Stores a macrocode to a stream.
        /// </summary>
        /// <param name="code">An object to write.</param>
        /// <param name="writer">A binary writer to save data to a stream.</param>
        private void WriteCode(Code code, BinaryWriter writer)
        {
            // The int flag (0 or 1) before each code lets Read tell an absent code from a stored
            // one.
            if (code == null)
                writer.Write(0);
            else
            {
                writer.Write(1);
                code.Write(writer);
            }
        }

        #region IDisposable Members

        /// <summary>
        /// Releases all resources used by this <see cref="DraftEvent"/>.
        /// </summary>
        public virtual void Dispose()
        {
        }
        #endregion
    }
}

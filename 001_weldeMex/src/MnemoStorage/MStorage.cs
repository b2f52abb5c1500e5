namespace weldeMex.MnemoStorage
{
    using System;
    using System.IO;

    public class StructureItem
    {
        public int historyID;
        public byte[] bytes;

        //element struct
        public void write(BinaryWriter writer)
        {
            writer.Write(historyID);
            writer.Write(bytes.Length);
            writer.Write(bytes);
        }
        public static StructureItem read(BinaryReader reader)
        {
            // Object initializers run in textual order, so the id, then the length, then the
            // payload are read in the same order write emits them.
            return new StructureItem() { historyID = reader.ReadInt32(), bytes = reader.ReadBytes(reader.ReadInt32()) };
        }
    }

    public class SqlFileItem
    {
        public int id;
        public System.DateTime time;
        public byte[] bytes;
        public string name = "";
        
        public void write(BinaryWriter writer)
        {
            writer.Write(id);
            // BinaryWriter writes the string with a length prefix, which ReadString consumes on
            // the way back.
            writer.Write(name);
            // ToBinary packs the ticks and the DateTimeKind into one Int64, so FromBinary restores
            // both.
            writer.Write(time.ToBinary());            
            writer.Write(bytes.Length);
            writer.Write(bytes);
        }
        public static SqlFileItem read(BinaryReader reader)
        {
            // Fields must be read in exactly write's order; reordering either method misaligns
            // every later read from the stream.
            return new SqlFileItem() { 
                id = reader.ReadInt32(), 
                name = reader.ReadString(),
                time = DateTime.FromBinary(reader.ReadInt64()),
                bytes = reader.ReadBytes(reader.ReadInt32()) };
        }
    }

}

/*
 * Data for a draft leaf: its stored id and name, the loaded raw bytes, and the opened draft or
 * argument list.
 */
using System;
using weldeMex.drasaVo;

namespace weldeMex.MnemoStorage
{
    public class MnemoStorageDraftData : MnemoStorageNodeData
    {
        public int id;
        public string name;
        public DateTime time;
        public int size;
        public byte[] bytes;
        public Draft draft;
        public Args args;
    }
}

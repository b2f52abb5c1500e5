/*
 * Base node data holding the storage identifier shared by folders and drafts.
 */
namespace weldeMex.MnemoStorage
{
    public class MnemoStorageNodeData
    {
        public ulong ID;
    }
}

/*
 * Supplies MnemoStorageTree as the tree for the ksContainer base.
 */
using System.Windows.Forms;

namespace weldeMex.MnemoStorage
{
    class MnemoStorageContainer : KS.ksContainer
    {
        protected override KS.ksTree createTree()
        {
            return new MnemoStorageTree();
        }
    }
}

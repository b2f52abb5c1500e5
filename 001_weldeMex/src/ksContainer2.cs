/*
 * A container that sets its top and bottom colors to the system control color and builds its tree
 * as a weldeMexTree.
 */
using System.Drawing;
using System.Windows.Forms;
using weldeMex.KS;

namespace weldeMex
{
    public class ksContainer2 : ksContainer
    {
        public ksContainer2()
        {
            Color control = Color.FromKnownColor(KnownColor.Control);
            BottomColor = TopColor = control;
        }

        protected override ksTree createTree()
        {
            return new weldeMexTree();
        }
    }
}

/*
 * Makes a user-painted, double-buffered control that treats every key except Tab as an input key.
 * Arrows and other keys therefore reach its key handlers, while Tab still moves focus.
 */
using System.Windows.Forms;

namespace weldeMex.KS
{
    class Panel2:UserControl
    {
        internal Panel2()
        {
            this.SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer |
            ControlStyles.UserPaint, true);
        }

        protected override bool IsInputKey(Keys keyData)
        {
            if (keyData == Keys.Tab)
                return false;
            return true;
        }
    }
}

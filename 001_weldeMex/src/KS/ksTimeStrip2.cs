/*
 * Extends ksTimeStrip so setting ScaleHeight also updates tree.topSpace and repaints, and every
 * key except Tab goes to the control.
 */
using System.Windows.Forms;

namespace weldeMex.KS {
  internal class ksTimeStrip2 : ksTimeStrip {
    public int ScaleHeight {
      get { return base.ScaleHeight; }
      set {
        base.ScaleHeight = value;
        tree.topSpace = value;
        Invalidate();
      }
    }

    protected override bool IsInputKey(Keys keyData) {
      if (keyData == Keys.Tab) return false;
      return true;
    }
  }
}

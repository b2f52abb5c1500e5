/*
 * Exposes a time strip's protected mouse, key and paint handlers so another control can forward
 * its own events into it. Mouse positions arrive in the sender's coordinates and are shifted by
 * the strip's Left: X 150 with Left 100 becomes 50, and Y passes unchanged. Tab is kept out of the
 * input keys so it still changes focus.
 */
using System.Windows.Forms;

namespace weldeMex.KS
{
    class ksTimeStrip3:ksTimeStrip
    {
        internal void doOnMouseDown(MouseEventArgs e)
        {
            e=new MouseEventArgs(e.Button,e.Clicks,e.X-Left,e.Y,e.Delta);
            base.OnMouseDown(e);
        }

        internal void doOnMouseUp(MouseEventArgs e)
        {
            e=new MouseEventArgs(e.Button,e.Clicks,e.X-Left,e.Y,e.Delta);
            base.OnMouseUp(e);
        }
        internal void doOnMouseMove(MouseEventArgs e)
        {
            e=new MouseEventArgs(e.Button,e.Clicks,e.X-Left,e.Y,e.Delta);
            base.OnMouseMove(e);
        }

        internal void doOnKeyDown(KeyEventArgs e)
        {
            this.OnKeyDown(e);
        }

        internal void doOnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
        }

        protected override bool IsInputKey(Keys keyData)
        {
            if (keyData == Keys.Tab)
                return false;
            return true;
        }
    }
}

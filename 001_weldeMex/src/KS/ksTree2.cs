/*
 * Subclass of ksTree whose internal wrappers let other code in the assembly call the tree's
 * protected mouse, key and paint handlers, and whose node editing parents the edit box to the ts
 * control.
 */
using System;
using System.ComponentModel.Design;
using System.Windows.Forms;

namespace weldeMex.KS
{
    internal class ksTree2 : ksTree
    {
        internal ksTimeStrip2 ts;

        /// <summary>
        /// Each do* method only forwards its argument to the matching protected handler.
        /// </summary>
        internal void doOnMouseDown(MouseEventArgs e)
        {
            OnMouseDown(e);
        }
        internal void doOnKeyDown(KeyEventArgs e)
        {
            OnKeyDown(e);
        }
        internal void doOnPaint(PaintEventArgs e)
        {
            OnPaint(e);
        }

        internal override void editNode(ksNode node)
        {
            // The box is built once, on the first edit, so its Leave and KeyDown handlers are
            // attached only once; ts must already be set by then.
            if (editBox == null)
            {
                editBox = new TextBox();
                editBox.Visible = false;
                editBox.Multiline = true;
                editBox.Leave += new EventHandler(onEditLeave);
                editBox.KeyDown += new KeyEventHandler(onEditKeyDown);
                editBox.Parent = ts;
            }
            base.editNode(node);
        }
    }
}

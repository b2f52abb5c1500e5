/*
 * Exposes a tree's protected mouse, key and paint handlers so a host can forward events to it, and
 * places the tree's edit box on the host's panel.
 */
using System;
using System.Windows.Forms;

namespace weldeMex.KS
{
    class ksTree3:ksTree 
    {
        internal ksTreeTime host;

        internal void doOnMouseDown(MouseEventArgs e)
        {
            this.OnMouseDown(e);
        }

        internal void doOnMouseUp(MouseEventArgs e)
        {
            this.OnMouseUp(e);
        }

        internal void doOnMouseMove(MouseEventArgs e)
        {
            this.OnMouseMove(e);
        }

        internal void doOnKeyDown(KeyEventArgs e)
        {
            this.OnKeyDown(e);
        }

        internal void doOnPaint(PaintEventArgs e)
        {
            this.OnPaint(e);
        }

        /// <summary>
        /// On the first edit, a hidden multiline TextBox is created with the inherited leave and
        /// key handlers and parented to host.panel, so host must be set before any node is edited.
        /// Later edits reuse the same box.
        /// </summary>
        internal override void editNode(ksNode node)
        {
            if (editBox == null)
            {
                editBox = new TextBox();
                editBox.Visible = false;
                editBox.Multiline = true;
                editBox.Leave += new EventHandler(onEditLeave);
                editBox.KeyDown += new KeyEventHandler(onEditKeyDown);
                editBox.Parent = host.panel;
            }
            base.editNode(node);
        }
    }
}

/*
 * Creates a text entity by rectangle input. At input index 1 it asks for the text in a dialog and
 * stores it on the MultiString entity, or steps back if the dialog is cancelled; base.Next runs in
 * both cases. The dialog is created once and reused until it is cleared.
 */
using weldeMex.drasaVo;
using System.Drawing;
using System.Windows.Forms;

namespace weldeMex.drasaVoEditor
{
    public class NewTextCommand : NewRectangleCommand
    {
        private TextForm _form;

        public NewTextCommand(DraftEdit draftEdit) : base(draftEdit, 8)
        {
        }

        public override void Next()
        {
            int index = Inputs.CurrentIndex;
            if (index == 1)
            {
                if (_form == null)
                {
                    _form = new TextForm();
                }
                if (_form.ShowDialog() == DialogResult.OK)
                {
                    (Entity as MultiString).Text = _form.textBox1.Text;
                }
                else
                {
                    UndoStep();
                }
            }
            base.Next();
        }

        public override void Rollback()
        {
            base.Rollback();
            if (_form != null)
            {
                _form.Dispose();
            }
        }

        protected override void DrawHelpers(Graphics graphics, RectangleF rectangle)
        {
            DrawRectangle(graphics, rectangle);
        }

        /// <summary>
        /// Disposes and clears the form so a later Next creates a fresh one, whereas Rollback only
        /// disposes it.
        /// </summary>
        protected override void ClearGarbage()
        {
            if (_form != null)
            {
                _form.Dispose();
                _form = null;
            }
        }
    }
}

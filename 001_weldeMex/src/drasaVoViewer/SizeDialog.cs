/*
 * A fixed-size modal dialog that asks for a page width and height in whole millimetres. The caller
 * may set Size before ShowDialog and reads it after an OK result. Both directions go straight
 * through the two NumericUpDown boxes, so the dialog keeps no other state.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace weldeMex.drasaVoViewer
{
    /// <summary>
    /// Диалог размера страницы (в миллиметрах) для многостраничной печати
    /// </summary>
    public class SizeDialog : Form
    {
        private NumericUpDown widthBox;
        private NumericUpDown heightBox;

        /// <summary>
        /// Page size in millimetres; A4 portrait to begin with.
        /// </summary>
        public new Size Size
        {
            // The decimal box values are cast to int, which truncates any fraction.
            get { return new Size((int)widthBox.Value, (int)heightBox.Value); }
            set
            {
                // NumericUpDown throws ArgumentOutOfRangeException for a value outside its Minimum
                // and Maximum, so each side given here must lie within 10..10000.
                widthBox.Value = value.Width;
                heightBox.Value = value.Height;
            }
        }

        public SizeDialog()
        {
            Text = "Размер страницы";
            ClientSize = new System.Drawing.Size(230, 100);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = MaximizeBox = false;
            ShowInTaskbar = false;

            // The boxes start at 210 x 297, which is A4 portrait.
            widthBox = new NumericUpDown { Minimum = 10, Maximum = 10000, Value = 210, Location = new Point(110, 10), Width = 110 };
            heightBox = new NumericUpDown { Minimum = 10, Maximum = 10000, Value = 297, Location = new Point(110, 38), Width = 110 };
            var okButton = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(64, 68) };
            var cancelButton = new Button { Text = "Отмена", DialogResult = DialogResult.Cancel, Location = new Point(145, 68) };
            Controls.AddRange(new Control[]
            {
                new Label { Text = "Ширина, мм:", Location = new Point(8, 12), AutoSize = true }, widthBox,
                new Label { Text = "Высота, мм:", Location = new Point(8, 40), AutoSize = true }, heightBox,
                okButton, cancelButton
            });
            // AcceptButton lets Enter confirm the size, and CancelButton lets Esc cancel the
            // dialog.
            AcceptButton = okButton;
            CancelButton = cancelButton;
        }
    }
}

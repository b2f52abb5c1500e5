/*
 * A modal dialog for multi-line text: the caller sets and reads the public textBox1, and the OK
 * and Отмена buttons close the dialog through their DialogResult values.
 */
using System.Drawing;
using System.Windows.Forms;

namespace weldeMex.drasaVoEditor
{
    /// <summary>
    /// Диалог ввода многострочного текста (новый текст и свойство «Текст»)
    /// </summary>
    public class TextForm : Form
    {
        /// <summary>
        /// Public so the caller can put the current text in before ShowDialog and read it back
        /// after an OK result.
        /// </summary>
        public TextBox textBox1;
        private Button okButton;
        private Button cancelButton;

        public TextForm()
        {
            Text = "Текст";
            ClientSize = new Size(400, 240);
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = MaximizeBox = false;
            ShowInTaskbar = false;

            // Enter makes a new line in the box, so only the button (or Esc) closes the dialog.
            textBox1 = new TextBox
            {
                Multiline = true,
                AcceptsReturn = true,
                AcceptsTab = true,
                ScrollBars = ScrollBars.Both,
                WordWrap = false,
                Location = new Point(8, 8),
                Size = new Size(384, 192),
                Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right
            };
            // Setting DialogResult on a button closes the modal dialog with that result when the
            // button is clicked, so no click handlers are needed.
            okButton = new Button
            {
                Text = "OK",
                DialogResult = DialogResult.OK,
                Location = new Point(236, 208),
                Anchor = AnchorStyles.Bottom | AnchorStyles.Right
            };
            cancelButton = new Button
            {
                Text = "Отмена",
                DialogResult = DialogResult.Cancel,
                Location = new Point(317, 208),
                Anchor = AnchorStyles.Bottom | AnchorStyles.Right
            };
            // The border is left sizable: the text box is anchored on all four sides, so it
            // stretches with the window, while both buttons stay pinned to the lower-right corner.
            Controls.AddRange(new Control[] { textBox1, okButton, cancelButton });
            CancelButton = cancelButton;
        }
    }
}

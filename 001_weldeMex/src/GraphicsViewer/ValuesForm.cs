/*
 * Holds a label and a read-only multiline box that callers fill through the public fields.
 * Anchoring lets the box grow and keeps the close button at bottom right on resize.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace weldeMex.GraphicsViewer
{
    /// <summary>
    /// Немодальное окно со списком значений видимого участка графика (время, качество, значение),
    /// текст можно копировать.
    /// </summary>
    public class ValuesForm : Form
    {
        public Label label1;
        public TextBox textBox1;
        private Button closeButton;

        public ValuesForm()
        {
            InitializeComponent();
        }

        private void closeButton_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void InitializeComponent()
        {
            this.label1 = new Label();
            this.textBox1 = new TextBox();
            this.closeButton = new Button();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new Point(12, 9);
            this.label1.Text = "";
            // 
            // textBox1
            // 
            this.textBox1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.textBox1.Location = new Point(12, 28);
            this.textBox1.Multiline = true;
            this.textBox1.ReadOnly = true;
            this.textBox1.BackColor = SystemColors.Window;
            this.textBox1.ScrollBars = ScrollBars.Both;
            this.textBox1.WordWrap = false;
            this.textBox1.Size = new Size(360, 300);
            // 
            // closeButton
            // 
            this.closeButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.closeButton.Location = new Point(297, 336);
            this.closeButton.Size = new Size(75, 23);
            this.closeButton.Text = "Закрыть";
            this.closeButton.UseVisualStyleBackColor = true;
            this.closeButton.Click += new EventHandler(this.closeButton_Click);
            // 
            // ValuesForm
            // 
            this.CancelButton = this.closeButton;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(384, 371);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.textBox1);
            this.Controls.Add(this.closeButton);
            this.MinimizeBox = false;
            this.Text = "Значения";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}

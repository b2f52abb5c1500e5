/*
 * Builds a fixed legend dialog of colour swatches with captions. COLORS and TEXTS are read
 * pairwise by index, so TEXTS needs at least as many entries as COLORS, in matching order.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace weldeMex.GraphicsViewer
{
    /// <summary>
    /// Легенда цветов полосы признаков канала (flagBrushes в GraphicsPanel) и промежутков между
    /// сеансами работы архиватора.
    /// </summary>
    public class LegendForm : Form
    {
        /// <summary>
        /// Rows sit 22 pixels apart, so the close button position and client height follow from
        /// COLORS.Length; with eight rows the button lands at y = 12 + 8 * 22 + 4 = 192.
        /// </summary>
        private static readonly Color[] COLORS = { Color.Black, Color.Blue, Color.Silver, Color.Magenta, Color.Red, Color.Yellow, Color.Lime, Color.Brown };
        private static readonly string[] TEXTS = {
            "Неисправность и ремонт",
            "Ремонт",
            "Неисправность",
            "Плохое качество",
            "За аварийной границей",
            "За предупредительной границей",
            "Норма",
            "Архиватор не работал" };
        private Button okButton;

        public LegendForm()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            for (int i = 0; i < COLORS.Length; i++)
            {
                Panel panel = new Panel();
                panel.BackColor = COLORS[i];
                panel.BorderStyle = BorderStyle.FixedSingle;
                panel.Location = new Point(12, 12 + i * 22);
                panel.Size = new Size(32, 14);
                Label label = new Label();
                label.AutoSize = true;
                label.Location = new Point(52, 12 + i * 22);
                label.Text = TEXTS[i];
                this.Controls.Add(panel);
                this.Controls.Add(label);
            }
            this.okButton = new Button();
            this.okButton.DialogResult = DialogResult.OK;
            this.okButton.Location = new Point(157, 12 + COLORS.Length * 22 + 4);
            this.okButton.Size = new Size(75, 23);
            this.okButton.Text = "Закрыть";
            this.okButton.UseVisualStyleBackColor = true;
            this.Controls.Add(this.okButton);
            this.AcceptButton = this.okButton;
            this.CancelButton = this.okButton;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(244, this.okButton.Bottom + 12);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.Manual;
            this.Text = "Легенда";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}

/*
 * Modal interval dialog. The OK click handler runs before the form closes with DialogResult.OK, so
 * the date and time merge is finished by the time ShowDialog returns.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace weldeMex.GraphicsViewer
{
    /// <summary>
    /// Диалог интервала просмотра: даты (dateTimePicker1, 2) и время (dateTimePicker3, 4) начала
    /// и конца. По OK в dateTimePicker3/4 оказываются полные дата и время.
    /// </summary>
    public class RangeDialog : Form
    {
        public DateTimePicker dateTimePicker1;
        public DateTimePicker dateTimePicker2;
        public DateTimePicker dateTimePicker3;
        public DateTimePicker dateTimePicker4;
        private Label label1;
        private Label label2;
        private Button okButton;
        private Button cancelButton;

        public RangeDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Cancel skips this merge, so after Cancel the time pickers keep only the date they
        /// started with.
        /// </summary>
        private void okButton_Click(object sender, EventArgs e)
        {
            // The day comes from the short-format picker and the time of day from the time picker;
            // a day at midnight plus a 14:30 time gives that day at 14:30.
            dateTimePicker3.Value = dateTimePicker1.Value.Date + dateTimePicker3.Value.TimeOfDay;
            dateTimePicker4.Value = dateTimePicker2.Value.Date + dateTimePicker4.Value.TimeOfDay;
        }

        private void InitializeComponent()
        {
            this.label1 = new Label();
            this.label2 = new Label();
            this.dateTimePicker1 = new DateTimePicker();
            this.dateTimePicker2 = new DateTimePicker();
            this.dateTimePicker3 = new DateTimePicker();
            this.dateTimePicker4 = new DateTimePicker();
            this.okButton = new Button();
            this.cancelButton = new Button();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new Point(12, 16);
            this.label1.Text = "С:";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new Point(12, 46);
            this.label2.Text = "По:";
            // 
            // dateTimePicker1, dateTimePicker3
            // 
            this.dateTimePicker1.Format = DateTimePickerFormat.Short;
            this.dateTimePicker1.Location = new Point(44, 12);
            this.dateTimePicker1.Size = new Size(110, 20);
            this.dateTimePicker3.Format = DateTimePickerFormat.Time;
            this.dateTimePicker3.ShowUpDown = true;
            this.dateTimePicker3.Location = new Point(160, 12);
            this.dateTimePicker3.Size = new Size(90, 20);
            // 
            // dateTimePicker2, dateTimePicker4
            // 
            this.dateTimePicker2.Format = DateTimePickerFormat.Short;
            this.dateTimePicker2.Location = new Point(44, 42);
            this.dateTimePicker2.Size = new Size(110, 20);
            this.dateTimePicker4.Format = DateTimePickerFormat.Time;
            this.dateTimePicker4.ShowUpDown = true;
            this.dateTimePicker4.Location = new Point(160, 42);
            this.dateTimePicker4.Size = new Size(90, 20);
            // 
            // okButton
            // 
            this.okButton.DialogResult = DialogResult.OK;
            this.okButton.Location = new Point(94, 76);
            this.okButton.Size = new Size(75, 23);
            this.okButton.Text = "OK";
            this.okButton.UseVisualStyleBackColor = true;
            this.okButton.Click += new EventHandler(this.okButton_Click);
            // 
            // cancelButton
            // 
            this.cancelButton.DialogResult = DialogResult.Cancel;
            this.cancelButton.Location = new Point(175, 76);
            this.cancelButton.Size = new Size(75, 23);
            this.cancelButton.Text = "Отмена";
            this.cancelButton.UseVisualStyleBackColor = true;
            // 
            // RangeDialog
            // 
            this.AcceptButton = this.okButton;
            this.CancelButton = this.cancelButton;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(262, 111);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.dateTimePicker1);
            this.Controls.Add(this.dateTimePicker3);
            this.Controls.Add(this.dateTimePicker2);
            this.Controls.Add(this.dateTimePicker4);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.cancelButton);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.Manual;
            this.Text = "Интервал";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}

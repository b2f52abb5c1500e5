/*
 * Login dialog exposing a user combo box and a masked password box. It only returns OK or Cancel,
 * and Enter and Escape map to those buttons.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace weldeMex.ProjectControl
{
	/// <summary>
	/// Вход пользователя: имя из списка пользователей проекта и пароль. Проверяет вызывающий.
	/// </summary>
	public class UserForm : Form
	{
		public ComboBox comboBox1;
		public TextBox textBox1;
		private Label label1;
		private Label label2;
		private Button okButton;
		private Button cancelButton;

		public UserForm()
		{
			InitializeComponent();
		}

		private void InitializeComponent()
		{
			this.label1 = new Label();
			this.label2 = new Label();
			this.comboBox1 = new ComboBox();
			this.textBox1 = new TextBox();
			this.okButton = new Button();
			this.cancelButton = new Button();
			this.SuspendLayout();
			this.label1.AutoSize = true;
			this.label1.Location = new Point(12, 15);
			this.label1.Text = "Пользователь";
			this.label2.AutoSize = true;
			this.label2.Location = new Point(12, 42);
			this.label2.Text = "Пароль";
			this.comboBox1.Location = new Point(100, 12);
			this.comboBox1.Size = new Size(172, 21);
			this.comboBox1.TabIndex = 0;
			this.textBox1.Location = new Point(100, 39);
			this.textBox1.Size = new Size(172, 20);
			this.textBox1.TabIndex = 1;
			this.textBox1.UseSystemPasswordChar = true;
			this.okButton.DialogResult = DialogResult.OK;
			this.okButton.Location = new Point(116, 70);
			this.okButton.Size = new Size(75, 23);
			this.okButton.TabIndex = 2;
			this.okButton.Text = "OK";
			this.cancelButton.DialogResult = DialogResult.Cancel;
			this.cancelButton.Location = new Point(197, 70);
			this.cancelButton.Size = new Size(75, 23);
			this.cancelButton.TabIndex = 3;
			this.cancelButton.Text = "Отмена";
			this.AcceptButton = this.okButton;
			this.CancelButton = this.cancelButton;
			this.ClientSize = new Size(284, 105);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.comboBox1);
			this.Controls.Add(this.textBox1);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.cancelButton);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MinimizeBox = this.MaximizeBox = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterScreen;
			this.Text = "Вход в систему";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}

/*
 * Modal dialog asking for a multi-line comment: getComment shows it, returns the DialogResult and
 * gives back the text only on OK.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace weldeMex
{
	/// <summary>
	/// Запрашивает комментарий к сохраняемым изменениям.
	/// </summary>
	public class CommentForm : Form
	{
		private TextBox textBox1;
		private Button okButton;
		private Button cancelButton;

		public CommentForm()
		{
			InitializeComponent();
		}

		/// <summary>Показывает диалог; комментарий пуст, если диалог отменён</summary>
		public static DialogResult getComment(out string comment)
		{
			using (CommentForm form = new CommentForm())
			{
				DialogResult result = form.ShowDialog();
				// The text is read before the using block disposes the form; on Cancel or close
				// the comment is empty.
				comment = result == DialogResult.OK ? form.textBox1.Text : "";
				return result;
			}
		}

		private void InitializeComponent()
		{
			this.textBox1 = new TextBox();
			this.okButton = new Button();
			this.cancelButton = new Button();
			this.SuspendLayout();
			this.textBox1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.textBox1.Location = new Point(12, 12);
			this.textBox1.Multiline = true;
			this.textBox1.ScrollBars = ScrollBars.Vertical;
			this.textBox1.Size = new Size(360, 110);
			this.textBox1.TabIndex = 0;
			this.okButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.okButton.DialogResult = DialogResult.OK;
			this.okButton.Location = new Point(216, 130);
			this.okButton.Size = new Size(75, 23);
			this.okButton.TabIndex = 1;
			this.okButton.Text = "OK";
			this.cancelButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.cancelButton.DialogResult = DialogResult.Cancel;
			this.cancelButton.Location = new Point(297, 130);
			this.cancelButton.Size = new Size(75, 23);
			this.cancelButton.TabIndex = 2;
			this.cancelButton.Text = "Отмена";
			this.AcceptButton = this.okButton;
			this.CancelButton = this.cancelButton;
			this.ClientSize = new Size(384, 165);
			this.Controls.Add(this.textBox1);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.cancelButton);
			this.FormBorderStyle = FormBorderStyle.SizableToolWindow;
			this.MinimizeBox = this.MaximizeBox = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterScreen;
			this.Text = "Комментарий";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}

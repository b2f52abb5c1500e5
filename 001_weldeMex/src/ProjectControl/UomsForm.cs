/*
 * Edits the project's units of measure as lines of a text box. The setter drops empty entries, and
 * the getter puts the empty unit back in first place.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace weldeMex.ProjectControl
{
	/// <summary>
	/// Список единиц измерения проекта: по одной в строке. Пустая единица (сброс) всегда первая.
	/// </summary>
	public class UomsForm : Form
	{
		private TextBox textBox1;
		private Button okButton;
		private Button cancelButton;

		public UomsForm()
		{
			InitializeComponent();
		}

		public string[] Uoms
		{
			get
			{
				// The getter trims each line and skips blanks and duplicates, so the lines " kg",
				// "kg" and "" give {"", "kg"}.
				List<string> list = new List<string>();
				list.Add("");
				foreach (string line in textBox1.Lines)
					if (line.Trim() != "" && !list.Contains(line.Trim()))
						list.Add(line.Trim());
				return list.ToArray();
			}
			set
			{
				List<string> list = new List<string>();
				foreach (string uom in value)
					if (uom != "")
						list.Add(uom);
				textBox1.Lines = list.ToArray();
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
			this.textBox1.AcceptsReturn = true;
			this.textBox1.ScrollBars = ScrollBars.Vertical;
			this.textBox1.Size = new Size(260, 300);
			this.textBox1.TabIndex = 0;
			this.okButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.okButton.DialogResult = DialogResult.OK;
			this.okButton.Location = new Point(116, 320);
			this.okButton.Size = new Size(75, 23);
			this.okButton.TabIndex = 1;
			this.okButton.Text = "OK";
			this.cancelButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.cancelButton.DialogResult = DialogResult.Cancel;
			this.cancelButton.Location = new Point(197, 320);
			this.cancelButton.Size = new Size(75, 23);
			this.cancelButton.TabIndex = 2;
			this.cancelButton.Text = "Отмена";
			this.CancelButton = this.cancelButton;
			this.ClientSize = new Size(284, 355);
			this.Controls.Add(this.textBox1);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.cancelButton);
			this.MinimizeBox = this.MaximizeBox = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "Единицы измерения";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}

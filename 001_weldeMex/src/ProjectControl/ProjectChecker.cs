/*
 * Collects warnings about the modules tree of a ModulesConfigForm and shows them read-only when
 * the form is built. It checks that there is at least one project storage, that SQL storages have
 * a connection string, that file storages with file access have a directory, and that computer
 * names are unique. It also checks that each additional-software name matches the file name of
 * some project file.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using weldeMex.KS;

namespace weldeMex.ProjectControl
{
	/// <summary>
	/// Проверка проекта перед сохранением: хранилища проекта, имена компьютеров и дополнительное
	/// ПО. Замечания показываются в окне и возвращаются getCheckResult().
	/// </summary>
	public class ProjectChecker : Form
	{
		private ModulesConfigForm _form;
		private TextBox textBox1;
		private Button closeButton;

		public ProjectChecker(ModulesConfigForm form)
		{
			_form = form;
			InitializeComponent();
			string result = getCheckResult();
			textBox1.Text = result.Length > 0 ? result : "Замечаний нет.";
			textBox1.Select(0, 0);
		}

		/// <summary>Замечания, по одному в строке; пустая строка, если замечаний нет</summary>
		public string getCheckResult()
		{
			List<string> list = new List<string>();
			ModulesTree tree = _form.Tree;

			ksNode[] storages = tree.getStorages();
			if (storages.Length == 0)
				list.Add("Не задано ни одного хранилища проекта.");
			foreach (ksNode node in storages)
			{
				ProjectStorageData data = (ProjectStorageData)node.Data;
				// The place label joins the parent node text and the storage node text, for
				// example "PC1/Archive".
				string place = string.Format("{0}/{1}", node.Parent.Text, node.Text);
				if (data.Format == ArchiveFormat.Sql && data.connectionString.Trim() == "")
					list.Add(string.Format("{0}: не задана строка подключения.", place));
				if (data.Format == ArchiveFormat.File && data.Access == ArchiveAccess.File && data.dir.Trim() == "")
					list.Add(string.Format("{0}: не задан каталог.", place));
			}

			List<string> hosts = new List<string>();
			foreach (ksNode computer in tree.Nodes)
			{
				// One warning is added for each extra occurrence, so three computers named A give
				// two warnings.
				if (hosts.Contains(computer.Text))
					list.Add(string.Format("Компьютер {0} задан несколько раз.", computer.Text));
				else
					hosts.Add(computer.Text);
			}

			// Additional software is written to a host config only when the project has the file.
			foreach (ksNode node in tree.getAdditionalFiles())
				foreach (string name in ((AdditionalSoftNodeData)node.Data).additionalSoft)
				{
					bool found = false;
					// Matching uses only the file name part of file.path and is case-sensitive, so
					// a different directory does not matter.
					foreach (FileData file in _form._settings.files)
						if (Path.GetFileName(file.path) == name)
							found = true;
					if (!found)
						list.Add(string.Format("{0}: нет файла дополнительного ПО {1}.", node.Text, name));
				}

			return string.Join(Environment.NewLine, list.ToArray());
		}

		private void InitializeComponent()
		{
			this.textBox1 = new TextBox();
			this.closeButton = new Button();
			this.SuspendLayout();
			this.textBox1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.textBox1.Location = new Point(12, 12);
			this.textBox1.Multiline = true;
			this.textBox1.ReadOnly = true;
			this.textBox1.ScrollBars = ScrollBars.Both;
			this.textBox1.WordWrap = false;
			this.textBox1.Size = new Size(460, 250);
			this.closeButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.closeButton.Location = new Point(397, 270);
			this.closeButton.Size = new Size(75, 23);
			this.closeButton.Text = "Закрыть";
			this.closeButton.Click += delegate { Close(); };
			this.CancelButton = this.closeButton;
			this.ClientSize = new Size(484, 305);
			this.Controls.Add(this.textBox1);
			this.Controls.Add(this.closeButton);
			this.StartPosition = FormStartPosition.CenterScreen;
			this.Text = "Проверка проекта";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}

/*
 * Shows two versions of a draft side by side in a three-column list. Name, time and size rows come
 * first. For .DXF and .ARG names there is then one row per differing line; for any other name
 * there is one row saying whether the bytes match. Rows whose two values differ are drawn in red.
 */
using System;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace weldeMex.MnemoStorage
{
	/// <summary>
	/// Сравнение двух версий черновика: имя, время и размер, а для текстовых файлов (DXF, ARG) -
	/// отличающиеся строки. Двоичные черновики сравниваются целиком.
	/// </summary>
	public class DraftCompareForm : Form
	{
		private ListView listView1;
		private Button closeButton;

		public DraftCompareForm(MnemoStorageDraftData data1, MnemoStorageDraftData data2)
		{
			InitializeComponent();
			listView1.BeginUpdate();
			add("Имя", data1.name, data2.name);
			add("Время", data1.time.ToString(), data2.time.ToString());
			add("Размер", data1.size.ToString(), data2.size.ToString());
			// The extension of the second (newer) version chooses the comparison, and a null name
			// counts as having no extension.
			switch (Path.GetExtension(data2.name ?? "").ToUpper())
			{
				case ".DXF":
				case ".ARG":
					compareLines(getLines(data1.bytes), getLines(data2.bytes));
					break;
				default:
					add("Содержимое", "", equals(data1.bytes, data2.bytes) ? "совпадает" : "отличается");
					break;
			}
			listView1.EndUpdate();
		}

		private void add(string text, string value1, string value2)
		{
			ListViewItem item = listView1.Items.Add(text);
			item.SubItems.Add(value1);
			item.SubItems.Add(value2);
			if (value1 != value2) item.ForeColor = Color.Red;
		}

		private static string[] getLines(byte[] bytes)
		{
			if (bytes == null) return new string[0];
			// The bytes are decoded with code page 1251 and split on LF after CRLF is turned into
			// LF, so Windows and Unix line endings compare equal.
			return Encoding.GetEncoding(1251).GetString(bytes).Replace("\r\n", "\n").Split('\n');
		}

		private void compareLines(string[] lines1, string[] lines2)
		{
			// Lines are compared by position, and the shorter file is padded with empty strings.
			// One inserted line therefore marks every later line as different.
			int n = Math.Max(lines1.Length, lines2.Length);
			int count = 0;
			for (int i = 0; i < n; i++)
			{
				string line1 = i < lines1.Length ? lines1[i] : "";
				string line2 = i < lines2.Length ? lines2[i] : "";
				if (line1 != line2)
				{
					add(string.Format("Строка {0}", i + 1), line1, line2);
					count++;
				}
			}
			if (count == 0) add("Содержимое", "", "совпадает");
		}

		private static bool equals(byte[] bytes1, byte[] bytes2)
		{
			// Two null arrays count as equal, while one null and one non-null count as different.
			if (bytes1 == null || bytes2 == null) return bytes1 == bytes2;
			if (bytes1.Length != bytes2.Length) return false;
			for (int i = 0; i < bytes1.Length; i++)
				if (bytes1[i] != bytes2[i]) return false;
			return true;
		}

		private void InitializeComponent()
		{
			this.listView1 = new ListView();
			this.closeButton = new Button();
			this.SuspendLayout();
			this.listView1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.listView1.Columns.Add("", 100);
			this.listView1.Columns.Add("Прежняя версия", 250);
			this.listView1.Columns.Add("Новая версия", 250);
			this.listView1.FullRowSelect = true;
			this.listView1.Location = new Point(12, 12);
			this.listView1.Size = new Size(620, 380);
			this.listView1.View = View.Details;
			this.closeButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.closeButton.Location = new Point(557, 400);
			this.closeButton.Size = new Size(75, 23);
			this.closeButton.Text = "Закрыть";
			this.closeButton.Click += delegate { Close(); };
			this.CancelButton = this.closeButton;
			this.ClientSize = new Size(644, 435);
			this.Controls.Add(this.listView1);
			this.Controls.Add(this.closeButton);
			this.StartPosition = FormStartPosition.CenterScreen;
			this.Text = "Сравнение версий черновика";
			this.ResumeLayout(false);
		}
	}
}

namespace weldeMex.ProjectControl
{
	partial class SettingsForm
	{
		/// <summary>
		/// Designer variable used to keep track of non-visual components.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.Button button1;
		private System.Windows.Forms.Button button2;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Panel panel2;
		private System.Windows.Forms.CheckBox checkBox1;
		private System.Windows.Forms.ToolStrip toolStrip1;
		private System.Windows.Forms.ToolStripButton upUserButton;
		internal System.Windows.Forms.ToolStripButton addUserButton;
		private System.Windows.Forms.ToolStripButton editUserButton;
		private System.Windows.Forms.ToolStripButton deleteUserButton;
		private System.Windows.Forms.ToolStripButton downUserButton;
		private System.Windows.Forms.ToolStrip toolStrip2;
		private System.Windows.Forms.ToolStripButton downFileButton;
		internal System.Windows.Forms.ToolStripButton addFileButton;
		private System.Windows.Forms.ToolStripButton deleteFileButton;
		private System.Windows.Forms.ToolStripButton upFileButton;
		private System.Windows.Forms.OpenFileDialog openFileDialog1;
		private System.Windows.Forms.CheckBox checkBox2;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.RadioButton tcpRadioButton;
		private System.Windows.Forms.RadioButton udpRadioButton;
		private System.Windows.Forms.RadioButton noneRadioButton;
		private System.Windows.Forms.NumericUpDown portUpDown;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.NumericUpDown controlPortUpDown;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.NumericUpDown portTcpUpDown;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.TextBox ipTextBox;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing) {
				if (components != null) {
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// This method is required for Windows Forms designer support.
		/// </summary>
		private void InitializeComponent()
		{
			this.button1 = new System.Windows.Forms.Button();
			this.button2 = new System.Windows.Forms.Button();
			this.panel1 = new System.Windows.Forms.Panel();
			this.toolStrip1 = new System.Windows.Forms.ToolStrip();
			this.addUserButton = new System.Windows.Forms.ToolStripButton();
			this.editUserButton = new System.Windows.Forms.ToolStripButton();
			this.deleteUserButton = new System.Windows.Forms.ToolStripButton();
			this.upUserButton = new System.Windows.Forms.ToolStripButton();
			this.downUserButton = new System.Windows.Forms.ToolStripButton();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.panel2 = new System.Windows.Forms.Panel();
			this.toolStrip2 = new System.Windows.Forms.ToolStrip();
			this.addFileButton = new System.Windows.Forms.ToolStripButton();
			this.deleteFileButton = new System.Windows.Forms.ToolStripButton();
			this.upFileButton = new System.Windows.Forms.ToolStripButton();
			this.downFileButton = new System.Windows.Forms.ToolStripButton();
			this.checkBox1 = new System.Windows.Forms.CheckBox();
			this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
			this.checkBox2 = new System.Windows.Forms.CheckBox();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.label5 = new System.Windows.Forms.Label();
			this.portTcpUpDown = new System.Windows.Forms.NumericUpDown();
			this.label4 = new System.Windows.Forms.Label();
			this.tcpRadioButton = new System.Windows.Forms.RadioButton();
			this.controlPortUpDown = new System.Windows.Forms.NumericUpDown();
			this.udpRadioButton = new System.Windows.Forms.RadioButton();
			this.label3 = new System.Windows.Forms.Label();
			this.noneRadioButton = new System.Windows.Forms.RadioButton();
			this.portUpDown = new System.Windows.Forms.NumericUpDown();
			this.ipTextBox = new System.Windows.Forms.TextBox();
			this.label6 = new System.Windows.Forms.Label();
			this.panel1.SuspendLayout();
			this.toolStrip1.SuspendLayout();
			this.panel2.SuspendLayout();
			this.toolStrip2.SuspendLayout();
			this.groupBox1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.portTcpUpDown)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.controlPortUpDown)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.portUpDown)).BeginInit();
			this.SuspendLayout();
			// 
			// button1
			// 
			this.button1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.button1.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.button1.Location = new System.Drawing.Point(462, 580);
			this.button1.Name = "button1";
			this.button1.Size = new System.Drawing.Size(75, 23);
			this.button1.TabIndex = 2;
			this.button1.Text = "OK";
			this.button1.UseVisualStyleBackColor = true;
			// 
			// button2
			// 
			this.button2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.button2.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.button2.Location = new System.Drawing.Point(543, 580);
			this.button2.Name = "button2";
			this.button2.Size = new System.Drawing.Size(75, 23);
			this.button2.TabIndex = 3;
			this.button2.Text = "Отмена";
			this.button2.UseVisualStyleBackColor = true;
			// 
			// panel1
			// 
			this.panel1.Controls.Add(this.toolStrip1);
			this.panel1.Location = new System.Drawing.Point(345, 27);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(240, 225);
			this.panel1.TabIndex = 4;
			// 
			// toolStrip1
			// 
			this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.addUserButton,
			this.editUserButton,
			this.deleteUserButton,
			this.upUserButton,
			this.downUserButton});
			this.toolStrip1.Location = new System.Drawing.Point(0, 0);
			this.toolStrip1.Name = "toolStrip1";
			this.toolStrip1.Size = new System.Drawing.Size(240, 25);
			this.toolStrip1.TabIndex = 2;
			this.toolStrip1.Text = "toolStrip1";
			// 
			// addUserButton
			// 
			this.addUserButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.addUserButton.Image = global::weldeMex.Properties.Resources.add;
			this.addUserButton.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.addUserButton.Name = "addUserButton";
			this.addUserButton.Size = new System.Drawing.Size(23, 22);
			this.addUserButton.ToolTipText = "Добавить пользователя";
			this.addUserButton.Click += new System.EventHandler(this.addUserButton_Click);
			// 
			// editUserButton
			// 
			this.editUserButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.editUserButton.Enabled = false;
			this.editUserButton.Image = global::weldeMex.Properties.Resources._edit;
			this.editUserButton.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.editUserButton.Name = "editUserButton";
			this.editUserButton.Size = new System.Drawing.Size(23, 22);
			this.editUserButton.ToolTipText = "Редактировать название выбранного элемента";
			this.editUserButton.Click += new System.EventHandler(this.editButton_Click);
			// 
			// deleteUserButton
			// 
			this.deleteUserButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.deleteUserButton.Enabled = false;
			this.deleteUserButton.Image = global::weldeMex.Properties.Resources._delete;
			this.deleteUserButton.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.deleteUserButton.Name = "deleteUserButton";
			this.deleteUserButton.Size = new System.Drawing.Size(23, 22);
			this.deleteUserButton.ToolTipText = "Удалить выбранный элемент";
			this.deleteUserButton.Click += new System.EventHandler(this.deleteButton_Click);
			// 
			// upUserButton
			// 
			this.upUserButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.upUserButton.Enabled = false;
			this.upUserButton.Image = global::weldeMex.Properties.Resources.up;
			this.upUserButton.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.upUserButton.Name = "upUserButton";
			this.upUserButton.Size = new System.Drawing.Size(23, 22);
			this.upUserButton.ToolTipText = "Переместить выбранный элемент выше";
			this.upUserButton.Click += new System.EventHandler(this.upButton_Click);
			// 
			// downUserButton
			// 
			this.downUserButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.downUserButton.Enabled = false;
			this.downUserButton.Image = global::weldeMex.Properties.Resources.down;
			this.downUserButton.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.downUserButton.Name = "downUserButton";
			this.downUserButton.Size = new System.Drawing.Size(23, 22);
			this.downUserButton.ToolTipText = "Переместить выбранный элемент ниже";
			this.downUserButton.Click += new System.EventHandler(this.downButton_Click);
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(23, 254);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(47, 13);
			this.label1.TabIndex = 5;
			this.label1.Text = "Файлы:";
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(357, 11);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(83, 13);
			this.label2.TabIndex = 7;
			this.label2.Text = "Пользователи:";
			// 
			// panel2
			// 
			this.panel2.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
			| System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
			this.panel2.Controls.Add(this.toolStrip2);
			this.panel2.Location = new System.Drawing.Point(11, 270);
			this.panel2.Name = "panel2";
			this.panel2.Size = new System.Drawing.Size(607, 304);
			this.panel2.TabIndex = 6;
			// 
			// toolStrip2
			// 
			this.toolStrip2.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.addFileButton,
			this.deleteFileButton,
			this.upFileButton,
			this.downFileButton});
			this.toolStrip2.Location = new System.Drawing.Point(0, 0);
			this.toolStrip2.Name = "toolStrip2";
			this.toolStrip2.Size = new System.Drawing.Size(607, 25);
			this.toolStrip2.TabIndex = 2;
			this.toolStrip2.Text = "toolStrip2";
			// 
			// addFileButton
			// 
			this.addFileButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.addFileButton.Image = global::weldeMex.Properties.Resources.add;
			this.addFileButton.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.addFileButton.Name = "addFileButton";
			this.addFileButton.Size = new System.Drawing.Size(23, 22);
			this.addFileButton.ToolTipText = "Добавить файл";
			this.addFileButton.Click += new System.EventHandler(this.addFileButton_Click);
			// 
			// deleteFileButton
			// 
			this.deleteFileButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.deleteFileButton.Enabled = false;
			this.deleteFileButton.Image = global::weldeMex.Properties.Resources._delete;
			this.deleteFileButton.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.deleteFileButton.Name = "deleteFileButton";
			this.deleteFileButton.Size = new System.Drawing.Size(23, 22);
			this.deleteFileButton.ToolTipText = "Удалить выбранный элемент";
			this.deleteFileButton.Click += new System.EventHandler(this.deleteButton_Click);
			// 
			// upFileButton
			// 
			this.upFileButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.upFileButton.Enabled = false;
			this.upFileButton.Image = global::weldeMex.Properties.Resources.up;
			this.upFileButton.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.upFileButton.Name = "upFileButton";
			this.upFileButton.Size = new System.Drawing.Size(23, 22);
			this.upFileButton.ToolTipText = "Переместить выбранный элемент выше";
			this.upFileButton.Click += new System.EventHandler(this.upButton_Click);
			// 
			// downFileButton
			// 
			this.downFileButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.downFileButton.Enabled = false;
			this.downFileButton.Image = global::weldeMex.Properties.Resources.down;
			this.downFileButton.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.downFileButton.Name = "downFileButton";
			this.downFileButton.Size = new System.Drawing.Size(23, 22);
			this.downFileButton.ToolTipText = "Переместить выбранный элемент ниже";
			this.downFileButton.Click += new System.EventHandler(this.downButton_Click);
			// 
			// checkBox1
			// 
			this.checkBox1.AutoSize = true;
			this.checkBox1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
			this.checkBox1.Location = new System.Drawing.Point(27, 27);
			this.checkBox1.Name = "checkBox1";
			this.checkBox1.Size = new System.Drawing.Size(131, 17);
			this.checkBox1.TabIndex = 8;
			this.checkBox1.Text = "Проект активирован";
			this.checkBox1.UseVisualStyleBackColor = true;
			// 
			// openFileDialog1
			// 
			this.openFileDialog1.FileName = "openFileDialog1";
			// 
			// checkBox2
			// 
			this.checkBox2.AutoSize = true;
			this.checkBox2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
			this.checkBox2.Location = new System.Drawing.Point(26, 50);
			this.checkBox2.Name = "checkBox2";
			this.checkBox2.Size = new System.Drawing.Size(244, 30);
			this.checkBox2.TabIndex = 9;
			this.checkBox2.Text = "Разрешить изменение конфигурационных \r\nфайлов напрямую из центра управления";
			this.checkBox2.UseVisualStyleBackColor = true;
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.label6);
			this.groupBox1.Controls.Add(this.ipTextBox);
			this.groupBox1.Controls.Add(this.label5);
			this.groupBox1.Controls.Add(this.portTcpUpDown);
			this.groupBox1.Controls.Add(this.label4);
			this.groupBox1.Controls.Add(this.tcpRadioButton);
			this.groupBox1.Controls.Add(this.controlPortUpDown);
			this.groupBox1.Controls.Add(this.udpRadioButton);
			this.groupBox1.Controls.Add(this.label3);
			this.groupBox1.Controls.Add(this.noneRadioButton);
			this.groupBox1.Controls.Add(this.portUpDown);
			this.groupBox1.Location = new System.Drawing.Point(27, 98);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(312, 139);
			this.groupBox1.TabIndex = 10;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Протокол связи с центром управления";
			// 
			// label5
			// 
			this.label5.AutoSize = true;
			this.label5.Location = new System.Drawing.Point(225, 43);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(35, 13);
			this.label5.TabIndex = 16;
			this.label5.Text = "Порт:";
			// 
			// portTcpUpDown
			// 
			this.portTcpUpDown.Location = new System.Drawing.Point(228, 59);
			this.portTcpUpDown.Maximum = new decimal(new int[] {
			64000,
			0,
			0,
			0});
			this.portTcpUpDown.Name = "portTcpUpDown";
			this.portTcpUpDown.Size = new System.Drawing.Size(57, 20);
			this.portTcpUpDown.TabIndex = 15;
			this.portTcpUpDown.Value = new decimal(new int[] {
			20122,
			0,
			0,
			0});
			// 
			// label4
			// 
			this.label4.AutoSize = true;
			this.label4.Location = new System.Drawing.Point(110, 82);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(72, 26);
			this.label4.TabIndex = 14;
			this.label4.Text = "Порт центра\r\n управления:";
			// 
			// tcpRadioButton
			// 
			this.tcpRadioButton.AutoSize = true;
			this.tcpRadioButton.Location = new System.Drawing.Point(228, 19);
			this.tcpRadioButton.Name = "tcpRadioButton";
			this.tcpRadioButton.Size = new System.Drawing.Size(44, 17);
			this.tcpRadioButton.TabIndex = 2;
			this.tcpRadioButton.Text = "Tcp";
			this.tcpRadioButton.UseVisualStyleBackColor = true;
			this.tcpRadioButton.Click += new System.EventHandler(this.radioButton_Click);
			// 
			// controlPortUpDown
			// 
			this.controlPortUpDown.Location = new System.Drawing.Point(113, 109);
			this.controlPortUpDown.Maximum = new decimal(new int[] {
			64000,
			0,
			0,
			0});
			this.controlPortUpDown.Name = "controlPortUpDown";
			this.controlPortUpDown.Size = new System.Drawing.Size(57, 20);
			this.controlPortUpDown.TabIndex = 13;
			this.controlPortUpDown.Value = new decimal(new int[] {
			20142,
			0,
			0,
			0});
			// 
			// udpRadioButton
			// 
			this.udpRadioButton.AutoSize = true;
			this.udpRadioButton.Checked = true;
			this.udpRadioButton.Location = new System.Drawing.Point(113, 19);
			this.udpRadioButton.Name = "udpRadioButton";
			this.udpRadioButton.Size = new System.Drawing.Size(45, 17);
			this.udpRadioButton.TabIndex = 1;
			this.udpRadioButton.TabStop = true;
			this.udpRadioButton.Text = "Udp";
			this.udpRadioButton.UseVisualStyleBackColor = true;
			this.udpRadioButton.Click += new System.EventHandler(this.radioButton_Click);
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point(110, 43);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(35, 13);
			this.label3.TabIndex = 12;
			this.label3.Text = "Порт:";
			// 
			// noneRadioButton
			// 
			this.noneRadioButton.AutoSize = true;
			this.noneRadioButton.Location = new System.Drawing.Point(16, 19);
			this.noneRadioButton.Name = "noneRadioButton";
			this.noneRadioButton.Size = new System.Drawing.Size(44, 17);
			this.noneRadioButton.TabIndex = 0;
			this.noneRadioButton.Text = "Нет";
			this.noneRadioButton.UseVisualStyleBackColor = true;
			this.noneRadioButton.Click += new System.EventHandler(this.radioButton_Click);
			// 
			// portUpDown
			// 
			this.portUpDown.Location = new System.Drawing.Point(113, 59);
			this.portUpDown.Maximum = new decimal(new int[] {
			64000,
			0,
			0,
			0});
			this.portUpDown.Name = "portUpDown";
			this.portUpDown.Size = new System.Drawing.Size(57, 20);
			this.portUpDown.TabIndex = 11;
			this.portUpDown.Value = new decimal(new int[] {
			20122,
			0,
			0,
			0});
			// 
			// ipTextBox
			// 
			this.ipTextBox.Location = new System.Drawing.Point(220, 108);
			this.ipTextBox.Name = "ipTextBox";
			this.ipTextBox.Size = new System.Drawing.Size(72, 20);
			this.ipTextBox.TabIndex = 17;
			// 
			// label6
			// 
			this.label6.AutoSize = true;
			this.label6.Location = new System.Drawing.Point(225, 92);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(20, 13);
			this.label6.TabIndex = 18;
			this.label6.Text = "IP:";
			// 
			// SettingsForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(626, 611);
			this.Controls.Add(this.groupBox1);
			this.Controls.Add(this.checkBox2);
			this.Controls.Add(this.checkBox1);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.panel2);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.panel1);
			this.Controls.Add(this.button2);
			this.Controls.Add(this.button1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "SettingsForm";
			this.ShowInTaskbar = false;
			this.Text = "Общая конфигурация проекта";
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ProjectConfig_FormClosing);
			this.panel1.ResumeLayout(false);
			this.panel1.PerformLayout();
			this.toolStrip1.ResumeLayout(false);
			this.toolStrip1.PerformLayout();
			this.panel2.ResumeLayout(false);
			this.panel2.PerformLayout();
			this.toolStrip2.ResumeLayout(false);
			this.toolStrip2.PerformLayout();
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.portTcpUpDown)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.controlPortUpDown)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.portUpDown)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion		
	}
}

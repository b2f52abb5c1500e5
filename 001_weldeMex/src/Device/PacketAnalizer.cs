/*
 * Shows incoming UDP packets as they arrive. Start subscribes to the UdpData receive event, and
 * each packet is passed to the UI thread and parsed into one tree node per packet, with one child
 * node per tag. The grid draws cell text on demand from each node's Data. Stop, Close and closing
 * the form detach the handler if it is attached, and Clear works only while capture is stopped.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;

namespace weldeMex.Device
{
	public class PacketAnalizer : Form
	{
		private IContainer components = null;

		private Panel panel1;

		private Button closeButton;

		private Button stopButton;

		private Button startButton;

		private Button clearButton;

		private KS.ksTree _tree = null;

		private KS.ksGrid _grid = null;

		/// <summary>
		/// Hand-off slot between OnPacketReceive and addBuffer; addBuffer takes the array and
		/// resets the field to null.
		/// </summary>
		private byte[] _buffer = null;

		private UdpData _udpData = null;

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}
        private void InitializeComponent()
		{
			this.panel1 = new System.Windows.Forms.Panel();
			this.clearButton = new System.Windows.Forms.Button();
			this.stopButton = new System.Windows.Forms.Button();
			this.startButton = new System.Windows.Forms.Button();
			this.closeButton = new System.Windows.Forms.Button();
			this.panel1.SuspendLayout();
			this.SuspendLayout();
			this.panel1.Controls.Add(this.clearButton);
			this.panel1.Controls.Add(this.stopButton);
			this.panel1.Controls.Add(this.startButton);
			this.panel1.Controls.Add(this.closeButton);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.panel1.Location = new System.Drawing.Point(0, 450);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(554, 35);
			this.panel1.TabIndex = 0;
			this.clearButton.Location = new System.Drawing.Point(231, 6);
			this.clearButton.Name = "clearButton";
			this.clearButton.Size = new System.Drawing.Size(75, 23);
			this.clearButton.TabIndex = 3;
			this.clearButton.Text = "Очистить";
			this.clearButton.UseVisualStyleBackColor = true;
			this.clearButton.Click += new System.EventHandler(this.clearButton_Click);
			this.stopButton.Enabled = false;
			this.stopButton.Location = new System.Drawing.Point(90, 6);
			this.stopButton.Name = "stopButton";
			this.stopButton.Size = new System.Drawing.Size(75, 23);
			this.stopButton.TabIndex = 2;
			this.stopButton.Text = "Стоп";
			this.stopButton.UseVisualStyleBackColor = true;
			this.stopButton.Click += new System.EventHandler(this.stopButton_Click);
			this.startButton.Location = new System.Drawing.Point(9, 6);
			this.startButton.Name = "startButton";
			this.startButton.Size = new System.Drawing.Size(75, 23);
			this.startButton.TabIndex = 1;
			this.startButton.Text = "Старт";
			this.startButton.UseVisualStyleBackColor = true;
			this.startButton.Click += new System.EventHandler(this.start_Click);
			this.closeButton.Anchor = (AnchorStyles.Top | AnchorStyles.Right);
			this.closeButton.Location = new System.Drawing.Point(467, 6);
			this.closeButton.Name = "closeButton";
			this.closeButton.Size = new System.Drawing.Size(75, 23);
			this.closeButton.TabIndex = 0;
			this.closeButton.Text = "Закрыть";
			this.closeButton.UseVisualStyleBackColor = true;
			this.closeButton.Click += new System.EventHandler(this.close_Click);
			base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
			base.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			base.ClientSize = new System.Drawing.Size(554, 485);
			base.Controls.Add(this.panel1);
			this.MinimizeBox = false;
			base.Name = "PacketAnalizer";
			this.Text = "Анализатор входящих пакетов";
			this.panel1.ResumeLayout(false);
			base.ResumeLayout(false);
		}

		public PacketAnalizer(UdpData data)
		{
			this.InitializeComponent();
			this._udpData = data;
			KS.ksContainer ksContainer = new ksContainer2();
			ksContainer.Parent = this;
			// Bringing the fill-docked container to the front makes it lay out after the
			// bottom-docked panel, so it takes only the remaining space.
			ksContainer.BringToFront();
			ksContainer.Dock = DockStyle.Fill;
			ksContainer.SplitterDistance = 170;
			this._tree = ksContainer.Tree;
			this._tree.DefaultStyle.Images = Images.ImageList;
			this._grid = ksContainer.AddGrid(100, 100);
			// getStr switches on these column IDs, not on positions: packet rows fill 1 and 5, tag
			// rows fill 2 to 4.
			this._grid.AddColumn(1, 70, "Размер пакета", System.Drawing.ContentAlignment.TopCenter, null);
			this._grid.AddColumn(5, 70, "Номер устройства", System.Drawing.ContentAlignment.TopCenter, null);
			this._grid.AddColumn(2, 70, "Значение", System.Drawing.ContentAlignment.TopLeft, null);
			this._grid.AddColumn(3, 70, "Качество", System.Drawing.ContentAlignment.TopLeft, null);
			this._grid.AddColumn(4, 100, "Время", System.Drawing.ContentAlignment.TopLeft, null);
			this._grid.CellPaint += new KS.CellPaintEventHandler(this.grid_CellPaint);
			this._grid.AllowColumnSize = true;
			this.FormClosed += new FormClosedEventHandler(this.PacketAnalizer_FormClosed);
		}

		private void PacketAnalizer_FormClosed(object sender, FormClosedEventArgs e)
		{
			if (this.stopButton.Enabled)
			{
				// Closing while capturing detaches the handler, so UdpData stops calling into a
				// closed form.
				this.stopButton_Click(this, EventArgs.Empty);
			}
		}

		public void OnPacketReceive(object sender, UdpData.ReceivedEventArgs e)
		{
			this._buffer = e.Buffer;
			// Invoke runs addBuffer on the UI thread and blocks the receiving thread until it
			// returns, so the tree is only changed from the UI thread.
			this.Invoke(new InvokeDelegate(this.addBuffer));
		}

		private void start_Click(object sender, EventArgs e)
		{
			this._udpData.OnReceive += new UdpData.ReceivedEventHandler(this.OnPacketReceive);
			this.startButton.Enabled = false;
			this.stopButton.Enabled = true;
			this.clearButton.Enabled = false;
		}

		private void stopButton_Click(object sender, EventArgs e)
		{
			this._udpData.OnReceive -= new UdpData.ReceivedEventHandler(this.OnPacketReceive);
			this.startButton.Enabled = true;
			this.stopButton.Enabled = false;
			this.clearButton.Enabled = true;
		}

		private void close_Click(object sender, EventArgs e)
		{
			if (this.stopButton.Enabled)
			{
				this._udpData.OnReceive -= new UdpData.ReceivedEventHandler(this.OnPacketReceive);
			}
			base.Close();
		}

		private void clearButton_Click(object sender, EventArgs e)
		{
			this._tree.Nodes.Clear();
		}

		private void grid_CellPaint(object sender, KS.CellPaintEventArgs e)
		{
			string text = this.getStr(e.Node, e.Column);
			if (text != null)
			{
				// Uses white text where both the node and the column have focus and black
				// elsewhere.
				this._grid.DrawString(text, e.Rect, System.Drawing.ContentAlignment.MiddleRight, true, this._grid.Font, (e.Node.Focused && e.Column.Focused) ? System.Drawing.Brushes.White : System.Drawing.Brushes.Black, e.Graphics);
			}
		}

		private string getStr(KS.ksNode node, KS.GridColumn column)
		{
			string result;
			// A null result leaves the cell blank in grid_CellPaint.
			if (node == null)
			{
				result = null;
			}
			else
			{
				switch (node.Level)
				{
				case 0:
					switch (column.ID)
					{
					case 1:
						// Data holds what Zip.zip returned in addBuffer's finally block, so this
						// is that array's length, not the raw packet length.
						result = ((byte[])node.Data).Length.ToString();
						return result;
					case 5:
						result = node.ID.ToString();
						return result;
					}
					break;
				case 1:
				{
					Item item = (Item)node.Data;
					switch (column.ID)
					{
					case 2:
						result = item.measure.value.ToString();
						return result;
					case 3:
						result = item.measure.quality.ToString();
						return result;
					case 4:
						result = item.measure.time.ToLongTimeString();
						return result;
					}
					break;
				}
				}
				result = null;
			}
			return result;
		}

		private void addBuffer()
		{
			byte[] buffer = this._buffer;
			this._buffer = null;
			this._tree.BeginUpdate();
			KS.ksNode packetNode = this._tree.Add(null, 0, DateTime.Now.ToLongTimeString(), 6);
			try
			{
				using (MemoryStream memoryStream = new MemoryStream(buffer))
				{
					using (BinaryReader binaryReader = new BinaryReader(memoryStream))
					{
						// The layout read here is one skipped byte, a device-number byte, a uint16
						// tag count, then for each tag a uint16 id, a type-dependent value, a
						// uint16 quality and an int64 DateTime binary value, all little-endian.
						binaryReader.ReadByte();
						packetNode.ID = binaryReader.ReadByte();
						ushort tagCount = binaryReader.ReadUInt16();
						while (tagCount > 0)
						{
							ushort id = binaryReader.ReadUInt16();
							byte typeIndex = OpcDevice.GetTypeIndex(id);
							KS.ksNode tagNode = this._tree.Add(packetNode, 1, id.ToString(), this.getImageIndex(typeIndex));
							Item item = new Item((byte)packetNode.ID, id, "", 0, DateTime.MinValue);
							tagNode.Data = item;
							item.measure.value = OpcDevice.readValue(binaryReader, typeIndex);
							item.measure.quality = binaryReader.ReadUInt16();
							long dateTime = binaryReader.ReadInt64();
							DateTime time = DateTime.MinValue;
							try
							{
								// FromBinary throws on an invalid value, so the tag keeps
								// DateTime.MinValue and gets icon 12 (database).
								time = DateTime.FromBinary(dateTime);
							}
							catch
							{
								tagNode.ImageIndex = 12;
							}
							item.measure.time = time;
							tagCount -= 1;
						}
					}
				}
			}
			catch
			{
				// Any read failure, such as a buffer that ends before tagCount tags, gives the
				// packet icon 8 (box); tag nodes already added stay.
				packetNode.ImageIndex = 8;
			}
			finally
			{
				// Runs on success and on failure, so every packet node gets Data and BeginUpdate
				// is always paired with EndUpdate.
				packetNode.Data = Zip.zip(buffer);
				this._tree.EndUpdate();
			}
		}

		/// <summary>
		/// Maps type 0 to icon 2, 12 to 3, 13 to 4, 9 to 11 to 1, and anything else to 0. For
		/// example, 10 goes to the inner switch and gives 1.
		/// </summary>
		private int getImageIndex(int tagType)
		{
			int result;
			switch (tagType)
			{
			case 0:
				result = 2;
				break;
			case 12:
				result = 3;
				break;
			case 13:
				result = 4;
				break;
			default:
				switch (tagType)
				{
				case 9:
				case 10:
				case 11:
					result = 1;
					break;
				default:
					result = 0;
					break;
				}
				break;
			}
			return result;
		}
	}
}

using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using System.Drawing;

using weldeMex;
using weldeMex.KS;
using weldeMex.Device;

namespace weldeMex.ManualInput
{
	/// <summary>
	/// Окно ручного ввода данных
	/// </summary>
	public partial class ManualInputForm : Form, IOnFirstShow, IFree
	{
#region Private fields and class Datagram

		/// <summary>данные из конфигурационного файла</summary>
		private ManualInputData _config;
		/// <summary>дерево устройств и меток</summary>
		private weldeMexTree _tree;
		/// <summary>таблица значений меток</summary>
		private ksGrid _grid;
		/// <summary>используется при преобразовании строк в числа</summary>
		private NumberFormatInfo _nfi;
		/// <summary>полужирный шрифт</summary>
		private Font _boldFont;
		/// <summary>очередь пакетов для отправки</summary>
		private List<Datagram> _datagrams = new List<Datagram>();
		/// <summary>поток отправки пакетов по TCP протоколу</summary>
		private Thread _transmitThread;
		/// <summary>TCP слушатель</summary>
		private TcpListener _tcpListener;
		/// <summary>TCP клиент</summary>
		private TcpClient _client;
		/// <summary>объект блокировки потока</summary>
		private object _lockObj = new object();
		/// <summary>форма была открыта</summary>
		private bool _isUpdated;
		/// <summary>можно выходить из программы</summary>
		private bool _allowExit;
		/// <summary>список ошибок при передачи данных</summary>
		private List<string> _errors = new List<string>();
		/// <summary>последняя выделенная ячейка</summary>
		private ksNode _editedNode;
		/// <summary>поток занят</summary>
		private bool _isBusy;

		/// <summary>
		/// Класс пакета
		/// </summary>
		/// <remarks>устройство и сжатые данные пакета</remarks>
		private class Datagram
		{
			/// <summary>
			/// The device is kept with its bytes so a failed send can mark that device as changed
			/// again and name it in the error text.
			/// </summary>
			public ksNode device;
			public byte[] bytes;

			public Datagram(ksNode device, byte[] bytes)
			{
				this.device = device;
				this.bytes = bytes;
			}
		}
#endregion
		
		/// <summary>
		/// Конструктор формы
		/// </summary>
		/// <param name="reader"></param>
		public ManualInputForm(BinaryReader reader)
		{
			InitializeComponent();
			init();
			readConfig(reader);

			if (_config.Protocol == Protocol.Tcp)
			{
				// The TCP sender runs for the whole life of the form, listening for a client and
				// draining _datagrams.
				_transmitThread = new Thread(transmitTcp);
				_transmitThread.Start();
			}
		}
		
		/// <summary>
		/// Ликвидация формы
		/// </summary>
		public void Free()
		{
			addLog(string.Format("{0}: Ликвидация формы ...", _config.name));

			if (_transmitThread != null)
			{
				// The TCP thread may be blocked in AcceptTcpClient, so it is aborted rather than
				// signalled.
				_transmitThread.Abort();
				_transmitThread = null;
			}
			_allowExit = true;

			// Free may be called from a thread other than the UI thread. Close then throws, and
			// the close is repeated through Invoke.
			try
			{
				doClose();
			}
			catch
			{
				this.Invoke(new InvokeDelegate(doClose));
			}
		}
		
		/// <summary>
		/// Обработка первого появления формы 
		/// </summary>
		public void OnFirstShow()
		{
			if (!_isUpdated)
			{
				// выводим все устройства
				_tree.BeginUpdate();
				for (ksNode node = _tree.Nodes.First; node != null; node = node.Next)
				{
					node.Visible = node.RowSelect = true;
				}
				_tree.EndUpdate();
				_isUpdated = true;
			}
		}

		/// <summary>
		/// Закрытие формы
		/// </summary>
		private void doClose()
		{
			Close();
			addLog(string.Format("{0}: Ликвидация формы OK.", _config.name));
		}
		
#region Eventhandlers 

		/// <summary>
		/// Нажатие на кнопку закрыть
		/// </summary>
		void closeButton_Click(object sender, EventArgs e)
		{
			this.Hide();
		}

		/// <summary>
		/// Нажатие крестика или пункта Закрыть в системном меню
		/// </summary>
		void Form_FormClosing(object sender, FormClosingEventArgs e)
		{
			// A user close only hides the form, because the form lives as long as the program.
			// Free sets _allowExit so that the real close goes through.
			if ((e.CloseReason == CloseReason.UserClosing) && !_allowExit)
			{
				e.Cancel = true;
				this.Hide();
			}
		}
		
#endregion		

#region Service methods

		/// <summary>
		/// Инициализация формы
		/// </summary>
		private void init()
		{
			ksContainer2 container = new ksContainer2();
			container.Parent = panel1;
			container.Dock = DockStyle.Fill;
			container.SplitterDistance = 300;
			container.CaptionHeight = 26;
			_tree = (weldeMexTree)container.Tree;
			
			NodeStyle style = new NodeStyle();
			_tree.Styles.Add(style);

			// инициализация таблицы с данными устройств
			_grid = container.AddGrid(100, 100);
			initGrid();

			// инициализация комонентов нужных для редактирования таблицы
			_nfi = new NumberFormatInfo();
			// A fixed "." decimal separator with no grouping makes float parsing and display
			// independent of the system culture. Only Single and Double use it.
			_nfi.NumberDecimalSeparator = ".";
			_nfi.NumberGroupSeparator = "";
			_boldFont = new Font(this.Font, FontStyle.Bold);
		}

		/// <summary>
		/// Инициализация таблицы с данными 
		/// </summary>
		private void initGrid()
		{
			_grid.AddColumn(1, 120, "Значение", ContentAlignment.TopLeft, null);
			_grid.AddColumn(2, 120, "Время", ContentAlignment.TopLeft, null);
			_grid.AllowColumnSize = true;

			_grid.CellPaint += grid_CellPaint;

			// одиночный клик по ячейке вызывает редактирование, если ячейка выделена
			_grid.CellClick += delegate(object sender, CellMouseEventArgs e)
			{
				if (e.Node != null)
				{
					if (e.Column.ID == 1)
					{
						// A single click starts editing only on a cell that is already focused. A
						// double click starts editing straight away.
						if ((e.Node.Focused && e.Column.Focused) || e.Clicks == 2)
						{
							startEditCell(e.Node, e.Column);
						}
					}
				}
			};
			
			// нажатие Пробел||Enter, или F2 вызывают редактирование
			_grid.KeyDown += delegate(object sender, KeyEventArgs e)
			{
				switch (e.KeyCode)
				{
					case Keys.Return:
					case Keys.Space:
					case Keys.F2:
						if (_grid.FocusedColumn.ID == 1)
						{
							startEditCell(_tree.FocusedNode, _grid.FocusedColumn);
						}
						break;
				}
			};

			// после редактирования значения 
			_grid.PostEdit += delegate(object sender, EditedEventArgs e)
			{
				try
				{
					// пытаемся задать значение
					setValue(e.Text, _editedNode);
					_grid.Invalidate();
				}
				catch (Exception exc)
				{
					// Setting e.OK to false keeps the editor open so the entry can be corrected.
					// Toggling Multiline refreshes the edit box before the message is shown.
					e.OK = false;
					// чуть-чуть колхоза ...
					_grid.editBox.Multiline = false;
					_grid.editBox.Multiline = true;
					MessageBox.Show(exc.Message, "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				}
			};
		}
		
		/// <summary>
		/// Чтение данных из конфигурационного файла и создание дерева меток в соответствии с ней
		/// </summary>
		private void readConfig(BinaryReader reader)
		{
			// The module name comes first in the stream and is not used here.
			reader.ReadString(); // Module
			_config = (ManualInputData)NodeData.Read(reader);
			Text = _config.name;
			
			// The top level of the tree is a count of nodes, each read recursively in the same
			// format as its children.
			int n = reader.ReadInt32();
			while (n-- > 0)
			{
				ksNode node = _tree.Nodes.Add();
				readNode(reader, node);
			}
		}

		/// <summary>
		/// Рекурсивное чтение дерева устройств и меток
		/// </summary>
		private void readNode(BinaryReader reader, ksNode node)
		{
			node.ImageIndex = reader.ReadInt32();
			NodeData nd = NodeData.create(node.ImageIndex);
			node.Data = nd;

			// Tags are leaves. They return before the child count is read, so the stream has no
			// count after a tag.
			if (nd is ItemData)
			{	
				ItemData item = (ItemData)nd;
				// The sort order is read only to advance the stream.
				reader.ReadInt32(); // SortOrder
				item.read(reader);
				node.ID = item.id;
				node.Text = item.name;
				// UserBool2 marks a node as a tag whose value may be entered by hand.
				// startEditCell refuses any other node.
				node.UserBool2 = true; // точка, которой можно задавать значения вручную
				return;
			}
			else if (nd is DeviceData)
			{
				DeviceData device = (DeviceData)nd;
				device.translatorRead(reader);
				node.ID = device.id;
				node.Text = device.name;
			}
			else
			{	// FolderData
				FolderData folder = (FolderData)nd;
				folder.translatorRead(reader);
				node.Text = folder.name;
			}

			int n = reader.ReadInt32();
			while (n-- > 0)
			{
				ksNode child = node.Children.Add();
				readNode(reader, child);
			}
		}

		/// <summary>
		/// Отрисовка ячеек таблицы с данными устройства
		/// </summary>
		private void grid_CellPaint(object sender, weldeMex.KS.CellPaintEventArgs e)
		{
			// Only tag rows are painted. Device and folder rows leave the value and time cells
			// empty.
			if (!weldeMexTree.IsTag(e.Node))
			{
				return;
			}
			
			// является ли ячейка выделенной
			bool focused = e.Node.Focused && e.Column.Focused;

			if (e.Node.Data is BoolItemData && e.Column.ID == 1)
			{
				// вывод значения для меток типа Boolean в виде чекбокса
				string s = getStr(e.Node, e.Column);
				_grid.DrawCheckBox(e.Rect, s == "1", focused ? Pens.White : Pens.Black, true, ContentAlignment.MiddleRight, e.Graphics);
			}
			else if (weldeMexTree.IsTag(e.Node))
			{
				// вывод ячеек с данными, изменённые значения полужирным шрифтом
				string s = getStr(e.Node, e.Column);
				if (s != null)
				{
					_grid.DrawString(s, e.Rect, getAlignment(e.Node, e.Column), true,
						e.Node.UserBool1 ? _boldFont : _grid.Font, focused ? Brushes.White : Brushes.Black, e.Graphics);
				}
			}
		}

		/// <summary>
		/// Получить значение связанное с выбранной ячейкой
		/// </summary>
		/// <param name="node">выделенная метка</param>
		/// <param name="column">выделенный столбец</param>
		/// <returns>значение ячейки</returns>
		private string getStr(ksNode node, GridColumn column)
		{
			if (node != null)
			{
				ItemData item = (ItemData)node.Data;
				Measure measure = (Measure)item.Tag;
				if (measure == null)
				{
					return null;
				}
				switch (column.ID)
				{
					case 1:
						// значение текущей ячейки
						return measure.asString(OpcDevice.GetTypeIndex(item.id), _nfi);
					case 2:
						// A changed, unsaved value shows no time, because its time is set only
						// when it is stored.
						if (!node.UserBool1)
						{
							// дата и время ячейки
							return measure.time.ToString();
						}
						break;
				}
			}

			return null;
		}

		/// <summary>
		/// Получить вырванивание ячейки
		/// </summary>
		private ContentAlignment getAlignment(ksNode node, GridColumn col)
		{
			// дата и время выравниваются по левому краю, значения в соответствии с типом метки
			if (col.ID == 2)
			{
				return ContentAlignment.MiddleLeft;	
			}

            switch (ItemData.getType(((ItemData)node.Data).id))
            {
                case "Boolean":
                    return ContentAlignment.MiddleRight;
                case "Byte":
                    return ContentAlignment.MiddleRight;
                case "SByte":
                    return ContentAlignment.MiddleRight;
                case "UIn16":
                    return ContentAlignment.MiddleRight;
                case "UIn32":
                    return ContentAlignment.MiddleRight;
                case "UIn64":
                    return ContentAlignment.MiddleRight;
                case "Int16":
                    return ContentAlignment.MiddleRight;
                case "Int32":
                    return ContentAlignment.MiddleRight;
                case "Int64":
                    return ContentAlignment.MiddleRight;
                case "Single":
                    return ContentAlignment.MiddleRight;
                case "Double":
                    return ContentAlignment.MiddleRight;
                case "String":
                    return ContentAlignment.MiddleLeft;
                case "DateTime":
                    return ContentAlignment.MiddleLeft;
            }
            return ContentAlignment.MiddleRight;
		}

		/// <summary>
		/// Получить вырванивание текстового редактора
		/// </summary>
		private HorizontalAlignment getHorzAlignment(ksNode node, GridColumn col)
		{
			if (col.ID == 2)
			{
				return HorizontalAlignment.Left;	
			}
            switch (ItemData.getType(((ItemData)node.Data).id))
            {
                case "Boolean":
                    return HorizontalAlignment.Right;
                case "Byte":
                    return HorizontalAlignment.Right;
                case "SByte":
                    return HorizontalAlignment.Right;
                case "UIn16":
                    return HorizontalAlignment.Right;
                case "UIn32":
                    return HorizontalAlignment.Right;
                case "UIn64":
                    return HorizontalAlignment.Right;
                case "Int16":
                    return HorizontalAlignment.Right;
                case "Int32":
                    return HorizontalAlignment.Right;
                case "Int64":
                    return HorizontalAlignment.Right;
                case "Single":
                    return HorizontalAlignment.Right;
                case "Double":
                    return HorizontalAlignment.Right;
                case "String":
                    return HorizontalAlignment.Left;
                case "DateTime":
                    return HorizontalAlignment.Left;
            }
            return HorizontalAlignment.Right;
		}

		/// <summary>
		/// Редактирование выделенной ячейки
		/// </summary>
		/// <param name="col">выделенный столбец</param>
		/// <param name="node">выделенное устройство</param>
		private void startEditCell(ksNode node, GridColumn col)
		{
			if (node.UserBool2) // точка, которой можно задавать значения вручную
			{
				ItemData item = (ItemData)node.Data;
				if (weldeMexTree.IsBoolTag(node))
				{
					Measure measure = (Measure)item.Tag;
					// Bool tags toggle on activation instead of opening an editor. A tag with no
					// value yet becomes "1".
					bool f = (measure == null || !(bool)measure.value);
					setValue(f ? "1" : "0", node);
				}
				else
				{
					// The node is remembered here because the PostEdit handler receives only the
					// text, and setValue needs to know which tag to write.
					_editedNode = node;
					_grid.Edit(col, node, getStr(node, col), getHorzAlignment(node, col), Font);
				}
			}
		}

		/// <summary>
		/// Задать значение повыделенной метке
		/// </summary>
		/// <param name="text">новое значение</param>
		/// <param name="node">метка</param>
		private void setValue(string text, ksNode node)
		{
			_tree.BeginUpdate();
			try
			{
				ItemData data = (ItemData)node.Data;
				Measure measure = new Measure();
				switch (ItemData.getType(data.id))
				{
					case "Boolean":
						measure.value = (text == "1");
						break;
					case "Byte":
						{
							byte v = byte.Parse(text);
							checkOutOfLimit(v, data);
							measure.value = v;
							break;
						}
					case "SByte":
						{
							sbyte v = sbyte.Parse(text);
							checkOutOfLimit(v, data);
							measure.value = v;
							break;
						}
					case "UInt16":
						{
							ushort v = ushort.Parse(text);
							checkOutOfLimit(v, data);
							measure.value = v;
							break;
						}
					case "UInt32":
						{
							uint v = uint.Parse(text);
							checkOutOfLimit((int)Math.Min(v, (uint)int.MaxValue), data);
							measure.value = v;
							break;
						}
					case "UInt64":
						{
							ulong v = ulong.Parse(text);
							checkOutOfLimit((int)Math.Min(v, (ulong)int.MaxValue), data);
							measure.value = v;
							break;
						}
					case "Int16":
						{
							short v = short.Parse(text);
							checkOutOfLimit(v, data);
							measure.value = v;
							break;
						}
					case "Int32":
						{
							int v = int.Parse(text);
							checkOutOfLimit(v, data);
							measure.value = v;
							break;
						}
					case "Int64":
						{
							long v = long.Parse(text);
							checkOutOfLimit((int)Math.Max((long)int.MinValue, Math.Min(v, (long)int.MaxValue)), data);
							measure.value = v;
							break;
						}
					case "Decimal":
						{
							decimal v = decimal.Parse(text);
							checkOutOfLimit((int)v, data);
							measure.value = v;
							break;
						}
					case "Single":
						{
							float v = float.Parse(text, _nfi);
							checkOutOfLimit(v, data);
							measure.value = v;
							break;
						}
					case "Double":
						{
							double v = double.Parse(text, _nfi);
							checkOutOfLimit(v, data);
							measure.value = v;
							break;
						}
					case "String":
						measure.value = text;
						break;
					case "DateTime":
						measure.value = DateTime.Parse(text);
						break;
				}

				// The previous value is archived only on the first edit since the last save or
				// undo. Later edits overwrite the unsaved value, so one undo always returns to the
				// last stored value.
				if (data.Tag != null && !node.UserBool1)
				{
					moveCurrentToArchive(node);
				}
				data.Tag = measure;
				node.UserBool1 = true; // обозначает, что значение было изменено
			}
			finally
			{
				_tree.EndUpdate();
			}
			setButtons();
		}

		/// <summary>
		/// Перемещение значения текущей ячейки в архив
		/// </summary>
		/// <remarks>Значение перемещается в узел, который помещается как дочерний для данной метки.</remarks>
		/// <param name="node">выбранное значение таблицы</param>
		private void moveCurrentToArchive(ksNode node)
		{
			ItemData data = (ItemData)node.Data;
			// The archive child is inserted at index 0, so undo finds the most recent archived
			// value at Children[0].
			ksNode child = _tree.Add(node, 0, "", 0);
			child.StyleIndex = 0;
			child.Index = 0;
			// The archive gets a clone of the item data, so replacing data.Tag afterwards does not
			// change the archived value.
			child.Data = data.Clone();
		}

		/// <summary>
		/// Отправка изменённых данных устройств
		/// </summary>
		private void saveButton_Click(object sender, EventArgs e)
		{
			// The device-level flags are cleared before sending. A failed TCP send sets a device's
			// flag again, which storeChanges and setButtons then see.
			foreach (ksNode node in _tree.Nodes)
			{
				node.UserBool1 = false;
			}

			if (_config.Protocol == Protocol.Udp)
			{
				transmitUdp();
			}
			else
			{
				// _isBusy must be set before any datagram is queued. Otherwise the sender could
				// drain the queue and clear the flag before this thread starts waiting.
				_isBusy = true;
				lock (_datagrams)
				{
					foreach (ksNode device in _tree.Nodes)
					{
						_datagrams.Add(new Datagram(device, createPacket(device)));
					}
				}

				// ждать пока данные будут отправлены
				Enabled = false;
				while (_isBusy && _transmitThread != null)
				{
					Application.DoEvents();
					Thread.Sleep(100);
				}
				Enabled = true;

				if (_errors.Count > 0)
				{
					string s = "При отправке данных были следующие ошибки: ";
					foreach (string e1 in _errors)
					{
						s += e1 + '\n';
					}
					MessageBox.Show(s, "", MessageBoxButtons.OK, MessageBoxIcon.Information);
					_errors.Clear();
				}	
			}
			storeChanges();
			setButtons();
		}

		/// <summary>
		/// Сохранить все изменения: сбросить признак изменения для каждой из меток, установить новое время для них
		/// </summary>
		private void storeChanges()
		{
			ksNode next, node;
			Measure measure;
			foreach (ksNode device in _tree.Nodes)
			{
				if (!device.UserBool1)
				{
					// The same sibling-bounded walk as in getChangedNodes. It covers only devices
					// whose UserBool1 is clear. The TCP thread sets UserBool1 on a device whose
					// send failed, so that device keeps its tags marked as changed.
					for (next = device.NextSibling, node = device.Children.First; node != null && node != next; node = node.Next)
					{
						if (node.UserBool1)
						{
							measure = (Measure)((ItemData)node.Data).Tag;
							// Stored values get quality 0xC0, the same as in the sent packet, and
							// the local time of saving.
							measure.quality = 0xC0;
							measure.time = DateTime.Now;
							node.UserBool1 = false;
						}
					}
					device.UserBool1 = false;
				}
			}
			_grid.Invalidate();
		}

		/// <summary>
		/// Отмена изменения данных
		/// </summary>
		private void cancelButton_Click(object sender, EventArgs e)
		{
			_tree.BeginUpdate();
			try
			{
				for (ksNode node = _tree.Nodes.First; node != null; node = node.Next)
				{
					if (node.UserBool1 && weldeMexTree.IsTag(node))
					{
						undo(node);
					}
				}
			}
			finally
			{
				_tree.EndUpdate();
			}
			setButtons();
		}

		/// <summary>
		/// Отмена изменений для выделенной ячейки
		/// </summary>
		/// <param name="node"></param>
		private void undo(ksNode node)
		{
			// Undo restores the archived item data and removes its node. With no archive, the tag
			// had no value before, so its Tag is set back to null.
			if (node.Children.Count > 0) // есть архив
			{
				node.Data = node.Children[0].Data;
				node.Children[0].Free();
			}
			else
			{
				((ItemData)node.Data).Tag = null;
			}
			node.UserBool1 = false;
		}

		/// <summary>
		/// Включение и выключение кнопок
		/// </summary>
		private void setButtons()
		{
			saveButton.Enabled = cancelButton.Enabled = false;
			for (ksNode node = _tree.Nodes.First; node != null; node = node.Next)
			{
				if (node.UserBool1)
				{
					// Over TCP, Save and Cancel stay disabled while no client is connected, even
					// if there are changes.
					if (_config.Protocol == Protocol.Tcp)
					{
						if (_client == null || !_client.Connected)
						{
							break;
						}
					}
					saveButton.Enabled = cancelButton.Enabled = true;
					break;
				}
			}
		}

		/// <summary>
		/// Выход за установленные лимиты
		/// </summary>
		private void outOfLimit()
		{
			// The message thrown here is what the PostEdit handler shows to the operator.
			throw new Exception("Введенное значение выходит за установленные пределы");
		}

		/// <summary>
		/// Проверка ввода значения
		/// </summary>
		/// <remarks>Проверка установлена для следующих типов меток Byte, SByte, UInt16, UInt32, UInt64, Int16, Int32, Int64, Decimal</remarks>
		/// <param name="i">вводимое значение</param>
		/// <param name="data">данные выбранной метки</param>
		private void checkOutOfLimit(int i, ItemData data)
		{
			// The cast requires the tag's item data to be IntItemData; the Single and Double
			// overload below requires FloatItemData.
			if (((IntItemData)data).isOutOfLimit(i))
			{
				outOfLimit();
			}
		}

		/// <summary>
		/// Проверка ввода значения
		/// </summary>
		/// <remarks>Проверка установлена для Single, Double</remarks>
		/// <param name="i">вводимое значение</param>
		/// <param name="data">данные выбранной метки</param>
		private void checkOutOfLimit(double i, ItemData data)
		{
			if (((FloatItemData)data).isOutOfLimit(i))
			{
				outOfLimit();
			}
		}

		/// <summary>
		/// Получить изменённые метки
		/// </summary>
		private ksNode[] getChangedNodes(ksNode device)
		{
			List<ksNode> nodes = new List<ksNode>();
			// The device's tags are walked from its first child up to its next sibling, so the
			// walk stops at the sibling and never reaches nodes of the next device.
			for (ksNode next = device.NextSibling, node = device.Children.First; node != null && node != next; node = node.Next)
			{
				if (node.UserBool1)
				{
					nodes.Add(node);
				}
			}
			return nodes.ToArray();
		}

		/// <summary>
		/// Подготовка пакета данных
		/// </summary>
		private byte[] createPacket(ksNode device)
		{
			ksNode[] nodes = getChangedNodes(device);
			// Null means the device has no changed tags. Both senders must accept null: the UDP
			// path skips it, and the TCP queue stores it as the datagram bytes.
			if (nodes.Length == 0)
			{
				return null;
			}

			byte[] bytes;
			using (MemoryStream stream1 = new MemoryStream())
			{
				using (BinaryWriter writer1 = new BinaryWriter(stream1))
				{
					foreach (ksNode node in nodes)
					{
						ItemData item = (ItemData)node.Data;
						Measure measure = (Measure)item.Tag;
						byte typeIndex = OpcDevice.GetTypeIndex(item.id);
						// This runs before anything is written, so a value that fails the check
						// throws before a partial record reaches the stream.
						OpcDevice.checkValue(typeIndex, measure.value);

						// Each record holds the tag id, the typed value, the quality and the local
						// time as DateTime.ToBinary. The send time is written here; the times
						// shown in the grid are set later, in storeChanges.
						writer1.Write(item.id);
						OpcDevice.writeValue(writer1, measure.value, typeIndex);
						writer1.Write((ushort)0xC0); // quality
						writer1.Write(DateTime.Now.ToBinary()); // дата и время
					}
					bytes = stream1.ToArray();
				}
			}
			using (MemoryStream stream = new MemoryStream())
			{
				using (BinaryWriter writer = new BinaryWriter(stream))
				{
					// The header is the format marker, then the device ID cast to one byte, then a
					// ushort count of records, then the record bytes. The whole buffer is
					// compressed afterwards, so a reader must decompress it before parsing the
					// header.
					writer.Write(OpcDevice.PACKET_TYPE_OPC); // формат данных
					writer.Write((byte)device.ID);
					writer.Write((ushort)nodes.Length);
					writer.Write(bytes);
					return Zip.zip(stream.ToArray());
				}
			}
		}

		/// <summary>
		/// передача данных по UDP
		/// </summary>
		private void transmitUdp()
		{
			UdpClient client = null;
			try
			{
				client = new UdpClient();
				foreach (ksNode node in _tree.Nodes)
				{
					try
					{
						byte[] bytes = createPacket(node);
						if (bytes != null)
						{
							client.Send(bytes, bytes.Length, _config.udpIP, _config.udpPort);
						}
					}
					catch (Exception e)
					{
						node.UserBool1 = true;
						addLog(string.Format("{0}: Ошибка при передаче данных: {1}", _config.name, e.Message));
						MessageBox.Show(e.Message, "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Hand);
					}
				}
				client.Close();
			}
			catch
			{
				;
			}
		}

		/// <summary>
		/// Передача данных по TCP
		/// </summary>
		private void transmitTcp()
		{
			addLog(string.Format("{0}: Запущен TCP поток.", _config.name));
			try
			{
				IPAddress ip = ksTcpClient.getIP(_config.tcpIP);
				IPEndPoint iPEndPoint = new IPEndPoint(ip, _config.tcpPort);
				_tcpListener = new TcpListener(iPEndPoint);
				_tcpListener.Start();
				addLog(string.Format("{0}: Создан TcpListener ({1}).", _config.name, iPEndPoint));
				connectClient();

				while (true)
				{
					// The queue count is read without the lock. Only this thread removes items, so
					// a non-zero count still holds when the lock is taken below.
					if (_datagrams.Count == 0)
					{
						Thread.Sleep(1);
						continue;
					}

					// AcceptTcpClient blocks until a client connects, so queued datagrams wait
					// here while no client is connected.
					if (_client == null || !_client.Connected)
					{
						connectClient();
					}

					// берем пакет из очереди
					Datagram datagram = null;
					lock (_datagrams)
					{
						datagram = _datagrams[0];
						_datagrams.RemoveAt(0);
					}

					// передаем пакет
					try
					{
						NetworkStream lowerStream = _client.GetStream();
						if (datagram.bytes != null) // устройство без изменений
							ksTcpClient.writeBytes(lowerStream, datagram.bytes);
					}
					catch (Exception e)
					{
						// After a failed send the client is dropped, and the next datagram waits
						// for a new connection. The device is marked changed again, and the error
						// is collected for the UI thread to show.
						_client.Close();
						_client = null;
						this.Invoke(new InvokeDelegate(setButtons));
						datagram.device.UserBool1 = true;
						string s = String.Format("'{0}': {1}", datagram.device.Text, e.Message);
						string s1 = String.Format("{0}: Ошибка передачи данных {1}", _config.name, s);
						_errors.Add(s1);
						addLog(s1);
					}

					// продолжаем работу если есть пакеты для отправки
					if (_datagrams.Count > 0)
					{
						continue;
					}
					// _isBusy is cleared only when the queue is empty after a send, which releases
					// the waiting loop in saveButton_Click.
					_isBusy = false;
				}
			}
			catch (ThreadAbortException)
			{
			}
			catch (Exception e)
			{
				addLog(string.Format("{0}: Ошибка TCP потока: {1}", _config.name, e.Message));
			}
			finally
			{
				if (_client != null)
				{
					_client.Close();
				}
				clearTcpListener();
				_transmitThread = null;
			}
		}

		/// <summary>
		/// Отключение от Tcp слушателя
		/// </summary>
		private void clearTcpListener()
		{
			lock (_lockObj)
			{
				if (_tcpListener != null)
				{
					_tcpListener.Stop();
					_tcpListener = null;
					addLog(string.Format("{0}: Ликвидирован TcpListener.", _config.name));
				}
			}
		}

		/// <summary>
		/// Ожидание подключения от клиента
		/// </summary>
		private void connectClient()
		{
			_client = _tcpListener.AcceptTcpClient();
			addLog(string.Format("{0}: Подключился клиент {1}.", _config.name, _client.Client.RemoteEndPoint));
			// connectClient runs on the TCP thread, where touching the buttons throws; in that
			// case setButtons is marshalled to the UI thread.
			try
			{
				setButtons();
			}
			catch
			{
				this.Invoke(new InvokeDelegate(setButtons));
			}
		}

		/// <summary>
		/// Добавить строку в окно сообщений
		/// </summary>
		private void addLog(string s)
		{
			// The log goes to the main form's message window.
			weldeMexForm.Instance.addLogLine(s);
		}
		
#endregion
	}
}

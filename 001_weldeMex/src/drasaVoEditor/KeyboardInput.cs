/*
 * Routes editor keyboard input: the current command sees each key first, and unhandled keys then
 * trigger editor shortcuts. Characters typed on the drawing panel start a new entry in the command
 * box, unless an enabled Lua OnKeyPress handler takes them. Return parses that text for the active
 * input step.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using weldeMex.drasaVo;

namespace weldeMex.drasaVoEditor
{
	/// <summary>
	/// Описывает класс для работы с клавиатурным режимом ввода данных
	/// </summary>
	public class KeyboardInput
	{
		private Editor _editor;
		private DraftEdit DraftEdit { get { return _editor.DraftEdit; } }
		private TextBox _commandBox;
		private Command CurrentCommand { get { return _editor.CurrentCommand; } }
		
		#region Свойства
		public bool EditPointWithKeyboard { get; set; }
		#endregion
		
		#region Конструктор
		public KeyboardInput(Editor editor, TextBox commandBox)
		{
			_editor = editor;
			_commandBox = commandBox;
		}
		#endregion
		
		#region Обработчики событий
		/// <summary>
		/// Returning when the command set Handled stops a key being processed twice. Return without
		/// a command reruns the last one. Esc rolls back the command or else clears the selection.
		/// Ctrl and Shift only repaint when idle.
		/// </summary>
		public void KeyDown(object sender, KeyEventArgs e)
		{
			if (CurrentCommand != null)
			{
				CurrentCommand.KeyDown(e, _commandBox.Text);
				if (e.Handled) return;
			}
			switch (e.KeyCode)
			{
				case Keys.F4:
					{
						_editor.ustButton_Click(null, EventArgs.Empty);
						break;
					}
				case Keys.Return:
					{
						if (CurrentCommand != null)
						{
							try
							{
								// Bad text throws from parsing or from ProcessInput; the message
								// is shown and the command stays.
								ProcessInput();
							}
							catch (Exception ex)
							{
								MessageBox.Show(ex.Message);
							}
						}
						else
						{
							DraftEdit.RunLastCommand();
						}
						break;
					}
				case Keys.F3:
					{
						_editor.propButton_Click(null, EventArgs.Empty);
						break;
					}
				case Keys.Escape:
					{
						if (CurrentCommand != null)
						{
							CurrentCommand.Rollback();
						}
						else if (DraftEdit.Selection.Count > 0)
						{
							DraftEdit.Selection.Clear();
							DraftEdit.Control.Invalidate();
						}
						break;
					}
				case Keys.Delete:
					{
						if (DraftEdit.Selection.Count > 0)
						{
							_editor.DoCommand(new DeleteCommand(DraftEdit) { Entities = DraftEdit.Selection.ToArray() });
						}
						break;
					}
				case Keys.ControlKey:
				case Keys.ShiftKey:
					{
						if (CurrentCommand == null)
						{
							DraftEdit.Control.Invalidate();
						}
						break;
					}
				case Keys.Left:
				case Keys.Right:
				case Keys.Up:
				case Keys.Down:
					{
						if (DraftEdit.Selection.Count > 0)
						{
							Move(e.KeyCode);
						}
						break;
					}
			}
		}
		
		/// <summary>
		/// While a command runs, it receives every key release exclusively.
		/// </summary>
		public void KeyUp(object sender, KeyEventArgs e)
		{
			if (CurrentCommand != null)
			{
				CurrentCommand.KeyUp(e, _commandBox.Text);
				return;
			}
			switch (e.KeyCode)
			{
				case Keys.ControlKey:
				case Keys.ShiftKey:
					{
						DraftEdit.Control.Invalidate();
						break;
					}
			}
		}
		
		/// <summary>
		/// Backspace (8) removes the last character, and a printable character (32 and up) replaces
		/// the whole box text. The caret then moves to the end and focus goes to the box before the
		/// command sees the key.
		/// </summary>
		public void Panel_KeyPress(object sender, KeyPressEventArgs e)
		{
			if (CheckKeyPressEvent(e.KeyChar))
			{
				UndoLastKey();
				return;
			}
			if (e.KeyChar == 8)
			{
				UndoLastKey();
			}
			else if (e.KeyChar >= 32)
			{
				_commandBox.Text = e.KeyChar.ToString();
			}
			_commandBox.SelectionLength = 0;
			_commandBox.SelectionStart = _commandBox.Text.Length;
			_commandBox.Focus();
			СommandBox_KeyPress(sender, e);
		}
		
		public void СommandBox_KeyPress(object sender, KeyPressEventArgs e)
		{
			if (CurrentCommand != null)
			{
				CurrentCommand.KeyPress(e, _commandBox.Text);
				if (e.Handled) return;
			}
		}
		#endregion
		
		#region Обработка ввода
		/// <summary>
		/// Parses the box text by input mode. int.Parse and float.Parse throw on bad text, and a
		/// failed point parse sets EditPointWithKeyboard and throws. The command advances only when
		/// the check returns true.
		/// </summary>
		private void ProcessInput()
		{
			bool result = false;
			Inputs inputs = CurrentCommand.Inputs;
			switch (inputs.Mode)
			{
				case InputMode.point:
					{
						ParseResult parseResult = inputs.Current.Parse(_commandBox.Text);
						if (parseResult == ParseResult.good)
						{
							result = inputs.CheckPointInput(DraftEdit, Helper.ParsePoint(_commandBox.Text));
						}
						else
						{
							EditPointWithKeyboard = true;
							throw new ArgumentException("Неудовлетворительное значение");
						}
						break;
					}
				case InputMode.@int:
					{
						int intValue = int.Parse(_commandBox.Text);
						result = inputs.CheckIntInput(DraftEdit, intValue);
						break;
					}
				case InputMode.@float:
					{
						float floatValue = float.Parse(_commandBox.Text, Editor.NumberFormat); 
						result = inputs.CheckFloatInput(DraftEdit, floatValue);
						break;
					}
				case InputMode.@string:
					{
						result = inputs.CheckStringInput(DraftEdit, _commandBox.Text);
						break;
					}
			}
			if (result)
			{
				CurrentCommand.Next();
			}
		}
		
		/// <summary>
		/// Arrow keys nudge the selection by one screen pixel, divided by Scale into drawing units
		/// (Scale 4 gives 0.25). The move command is given its offset and committed directly, not
		/// via DoCommand.
		/// </summary>
		private void Move(Keys KeyCode)
		{
			PointF p = PointF.Empty;
			switch (KeyCode)
			{
				case Keys.Up:
					{
						p.Y = -1;
						break;
					}
				case Keys.Down:
					{
						p.Y = 1;
						break;
					}
				case Keys.Left:
					{
						p.X = -1;
						break;
					}
				case Keys.Right:
					{
						p.X = 1;
						break;
					}
			}
			if (p != PointF.Empty)
			{
				p.X /= _editor.DraftEdit.Scale;
				p.Y /= _editor.DraftEdit.Scale;
				MoveCommand moveCommand = new MoveCommand(DraftEdit) { Entities = DraftEdit.Selection.ToArray() };
				((PropertyPoint)moveCommand.Inputs[1].Property).Value = p;
				moveCommand.Commit();
			}
		}
		
		/// <summary>
		/// When the handler is enabled, its Lua code is prefixed with a key assignment. Control
		/// characters become a backslash and decimal code (Enter gives \13), and quote and
		/// backslash are escaped. A true result makes Panel_KeyPress drop the last box character
		/// and stop.
		/// </summary>
		private bool CheckKeyPressEvent(char key)
		{
			if (_editor._events != null && _editor._events.OnKeyPress != null && _editor._events.OnKeyPress.Enabled)
			{
				string keyText = key < ' ' ? "\\" + (int)key : ((key == '\'' || key == '\\') ? "\\" + key : key.ToString());
				string code = string.Format("key = '{0}';", keyText) +
					_editor._events.OnKeyPress.LuaCode.Code;
				_editor.RunLua(code);
				return true;
			}
			return false;
		}
		
		private void UndoLastKey()
		{
			if (_commandBox.Text != "")
			{
				_commandBox.Text = _commandBox.Text.Substring(0, _commandBox.Text.Length - 1);
			}
		}
		#endregion
	}
}

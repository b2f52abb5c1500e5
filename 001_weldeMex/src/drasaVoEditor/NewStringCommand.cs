/*
 * Places a text entity in three input steps (position, alignment 1-9, then text), updating the
 * entity live as the user types.
 */
using System.Drawing;
using System.Windows.Forms;
using weldeMex.drasaVo;

namespace weldeMex.drasaVoEditor
{
	public class NewStringCommand : NewEntityCommand
	{
		public NewStringCommand(DraftEdit draftEdit)
			: base(draftEdit, 7)
		{}

		protected override void CreateInputs()
		{
			base.CreateInputs();
			Inputs.Add(new InputStep(
				"Положение:",
				new PropertyPoint(),
				""));
			Inputs.Add(new InputStep(
				"Выравнивание (1-9):",
				new PropertyInt32() { Min = 1, Max = 9, Value = (int)ContentAlignment.TopLeft },
				"1"));
			Inputs.Add(new InputStep(
				"Текст:",
				new PropertyString(),
				""));
		}

		public override void KeyUp(KeyEventArgs e, string text)
		{
			// At the text step, each key release copies the typed text into both the input's
			// property and the entity, then repaints so the preview follows.
			if (Inputs.CurrentIndex == 2)
			{
				Str.Text = ((PropertyString)Inputs[2].Property).Value = text;
				DraftEdit.Control.Invalidate();
			}
		}
		public override void Next()
		{
			// Leaving the alignment step converts the 1-9 value to the entity's alignment and puts
			// the entity's current text into the command argument.
			if (Inputs.CurrentIndex == 1)
			{
				Str.Alignment = Helper.IntToAlignment(((PropertyInt32)Inputs[1].Property).Value);
				Editor.SetCommandArgument(Str.Text);
			}
			base.Next();
		}

		protected override bool IsEnoughInfo()
		{
			return true;
		}

		private StringEntity Str
		{
			get { return (StringEntity)Entity; }
		}
	}
}

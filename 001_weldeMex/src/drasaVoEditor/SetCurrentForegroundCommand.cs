/*
 * Sets the foreground of each entity the command acts on to the current settings' foreground,
 * captured when the command is constructed or cloned. Each entity gets its own clone of it, or
 * null.
 */
using weldeMex;
using weldeMex.drasaVo;

namespace weldeMex.drasaVoEditor
{
	public class SetCurrentForegroundCommand : PenCommand
	{
		private Foreground _foreground;

		public SetCurrentForegroundCommand(DraftEdit draftEdit)
			: base(draftEdit, Command.ID_SET_CURRENT_FOREGROUND)
		{
			_foreground = CurrentSettings.Instance.Foreground;
		}

		public override Command Clone()
		{
			SetCurrentForegroundCommand command = (SetCurrentForegroundCommand)base.Clone();
			command._foreground = CurrentSettings.Instance.Foreground;

			return command;
		}

		protected override void Do()
		{
			foreach (Entity entity in Entities)
			{
				Foreground f = _foreground;
				if (f != null) f = f.Clone();

				entity.Foreground = f;
			}
		}
	}
}

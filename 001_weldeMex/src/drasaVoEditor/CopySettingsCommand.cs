/*
 * Copies the look of a single chosen entity into the current drawing settings as an undoable
 * command. Next rolls the command back unless exactly one entity is chosen. Commit records that
 * entity and the settings as they stand, and commit and redo then copy from the entity. Undo
 * writes the recorded settings back and refreshes the settings form.
 */
using weldeMex.drasaVo;
using System.Drawing;
#nullable disable
namespace weldeMex.drasaVoEditor;

public class CopySettingsCommand : EditCommand
{
	private Foreground _foreground;

	private Background _background;

	private Font _font;

	private bool _smooth;

	private Entity _entity;

	public CopySettingsCommand(DraftEdit draftEdit)
		: base(draftEdit, 49)
	{
	}

	public override void Next()
	{
		if (Entities.Length != 1)
		{
			Rollback();
		}
		else
		{
			base.Next();
		}
	}

	public override void Commit()
	{
		// The old settings are taken here, before the copy runs, so OnUndo has something to put
		// back.
		_entity = Entities[0];
		_foreground = CurrentSettings.Instance.Foreground;
		_background = CurrentSettings.Instance.Background;
		_font = CurrentSettings.Instance.Font;
		_smooth = CurrentSettings.Instance.Smooth;
		base.Commit();
	}

	protected override void OnCommit()
	{
		Do();
	}

	protected override void OnUndo()
	{
		CurrentSettings.Instance.Foreground = _foreground;
		CurrentSettings.Instance.Background = _background;
		CurrentSettings.Instance.Font = _font;
		CurrentSettings.Instance.Smooth = _smooth;
		DraftEdit.Editor.CurrentSettingsForm.SettingsToControls();
		base.OnUndo();
	}

	protected override void OnRedo()
	{
		Do();
		base.OnRedo();
	}

	private void Do()
	{
		// The copy goes through the settings form: the entity is loaded into its controls, and the
		// controls are then written into CurrentSettings.
		DraftEdit.Editor.CurrentSettingsForm.CopyFromEntity(_entity);
		DraftEdit.Editor.CurrentSettingsForm.ControlsToSettings();
	}
}

/*
 * Removes the chosen entities from the drawing data and keeps the record returned by Data.Remove,
 * so undo can restore them. Redo removes them again and replaces that record. Commit also clears
 * the selection.
 */
using weldeMex.drasaVo;
#nullable disable
namespace weldeMex.drasaVoEditor;

public class DeleteCommand : EditCommand
{
	private Data[] _deleted;

	public override bool IsChangingSelection => true;

	public DeleteCommand(DraftEdit draftEdit)
		: base(draftEdit, 26)
	{
	}

	protected DeleteCommand(DraftEdit draftEdit, int id)
		: base(draftEdit, id)
	{
	}

	protected override void OnCommit()
	{
		_deleted = Data.Remove(Entities);
		DraftEdit.Selection.Clear();
		base.OnCommit();
	}

	protected override void OnUndo()
	{
		Data.Restore(_deleted);
		base.OnUndo();
	}

	protected override void OnRedo()
	{
		_deleted = Data.Remove(Entities);
		base.OnRedo();
	}
}

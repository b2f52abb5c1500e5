/*
 * Flips the Smooth flag on every chosen entity. Flipping is its own inverse, so commit, undo and
 * redo all call Do. Entities with mixed flags each flip on their own rather than being set to one
 * value.
 */
using weldeMex.drasaVo;
#nullable disable
namespace weldeMex.drasaVoEditor;

public class SmoothCommand : EditCommand
{
	public override bool NeedRefreshMarks => false;

	public SmoothCommand(DraftEdit draftEdit)
		: base(draftEdit, 38)
	{
	}

	protected override void OnCommit()
	{
		Do();
		base.OnCommit();
	}

	protected override void OnUndo()
	{
		Do();
		base.OnUndo();
	}

	protected override void OnRedo()
	{
		Do();
		base.OnRedo();
	}

	private void Do()
	{
		Entity[] entities = Entities;
		foreach (Entity entity in entities)
		{
			entity.Smooth = !entity.Smooth;
		}
	}
}

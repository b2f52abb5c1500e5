/*
 * Applies the current settings background to each chosen entity. Each entity gets its own Clone()
 * result, and then gradient points or the path gradient center are placed for that entity. Commit
 * records each old background by index, so undo can put them back. Redo reapplies the background
 * captured at commit.
 */
using weldeMex.drasaVo;
#nullable disable
namespace weldeMex.drasaVoEditor;

public class SetCurrentBackgroundCommand : EditCommand
{
	private Background[] _backgrounds;

	private Background _background;

	public override bool NeedRefreshMarks => false;

	public SetCurrentBackgroundCommand(DraftEdit draftEdit)
		: base(draftEdit, 46)
	{
	}

	protected override void OnCommit()
	{
		_background = CurrentSettings.Instance.Background;
		// The old backgrounds are matched to Entities by position, so undo depends on Entities
		// keeping the same order.
		_backgrounds = new Background[Entities.Length];
		for (int i = 0; i < Entities.Length; i++)
		{
			_backgrounds[i] = Entities[i].Background;
		}
		Do();
		base.OnCommit();
	}

	protected override void OnUndo()
	{
		for (int i = 0; i < Entities.Length; i++)
		{
			Entities[i].Background = _backgrounds[i];
		}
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
			// A null background stays null; otherwise each entity receives a separate Clone()
			// result rather than the settings object itself.
			entity.Background = ((_background != null) ? _background.Clone() : null);
		}
		CheckGradient(_background);
	}

	/// <summary>
	/// The branch is chosen by the type of the captured background. Any type other than the two
	/// gradients returns with no change.
	/// </summary>
	private void CheckGradient(Background background)
	{
		if (background is GradientBackground)
		{
			Entity[] entities = Entities;
			foreach (Entity entity in entities)
			{
				(entity.Background as GradientBackground).SetInitialPoints(entity);
			}
		}
		else
		{
			if (!(background is PathGradientBackground))
			{
				return;
			}
			Entity[] entities = Entities;
			foreach (Entity entity2 in entities)
			{
				(entity2.Background as PathGradientBackground).SetCenterPoint(entity2);
			}
		}
	}
}

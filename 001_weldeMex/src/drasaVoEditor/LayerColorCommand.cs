/*
 * Changes a layer's color by swapping it with the stored color. Each swap is its own inverse, so
 * commit, undo and redo all make the same call and alternate between the two colors.
 */
using weldeMex.drasaVo;
using System.Drawing;

namespace weldeMex.drasaVoEditor;

public class LayerColorCommand : LayerCommand
{
	private Color _color;

	public LayerColorCommand(Layer layer, DraftEdit draftEdit, Color newColor)
		: base(layer, draftEdit, 16)
	{
		_color = newColor;
	}

	protected override void OnCommit()
	{
		SwapColor();
	}

	protected override void OnUndo()
	{
		SwapColor();
	}

	protected override void OnRedo()
	{
		SwapColor();
	}

	private void SwapColor()
	{
		Color color = base.Layer.Color;
		base.Layer.Color = _color;
		_color = color;
	}
}

/*
 * Adds a layer to the draft along with a focused node in the layers form tree. Undo frees the node
 * whose index matches the layer's position and removes the layer.
 */
using weldeMex.drasaVo;
using weldeMex.KS;

namespace weldeMex.drasaVoEditor;

public class LayerAddCommand : LayerCommand
{
	public LayerAddCommand(Layer layer, DraftEdit draftEdit)
		: base(layer, draftEdit, 12)
	{
	}

	protected override void OnCommit()
	{
		Do();
	}

	protected override void OnUndo()
	{
		// The index has to be read while the layer is still in the list, because the removal on
		// the next line would make IndexOf fail.
		Editor.LayersForm._tree.Nodes[DraftEdit.Draft.Layers.IndexOf(Layer)].Free();
		DraftEdit.Draft.Layers.Remove(Layer);
	}

	protected override void OnRedo()
	{
		Do();
	}

	private void Do()
	{
		DraftEdit.Draft.Layers.Add(Layer);
		Editor.LayersForm._tree.Add((ksNode)null, 0, Layer.Name, 0).Focused = true;
	}
}

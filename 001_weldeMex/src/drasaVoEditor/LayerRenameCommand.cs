/*
 * Renames a layer as an undoable command; commit, undo and redo each swap the held name with the
 * layer's current one and mirror it in the layer tree.
 */
using System;
using weldeMex.drasaVo;
using weldeMex.KS;

namespace weldeMex.drasaVoEditor
{
	public class LayerRenameCommand : LayerCommand
	{
		private int _index;
		private string _name;

		public LayerRenameCommand(Layer layer, DraftEdit draftEdit, string newName)
			: base(layer, draftEdit, 14)
		{
			_name = newName;
		}

		protected override void OnCommit()
		{
			_index = DraftEdit.Draft.Layers.IndexOf(Layer);
			SwapName();
		}

		protected override void OnUndo()
		{
			SwapName();
		}

		protected override void OnRedo()
		{
			SwapName();
		}

		private void SwapName()
		{
			string temp = Layer.Name;
			Layer.Name = _name;
			// This runs before _name is overwritten, so the node shows the name just applied.
			RenameNode();	//update tree
			_name = temp;
		}

		private void RenameNode()
		{
			Tree.BeginUpdate();
			ksNode node = Tree.Nodes[_index];
			node.Text = _name;
			node.Focused = true;
			Tree.EndUpdate();
		}
	}
}

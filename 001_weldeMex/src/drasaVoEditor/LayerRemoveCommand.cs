using weldeMex.drasaVo;

namespace weldeMex.drasaVoEditor
{
    /// <summary>
    /// Removes a layer with its entities and puts it back at its place on undo (compare
    /// LayerAddCommand). Entities of the layer leave the selection; undo restores the selection.
    /// </summary>
    public class LayerRemoveCommand : LayerCommand
    {
        private int _index;
        private int _current;

        public override bool IsChangingSelection
        {
            get { return true; }
        }

        public LayerRemoveCommand(Layer layer, DraftEdit draftEdit)
            : base(layer, draftEdit, ID_LAYER_REMOVE)
        {
        }

        protected override void OnCommit()
        {
            _index = DraftEdit.Draft.Layers.IndexOf(Layer);
            _current = DraftEdit.CurrentLayerIndex;
            Do();
        }

        protected override void OnUndo()
        {
            DraftEdit.Draft.Layers.Insert(_index, Layer);
            DraftEdit.CurrentLayerIndex = _current;
            // The tree is rebuilt so that node indexes follow the layer order again.
            Editor.LayersForm.GetLayers(DraftEdit.Draft);
        }

        protected override void OnRedo()
        {
            Do();
        }

        private void Do()
        {
            DraftEdit.Selection.BeginUpdate();
            foreach (Entity entity in Layer)
                DraftEdit.Selection.TryRemove(entity);
            DraftEdit.Selection.EndUpdate();
            // The tree node is found by the layer's list index, so it is freed before the layer is
            // removed.
            Tree.Nodes[_index].Free();
            DraftEdit.Draft.Layers.Remove(Layer);
            // The current layer stays the same layer; when it was the removed one, the layer that
            // took its place (or the new last one) becomes current.
            var layers = DraftEdit.Draft.Layers;
            if (DraftEdit.CurrentLayerIndex > _index || DraftEdit.CurrentLayerIndex >= layers.Count)
                DraftEdit.CurrentLayerIndex--;
        }
    }
}

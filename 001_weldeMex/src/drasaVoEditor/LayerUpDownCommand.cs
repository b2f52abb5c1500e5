/*
 * Moves a layer one place up or down in the draft's layer list as an undoable command, keeping the
 * editor's current layer index and the tree node in step. The constructor records the layer's
 * index and the current layer index. Up and Down update _index and _current as they go, so undo
 * runs the opposite move from wherever the last move left the layer. Moving up lowers the index,
 * so the first layer cannot move up and the last cannot move down without an out-of-range index.
 */
using System;
using weldeMex.KS;
using weldeMex.drasaVo;

namespace weldeMex.drasaVoEditor
{
    public class LayerUpDownCommand : LayerCommand
    {
        #region Fields

        Layers _layers;
        int _index;
        int _current;
        
        #endregion
        #region Properties

        public bool MoveUp { get; set; }

        #endregion
        #region Constructors

        public LayerUpDownCommand(Layer layer, DraftEdit draftEdit, bool up) : base(layer, draftEdit, Command.ID_LAYER_UP_DOWN)
        {
            MoveUp = up;
            _layers = DraftEdit.Draft.Layers;
            _index = _layers.IndexOf(Layer);
            _current = DraftEdit.CurrentLayerIndex;
        }
        
        #endregion
        #region Methods

        protected override void OnCommit()
        {
            Do();
        }
        protected override void OnUndo()
        {
            if (MoveUp) Down();
            else Up();
        }
        protected override void OnRedo()
        {
            Do();
        }

        void Do()
        {
            if (MoveUp) Up();
            else Down();
        }
        void Up()
        {
            // The post-decrement removes the layer at its old index and inserts it one place
            // lower. Example: a layer at index 3 moves to 2; if the current layer was the
            // displaced layer at 2, it becomes 3, and if it was the moved layer at 3, it follows
            // to 2.
            _layers.RemoveAt(_index--);
            _layers.Insert(_index, Layer);
            if (_current == _index)
            {
                DraftEdit.CurrentLayerIndex++;
                _current++;
            }
            else if (DraftEdit.CurrentLayerIndex == _index + 1)
            {
                DraftEdit.CurrentLayerIndex--;
                _current--;
            }
            // The node now at the old position is moved one place up and focused.
            KS.ksNode node = Tree.Nodes[_index + 1];
            node.Index--;
            node.Focused = true;
        }
        void Down()
        {
            // This mirrors Up: the layer is removed at its old index and reinserted one place
            // higher, and the current index follows either the moved or the displaced layer.
            _layers.RemoveAt(_index++);
            _layers.Insert(_index, Layer);
            if (_current == _index)
            {
                DraftEdit.CurrentLayerIndex--;
                _current--;
            }
            else if (DraftEdit.CurrentLayerIndex == _index - 1)
            {
                DraftEdit.CurrentLayerIndex++;
                _current++;
            }
            KS.ksNode node = Tree.Nodes[_index - 1];
            node.Index++;
            node.Focused = true;
        }
        #endregion
    }
}

/*
 * Removes every entity of a layer as an undoable command. Commit first records which of the
 * layer's entities are selected. Each do pass drops those from the selection and removes the
 * layer's entities, keeping the returned data that undo hands to Data.Restore.
 */
using System;
using System.Collections.Generic;
using weldeMex.drasaVo;

namespace weldeMex.drasaVoEditor
{
    public class LayerClearCommand : LayerCommand
    {
        private Entity[] _selected;
        private Data[] _deleted;

        public override bool IsChangingSelection
        {
            // True only when Remember found at least one selected entity in the layer.
            get { return _selected != null; }
        }

        public LayerClearCommand(Layer layer, DraftEdit draftEdit) : base(layer, draftEdit, 15)
        { }

        public override void Commit()
        {
            Remember();
            base.Commit();
        }

        protected override void OnCommit()
        {
            Do();
            base.OnCommit();
        }

        protected override void OnUndo()
        {
            Data.Restore(_deleted);
            base.OnUndo();
        }

        protected override void OnRedo()
        {
            Do();
            base.OnRedo();
        }

        private void Do()
        {
            if (_selected != null)
            {
                foreach (Entity e in _selected)
                {
                    DraftEdit.Selection.TryRemove(e);
                }
            }
            // The layer is copied to an array before removal, and each pass replaces _deleted with
            // the newest removal result for the next undo.
            _deleted = Data.Remove(Layer.ToArray());
        }

        private void Remember()
        {
            List<Entity> list = new List<Entity>();
            foreach (Entity e in Layer)
            {
                if (DraftEdit.Selection.Contains(e))
                {
                    list.Add(e);
                }
            }
            // When none of the layer's entities is selected, _selected stays null and Do skips the
            // selection step.
            if (list.Count > 0)
                _selected = list.ToArray();
        }
    }
}

/*
 * Moves the selected entities to index 0 of their own layers and keeps their old positions so undo
 * can return them.
 */
using weldeMex.drasaVo;

namespace weldeMex.drasaVoEditor
{
    public class MoveBackwardCommand : EditCommand
    {
        private Data[] _deleted;

        public override bool NeedRefreshMarks
        {
            get { return false; }
        }

        public MoveBackwardCommand(DraftEdit draftEdit)
            : base(draftEdit, Command.ID_MOVE_BACKWARD)
        {
        }

        protected override void OnCommit()
        {
            Do();
            base.OnCommit();
        }

        protected override void OnUndo()
        {
            // The moved entities sit at the front of their layers, so removing index 0 once per
            // entry takes them all out before Restore reinserts them at their recorded indices.
            for (int i = _deleted.Length - 1; i >= 0; i--)
            {
                _deleted[i].layer.RemoveAt(0);
            }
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
            _deleted = Data.Remove(Entities);
            foreach (Data data in _deleted)
            {
                // Each insert at 0 pushes the earlier ones back, so selecting A then B leaves B, A
                // at the front.
                data.layer.Insert(0, data.entity);
            }
        }
    }
}

/*
 * Takes the selected entities out of their layers and adds each one back through layer.Add. Undo
 * removes the last item of each layer in reverse order and then restores the saved records, and
 * redo repeats the same removal and re-add.
 */
using weldeMex.drasaVo;

namespace weldeMex.drasaVoEditor
{
    #region MoveForwardCommand

    public class MoveForwardCommand : EditCommand
    {
        //Конструктор
        public MoveForwardCommand(DraftEdit draftEdit) : base(draftEdit, 39) { }

        public override bool NeedRefreshMarks
        {
            get { return false; }
        }

        protected override void OnCommit()
        {
            Do();
            base.OnCommit();
        }

        protected override void OnUndo()
        {
            // The reverse order undoes the additions from Do one by one before Data.Restore puts
            // the saved records back.
            for (int i = _deleted.Length - 1; i >= 0; i--)
                _deleted[i].layer.RemoveLast();
            Data.Restore(_deleted);
            base.OnUndo();
        }

        protected override void OnRedo()
        {
            Do();
            base.OnRedo();
        }

        private Data[] _deleted;
        private void Do()
        {
            // The removed records are kept so that undo can restore them.
            _deleted = Data.Remove(Entities);
            foreach (Data data in _deleted)
                data.layer.Add(data.entity);
        }
    }

    #endregion
}

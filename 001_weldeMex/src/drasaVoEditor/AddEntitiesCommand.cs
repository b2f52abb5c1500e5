using System.Collections.Generic;
using weldeMex.drasaVo;

namespace weldeMex.drasaVoEditor
{
    /// <summary>
    /// Command that appends new entities to the end of one layer; undo relies on them still being
    /// the last entities there.
    /// </summary>
    public abstract class AddEntitiesCommand : EditCommand
    {
        protected Entity[] _addedEntities;
        protected Entity[] AddedEntities { get { return _addedEntities; } }

        //Слой, в который добавляются элементы
        protected Layer _layer;

        public override bool IsChangingSelection//команда меняет выделение
        {
            get
            {
                return true;
            }
        }

        //Конструктор "по умолчанию" для команды "Добавить элементы"
        protected AddEntitiesCommand(DraftEdit draftEdit, int id) : base(draftEdit, id)
        {
            // The target layer is fixed when the command is built, not when it commits.
            _layer = DraftEdit.CurrentLayer;//текущий слой, выбранный в данный момент
        }

        //удаляем добавленные элементы из конца слоя
        protected override void OnUndo()
        {
            int count = _addedEntities.Length;
            // Removes the trailing entities and assumes nothing was added to the layer after this
            // command.
            _layer.RemoveRange(_layer.Count - count, count);
            base.OnUndo();
        }

        protected override void OnRedo()
        {
            _layer.AddRange(_addedEntities);//возвращаем добавленные элементы в слой
            base.OnRedo();
        }

        /// <summary>
        /// Added entities all go to one layer, whatever layers the source entities are on.
        /// </summary>
        protected override void GetLayers()
        {
            base.Layers = new Layer[]
				{
					_layer
				};
        }
    }
}

/*
 * Changes one indexed property of parameterized blocks, with undo support. The constructor wraps a
 * single entity, new property and index into parallel arrays, where NewProperties[i] pairs with
 * PropertyIndexes[i] in the block's Properties. Commit, Undo and Redo all run the same Swap, and
 * the command keeps no separate copy of the value it replaces. Each undo or redo therefore depends
 * on a second Swap exchanging the values back. Every entity must be a ParameterizedBlock, because
 * Swap casts to that type.
 */
using weldeMex.drasaVo;
using weldeMex.KS;

namespace weldeMex.drasaVoEditor
{
    /// <summary>
    /// Редактирует параметризированное свойство у списка объектов.
    /// </summary>
    public class EditParameterizedPropertyCommand : Command
    {
        /// <summary>
        /// Сущности.
        /// </summary>
        public EditedEntity[] Entities { get; set; }

        /// <summary>
        /// Новые свойства.
        /// </summary>
        public Property[] NewProperties
        {
            get;
            set;
        }

        /// <summary>
        /// Индексы редактируемых свойств.
        /// </summary>
        public int[] PropertyIndexes
        {
            get;
            set;
        }
        /// <summary>
        /// Слои.
        /// </summary>
        public Layer[] Layers { get; set; }

        /// <summary>
        /// Конструктор.
        /// </summary>
        public EditParameterizedPropertyCommand(Entity entity, Property newProperty, int propertyIndex,
            Layer layer, DraftEdit draftEdit)
            : base(draftEdit, ID_EDIT_PARAMETERIZED_PROPERTY)
        {
            Entities = new EditedEntity[] { new EditedEntity(entity) };
            NewProperties = new Property[] { newProperty };
            PropertyIndexes = new int[] { propertyIndex };
            // A null layer leaves Layers null rather than creating a one-element array that holds
            // null.
            if (layer == null)
                Layers = null;
            else
                Layers = new Layer[] { layer };
        }

        protected override void OnCommit()
        {
            foreach (EditedEntity entity in Entities)
            {
                // OldProperties receives the same Property references as NewProperties, not copies
                // of them.
                entity.OldProperties = new Property[NewProperties.Length];
                for (int i = 0; i < NewProperties.Length; ++i)
                {
                    entity.OldProperties[i] = NewProperties[i];
                }
            }
            Swap();
        }

        protected override void OnUndo()
        {
            Swap();
        }

        protected override void OnRedo()
        {
            Swap();
        }

        /// <summary>
        /// For each entity, exchanges NewProperties[i] with the block property at
        /// PropertyIndexes[i]. Both arrays must have the same length, and each index must lie
        /// within the block's Properties.
        /// </summary>
        private void Swap()
        {
            foreach (EditedEntity entity in Entities)
            {
                for (int i = 0; i < NewProperties.Length; ++i)
                {
                    NewProperties[i].Swap(((ParameterizedBlock)entity.Entity).Properties[PropertyIndexes[i]]);
                }
            }
        }
    }
}

/*
 * Applies one or more properties to one or more entities as an undoable command. On commit, each
 * entity stores per property index a clone passed through GetValue before SetValue writes the new
 * value. Undo writes those clones back in reverse order, and redo writes the new properties again.
 */
using weldeMex.drasaVo;

namespace weldeMex.drasaVoEditor
{
    public class EditPropertyCommand : Command
    {
        public EditedEntity[] Entities { get; set; }
        public Property[] Properties { get; set; }
        public Layer[] Layers { get; set; } 

        /// <summary>
        /// The single-entity form wraps each argument in a one-element array; a null layer gives a
        /// null Layers array rather than an array holding null.
        /// </summary>
        public EditPropertyCommand(Entity entity, Property property, Layer layer, DraftEdit draftEdit) : base(draftEdit, 20)
        {
            Entities = new EditedEntity[] { new EditedEntity(entity) };
            Properties = new Property[] { property };
            if (layer == null)
                this.Layers = null;
            else
                this.Layers = new Layer[] { layer };
        }

        public EditPropertyCommand(Entity[] entities, Property[] properties, Layer[] layers, DraftEdit draftEdit) : base(draftEdit, 20)
        {
            Entities = new EditedEntity[entities.Length];
            for (int i = 0; i < entities.Length; i++)
                Entities[i] = new EditedEntity(entities[i]);
            Properties = properties;
            Layers = layers;
        }

        protected override void OnCommit()
        {
            if (Properties != null && Properties.Length > 0)
            {
                // Each entity gets one old-value slot per property, indexed in the same order as
                // Properties.
                foreach (EditedEntity e in Entities)
                    e.OldProperties = new Property[Properties.Length];
                {
                    int i = 0;
                    foreach (Property p in this.Properties)
                    {
                        foreach (EditedEntity e in Entities)
                        {
                            // GetValue runs on the clone just before SetValue applies p to the
                            // same entity, stepping through properties in the outer loop and
                            // entities in the inner one.
                            Property p1 = p.Clone();
                            p1.GetValue(p1, e.Entity);
                            e.OldProperties[i] = p1;
                            p.SetValue(p, e.Entity);
                        }
                        i++;
                    }
                }
            }
            base.OnCommit();
        }

        protected override void OnUndo()
        {
            if (Properties != null && Properties.Length > 0)
            {
                // Walking both loops backwards replays the commit writes in exact reverse order,
                // so the earliest captured values are written last.
                for (int i = Properties.Length - 1; i >= 0; i--)
                {
                    for (int k = Entities.Length - 1; k >= 0; k--)
                    {
                        Property p = Entities[k].OldProperties[i];
                        p.SetValue(p, Entities[k].Entity);
                    }
                }
            }
        }

        protected override void OnRedo()
        {
            if (Properties != null && Properties.Length > 0)
            {
                foreach (Property p in this.Properties)
                {
                    foreach (EditedEntity e in Entities)
                    {
                        p.SetValue(p, e.Entity);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Pairs an entity with the old property values captured for it at commit.
    /// </summary>
    public class EditedEntity
    {
        public Entity Entity;
        public Property[] OldProperties { get; set; }

        public EditedEntity(Entity entity)
        {
            this.Entity = entity;
        }
    }
}

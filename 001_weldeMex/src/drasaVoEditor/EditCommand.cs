/*
 * Base for commands that edit a set of entities. Assigning Entities also computes the Layers those
 * entities live on. Commit, undo and redo each copy NeedRefreshMarks into the draft before the
 * inherited work continues, and commit also records this command as the draft's LastCommand.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using weldeMex.drasaVo;

namespace weldeMex.drasaVoEditor
{
    public abstract class EditCommand : Command
    {
        private Entity[] _entities;

        public Entity[] Entities
        {
            get
            {
                return _entities;
            }
            set
            {
                _entities = value;
                // Layers is recomputed on every assignment, so the value given to Entities must
                // not be null when the base GetLayers runs, since it reads its Length.
                GetLayers();
            }
        }

        public Layer[] Layers
        {
            get;
            set;
        }

        /// <summary>
        /// Subclasses return false to tell the draft that its marks need no refresh after this
        /// edit.
        /// </summary>
        public virtual bool NeedRefreshMarks
        {
            get
            {
                return true;
            }
        }

        protected EditCommand(DraftEdit draftEdit, int id) : base(draftEdit, id)
        {
        }

        protected override void OnCommit()
        {
            DraftEdit.NeedRefreshMarks = NeedRefreshMarks;
            DraftEdit.LastCommand = this;
        }

        protected override void OnUndo()
        {
            DraftEdit.NeedRefreshMarks = NeedRefreshMarks;
            base.OnUndo();
        }

        protected override void OnRedo()
        {
            DraftEdit.NeedRefreshMarks = NeedRefreshMarks;
            base.OnRedo();
        }

        /// <summary>
        /// A preview is drawn only after the first input step has been completed.
        /// </summary>
        protected override bool IsEnoughInfo()
        {
            return Inputs.CurrentIndex > 0;
        }

        /// <summary>
        /// Collects each distinct layer once, in order of first appearance: entities on layers A,
        /// B, A give [A, B]. AddEntitiesCommand overrides this with its single target layer.
        /// </summary>
        protected virtual void GetLayers()
        {
            List<Layer> list = new List<Layer>();
            Entity[] entities = Entities;
            for (int i = 0; i < entities.Length; i++)
            {
                Entity entity = entities[i];
                if (!list.Contains(entity.Layer))
                {
                    list.Add(entity.Layer);
                }
            }
            Layers = list.ToArray();
        }
    }
}

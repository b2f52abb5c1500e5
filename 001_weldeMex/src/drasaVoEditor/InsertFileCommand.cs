/*
 * Inserts the contents of another Draft into the edited draft's current layer at a point the user
 * picks. On the first Next, the source's block specifications are checked against the target: a
 * same-ID but unequal definition aborts the command, and otherwise missing specifications and
 * every entity are cloned and their block references rebound. While the point is being chosen,
 * DoDraw previews the clones offset to the cursor. Commit moves the clones to the point, adds
 * specifications and entities, and selects them; Undo removes them again and Redo re-adds the same
 * instances.
 */
using weldeMex.drasaVo;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Collections;

namespace weldeMex.drasaVoEditor
{
    public class InsertFileCommand : Command
    {
        /// <summary>
        /// The minimum X and minimum Y over the added entities' Locations, or the single entity's
        /// Location; the offset to the chosen point is measured from here.
        /// </summary>
        PointF _upperLeftPoint;
        String _wrongBlockName;
        /// <summary>
        /// Captured at construction, so the entities go into the layer that was current when the
        /// command was created, even if the current layer changes later.
        /// </summary>
        Layer _layer;
        /// <summary>
        /// Clones of source specifications whose IDs the target draft lacks; IDs already defined
        /// there with an equal definition are reused and not added.
        /// </summary>
        List<BlockSpecification> _addedSpecifications = new List<BlockSpecification>();
        /// <summary>
        /// Clones of the entities of all source layers, in layer order; they are appended to _layer
        /// in this order, which OnUndo relies on.
        /// </summary>
        List<Entity> _addedEntities = new List<Entity>();


        public Draft Draft {get; set;}
        public override bool IsChangingSelection {get {return true;}}

        public InsertFileCommand(DraftEdit draftEdit) : base(draftEdit, Command.ID_INSERT_FILE)
        {
            _layer = Editor.DraftEdit.CurrentLayer;
        }

        protected override void CreateInputs()
        {
            base.CreateInputs();
            // The only input is the insertion point, which OnCommit reads back from Inputs[0].
            Inputs.Add(new InputStep("Укажите точку вставки:", new PropertyPoint(), ""));
        }

        /// <summary>
        /// The check and the preparation run only on the first call, while CurrentIndex is still
        /// -1; a conflicting block ID shows an error and rolls the command back instead of starting
        /// input.
        /// </summary>
        public override void Next()
        {
            if (Inputs.CurrentIndex == -1 && !ParseFile())
            {
                String message = String.Format("Блок {0} не может быть вставлен в данный чертеж", _wrongBlockName);
                System.Windows.Forms.MessageBox.Show(message, "", System.Windows.Forms.MessageBoxButtons.OK,
                    System.Windows.Forms.MessageBoxIcon.Hand);
                Rollback();
                return;
            }
            base.Next();
        }

        protected override void OnCommit()
        {
            PointF point = ((PropertyPoint)Inputs[0].Property).Value;

            // A single entity is moved so that its own X,Y lands on the point. Several entities
            // are all shifted by point minus _upperLeftPoint, keeping their layout; e.g. anchor
            // (2,3) and point (10,10) move each one by (8,7).
            if (_addedEntities.Count == 1)
            {
                Entity entity = _addedEntities[0];
                entity.Move(point.X - entity.X, point.Y - entity.Y);
            }
            else
            {
                float x = point.X - _upperLeftPoint.X;
                float y = point.Y - _upperLeftPoint.Y;
                foreach (Entity e in _addedEntities)
                {
                    e.Move(x, y);
                }
            }

            // Entities are moved before they are added; block references are rebound afterwards,
            // because the target's Blocks now includes the added specifications.
            Do();

            foreach (Entity e in _addedEntities)
            {
                Block block = e as Block;
                if (block != null)
                {
                    block.Specification = DraftEdit.Draft.Blocks.Find(block.SpecificationID);
                }
            }

            DraftEdit.Selection.Select(_addedEntities.ToArray());
            DraftEdit.LastCommand = this;
        }

        protected override void OnUndo()
        {
            foreach (BlockSpecification spec in _addedSpecifications)
            {
                DraftEdit.Draft.Blocks.Remove(spec);
            }
            // Removes the last n entities of _layer, which assumes the ones Do appended are still
            // at its end.
            int n = _addedEntities.Count;
            _layer.RemoveRange(_layer.Count - n, n);
        }

        protected override void OnRedo()
        {
            Do();
        }

        /// <summary>
        /// Rebuilds the block menu items from the target draft, so they reflect specifications that
        /// were added or removed.
        /// </summary>
        protected override void UpdateView()
        {
            base.UpdateView();
            if (_addedSpecifications != null)
            {
                DraftEdit.Editor.CreateBlockMenuItems(DraftEdit.Draft);
            }
        }

        protected override bool IsEnoughInfo()
        {
            return true;
        }

        /// <summary>
        /// The preview always uses the cursor minus _upperLeftPoint, even for a single entity.
        /// Parameterized blocks are drawn from a parameterized clone that is then disposed; other
        /// entities are moved, rendered and moved back, so their stored position doesn't change.
        /// </summary>
        protected override void DoDraw(Graphics graphics, Matrix matrix)
        {
            PointF point = Editor.MouseInput.DraftCursorPoint;
            float x = point.X - _upperLeftPoint.X;
            float y = point.Y - _upperLeftPoint.Y;

            foreach (Entity e in _addedEntities)
            {
                ParameterizedBlock pb = e as ParameterizedBlock;
                if (pb != null)
                {
                    using (ParameterizedBlock copy = (ParameterizedBlock)pb.Clone())
                    {
                        copy.Parameterize();
                        copy.Move(x, y);
                        copy.Render(graphics, matrix);
                    }
                    continue;
                }
                e.Move(x, y);
                e.Render(graphics, matrix);
                e.Move(-x, -y);
            }
        }

        /// <summary>
        /// Shared by commit and redo, so a redo re-adds the same instances that undo removed;
        /// specifications are added before entities.
        /// </summary>
        void Do()
        {
            foreach (BlockSpecification spec in _addedSpecifications)
            {
                DraftEdit.Draft.Blocks.Add(spec);
            }

            foreach (Entity e in _addedEntities)
            {
                _layer.Add(e);
            }
        }

        bool ParseFile()
        {
            if (IsOK(Draft))
            {
                Prepare(Draft);
                return true;
            }
            return false;
        }

        /// <summary>
        /// A source specification conflicts only if the target already has its ID with a definition
        /// that isn't equal; the first conflicting ID is kept for the error message.
        /// </summary>
        bool IsOK(Draft draft)
        {
            foreach (BlockSpecification spec in draft.Blocks)
            {
                BlockSpecification defined = DraftEdit.Draft.Blocks.Find(spec.ID);
                if ((defined != null) && !defined.IsEqual(spec))
                {
                    _wrongBlockName = spec.ID;
                    return false;
                }
            }
            return true;
        }

        void Prepare(Draft draft)
        {
            foreach (BlockSpecification spec in draft.Blocks)
            {
                BlockSpecification defined = DraftEdit.Draft.Blocks.Find(spec.ID);
                if (defined == null) _addedSpecifications.Add((BlockSpecification)spec.Clone());
            }

            foreach (Layer layer in draft.Layers)
            {
                foreach (Entity entity in layer)
                {
                    _addedEntities.Add(entity.Clone());
                }
            }

            CorrectSpecificationReferences();
            _upperLeftPoint = GetUpperLeftPoint();
        }

        void CorrectSpecificationReferences()
        {
            foreach (BlockSpecification spec in _addedSpecifications)
            {
                Correct(spec);
            }
            Correct(_addedEntities);
        }

        /// <summary>
        /// A block's specification is looked up by ID, first in the target draft and then among the
        /// added clones; nested parameterized blocks are corrected too.
        /// </summary>
        void Correct(ICollection<Entity> entities)
        {
            foreach (Entity entity in entities)
            {
                Block block = entity as Block;
                if (block != null)
                {
                    block.Specification = DraftEdit.Draft.Blocks.Find(block.SpecificationID);
                    if (block.Specification == null)
                    {
                        block.Specification = _addedSpecifications.Find(spec => spec.ID == block.SpecificationID);
                    }
                    ParameterizedBlock pb = block as ParameterizedBlock;
                    if (pb != null) Correct(pb);
                }
            }
        }

        /// <summary>
        /// The X and Y minima are found independently, e.g. locations (5,1) and (2,4) give (2,1);
        /// with no entities the result stays (float.MaxValue, float.MaxValue).
        /// </summary>
        PointF GetUpperLeftPoint()
        {
            if (_addedEntities.Count == 1)
            {
                return _addedEntities[0].Location;
            }

            PointF p = new PointF(float.MaxValue, float.MaxValue);

            foreach (Entity entity in _addedEntities)
            {
                if (entity.Location.X < p.X) p.X = entity.Location.X;
                if (entity.Location.Y < p.Y) p.Y = entity.Location.Y;
            }

            return p;
        }
    }
}

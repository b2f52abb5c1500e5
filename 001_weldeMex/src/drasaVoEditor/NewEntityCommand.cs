/*
 * Base for commands that create one new drawing entity through a series of point inputs and then
 * place it on a layer. The target layer is taken from the editor's current layer when the command
 * is constructed, and again on each clone. The first input's point becomes the entity's location.
 * On commit the entity's gradient fill is fitted to it, and the entity is added to the layer,
 * selected and recorded as the last command. Undo and redo remove the entity from that same layer
 * and add it back.
 */
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;

namespace weldeMex.drasaVoEditor
{
    public abstract class NewEntityCommand : Command
    {
        #region Свойства

        public weldeMex.drasaVo.Entity Entity { get; set; }
        public weldeMex.drasaVo.Layer Layer { get; set; }

        #endregion

        #region Создание

        protected NewEntityCommand(DraftEdit draftEdit, int id)
            : base(draftEdit, id)
        {
            this.Layer = draftEdit.CurrentLayer;
        }

        #endregion

        #region Методы

        /// <summary>
        /// Always true, because a commit replaces the current selection with the new entity.
        /// </summary>
        public override bool IsChangingSelection { get { return true; } }

        public override Command Clone()
        {
            var clone = (NewEntityCommand)base.Clone();
            // Re-reads the current layer so that a repeated command draws on whatever layer is
            // active now, not on the layer the original was created on.
            clone.Layer = DraftEdit.CurrentLayer;

            return clone;
        }

        public override void Dispose()
        {
            // The null check lets disposal happen after Rollback has already disposed and cleared
            // the entity.
            if (Entity != null) Entity.Dispose();
        }


        public override void Next()
        {
            // Copies the first accepted point into the entity before advancing, so later steps and
            // previews measure from it.
            if (Inputs.CurrentIndex == 0)
                Entity.Location = ((weldeMex.drasaVo.PropertyPoint)Inputs[0].Property).Value;

            base.Next();
        }

        protected override void OnCommit()
        {
            // Fits a gradient background to the entity's final geometry before it is stored on the
            // layer.
            CheckGradient();

            Layer.Add(Entity);
            DraftEdit.Selection.Select(Entity);
            DraftEdit.LastCommand = this;
        }

        public override void Rollback()
        {
            Entity.Dispose();
            Entity = null;

            base.Rollback();
        }

        protected override void OnUndo() { Layer.Remove(Entity); }
        protected override void OnRedo() { Layer.Add(Entity); }

        public override void UndoStep()
        {
            if (Inputs.CurrentIndex > 0)
            {
                base.UndoStep();
                // Redraws so the preview matches the step just undone; undo never goes back past
                // the first input.
                UpdateView();
            }
        }
        public override void RedoStep()
        {
            if (Inputs.CanRedo)
            {
                base.RedoStep();
                UpdateView();
            }
        }

        public override void KeyDown(KeyEventArgs e, string text)
        {
            if (e.KeyCode == Keys.Return) UpdateView();
        }

        protected override bool IsEnoughInfo()
        {
            // True once the first point has been accepted, since the entity then has a location.
            return Inputs.CurrentIndex > 0;
        }

        protected override void DoDraw(Graphics graphics, System.Drawing.Drawing2D.Matrix matrix)
        {
            CheckGradient();
            Entity.Render(graphics, matrix);
        }

        private void CheckGradient()
        {
            // Gradient backgrounds take initial points from the entity, and path gradient
            // backgrounds take a centre point. At most one of the two is applied.
            var gb = Entity.Background as drasaVo.GradientBackground;
            if (gb != null)
            {
                gb.SetInitialPoints(Entity);
                return;
            }

            var pgb = Entity.Background as drasaVo.PathGradientBackground;
            if (pgb != null)
            {
                pgb.SetCenterPoint(Entity);
            }
        }

        #endregion
    }
}

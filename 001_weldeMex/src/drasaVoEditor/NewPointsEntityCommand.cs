/*
 * Builds an entity made of points one vertex at a time: every confirmed point input adds a vertex
 * and appends a further point input, so the input list grows as the user clicks. A Bezier stops
 * gaining inputs at four. While drawing, PreEntityDraw adds the cursor as a temporary last vertex
 * and PostEntityDraw removes it again. Escape finishes a non-Bezier entity with at least two
 * vertices and abandons it otherwise.
 */
using System.Windows.Forms;
using weldeMex.drasaVo;

namespace weldeMex.drasaVoEditor
{
    ///<summary>
    ///Команда создания объектов, состоящих из точек
    ///</summary>
    public class NewPointsEntityCommand : NewEntityCommand
    {
        public NewPointsEntityCommand(DraftEdit draftEdit)
            : base(draftEdit, 1)
        {
        }

        protected override void CreateInputs()
        {
            base.CreateInputs();
            Inputs.Add(new InputStep("Первая точка:", new PropertyPoint(), ""));
        }

        public override void KeyDown(KeyEventArgs e, string text)
        {
            if (e.KeyCode == Keys.Escape)
            {
                // A Bezier ignores Escape entirely: it is neither committed nor rolled back, and
                // the key is not passed on.
                if (!(Entity is Bezier))
                {
                    // Escape with fewer than two vertices drops the entity instead of committing
                    // it.
                    if (PointsEntity.Count > 1)
                    {
                        Commit();
                        e.Handled = true;
                    }
                    else
                        Rollback();
                }
            }
            else
                base.KeyDown(e, text);
        }

        public override void Next()
        {
            int i = Inputs.CurrentIndex;
            // The input at index 0 adds no vertex here. From index 1 on, each confirmed point
            // becomes a vertex, and any ortho correction is stored back into the input.
            if (i > 0)
            {
                System.Drawing.PointF point = ((PropertyPoint)Inputs[i].Property).Value;
                if (Editor.Ortho)
                {
                    point = CorrectOrthoPoint(point);
                    ((PropertyPoint)Inputs[i].Property).Value = point;
                }
                PointsEntity.AddVertex(point);
                // A new point after an undo discards the inputs that could have been redone, which
                // keeps the inputs in step with the vertices.
                if (Inputs.CanRedo)
                {
                    i++;
                    Inputs.RemoveRange(i, Inputs.Count - i);
                }
            }
            if (i >= 0)
            {
                // A Bezier gets no more inputs once the list holds 4: at Count 3 one is added,
                // making 4, and none after that.
                if (!(Entity is Bezier) || Inputs.Count < 4)
                {
                    InputStep input = new InputStep("Следующая точка:", 
                        new PropertyPoint(), "");
                    input.CanBeOrtho = true;
                    Inputs.Add(input);
                }
            }
            base.Next();
        }

        public override void UndoStep()
        {
            if (Inputs.CurrentIndex > 0)
            {
                base.UndoStep();
                // After stepping back to index 0 no vertex is removed, matching Next, which adds
                // none for that input.
                if (Inputs.CurrentIndex > 0)
                    PointsEntity.RemoveLastVertex();
                UpdateView();
            }
        }

        public override void RedoStep()
        {
            if (Inputs.CanRedo)
            {
                if (Inputs.CurrentIndex > 0)
                {
                    // The stored point of the input being redone is added again before the base
                    // moves the index forward.
                    PointsEntity.AddVertex(((PropertyPoint)this.Inputs[this.Inputs.CurrentIndex].Property).Value);
                    UpdateView();
                }
                base.RedoStep();
            }
        }

        protected override void PreEntityDraw(System.Drawing.Graphics graphics)
        {
            System.Drawing.PointF pointF = this.Editor.MouseInput.DraftCursorPoint;
            if (this.Editor.Ortho)
                pointF = CorrectOrthoPoint(pointF);
            // Must stay paired with PostEntityDraw's removal, or the cursor point would remain in
            // the entity.
            this.PointsEntity.AddVertex(pointF);
        }

        protected override void PostEntityDraw(System.Drawing.Graphics graphics)
        {
            this.PointsEntity.RemoveLastVertex();
        }

        private PointsEntity PointsEntity
        {
            get { return (PointsEntity)Entity; }
        }
    }
}

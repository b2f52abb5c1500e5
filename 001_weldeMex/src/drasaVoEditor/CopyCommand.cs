/*
 * Copies the command's entities by the offset between two picked points. On commit, each entity is
 * cloned, the clone is moved and added to _layer, and the clones are recorded in _addedEntities
 * before the base commit. While the second point is pending, DoDraw draws a guide line from the
 * first point to the cursor and renders the originals shifted to the cursor.
 */
using System.Drawing;
using weldeMex.drasaVo;

namespace weldeMex.drasaVoEditor
{
    ///<summary>
    /// Команда копирования
    ///</summary>
    public class CopyCommand : AddEntitiesCommand
    {
        public override bool NeedRefreshMarks
        {
            get { return false; }
        }

        public CopyCommand(DraftEdit draftEdit)
            : base(draftEdit, 23)
        {
        }

        protected override void CreateInputs()
        {
            base.CreateInputs();

            Inputs.Add(new InputStep("Копировать. Первая точка:", new PropertyPoint(), ""));
            InputStep input = new InputStep("Копировать. Вторая точка:", new PropertyPoint(), "");
            // Only the second point may be snapped in ortho mode, since it is measured from the
            // first.
            input.CanBeOrtho = true;
            Inputs.Add(input);
        }

        protected override void OnCommit()
        {
            PointF point1 = ((PropertyPoint)Inputs[0].Property).Value;
            PointF point2 = ((PropertyPoint)Inputs[1].Property).Value;
            // The same ortho correction as the preview, so the copy lands where it was drawn.
            if (Editor.Ortho)
                point2 = CorrectOrthoPoint(point2);

            // Example: first point (10, 10) and second point (15, 30) give an offset of (5, 20).
            SizeF diff = new SizeF(point2.X - point1.X, point2.Y - point1.Y);
            _addedEntities = new Entity[Entities.Length];
            for (int i = 0; i < Entities.Length; i++)
            {
                Entity entity = Entities[i].Clone();
                entity.Move(diff.Width, diff.Height);

                _addedEntities[i] = entity;
                _layer.Add(entity);
            }

            base.OnCommit();
        }

        protected override void DoDraw(System.Drawing.Graphics graphics, System.Drawing.Drawing2D.Matrix matrix)
        {
            PointF start = ((PropertyPoint)Inputs[0].Property).Value;
            PointF end = Editor.MouseInput.DraftCursorPoint;
            if (Editor.Ortho)
                end = CorrectOrthoPoint(end);

            float dx = end.X - start.X;
            float dy = end.Y - start.Y;
            start = DraftEdit.PointToView(start);
            end = DraftEdit.PointToView(end);
            graphics.DrawLine(Editor.HelpersPen, start.X, start.Y, end.X, end.Y);

            // The originals are moved by the offset, drawn, then moved back by the same amount, so
            // no copies are made per frame and the entities end where they began.
            foreach (Entity entity in Entities)
            {
                entity.Move(dx, dy);
                entity.Render(graphics, matrix);
                entity.Move(-dx, -dy);
            }
        }
    }
}

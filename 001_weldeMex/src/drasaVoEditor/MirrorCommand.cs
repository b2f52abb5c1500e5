/*
 * Adds mirrored copies of the selected entities across an axis given by two picked points and
 * leaves the originals in place. Until the second point is fixed, the preview reflects across the
 * line to the cursor.
 */
using weldeMex.drasaVo;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace weldeMex.drasaVoEditor
{
    public class MirrorCommand : AddEntitiesCommand
    {
        public MirrorCommand(DraftEdit draftEdit)
            : base(draftEdit, Command.ID_MIRROR)
        {
        }

        protected override void CreateInputs()
        {
            base.CreateInputs();
            Inputs.Add(new InputStep("Зеркало. Первая точка оси:", new PropertyPoint(), ""));
            InputStep inputStep = new InputStep("Зеркало. Вторая точка оси:", new PropertyPoint(), "");
            inputStep.CanBeOrtho = true;
            Inputs.Add(inputStep);
        }

        protected override void OnCommit()
        {
            PointF axisP1 = ((PropertyPoint)Inputs[0].Property).Value;
            PointF axisP2 = ((PropertyPoint)Inputs[1].Property).Value;
            if (Editor.Ortho)
            {
                // Ortho correction is applied here just as in DoDraw, so the committed copies
                // match the last preview.
                axisP2 = CorrectOrthoPoint(axisP2);
            }
            List<Entity> ent = new List<Entity>();
            foreach (Entity entity in Entities)
            {
                Entity newEntity = entity.Clone();
                newEntity.Mirror(axisP1, axisP2, false);
                ent.Add(newEntity);
                _layer.Add(newEntity);
            }
            // _addedEntities holds the copies in the order of Entities and is set before
            // base.OnCommit runs.
            _addedEntities = ent.ToArray();
            base.OnCommit();
        }

        protected override void DoDraw(Graphics graphics, Matrix matrix)
        {
            PointF axisP1 = ((PropertyPoint)Inputs[0].Property).Value;
            PointF axisP2 = Editor.MouseInput.DraftCursorPoint;
            if (Editor.Ortho)
            {
                axisP2 = CorrectOrthoPoint(axisP2);
            }
            // A zero-length axis gives no line to mirror across, so nothing is drawn while the
            // cursor sits on the first point.
            if (axisP1 != axisP2)
            {
                foreach (Entity entity in Entities)
                {
                    // The preview reflects each original in place, renders it and reflects it
                    // back, relying on a second reflection across the same axis to restore it, so
                    // no copies are made per frame.
                    entity.Mirror(axisP1, axisP2, false);
                    entity.Render(graphics, matrix);
                    entity.Mirror(axisP1, axisP2, false);
                }
                axisP1 = DraftEdit.PointToView(axisP1);
                axisP2 = DraftEdit.PointToView(axisP2);
                graphics.DrawLine(Editor.HelpersPen, axisP1.X, axisP1.Y, axisP2.X, axisP2.Y);
            }
        }
    }
}

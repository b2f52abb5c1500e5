/*
 * Command that creates a circle in two input steps: centre, then a point on the circle. Next sets
 * the radius from the entered point, and the preview sets it from the cursor and draws crosshair
 * helper lines through the centre.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using weldeMex.drasaVo;

namespace weldeMex.drasaVoEditor
{
    public class NewCircleCommand : NewEntityCommand
    {
        public NewCircleCommand(DraftEdit draftEdit)
            : base(draftEdit, Command.ID_NEW_CIRCLE)
        {

        }
        protected override void CreateInputs()
        {
            base.CreateInputs();
            Inputs.Add(new InputStep("Центр:", new PropertyPoint(), ""));
            Inputs.Add(new InputStep("Точка окружности:", new PropertyPoint(), ""));
        }
        public override void Next()
        {
            int index = Inputs.CurrentIndex;
            // Leaving the point-on-circle step turns the entered point's distance from
            // Circle.Location into the radius.
            if (index == 1)
            {
                Circle.Radius = Geometry.CalcRadius(Circle.Location, ((PropertyPoint)Inputs[1].Property).Value);
            }
            base.Next();
        }
        protected override void PreEntityDraw(Graphics graphics)
        {
            if (Inputs.CurrentIndex > 0)
            {
                // Before that step is finished the radius follows the cursor.
                Circle.Radius = Geometry.CalcRadius(Entity.Location, Editor.MouseInput.DraftCursorPoint);
                // The crosshair reaches 5% past the circle on each side, in view units; radius 10
                // at scale 2 gives 21 on each side of the centre.
                float delta = Circle.Radius * 1.05f * DraftEdit.Scale;
                PointF ePt = DraftEdit.PointToView(Circle.Location);
                graphics.DrawLine(Editor.HelpersPen,
                    ePt.X, ePt.Y - delta,
                    ePt.X, ePt.Y + delta);
                graphics.DrawLine(Editor.HelpersPen,
                    ePt.X - delta, ePt.Y,
                    ePt.X + delta, ePt.Y);
            }
        }
        /// <summary>
        /// Casts the base entity, which this command expects to be a Circle.
        /// </summary>
        private Circle Circle { get { return (Circle)Entity; } }
    }
}

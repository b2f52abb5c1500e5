/*
 * Builds a rectangle from two corner points that the user enters in turn. Once the first corner is
 * set, the preview follows the cursor as the second corner. Each frame, the size is computed from
 * the first corner, the helpers are drawn, and the location is then restored to that corner.
 * Dragging up or left is handled by moving the location and keeping the size positive. Subclasses
 * can reuse this flow with their own command id and helper drawing.
 */
using System;
using System.Drawing;

namespace weldeMex.drasaVoEditor
{
    public class NewRectangleCommand : NewEntityCommand
    {
        #region Создание

        public NewRectangleCommand(DraftEdit draftEdit)
            : base(draftEdit, 3)
        {
        }

        protected NewRectangleCommand(DraftEdit draftEdit, int id)
            : base(draftEdit, id)
        {
        }

        #endregion

        #region Методы

        protected override void CreateInputs()
        {
            base.CreateInputs();

            Inputs.Add(new InputStep("Первый угол:", new weldeMex.drasaVo.PropertyPoint(), ""));
            Inputs.Add(new InputStep("Второй угол:", new weldeMex.drasaVo.PropertyPoint(), ""));
        }

        public override void Next()
        {
            if (Inputs.CurrentIndex == 1)
            {
                var point2 = ((weldeMex.drasaVo.PropertyPoint)Inputs[1].Property).Value;
                // Fixes the final size from the accepted second corner before the base class
                // advances.
                SetSize(point2.X, point2.Y);
            }

            base.Next();
        }

        protected override void PreEntityDraw(Graphics graphics)
        {
            if (Inputs.CurrentIndex == 1)
            {
                // While the second corner is pending, the cursor stands in for it, so the preview
                // tracks the mouse.
                var point2 = Editor.MouseInput.DraftCursorPoint;
                SetSize(point2.X, point2.Y);
            }

            if (Inputs.CurrentIndex > 0)
            {
                var rectangle = DraftEdit.RectangleToView(Entity.Location, ((weldeMex.drasaVo.ISize)Entity).Size);
                DrawHelpers(graphics, rectangle);
            }
        }

        protected override void PostEntityDraw(Graphics graphics)
        {
            if (Inputs.CurrentIndex == 1)
                Entity.Location = ((weldeMex.drasaVo.PropertyPoint)Inputs[0].Property).Value;
        }

        /// <summary>
        /// Normalises the rectangle so its width and height are never negative. Example: location
        /// (10,10) and second point (4,15) give dx=-6 and dy=5. The location becomes (4,10) and the
        /// size becomes (6,5).
        /// </summary>
        protected void SetSize(float x2, float y2)
        {
            var dx = x2 - Entity.Location.X;
            var dy = y2 - Entity.Location.Y;
            var point = Entity.Location;

            if (dx < 0) point.X += dx;
            if (dy < 0) point.Y += dy;

            Entity.Location = point;
            ((weldeMex.drasaVo.ISize)Entity).Size = new SizeF(Math.Abs(dx), Math.Abs(dy));
        }

        protected virtual void DrawHelpers(Graphics graphics, RectangleF rectangle)
        {
            DrawRectangle(graphics, rectangle);
            DrawAxes(graphics, rectangle);
        }

        protected void DrawRectangle(Graphics graphics, RectangleF rectangle)
        {
            graphics.DrawRectangle(Editor.HelpersPen, rectangle.X, rectangle.Y, rectangle.Width, rectangle.Height);
        }

        protected void DrawAxes(Graphics graphics, RectangleF rectangle)
        {
            // Each axis passes through the centre and overshoots the rectangle by 2.5% of its
            // extent on both ends. For a height of 100, the vertical line runs from Y-2.5 to
            // Y+102.5.
            var center = new PointF(rectangle.X + rectangle.Width / 2f, rectangle.Y + rectangle.Height / 2f);
            graphics.DrawLine(Editor.HelpersPen, center.X, rectangle.Y - rectangle.Height * 0.025f, center.X, rectangle.Y + rectangle.Height * 1.025f);
            graphics.DrawLine(Editor.HelpersPen, rectangle.X - rectangle.Width * 0.025f, center.Y, rectangle.X + rectangle.Width * 1.025f, center.Y);
        }

        #endregion
    }
}

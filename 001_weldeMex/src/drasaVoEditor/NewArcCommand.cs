/*
 * Drafts an arc in four input steps: the two inherited rectangle steps give the ellipse's bounding
 * box, then come a start angle and a central angle. Moving the mouse fills the command line with
 * the angle under the cursor, Next copies the accepted value into the Arc, and UndoStep and
 * RedoStep bring the Arc back in line with the input index. The _dontChange flag, set by undo and
 * redo, keeps the start angle from following the cursor.
 */
using weldeMex.drasaVo;
using System.Drawing;
using System.Windows.Forms;

namespace weldeMex.drasaVoEditor
{
    public class NewArcCommand : NewRectangleCommand
    {
        private Arc Arc
        {
            get { return (Arc)Entity; }
        }

        private bool _dontChange;

        public NewArcCommand(DraftEdit draftEdit)
            : base(draftEdit, Command.ID_NEW_ARC)
        {
        }

        protected override void CreateInputs()
        {
            base.CreateInputs();
            Inputs.Add(new InputStep("Начальный угол:", new PropertySingle(), "0"));
            Inputs.Add(new InputStep("Центральный угол:", new PropertySingle(), "0"));
        }

        public override void MouseMove(PointF point, MouseEventArgs e)
        {
            switch (Inputs.CurrentIndex)
            {
                case 2: //начальный угол
                    if (!_dontChange)
                    {
                        // The cursor's angle is measured on the ellipse inscribed in the arc's box
                        // and sent as text in the editor's number format, so it goes through the
                        // same parsing as a typed value.
                        float angle = Geometry.CalcEllipseAngle(point, Arc.Location.X, Arc.Location.Y, Arc.Width, Arc.Height, 0);
                        Editor.SetCommandArgument(angle.ToString(Editor.NumberFormat)); 
                        _dontChange = false;
                    }
                    break;

                case 3: //цетральный угол
                    // The central angle is measured from the cursor relative to StartAngle, which
                    // Next stored on leaving step 2.
                    float centAngle = CalcCentralAngle(point);
                    Editor.SetCommandArgument(centAngle.ToString(Editor.NumberFormat));
                    break;
            }
        }

        public override void Next()
        {
            switch (Inputs.CurrentIndex)
            {
                case 2: //начальный угол
                    // The Arc is updated from this step's property before base.Next moves the
                    // index on.
                    Arc.StartAngle = ((PropertySingle)Inputs[2].Property).Value;
                    break;

                case 3: //цетральный угол
                    Arc.CentralAngle = ((PropertySingle)Inputs[3].Property).Value;
                    break;
            }
            base.Next();
        }

        public override void UndoStep()
        {
            switch (Inputs.CurrentIndex)
            {
                case 2: //начальный угол
                    // Undoing at step 2 moves the Arc back to the first picked point; at step 3
                    // the central angle returns to 0.
                    Arc.Location = ((PropertyPoint)Inputs[0].Property).Value;
                    break;

                case 3: //цетральный угол
                    Arc.CentralAngle = 0;
                    break;
            }
            //предотвратить изменение Entity при перемещении курсора
            _dontChange = Inputs.CurrentIndex == 3;
            // The flag is read from the index before base.UndoStep changes it, so it is true only
            // when undoing from step 3.
            base.UndoStep();
        }

        public override void RedoStep()
        {
            switch (Inputs.CurrentIndex)
            {
                case 0: //угол и "X" прямоугольника
                    Arc.Location = ((PropertyPoint)Inputs.Current).Value;
                    break;

                case 1: //"Y" угла прямоугольника
                    PointF point = ((PropertyPoint)Inputs.Current).Value;
                    SetSize(point.X, point.Y);
                    break;

                case 2: //начальный угол
                    Arc.StartAngle = ((PropertySingle)Inputs.Current).Value;
                    break;
            }
            // Here the flag is set only when redoing from step 1, again read before base.RedoStep
            // runs.
            _dontChange = Inputs.CurrentIndex == 1;
            base.RedoStep();
        }

        protected override void PreEntityDraw(Graphics graphics)
        {
            if (Inputs.CurrentIndex > 0)
            {
                base.PreEntityDraw(graphics);
                DrawEllipse(graphics);
                PointF point = Editor.MouseInput.DraftCursorPoint;
                DrawLineFromCenterToPoint(graphics, point);
                if (Inputs.CurrentIndex == 3)
                {
                    // At step 3 every draw recomputes CentralAngle from the cursor, so the Arc
                    // tracks the mouse while the angle is being picked.
                    Arc.CentralAngle = CalcCentralAngle(point);
                }
            }
        }

        private void DrawEllipse(Graphics graphics)
        {
            RectangleF bounds = DraftEdit.RectangleToView(Arc.Location, Arc.Size);
            graphics.DrawEllipse(Editor.HelpersPen, bounds.X, bounds.Y, bounds.Width, bounds.Height);
        }

        private void DrawLineFromCenterToPoint(Graphics graphics, PointF point)
        {
            PointF center = Geometry.CalcRectangleCenter(Arc.Location, Arc.Size);
            PointF centerView = DraftEdit.PointToView(center);
            graphics.DrawLine(Editor.HelpersPen, centerView, DraftEdit.PointToView(point));
        }

        private float CalcCentralAngle(PointF point)
        {
            float currentAngle = Geometry.CalcEllipseAngle(point, Arc.Location.X, Arc.Location.Y, Arc.Width, Arc.Height, 0);
            // The current CentralAngle goes in along with StartAngle and the cursor angle, so the
            // result can depend on the previous value.
            return Geometry.CalcCentralAngle(Arc.StartAngle, currentAngle, Arc.CentralAngle);
        }
    }
}

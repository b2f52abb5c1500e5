/*
 * Turns mouse events on the drawing control into editor actions: tracking the cursor in view and
 * draft coordinates, forwarding events to the active command, selecting by click or rectangle,
 * dragging a handle of the single selected entity, zooming with the wheel, and running Lua
 * handlers for click and double-click. Two shared fields carry state between events.
 * _mouseDownPoint.X is -1 unless a left press without a command started a selection, and MouseUp
 * completes that selection. _draggedPoint is the handle's starting point, which MouseMove and
 * MouseUp use for orthogonal snapping. Clicks reach Lua only after the double-click interval, so a
 * double click can cancel the pending single click.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using weldeMex.drasaVo;

namespace weldeMex.drasaVoEditor
{
    public class MouseInput
    {
        public PointF DraftCursorPoint { get; private set; }
        public Point ViewCursorPoint { get; private set; }

        public Point MouseDownPoint
        {
            get
            {
                return _mouseDownPoint;
            }
        }

        public bool IsSelecting
        {
            get
            {
                // -1 in X is the "no selection in progress" marker, set by the field's initial
                // value, MouseDown and MouseUp.
                return MouseDownPoint.X != -1;
            }
        }

        public MouseInput(Editor editor, TextBox commandBox, ToolStripStatusLabel statusLabel)
        {
            _editor = editor;
            _commandBox = commandBox;
            _statusLabel = statusLabel;
        }

        public void MouseDown(object sender, MouseEventArgs e)
        {
            ViewCursorPoint = e.Location;
            DraftCursorPoint = DraftEdit.PointToDraft(e.X, e.Y);
            _mouseDownPoint.Y = e.Y;
            // Cleared on every press, and set again only for a left press with no command that
            // hits no drag handle.
            _mouseDownPoint.X = -1;
            if (CurrentCommand == null)
            {
                switch (e.Button)
                {
                    case MouseButtons.Left:
                        {
                            if (!IsDragNecessary(e.X, e.Y))
                            {
                                _mouseDownPoint.X = e.X;
                            }
                            break;
                        }
                    case MouseButtons.Right:
                        {
                            // A right click with no active command repeats the last command; focus
                            // moves to the command box only if that actually started one.
                            DraftEdit.RunLastCommand();
                            if (CurrentCommand != null)
                            {
                                _commandBox.Focus();
                            }
                            break;
                        }
                }
            }
            else
            {
                // The command sees the press first and may finish itself, so CurrentCommand is
                // checked again before it is used.
                CurrentCommand.MouseDown(DraftCursorPoint, e);
                if (CurrentCommand != null)
                {
                    switch (e.Button)
                    {
                        case MouseButtons.Left:
                            {
                                // In point mode a left click submits the cursor point and advances
                                // if CheckPointInput accepts it. In any other mode the click acts
                                // as Enter in the command box, and a right click acts as Escape.
                                if (CurrentCommand.Inputs.Mode == InputMode.point)
                                {
                                    if (CurrentCommand.Inputs.CheckPointInput(DraftEdit, DraftCursorPoint))
                                    {
                                        CurrentCommand.Next();
                                    }
                                    break;
                                }
                                _editor.KeyboardInput.KeyDown(_commandBox, new KeyEventArgs(Keys.Enter));
                                break;
                            }
                        case MouseButtons.Right:
                            {
                                _editor.KeyboardInput.KeyDown(_commandBox, new KeyEventArgs(Keys.Escape));
                                break;
                            }
                    }
                }
            }
            if (CurrentCommand != null)
            {
                _commandBox.Focus();
            }
        }

        /// <summary>
        /// Snaps the point onto the horizontal or vertical line through the drag start, whichever
        /// axis has the larger movement. For example, start (0,0) and cursor (5,2) give (5,0). A
        /// tie such as (3,3) takes the vertical branch and gives (0,3).
        /// </summary>
        private PointF CorrectOrthoPoint(PointF point)
        {
            PointF p = _draggedPoint;
            if (Math.Abs(point.X - p.X) > Math.Abs(point.Y - p.Y))
            {
                point.Y = p.Y;
            }
            else
            {
                point.X = p.X;
            }
            return point;
        }

        public void MouseMove(object sender, MouseEventArgs e)
        {
            ViewCursorPoint = e.Location;
            DraftCursorPoint = DraftEdit.PointToDraft(e.X, e.Y);

            if (_editor.Ortho)
            {
                // Snapping applies only while a handle is being dragged.
                if (DraggedEntity.Entity != null)
                {
                    DraftCursorPoint = CorrectOrthoPoint(DraftCursorPoint);
                }
            }
            if (DraftEdit.Control.Cursor == Cursors.Default)
            {
                DraftEdit.SetCursor();
            }
            DraftEdit.Control.Invalidate();
            // The status label shows the snapped coordinates when snapping applied.
            _statusLabel.Text = Helper.FormatPoint(DraftCursorPoint);

            if (CurrentCommand == null)
            {
                // With no command, each move gives the drawing control focus if it lacks it.
                if (!DraftEdit.Control.Focused)
                {
                    DraftEdit.Control.Focus();
                }
            }
            else
            {
                CurrentCommand.MouseMove(DraftCursorPoint, e);
                if (CurrentCommand != null)
                {
                    if (CurrentCommand.Inputs.Mode == InputMode.point)
                    {
                        // When EditPointWithKeyboard is set, this move leaves the argument text
                        // alone and clears the flag, so later moves update it again. The argument
                        // is written as "X; Y" using Editor.NumberFormat, and it is snapped by the
                        // command's own CorrectOrthoPoint only when the current step allows it.
                        if (!_editor.KeyboardInput.EditPointWithKeyboard)
                        {
                            var point = DraftCursorPoint;
                            if (_editor.Ortho)
                            {
                                if (CurrentCommand.Inputs.CurrentStep.CanBeOrtho)
                                {
                                    point = CurrentCommand.CorrectOrthoPoint(point);
                                }
                            }
                            _editor.SetCommandArgument(
                                string.Format(Editor.NumberFormat, "{0}; {1}", point.X, point.Y));
                            _commandBox.Focus();
                        }
                        else
                        {
                            _editor.KeyboardInput.EditPointWithKeyboard = false;
                        }
                    }
                    else
                    {
                        _editor.KeyboardInput.EditPointWithKeyboard = false;
                    }
                }
            }
        }

        public void MouseUp(object sender, MouseEventArgs e)
        {
            ViewCursorPoint = e.Location;
            DraftCursorPoint = DraftEdit.PointToDraft(e.X, e.Y);

            if (DraggedEntity.Entity != null)
            {
                if (_editor.Ortho)
                {
                    DraftCursorPoint = CorrectOrthoPoint(DraftCursorPoint);
                }
                // Ends a drag; the modifier keys held at release are passed on to Modify.
                _editor.DraggedEntity.Modify(Control.ModifierKeys);
            }
            else if (CurrentCommand == null)
            {
                if ((e.Button == MouseButtons.Left) && IsSelecting)
                {
                    Rectangle r = Geometry.NormalizeRectangle(
                        _mouseDownPoint.X, _mouseDownPoint.Y,
                        ViewCursorPoint.X, ViewCursorPoint.Y);
                    // A rectangle with zero width or height counts as a plain click. A hit adds
                    // that entity to the selection; a miss, including any exception from EntityAt,
                    // clears the selection.
                    if ((r.Width == 0) || (r.Height == 0))
                    {
                        Entity entity = null;
                        try
                        {
                            entity = DraftEdit.EntityAt(e.Location);
                        }
                        catch
                        {
                        }
                        if (entity != null)
                        {
                            DraftEdit.Selection.AddToSelected(entity);
                        }
                        else
                        {
                            DraftEdit.Selection.Clear();
                        }
                    }
                    else
                    {
                        DraftEdit.Selection.SelectRectangle(
                            _mouseDownPoint.X, _mouseDownPoint.Y,
                            ViewCursorPoint.X, ViewCursorPoint.Y);
                    }
                    // Ends the selection gesture so IsSelecting becomes false.
                    _mouseDownPoint.X = -1;
                }
            }
            else
            {
                CurrentCommand.MouseUp(DraftCursorPoint, e);
                if (CurrentCommand != null)
                {
                    _commandBox.Focus();
                }
            }
        }

        /// <summary>
        /// Static, so one timer and one stored click position are shared by all MouseInput
        /// instances.
        /// </summary>
        private static Timer timer2;
        private static int _x;
        private static int _y;
        private static int _button;

        public void MouseClick(object sender, MouseEventArgs e)
        {
            //-- выполняем Lua-код
            if (_editor._events != null) //-- если есть обработчик события
            {
                if (_editor._events.OnMouseClick != null) //-- если есть EventMouseClick
                {
                    if (_editor._events.OnMouseClick.Enabled == true)
                    {
                        _x = e.X;
                        _y = e.Y;
                        _button = (int)e.Button;

                        if (timer2 == null)
                        {
                            // The interval equals the system double-click time, so the click
                            // handler runs only if no double click follows in that window.
                            timer2 = new Timer { Enabled = false, Interval = SystemInformation.DoubleClickTime };
                            timer2.Tick += (_sender, ee) =>
                            {
                                timer2.Stop();
                                PointF p = _editor.DraftEdit.PointToDraft(_x, _y);
                                // Prefixes the Lua code with assignments of X, Y and Button.
                                // Button is the MouseButtons value as an integer, for example
                                // 1048576 for Left.
                                string str = "X = " + p.X.ToString(Editor.NumberFormat) + "; Y = "
                                    + p.Y.ToString(Editor.NumberFormat) + "; Button = " + _button + "; ";
                                _editor.RunLua(str + _editor._events.OnMouseClick.LuaCode.Code);
                            };
                        }
                        timer2.Start();
                    }
                }
            }
        }

        public void MouseDoubleClick(object sender, MouseEventArgs e) //-- двойной клик мыши
        {
            // Cancels the pending single-click handler so a double click runs only the
            // double-click code.
            if (timer2 != null) timer2.Stop();
            //-- выполняем Lua-код
            if (_editor._events != null) //-- если есть обработчик события
            {
                if (_editor._events.OnMouseDblClick != null) //-- если есть EventMouseDblClick
                {
                    if (_editor._events.OnMouseDblClick.Enabled == true)
                    {
                        PointF p = _editor.DraftEdit.PointToDraft(e.X, e.Y);
                        string str = "X = " + p.X.ToString(Editor.NumberFormat) + "; Y = "
                            + p.Y.ToString(Editor.NumberFormat) + "; Button = " + (int)e.Button + "; ";
                        _editor.RunLua(str + _editor._events.OnMouseDblClick.LuaCode.Code);
                    }
                }
            }
        }

        public void MouseWheel(object sender, MouseEventArgs e)
        {
            // Each notch scales by 10/11 or by its inverse 1.1. A positive delta zooms in, and
            // zero or negative zooms out; for example, scale 1.0 becomes 1.1, and one notch back
            // returns it to 1.0.
            const float wheelStep = 10.0f / 11.0f;
            float newScale;
            if (e.Delta > 0)
            {
                newScale = (1 / wheelStep) * DraftEdit.Scale;
            }
            else
            {
                newScale = wheelStep * DraftEdit.Scale;
            }
            DraftEdit.ScaleAtPoint(e.Location, newScale);
            DraftEdit.Control.Invalidate();
            _editor.SetScaleText();
            _editor.SetPositionText();
        }

        /// <summary>
        /// Checks the handles of the single selected entity in a fixed order, and the first one
        /// under the cursor wins. The order is gradient Point1 and Point2 (index 0 and 1, with
        /// GradientIsDragged set), then the path-gradient center, then key points, then the entity
        /// location (index 0). Key point i is stored as index i+1 to keep 0 for the location. For
        /// example, keyPoints[2] gives index 3. Key points are scanned from last to first, so when
        /// handles overlap the later one is chosen.
        /// </summary>
        private bool IsDragNecessary(int x, int y)
        {
            // Resets the drag start to the initial marker before any handle is found.
            _draggedPoint.X = -10;

            if (DraftEdit.Selection.Count != 1)
            {
                return false;
            }
            Entity entity = DraftEdit.Selection[0];

            DraggedEntity.GradientIsDragged = false;
            GradientBackground gradient = entity.Background as GradientBackground;
            if (gradient != null)
            {
                DraggedEntity.DraggedPointIndex = -1;
                if (Helper.IsOverPoint(DraftEdit.PointToView(gradient.Point1), x, y))
                {
                    DraggedEntity.DraggedPointIndex = 0;
                    _draggedPoint = gradient.Point1;
                }
                else if (Helper.IsOverPoint(DraftEdit.PointToView(gradient.Point2), x, y))
                {
                    DraggedEntity.DraggedPointIndex = 1;
                    _draggedPoint = gradient.Point2;
                }
                if (DraggedEntity.DraggedPointIndex != -1)
                {
                    DraggedEntity.Entity = entity;
                    DraggedEntity.GradientIsDragged = true;
                    return true;
                }
            }
            PathGradientBackground pathGradient = entity.Background as PathGradientBackground;
            if ((pathGradient != null) && Helper.IsOverPoint(DraftEdit.PointToView(pathGradient.Center), x, y))
            {
                DraggedEntity.Entity = entity;
                DraggedEntity.GradientIsDragged = true;
                _draggedPoint = pathGradient.Center;
                return true;
            }

            PointF[] keyPoints = Helper.GetKeyPoints(entity);
            if (keyPoints != null)
            {
                for (int i = keyPoints.Length - 1; i >= 0; i--)
                {
                    if (Helper.IsOverPoint(DraftEdit.PointToView(keyPoints[i]), x, y))
                    {
                        DraggedEntity.Entity = entity;
                        DraggedEntity.DraggedPointIndex = i + 1;
                        _draggedPoint = keyPoints[i];
                        return true;
                    }
                }
            }
            if (Helper.IsOverPoint(DraftEdit.PointToView(entity.Location), x, y))
            {
                DraggedEntity.Entity = entity;
                DraggedEntity.DraggedPointIndex = 0;
                _draggedPoint = entity.Location;
                return true;
            }
            return false;
        }

        private DraftEdit DraftEdit
        {
            get
            {
                return _editor.DraftEdit;
            }
        }

        private Command CurrentCommand
        {
            get
            {
                return _editor.CurrentCommand;
            }
        }

        private PointF DraggedPoint
        {
            get
            {
                return _draggedPoint;
            }
        }

        private readonly Editor _editor;
        private readonly TextBox _commandBox;
        private readonly ToolStripStatusLabel _statusLabel;
        /// <summary>
        /// (-1, 0) means no selection rectangle in progress.
        /// </summary>
        private Point _mouseDownPoint = new Point(-1, 0);
        private PointF _draggedPoint = new PointF(-10, 0);
    }
}

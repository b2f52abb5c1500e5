/*
 * Command that copies the chosen entities into a grid of columns and rows, with spacing taken from
 * two points. Four input steps collect the column count, row count, first point and second point
 * in that order, and GetParams reads the first three by position. The preview follows the cursor
 * for the second point, while commit uses the entered point and adds the copies to the layer.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using weldeMex.drasaVo;

namespace weldeMex.drasaVoEditor
{
    public class ArrayCommand : AddEntitiesCommand
    {
        private int columns;
        private int rows;
        private PointF point1;
        /// <summary>
        /// Spacing between copies; recomputed before each use.
        /// </summary>
        private SizeF size;

        public ArrayCommand(DraftEdit draftEdit)
            : base(draftEdit, Command.ID_ARRAY)
        {

        }
        protected override void CreateInputs()
        {
            base.CreateInputs();
            // Both counts have a minimum of 1.
            Inputs.Add(new InputStep("Массив. Количество столбцов:", new PropertyInt32() { Min = 1, Value = 1 }, ""));
            Inputs.Add(new InputStep("Массив. Количество рядов:", new PropertyInt32() { Min = 1, Value = 1 }, ""));
            Inputs.Add(new InputStep("Массив. Первая точка:", new PropertyPoint(), ""));
            Inputs.Add(new InputStep("Массив. Вторая точка:", new PropertyPoint(), ""));
        }

        protected override void OnCommit()
        {
            // The copies are offset by the vector from the first point to the second.
            GetParams();
            PointF point2 = ((PropertyPoint)Inputs[3].Property).Value;
            size = new SizeF(point2.X - point1.X, point2.Y - point1.Y);
            List<Entity> entities = new List<Entity>();
            for (int i = 0; i < columns; i++)
            {
                for (int j = 0; j < rows; j++)
                {
                    // The cell at column 0, row 0 is skipped because the original entities already
                    // occupy it; 3 columns and 2 rows give 5 copies of each entity.
                    if (i != 0 || j != 0)
                    {
                        Entity row;
                        foreach (Entity entity in Entities)
                        {
                            row = entity.Clone();
                            // This uses the offset from the first point to the entered second point.
                            row.Move(size.Width * i, size.Height * j);
                            _layer.Add(row);
                            entities.Add(row);
                        }
                    }
                }
            }
            // The clones are recorded before base.OnCommit so the base command knows which
            // entities were added.
            _addedEntities = entities.ToArray();
            base.OnCommit();
        }
        /// <summary>
        /// The preview is drawn once the first point (input 2) is entered. It takes the second point
        /// from the cursor; the commit takes it from input 3.
        /// </summary>
        protected override bool IsEnoughInfo()
        {
            return Inputs.CurrentIndex > 2;
        }
        protected override void DoDraw(Graphics graphics, Matrix matrix)
        {
            // Uses the cursor as the second point, so the preview grid follows the mouse.
            GetParams();
            PointF p = Editor.MouseInput.DraftCursorPoint;
            size.Width = p.X - point1.X;
            size.Height = p.Y - point1.Y;
            float y = 0;
            // Unlike OnCommit, the preview also draws cell 0,0, showing the originals in place.
            for (int i = 0; i < rows; i++)
            {
                DrawRow(graphics, matrix, size.Width, y, columns);
                y += size.Height;
            }
            // Converted to view coordinates only for the helper lines; point1 is reloaded by
            // GetParams on the next call.
            point1 = DraftEdit.PointToView(point1);
            p = DraftEdit.PointToView(p);
            // Two helper lines from the first point show the horizontal and vertical spacing.
            graphics.DrawLine(Editor.HelpersPen, point1, new PointF(p.X, point1.Y));
            graphics.DrawLine(Editor.HelpersPen, point1, new PointF(point1.X, p.Y));

        }
        /// <summary>
        /// Moves each entity to its cell, renders it and moves it back, so after the call the
        /// entities sit where they started.
        /// </summary>
        private void DrawRow(Graphics graphics, Matrix matrix, float dx, float dy, int columns)
        {
            for (int i = 0; i < columns; i++)
            {
                foreach (Entity en in Entities)
                {
                    en.Move(dx * i, dy);
                    en.Render(graphics, matrix);
                    en.Move(-dx * i, -dy);
                }
            }
        }
        private void GetParams()
        {
            columns = ((PropertyInt32)Inputs[0].Property).Value;
            rows = ((PropertyInt32)Inputs[1].Property).Value;
            point1 = ((PropertyPoint)Inputs[2].Property).Value;
        }
    }
}

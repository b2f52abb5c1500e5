/*
 * Makes a circular array of copies of the selection without turning them. The centroid of the
 * entities' X and Y positions is rotated step by step around a center, and each step adds one
 * translated copy of the whole group. The count and center come from two input steps, and
 * GetParams reads them before both the commit and the live preview.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using weldeMex.drasaVo;
using Point = System.Drawing.PointF;
using PropertyInt32 = weldeMex.drasaVo.PropertyInt32;
using PropertyPoint = weldeMex.drasaVo.PropertyPoint;

namespace weldeMex.drasaVoEditor
{
    #region RoundArrayWithoutRotationCommand

    public class RoundArrayWithoutRotationCommand : AddEntitiesCommand
    {
        private int count;
        private Point center;
        private float angle;

        //Конструктор
        public RoundArrayWithoutRotationCommand(DraftEdit draftEdit) : base(draftEdit, 29) { }

        protected override void CreateInputs()
        {
            base.CreateInputs();
            // The element count starts at 2 and cannot go below it, and the original group counts
            // as the first element.
            Inputs.Add(new InputStep("Круговой массив. Количество элементов:", new PropertyInt32() { Min = 2, Value = 2 }, ""));
            Inputs.Add(new InputStep("Круговой массив. Центр:", new PropertyPoint(), ""));
        }

        protected override void OnCommit()
        {
            GetParams();

            List<Entity> entities = new List<Entity>();

            Entity[] commonEntities = GetEntities();
            Point middlePoint = CalcMiddlePoint(commonEntities);
            Point prevPoint = middlePoint;

            // With count 4, the angle is 90, so the centroid is rotated to 90, 180 and 270, making
            // three copies that join the original.
            for (int i = 1; i < count; i++)
            {
                prevPoint = Geometry.RotatePoint(prevPoint, center, angle);

                foreach (Entity commonEntity in commonEntities)
                {
                    // The offset below works out to prevPoint minus middlePoint, so every entity
                    // in the group shifts by the same amount and the group keeps its shape.
                    float dx = middlePoint.X - commonEntity.X,
                        dy = middlePoint.Y - commonEntity.Y;

                    Entity entity = commonEntity.Clone();
                    entity.Move(prevPoint.X - dx - commonEntity.X, prevPoint.Y - dy - commonEntity.Y);

                    entities.Add(entity);
                    // Each copy goes onto _layer as soon as it is made. _addedEntities records the
                    // copies for the base command.
                    _layer.Add(entity);
                }
            }
            _addedEntities = entities.ToArray();

            base.OnCommit();
        }


        private static Point CalcMiddlePoint(Entity[] entities)
        {
            float x = 0, y = 0;
            // An empty selection gives 0/0 in float, so the middle point would be NaN.
            int count = entities.Length;
            foreach (Entity entity in entities)
            {
                x += entity.X;
                y += entity.Y;
            }
            return new Point(x / count, y / count);
        }

        /// <summary>
        /// Only the array is copied. It holds the same entity objects, not clones.
        /// </summary>
        private Entity[] GetEntities()
        {
            Entity[] entities = new Entity[Entities.Length];
            for (int i = 0; i < entities.Length; i++)
                entities[i] = Entities[i];
            return entities;
        }

        protected override void DoDraw(Graphics graphics, Matrix matrix)
        {
            GetParams();

            // The preview uses the mouse cursor as the center instead of the entered center point.
            Point currentPoint = Editor.MouseInput.DraftCursorPoint;
            Entity[] commonEntities = GetEntities();
            Point middlePoint = CalcMiddlePoint(commonEntities);

            Point prevPoint = middlePoint;

            for (int i = 1; i < count; i++)
            {
                prevPoint = Geometry.RotatePoint(prevPoint, currentPoint, angle);

                foreach (Entity commonEntity in commonEntities)
                {
                    float dx = middlePoint.X - commonEntity.X,
                        dy = middlePoint.Y - commonEntity.Y;

                    float x = prevPoint.X - dx - commonEntity.X,
                        y = prevPoint.Y - dy - commonEntity.Y;

                    // Each entity is drawn at the copy position and moved back at once, so the
                    // originals end each pass where they started.
                    commonEntity.Move(x, y);
                    commonEntity.Render(graphics, matrix);
                    //вместо того, чтобы делать клоны для каждой точки, просто перемещаем по одним и тем же, а потом возвращаем на место
                    commonEntity.Move(-x, -y);
                }
            }
        }

        private void GetParams()
        {
            count = ((PropertyInt32)Inputs[0].Property).Value;
            center = ((PropertyPoint)Inputs[1].Property).Value;
            // The angle is the full circle split evenly by count, for example 360 / 5 = 72.
            angle = 360f / count;
        }
    }

    #endregion
}

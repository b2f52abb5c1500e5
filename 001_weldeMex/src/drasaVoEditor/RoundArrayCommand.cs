/*
 * Builds a circular array. The user gives a count (at least 2, by the step's Min) and a center,
 * and each entity in Entities is copied count-1 times, each copy rotated around the center by a
 * further 360/count degrees. Copies are appended to the layer captured at construction and
 * recorded in _addedEntities, so the inherited Undo can remove exactly that many entities from the
 * end of the layer. While the center is being chosen, DoDraw previews the copies around the
 * cursor.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using weldeMex.drasaVo;
using weldeMex.KS;

namespace weldeMex.drasaVoEditor
{
    /// <summary>
    /// Круговой массив с ротацией
    /// </summary>
    public class RoundArrayCommand : AddEntitiesCommand
    {
        /// <summary>
        /// Количество элементов.
        /// </summary>
        private int count;

        /// <summary>
        /// Центр.
        /// </summary>
        private PointF center;

        /// <summary>
        /// Угол.
        /// </summary>
        private float angle;

        public RoundArrayCommand(DraftEdit draftEdit) : base(draftEdit, ID_ROUND_ARRAY)
        {
        }

        protected override void CreateInputs()
        {
            base.CreateInputs();
            // The count step starts at 2 with a minimum of 2, which keeps 360f / count finite.
            Inputs.Add(new InputStep("Круговой массив. Количество элементов:", new PropertyInt32 { Min = 2, Value = 2 }, ""));
            Inputs.Add(new InputStep("Круговой массив. Центр:", new PropertyPoint(), ""));
        }

        protected override void OnCommit()
        {
            GetParams();
            List<Entity> entityList = new List<Entity>();
            // Starts at 1 because the originals stay at 0 degrees. Example: count 4 gives an angle
            // of 90 and copies at 90, 180 and 270; with 2 entities, 6 copies are added.
            for (int i = 1; i < count; ++i)
            {
                Entity entity;
                foreach (Entity entityToClone in Entities)
                {
                    entity = entityToClone.Clone();
                    // вращаем элемент
                    entity.Rotate(center, angle * i);
                    // добавляем в список
                    entityList.Add(entity);
                    // добавляем в слой
                    _layer.Add(entity);
                }
            }
            // Copies are listed in the same order they were appended, so together they form the
            // contiguous tail of the layer that OnUndo removes.
            _addedEntities = entityList.ToArray();
            // EditCommand.OnCommit then sets NeedRefreshMarks and LastCommand.
            base.OnCommit();
        }

        protected override void DoDraw(Graphics graphics, Matrix matrix)
        {
            GetParams();
            // The preview is centered on the cursor, replacing the center that GetParams read.
            center = Editor.MouseInput.DraftCursorPoint;
            for (int i = 1; i < count; ++i)
            {
                foreach (Entity entityToClone in Entities)
                {
                    // The originals are rotated in place, rendered and rotated back, instead of
                    // being cloned on every frame.
                    entityToClone.Rotate(center, angle * i);
                    entityToClone.Render(graphics, matrix);
                    entityToClone.Rotate(center, -angle * i);
                }
            }
        }

        /// <summary>
        /// Reads both steps by position: index 0 is the count and index 1 the center, matching the
        /// order in CreateInputs.
        /// </summary>
        private void GetParams()
        {
            count = ((PropertyInt32)Inputs[0].Property).Value;
            center = ((PropertyPoint)Inputs[1].Property).Value;
            angle = 360f / count;
        }
    }
}

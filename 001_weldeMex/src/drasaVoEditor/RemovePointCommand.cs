/*
 * Removes vertices from selected lines when the user clicks on them, reusing the record lists of
 * AddPointCommand. For each removed vertex, _entities, _index and _points hold the line, the
 * position and the point, in removal order. Clicks never complete the input step, so the user
 * keeps clicking until Escape commits. Whole-command undo and redo replay these records, while
 * UndoStep and RedoStep move the last record between them and the undo lists.
 */
using System.Drawing;
using System.Windows.Forms;
using weldeMex.drasaVo;

namespace weldeMex.drasaVoEditor
{
    ///<summary>
    ///Команда удаления точки полилинии или полигона
    ///</summary>
    public class RemovePointCommand : AddPointCommand
    {
        public RemovePointCommand(DraftEdit draftEdit)
            : base(draftEdit, 51)
        {
            Inputs[0].Hint = "Щелкните на точке, которую нужно удалить (Esc - завершить команду)";
        }

        /// <summary>
        /// Creates a fresh command on the same DraftEdit; the removal records are not copied.
        /// </summary>
        public override Command Clone()
        {
            return new RemovePointCommand(this.DraftEdit);
        }

        /// <summary>
        /// Keys other than Escape are neither handled nor passed to the base.
        /// </summary>
        public override void KeyDown(KeyEventArgs e, string text)
        {
            if (e.KeyCode == Keys.Escape)
            {
                // With at least one removal, RemoveUndo is called before Commit; with none, the
                // command is rolled back.
                if (this._entities.Count > 0)
                {
                    this.RemoveUndo();
                    this.Commit();
                    e.Handled = true;
                }
                else
                    this.Rollback();
            }
        }

        protected override void CheckPoint(object sender, CheckValueEventArgs e)
        {
            // The value is always rejected, so the input stays on the same step and each click is
            // handled here.
            e.OK = false;
            System.Drawing.PointF point = (System.Drawing.PointF)e.Value;
            System.Drawing.PointF viewPoint = DraftEdit.PointToView(point);
            Entity entity = DraftEdit.GetEntityOutlineAt(viewPoint);
            if (entity != null && DraftEdit.Selection.Contains(entity))
            {
                Line line = entity as Line;
                // Only Line entities with more than two vertices qualify, and the loop stops once
                // two remain, so a line never drops below two points. Example: a line of 3
                // vertices with two of them under the cursor loses only one.
                if (line != null && line.Count > 2)
                {
                    // Walking from the end keeps the lower indexes that are still to be checked
                    // valid after RemoveVertexAt(i).
                    for (int i = line.Count - 1; i >= 0 && line.Count > 2; i--)
                    {
                        PointF point2 = this.DraftEdit.PointToView(line[i]);
                        if (Helper.IsOverPoint(point2, viewPoint.X, viewPoint.Y))
                        {
                            this._entities.Add(entity);
                            this._index.Add(i);
                            this._points.Add(line[i]);
                            // Vertices under the cursor are removed while more than two remain,
                            // so overlapping points go together.
                            line.RemoveVertexAt(i);
                            UpdateLayer(line);
                        }
                    }
                }
                SelectLastEntity();
            }
        }

        protected override void OnUndo()
        {
            // Reinserting in reverse order puts each point back at the index it had when removed:
            // removing index 3 and then index 1 is undone by inserting at 1, then at 3.
            for (int i = this._entities.Count - 1; i >= 0; i--)
            {
                Line line = this._entities[i] as Line;
                if (line != null)
                    line.Insert(this._index[i], this._points[i]);
            }
            this.DraftEdit.NeedsRefresh = true;
        }

        protected override void OnRedo()
        {
            for (int i = 0; i < this._entities.Count; i++)
            {
                PointsEntity pointsEntity = this._entities[i] as PointsEntity;
                if (pointsEntity != null)
                    pointsEntity.RemoveVertexAt(this._index[i]);
            }
            this.DraftEdit.NeedsRefresh = true;
        }

        public override void UndoStep()
        {
            // Undoes only the latest removal: the point is reinserted, and AddUndo receives that
            // record's position so RedoStep can repeat it.
            if (this._entities.Count > 0)
            {
                int lastSelectedEntityIndex = this._entities.Count - 1;
                Entity entity = _entities[lastSelectedEntityIndex];
                Line line = entity as Line;
                if (line != null)
                    line.Insert(this._index[lastSelectedEntityIndex], 
                        this._points[lastSelectedEntityIndex]);
                AddUndo(lastSelectedEntityIndex);
                SelectLastEntity();
                UpdateLayer(entity);
            }
        }

        public override void RedoStep()
        {
            // _undoEntities is null until something is undone. The last undone record's vertex is
            // removed from its line again, and the record moves back to the main lists.
            if (_undoEntities != null)
            {
                int lastSelectedEntityIndex = _undoEntities.Count - 1;
                Entity entity = _undoEntities[lastSelectedEntityIndex];
                PointsEntity pointsEntity = entity as PointsEntity;
                if (pointsEntity != null)
                {
                    pointsEntity.RemoveVertexAt(_undoIndexes[lastSelectedEntityIndex]);
                    this._entities.Add(_undoEntities[lastSelectedEntityIndex]);
                    this._index.Add(_undoIndexes[lastSelectedEntityIndex]);
                    this._points.Add(_undoPoints[lastSelectedEntityIndex]);
                    this.RemoveLastUndo();
                }
                SelectLastEntity();
                UpdateLayer(entity);
            }
        }

        private void UpdateLayer(Entity entity)
        {
            // Refreshes and repaints only when the entity belongs to one of the draft's layers;
            // otherwise nothing is redrawn.
            foreach (Layer layer in this.DraftEdit.Draft.Layers)
                if (layer.IndexOf(entity) != -1)
                {
                    this.DraftEdit.NeedsRefresh = true;
                    this.DraftEdit.Control.Invalidate();
                    return;
                }
        }
    }
}

/*
 * Implements an editing command that inserts vertices into selected lines where the user clicks,
 * and records each insertion so it can be undone or redone. CheckPoint runs on every click, edits
 * the line at once and appends a record to three parallel lists. Escape then either commits the
 * recorded insertions or rolls back when there are none. OnUndo and OnRedo replay the whole
 * record. UndoStep and RedoStep move single records between the main lists and a second set of
 * redo lists.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using weldeMex.drasaVo;

namespace weldeMex.drasaVoEditor
{
    public class AddPointCommand: EditCommand
    {
        public AddPointCommand(DraftEdit draftEdit) : base(draftEdit, 50)
        {

        }

        /// <summary>
        /// Lets a derived command reuse this behaviour under its own id instead of the fixed 50.
        /// </summary>
        protected AddPointCommand(DraftEdit draftEdit, int id) : base(draftEdit, id)
        {

        }

        public override Command Clone()
        {
            // The clone starts with empty records and shares only the DraftEdit.
            return new AddPointCommand(DraftEdit);
        }

        public override void KeyDown(KeyEventArgs e, string text)
        {
            if (e.KeyCode == Keys.Escape)
            {
                // With at least one insertion, the step-redo lists are dropped and the work is
                // committed; with none, the command is rolled back. Only the commit branch marks
                // the key as handled.
                if (_entities.Count > 0)
                {
                    RemoveUndo();
                    Commit();
                    e.Handled = true;
                }
                else
                {
                    Rollback();
                }
            }
        }

        protected override void CreateInputs()
        {
            base.CreateInputs();
            var inputStep = new InputStep("Щелкните, где нужно добавить точку (Esc - завершить команду)",
                new PropertyPoint(), "");
            inputStep.CheckValue += CheckPoint;
            Inputs.Add(inputStep);
        }

        protected virtual void CheckPoint(object sender, CheckValueEventArgs e)
        {
            // OK is false on every path, so the input is never reported as accepted; a valid click
            // does its work directly here instead.
            e.OK = false;
            PointF point = (PointF)e.Value;
            Entity entity = DraftEdit.GetEntityOutlineAt(DraftEdit.PointToView(point));
            if (entity != null)
            {
                if (DraftEdit.Selection.Contains(entity))
                {
                    Line line = entity as Line;
                    if (line != null)
                    {
                        // A result of -1 means no insertion position was found, and the click
                        // changes nothing. Otherwise the vertex goes in after that index; for
                        // example, index 2 places the new point at position 3, and that 3 is what
                        // gets stored for undo.
                        int index = Helper.WhichIndex(point, line);
                        if (index != -1)
                        {
                            _entities.Add(entity);
                            _index.Add(index + 1);
                            _points.Add(point);
                            line.Insert(index + 1, point);
                            // A fresh insertion makes any step-undone records stale, so the redo
                            // lists are discarded.
                            RemoveUndo();
                            DraftEdit.NeedsRefresh = true;
                            DraftEdit.Control.Invalidate();
                        }
                    }
                }
            }
        }

        protected override void OnUndo()
        {
            // Undoes in reverse order because a later insertion on the same line shifts the
            // positions of earlier ones. For example, inserting at 2 and then at 1 is reversed by
            // removing 1 first, then 2.
            for (int i = _entities.Count - 1; i >= 0; i--)
            {
                PointsEntity entity = _entities[i] as PointsEntity;
                if (entity != null)
                {
                    entity.RemoveVertexAt(_index[i]);
                }
            }
        }

        protected override void OnRedo()
        {
            for (int i = 0; i < _entities.Count; i++)
            {
                Line entity = _entities[i] as Line;
                if (entity != null)
                {
                    entity.Insert(_index[i], _points[i]);
                }
            }
        }

        public override void UndoStep()
        {
            if (_entities.Count > 0)
            {
                int i = _entities.Count - 1;
                PointsEntity entity = _entities[i] as PointsEntity;
                if (entity != null)
                {
                    // Removes only the newest insertion; AddUndo then moves its record to the redo
                    // lists.
                    entity.RemoveVertexAt(_index[i]);
                }
                AddUndo(i);
                SelectLastEntity();
            }
        }

        public override void RedoStep()
        {
            if (_undoEntities != null)
            {
                // Redoes the most recently undone step, the last entry of the redo lists, so
                // UndoStep and RedoStep behave like a stack.
                int i = _undoEntities.Count - 1;
                Line entity = _undoEntities[i] as Line;
                if (entity != null)
                {
                    entity.Insert(_undoIndexes[i], _undoPoints[i]);
                    _entities.Add(_undoEntities[i]);
                    _index.Add(_undoIndexes[i]);
                    _points.Add(_undoPoints[i]);
                    RemoveLastUndo();
                }
                SelectLastEntity();
            }
        }

        protected void SelectLastEntity()
        {
            int count = _entities.Count;
            if (count > 0)
            {
                DraftEdit.Selection.Select(_entities[count - 1]);
            }
        }

        /// <summary>
        /// Moves record i from the main lists to the redo lists, creating the redo lists on first
        /// use. All six lists stay parallel: one position always describes one insertion.
        /// </summary>
        protected void AddUndo(int i)
        {
            if (_undoEntities == null)
            {
                _undoEntities = new List<Entity>();
                _undoIndexes = new List<int>();
                _undoPoints = new List<PointF>();
            }
            _undoEntities.Add(_entities[i]);
            _undoIndexes.Add(_index[i]);
            _undoPoints.Add(_points[i]);
            _entities.RemoveAt(i);
            _index.RemoveAt(i);
            _points.RemoveAt(i);
        }

        protected void RemoveLastUndo()
        {
            int i = _undoEntities.Count - 1;
            _undoEntities.RemoveAt(i);
            _undoIndexes.RemoveAt(i);
            _undoPoints.RemoveAt(i);
            // When the last redo record is used, the lists go back to null, which is the state
            // RedoStep checks for "nothing to redo".
            if (_undoEntities.Count == 0)
            {
                RemoveUndo();
            }
        }

        protected void RemoveUndo()
        {
            _undoEntities = null;
            _undoIndexes = null;
            _undoPoints = null;
        }

        protected override void ClearGarbage()
        {
            base.ClearGarbage();
            // Also drops the redo lists along with the base cleanup.
            RemoveUndo();
        }

        /// <summary>
        /// One entry per inserted vertex, in insertion order: the line that was changed, the vertex
        /// position used, and the point itself.
        /// </summary>
        protected List<Entity> _entities = new List<Entity>();
        protected List<int> _index = new List<int>();
        protected List<PointF> _points = new List<PointF>();

        /// <summary>
        /// Null whenever there is nothing to redo step by step.
        /// </summary>
        protected List<Entity> _undoEntities;
        protected List<int> _undoIndexes;
        protected List<PointF> _undoPoints;
    }
}

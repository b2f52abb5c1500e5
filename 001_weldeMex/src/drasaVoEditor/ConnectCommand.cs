/*
 * Joins two lines, arcs or polylines end to end into the first entity and removes the second from
 * its layer, as an undoable editor command. Four input steps pick the first entity, one of its end
 * points, the second entity and that entity's end point. The check handlers use
 * Inputs.CurrentIndex to decide whether to store an entity in _entity1 or _entity2 and an end
 * index in _pointIndex1 or _pointIndex2. Undo and redo both call Do, which exchanges the first
 * entity's geometry with _source, and then reinsert or remove the second entity at its saved layer
 * position.
 */
using System;
using System.Drawing;
using System.Linq;
using weldeMex.KS;
using weldeMex.drasaVo;

namespace weldeMex.drasaVoEditor
{
    /// <summary>
    /// Connect two lines together.
    /// </summary>
    public class ConnectCommand : EditCommand
    {
        #region Class members

        /// <summary>
        /// After commit this holds the pre-join copy of the first entity; each Do call swaps it
        /// with the entity's current geometry.
        /// </summary>
        private Entity _source;
        private Entity _entity1;
        private Entity _entity2;
        /// <summary>
        /// The layer and index let undo put the removed second entity back in the same place.
        /// </summary>
        private Layer _layer2;
        private int _index;
        private int _pointIndex1;
        private int _pointIndex2;

        public override bool IsChangingSelection
        {
            get { return true; }
        }

        #endregion Class members

        #region Constructors

        public ConnectCommand(DraftEdit draftEdit) : base(draftEdit, Command.ID_CONNECT) { }

        #endregion Constructors

        #region Methods

        public override Command Clone()
        {
            return new ConnectCommand(DraftEdit);
        }

        protected override void CreateInputs()
        {
            base.CreateInputs();
            
            InputStep inputStep;

            inputStep = new InputStep("Склеить. Выберите первый примитив:",
                new PropertyPoint(), "");
            inputStep.CheckValue += new CheckValueEventHandler(CheckEntityValue);
            Inputs.Add(inputStep);

            inputStep = new InputStep("Склеить. Выберите точку склейки первого примитива:",
                new PropertyPoint(), "");
            inputStep.CheckValue += new CheckValueEventHandler(CheckJoinPointValue);
            Inputs.Add(inputStep);
            
            inputStep = new InputStep("Склеить. Выберите второй примитив:",
                new PropertyPoint(), "");
            inputStep.CheckValue += new CheckValueEventHandler(CheckEntityValue);
            Inputs.Add(inputStep);
            
            inputStep = new InputStep("Склеить. Выберите точку склейки второго примитива:",
                new PropertyPoint(), "");
            inputStep.CheckValue += new CheckValueEventHandler(CheckJoinPointValue);
            Inputs.Add(inputStep);
        }

        /// <summary>
        /// Accepts only lines, arcs and polylines; the second pick must be another entity, an arc
        /// paired only with an arc and a line or polyline only with a non-arc.
        /// </summary>
        private void CheckEntityValue(object sender, CheckValueEventArgs e)
        {
            e.OK = false;
            // The picked point is converted with PointToView before the outline hit test.
            PointF point = DraftEdit.PointToView((PointF)e.Value);
            Entity entity = DraftEdit.GetEntityOutlineAt(point);
            if (entity != null)
            {
                if (entity.Type != Entity.ENTITY_LINE && entity.Type != Entity.ENTITY_ARC
                    && entity.Type != Entity.ENTITY_PLINE) return;

                // Step 0 is the first pick; any other step reaching this handler is the second
                // pick at step 2.
                if (Inputs.CurrentIndex == 0)
                {
                    _entity1 = entity;
                    e.OK = true;
                }
                else
                {
                    // Picking the first entity again is rejected.
                    if (entity == _entity1) return;
                    //Arc cannot be connected to line and vice versa
                    if (entity.Type == Entity.ENTITY_ARC) e.OK = _entity1.Type == Entity.ENTITY_ARC;
                    else e.OK = _entity1.Type != Entity.ENTITY_ARC;

                    if (e.OK) _entity2 = entity;
                }
                if (e.OK) DraftEdit.Selection.Select(entity);
            }
        }
        private void CheckJoinPointValue(object sender, CheckValueEventArgs e)
        {
            e.OK = false;
            PointF point = DraftEdit.PointToView((PointF)e.Value);

            Line line;
            if (Inputs.CurrentIndex == 1) line = _entity1 as Line;
            else line = _entity2 as Line;

            if (line != null)
            {
                // Only the last or the first vertex is accepted. The last vertex is tested first,
                // so when both ends lie under the cursor, the last index is recorded.
                if (CheckPoint(point, line, line.Count - 1) || CheckPoint(point, line, 0))
                {
                    e.OK = true;
                }
            }
        }
        private bool CheckPoint(PointF point, Line line, int pointIndex)
        {
            if (Helper.IsOverPoint(DraftEdit.PointToView(line[pointIndex]), point.X, point.Y))
            {
                // Step 1 sets the first entity's join end, and any other step sets the second's.
                if (Inputs.CurrentIndex == 1) _pointIndex1 = pointIndex;
                else _pointIndex2 = pointIndex;
                return true;
            }
            return false;
        }
        protected override void OnCommit()
        {
            // The swap comes before cloning so that _source copies the entity that is about to be
            // modified.
            SwapIfNecessary();
            _source = _entity1.Clone();

            // Reversing makes the join point the last vertex, so the appended points continue from
            // it. Example: A,B,C joined at A becomes C,B,A.
            if (_pointIndex1 == 0)
            {
                ((Line)_entity1).Reverse();
            }

        #region Arc and Line

            if (_entity1.Type == Entity.ENTITY_ARC || _entity1.Type == Entity.ENTITY_LINE)
            {
                Line line1 = _entity1 as Line;
                Line line2 = _entity2 as Line;

                PointF[] points = line2.ToArray();
                // When the second entity's join point is its last vertex, its points are reversed
                // so that the join point comes first. Example: D,E,F joined at F appends F,E,D,
                // giving C,B,A,F,E,D.
                if (_pointIndex2 != 0)
                {
                    Array.Reverse(points);
                }
                line1.AddVertexes(points);
            }
            #endregion
        #region Pline

            else if (_entity1.Type == Entity.ENTITY_PLINE)
            {
                Pline pline1 = _entity1 as Pline;
                Pline pline2 = _entity2 as Pline;
                if (pline2 == null)
                {
                    Line line2 = _entity2 as Line;
                    PointF[] points = line2.ToArray();
                    if (_pointIndex2 != 0)
                    {
                        Array.Reverse(points);
                    }
                    pline1.AddVertexes(points);
                }
                else
                {
                    // A disposable clone is reversed so the second polyline keeps its own geometry
                    // for undo.
                    using (Pline tmp = (Pline)pline2.Clone())
                    {
                        if (_pointIndex2 != 0)
                        {
                            tmp.Reverse();
                        }
                        PlineSegment[] segments = tmp.GetSegments();
                        // The second polyline's start is added with zero widths and bulge, then
                        // each segment's end point is added with its own widths and bulge.
                        pline1.AddSegment(tmp.Location, 0, 0, 0);
                        foreach (PlineSegment segment in segments)
                        {
                            pline1.AddSegment(segment.Point2, segment.StartWidth,
                                segment.EndWidth, segment.Bulge);
                        }
                    }
                }
            }
            
        #endregion

            // The layer and index are captured before RemoveAt, because removal changes them.
            _layer2 = _entity2.Layer;
            _index = _entity2.Index;
            _entity2.Layer.RemoveAt(_entity2.Index);
            DraftEdit.Selection.Select(_entity1);
            
            base.OnCommit();
        }
        protected override void OnUndo()
        {
            // Do puts back the pre-join geometry and leaves the joined geometry in _source, so a
            // later redo can restore it.
            Do();
            _layer2.Insert(_index, _entity2);
            base.OnUndo();
        }
        protected override void OnRedo()
        {
            Do();
            _layer2.RemoveAt(_index);
            base.OnRedo();
        }

        void Do()
        {
            // The current state is cloned first and becomes the new _source at the end, so
            // successive calls alternate between the joined and the unjoined geometry.
            Entity entity = _entity1.Clone();
            Pline pline = _source as Pline;
            if (pline == null)
            {
                //Arc, Line
                Line line1 = _entity1 as Line;
                Line line2 = _source as Line;
                line1.Clear();
                line1.Location = line2.Location;
                // The copy sets Location from the saved entity, then adds that entity's vertices
                // from index 1.
                for (int i = 1; i < line2.Count; i++)
                {
                    line1.AddVertex(line2[i]);
                }
            }
            else
            {
                //Pline
                Pline pline1 = _entity1 as Pline;
                pline1.Clear();
                pline1.Location = pline.Location;
                PlineSegment[] segments = pline.GetSegments();
                foreach (PlineSegment segment in segments)
                {
                    pline1.AddSegment(segment.Point2, segment.StartWidth, segment.EndWidth, segment.Bulge);
                }
            }
            _source = entity;
        }

        /// <summary>
        /// Makes the polyline the first entity when a polyline is connected to another type.
        /// </summary>
        private void SwapIfNecessary()
        {
            //swap ents if necessary
            if (_entity1.Type != _entity2.Type && _entity2.Type == Entity.ENTITY_PLINE)
            {
                // Example: if a line is picked first and a polyline second, the polyline becomes
                // the receiving entity, and the point indexes are swapped with the entities.
                Entity ent = _entity1;
                int pointIndex = _pointIndex1;
                _entity1 = _entity2;
                _pointIndex1 = _pointIndex2;
                _entity2 = ent;
                _pointIndex2 = pointIndex;
            }
        }

        #endregion Methods
    }
}

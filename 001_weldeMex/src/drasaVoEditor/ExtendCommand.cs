/*
 * Extends a clicked straight segment, rectangle side or arc to the nearest intersection with the
 * other entities, and keeps its own edit log. CheckPoint hit-tests each click, and TryExtend sends
 * it down the line path or the arc path. Every change is appended by RememberStep to three
 * parallel lists. UndoStep and RedoStep move single records to and from the redo lists, while
 * OnUndo and OnRedo replay the whole log.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Collections.Generic;
using weldeMex.drasaVo;

namespace weldeMex.drasaVoEditor
{
	public class ExtendCommand : EditCommand
	{
		public ExtendCommand(DraftEdit draftEdit) : base(draftEdit, Command.ID_EXTEND)
		{
		}

		public override Command Clone()
		{
			return new ExtendCommand(DraftEdit);
		}

		/// <summary>
		/// Esc with recorded edits drops redo and commits, marking the key handled so KeyboardInput
		/// skips its own Esc handling; with no edits it rolls back.
		/// </summary>
		public override void KeyDown(KeyEventArgs e, string text)
		{
			if (e.KeyCode == Keys.Escape)
			{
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
		
		/// <summary>
		/// Walks the log newest first. A null entry at i-1 marks a two-entry arc record, which
		/// UndoArcStep swaps and the loop skips as a pair. Point records swap the vertex with the
		/// stored value. A rectangle triple resets the live rectangle from its before-clone.
		/// </summary>
		protected override void OnUndo()
		{
			for (int i = _entities.Count; --i >= 0; )
			{
				if (i > 0 && _entities[i - 1] == null)
				{
					UndoArcStep(i--);
				}
				else
				{
					PointsEntity p1 = _entities[i] as PointsEntity;
					if (p1 != null)
					{
						int index = _indexes[i];
						PointF point = p1[index];
						p1[index] = _points[i];
						_points[i] = point;
					}
					
					ksRectangle rect = _entities[i] as ksRectangle;
					if (rect != null)
					{
						// Skips the triple's after-clone entry.
						_ = _entities[--i];
						ksRectangle rect0 = _entities[--i] as ksRectangle;
						rect.Location = rect0.Location;
						rect.Size = rect0.Size;
					}
				}
			}
		}
		
		/// <summary>
		/// Walks the log oldest first, where the swaps reapply the new values. A rectangle triple
		/// is met at its before-clone, and the after-clone at i+1 is copied onto the live rectangle
		/// at i+2.
		/// </summary>
		protected override void OnRedo()
		{
			for (int i = -1; ++i < _entities.Count; )
			{
				if (_entities[i] == null)
				{
					UndoArcStep(++i);
				}
				else
				{
					PointsEntity p1 = _entities[i] as PointsEntity;
					if (p1 != null)
					{
						int index = _indexes[i];
						PointF point = p1[index];
						p1[index] = _points[i];
						_points[i] = point;
					}
					
					ksRectangle rect = _entities[i] as ksRectangle;
					if (rect != null)
					{
						ksRectangle rect0 = _entities[++i] as ksRectangle;
						ksRectangle rect1 = _entities[++i] as ksRectangle;
						rect1.Location = rect0.Location;
						rect1.Size = rect0.Size;
					}
				}
			}
		}
		
		/// <summary>
		/// Undoes only the newest record and moves it to the redo lists, which are created on first
		/// use. Arc pairs are moved last entry first, so there the null marker ends up after its
		/// entity entry; rectangle triples keep their order.
		/// </summary>
		public override void UndoStep()
		{
			int i = _entities.Count - 1;
			if (i >= 0)
			{
				if (_undoEntities == null)
				{
					_undoEntities = new List<Entity>();
					_undoIndexes = new List<int>();
					_undoPoints = new List<PointF>();
				}
				if (i > 0 && _entities[i - 1] == null)
				{
					UndoArcStep(i);
					for (int j = 0; j < 2; j++)
					{
						_undoEntities.Add(_entities[i]);
						_undoIndexes.Add(_indexes[i]);
						_undoPoints.Add(_points[i]);
						_entities.RemoveAt(i);
						_indexes.RemoveAt(i);
						_points.RemoveAt(i);
						i--;
					}
				}
				else
				{
					PointsEntity p1 = _entities[i] as PointsEntity;
					if (p1 != null)
					{
						_undoEntities.Add(_entities[i]);
						int index = _indexes[i];
						_undoIndexes.Add(index);
						// The redo list keeps the value being replaced, and the log's old value is
						// restored.
						_undoPoints.Add(p1[index]);
						p1[index] = _points[i];
						_entities.RemoveAt(i);
						_indexes.RemoveAt(i);
						_points.RemoveAt(i);
					}
					else
					{
						ksRectangle rect = _entities[i] as ksRectangle;
						if (rect != null)
						{
							// rect0 is the after-clone, rect1 the before-clone.
							ksRectangle rect0 = _entities[--i] as ksRectangle;
							ksRectangle rect1 = _entities[--i] as ksRectangle;
							rect.Location = rect1.Location;
							rect.Size = rect1.Size;
							_undoEntities.Add(rect1);
							_undoEntities.Add(rect0);
							_undoEntities.Add(rect);
							// i is now the triple's first index.
							_undoIndexes.AddRange(_indexes.GetRange(i, 3));
							_undoPoints.AddRange(_points.GetRange(i, 3));
							_entities.RemoveRange(i, 3);
							_indexes.RemoveRange(i, 3);
							_points.RemoveRange(i, 3);
						}
					}
				}
				DraftEdit.NeedsRefresh = true;
				DraftEdit.Control.Invalidate();
			}
				
		}

		/// <summary>
		/// Reverses UndoStep for the newest redo record. Here an arc pair has its null marker last
		/// and its entity at i-1. After the same swap as UndoArcStep, moving two entries from the
		/// end restores null-then-entity order.
		/// </summary>
		public override void RedoStep()
		{
			if (_undoEntities != null && _undoEntities.Count > 0)
			{
				int i = _undoEntities.Count - 1;
				if (_undoEntities[i] == null)
				{
					Arc arc = _undoEntities[i - 1] as Arc;
					if (arc != null)
					{
						PointF point = _undoPoints[i];
						PointF point1 = new PointF(arc.StartAngle, arc.CentralAngle);
						arc.StartAngle = point.X;
						arc.CentralAngle = point.Y;
						_undoPoints[i] = point1;
					}
					else
					{
						Pline pline = _undoEntities[i - 1] as Pline;
						int segmentIndex = _undoIndexes[i];
						PointF point = _undoPoints[i];
						int index = _undoIndexes[i - 1];
						float bulge = _undoPoints[i - 1].X;
						_undoPoints[i] = pline[index];
						pline[index] = point;
						_undoPoints[i - 1] = new PointF(pline.SegmentBulges[segmentIndex], 0);
						pline.SegmentBulges[segmentIndex] = bulge;
					}
					for (int j = 0; j < 2; j++)
					{
						_entities.Add(_undoEntities[i]);
						_indexes.Add(_undoIndexes[i]);
						_points.Add(_undoPoints[i]);
						_undoEntities.RemoveAt(i);
						_undoIndexes.RemoveAt(i);
						_undoPoints.RemoveAt(i);
						i--;
					}
				}
				else
				{
					PointsEntity pe = _undoEntities[i] as PointsEntity;
					if (pe != null)
					{
						_entities.Add(pe);
						int index = _undoIndexes[i];
						_indexes.Add(index);
						_points.Add(pe[index]);
						pe[index] = _undoPoints[i];
						_undoEntities.RemoveAt(i);
						_undoIndexes.RemoveAt(i);
						_undoPoints.RemoveAt(i);
					}
					else
					{
						// Each read steps i back, leaving i+1 at the triple's first index.
						ksRectangle rect = _undoEntities[i--] as ksRectangle;
						if (rect != null)
						{
							ksRectangle rect0 = _undoEntities[i--] as ksRectangle;
							ksRectangle rect1 = _undoEntities[i--] as ksRectangle;
							rect.Location = rect0.Location;
							rect.Size = rect0.Size;
							_indexes.AddRange(_undoIndexes.GetRange(i + 1, 3));
							_points.AddRange(_undoPoints.GetRange(i + 1, 3));
							_undoEntities.RemoveRange(i + 1, 3);
							_undoIndexes.RemoveRange(i + 1, 3);
							_undoPoints.RemoveRange(i + 1, 3);
							_entities.Add(rect1);
							_entities.Add(rect0);
							_entities.Add(rect);
						}
					}
				}
				DraftEdit.NeedsRefresh = true;
				DraftEdit.Control.Invalidate();
			}
		}
		
		protected override void CreateInputs()
		{
			base.CreateInputs();
			InputStep inputStep = new InputStep("Щелкните на конце отрезка, который нужно удлинить (Esc - завершить команду):",
			                                   	new PropertyPoint(), "");
			inputStep.CheckValue += new CheckValueEventHandler(CheckPoint);
			Inputs.Add(inputStep);
		}
		
		/// <summary>
		/// Never accepts the value, so a click does not complete the point step; any extension
		/// happens as a side effect. The point is converted to view coordinates for the outline hit
		/// test.
		/// </summary>
		private void CheckPoint(object sender, CheckValueEventArgs e)
		{
			e.OK = false;
			PointF point = (PointF)e.Value;
			PointF viewPoint = DraftEdit.PointToView(point);
			Entity entity = DraftEdit.GetEntityOutlineAt(viewPoint);
			if (entity != null)
			{
				TryExtend(entity, point);
			}
		}
		
		private void TryExtend(Entity entity, PointF point)
		{
			int segmentIndex = Helper.WhichIndex(point, entity);
			// -1 means no segment is under the click, and nothing changes.
			if (segmentIndex != -1)
			{
				if (IsLineSegment(entity, segmentIndex))
				{
					TryExtendLine(entity, point, segmentIndex);
				}
				else
				{
					TryExtendArc(entity, point, segmentIndex);
				}
				DraftEdit.NeedsRefresh = true;
				DraftEdit.Control.Invalidate();
			}

		}
		
		/// <summary>
		/// GetSegment returns the start point in Location and the end point's X/Y in Width/Height.
		/// SelectLineEnd returns 0 (none), 1 (start) or 2 (end) and fills whichPoint1/whichPoint2
		/// with the target.
		/// </summary>
		private void TryExtendLine(Entity entity, PointF point, int segmentIndex)
		{
			RectangleF rect = GetSegment(entity, segmentIndex);
			PointF startPoint = rect.Location;
			PointF endPoint = new PointF(rect.Width, rect.Height);
			
			List<PointF> points = new List<PointF>();
			foreach (Entity e in Entities)
			{
				points.AddRange(Geometry.GetLineIntersection(startPoint, endPoint, e, false));
			}
			
			int index = SelectLineEnd(startPoint.X, startPoint.Y, endPoint.X, endPoint.Y, points.ToArray(), point);
			if (index != 0)
			{
				SetEntityPoint(entity, segmentIndex, index, index == 1 ? whichPoint1 : whichPoint2);
			}
		}
		/// <summary>
		/// Nearest intersection per end, filled by SelectLineEnd; X = float.MaxValue means none.
		/// </summary>
		private PointF whichPoint1 = new PointF();
		private PointF whichPoint2 = new PointF();
		
		/// <summary>
		/// A click on the first half of the sweep extends the start, otherwise the end. Example:
		/// start 30, central 90, nearest intersection at 10 while extending the start. The delta is
		/// -20, so StartAngle becomes 10 and CentralAngle 110, keeping the end at 120.
		/// </summary>
		private void TryExtendArc(Entity entity, PointF point, int segmentIndex)
		{
			Arc arc = GetArcSegment(entity, segmentIndex);
			
			List<PointF> points = new List<PointF>();
			foreach (Entity e in Entities)
			{
				points.AddRange(Geometry.GetEllipseIntersections(arc.X, arc.Y, arc.Width, arc.Height, arc.Angle, e));
			}
			
			if (points.Count > 0)
			{
				float pointAngle = Geometry.CalcEllipseAngle(point, arc.X, arc.Y, arc.Width, arc.Height, arc.Angle);
				int whichEnd = Geometry.IsBetween(arc.StartAngle, arc.CentralAngle / 2, pointAngle) ? 1 : 2;
				int index = -1;
				float angle = GetNearestAngle(arc, points.ToArray(), whichEnd == 1, ref index);
				if (angle != float.MaxValue)
				{
					PointF oldParams = new PointF(arc.StartAngle, arc.CentralAngle);
					if (whichEnd == 1)
					{
						arc.StartAngle += angle;
						arc.CentralAngle -= angle;
					}
					else
					{
						arc.CentralAngle += angle;
					}
					
					// An Arc or Pie was edited in place, so it is logged as a null marker holding
					// the old angles, followed by the arc. For a polyline the arc only yields the
					// new bulge: the marker holds the segment index and old vertex, and the entry
					// holds the vertex index and old bulge. A full 360 sweep leaves the polyline
					// untouched.
					Pline pline = entity as Pline;
					if (pline == null)
					{
						RememberStep(null, 0, oldParams);
						RememberStep(arc, 0, PointF.Empty);
					}
					else if (Math.Abs(arc.CentralAngle) != 360)
					{
						int i = GetPointIndex(segmentIndex, whichEnd, entity);
						RememberStep(null, segmentIndex, pline[i]);
						RememberStep(pline, i, new PointF(pline.SegmentBulges[segmentIndex], 0));
						pline.SegmentBulges[segmentIndex] = Pline.ArcToBulge(-arc.CentralAngle);
						pline[i] = points[index];
					}
				}
			}
		}
		
		/// <summary>
		/// Point entities log the old vertex and overwrite it. A rectangle is cloned, the point is
		/// rotated by -Angle about Location into the rectangle's axes, and one side is stretched.
		/// The before-clone, after-clone and live rectangle are then logged as one triple.
		/// </summary>
		private void SetEntityPoint(Entity entity, int segmentIndex, int whichEnd, PointF point)
		{
			switch (entity.Type)
			{
				case Entity.ENTITY_PLINE:
				case Entity.ENTITY_POLYGON:
				case Entity.ENTITY_LINE:
					PointsEntity pe = entity as PointsEntity;
					int index = GetPointIndex(segmentIndex, whichEnd, entity);
					RememberStep(entity, index, pe[index]);
					pe[index] = point;
					break;
				case Entity.ENTITY_RECTANGLE:
					ksRectangle rect = entity as ksRectangle;
					Entity cpRect = rect.Clone();
					point = Geometry.RotatePoint(point, rect.Location, -rect.Angle);
					// Sides 0 and 2 change width and sides 1 and 3 change height; sides 2 and 3
					// run backwards, so their end is flipped. Example with X 0 and width 10: point
					// X 15 at end 2 gives width 15, and point X -4 at end 1 gives width 14 and X
					// -4.
					switch (segmentIndex)
					{
						case 0:
						case 2:
							{
								float x = rect.X - point.X;
								if (segmentIndex == 2) whichEnd = (whichEnd == 1) ? 2 : 1;
								if (whichEnd == 1)
								{
									rect.Width += x;
									point = rect.Location;
									rect.X -= x;
									// Rotating the moved origin by Angle about the old origin
									// returns it to drawing coordinates.
									rect.Location = Geometry.RotatePoint(rect.Location, point, rect.Angle);
								}
								else
								{
									rect.Width = -x;
								}
								break;
							}
						case 1:
						case 3:
							{
								float y = rect.Y - point.Y;
								if (segmentIndex == 3) whichEnd = (whichEnd == 1) ? 2 : 1;
								if (whichEnd == 1)
								{
									rect.Height += y;
									point = rect.Location;
									rect.Y -= y;
									rect.Location = Geometry.RotatePoint(rect.Location, point, rect.Angle);
								}
								else
								{
									rect.Height = -y;
								}
								break;
							}
					}
					RememberStep(cpRect, 0, PointF.Empty);
					RememberStep(rect.Clone(), 0, PointF.Empty);
					RememberStep(rect, 0, PointF.Empty);
					break;
			}
			RemoveUndo();
		}
		
		/// <summary>
		/// Segment k runs from vertex k to k+1, and on a closed entity the last segment ends at
		/// vertex 0. Example: closed four-vertex polygon, segment 3, end 2 gives 4, which wraps to
		/// 0.
		/// </summary>
		private int GetPointIndex(int segmentIndex, int whichEnd, Entity entity)
		{
			int index = segmentIndex + whichEnd - 1;
			if (Helper.IsClosedEntity(entity) && segmentIndex == ((PointsEntity)entity).Count - 1 && whichEnd == 2) index = 0;
			return index;
		}
		
		/// <summary>
		/// Appends one entry to the log and drops redo, so any new edit ends redo.
		/// </summary>
		private void RememberStep(Entity entity, int index, PointF point)
		{
			if (_entities == null)
			{
				_entities = new List<Entity>();
				_indexes = new List<int>();
				_points = new List<PointF>();
			}
			_entities.Add(entity);
			_indexes.Add(index);
			_points.Add(point);
			RemoveUndo();
		}

		private void RemoveUndo()
		{
			if (_undoEntities != null)
			{
				_undoEntities = null;
				_undoIndexes = null;
				_undoPoints = null;
			}
		}
		
		/// <summary>
		/// Parallel edit log. A point record holds the entity, the vertex index and the value to
		/// swap in. A rectangle record holds the before-clone, after-clone and live rectangle. An
		/// arc record is a null marker followed by the entity entry.
		/// </summary>
		List<Entity> _entities = new List<Entity>();
		List<PointF> _points = new List<PointF>();
		List<int> _indexes = new List<int>();
		
		/// <summary>
		/// Redo lists with the same layout; null when nothing can be redone.
		/// </summary>
		List<Entity> _undoEntities;
		List<PointF> _undoPoints;
		List<int> _undoIndexes;
		
		/// <summary>
		/// i is the entity entry and i-1 its null marker. For an Arc, the marker point holds
		/// StartAngle in X and CentralAngle in Y. For a Pline, the marker holds the segment index
		/// and vertex, and the entry holds the vertex index and bulge in X. Swapping lets a second
		/// call reapply the change.
		/// </summary>
		private void UndoArcStep(int i)
		{
			Arc arc = _entities[i] as Arc;
			if (arc != null)
			{
				PointF oldParams = _points[i - 1];
				PointF newParams = new PointF(arc.StartAngle, arc.CentralAngle);
				arc.StartAngle = oldParams.X;
				arc.CentralAngle = oldParams.Y;
				_points[i - 1] = newParams;
			}
			else
			{
				Pline pline = _entities[i] as Pline;
				int segmentIndex = _indexes[i - 1];
				PointF point = _points[i - 1];
				int index = _indexes[i];
				float bulge = _points[i].X;
				_points[i - 1] = pline[index];
				pline[index] = point;
				_points[i] = new PointF(pline.SegmentBulges[segmentIndex], 0);
				pline.SegmentBulges[segmentIndex] = bulge;
			}
		}

		/// <summary>
		/// Returns the signed delta to the nearest intersection outside the sweep at the chosen
		/// end, storing its position in index, or float.MaxValue if there is none. Deltas under
		/// 0.0001 are ignored so the arc's own endpoint is not picked.
		/// </summary>
		private float GetNearestAngle(Arc arc, PointF[] points, bool extendStart, ref int index)
		{
			float angle = float.MaxValue;
			for (int i = 0; i < points.Length; i++)
			{
				PointF point = points[i];
				float pointAngle = Geometry.CalcEllipseAngle(point, arc.X, arc.Y, arc.Width, arc.Height, arc.Angle);
				if (!Geometry.IsBetween(arc.StartAngle, arc.CentralAngle, pointAngle))
				{
					if (extendStart)
					{
						float nearestAngle = float.MaxValue;
						if (arc.CentralAngle > 0)
						{
							// Example with start 30 and sweep 90: point 200 gives 200-30-360 =
							// -190, reaching it backwards from the start.
							nearestAngle = (pointAngle > arc.StartAngle) ? pointAngle - arc.StartAngle - 360 : pointAngle - arc.StartAngle;
						}
						else
						{
							nearestAngle = (pointAngle >= arc.StartAngle) ? pointAngle - arc.StartAngle : 360 - (arc.StartAngle - pointAngle);
						}
						if (Math.Abs(angle) > Math.Abs(nearestAngle) && Math.Abs(nearestAngle) > 0.0001)
						{
							angle = nearestAngle;
							index = i;
						}
					}
					else
					{
						float endAngle = Geometry.NormalizeAngle(arc.StartAngle + arc.CentralAngle);
						pointAngle = Geometry.NormalizeAngle(pointAngle);
						float nearestAngle;
						if (arc.CentralAngle > 0)
						{
							// Example with end 120: point 10 gives 360-110 = 250.
							nearestAngle = (pointAngle > endAngle) ? pointAngle - endAngle : 360 - (endAngle - pointAngle);
						}
						else
						{
							nearestAngle = (pointAngle > endAngle) ? pointAngle - endAngle - 360 : pointAngle - endAngle;
						}
						if (Math.Abs(angle) > Math.Abs(nearestAngle) && Math.Abs(nearestAngle) > 0.0001)
						{
							angle = nearestAngle;
							index = i;
						}
					}
				}
			}
			return angle;
		}
		
		#region Помощь
		/// <summary>
		/// Polyline segments are straight only at bulge 0; other unlisted types count as curved.
		/// </summary>
		private bool IsLineSegment(Entity entity, int segmentIndex)
		{
			switch (entity.Type)
			{
				case Entity.ENTITY_NRECT:
				case Entity.ENTITY_POLYGON:
				case Entity.ENTITY_RECTANGLE:
				case Entity.ENTITY_LINE:
					{
						return true;
					}
				case Entity.ENTITY_PLINE:
					{
						PlineSegment[] segments = ((Pline)entity).GetSegments();
						return segments[segmentIndex].Bulge == 0;
					}
				default:
					{
						return false;
					}
			}
		}
		
		/// <summary>
		/// The last segment of a points entity closes back to vertex 0; unknown types get X =
		/// float.MaxValue.
		/// </summary>
		private RectangleF GetSegment(Entity entity, int segmentIndex)
		{
			switch (entity.Type)
			{
				case Entity.ENTITY_PLINE:
				case Entity.ENTITY_POLYGON:
				case Entity.ENTITY_LINE:
					{
						PointsEntity pe = entity as PointsEntity;
							
						if (segmentIndex == pe.Count - 1)
						{
							return new RectangleF(pe[segmentIndex], new SizeF(pe[0].X, pe[0].Y));
						} 
						else
						{
							return new RectangleF(pe[segmentIndex], new SizeF(pe[segmentIndex + 1].X, pe[segmentIndex + 1].Y));
						}
					}
				case Entity.ENTITY_RECTANGLE:
					{
						return entity.GetLines()[segmentIndex];
					}
				default:
					{
						return new RectangleF(float.MaxValue, 0f, 0f, 0f);
					}
			}
		}
		
		private Arc GetArcSegment(Entity entity, int segmentIndex)
		{
			switch (entity.Type)
			{
				case Entity.ENTITY_ARC:
				case Entity.ENTITY_PIE:
					{
						return (Arc)entity;
					}
				case Entity.ENTITY_PLINE:
					{
						Pline pline = (Pline)entity;
						PlineSegment[] segments = pline.GetSegments();
						return pline.SegmentToArc(segments[segmentIndex]);
					}
				default:
					{
						return null;
					}
			}
		}
		
		/// <summary>
		/// Assigns each intersection to the end it is nearer on X, or on Y for a vertical segment,
		/// and keeps the closest point per end. When both ends have a point, the end nearer the
		/// click wins. Example: segment (0,0)-(10,0), points at X -3 and 14, click at X 8. The
		/// distances are 8 and 2, so the result is 2, extending to (14,0).
		/// </summary>
		private int SelectLineEnd(float x1, float y1, float x2, float y2, PointF[] points, PointF clickPoint)
		{
			whichPoint1.X = whichPoint1.Y = whichPoint2.X = whichPoint2.Y = float.MaxValue;
			foreach (PointF point in points)
			{
				if (x1 == x2)
				{
					if (Math.Abs(point.Y - y1) < Math.Abs(point.Y - y2))
					{
						if (Math.Abs(whichPoint1.Y - y1) > Math.Abs(point.Y - y1))
						{
							whichPoint1 = point;
						}
					}
					else
					{
						if (Math.Abs(point.Y - y2) < Math.Abs(whichPoint2.Y - y2))
						{
							whichPoint2 = point;
						}
					}
				}
				else
				{
					if (Math.Abs(point.X - x1) < Math.Abs(point.X - x2))
					{
						if (Math.Abs(whichPoint1.X - x1) > Math.Abs(point.X - x1))
						{
							whichPoint1 = point;
						}
					}
					else
					{
						if (Math.Abs(point.X - x2) < Math.Abs(whichPoint2.X - x2))
						{
							whichPoint2 = point;
						}
					}
				}
			}
			
			int index = 0;
			if (whichPoint1.X != float.MaxValue)
			{
				if (whichPoint2.X == float.MaxValue)
				{
					index = 1;
				}
				else if (x1 == x2)
				{
					if (Math.Abs(clickPoint.Y - y1) < Math.Abs(clickPoint.Y - y2))
					{
						index = 1;
					}
					else
					{
						index = 2;
					}
				}
				else if (Math.Abs(clickPoint.X - x1) < Math.Abs(clickPoint.X - x2))
				{
					index = 1;
				}
				else
				{
					index = 2;
				}
			}
			else if (whichPoint2.X != float.MaxValue)
			{
				index = 2;
			}
			return index;
		}
		#endregion
	}
}

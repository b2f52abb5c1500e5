/*
 * Previews and then commits a drag of one handle of a drawing entity: the whole entity, a vertex,
 * a polyline arc bulge, a circle or polygon radius, a rectangle corner or a gradient point. The
 * static Entity, DraggedPointIndex and GradientIsDragged describe the current drag and are shared
 * by every instance, so they must be set before GetDraggedPoint, Draw or Modify is called. Draw
 * runs per repaint: it pushes the cursor position from MouseInput into the entity, renders it,
 * then puts the old values back, leaving the model unchanged. Modify clears Entity and turns the
 * same choice of handle into a command committed on DraftEdit.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace weldeMex.drasaVoEditor
{
    public class DraggedEntity
	{
		/// <summary>
		/// Source of MouseInput, DraftEdit and the helpers pen; the properties at the end read
		/// through it on each access.
		/// </summary>
		private Editor _editor;
		/// <summary>
		/// Built once in the constructor from the editor's HelpersPen, so later changes to that pen
		/// don't reach helper outlines drawn by this instance.
		/// </summary>
		private drasaVo.PenForeground _helpersForeground;

		public DraggedEntity(Editor editor)
		{
			_editor = editor;
			// Must follow the assignment of _editor, because InitHelpersForeground reads
			// _editor.HelpersPen.
			InitHelpersForeground();
		}

		/// <summary>
		/// Entity being dragged; Modify sets it to null. Static, so every instance sees the same
		/// drag.
		/// </summary>
		public static drasaVo.Entity Entity
		{
			get;
			set;
		}

		/// <summary>
		/// Handle index. With GradientIsDragged, 0 picks Point1 and any other value Point2 of a
		/// linear gradient. Otherwise 0 is the entity location (or first vertex), values below the
		/// vertex count are vertices, and for a Pline values at or above Count select arcs: Count +
		/// n is the (n+1)th segment with a non-zero bulge.
		/// </summary>
		public static int DraggedPointIndex
		{
			get;
			set;
		}

		/// <summary>
		/// When true, the handle is a point of Entity.Background rather than of the entity's
		/// geometry.
		/// </summary>
		public static bool GradientIsDragged
		{
			get;
			set;
		}

		/// <summary>
		/// Returns the draft-space position of the current handle. For an ISize entity any nonzero
		/// index gives the corner at X + Width, Y + Height, e.g. location (10, 20) and size 30 by 5
		/// give (40, 25); an entity matching no case gives PointF.Empty.
		/// </summary>
		public PointF GetDraggedPoint()
		{
			// A background that is not a linear gradient is taken to be a PathGradientBackground,
			// whose only handle is its center.
			if (GradientIsDragged)
            {
                drasaVo.GradientBackground gradient = Entity.Background as drasaVo.GradientBackground;

                if (gradient != null)
                {
                    if (DraggedPointIndex == 0)
                        return gradient.Point1;
                    else
                        return gradient.Point2;
                }
                else
                    return (Entity.Background as drasaVo.PathGradientBackground).Center;
            }
			else if (DraggedPointIndex == 0)
				return Entity.Location;

			drasaVo.PointsEntity pointsEntity = Entity as drasaVo.PointsEntity;

			if (pointsEntity != null)
				return pointsEntity[DraggedPointIndex];
			
			drasaVo.ISize sizedEntity = Entity as drasaVo.ISize;

			if (sizedEntity != null)
				return new PointF(Entity.X + sizedEntity.Width, Entity.Y + sizedEntity.Height);

			return PointF.Empty;
		}

        /// <summary>
        /// A negative result means the key is down at the moment of the call. There is no user32
        /// under Mono: Control.ModifierKeys gives Shift/Control without the side, so the left-part
        /// branch wins wherever it is allowed and the right one runs on the last vertex.
        /// </summary>
        private static short GetAsyncKeyState(Keys key)
        {
            // Both keys of a pair map to one flag: either Shift key tests Keys.Shift and every
            // other key tests Keys.Control.
            var modifier = key == Keys.LShiftKey || key == Keys.RShiftKey ? Keys.Shift : Keys.Control;
            // -1 while the flag is held and 0 otherwise, following the sign convention above.
            return (short)((Control.ModifierKeys & modifier) != 0 ? -1 : 0);
        }

		/// <summary>
		/// Paints the drag preview for the current cursor. Keys are compared with ==, so Shift held
		/// together with Control matches neither the Shift case nor the Control case.
		/// </summary>
		public void Draw(Graphics graphics, Matrix matrix, Keys ModifierKeys)
		{
			if (GradientIsDragged)
			{
				DrawGradient(graphics, matrix);
				return;    
			}
			
			//process moving or radius-changing
			if (DraggedPointIndex == 0)
			{
				// Shift on handle 0 of a points entity reaches DrawDraggedPoint, which for index 0
				// moves only the first vertex; without Shift the whole entity follows the cursor.
				if (Entity is drasaVo.PointsEntity &&
					ModifierKeys == Keys.Shift)
				{
					DrawDraggedPoint(graphics, Entity as drasaVo.PointsEntity, matrix, ModifierKeys);
				}
				else
					DrawMove(graphics, matrix);
				
				return;
			}

			drasaVo.PointsEntity pointsEntity = Entity as drasaVo.PointsEntity;

			if (pointsEntity != null)
			{
				
                // Shift on the last vertex moves the whole entity so that vertex lands on the
                // cursor; every other vertex case, arc handles included, goes to DrawDraggedPoint.
                if (ModifierKeys == Keys.Shift &&
					DraggedPointIndex == pointsEntity.Count - 1)
				{
					DrawMove2(graphics, pointsEntity, matrix);
				}
				else
					DrawDraggedPoint(graphics, pointsEntity, matrix, ModifierKeys);

				return;    
			}

			// ISize is tested before Circle and RegularPolygon, so an entity matching several
			// takes the rectangle path.
			drasaVo.ISize sizedEntity = Entity as drasaVo.ISize;

			if (sizedEntity != null)
			{
				DrawRectangle(graphics, Entity, matrix);
				return;
			}

			drasaVo.Circle circle = Entity as drasaVo.Circle;

			if (circle != null)
			{
				DrawCircleRadius(graphics, circle, matrix);
				return;
			}

			drasaVo.RegularPolygon polygon = Entity as drasaVo.RegularPolygon;

			if (polygon != null)
			{
				DrawRegularPolygonRadius(graphics, polygon, matrix);
				return;
			}
		}

		/// <summary>
		/// Commits the drag that Draw previews. Entity is copied to a local and cleared first, and
		/// every branch then works on that local.
		/// </summary>
		public void Modify(Keys ModifierKeys)
		{
			drasaVo.Entity entity = Entity;
			Entity = null;

			if (GradientIsDragged)
			{
				ModifyGradient(entity);
				return;    
			}
			
			//process moving or radius-changing
			if (DraggedPointIndex == 0)
			{
				if (entity is drasaVo.PointsEntity &&
					ModifierKeys == Keys.Shift)
				{
                    ModifyDraggedPoint((drasaVo.PointsEntity)entity, ModifierKeys);
				}
				else
					ModifyMove(entity);

				return;
			}

			// Here the rectangle, circle and polygon cases are tested before the points-entity
			// case.
			drasaVo.ISize sizedEntity = entity as drasaVo.ISize;

			if (sizedEntity != null)
			{
				ModifyRectangle(entity);
				return;
			}
			
			drasaVo.Circle circle = entity as drasaVo.Circle;

			if (circle != null)
			{
				ModifyCircleRadius(circle);
				return;
			}

			drasaVo.RegularPolygon polygon = entity as drasaVo.RegularPolygon;

			if (polygon != null)
			{
				ModifyRegularPolygonRadius(polygon);
				return;
			}

			drasaVo.PointsEntity pointsEntity = entity as drasaVo.PointsEntity;

			if (pointsEntity != null)
			{
                // Same choice as in Draw: Shift on the last vertex commits a whole-entity move,
                // other vertices and arc handles go to ModifyDraggedPoint.
                if (ModifierKeys == Keys.Shift &&
                    DraggedPointIndex == pointsEntity.Count - 1)
                {
                    ModifyMove2(pointsEntity);
                }
                else
                    ModifyDraggedPoint(pointsEntity, ModifierKeys);

				return;    
			}
		}

		//Entity move methods------------------------------------------------
		private void DrawMove(Graphics graphics, Matrix matrix)
		{
			// Offset from the entity location to the cursor; moving by it and then by its negative
			// leaves the entity where it was. E.g. location (5, 5) and cursor (8, 1) give dX = 3,
			// dY = -4.
			PointF pt = MouseInput.DraftCursorPoint;
			float dX = pt.X - Entity.X;
			float dY = pt.Y - Entity.Y;
			Entity.Move(dX, dY);
			Entity.Render(graphics, matrix);
			Entity.Move(-dX, -dY);
		}

		private void DrawMove2(Graphics graphics, drasaVo.PointsEntity entity, Matrix matrix)
		{
			// The anchor is the last vertex rather than Location, so the whole entity shifts until
			// that vertex sits under the cursor.
			PointF pt1 = entity[entity.Count - 1];
			float dX = MouseInput.DraftCursorPoint.X - pt1.X;
			float dY = MouseInput.DraftCursorPoint.Y - pt1.Y;
			Entity.Move(dX, dY);
			Entity.Render(graphics, matrix);
			Entity.Move(-dX, -dY);
		}

		//Radius methods-----------------------------------------------------
		private void DrawCircleRadius(Graphics graphics, drasaVo.Circle circle, Matrix matrix)
		{
			float radius = circle.Radius;
			// The preview radius is the distance from the center to the cursor; the saved radius
			// is put back after rendering.
			circle.Radius = drasaVo.Geometry.CalcRadius(circle.Location, MouseInput.DraftCursorPoint);
			circle.Render(graphics, matrix);
			circle.Radius = radius;
		}

		private void DrawRegularPolygonRadius(Graphics graphics, drasaVo.RegularPolygon polygon,
			Matrix matrix)
		{
			float polygonRadius = polygon.Radius;
			float circleRadius = drasaVo.Geometry.CalcRadius(polygon.Location, MouseInput.DraftCursorPoint);
			polygon.Radius = circleRadius;
			polygon.Render(graphics, matrix);
			polygon.Radius = polygonRadius;

			// A helper circle of the dragged radius is drawn around the polygon with the helpers
			// pen and disposed straight away.
			using (drasaVo.Circle circle = new drasaVo.Circle())
			{
				circle.Location = polygon.Location;
				circle.Radius = circleRadius;
				circle.Foreground = _helpersForeground;
				circle.Render(graphics, matrix);
			}
		}

		//Rectangle and points methods-------------------------------------
		private void DrawRectangle(Graphics graphics, drasaVo.Entity entity, Matrix matrix)
		{
			// The original rectangle is captured before SetRectangle overwrites location and size.
			RectangleF originalRect = GetRectangle(entity);
			RectangleF newRect = CalcNewRectangle(entity, MouseInput.DraftCursorPoint);
			drasaVo.RectangleParameterizedBlock rectBlock = entity as drasaVo.RectangleParameterizedBlock;
			SetRectangle(entity, newRect);
			
			// Parameterize runs after each SetRectangle so a parameterized block recomputes for
			// the previewed rectangle and again for the restored one.
			if (rectBlock != null)
				rectBlock.Parameterize();
			
			entity.Render(graphics, matrix);
			SetRectangle(entity, originalRect);
			
			if (rectBlock != null)
				rectBlock.Parameterize();
			
			// A ksRectangle already shows its own outline, so no helper frame is added.
			if (entity is drasaVo.ksRectangle)
				return;

			using (drasaVo.ksRectangle rectangle = new drasaVo.ksRectangle())
			{
				rectangle.Location = newRect.Location;
				rectangle.Size = newRect.Size;
				// The helper frame takes the entity's angle so it lines up with a rotated
				// rectangle.
				rectangle.Angle = GetAngle(entity);
				rectangle.Foreground = _helpersForeground;
				rectangle.Render(graphics, matrix);
			}
		}

        /// <summary>
        /// Picks the vertex preview. Indices at or above Count are arc handles and cast the entity
        /// to Pline; index 0 or no modifier moves a single vertex.
        /// </summary>
        private void DrawDraggedPoint(Graphics graphics, drasaVo.PointsEntity pointsEntity, Matrix matrix, Keys ModifierKeys)
		{
			if (DraggedPointIndex >= pointsEntity.Count)
			{
                DrawPlineArcMove(graphics, (drasaVo.Pline)pointsEntity, matrix);
				return;
			}
			
			if (DraggedPointIndex == 0 || ModifierKeys == Keys.None)
			{
				DrawVertexMove(graphics, pointsEntity, matrix);
				return;
			}
			
			if (ModifierKeys == Keys.Shift)
			{
                // Left Shift moves vertices 0 through the dragged one, but never from the last
                // vertex; otherwise right Shift moves the dragged vertex through the end. With
                // neither side detected nothing is drawn.
                if (GetAsyncKeyState(Keys.LShiftKey) < 0 && DraggedPointIndex < pointsEntity.Count - 1)
					DrawLeftPartMove(graphics, pointsEntity, matrix);
				
                else if (GetAsyncKeyState(Keys.RShiftKey) < 0)
					DrawRightPartMove(graphics, pointsEntity, matrix);
                return;
			}
			
			if (ModifierKeys == Keys.Control)
			{
				// Control picks between the same two parts, rotating them about the dragged vertex
				// instead of moving them.
				if (GetAsyncKeyState(Keys.LControlKey) < 0 && DraggedPointIndex < pointsEntity.Count - 1)
					DrawLeftPartRotate(graphics, pointsEntity, matrix);
				
                else if (GetAsyncKeyState(Keys.RControlKey) < 0)
					DrawRightPartRotate(graphics, pointsEntity, matrix);
                return;
			}
		}

		/// <summary>
		/// Marks a draft-space point with a red cross after converting it to view coordinates,
		/// reaching 10 units to each side.
		/// </summary>
		private void DrawCenter(Graphics graphics, float cX, float cY)
		{
			PointF middlePoint = DraftEdit.PointToView(cX, cY);
			cX = middlePoint.X;
			cY = middlePoint.Y;
			graphics.DrawLine(Pens.Red, cX, cY - 10, cX, cY + 10);
			graphics.DrawLine(Pens.Red, cX - 10, cY, cX + 10, cY);
		}
		
		private void DrawPlineArcMove(Graphics graphics, drasaVo.Pline pline,
			Matrix matrix)
		{
			// Handle index minus vertex count is the ordinal of the arc among segments with
			// non-zero bulge, while arcsCounter counts every segment and so indexes SegmentBulges.
			// E.g. Count 4 and index 5 give arcIndex 1: the first arc segment decrements it and
			// the second arc is edited at its own segment position.
			int arcIndex = DraggedPointIndex - pline.Count;
			int arcsCounter = 0;

			foreach (drasaVo.PlineSegment seg in pline.GetSegments())
			{
				if (seg.Bulge != 0)
				{
					if (arcIndex == 0)
					{
						float bulge = drasaVo.Pline.CalcBulge(seg.Point1,
							seg.Point2, MouseInput.DraftCursorPoint);
						float oldBulge = pline.SegmentBulges[arcsCounter];
						pline.SegmentBulges[arcsCounter] = bulge;
						pline.Render(graphics, matrix);
						pline.SegmentBulges[arcsCounter] = oldBulge;

						// The arc center is computed from the new bulge, so the mark matches the
						// previewed arc even though the bulge is already restored.
						PointF center = drasaVo.Pline.CalcCenter(seg.Point1, seg.Point2, bulge);
						DrawCenter(graphics, center.X, center.Y);
						break;
					}
					else
						arcIndex -= 1;
				}

				arcsCounter += 1;
			}
		}
		
		private void DrawVertexMove(Graphics graphics, drasaVo.PointsEntity entity, Matrix matrix)
		{
			int index = DraggedPointIndex;
			// Only the dragged vertex changes: set to the cursor for rendering, then restored.
			PointF originalPoint = entity[index];
			entity[index] = MouseInput.DraftCursorPoint;
			entity.Render(graphics, matrix);
			entity[index] = originalPoint;
		}

		private void DrawLeftPartMove(Graphics graphics, drasaVo.PointsEntity entity, Matrix matrix)
		{
			// The offset is measured from the dragged vertex, so that vertex lands on the cursor
			// while the others keep their spacing to it.
			SizeF offset = CalcOffset(entity);
			
			// Inclusive bound: vertices 0 through DraggedPointIndex shift, and the loop after
			// rendering subtracts the same offset.
			for (int i = 0; i <= DraggedPointIndex; i += 1)
				entity[i] += offset;
			
			entity.Render(graphics, matrix);
			
			for (int i = 0; i <= DraggedPointIndex; i += 1)
				entity[i] -= offset;
		}

		private void DrawRightPartMove(Graphics graphics, drasaVo.PointsEntity entity, Matrix matrix)
		{
			SizeF offset = CalcOffset(entity);
			
			// From the dragged vertex to the last one, both included.
			for (int i = DraggedPointIndex; i < entity.Count; i += 1)
				entity[i] += offset;
			
			entity.Render(graphics, matrix);
			
			for (int i = DraggedPointIndex; i < entity.Count; i += 1)
				entity[i] -= offset;
		}

		private void DrawLeftPartRotate(Graphics graphics, drasaVo.PointsEntity entity, Matrix matrix)
		{
			// The angle comes from the vertical cursor distance; the dragged vertex is the pivot
			// and the loop stops before it.
			float angle = CalcAngle(entity);
			int startPoint = DraggedPointIndex;
			PointF startPointF = entity[startPoint];
			
			for (int i = 0; i < startPoint; i += 1)
				entity[i] = drasaVo.Geometry.RotatePoint(entity[i], startPointF, angle);
			
			entity.Render(graphics, matrix);
			
			// Rotates back by -angle about the same pivot to undo the preview rotation.
			for (int i = 0; i < startPoint; i += 1)
				entity[i] = drasaVo.Geometry.RotatePoint(entity[i], startPointF, -angle);
		}

		private void DrawRightPartRotate(Graphics graphics, drasaVo.PointsEntity entity, Matrix matrix)
		{
			float angle = CalcAngle(entity);
			int startPoint = DraggedPointIndex;
			PointF startPointF = entity[startPoint];
			
			// Starts after the pivot, so only later vertices turn.
			for (int i = startPoint + 1; i < entity.Count; i += 1)
				entity[i] = drasaVo.Geometry.RotatePoint(entity[i], startPointF, angle);
			
			entity.Render(graphics, matrix);
			
			for (int i = startPoint + 1; i < entity.Count; i += 1)
				entity[i] = drasaVo.Geometry.RotatePoint(entity[i], startPointF, -angle);
		}
		
		//Gradient methods---------------------------------------------------
		private void DrawGradient(Graphics graphics, Matrix matrix)
		{
			// For a linear gradient both points are saved and restored, though only the one chosen
			// by DraggedPointIndex moves.
			drasaVo.GradientBackground gradient = Entity.Background as drasaVo.GradientBackground;
            
			if (gradient != null)
			{
				PointF oldPoint1 = gradient.Point1, oldPoint2 = gradient.Point2;
				
				if (DraggedPointIndex == 0)
					gradient.Point1 = MouseInput.DraftCursorPoint;
				else
					gradient.Point2 = MouseInput.DraftCursorPoint;
				
				Entity.Render(graphics, matrix);
				// Gradient marks are drawn while the previewed point is still in place.
				SelectedMark.Instance.DrawGradient(graphics, DraftEdit, Entity);
				gradient.Point1 = oldPoint1;
				gradient.Point2 = oldPoint2;
				return;
			}
			
			// Any other background is handled as a path gradient: only its center moves, and a
			// gold mark is drawn at the view cursor.
			drasaVo.PathGradientBackground pathGradient = Entity.Background as drasaVo.PathGradientBackground;
			PointF oldCenter = pathGradient.Center;
			pathGradient.Center = MouseInput.DraftCursorPoint;
			Entity.Render(graphics, matrix);
			SelectedMark.Instance.DrawMark(graphics, MouseInput.ViewCursorPoint, Mark.gold);
			pathGradient.Center = oldCenter;
		}

		//Modification methods---------------------------------------------------
		private void ModifyMove(drasaVo.Entity entity)
		{
			// LastCommand is saved and put back after Commit, so this drag leaves
			// DraftEdit.LastCommand as it was.
			Command lastCommand = DraftEdit.LastCommand;
			// The base point is the entity location and the target the cursor, so the committed
			// displacement equals the one DrawMove previews.
			MoveCommand command = new MoveCommand(DraftEdit) { Entities = new drasaVo.Entity[] { entity } };
			(command.Inputs[0].Property as drasaVo.PropertyPoint).Value = entity.Location;
			(command.Inputs[1].Property as drasaVo.PropertyPoint).Value = MouseInput.DraftCursorPoint;
			command.Inputs.CurrentIndex = 1;
			command.Commit();
			DraftEdit.LastCommand = lastCommand;
		}

		private void ModifyMove2(drasaVo.PointsEntity entity)
		{
			Command lastCommand = DraftEdit.LastCommand;
			PointF pt1 = entity[entity.Count - 1];
			float dX = MouseInput.DraftCursorPoint.X - pt1.X;
			float dY = MouseInput.DraftCursorPoint.Y - pt1.Y;
			// The base point is the origin and the target is (dX, dY), so the move equals that
			// offset; e.g. last vertex (2, 3) and cursor (7, 1) commit a move of (5, -2).
			MoveCommand command = new MoveCommand(DraftEdit) { Entities = new drasaVo.Entity[] { entity } };
			(command.Inputs[0].Property as drasaVo.PropertyPoint).Value = PointF.Empty;
			(command.Inputs[1].Property as drasaVo.PropertyPoint).Value = new PointF(dX, dY);
			command.Inputs.CurrentIndex = 1;
			command.Commit();
			DraftEdit.LastCommand = lastCommand;
		}

		//Radius methods-----------------------------------------------------
		private void ModifyCircleRadius(drasaVo.Circle circle)
		{
			// The value is written into the shared Properties entry itself, and the clone passed
			// to the command carries it.
			drasaVo.Property property = drasaVo.Property.Properties[14];
			(property as drasaVo.PropertySingle).Value = drasaVo.Geometry.CalcRadius(circle.Location, MouseInput.DraftCursorPoint);
			EditPropertyCommand editPropertyCommand = new EditPropertyCommand(circle, property.Clone(), null, DraftEdit);
			editPropertyCommand.Commit();
		}

		private void ModifyRegularPolygonRadius(drasaVo.RegularPolygon polygon)
		{
			// Same pattern as the circle radius, with a different entry of Properties.
			drasaVo.Property property = drasaVo.Property.Properties[18];
			(property as drasaVo.PropertySingle).Value = drasaVo.Geometry.CalcRadius(polygon.Location, MouseInput.DraftCursorPoint);
			EditPropertyCommand editPropertyCommand = new EditPropertyCommand(polygon, property.Clone(), null, DraftEdit);
			editPropertyCommand.Commit();
		}

		//Rectangle and points methods-------------------------------------
		private void ModifyRectangle(drasaVo.Entity entity)
		{
			// Uses the same CalcNewRectangle as the preview; the size travels in a PropertyPoint
			// as (Width, Height).
			RectangleF newRect = CalcNewRectangle(entity, MouseInput.DraftCursorPoint);
			drasaVo.Property locationProperty = drasaVo.Property.Properties[2].Clone();
			(locationProperty as drasaVo.PropertyPoint).Value = newRect.Location;
			drasaVo.Property sizeProperty = drasaVo.Property.Properties[10].Clone();
			(sizeProperty as drasaVo.PropertyPoint).Value = new PointF(newRect.Width, newRect.Height);
			// Both properties go into one command, so location and size change together.
			drasaVo.Property[] properties = new drasaVo.Property[] { locationProperty, sizeProperty };

			EditPropertyCommand editPropertyCommand =
				new EditPropertyCommand(new drasaVo.Entity[] { entity }, properties, null, DraftEdit);

			editPropertyCommand.Commit();
		}

		/// <summary>
		/// Mirrors DrawDraggedPoint branch for branch, so the committed change matches what was
		/// previewed.
		/// </summary>
		private void ModifyDraggedPoint(drasaVo.PointsEntity pointsEntity, Keys ModifierKeys)
		{
			if (DraggedPointIndex >= pointsEntity.Count)
			{
                ModifyPlineArcMove((drasaVo.Pline)pointsEntity);
				return;
			}
			
			if (DraggedPointIndex == 0 || ModifierKeys == Keys.None)
			{
				ModifyVertexMove(pointsEntity);
				return;
			}
			
			if (ModifierKeys == Keys.Shift)
			{
                if (GetAsyncKeyState(Keys.LShiftKey) < 0 && DraggedPointIndex < pointsEntity.Count - 1)
					ModifyLeftPartMove(pointsEntity);
				
                else if (GetAsyncKeyState(Keys.RShiftKey) < 0)
					ModifyRightPartMove(pointsEntity);
                return;
			}
			
			if (ModifierKeys == Keys.Control)
			{
				if (GetAsyncKeyState(Keys.LControlKey) < 0 && DraggedPointIndex < pointsEntity.Count - 1)
					ModifyLeftPartRotate(pointsEntity);
				
                else if (GetAsyncKeyState(Keys.RControlKey) < 0)
					ModifyRightPartRotate(pointsEntity);
                return;
			}
		}

		private void ModifyPlineArcMove(drasaVo.Pline pline)
		{
			// Same ordinal walk as DrawPlineArcMove; the property Tag receives the segment index,
			// not the arc ordinal.
			int arcIndex = DraggedPointIndex - pline.Count;
			int arcsCounter = 0;

			foreach (drasaVo.PlineSegment seg in pline.GetSegments())
			{
				if (seg.Bulge != 0)
				{
					if (arcIndex == 0)
					{
						float bulge = drasaVo.Pline.CalcBulge(seg.Point1,
							seg.Point2, MouseInput.DraftCursorPoint);
						drasaVo.PropertySingle property = drasaVo.Property.Properties[67].Clone() as drasaVo.PropertySingle;
						property.Tag = arcsCounter;
						property.Value = bulge;

						EditPropertyCommand editPropertyCommand =
							new EditPropertyCommand(pline, property, null, DraftEdit);

						editPropertyCommand.Commit();
						break;
					}
					else
						arcIndex -= 1;
				}

				arcsCounter += 1;
			}
		}
			
		private void ModifyVertexMove(drasaVo.PointsEntity entity)
		{
			// Tag holds the index of the vertex the command edits.
			drasaVo.PropertyPoint property = drasaVo.Property.Properties[5].Clone() as drasaVo.PropertyPoint;
			property.Tag = DraggedPointIndex;
			property.Value = MouseInput.DraftCursorPoint;

			EditPropertyCommand editPropertyCommand =
				new EditPropertyCommand(entity, property, null, DraftEdit);
			
			editPropertyCommand.Commit();
		}

		private void ModifyLeftPartMove(drasaVo.PointsEntity entity)
		{
			SizeF offset = CalcOffset(entity);
			// One property per vertex 0 through DraggedPointIndex; e.g. index 2 gives three
			// properties with Tags 0, 1 and 2, each at its old position plus the offset.
			drasaVo.Property[] properties = new drasaVo.Property[DraggedPointIndex + 1];
			
			for (int i = 0; i < properties.Length; i += 1)
			{
				drasaVo.PropertyPoint property = drasaVo.Property.Properties[5].Clone() as drasaVo.PropertyPoint;
				properties[i] = property;
				property.Tag = i;
				property.Value = entity[i] + offset;
			}
			
			EditPropertyCommand editPropertyCommand =
				new EditPropertyCommand(new drasaVo.Entity[] { entity }, properties, null, DraftEdit);
			editPropertyCommand.Commit();
		}

		private void ModifyRightPartMove(drasaVo.PointsEntity entity)
		{
			SizeF offset = CalcOffset(entity);
			// Count - DraggedPointIndex entries with Tags from DraggedPointIndex to Count - 1;
			// e.g. Count 5 and index 3 edit vertices 3 and 4.
			drasaVo.Property[] properties = new drasaVo.Property[entity.Count - DraggedPointIndex];
			
			for (int i = 0; i < properties.Length; i += 1)
			{
				drasaVo.PropertyPoint property = drasaVo.Property.Properties[5].Clone() as drasaVo.PropertyPoint;
				properties[i] = property;
				property.Tag = i + DraggedPointIndex;
				property.Value = entity[i + DraggedPointIndex] + offset;
			}
			
			EditPropertyCommand editPropertyCommand =
				new EditPropertyCommand(new drasaVo.Entity[] { entity }, properties, null, DraftEdit);
			editPropertyCommand.Commit();
		}

		private void ModifyLeftPartRotate(drasaVo.PointsEntity entity)
		{
			float angle = CalcAngle(entity);
			int startPoint = DraggedPointIndex;
			// Includes the pivot itself (Tag startPoint), rotated about its own position, where
			// the preview loop stopped before it.
			drasaVo.Property[] properties = new drasaVo.Property[startPoint + 1];
			
			for (int i = 0; i < properties.Length; i += 1)
			{
				drasaVo.PropertyPoint property = drasaVo.Property.Properties[5].Clone() as drasaVo.PropertyPoint;
				properties[i] = property;
				property.Tag = i;
				property.Value = drasaVo.Geometry.RotatePoint(entity[i], entity[startPoint], angle);
			}
			
			EditPropertyCommand editPropertyCommand =
				new EditPropertyCommand(new drasaVo.Entity[] { entity }, properties, null, DraftEdit);
			editPropertyCommand.Commit();
		}

		private void ModifyRightPartRotate(drasaVo.PointsEntity entity)
		{
			float angle = CalcAngle(entity);
			int startPoint = DraggedPointIndex;
			// Covers the pivot through the last vertex; the pivot is rotated about itself as well.
			drasaVo.Property[] properties = new drasaVo.Property[entity.Count - startPoint];
			
			for (int i = 0; i < properties.Length; i += 1)
			{
				drasaVo.PropertyPoint property = drasaVo.Property.Properties[5].Clone() as drasaVo.PropertyPoint;
				properties[i] = property;
				property.Tag = i + startPoint;
				property.Value = drasaVo.Geometry.RotatePoint(entity[i + startPoint], entity[startPoint], angle);
			}
			
			EditPropertyCommand editPropertyCommand =
				new EditPropertyCommand(new drasaVo.Entity[] { entity }, properties, null, DraftEdit);
			editPropertyCommand.Commit();
		}

		//Gradient methods---------------------------------------------------
		private void ModifyGradient(drasaVo.Entity entity)
		{
			// A linear gradient uses entry 54 for index 0 and 55 otherwise; any other background
			// uses 64. The entry is cloned before the cursor is written into it.
			int propertyIndex;
			drasaVo.GradientBackground gradient = entity.Background as drasaVo.GradientBackground;
			
			if (gradient != null)
			{
                if (DraggedPointIndex == 0)
                    propertyIndex = 54;
                else
                    propertyIndex = 55;
			}
			else
				propertyIndex = 64;

			drasaVo.Property property = drasaVo.Property.Properties[propertyIndex].Clone();
			(property as drasaVo.PropertyPoint).Value = MouseInput.DraftCursorPoint;

			EditPropertyCommand editPropertyCommand =
				new EditPropertyCommand(entity, property, null, DraftEdit);

			editPropertyCommand.Commit();
		}

		//Math methods-----------------------------------------------------
		private RectangleF GetRectangle(drasaVo.Entity entity)
		{
			// Expects an ISize entity; both callers reach it only after the ISize test.
			return new RectangleF(entity.Location,
				(entity as drasaVo.ISize).Size);
		}

		private void SetRectangle(drasaVo.Entity entity, RectangleF rectangle)
		{
			entity.Location = rectangle.Location;
			(entity as drasaVo.ISize).Size = rectangle.Size;
		}

		/// <summary>
		/// Entities that are not an AngleEntity count as unrotated.
		/// </summary>
		private float GetAngle(drasaVo.Entity entity)
		{
			drasaVo.AngleEntity angleEntity = entity as drasaVo.AngleEntity;

			if (angleEntity != null)
				return angleEntity.Angle;

			return 0f;
		}

		/// <summary>
		/// For a rotated entity the cursor is turned by -angle about Location into the unrotated
		/// frame, the rectangle is normalized from Location to that point, and the new location is
		/// turned back by angle. At angle 0 the cursor is used as is.
		/// </summary>
		private RectangleF CalcNewRectangle(drasaVo.Entity entity, PointF currentPoint)
		{
			RectangleF rectangle = GetRectangle(entity);
			float angle = GetAngle(entity);

			if (angle != 0)
				currentPoint = drasaVo.Geometry.RotatePoint(currentPoint, rectangle.Location, -angle);

			RectangleF newRect = drasaVo.Geometry.NormalizeRectangle(rectangle.X, rectangle.Y,
				currentPoint.X, currentPoint.Y);

			if (angle != 0)
				newRect.Location = drasaVo.Geometry.RotatePoint(newRect.Location, entity.Location, angle);

			return newRect;
		}
			
		/// <summary>
		/// Cursor minus dragged vertex; e.g. vertex (4, 4) and cursor (6, 1) give (2, -3).
		/// </summary>
		private SizeF CalcOffset(drasaVo.PointsEntity entity)
		{
			PointF cursorPoint = MouseInput.DraftCursorPoint;
			PointF draggedPoint = entity[DraggedPointIndex];
			SizeF offset = new SizeF(cursorPoint.X - draggedPoint.X, cursorPoint.Y - draggedPoint.Y);
			return offset;
		}

		/// <summary>
		/// The angle is the cursor's Y minus the dragged vertex's Y in draft units, and X plays no
		/// part; e.g. vertex Y 10 and cursor Y 25 give 15.
		/// </summary>
		private float CalcAngle(drasaVo.PointsEntity entity)
		{
			PointF cursorPoint = MouseInput.DraftCursorPoint;
			float angle = cursorPoint.Y - entity[DraggedPointIndex].Y;
			return angle;
		}

		private void InitHelpersForeground()
		{
			_helpersForeground = new drasaVo.PenForeground()
			{
				Color = _editor.HelpersPen.Color,
				Style = _editor.HelpersPen.DashStyle
			};
		}
		
		//Properties-------------------------------
		private MouseInput MouseInput
		{
			// Read from the editor on each access, so the cursor points used above are current.
			get { return _editor.MouseInput; }
		}

		private DraftEdit DraftEdit
		{
			get { return _editor.DraftEdit; }
		}
	}
}

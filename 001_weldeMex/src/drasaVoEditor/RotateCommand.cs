/*
 * Rotates the edited entities about a center point by an angle, taking both from two input steps.
 * OnCommit stores the center and the angle in fields so that undo and redo use the same values: Do
 * rotates by +angle and undo by -angle. During input, the preview angle comes from the cursor,
 * measured against the first entity's location. DoDraw and MouseMove both use it, to draw helper
 * lines with temporarily rotated entities and to show the angle in the command argument.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using weldeMex.drasaVo;

namespace weldeMex.drasaVoEditor
{
	public class RotateCommand : EditCommand
	{
		/// <summary>
		/// These are filled only in OnCommit; OnUndo and OnRedo depend on them.
		/// </summary>
		private PointF center;
		private Single angle;

		/// <summary>
		/// Создает команду
		/// </summary>
		/// <param name="draftEdit">Редактор чертежей, в котором будет выполняться команда</param>
		public RotateCommand(DraftEdit draftEdit) : base(draftEdit, Command.ID_ROTATE) { }

		protected override void CreateInputs()
		{
			base.CreateInputs();

			this.Inputs.Add(new InputStep("Повернуть. Центр поворота:", new PropertyPoint(), ""));
			this.Inputs.Add(new InputStep("Повернуть. Угол поворота:", new PropertySingle(), ""));
		}

		protected override void OnCommit()
		{
			this.center = ((PropertyPoint)this.Inputs[0].Property).Value;
			this.angle = ((PropertySingle)this.Inputs[1].Property).Value;
			Do();

			base.OnCommit();
		}

		protected override void OnUndo()
		{
			// Undo rotates about the same center by the negated angle.
			foreach (Entity entity in this.Entities)
				entity.Rotate(this.center, -this.angle);

			base.OnUndo();
		}

		protected override void OnRedo()
		{
			Do();

			base.OnRedo();
		}

		private void Do()
		{
			foreach (Entity entity in this.Entities)
				entity.Rotate(this.center, this.angle);
		}

		protected override void DoDraw(Graphics graphics, Matrix matrix)
		{
			// The preview uses the angle from the cursor, not the value of the angle step; an
			// angle of 0 draws nothing.
			Single realAngle = CalcAngle();
			if (realAngle != 0)
			{
				PointF realCenter = ((PropertyPoint)this.Inputs[0].Property).Value;
				PointF center = this.DraftEdit.PointToView(realCenter);
				PointF mousePosition = this.DraftEdit.PointToView(this.Editor.MouseInput.DraftCursorPoint);

				// если курсор слишком близко к центру поворота, предпросмотр не рисуется
				Single distance = Geometry.CalcDistance(center, mousePosition);
				Single step = Geometry.CalcDistance(center, mousePosition);

				// The preview is drawn only when the cursor is more than 10 view units from the
				// center.
				if (step > 10)
					foreach (Entity entity in this.Entities)
					{
						PointF realPoint = entity.Location;
						PointF point = this.DraftEdit.PointToView(realPoint);
						
						// One helper line runs to the entity's location and one to where that
						// location ends up after rotation.
						graphics.DrawLine(this.Editor.HelpersPen, point.X, point.Y, center.X, center.Y);
						point = Geometry.RotatePoint(point, center, realAngle);
						graphics.DrawLine(this.Editor.HelpersPen, point.X, point.Y, center.X, center.Y);

						// The entity is rotated, rendered and rotated back, so the preview leaves
						// it where it was.
						entity.Rotate(realCenter, realAngle);
						entity.Render(graphics, matrix);
						entity.Rotate(realCenter, -realAngle);
					}
			}
		}

		public override void MouseMove(PointF point, MouseEventArgs e)
		{
			if (IsEnoughInfo())
				this.Editor.SetCommandArgument(Helper.Format(this.CalcAngle()));
		}

		/// <summary>
		/// Рассчитывает угол поворота
		/// </summary>
		private Single CalcAngle()
		{
			PointF realCenter = ((PropertyPoint)this.Inputs[0].Property).Value;

			// The first entity's location is the reference: if it lies at 30 degrees from the
			// center and the cursor at 100, the result is 70 before normalization. At least one
			// entity must exist.
			Single angle0 = Geometry.CalcAngle(realCenter, this.Entities[0].Location);
			Single angle1 = Geometry.CalcAngle(realCenter,
				this.Editor.MouseInput.DraftCursorPoint);
			angle1 -= angle0;
			angle1 = Geometry.NormalizeAngle(angle1);
			
			return angle1;
		}
	}
}

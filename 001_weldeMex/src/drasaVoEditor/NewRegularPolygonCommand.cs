/*
 * Builds a regular polygon from three inputs: a center, a side count that defaults to 6, and a
 * point on its circle. Next copies the side count and the radius into the polygon entity as each
 * of the last two steps is finished. While either of those two steps is active, PreEntityDraw
 * draws a helper preview of spokes and the circle. The polygon's Location is read as the center,
 * but this class never sets it.
 */
using System;
using weldeMex.drasaVo;
using System.Drawing;

namespace weldeMex.drasaVoEditor
{
	/// <summary>
	/// Команда, создающая правильный многоугольник
	/// </summary>
	public class NewRegularPolygonCommand : NewEntityCommand
	{
		/// <summary>
		/// Создает команду
		/// </summary>
		/// <param name="draftEdit">Редактор чертежей, в котором будет выполняться команда</param>
		public NewRegularPolygonCommand(DraftEdit draftEdit) : base(draftEdit, 5) { }

		protected override void CreateInputs()
		{
			base.CreateInputs();

			this.Inputs.Add(new InputStep("Центр:", new PropertyPoint(), ""));
			this.Inputs.Add(new InputStep("Количество сторон:", new PropertyInt32() { Value = 6 }, "6"));
			this.Inputs.Add(new InputStep("Точка окружности:", new PropertyPoint(), ""));
		}

		/// <summary>
		/// Переводит команду на следующий шаг
		/// </summary>
		public override void Next()
		{
			switch (this.Inputs.CurrentIndex)
			{
				case 1: // количество сторон
					// The case is the index of the step being finished, so index 1 takes the
					// entered side count.
					this.Polygon.VertexCount = ((PropertyInt32)this.Inputs[1].Property).Value;
					break;
				case 2: // точка окружности
					// The radius comes from the center and the clicked circle point.
					this.Polygon.Radius = Geometry.CalcRadius(this.Polygon.Location, ((PropertyPoint)this.Inputs[2].Property).Value);
					break;
			}

			base.Next();
		}

		protected override void PreEntityDraw(Graphics graphics)
		{
			switch (Inputs.CurrentIndex)
			{
				case 1: // количество сторон
				case 2: // точка окружности
					// During both steps the radius follows the cursor, so the preview circle moves
					// even while the side count is being typed; step 2 replaces it with the
					// clicked value.
					this.Polygon.Radius = Geometry.CalcRadius(this.Polygon.Location, this.Editor.MouseInput.DraftCursorPoint);

					PointF center = this.DraftEdit.PointToView(this.Polygon.Location);
					float radius2 = this.Polygon.Radius * this.DraftEdit.Scale;
					// The first spoke points straight up from the center and is 3% longer than the
					// radius, so the spokes reach past the circle.
					PointF p2 = new PointF(center.X, center.Y - radius2 * 1.03f);

					// For 6 sides this gives 60 degrees between spokes; with a count of 0 the loop
					// draws nothing.
					Single angle = 360.0f / this.Polygon.VertexCount;
					for (int i = 0; i < this.Polygon.VertexCount; i++)
					{
						graphics.DrawLine(this.Editor.HelpersPen, center, p2);
						p2 = Geometry.RotatePoint(p2, center, angle);
					}

					RectangleF rect2 = new RectangleF(center.X - radius2, center.Y - radius2, 2 * radius2, 2 * radius2);
					graphics.DrawEllipse(this.Editor.HelpersPen, rect2);
					break;
			}
		}

		/// <summary>
		/// Возвращает правильный многоугольник, создаваемый данной командой
		/// </summary>
		private RegularPolygon Polygon
		{
			get {return (RegularPolygon)this.Entity;}
		}
	}
}

/*
 * Moves the chosen entities by the offset between two picked points, with ortho correction of the
 * second point when ortho is on. Commit stores the offset in dx and dy, undo applies its negative,
 * and redo applies it again. DoDraw previews the move by shifting each entity to the cursor,
 * rendering it and shifting it back.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using weldeMex.drasaVo;
#nullable disable
namespace weldeMex.drasaVoEditor;

public class MoveCommand : EditCommand
{
	private float dx;

	private float dy;

	public MoveCommand(DraftEdit draftEdit)
		: base(draftEdit, 22)
	{
	}

	protected override void CreateInputs()
	{
		base.CreateInputs();
		Inputs.Add(new InputStep("Переместить. Первая точка:", new PropertyPoint(), ""));
		InputStep inputStep = new InputStep("Переместить. Вторая точка:", new PropertyPoint(), "");
		// Only the second point may be ortho-constrained; the first point is the fixed reference.
		inputStep.CanBeOrtho = true;
		Inputs.Add(inputStep);
	}

	protected override void OnCommit()
	{
		PointF value = ((PropertyPoint)Inputs[0].Property).Value;
		PointF point = ((PropertyPoint)Inputs[1].Property).Value;
		if (Editor.Ortho)
		{
			point = CorrectOrthoPoint(point);
		}
		// First point (1,2) and second point (4,6) give dx=3 and dy=4.
		dx = point.X - value.X;
		dy = point.Y - value.Y;
		Do();
		base.OnCommit();
	}

	protected override void OnUndo()
	{
		Entity[] entities = Entities;
		foreach (Entity entity in entities)
		{
			entity.Move(0f - dx, 0f - dy);
		}
		base.OnUndo();
	}

	protected override void OnRedo()
	{
		Do();
		base.OnRedo();
	}

	private void Do()
	{
		Entity[] entities = Entities;
		foreach (Entity entity in entities)
		{
			entity.Move(dx, dy);
		}
	}

	protected override void DoDraw(Graphics graphics, Matrix matrix)
	{
		PointF value = ((PropertyPoint)Inputs[0].Property).Value;
		PointF pointF = Editor.MouseInput.DraftCursorPoint;
		if (Editor.Ortho)
		{
			pointF = CorrectOrthoPoint(pointF);
		}
		// The offset is taken in draft coordinates, before the two points are converted to view
		// coordinates for the guide line.
		float num = pointF.X - value.X;
		float num2 = pointF.Y - value.Y;
		value = DraftEdit.PointToView(value);
		pointF = DraftEdit.PointToView(pointF);
		graphics.DrawLine(Editor.HelpersPen, value.X, value.Y, pointF.X, pointF.Y);
		Entity[] entities = Entities;
		foreach (Entity entity in entities)
		{
			// The move and the reverse move are paired, so after the preview each entity is back
			// at its committed position.
			entity.Move(num, num2);
			entity.Render(graphics, matrix);
			entity.Move(0f - num, 0f - num2);
		}
	}
}

/*
 * Scales the edited entities about a chosen centre by a factor, with a live preview while the
 * mouse moves. Undo applies the reciprocal of the factor and redo reapplies it, so both rely on
 * the centre and factor fields stored at commit.
 */
using System.Drawing;
using weldeMex.drasaVo;
using weldeMex.KS;
using System.Windows.Forms;
using System.Drawing.Drawing2D;

namespace weldeMex.drasaVoEditor
{
	#pragma warning disable 419
	public class ScaleCommand : EditCommand
	{
		private PointF center;
		private float scale;

		public ScaleCommand(DraftEdit draftEdit)
			: base(draftEdit, 25)
		{}

		protected override void CreateInputs()
		{
			base.CreateInputs();
			Inputs.Add(new InputStep("Масштабировать. Центр:", new PropertyPoint(), ""));
			Inputs.Add(new InputStep("Масштабировать. Масштаб:", new PropertySingle() { Min = 0.001f }, ""));
		}

		protected override void OnCommit()
		{
			center = ((PropertyPoint)Inputs[0].Property).Value;
			scale = ((PropertySingle)Inputs[1].Property).Value;
			Do();
			base.OnCommit();
		}

		protected override void OnUndo()
		{
			foreach (Entity entity in Entities)
			{
				entity.Scale(center, 1f / scale);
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
			foreach (Entity entity in Entities)
			{
				entity.Scale(center, scale);
			}
		}

		public override void MouseMove(PointF point, MouseEventArgs e)
		{
			if (IsEnoughInfo())
			{
				float scale = CalcScale();
				Editor.SetCommandArgument(Helper.Format(scale));
			}
		}

		protected override void DoDraw(Graphics graphics, Matrix matrix)
		{
			float scale = CalcScale();
			// The preview scales each entity, renders it, then scales it back by the reciprocal.
			// Infinite, NaN or zero factors are skipped, since their reciprocal would not restore
			// the entity.
			if (float.IsInfinity(scale) || float.IsNaN(scale) || scale == 0f) return;
			PointF center = ((PropertyPoint)Inputs[0].Property).Value;
			foreach (Entity entity in Entities)
			{
				entity.Scale(center, scale);
				entity.Render(graphics, matrix);
				entity.Scale(center, 1f / scale);
			}
		}

		/// <summary>
		/// The preview factor is the cursor's Y divided by the centre's Y, with the cursor's Y
		/// clamped to at least 1: centre Y 50 and cursor Y 100 give a factor of 2.
		/// </summary>
		private float CalcScale()
		{
			float y0 = ((PropertyPoint)Inputs[0].Property).Value.Y;
			PointF pt = Editor.MouseInput.DraftCursorPoint;
			float y = pt.Y;
			if (y < 1) y = 1;
			return y / y0;
		}
	}
}

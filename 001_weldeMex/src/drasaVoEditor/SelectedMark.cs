/*
 * Draws selection handles from a lazily created singleton that holds three 8x8 bitmaps (red, blue,
 * goldenrod) indexed by Mark. For each entity, the location gets a red mark and key points get
 * blue marks. A linear gradient gets a gold line with gold ends, and a path gradient center gets a
 * gold mark. PaintMarksBitmap draws the whole selection into a transparent bitmap the size of
 * draftEdit.Rectangle, shifted by the rectangle's origin. DrawSelection and DrawGradient draw with
 * no offset.
 */
using weldeMex.drasaVo;
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
#nullable disable
namespace weldeMex.drasaVoEditor;

public class SelectedMark
{
	private Bitmap[] _marks;

	private static SelectedMark _instance;

	public static SelectedMark Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new SelectedMark();
			}
			return _instance;
		}
	}

	private SelectedMark()
	{
		_marks = new Bitmap[3];
		// The 7x7 fill leaves the last row and column of the 8x8 bitmap unpainted.
		_marks[0] = new Bitmap(8, 8);
		using (Graphics graphics = Graphics.FromImage(_marks[0]))
		{
			graphics.FillRectangle(Brushes.Red, 0, 0, 7, 7);
		}
		_marks[1] = new Bitmap(8, 8);
		using (Graphics graphics2 = Graphics.FromImage(_marks[1]))
		{
			graphics2.FillRectangle(Brushes.Blue, 0, 0, 7, 7);
		}
		_marks[2] = new Bitmap(8, 8);
		using Graphics graphics3 = Graphics.FromImage(_marks[2]);
		graphics3.FillRectangle(Brushes.Goldenrod, 0, 0, 7, 7);
	}

	public void DrawMark(Graphics graphics, PointF point, Mark mark)
	{
		// The point is rounded, then moved 3 pixels up and left. A point of (100.4, 50.6) draws at
		// (97,48), which puts the 7-pixel square's center on (100,51).
		graphics.DrawImageUnscaled(_marks[(int)mark], (int)Math.Round(point.X) - 3, (int)Math.Round(point.Y) - 3);
	}

	public void DrawSelection(Graphics graphics, DraftEdit draftEdit, Entity entity)
	{
		DrawEntitySelection(graphics, draftEdit, entity, SizeF.Empty);
	}

	public void DrawGradient(Graphics graphics, DraftEdit draftEdit, Entity entity)
	{
		GradientBackground gradientBackground = entity.Background as GradientBackground;
		// Drawn straight on the control (as while a gradient point is dragged), so no marks-bitmap
		// offset.
		DrawGradientLine(graphics, draftEdit.PointToView(gradientBackground.Point1), draftEdit.PointToView(gradientBackground.Point2));
	}

	private void DrawGradientLine(Graphics graphics, PointF pt, PointF pt2)
	{
		graphics.DrawLine(Pens.Gold, pt.X, pt.Y, pt2.X, pt2.Y);
		DrawMark(graphics, pt, Mark.gold);
		DrawMark(graphics, pt2, Mark.gold);
	}

	public Bitmap PaintMarksBitmap(DraftEdit draftEdit)
	{
		float width = draftEdit.Rectangle.Width;
		float height = draftEdit.Rectangle.Height;
		// A zero width or height returns null and no bitmap is made; fractional sizes are
		// truncated to int.
		if (width != 0f && height != 0f)
		{
			Bitmap bitmap = new Bitmap((int)width, (int)height);
			using Graphics graphics = Graphics.FromImage(bitmap);
			graphics.Clear(Color.Transparent);
			// The offset maps view coordinates into the bitmap. With the rectangle at (20,30), a
			// view point (25,40) lands at (5,10).
			SizeF offset = new SizeF(0f - draftEdit.Rectangle.X, 0f - draftEdit.Rectangle.Y);
			foreach (Entity item in draftEdit.Selection)
			{
				DrawEntitySelection(graphics, draftEdit, item, offset);
			}
			return bitmap;
		}
		return null;
	}

	private void DrawEntitySelection(Graphics graphics, DraftEdit draftEdit, Entity entity, SizeF offset)
	{
		PointF point = draftEdit.PointToView(entity.Location);
		point += offset;
		DrawMark(graphics, point, Mark.red);
		PointF[] keyPoints = Helper.GetKeyPoints(entity);
		// An entity with no key points gets only its red location mark.
		if (keyPoints != null)
		{
			for (int i = 0; i < keyPoints.Length; i++)
			{
				DrawMark(graphics, draftEdit.PointToView(keyPoints[i]) + offset, Mark.blue);
			}
		}
		if (entity.Background is GradientBackground gradientBackground)
		{
			DrawGradientLine(graphics, draftEdit.PointToView(gradientBackground.Point1) + offset, draftEdit.PointToView(gradientBackground.Point2) + offset);
		}
		if (entity.Background is PathGradientBackground pathGradientBackground)
		{
			DrawMark(graphics, draftEdit.PointToView(pathGradientBackground.Center) + offset, Mark.gold);
		}
	}
}

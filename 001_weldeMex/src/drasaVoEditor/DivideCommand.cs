using System;
using System.Windows.Forms;
using System.Drawing;
using weldeMex.drasaVo;
using System.Drawing.Drawing2D;

namespace weldeMex.drasaVoEditor
{
	/// <summary>
	/// Команда, разрывающая линии
	/// </summary>
	public class DivideCommand : EditCommand
	{
		#region Свойства
		/// <summary>
		/// Объект, по которому был указан разрыв
		/// </summary>
		private Entity _object;
		/// <summary>
		/// Вторая часть объекта, на который указывал разрыв
		/// </summary>
		protected Entity _part2;
		/// <summary>
		/// Объект, по которому был указан разрыв до того, как был разорван (одна из его частей расположена в массиве Entities)
		/// </summary>
		protected Entity _source;

		public override bool IsChangingSelection
		{
			get { return true; }
		}
		#endregion Свойства

		#region Методы
		/// <summary>
		/// Создает команду
		/// </summary>
		/// <param name="draftEdit">Редактор чертежей, в котором будет выполняться команда</param>
		public DivideCommand(DraftEdit draftEdit)
			: base(draftEdit, Command.ID_DIVIDE) { }

		public override Command Clone()
		{
			return new DivideCommand(this.DraftEdit);
		}

		protected override void OnCommit()
		{
			base.OnCommit();
			// After the split, both halves are selected.
			this.DraftEdit.Selection.Select(new Entity[] { this._object, this._part2 });
		}

		protected override void OnUndo()
		{
			// Undo and redo both swap the line's current nodes with the stored copy, then remove
			// or re-insert the second part.
			RestorePrevious();
			this._part2.Layer.RemoveAt(this._part2.Index);
		}

		protected override void OnRedo()
		{
			RestorePrevious();
			this._object.Layer.Insert(this._object.Index + 1, this._part2);
		}

		/// <summary>
		/// Добавляет в список ввода запросы новой команды
		/// </summary>
		protected override void CreateInputs()
		{
			base.CreateInputs();

			InputStep step =
				new InputStep("Укажите точку разрыва (Escape - отмена):", new PropertyPoint(), "");
			// The point is accepted only if it actually splits a line, so a click away from any
			// node is rejected.
			step.CheckValue += new CheckValueEventHandler(CheckPoint);
			this.Inputs.Add(step);
		}

		private void CheckPoint(object sender, CheckValueEventArgs e)
		{
			e.OK = false;
			// The point is converted to view pixels because node hit testing is done in screen
			// coordinates.
			if (TryDivide(this.DraftEdit.PointToView((PointF)e.Value)))
				e.OK = true;
		}

		private Boolean TryDivide(PointF point)
		{
			Int32 index = -1;
			Line line;
			foreach (Entity entity in Entities)
			{
				switch (entity.Type)
				{
					// Only lines, polylines and meshes are split, at the first node under the
					// point.
					case Entity.ENTITY_LINE:
					case Entity.ENTITY_PLINE:
					case Entity.ENTITY_CURVE:
						line = entity as Line;
						if (IsOverPoint(line, point, ref index))
						{
							// The copy taken before splitting is what undo restores.
							this._source = entity.Clone();
							this._object = entity;
							DivideLine(line, index);
							return true;
						}
						break;
				}

			}
			return false;
		}

		private Boolean IsOverPoint(Line line, PointF point, ref Int32 pointIndex)
		{
			// начинаем поиск с конца - чтобы сложнооснывающиеся линии рвались в последнем узле
			// последний узел пропускаем - иначе пришлось бы постоянно вычитать единицу без нужды
			for (Int32 i = line.Closed ? line.Count - 1 : line.Count - 2; i > 0; i--)
				if (Helper.IsOverPoint(this.DraftEdit.PointToView(line[i]), point.X, point.Y))
				{
					pointIndex = i;
					return true;
				}

			return false;
		}

		/// <summary>
		/// Делит линию
		/// </summary>
		/// <param name="line">Линия</param>
		/// <param name="pointIndex">Индекс узла линии, по которому следует разорвать</param>
		private void DivideLine(Line line, Int32 pointIndex)
		{
			this._part2 = null;
			Pline pline = line as Pline;
			if (pline != null)
				DoDividePline(pline, pointIndex);
			else DoDivideLine(line, pointIndex);

			// The second part goes just after the first in the layer, keeping the drawing order.
			line.Layer.Insert(line.Index + 1, this._part2);
		}

		private void DoDividePline(Pline pline, Int32 pointIndex)
		{
			PlineSegment[] segments = pline.GetSegments();

			// The polyline is opened and cleared; the segments saved before this are used to
			// rebuild both parts.
			pline.Closed = false;
			pline.Clear();

			// The clone is made after clearing, so it carries the same properties but not the old
			// nodes.
			Pline pline2 = (Pline)pline.Clone(); // линия с одним единственным нормальным узлом
			this._part2 = pline2;

			// Segments up to the split node rebuild the first part; the split node becomes the
			// start of the second part.
			for (Int32 i = 0; i < pointIndex; i++)
			{
				PlineSegment seg = segments[i];
				pline.AddSegment(seg.Point2, seg.StartWidth, seg.EndWidth, seg.Bulge);
			}
			// новая точка между разрывами
			pline2.Location = segments[pointIndex].Point1;

			// начинается со второго узла - первый входит в линию
			// линия 1 разорвана, парные ей узлы - линия 2
			for (Int32 i = pointIndex; i < segments.Length; i++)
			{
				PlineSegment seg = segments[i];
				pline2.AddSegment(seg.Point2, seg.StartWidth, seg.EndWidth, seg.Bulge);
			}
		}

		private void DoDivideLine(Line line, Int32 pointIndex)
		{
			RectangleF[] lines = line.GetLines();

			line.Closed = false;
			line.Clear();

			Line line2 = (Line)line.Clone(); // линия с одним единственным нормальным узлом
			this._part2 = line2;

			for (Int32 i = 0; i < pointIndex; i++)
			{
				RectangleF rect = lines[i];
				// Each segment is stored as a rectangle whose Location is the start point and
				// Width/Height the end point.
				line.AddVertex(new PointF(rect.Width, rect.Height));
			}
			// новая точка между разрывами
			line2.Location = lines[pointIndex].Location;

			// начинается со второго узла - первый входит в линию
			// линия 1 разорвана, парные ей узлы - линия 2
			for (Int32 i = pointIndex; i < lines.Length; i++)
			{
				RectangleF rect = lines[i];
				line2.AddVertex(new PointF(rect.Width, rect.Height));
			}
		}

		private void RestorePrevious()
		{
			// The current state is copied before restoring, so the next undo or redo can swap back
			// to it.
			Entity clone = this._object.Clone(); // клон должен быть перед вызовом DoRestore, чтобы не было цикла
			Pline pline = this._object as Pline;
			if (pline != null)
				DoRestorePline(pline);
			else
				DoRestoreLine(this._object as Line);

			this._source = clone;
		}

		private void DoRestorePline(Pline pline)
		{
			pline.Clear();
			Pline src = this._source as Pline;
			src.GetSegments();
			// Starts at 1 because node 0 survives Clear as the line's location.
			for (Int32 i = 1; i < src.Count; i++)
				pline.AddVertex(src[i]);

			pline.Closed = src.Closed;
			// Widths and bulges are copied after Closed is set, because closing can change the
			// number of segments.
			for (Int32 i = 0; i < src.SegmentBulges.Count; i++)
			{
				pline.SegmentBulges[i] = src.SegmentBulges[i];
				pline.SegmentStartWidths[i] = src.SegmentStartWidths[i];
				pline.SegmentEndWidths[i] = src.SegmentEndWidths[i];
			}
		}

		private void DoRestoreLine(Line line)
		{
			line.Clear();
			Line src = this._source as Line;
			for (Int32 i = 1; i < src.Count; i++)
				line.AddVertex(src[i]);
			line.Closed = src.Closed;
		}
		#endregion Методы
	}
}

/*
 * Builds a polyline from step-by-step user input: a first point, then further points in line or
 * arc mode, with optional start and end widths entered between points. Each confirmed step appends
 * a snapshot of the mode flags to _stepSettings and adds a new pending InputStep whose hint and
 * property match those flags. ConstructPline reads the hint strings as step tags and rebuilds the
 * polyline from scratch on every draw. UndoStep and RedoStep move steps and snapshots between the
 * live lists and the parallel undo lists. Esc ends input with a commit or a rollback.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using weldeMex;
using weldeMex.drasaVo;

namespace weldeMex.drasaVoEditor
{
	public class NewPlineCommand : NewEntityCommand
	{
		/// <summary>
		/// These hint texts double as step types: ConstructPline and UndoStep compare hints against
		/// these constants, so changing a string changes how its steps are read.
		/// </summary>
		private const string WIDTH1_STRING = "Начальная толщина сегмента (Esc - отмена):";
		private const string WIDTH2_STRING = "Конечная толщина сегмента (Esc - отмена):";
		private const string LINEMODE_STRING = "Следующая точка (1 - дуга, 2 - толщина, Esc - конец ввода):";
		private const string ARCMODE_STRING = "Следующая точка (1 - прямая, 2 - толщина, Esc - конец ввода):";

		private bool _arcMode;

		private bool _width1Needed;
		private bool _width2Needed;
		private float _width1;
		private float _width2;

		private List<InputStep> _undoSteps;
		private List<StepSettings> _undoStepSettings;
		/// <summary>
		/// Entry n is the flag snapshot taken when step n was confirmed, so while a step is pending
		/// its count is Inputs.Count minus one.
		/// </summary>
		private List<StepSettings> _stepSettings = new List<StepSettings>();

		public NewPlineCommand(DraftEdit draftEdit)
			: base(draftEdit, Command.ID_NEW_PLINE)
		{
		}

		public override Command Clone()
		{
			return new NewPlineCommand(this.DraftEdit);
		}

		protected override void CreateInputs()
		{
			base.CreateInputs();
			this.Inputs.Add(new InputStep("Первая точка (Esc - отмена):",
				new PropertyPoint(), String.Empty));
		}

		public override void Next()
		{
			// The confirmed value is read before the flags advance: a width1 step leads to a
			// width2 step, which leads back to a point step.
			if (_width1Needed)
			{
				_width1 = ((PropertySingle)Inputs.Current).Value;
				_width1Needed = false;
				_width2Needed = true;
			}
			else if (_width2Needed)
			{
				_width2 = ((PropertySingle)Inputs.Current).Value;
				_width2Needed = false;
			}

			if (Inputs.CurrentIndex != -1)
			{
				StoreStepSettings();
				AddNewInputStep();
			}

			base.Next();

			// Any new input drops the redo history.
			_undoSteps = null;
			_undoStepSettings = null;
		}

		public override void UndoStep()
		{
			// Example: after three confirmed steps Inputs holds four entries and _stepSettings
			// three; i is 3, so the pending Inputs[3] is removed, Inputs[2] becomes pending again
			// and a clone of it is kept for redo.
			int i = _stepSettings.Count;
			if (i > 0)
			{
				if (_undoSteps == null) _undoSteps = new List<InputStep>();
				Inputs.RemoveAt(i--);
				_undoSteps.Add(Inputs[i].Clone());

				if (_undoStepSettings == null) _undoStepSettings = new List<StepSettings>();
				StepSettings settings = _stepSettings[i];
				_undoStepSettings.Add(settings);

				_stepSettings.RemoveAt(i);
				RestoreSettings(settings);
				// The snapshot holds the flags for the step after Inputs[i]; the step that is
				// pending again asks for what its hint says.
				_width1Needed = Inputs[i].Hint == WIDTH1_STRING;
				_width2Needed = Inputs[i].Hint == WIDTH2_STRING;
			}
			base.UndoStep();
		}

		public override void RedoStep()
		{
			if (Inputs.CanRedo)
			{
				// _undoSteps and _undoStepSettings act as parallel stacks; their last entries
				// belong to the most recently undone step.
				int i = _undoStepSettings.Count - 1;
				StepSettings settings = _undoStepSettings[i];
				_undoStepSettings.RemoveAt(i);
				_stepSettings.Add(settings);

				RestoreSettings(settings);

				// The pending step gets back the value it held when it was undone.
				Property p = Inputs[Inputs.Count - 1].Property;
				if (p is PropertyPoint)	((PropertyPoint)p).Value = ((PropertyPoint)_undoSteps[i].Property).Value;
				else ((PropertySingle)p).Value = ((PropertySingle)_undoSteps[i].Property).Value;

				_undoSteps.RemoveAt(i--);
				// If more undone steps remain, the previous one comes back as the pending step;
				// otherwise a fresh step is built from the restored flags.
				if (i >= 0)
				{
					Inputs.Add(_undoSteps[i].Clone());
				}
				else
				{
					AddNewInputStep();
				}
				base.RedoStep();
			}
		}

		public override void KeyDown(KeyEventArgs e, string text)
		{
			switch (e.KeyCode)
			{
				case Keys.Return: // Enter
					switch (text)
					{
						// Arc mode toggles even during width entry; the replacement step is still
						// a width step because CreateInputStep checks the width flags first.
						case "1": // arc / line
							_arcMode = !_arcMode;
							ResetMode();
							e.Handled = true;
							break;

						case "2": // width
							// Ignored while widths are already being entered.
							if (!_width1Needed && !_width2Needed)
							{
								_width1Needed = true;
								ResetMode();
								e.Handled = true;
							}
							break;
					}
					break;

				case Keys.Escape: // Esc
					// The first Esc only cancels width entry; another Esc ends the polyline.
					if (_width1Needed || _width2Needed)
					{
						_width1Needed = _width2Needed = false;
						ResetMode();
						e.Handled = true;
					}
					else
					{
						ConstructPline();
						// Drops the vertex added for the pending cursor point; with fewer than two
						// vertices left, no polyline is created.
						Pline.RemoveLastVertex();
						if (Pline.Count > 1)
						{
							Commit();
						}
						else
						{
							Rollback();
						}
						e.Handled = true;
					}
					break;
			}

			base.KeyDown(e, text);
		}

		private void ResetMode()
		{
			// Swaps the pending step for one whose hint and property match the changed flags.
			RemoveLastInputStep();
			AddNewInputStep();
			DoOnNext();
		}

		private void RemoveLastInputStep()
		{
			Inputs.RemoveAt(Inputs.Count - 1);
		}

		private void AddNewInputStep()
		{
			Inputs.Add(CreateInputStep());
			if (_width1Needed || _width2Needed)
			{
				Inputs.Mode = InputMode.@float;
			}
			else
			{
				// Point steps start at the current cursor position.
				Inputs.Mode = InputMode.point;
				((PropertyPoint)Inputs[Inputs.Count - 1].Property).Value = Editor.MouseInput.DraftCursorPoint;
			}
		}

		private InputStep CreateInputStep()
		{
			if (_width1Needed)
			{
				// Width steps default to the previous width, formatted with the editor's number
				// format, and carry a Min of 0.
				return new InputStep(WIDTH1_STRING, new PropertySingle() { Min = 0f }, _width1.ToString(Editor.NumberFormat));
			}
			else if (_width2Needed)
			{
				return new InputStep(WIDTH2_STRING, new PropertySingle() { Min = 0f }, _width2.ToString(Editor.NumberFormat));
			}
			else if (_arcMode)
			{
				return new InputStep(ARCMODE_STRING, new PropertyPoint(), String.Empty);
			}
			return new InputStep(LINEMODE_STRING, new PropertyPoint(), String.Empty);
		}

		private void StoreStepSettings()
		{
			// Runs after Next has advanced the flags, so the snapshot describes the step about to
			// be added.
			_stepSettings.Add(new StepSettings()
			{
				width1Needed = _width1Needed,
				width2Needed = _width2Needed,
				width1 = _width1,
				width2 = _width2,
				arcMode = _arcMode
			});
		}

		private void RestoreSettings(StepSettings settings)
		{
			_width1Needed = settings.width1Needed;
			_width2Needed = settings.width2Needed;
			_width1 = settings.width1;
			_width2 = settings.width2;
			_arcMode = settings.arcMode;
		}

		protected override void DoDraw(Graphics graphics, Matrix matrix)
		{
			ConstructPline();
			Pline.Render(graphics, matrix);
		}

		protected override void ClearGarbage()
		{
			base.ClearGarbage();
			_undoSteps = null;
			_undoStepSettings = null;
			_stepSettings = null;
		}

		private float CalcBulge(PointF point1, PointF point2)
		{
			// последний заданный bulge
			// lastBulge = 2 * atan2(p1.y - p0.y, p1.x - p0.x) - lastBulge

			// текущий bulge
			// angle = atan2(point2.y - point1.y, point2.x - point1.x)
			// angleFI = 2 * (angle - lastBulge)
			// radius = Math.Sqrt((point2.x - point1.x)^2 + (point2.y - point1.y)^2) / 2 / Math.Sin(angleFI / 2)
			
			if (_arcMode)
			{
				// Holds the tangent direction in radians at the end of the polyline built so far;
				// with no segments it stays 0, pointing along +X.
				double lastBulge = 0;

				PointF p0 = new PointF(),
					p1 = new PointF();
				float bulge = 0f;
				foreach (PlineSegment segment in Pline.GetSegments())
				{
					p0 = segment.Point1;
					bulge = segment.Bulge;
					p1 = segment.Point2;
					
					float x = p1.X - p0.X,
						  y = p1.Y - p0.Y;
					
					// A straight segment leaves its chord direction as the tangent; an arc mirrors
					// the incoming tangent about its chord: 2 × chord angle − previous tangent.
					if (bulge == 0f)
					{
						lastBulge = Math.Atan2(y, x);
					}
					else
					{
						lastBulge = (float)(2 * Math.Atan2(y, x)) - lastBulge;
					}
				}

				float _deltaX = point2.X - point1.X,
					  _deltaY = point2.Y - point1.Y;
				
				// Example: with tangent 0 and a chord from (0,0) to (1,1), angle is π/4, angleFI
				// is π/2, the radius is √2/2/sin(π/4) = 1 and the bulge is tan(π/8) ≈ 0.414.
				float angle = (float)Math.Atan2(_deltaY, _deltaX);
				// вычисляем угол в радианах между двумя точками
				float angleFI = (float)(2 * (angle - lastBulge));
				
				float radius = (float)(Math.Sqrt(_deltaX * _deltaX + _deltaY * _deltaY) / 2f / Math.Sin(angleFI / 2f));
				// The radius serves only as a check: a zero-length chord gives 0 or NaN, both fail
				// it, and a bulge of 0 is returned.
				if (Math.Abs(radius) > 0f)
				{
					// получаем bulge
					bulge = (float)Math.Tan(angleFI / 4);
					// A bulge whose magnitude is below 1e-7 counts as a straight segment.
					if (Math.Abs(bulge) < 0.0000001) return 0f;
					return bulge;
				}
				
				return 0f;
			}
			return 0f;
		}

		private void ConstructPline()
		{
			// Everything is rebuilt from the inputs on every call, so steps changed by undo, redo
			// or a mode switch show at the next draw.
			Pline.Clear();

			float width1 = 0;
			float width2 = 0;
			PointF lastPoint = PointF.Empty;
			PointF mouseValue = PointF.Empty;

			InputStep currentInputStep = Inputs[Inputs.Count - 1];
			PropertyPoint currentInputStepProperty = currentInputStep.Property as PropertyPoint;
			// проверяем заполнен ли второй точкой и проверяем выбрана ли вторая точка
			bool oneStepOnly = Inputs.Count == 1 || currentInputStepProperty == null;
			// oneStepOnly holds when only the first point exists or the pending step is a width
			// step; lastStepIsPoint holds when the pending step is a point step.
			bool lastStepIsPoint = !oneStepOnly || currentInputStepProperty != null;
			if (lastStepIsPoint)
			{
				mouseValue = currentInputStepProperty.Value;
				// The pending point follows the cursor during the rebuild, and its stored value is
				// put back at the end; with only the first step, the first point is left at the
				// cursor.
				currentInputStepProperty.Value = Editor.MouseInput.DraftCursorPoint;
			}

			for (int step = 0; step < Inputs.Count; step++)
			{
				if (step == 0)
				{
					Pline.Location = ((PropertyPoint)Inputs[0].Property).Value;
					lastPoint = Pline.Location;
				}
				else
				{
					switch (Inputs[step].Hint)
					{
						case WIDTH1_STRING:
							width1 = ((PropertySingle)Inputs[step].Property).Value;
							break;

						case WIDTH2_STRING:
							width2 = ((PropertySingle)Inputs[step].Property).Value;
							break;

						case LINEMODE_STRING:
						case ARCMODE_STRING:
							// _arcMode is also reset from each point step's hint, and CalcBulge
							// reads it on the next line; after the loop it reflects the last point
							// step.
							_arcMode = Inputs[step].Hint == ARCMODE_STRING;
							PointF newPoint = ((PropertyPoint)Inputs[step].Property).Value;

							// Widths carry over: each segment uses the latest width1 and width2
							// entered before it, or 0 until they are set.
							Pline.AddSegment(newPoint, width1, width2, CalcBulge(lastPoint, newPoint));

							lastPoint = newPoint;
							break;
					}
				}
			}

			if (oneStepOnly)
			{
				// While a width is pending, a preview segment to the cursor is still appended.
				PointF cursor = Editor.MouseInput.DraftCursorPoint;
				Pline.AddSegment(cursor, width1, width2, CalcBulge(lastPoint, cursor));
			}
			else if (lastStepIsPoint) // возвращаем значение которое было выбрано мышью
			{
				currentInputStepProperty.Value = mouseValue;
			}
		}

		private Pline Pline
		{
			get { return (Pline)Entity; }
		}

		/// <summary>
		/// Snapshot of the five mode fields, stored once for each confirmed step.
		/// </summary>
		private class StepSettings
		{
			public bool width1Needed;
			public bool width2Needed;
			public float width1;
			public float width2;
			public bool arcMode;
		}
	}
}

/*
 * Drives the step-by-step input of an editor command: each step pairs a prompt with the property
 * that receives the value. Inputs is the ordered list of steps with a cursor that starts before
 * the first step; Next advances it or marks the sequence finished, while UndoStep and RedoStep
 * move it back and forth and SetMode records the kind of input the current step needs. The
 * Check*Input methods validate a point, float, int or string, either through the step's CheckValue
 * handler or through the property's own limits, and store it in the current property. GetValue
 * formats that stored value as text.
 */
using weldeMex.drasaVo;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace weldeMex.drasaVoEditor
{
    /// <summary>
    /// One input step: Hint text, the Property that receives the value, Default text, and an
    /// optional CheckValue handler that takes the place of the built-in range check.
    /// </summary>
    public class InputStep
    {
        public CheckValueEventHandler CheckValue;
        public String Hint {get; set;}
        public Property Property {get; set;}
        public String Default {get; set;}
        public bool CanBeOrtho {get; set;}

        public InputStep(string hint, Property property, String @default)
        {
            Hint = hint;
            Property = property;
            Default = @default;
        }

        /// <summary>
        /// The copy gets its own Property clone, so filling one sequence leaves the other
        /// untouched; the handler delegate is cloned as well, but its targets are still shared.
        /// </summary>
        public InputStep Clone()
        {
            InputStep step = (InputStep)this.MemberwiseClone();
            step.Property = this.Property.Clone();
            if (CheckValue != null) step.CheckValue = (CheckValueEventHandler)CheckValue.Clone();
            return step;
        }
    }

    /// <summary>
    /// OK starts true, so a handler that doesn't touch it accepts the value; a handler may also
    /// replace Value, and the Check*Input methods store that replacement.
    /// </summary>
    public class CheckValueEventArgs : EventArgs
    {
        public bool OK;
        public object Value;
        public CheckValueEventArgs(object value)
        {
            OK = true;
            Value = value;
        }
    }

    public delegate void CheckValueEventHandler(object sender, CheckValueEventArgs e);

    public class Inputs : List<InputStep>
    {
        /// <summary>
        /// Counts UndoStep calls not yet matched by RedoStep; Next and _ClearUndo reset it, so redo
        /// can't move past the step where undoing began.
        /// </summary>
        private int _undoCount = 0;

        /// <summary>
        /// Static, so all Inputs share one format; GetValue passes it to formatting, and it stays
        /// null until it is set.
        /// </summary>
        public static System.Globalization.NumberFormatInfo NumberFormat {get; set;}
        public bool IsFinished {get; set;}
        public int CurrentIndex {get; set;}
        /// <summary>
        /// Both index with CurrentIndex, which is -1 until the first Next, so reading them earlier
        /// throws.
        /// </summary>
        public InputStep CurrentStep {get {return this[CurrentIndex];}}
        public Property Current {get {return this[CurrentIndex].Property;}}
        public InputMode Mode {get; set;}
        public bool CanRedo {get {return _undoCount > 0;}}

        public Inputs()
        {
            // -1 means no step has started; the first Next moves to index 0.
            CurrentIndex = -1;
        }

        /// <summary>
        /// If the step has a handler, it alone decides and may substitute the point; otherwise both
        /// coordinates must lie within the Min..Max of the X and Y properties. On success the point
        /// goes into the current PropertyPoint.
        /// </summary>
        public bool CheckPointInput(DraftEdit draftEdit, System.Drawing.PointF point)
        {
            PropertyPoint p = Current as PropertyPoint;
            InputStep step = this[CurrentIndex];
            
            if (step.CheckValue != null)
            {
                CheckValueEventArgs e = new CheckValueEventArgs(point);
                step.CheckValue(draftEdit, e);
                if (e.OK)
                {
                    p.X.Value = ((System.Drawing.PointF)e.Value).X;
                    p.Y.Value = ((System.Drawing.PointF)e.Value).Y;
                }
                return e.OK;
            }

            // E.g. with X limited to 0..100, a point at X = 120 shows a message and stores
            // nothing.
            if ((point.X < p.X.Min) || (point.X > p.X.Max) || (point.Y < p.Y.Min) || (point.Y > p.Y.Max))
            {
                MessageBox.Show("Неудовлетворительное значение точки");
                return false;
            }
            p.X.Value = point.X;
            p.Y.Value = point.Y;
            return true;
        }

        /// <summary>
        /// Same pattern for a PropertySingle; the unboxing cast requires a handler to leave e.Value
        /// as a float.
        /// </summary>
        public bool CheckFloatInput(DraftEdit draftEdit, float f)
        {
            PropertySingle p = Current as PropertySingle;
            InputStep step = this[CurrentIndex];
            
            if (step.CheckValue != null)
            {
                CheckValueEventArgs e = new CheckValueEventArgs(f);
                step.CheckValue(draftEdit, e);
                if (e.OK) p.Value = (float)e.Value;
                return e.OK;
            }

            if ((f < p.Min) || (f > p.Max))
            {
                MessageBox.Show("Неудовлетворительное значение");
                return false;
            }
            p.Value = f;
            return true;
        }

        /// <summary>
        /// Same pattern for a PropertyInt32; a handler must leave e.Value as a boxed int for the
        /// cast.
        /// </summary>
        public bool CheckIntInput(DraftEdit draftEdit, int i)
        {
            PropertyInt32 p = Current as PropertyInt32;
            InputStep step = this[CurrentIndex];
            
            if (step.CheckValue != null)
            {
                CheckValueEventArgs e = new CheckValueEventArgs(i);
                step.CheckValue(draftEdit, e);
                if (e.OK) p.Value = (int)e.Value;
                return e.OK;
            }

            if ((i < p.Min) || (i > p.Max))
            {
                MessageBox.Show("Неудовлетворительное значение");
                return false;
            }
            p.Value = i;
            return true;
        }

        /// <summary>
        /// There is no range check for strings: without a handler, any text, including an empty
        /// string, is accepted.
        /// </summary>
        public bool CheckStringInput(DraftEdit draftEdit, String @string)
        {
            PropertyString p = Current as PropertyString;
            InputStep step = this[CurrentIndex];
            
            if (step.CheckValue != null)
            {
                CheckValueEventArgs e = new CheckValueEventArgs(@string);
                step.CheckValue(draftEdit, e);
                // Stores the handler's e.Value, like the point, float and int checks.
                if (e.OK) p.Value = (String)e.Value;
                return e.OK;
            }
            p.Value = @string;
            return true;
        }

        /// <summary>
        /// On the last step, Next only sets IsFinished and CurrentIndex stays put; e.g. with 2
        /// steps the index goes -1, 0, 1 and the next call finishes. An empty list finishes on the
        /// first call because -1 equals Count - 1.
        /// </summary>
        public void Next()
        {
            if (CurrentIndex == Count - 1)
            {
                IsFinished = true;
                return;
            }
            CurrentIndex++;
            _undoCount = 0;
            SetMode();
        }

        /// <summary>
        /// Can't go back before step 0; each step back allows one more redo.
        /// </summary>
        public void UndoStep()
        {
            if (CurrentIndex > 0)
            {
                CurrentIndex--;
                _undoCount++;
                SetMode();
            }
        }

        /// <summary>
        /// Moves forward only over steps undone since the last Next, and never sets IsFinished.
        /// </summary>
        public void RedoStep()
        {
            if (_undoCount > 0)
            {
                CurrentIndex++;
                _undoCount--;
                SetMode();
            }
        }

        /// <summary>
        /// Formatting depends on the property type: a point becomes "X; Y" and a float uses
        /// NumberFormat, an int uses the default ToString, and a string is returned as is. Any
        /// other type gives an empty string.
        /// </summary>
        public String GetValue()
        {
            Property p = this[CurrentIndex].Property;

            PropertyPoint pp = p as PropertyPoint;
            if (pp != null) return String.Format(NumberFormat, "{0}; {1}", pp.X.Value, pp.Y.Value);

            PropertyInt32 pi = p as PropertyInt32;
            if (pi != null) return pi.Value.ToString();

            PropertySingle s = p as PropertySingle;
            if (s != null) return s.Value.ToString(NumberFormat);

            PropertyString sr = p as PropertyString;
            if (sr != null) return sr.Value;

            return "";
        }

        /// <summary>
        /// Each step is deep-copied, but the new list starts at index -1 with no undo history and
        /// with Mode and IsFinished at their defaults.
        /// </summary>
        public Inputs Clone()
        {
            Inputs inputs = new Inputs();
            foreach (InputStep step in this) inputs.Add(step.Clone());
            return inputs;
        }

        public void _ClearUndo()
        {
            _undoCount = 0;
        }

        /// <summary>
        /// For a property of any other type, Mode keeps its previous value.
        /// </summary>
        void SetMode()
        {
            if (Current is PropertyPoint)
            {
                Mode = InputMode.point;
                return;
            }
            if (Current is PropertyInt32)
            {
                Mode = InputMode.@int;
                return;
            }
            if (Current is PropertySingle)
            {
                Mode = InputMode.@float;
                return;
            }
            if (Current is PropertyString)
            {
                Mode = InputMode.@string;
                return;
            }
        }
    }
}

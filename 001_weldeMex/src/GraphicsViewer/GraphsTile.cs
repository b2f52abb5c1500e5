/*
 * Turns a tree node's archived item into plottable graph state. Graf holds the node, its item
 * data, the row height, a cached bitmap and the archive's measure information, and answers type
 * and fault/repair questions. FloatGraf adds a running min/max over a time window and a vertical
 * scale. pushMinMax saves the current min and max before recomputing them for a new window, so
 * each push must be matched by a popMinMax to restore the saved pair. getMinMax scans readings in
 * the window and interpolates values at the window edges, and calcVScale turns that range into a
 * scale, grid step and number format that copyScale can share with another graph.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Text;
using System.Windows.Forms;
using weldeMex.KS;

namespace weldeMex.GraphicsViewer
{
    public class Graf : IDisposable
    {
        #region Fields
        
        public ksNode _node;
        public ItemData _item;
        public int _height;
        // рисунок Бит в слове
        public Bitmap _bitmap;
        // информация о получении данных
        public ItemMeasures _measures;
        
        // отрезки времени, на которых трендов нет
        public SortedRanges _ranges = new SortedRanges();
        
        #endregion
        #region Constructors
        
        public Graf(ksNode node, int height, ArchiveUnit unit)
        {
            _node = node;
            // The cast throws InvalidCastException when the node carries data of another type.
            _item = (ItemData)node.Data;
            _height = height;
            // Measure information is looked up once, by the item's device and id, and is reused by
            // every later getMinMax call.
            _measures = unit.getMeasures(_item.device, _item.id);
        }
        #endregion
		
        #region Methods
        
        public void Dispose()
        {
            resetBitmap();
        }
        /// <summary>
        /// The field is nulled after disposing, so a second call does nothing.
        /// </summary>
        public void resetBitmap()
        {
            if (_bitmap != null) _bitmap.Dispose();
            _bitmap = null;
        }
        /// <summary>
        /// The type checks compare the node ID's bits above the low 12 with fixed codes; for
        /// example, an ID of 0x0FFF shifts to 0, so isBool is true.
        /// </summary>
        public bool isBool()
        {
            return (_node.ID >> 12) == 0;
        }
        public bool isString()
        {
            return (_node.ID >> 12) == 12;
        }
        public bool isDateTime()
        {
            return (_node.ID >> 12) == 13;
        }
        /// <summary>
        /// The time falls inside a fault/repair period when the last history entry at or before it
        /// has a state other than None; the last entry's state runs on past it.
        /// </summary>
        public bool isAtFaultRepairPeriod(DateTime time)
        {
            // Scanning stops at the first entry later than time, so entries are expected in
            // ascending time order. Example: a non-None entry at 10:00 and a None entry at 12:00
            // give true for 11:00, false for 13:00, and false for 09:00, because no earlier entry
            // exists.
            ItemHistory faultRepairHistory = _item.faultRepairHistory;
            
            if (faultRepairHistory != null)
            {
                ItemState prevState = null;
                
                for (int i = 0; i < faultRepairHistory.Count; i++)
                {
                    if (faultRepairHistory[i].time > time)
                        return prevState != null && prevState.state != FaultRepairState.None;
                    
                    prevState = faultRepairHistory[i];
                }
                return prevState != null && prevState.state != FaultRepairState.None;
            }
            
            // An item with no history is never in a fault/repair period.
            return false;
        }
        #endregion
    }
    public class FloatGraf : Graf
    {
        #region Fields
        /// <summary>
        /// The limits start inverted so that the first reading replaces both; a graph with no
        /// readings keeps them inverted.
        /// </summary>
        public Single _min, _max;
        public List<Single> _minMaxes = new List<Single>();
        public GrafScale _scale = new GrafScale();
        #endregion
        #region Constructors
        
        public FloatGraf(ksNode node, int height, ArchiveUnit unit)
            : base(node, height, unit)
        {
            _min = float.MaxValue;
            _max = float.MinValue;
        }
        #endregion
		
        #region Methods
        
        /// <summary>
        /// The saved pair is pushed before getMinMax overwrites the fields through its ref
        /// parameters.
        /// </summary>
        public void pushMinMax(DateTime begin, DateTime end)
        {
            _minMaxes.Add(_min);
            _minMaxes.Add(_max);
            getMinMax(begin, end, ref _min, ref _max);
        }
        /// <summary>
        /// The list holds pairs in the order min, max, so max is read from the last slot and min
        /// from the one before it. Calling this on an empty list throws.
        /// </summary>
        public void popMinMax()
        {
            int count = _minMaxes.Count - 1;
            _max = _minMaxes[count--];
            _min = _minMaxes[count];
            _minMaxes.RemoveRange(count, 2);
        }
        
        /// <summary>
        /// Straight-line value at time through the two readings. Example: 10 at tick 0 and 20 at
        /// tick 10 give 15 at tick 5.
        /// </summary>
        private float extrapolate(DateTime time, Device.Measure m1, Device.Measure m2, ushort tagType)
        {
            float y1 = m1.asFloat(tagType);
            float y2 = m2.asFloat(tagType);
            return y1 + (y2 - y1) * (time.Ticks - m1.time.Ticks) /
                                     (m2.time.Ticks - m1.time.Ticks);
        }
        
        /// <summary>
        /// Within each archive range, m1 is the last reading before t1, m2 and m3 are the first and
        /// last readings inside the window, and m4 is the first reading after t2. Readings inside
        /// the window give exact extremes, and the edge values come from interpolation. If nothing
        /// is found, min and max stay at float.MaxValue and float.MinValue.
        /// </summary>
        internal void getMinMax(DateTime t1, DateTime t2, ref float min, ref float max)
        {
            min = float.MaxValue;
            max = float.MinValue;
            ushort tagType = Device.OpcDevice.GetTypeIndex(_item.id);

            // The four marker readings are reset for each range, but min and max accumulate across
            // all ranges.
            foreach (Measures measures in _measures.getRanges(t1, t2))
            {
                DayMeasures[] dms = measures.getDays(t1, t2);
                Device.Measure m1 = null, m2 = null, m3 = null, m4 = null;
                foreach (DayMeasures dayMeasures in dms)
                {
                    foreach (Device.Measure m in dayMeasures)
                    {
                        if (m.time > t2) {
                            // The scan stops at the first reading after t2, which becomes the
                            // right-hand neighbour.
                            m4 = m;
                            break;
                        }
                        else if (t1 > m.time)
                        {
                            m1 = m;
                        }
                        else
                        {
                            if (m2 == null) m2 = m;
                            float value = m.asFloat(tagType);
                            if (min > value)
                                min = value;
                            if (max < value)
                                max = value;
                            m3 = m;
                        }
                    }
                    // The days after the first reading past t2 are not scanned.
                    if (m4 != null) break;
                }
                // нет измерений внутри диапазона
                if (m2 == null)
                {
                    // exrapolate min/max between m1,m4
                    if (m1 != null && m4 != null) {
                        // With no reading inside the window, the line between the neighbours on
                        // both sides is sampled at t1 and t2. A range with only one neighbour adds
                        // nothing.
                        float z = extrapolate(t1, m1, m4, tagType);
                        if (z < min) min = z;
                        if (z > max) max = z;
                        z = extrapolate(t2, m1, m4, tagType);
                        if (z < min) min = z;
                        if (z > max) max = z;
                    }
                    continue;
                }
                // находим min/max между m2 и m1
                if (m1 != null && m2 != null)
                {
                    // This value at t1 lies on the segment from the last reading before the window
                    // to the first reading inside it.
                    float z = extrapolate(t1, m1, m2, tagType);
                    if (z < min) min = z;
                    if (z > max) max = z;
                }
                // находим min/max между m3 и m4
                if (m3 != null && m4 != null)
                {
                    // The arguments come in reverse time order, but the formula is symmetric in
                    // its two readings, so it still gives the value at t2 on the segment from m3
                    // to m4.
                    float z = extrapolate(t2, m4, m3, tagType);
                    if (z < min) min = z;
                    if (z > max) max = z;
                }
            }
        }

        /// <summary>
        /// Вычисляет режим шкалы параметров на вертикальной оси.
        /// </summary>
        public void calcVScale()
        {
            double lastAvar = _scale.max;
            double firstAvar = _scale.min;
            
            // Equal min and max, or min above max as in a new scale, mean no scale yet: the tag's
            // alarm limits, if set, widen the data range, then 10% headroom is added.
            if (firstAvar >= lastAvar)
            {
                FloatItemData floatItemData = _item as FloatItemData;
                
                if (floatItemData != null)
                {
                    // A limit left at its type's extreme counts as unset and is replaced by the
                    // opposite extreme, so the data range in _max and _min wins below.
                    lastAvar = floatItemData.topAvar == double.MaxValue ? double.MinValue : floatItemData.topAvar;
                    firstAvar = floatItemData.bottomAvar == double.MinValue ? double.MaxValue : floatItemData.bottomAvar;
                }
                else
                {
                    IntItemData intItemData = _item as IntItemData;
                    
                    if (intItemData != null)
                    {
                        lastAvar = intItemData.topAvar == int.MaxValue ? int.MinValue : intItemData.topAvar;
                        firstAvar = intItemData.bottomAvar == int.MinValue ? int.MaxValue : intItemData.bottomAvar;
                    }
                }
                
                if (lastAvar < _max) lastAvar = _max;
                // Dividing a negative bound by 1.1 or multiplying it by 1.1 always moves the top
                // up and the bottom down; a bound of 0 stays at 0.
                if (lastAvar > 0) lastAvar *= 1.1; else lastAvar /= 1.1;
                
                if (firstAvar > _min) firstAvar = _min;
                if (firstAvar > 0) firstAvar /= 1.1; else firstAvar *= 1.1;
            }
            
            // The span is divided by the number of 24-pixel grid rows left after a 24-pixel
            // margin. Example: a height of 264 gives (264 - 24) / 24 = 10 rows.
            double numY = (lastAvar - firstAvar) / ((_height - 16 - 8) / 24);
            double multiplier = 1;
            bool cut = false;
            
            if (numY > 0)
            {
                // These loops scale the raw step into the range 0.1 to 1, with multiplier as the
                // matching power of ten. Example: a span of 0 to 110 over 10 rows gives a step of
                // 11, which becomes 0.11 with a multiplier of 0.01. A span of zero or less skips
                // both loops.
                for (; numY > 1; numY /= 10)
                    multiplier /= 10;

                for (; numY < 0.1; numY *= 10)
                    multiplier *= 10;
            }
            
            // The normalised step is rounded up to 0.2, 0.25 or 0.5. Otherwise it becomes 0.1 with
            // one less decimal place, which is a whole power of ten once scaled back. In the
            // example, 0.11 becomes 0.2, which gives a delta of about 20 after the division by
            // 0.01.
            if (numY < 0.2)
            {
                numY = 0.2f;
            }
            else if (numY < 0.25)
            {
                numY = 0.25;
                cut = true;
            }
            else if (numY < 0.5)
            {
                numY = 0.5;
            }
            else
            {
                numY = 0.1f;
                multiplier /= 10;
            }

            _scale.min = firstAvar * multiplier;
            while (_scale.min + numY < firstAvar * multiplier)
                _scale.min += numY;
            
            _scale.max = lastAvar * multiplier;
            while (_scale.max < lastAvar * multiplier)
                _scale.max += numY;
            
            numY /= multiplier;
            _scale.min /= multiplier;
            _scale.max /= multiplier;
            
            _scale.delta = numY;
            
            // A quarter step needs one more decimal place than the other steps.
            if (cut) multiplier *= 10;
            
            // A larger multiplier means a smaller step and more decimals. A multiplier of 2000 or
            // more leaves the previous format in place.
            if (multiplier < 1)
                _scale.format = "";
            else if (multiplier < 2)
                _scale.format = ".0";
            else if (multiplier < 20)
                _scale.format = ".00";
            else if (multiplier < 200)
                _scale.format = ".000";
            else if (multiplier < 2000)
                _scale.format = ".0000";
        }

        /// <summary>
        /// Only the scale is copied; each graph keeps its own min and max.
        /// </summary>
        public void copyScale(FloatGraf source)
        {
            _scale.min = source._scale.min;
            _scale.max = source._scale.max;
            _scale.delta = source._scale.delta;
            _scale.format = source._scale.format;
        }
        #endregion
    }
    
    public class GrafScale
    {
        public double delta;
        /// <summary>
        /// The bounds start inverted, so calcVScale treats a new scale as unset and derives it from
        /// the data.
        /// </summary>
        public double min = float.MaxValue;
        public double max = float.MinValue;
        public string format = "";
    }
}

/*
 * Runs calculated parameters. ExtractAlgorithm gives every CalcItem one shared code object for
 * each assembly, namespace and class. Calculate then passes each item's current measure through
 * that code's ICalcItem and stores the result back into items. Float and double results that move
 * less than the item's aperture are skipped, so the stored value stays as it was.
 */
using System;
using System.Collections.Generic;

using weldeMex.MacroCode;

namespace weldeMex.Device
{
    /// <summary>
    /// Параметры рассчитываемого параметра
    /// </summary>
    public class Calculator
    {
        #region Переменные

        public Items items;

        /// <summary>
        /// Cache of code objects that have already been extracted, searched by GetAssembly. An
        /// entry is added only after its own ExtractAlgorithm call.
        /// </summary>
        private List<NETAssemblyCode> list = new List<NETAssemblyCode>();

        /// <summary>
        /// Рассчитываемых параметров
        /// </summary>
        public CalcItem[] calcItems;

        #endregion

        /// <summary>
        /// Извлечение кода
        /// </summary>
        public void ExtractAlgorithm()
        {
                foreach (var a in calcItems)
                {
                    // A match means an earlier item with the same three names was already
                    // extracted. That object is reused, and extraction is not repeated.
                    NETAssemblyCode code = GetAssembly(a.Code.AssemblyName, a.Code.NamespaceName, a.Code.ClassName);
                    if (code == null)
                    {
                        code = a.Code;
                        code.ExtractAlgorithm();
                        list.Add(code);
                    }
                    // Items that name the same class now refer to one code object, so any state
                    // inside it is shared between them.
                    a.Code = code;
                }
        }

        /// <summary>
        /// Выполнить расчет параметра
        /// </summary>
        public void Calculate()
        {
            foreach (CalcItem calcItem in calcItems)
            {
                if (calcItem.Code.Code != null)
                {
                    ICalcItem code = calcItem.Code.Code as ICalcItem;
                    if (code != null)
                    {
                        // The currently stored item supplies the starting value, quality and time,
                        // which the code may overwrite through ref.
                        Item calclItem = items.GetValue(calcItem.device, calcItem.id);
                        object value = calclItem.measure.value;
                        ushort quality = calclItem.measure.quality;
                        DateTime time = calclItem.measure.time;
                        code.Calculate(calcItem.device, calcItem.id, ref value, ref quality, ref time, items);
                        // Для чисел проверка апертуры
                        if (value is double || value is float)
                        {
                            // Example with AperturePersent and Aperture 5: old 100 and new 103
                            // give diff 3, and 3*100/100 = 3 < 5, so the item is skipped and 100
                            // stays. With new 106, diff 6 is 6% of the old value and about 5.66%
                            // of the new one; neither is below 5, so 106 is stored.
                            float oldValue = Convert.ToSingle(calclItem.measure.value);
                            float newValue = Convert.ToSingle(value);
                            float diff = Math.Abs(oldValue - newValue);
                            // В процентах
                            if (calcItem.AperturePersent)
                            {
                                // Значение не изменилось либо изменение относительно старого значения меньше апертуры
                                if ((diff == 0 && calcItem.Aperture > 0) || (oldValue != 0 && diff * 100 / Math.Abs(oldValue) < calcItem.Aperture)) { continue; }
                                // Изменение относительно нового значения меньше апертуры
                                if (newValue != 0 && diff * 100 / Math.Abs(newValue) < calcItem.Aperture) { continue; }
                            }
                            // Не в процентах, значение меняем если diff больше апертуры
                            else if (diff < calcItem.Aperture) { continue; }
                        }
                        // Results that are not float or double are stored with no aperture check.
                        items.StoreValue(calcItem.device, calcItem.id, value, quality, time);
                    }
                }
            }
        }

        /// <summary>
        /// Linear search over the cache for an exact, case-sensitive match of all three names.
        /// Returns null when nothing matches.
        /// </summary>
        private NETAssemblyCode GetAssembly(string assembly, string nameSpace, string className)
        {
            foreach (NETAssemblyCode code in list)
            {
                if ((code.AssemblyName == assembly) && (code.NamespaceName == nameSpace) && (code.ClassName == className))
                {
                    return code;
                }
            }
            return null;
        }

    }
}

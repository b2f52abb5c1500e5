/*
 * Reads the polling inputs of a parameterised block. Input properties come first in the block's
 * property list, in groups of INPUT_ITEMS_COUNT, and each group's first property name starts with
 * "INPUT". The static helpers count these groups or collect their properties, and the constructor
 * turns each group into an Input by position within the group. IsIndicator is looser: a name
 * starting with INPUT anywhere in the list marks the block.
 */
using System;
using System.Collections.Generic;
using weldeMex.drasaVo;

namespace weldeMex.ksIndicator
{
    /// <summary>
    /// Параметры мнемосхемы
    /// </summary>
    public class MnemoIndicator
    {
        /// <summary>
        /// Массив услов индикации
        /// </summary>
        public List<Input> inputs;

        /// <summary>
        /// Количество параметров в индикаторе
        /// </summary>
        public static int INPUT_ITEMS_COUNT = 8;

        /// <summary>
        /// Блок является индикатором?
        /// </summary>
        /// <param name="entity">Графический примитив</param>
        /// <returns></returns>
        public static bool IsIndicator(weldeMex.drasaVo.Entity entity)
        {
            ParameterizedBlock pb = entity as ParameterizedBlock;
            if (pb != null)
            {
                foreach (Property property in pb.Properties)
                {
                    // IndexOf(...) == 0 is a starts-with test on the property's name.
                    if (property.EngName != null && property.EngName.IndexOf("INPUT") == 0)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Получить количество параметров опроса
        /// </summary>
        /// <param name="block">Блок мнемосхемы</param>
        /// <returns></returns>
        public static int GetInputsCount(ParameterizedBlock block)
        {
            int result = 0;
            // Only the leading property of each group is checked, and counting stops at the first
            // leader without the prefix. Example: 17 properties with INPUT names at 0 and 8 and
            // another name at 16 give 2.
            for (int i = 0; i < block.Properties.Count; )
            {
                string name = block.Properties[i].EngName;
                if (name == null || name.IndexOf("INPUT") != 0) { break; }
                result++;
                i += INPUT_ITEMS_COUNT;
            }
            return result;
        }

        /// <summary>
        /// Извлечь пропорсти, относящиеся к опросу
        /// </summary>
        /// <param name="block">Параметризованный блок</param>
        /// <returns></returns>
        public static Property[] ExtractInputProperties(ParameterizedBlock block)
        {
            List<Property> result = new List<Property>();
            for (int i = 0; i < block.Properties.Count; )
            {
                string name = block.Properties[i].EngName;
                if (name == null || name.IndexOf("INPUT") != 0) { break; }
                // Each started group must be complete, because all of its properties are read by
                // index without a bounds check.
                for (int j = 0; j < INPUT_ITEMS_COUNT; j++)
                {
                    result.Add(block.Properties[i + j]);
                }
                i += INPUT_ITEMS_COUNT;
            }
            return result.ToArray();
        }

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="block"></param>
        public MnemoIndicator(ParameterizedBlock block)
        {
            // The count is zero when the first property is not an input leader; inputs then stays
            // null rather than empty.
            int count = GetInputsCount(block);
            if (count > 0)
            {
                inputs = new List<Input>();
				for (int i = 0; i < count; i++)
				{
				    // Offsets 0–7 fix the field order. The first three properties must be
				    // PropertyString, or their .Value access throws. Value, quality, time, fault
				    // and repair stay as Property objects.
				    int index = i * INPUT_ITEMS_COUNT;
				    Input input = new Input()
				    {
				    	Protocol = (block.Properties[index + 0] as PropertyString).Value,
				        ProgID = (block.Properties[index + 1] as PropertyString).Value,
				        ItemID = (block.Properties[index + 2] as PropertyString).Value,
				        Value = block.Properties[index + 3],
				        Quality = block.Properties[index + 4],
				        Time = block.Properties[index + 5],
						Fault = block.Properties[index + 6],
						Repair = block.Properties[index + 7]
				    };
				    // Device and item IDs are extracted only for an exact, case-sensitive "OpcUdp"
				    // protocol.
				    if (input.Protocol == "OpcUdp")
				    {
						input.ExtractDeviceID();
						input.ExtractID();
				    }
				    inputs.Add(input);
				}
            }
        }
    }
}

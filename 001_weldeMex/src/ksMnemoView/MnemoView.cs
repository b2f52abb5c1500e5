/*
 * Shows a Draft whose parameterized blocks act as indicators fed with live data. When a draft is
 * set, each block recognized as an indicator is wrapped. The inputs are sorted by protocol into
 * OPC, OpcUdp and DICTIONARY arrays, and the OPC ones are activated on the viewer's OPC source.
 * UpdateIndicators then pulls value, quality and time for each input from its source, applies
 * fault and repair flags, and re-parameterizes the draft. For drafts opened from a .arg file, or
 * stored under that extension, "%N" placeholders in indicator inputs are replaced by positional
 * arguments before the draft is assigned.
 */
using System;
using weldeMex.drasaVo;
using weldeMex.drasaVoViewer;
using weldeMex.ksIndicator;
using System.IO;
using System.Text;
using System.Collections.Generic;
using weldeMex.Opc;
using weldeMex.Device;

namespace weldeMex.ksMnemoView
{
    public class MnemoView : ksView
    {
        /// <summary>
        /// Inputs grouped by the Protocol string of each indicator input; an input with any other
        /// protocol is in none of these arrays and is never updated.
        /// </summary>
        internal Input[] _opcInputs;
        internal Input[] _udpInputs;
        internal Input[] _dictionaryInputs;

        /// <summary>
        /// Parallel to _paramBlocks: the entry at a block's index holds its indicator, or null when
        /// the block is not one.
        /// </summary>
        MnemoIndicator[] _indicators;

        public MnemoView(MnemoViewer viewer)
            : base(viewer)
        {
        }

        protected override void SetDraft(Draft draft)
        {
            base.SetDraft(draft);

            // Indicators must be registered before inputs, because RegisterInputs walks
            // _indicators. OPC activation happens only when there are OPC inputs and the viewer
            // has an OPC data source.
            RegisterIndicators();
            RegisterInputs();
            if ((_opcInputs.Length > 0) && (MnemoViewer._opcData != null))
                MnemoViewer._opcData.SetActiveState(_opcInputs, true);
        }


        public override void Open(string fileName)
        {
            // The extension check goes through ToUpper, so .arg and .Arg also take this branch.
            if (Path.GetExtension(fileName).ToUpper() == ".ARG")
            {
                // args[0] names the draft file, and "%N" placeholders index the whole array, so
                // "%1" takes the first argument after the file name.
                string[] args = GetArgs(fileName);
                if (args == null)
                    throw new Exception("Ошибка при чтении файла аргументов");

                // Only blocks that MnemoIndicator recognizes get placeholder substitution, and it
                // is done before the draft is assigned to Draft.
                Draft draft = new Draft(args[0]);
                foreach (Layer layer in draft.Layers)
                    foreach (Entity entity in layer)
                    {
                        ParameterizedBlock pblock = entity as ParameterizedBlock;
                        if (pblock != null)
                            if (MnemoIndicator.IsIndicator(pblock))
                                ReplaceArgs(pblock, args);
                    }

                Draft = draft;
            }
            else
                Draft = new Draft(fileName);
        }

        public void Open(weldeMex.MnemoStorage.MnemoStorageDraftData data)
        {
            Draft draft = new Draft();
            // The stored bytes are unzipped before the draft parses them. The .ARG test uses the
            // stored name, and the arguments come with the data instead of from a file.
            draft.Open(Zip.unzip(data.bytes));

            if (Path.GetExtension(data.name).ToUpper() == ".ARG")
            {
                foreach (Layer layer in draft.Layers)
                    foreach (Entity entity in layer)
                    {
                        ParameterizedBlock pblock = entity as ParameterizedBlock;
                        if (pblock != null)
                            if (MnemoIndicator.IsIndicator(pblock))
                                ReplaceArgs(pblock, data.args.args);
                    }
            }

            draft.FileName = Path.GetFileNameWithoutExtension(data.name);
            Draft = draft;
        }

        #region UpdateIndicators

        public bool ContainsIndicators()
        {
            // Expects SetDraft to have run, since the three arrays are assigned only there.
            return (_opcInputs.Length > 0) || (_udpInputs.Length > 0) || (_dictionaryInputs.Length > 0);
        }

        public void UpdateIndicators()
        {
            // OPC inputs are skipped entirely when the viewer has no OPC source, while the OpcUdp
            // and dictionary passes always run. Fault and repair flags follow, and Parameterize
            // runs last so it sees every value set above.
            if (MnemoViewer._opcData != null)
                foreach (Input input in _opcInputs)
                    SetOpcValue(input);

            foreach (Input input in _udpInputs)
                SetOpcUdpValue(input);
            foreach (Input input in _dictionaryInputs)
                SetDictionaryValue(input);
            SetFaultRepair();
            Draft.Parameterize(_paramBlocks);
        }

        private void RegisterIndicators()
        {
            _indicators = new MnemoIndicator[_paramBlocks.Length];
            int index = 0;
            foreach (ParameterizedBlock pblock in _paramBlocks)
            {
                // index advances for every block, not just for indicators, to keep the array
                // aligned with _paramBlocks.
                if (MnemoIndicator.IsIndicator(pblock))
                    _indicators[index] = new MnemoIndicator(pblock);
                index++;
            }
        }

        private void RegisterInputs()
        {
            List<Input> opcInputs = new List<Input>();
            List<Input> udpInputs = new List<Input>();
            List<Input> dictionaryInputs = new List<Input>();
            foreach (MnemoIndicator indicator in _indicators)
                if (indicator != null)
                    foreach (Input input in indicator.inputs)
                        switch (input.Protocol)
                        {
                            case "OPC":
                                opcInputs.Add(input);
                                break;
                            case "OpcUdp":
                                udpInputs.Add(input);
                                break;
                            case "DICTIONARY":
                                dictionaryInputs.Add(input);
                                break;
                        }
            _opcInputs = opcInputs.ToArray();
            _udpInputs = udpInputs.ToArray();
            _dictionaryInputs = dictionaryInputs.ToArray();
        }

        private void SetOpcValue(Input input)
        {
            // The item is looked up by ProgID and ItemID; a missing item or a null value leaves
            // the input, its quality and its time untouched.
            OpcItem item = MnemoViewer._opcData.GetItem(input.ProgID, input.ItemID);
            if ((item != null) && (item.value != null))
            {
                SetOpcValue(input, item.value);
                input.setQuality(item.quality);
                input.setTime(item.time);
            }
        }

        private void SetOpcUdpValue(Input input)
        {
            // ServerID selects the device and ID selects the value on it. An ID of 65535 is
            // skipped, as is a null device entry or a null value.
            OpcDevice device = (OpcDevice)MnemoViewer._udpData.Devices[input.ServerID];
            if (device != null)
                if (input.ID != 65535)
                {
                    object value = device.GetValue(input.ID);
                    if (value != null)
                    {
                        SetOpcValue(input, value);
                        input.setQuality(device.GetQuality(input.ID));
                        input.setTime(device.GetTime(input.ID));
                    }
                }
        }

        private void SetDictionaryValue(Input input)
        {
            // Only the first dictionary whose Name equals the input's ProgID is used. When the
            // item has no value, the stored value is kept but quality becomes 0; otherwise quality
            // is KS.TWAODataQuality.Good. Time, when the input has one, becomes the dictionary's
            // Time.
            foreach (Dictionary dictionary in MnemoViewer._dictionaries)
                if (dictionary.Name == input.ProgID)
                {
                    string value = dictionary.GetValue(input.ItemID);
                    if (value != null)
                        SetDictionaryValue(input, value);
                    if (input.Quality != null)
                        ((PropertyInt32)input.Quality).Value = (value == null) ? 0 : KS.TWAODataQuality.Good;
                    if (input.Time != null)
                    {
                        ((PropertyDateTime)input.Time).Value = dictionary.Time;
                        break;
                    }
                    break;
                }
        }

        /// <summary>
        /// Conversion goes by the exact runtime type of value, and the target kinds are tried in
        /// the order single, Int32, bool, string, DateTime. For the numeric targets an unlisted
        /// source type leaves the value unchanged; for bool, string and DateTime targets a value of
        /// another type throws InvalidCastException.
        /// </summary>
        private void SetOpcValue(Input input, object value)
        {
            PropertySingle single = input.Value as PropertySingle;
            if (single != null)
            {
                Type type = value.GetType();
                if (type == typeof(float))
                    single.Value = (float)value;
                else if (type == typeof(double))
                    single.Value = (float)(double)value;
                else if (type == typeof(Int32))
                    single.Value = (Int32)value;
                else if (type == typeof(UInt32))
                    single.Value = (UInt32)value;
                else if (type == typeof(Int16))
                    single.Value = (Int16)value;
                else if (type == typeof(UInt16))
                    single.Value = (UInt16)value;
                else if (type == typeof(byte))
                    single.Value = (byte)value;
                else if (type == typeof(sbyte))
                    single.Value = (sbyte)value;
                else if (type == typeof(Int64))
                    single.Value = (Int64)value;
                else if (type == typeof(UInt64))
                    single.Value = (UInt64)value;
                return;
            }
            PropertyInt32 int32 = input.Value as PropertyInt32;
            if (int32 != null)
            {
                // Wider or unsigned sources are narrowed by a plain cast; in an unchecked context,
                // UInt32 4294967295 becomes -1 and Int64 4294967296 becomes 0.
                Type type = value.GetType();
                if (type == typeof(Int32))
                    int32.Value = (Int32)value;
                else if (type == typeof(UInt32))
                    int32.Value = (Int32)(UInt32)value;
                else if (type == typeof(Int16))
                    int32.Value = (Int16)value;
                else if (type == typeof(UInt16))
                    int32.Value = (UInt16)value;
                else if (type == typeof(byte))
                    int32.Value = (byte)value;
                else if (type == typeof(sbyte))
                    int32.Value = (sbyte)value;
                else if (type == typeof(Int64))
                    int32.Value = (Int32)(Int64)value;
                else if (type == typeof(UInt64))
                    int32.Value = (Int32)(UInt64)value;
                return;
            }
            PropertyBool _bool = input.Value as PropertyBool;
            if (_bool != null)
            {
                _bool.Value = (bool)value;
                return;
            }
            PropertyString _string = input.Value as PropertyString;
            if (_string != null)
            {
                _string.Value = (string)value;
                return;
            }
            PropertyDateTime _dateTime = input.Value as PropertyDateTime;
            if (_dateTime != null)
                _dateTime.Value = (DateTime)value;
        }

        private void SetDictionaryValue(Input input, string value)
        {
            // Dispatches on the property's declared Type code and casts input.Value to the
            // matching class. Text that fails to parse leaves the current value unchanged.
            // Integer, decimal and DateTime parsing uses the current culture, while single and
            // double use Property.NumberFormat and swallow parse exceptions. Type codes not listed
            // here are ignored.
            switch (input.Value.Type)
            {
                case Property.TYPE_STRING: ((PropertyString)input.Value).Value = value; break;
                case Property.TYPE_BOOL:
                    {
                        bool parsed = false;
                        if (bool.TryParse(value, out parsed))
                            ((PropertyBool)input.Value).Value = parsed;
                        break;
                    }
                case Property.TYPE_BYTE:
                    {
                        byte parsed = 0;
                        if (byte.TryParse(value, out parsed))
                            ((PropertyByte)input.Value).Value = parsed;
                        break;
                    }
                case Property.TYPE_SBYTE:
                    {
                        sbyte parsed = 0;
                        if (sbyte.TryParse(value, out parsed))
                            ((PropertySByte)input.Value).Value = parsed;
                        break;
                    }
                case Property.TYPE_UINT16:
                    {
                        ushort parsed = 0;
                        if (ushort.TryParse(value, out parsed))
                            ((PropertyUInt16)input.Value).Value = parsed;
                        break;
                    }
                case Property.TYPE_UINT32:
                    {
                        uint parsed = 0;
                        if (uint.TryParse(value, out parsed))
                            ((PropertyUInt32)input.Value).Value = parsed;
                        break;
                    }
                case Property.TYPE_UINT64:
                    {
                        ulong parsed = 0;
                        if (ulong.TryParse(value, out parsed))
                            ((PropertyUInt64)input.Value).Value = parsed;
                        break;
                    }
                case Property.TYPE_INT16:
                    {
                        short parsed = 0;
                        if (short.TryParse(value, out parsed))
                            ((PropertyInt16)input.Value).Value = parsed;
                        break;
                    }
                case Property.TYPE_INT32:
                    {
                        int parsed = 0;
                        if (int.TryParse(value, out parsed))
                            ((PropertyInt32)input.Value).Value = parsed;
                        break;
                    }
                case Property.TYPE_INT64:
                    {
                        long parsed = 0;
                        if (long.TryParse(value, out parsed))
                            ((PropertyInt64)input.Value).Value = parsed;
                        break;
                    }
                case Property.TYPE_DECIMAL:
                    {
                        decimal parsed = 0;
                        if (decimal.TryParse(value, out parsed))
                            ((PropertyDecimal)input.Value).Value = parsed;
                        break;
                    }
                case Property.TYPE_SINGLE:
                    {
                        try
                        {
                            float parsed = float.Parse(value, weldeMex.drasaVo.Property.NumberFormat);
                            ((PropertySingle)input.Value).Value = parsed;
                        }
                        catch
                        {
                        }
                        break;
                    }
                case Property.TYPE_DOUBLE:
                    {
                        try
                        {
                            double parsed = double.Parse(value, weldeMex.drasaVo.Property.NumberFormat);
                            ((PropertyDouble)input.Value).Value = parsed;
                        }
                        catch
                        {
                        }
                        break;
                    }
                case Property.TYPE_CHAR:
                    {
                        char parsed = ' ';
                        // char.TryParse accepts only a one-character string, so "ab" leaves the
                        // value as it is.
                        if (char.TryParse(value, out parsed))
                            ((PropertyChar)input.Value).Value = parsed;
                        break;
                    }
                case Property.TYPE_DATETIME:
                    {
                        DateTime parsed = new DateTime();
                        if (DateTime.TryParse(value, out parsed))
                            ((PropertyDateTime)input.Value).Value = parsed;
                        break;
                    }
            }
        }

        private void SetFaultRepair()
        {
            // <квитирование обнуляет состояние каждый раз>
            foreach (Input input in _udpInputs)
            {
                input.setFault(false);
                input.setRepair(false);
            }
            // </квитирование обнуляет состояние каждый раз>
            if (FaultRepair.Instance._items != null)
                foreach (FaultRepairItemState item in FaultRepair.Instance._items.items)
                    foreach (Input input in _udpInputs)
                        if ((input.ServerID == item.device) && (input.ID == item.id))
                        {
                            // An input matches an item by both ServerID and ID; if several items
                            // match, the last one in the list decides both flags.
                            input.setFault(FaultRepair.isFault(item.state));
                            input.setRepair(FaultRepair.isRepair(item.state));
                        }
        }

        private MnemoViewer MnemoViewer
        {
            get { return (MnemoViewer)Viewer; }
        }

        #endregion

        #region Args

        public static string[] GetArgs(string fileName)
        {
            string dir = Path.GetDirectoryName(fileName);
            // The argument file is read as Windows-1251 text.
            string src = File.ReadAllText(fileName, Encoding.GetEncoding(1251));
            string[] args = ParseArgs(src);
            // If the first argument does not exist as given, it is taken as relative to the
            // argument file's folder; for C:\m\a.arg holding "main.mnm" it becomes C:\m\main.mnm.
            if ((args.Length > 0) && !File.Exists(args[0]))
                args[0] = Path.Combine(dir, args[0]);
            return args;
        }

        public static string[] ParseArgs(string args)
        {
            List<string> argsl = new List<string>();
            StringBuilder curs = new StringBuilder();
            bool quot = false;
            // Splits on spaces and line breaks outside double quotes. Inside quotes, spaces are
            // kept and line breaks dropped, and a quote also ends any token in progress. Opening a
            // quote seeds the token with a space, so even "" yields an entry; that entry survives
            // because empty entries are removed before trimming. For main.mnm "a b" c the result
            // is main.mnm, a b, c.
            for (int i = 0; i < args.Length; i++)
            {
                char c = args[i];
                bool add = true;
                switch (c)
                {
                    case '\r':
                    case '\n':
                    case ' ':
                        if (quot)
                            add = (c == ' ');
                        else
                        {
                            if (curs.Length != 0)
                            {
                                argsl.Add(curs.ToString());
                                curs.Length = 0;
                            }
                            add = false;
                        }
                        break;
                    case '"':
                        add = false;
                        if (curs.Length != 0)
                        {
                            argsl.Add(curs.ToString());
                            curs.Length = 0;
                        }
                        quot = !quot;
                        if (quot)
                            curs.Append(' ');
                        break;
                    case '!':
                        break;
                }
                if (add)
                    curs.Append(c);
            }
            if (curs.Length > 0)
                argsl.Add(curs.ToString());

            // The reverse loop stops above index 0, so the first entry is never removed, even when
            // empty.
            for (int i = argsl.Count - 1; i > 0; i--)
                if (argsl[i] == "")
                    argsl.RemoveAt(i);

            for (int i = 0; i < argsl.Count; i++)
                argsl[i] = argsl[i].Trim();

            return argsl.ToArray();
        }

        /// <summary>
        /// Indicator properties come in groups of MnemoIndicator.INPUT_ITEMS_COUNT: protocol, then two source fields. Only the
        /// protocol and those two fields take "%N" substitution. The loop stops at the first group
        /// whose name is null or does not start with "INPUT".
        /// </summary>
        private void ReplaceArgs(ParameterizedBlock block, string[] args)
        {
            for (int i = 0; i < block.Properties.Count; i += MnemoIndicator.INPUT_ITEMS_COUNT)
            {
                string engname = block.Properties[i].EngName;
                if (engname == null)
                    break;
                if (engname.IndexOf("INPUT") != 0)
                    return;
                CheckProtocolArg(block.Properties[i], args);
                // The protocol is read back after CheckProtocolArg, so a "%N" protocol is resolved
                // before it decides whether the two source fields get substitution.
                string protocol = ((PropertyString)block.Properties[i]).Value;
                CheckPropertyArg(block.Properties[i + 1], args, protocol);
                CheckPropertyArg(block.Properties[i + 2], args, protocol);
            }
        }

        private void CheckProtocolArg(Property property, string[] args)
        {
            PropertyString pstring = (PropertyString)property;
            string protocol = pstring.Value;
            // Only a value that starts with % followed by a whole number is replaced: "%2" becomes
            // args[2], while "%x" or a value with % elsewhere stays as it is.
            if ((protocol != null) && (protocol.IndexOf('%') == 0))
            {
                int index = -1;
                if (int.TryParse(protocol.Substring(1), out index))
                    pstring.Value = args[index];
            }
        }

        private void CheckPropertyArg(Property property, string[] args, string protocol)
        {
            PropertyString pstring = (PropertyString)property;
            string value = pstring.Value;
            // Source fields are substituted only for the OPC and OpcUdp protocols; DICTIONARY and
            // any other protocol keep their text verbatim.
            switch (protocol)
            {
                case "OPC":
                case "OpcUdp":
                    if ((value != null) && (value.IndexOf('%') == 0))
                    {
                        int index = -1;
                        if (int.TryParse(value.Substring(1), out index))
                            pstring.Value = args[index];
                    }
                    break;
            }
        }
        #endregion
    }
}

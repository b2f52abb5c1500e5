/*
 * Shows the points tree as an editable grid. Each row is a ksNode whose Data is a device, an item
 * or a typed tag, and each column is picked by its ID. Painting, editing, menus and check boxes
 * all use the same dispatch: archive columns go to Archive, calculated columns go to CalcColumn,
 * and the rest are handled by a switch on the column ID here. An edit starts from a click or key
 * in startEditCell, which stores the node and column in _editedNode and _editedCol. The PostEdit
 * handler then writes the text back through setValue and shows any error in a message box. Unset
 * limits are kept as the minimum or maximum value of their type and are drawn as empty cells.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using weldeMex.KS;

namespace weldeMex.ProjectControl
{
    public class PointsGrid : ksGrid
    {
        /// <summary>
        /// Raised from setNodeValue when a device gets a new, free number, before deviceData.id is
        /// overwritten. A handler therefore still sees the old id on the node and the new one in
        /// newID.
        /// </summary>
        public NodeSetIdEventHandler OnDeviceIdEdit;
        /// <summary>
        /// Raised like OnDeviceIdEdit, but for an item whose new number passed the type and
        /// duplicate checks; it fires before itemData.id changes.
        /// </summary>
        public NodeSetIdEventHandler OnItemIdEdit;

        /// <summary>
        /// Target of the edit box opened by startEditCell; the PostEdit handler reads it back, so
        /// it is set before Edit is called.
        /// </summary>
        private ksNode _editedNode;
        private GridColumn _editedCol;
        /// <summary>
        /// Group column of the archive columns, set in createColumns; sortArchiveColumns walks its
        /// Children.
        /// </summary>
        internal GridColumn _arhivCol;

        /// <summary>
        /// Owning form, used for the shared drop-down menus, the type-menu check and the tree that
        /// moves archive columns.
        /// </summary>
        private PointsConfigForm _pointsForm;
        /// <summary>
        /// When true, startEditCell returns at once, so no cell can be toggled, chosen from a menu
        /// or typed into.
        /// </summary>
        private bool _readOnly;

        public PointsGrid(PointsConfigForm pointsForm, bool readOnly)
        {
            _pointsForm = pointsForm;
            _readOnly = readOnly;

            createColumns();
            init();
        }

        /// <summary>
        /// Brings the archive child columns into the order of nodes, so the node at position k owns
        /// the column at index k. For each node it looks for the child column whose Data is that
        /// node and, if that column is at another index, calls the form tree's moveArhiv with the
        /// found and wanted index. E.g. for nodes [A, B] and children ordered [B, A], A is found at
        /// 1 and moveArhiv(1, 0) is called. BeginUpdate and EndUpdate bracket the moves.
        /// </summary>
        public void sortArchiveColumns(ksNode[] nodes)
        {
            BeginUpdate();

            int newIndex = 0;

            foreach (ksNode node in nodes)
            {
                for (int i = 0; i < _arhivCol.Children.Count; i++)
                {
                    GridColumn col = _arhivCol.Children[i];

                    if (col.Data == node && i != newIndex)
                    {
                        _pointsForm.Tree.moveArhiv(i, newIndex);
                    }
                }
                // The target index advances once per node, including a node that has no matching
                // column.
                newIndex++;
            }

            EndUpdate();
        }

        #region Form's logic

        /// <summary>
        /// Decides whether a cell is drawn and toggled as a check box; apart from archive and
        /// calculated columns, only column 9 on a tag row is one.
        /// </summary>
        private bool isCheckBoxCell(ksNode node, GridColumn col)
        {
            if (Archive.isArchiveCol(col))
            {
                return Archive.isCheckBoxCell(node, col);
            }
            else if (CalcColumn.IsCalcColumn(col))
            {
                return CalcColumn.isCheckBoxCell(node, col);
            }
            else
            {
                switch (col.ID)
                {
                    case 9:
                        return weldeMexTree.IsTag(node);
                    default:
                        return false;
                }
            }
        }

        /// <summary>
        /// Decides whether a cell opens the text editor. Limit columns 2, 3 and 41 to 44 accept
        /// int, float and date-time tags; column 1 accepts int and float tags; columns 5 and 7
        /// accept float tags only. Column 10 is editable on any row with a node, 104 on logic
        /// devices and tags, 1041 on tags, and 101 on logic devices only.
        /// </summary>
        private bool isEditableCell(ksNode node, GridColumn col)
        {
            if (Archive.isArchiveCol(col))
            {
                return Archive.isEditableCell(node, col);
            }
            else if (CalcColumn.IsCalcColumn(col))
            {
                return CalcColumn.IsEditableCell(node, col);
            }
            else
            {
                switch (col.ID)
                {
                    case 1:
                        return weldeMexTree.IsIntTag(node) || weldeMexTree.IsFloatTag(node);
                    case 2:
                    case 3:
                    case 41:
                    case 42:
                    case 43:
                    case 44:
                        return weldeMexTree.IsIntTag(node) || weldeMexTree.IsFloatTag(node) || weldeMexTree.IsDateTimeTag(node);
                    case 7:
                        return weldeMexTree.IsFloatTag(node);
                    case 5:
                        return weldeMexTree.IsFloatTag(node);
                    case 10:
                        return node != null;
                    case 101:
                        return weldeMexTree.IsLogicDevice(node);
                    case 102:
                    case 103:
                        return weldeMexTree.IsOpcTag(node);
                    case 104:
                        return weldeMexTree.IsLogicDevice(node) || weldeMexTree.IsTag(node);
                    case 1041:
                        return weldeMexTree.IsTag(node);
                    default:
                        return false;
                }
            }
        }

        /// <summary>
        /// Columns answered with a drop-down menu: 1 and 1041 on any row, and 5 only for float
        /// tags. startEditCell checks this before isEditableCell, so for these columns the menu is
        /// used even where the cell is also editable.
        /// </summary>
        private bool isMenuCell(ksNode node, GridColumn col)
        {
            switch (col.ID)
            {
                case 1:
                case 1041:
                    return true;
                case 5:
                    return weldeMexTree.IsFloatTag(node);
                default:
                    return false;
            }
        }

        /// <summary>
        /// Alignment for painted text; columns not listed, such as the numeric limits, are
        /// right-aligned.
        /// </summary>
        private ContentAlignment getAlignment(ksNode node, GridColumn col)
        {
            if (Archive.isArchiveCol(col))
            {
                return Archive.getAlignment(node, col);
            }
            else if (CalcColumn.IsCalcColumn(col))
            {
                return CalcColumn.GetAlignment(node, col);
            }
            else
            {
                switch (col.ID)
                {
                    case 1:
                    case 101:
                    case 1041:
                        return ContentAlignment.MiddleCenter;
                    case 10:
                    case 102:
                    case 103:
                        return ContentAlignment.MiddleLeft;
                    default:
                        return ContentAlignment.MiddleRight;
                }
            }
        }

        /// <summary>
        /// Alignment of the edit box opened by startEditCell. Column 1041 is not listed, but it is
        /// a menu cell and never reaches the edit box.
        /// </summary>
        private HorizontalAlignment getHorzAlignment(ksNode node, GridColumn col)
        {
            if (Archive.isArchiveCol(col))
            {
                return Archive.getHorzAlignment(node, col);
            }
            else if (CalcColumn.IsCalcColumn(col))
            {
                return CalcColumn.GetHorzAlignment(node, col);
            }
            else
            {
                switch (col.ID)
                {
                    case 1:
                    case 101:
                        return HorizontalAlignment.Center;
                    case 10:
                    case 102:
                    case 103:
                        return HorizontalAlignment.Left;
                    default:
                        return HorizontalAlignment.Right;
                }
            }
        }

        /// <summary>
        /// Paints one cell: a check box for toggle cells, otherwise the text from getStr. White is
        /// used only when both the row and the column have focus, and rows without a node are left
        /// blank.
        /// </summary>
        private void gridCellPaint(object sender, CellPaintEventArgs e)
        {
            if (e.Node == null)
            {
                return;
            }

            Boolean isFocused = e.Node.Focused && e.Column.Focused;

            if (isCheckBoxCell(e.Node, e.Column))
            {
                DrawCheckBox(e.Rect, getBoolValue(e.Node, e.Column), isFocused ? Pens.White : Pens.Black, true, ContentAlignment.MiddleCenter, e.Graphics);
            }
            else
            {
                string strValue = getStr(e.Node, e.Column);
                // getStr returns null for unset values and for columns that do not apply to the
                // row, which leaves the cell empty.
                if (strValue != null)
                {
                    DrawString(strValue,
                        e.Rect,
                        getAlignment(e.Node, e.Column),
                        true,
                        this.Font,
                        isFocused ? Brushes.White : Brushes.Black,
                        e.Graphics);
                }
            }
        }

        /// <summary>
        /// Gives the text shown in a cell, which is also the starting text of its edit box. Each of
        /// the three as casts gives null unless node.Data is of that kind.
        /// </summary>
        private string getStr(ksNode node, GridColumn col)
        {
            if (node == null)
            {
                return null;
            }
            if (Archive.isArchiveCol(col))
            {
                return Archive.getStr(node, col);
            }
            else if (CalcColumn.IsCalcColumn(col))
            {
                return CalcColumn.getStr(node, col);
            }
            else
            {
                NodeData nodeData = node.Data as NodeData;
                DeviceData deviceData = node.Data as DeviceData;
                ItemData itemData = node.Data as ItemData;

                switch (col.ID)
                {
                    case 999:
                        // Prefers the item's device number, then the device's own id, then the
                        // node's ID.
                        return itemData != null ? itemData.device.ToString() : (deviceData != null ? deviceData.id.ToString() : nodeData.ID.ToString());
                    case 1:
                        return itemData != null ? itemData.uom : null;
                    case 7:
                        return getAperture(node);
                    case 10:
                        return nodeData.prim;
                    case 2:
                    case 3:
                    case 5:
                    case 41:
                    case 42:
                    case 43:
                    case 44:
                        // Column 5 is routed here too; for float tags getMinMax returns the format
                        // string for it.
                        return getMinMax(node, col.ID);
                    case 101:
                        return deviceData != null ? deviceData.host : null;
                    case 102:
                        return weldeMexTree.IsOpcTag(node) ? itemData.progID : null;
                    case 103:
                        return weldeMexTree.IsOpcTag(node) ? itemData.itemID : null;
                    case 104:
                        return deviceData != null ? deviceData.id.ToString() : (itemData != null ? itemData.id.ToString() : null);
                    // Type part of the item id, as named by ItemData.getType.
                    case 1041:
                        return itemData != null ? ItemData.getType(itemData.id) : null;
                    // Only the low 12 bits of the item id are shown, e.g. id 0x1234 shows 564.
                    case 1042:
                        return itemData != null ? (itemData.id & 0xfff).ToString() : null;
                    default:
                        return null;
                }
            }
        }

        /// <summary>
        /// Reads one limit field of an int, float or date-time tag, chosen by column ID, and
        /// formats it, with null for an unset sentinel. An ID not in the switch keeps the starting
        /// MinValue, which also formats as null. For float tags, ID 5 returns the format string
        /// instead.
        /// </summary>
        private String getMinMax(ksNode node, int id)
        {
            if (weldeMexTree.IsIntTag(node))
            {
                IntItemData itemData = node.Data as IntItemData;
                int intValue = int.MinValue;

                switch (id)
                {
                    case 2:
                        intValue = itemData.min;
                        break;
                    case 3:
                        intValue = itemData.max;
                        break;
                    case 41:
                        intValue = itemData.bottomAvar;
                        break;
                    case 42:
                        intValue = itemData.bottomPred;
                        break;
                    case 43:
                        intValue = itemData.topPred;
                        break;
                    case 44:
                        intValue = itemData.topAvar;
                        break;
                }
                return getIntValue(intValue);
            }
            else if (weldeMexTree.IsFloatTag(node))
            {
                FloatItemData itemData = node.Data as FloatItemData;
                double floatValue = double.MinValue;
                switch (id)
                {
                    case 2:
                        floatValue = itemData.min;
                        break;
                    case 3:
                        floatValue = itemData.max;
                        break;
                    case 41:
                        floatValue = itemData.bottomAvar;
                        break;
                    case 42:
                        floatValue = itemData.bottomPred;
                        break;
                    case 43:
                        floatValue = itemData.topPred;
                        break;
                    case 44:
                        floatValue = itemData.topAvar;
                        break;
                    case 5:
                        return itemData.format;
                }
                return getFloatValue(floatValue);
            }
            else if (weldeMexTree.IsDateTimeTag(node))
            {
                DateTimeItemData itemData = node.Data as DateTimeItemData;
                DateTime dateTimeValue = DateTime.MinValue;

                switch (id)
                {
                    case 2:
                        dateTimeValue = itemData.min;
                        break;
                    case 3:
                        dateTimeValue = itemData.max;
                        break;
                    case 41:
                        dateTimeValue = itemData.bottomAvar;
                        break;
                    case 42:
                        dateTimeValue = itemData.bottomPred;
                        break;
                    case 43:
                        dateTimeValue = itemData.topPred;
                        break;
                    case 44:
                        dateTimeValue = itemData.topAvar;
                        break;
                }
                return getDateTimeValue(dateTimeValue);
            }

            return null;
        }

        /// <summary>
        /// Aperture text of a float tag, with % appended when aperturePercent is set, e.g. 2.5
        /// shows as 2.5%.
        /// </summary>
        private String getAperture(ksNode node)
        {
            if (weldeMexTree.IsFloatTag(node))
            {
                FloatItemData itemData = node.Data as FloatItemData;
                string Value = itemData.aperture.ToString(ModulesConfigForm.NumberFormat);
                if (itemData.aperturePercent)
                    Value += "%";
                return Value;
            }
            return null;
        }

        /// <summary>
        /// Both int.MinValue and int.MaxValue mean unset. setMinMax stores an empty low limit as
        /// MinValue and an empty high limit as MaxValue, and either one shows as an empty cell.
        /// </summary>
        private string getIntValue(int value)
        {
            return (value == int.MinValue || value == int.MaxValue)
                ? null : value.ToString();
        }

        /// <summary>
        /// Same rule for doubles, formatted with ModulesConfigForm.NumberFormat, the format
        /// setMinMax parses with, so shown text parses back.
        /// </summary>
        private string getFloatValue(double value)
        {
            return (value == double.MinValue || value == double.MaxValue)
                ? null : value.ToString(ModulesConfigForm.NumberFormat);
        }

        /// <summary>
        /// Same rule for dates; ToString here and DateTime.Parse in setMinMax both use the current
        /// culture.
        /// </summary>
        private string getDateTimeValue(DateTime value)
        {
            return (value == DateTime.MinValue || value == DateTime.MaxValue)
                ? null : value.ToString();
        }

        /// <summary>
        /// Current state of a check box cell; outside archive and calculated columns, only column 9
        /// holds a value, the item's isHidden flag.
        /// </summary>
        private bool getBoolValue(ksNode node, GridColumn col)
        {
            if (Archive.isArchiveCol(col))
            {
                return Archive.getBoolValue(col.ID, Archive.getArchiveIndex(col), node);
            }
            else if (CalcColumn.IsCalcColumn(col))
            {
                return CalcColumn.getBoolValue(col, node);
            }
            else
            {
                ItemData itemData = node.Data as ItemData;
                switch (col.ID)
                {
                    case 9:
                        return itemData.isHidden;
                    default:
                        return false;
                }
            }
        }

        /// <summary>
        /// Entry point for editing from a click or key. The checks run in a fixed order (check box,
        /// then menu, then text editor), so a cell that matches several takes the first. A check
        /// box is toggled and repainted at once, and a menu opens at the cell's top-left corner. A
        /// text cell opens the edit box with its current text and records the node and column for
        /// PostEdit.
        /// </summary>
        private void startEditCell(ksNode node, GridColumn col)
        {
            if (_readOnly)
            {
                return;
            }

            if (isCheckBoxCell(node, col))
            {
                invertBoolValue(node, col);
                Invalidate();
            }
            else if (isMenuCell(node, col))
            {
                // getMenu returns null when the form rejects the type menu for this node or the
                // column has no menu; then nothing opens.
                ContextMenuStrip menu = getMenu(node, col);
                if (menu != null)
                {
                    Rectangle rect = CellRect(col, node);
                    menu.Show(this, rect.Location);
                }
            }
            else if (isEditableCell(node, col))
            {
                _editedNode = node;
                _editedCol = col;
                Edit(col, node,
                    getStr(node, col),
                    getHorzAlignment(node, col),
                    Font);
            }
        }

        /// <summary>
        /// Picks and prepares the drop-down for a menu cell. Column 1 refills the shared units
        /// menu. Column 5 ticks, among the first 7 items, the one whose text equals the tag's
        /// format. Column 1041 ticks, among the first 14 items, the one matching the id's type, but
        /// only if checkTypeMenuOnPopup accepts the node; otherwise null is returned.
        /// </summary>
        private ContextMenuStrip getMenu(ksNode node, GridColumn col)
        {
            ContextMenuStrip menu = null;

            switch (col.ID)
            {
                case 1:
                    menu = _pointsForm.uomsMenu;
                    _pointsForm.fillUomsMenu();
                    break;

                case 5:
                    menu = _pointsForm.formatMenu;
                    String format = (node.Data as FloatItemData).format;
                    for (int i = 0; i < 7; i++)
                    {
                        ToolStripMenuItem item = (ToolStripMenuItem)menu.Items[i];
                        item.Checked = format == item.Text;
                    }
                    break;

                case 1041:
                    ItemData data = node.Data as ItemData;
                    if (_pointsForm.checkTypeMenuOnPopup(node))
                    {
                        menu = _pointsForm.typeMenu;
                        for (int i = 0; i < 14; i++)
                        {
                            ToolStripMenuItem item = (ToolStripMenuItem)menu.Items[i];
                            item.Checked = item.Text == ItemData.getType(data.id);
                        }
                    }
                    break;
            }

            return menu;
        }

        /// <summary>
        /// Writes edited text back. If the row is selected and the column is not 10, 312, 103 or
        /// 104, the same text goes to every selected row whose cell is editable, so one edit can
        /// set a limit on many tags. Otherwise only the edited row changes. An exception on any row
        /// stops the loop and reaches the PostEdit handler, and rows handled before it keep their
        /// new values.
        /// </summary>
        private void setValue(String value, ksNode node, GridColumn col)
        {
            if (!node.Selected
                || col.ID == 10
                || col.ID == 312
                || col.ID == 103
                || col.ID == 104)
            {
                setNodeValue(value, node, col);
            }
            else
            {
                foreach (ksNode selNode in Tree.Selected)
                {
                    if (isEditableCell(selNode, col))
                    {
                        setNodeValue(value, selNode, col);
                    }
                }
            }
        }

        /// <summary>
        /// Applies text to one node. Archive and calculated columns delegate and return; the rest
        /// switch on the column ID and write straight into the node's data object.
        /// </summary>
        private void setNodeValue(String value, ksNode node, GridColumn col)
        {
            if (Archive.isArchiveCol(col))
            {
                Archive.setValue(value, node, col);
                return;
            }
            else if (CalcColumn.IsCalcColumn(col))
            {
                CalcColumn.setValue(value, node, col);
                return;
            }

            NodeData nodeData = node.Data as NodeData;
            DeviceData deviceData = node.Data as DeviceData;
            ItemData itemData = node.Data as ItemData;
            double apert;
            Byte deviceID;
            UInt16 itemID;

            switch (col.ID)
            {
                case 1:
                    itemData.uom = value;
                    break;
                case 7:
                    // Archive.getAperture parses the text, and setAperture reads a negative result
                    // as a percent aperture.
                    apert = Archive.getAperture(value);
                    setAperture(node, apert);
                    break;
                case 10:
                    nodeData.prim = value;
                    break;
                case 2:
                case 3:
                case 41:
                case 42:
                case 43:
                case 44:
                    setMinMax(node, col.ID, value);
                    break;
                case 101:
                    deviceData.host = value;
                    break;
                case 102:
                    itemData.progID = value;
                    break;
                case 103:
                    itemData.itemID = value;
                    break;
                // Number column: device rows change their byte id, item rows their 16-bit id. Text
                // that is not a number in range throws from Byte.Parse or UInt16.Parse and ends up
                // in the PostEdit error box. Entering the current id changes nothing.
                case 104:
                    if (deviceData != null)
                    {
                        deviceID = Byte.Parse(value);
                        if (deviceData.id != deviceID)
                        {
                            // A new device id is accepted only if the tree reports it free;
                            // otherwise the edit fails with an exception.
                            if (((PointsTree)Tree).IsFreeDeviceID(deviceID))
                            {
                                if (OnDeviceIdEdit != null)
                                {
                                    OnDeviceIdEdit(this, new NodeSetIdEventArgs(node, deviceID));
                                }
                                deviceData.id = deviceID;
                            }
                            else
                            {
                                throw new Exception("Такой номер уже существует");
                            }
                        }
                    }
                    else
                    {
                        itemID = UInt16.Parse(value);
                        if (itemData.id != itemID)
                        {
                            //т.к. id = прибор + тип + номер, достаточно контроллировать номер - он будет уникален
                            if (ItemData.getType(itemData.id) == ItemData.getType(itemID))
                            {
                                // The new item id must have the same type as the old one and must
                                // not already exist under the same device in the tree.
                                if (((PointsTree)Tree).getItem(itemData.device, itemID) == null)
                                {
                                    if (OnItemIdEdit != null)
                                    {
                                        OnItemIdEdit(this, new NodeSetIdEventArgs(node, itemID));
                                    }
                                    itemData.id = itemID;
                                }
                                else
                                {
                                    throw new Exception("Такой номер уже существует");
                                }
                            }
                            else
                            {
                                throw new Exception("Номер принадлежит другому типу тегов");
                            }
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Parses text into one limit of an int, float or date-time tag. Blank text clears the
        /// limit: min, bottomAvar and bottomPred get MinValue, while max, topPred and topAvar get
        /// MaxValue, the values getMinMax shows as empty. E.g. clearing column 3 on an int tag
        /// stores int.MaxValue. Parse failures throw and are reported by the PostEdit handler.
        /// </summary>
        private void setMinMax(ksNode node, int id, String value)
        {
            if (weldeMexTree.IsIntTag(node))
            {
                IntItemData itemData = node.Data as IntItemData;
                value = value.Trim();
                int intValue = value == "" ? int.MinValue : int.Parse(value);

                switch (id)
                {
                    case 2:
                        itemData.min = intValue;
                        break;
                    case 3:
                        itemData.max = intValue == int.MinValue ? int.MaxValue : intValue;
                        break;
                    case 41:
                        itemData.bottomAvar = intValue;
                        break;
                    case 42:
                        itemData.bottomPred = intValue;
                        break;
                    case 43:
                        itemData.topPred = intValue == int.MinValue ? int.MaxValue : intValue;
                        break;
                    case 44:
                        itemData.topAvar = intValue == int.MinValue ? int.MaxValue : intValue;
                        break;
                }
            }
            else if (weldeMexTree.IsFloatTag(node))
            {
                FloatItemData itemData = node.Data as FloatItemData;
                value = value.Trim();
                // Parsed with ModulesConfigForm.NumberFormat, the same format getFloatValue
                // writes.
                double floatValue = value == "" ? double.MinValue : double.Parse(value, ModulesConfigForm.NumberFormat);

                switch (id)
                {
                    case 2:
                        itemData.min = floatValue;
                        break;
                    case 3:
                        itemData.max = floatValue == double.MinValue ? double.MaxValue : floatValue;
                        break;
                    case 41:
                        itemData.bottomAvar = floatValue;
                        break;
                    case 42:
                        itemData.bottomPred = floatValue;
                        break;
                    case 43:
                        itemData.topPred = floatValue == double.MinValue ? double.MaxValue : floatValue;
                        break;
                    case 44:
                        itemData.topAvar = floatValue == double.MinValue ? double.MaxValue : floatValue;
                        break;
                }
            }
            else if (weldeMexTree.IsDateTimeTag(node))
            {
                DateTimeItemData itemData = node.Data as DateTimeItemData;
                value = value.Trim();
                DateTime dateTimeValue = value == "" ? DateTime.MinValue : DateTime.Parse(value);

                switch (id)
                {
                    case 2:
                        itemData.min = dateTimeValue;
                        break;
                    case 3:
                        itemData.max = dateTimeValue == DateTime.MinValue ? DateTime.MaxValue : dateTimeValue;
                        break;
                    case 41:
                        itemData.bottomAvar = dateTimeValue;
                        break;
                    case 42:
                        itemData.bottomPred = dateTimeValue;
                        break;
                    case 43:
                        itemData.topPred = dateTimeValue == DateTime.MinValue ? DateTime.MaxValue : dateTimeValue;
                        break;
                    case 44:
                        itemData.topAvar = dateTimeValue == DateTime.MinValue ? DateTime.MaxValue : dateTimeValue;
                        break;
                }
            }
        }

        /// <summary>
        /// The sign of the parsed value carries the percent flag: e.g. -5 sets aperturePercent and
        /// stores 5, which getAperture shows as 5%. Rows that are not float tags are left
        /// unchanged.
        /// </summary>
        private void setAperture(ksNode node, double aperture)
        {
            if (weldeMexTree.IsFloatTag(node))
            {
                FloatItemData itemData = node.Data as FloatItemData;
                itemData.aperturePercent = aperture < 0;
                itemData.aperture = Math.Abs(aperture);
            }
        }

        /// <summary>
        /// Toggles a check box cell. The new value comes from the clicked node only and is then set
        /// on every selected node that has a check box in that column, so a mixed selection ends up
        /// all equal rather than each flipping. E.g. clicking an unchecked, selected cell while
        /// another selected row is checked leaves both checked. An unselected node changes alone.
        /// </summary>
        private void invertBoolValue(ksNode node, GridColumn col)
        {
            bool value = !getBoolValue(node, col);

            if (!node.Selected)
            {
                invertNodeBoolValue(node, col, value);
            }
            else
            {
                foreach (ksNode selNode in Tree.Selected)
                {
                    if (isCheckBoxCell(selNode, col)) invertNodeBoolValue(selNode, col, value);
                }
            }
        }

        /// <summary>
        /// Sets one node's check box value rather than flipping it. Archive and calculated columns
        /// delegate first, and then column 9 writes isHidden.
        /// </summary>
        private void invertNodeBoolValue(ksNode node, GridColumn col, bool value)
        {
            if (Archive.isArchiveCol(col))
            {
                Archive.invertBoolValue(node, col, value);
            }
            if (CalcColumn.IsCalcColumn(col))
            {
                CalcColumn.invertBoolValue(node, col, value);
            }
            ItemData itemData = node.Data as ItemData;
            switch (col.ID)
            {
                case 9:
                    itemData.isHidden = value;
                    break;
            }
        }

        #endregion

        #region Form's initializing

        /// <summary>
        /// Builds the columns in display order. The first argument of AddColumn is the ID that
        /// every switch in this class dispatches on, and the last is a parent under which the new
        /// column is nested. Column 104 sits under 100 and groups 1041 and 1042, and column 4
        /// groups the limits 41 to 44. The archive group is kept in _arhivCol, and calculated
        /// columns are added right after it, before columns 9 and 10.
        /// </summary>
        private void createColumns()
        {
            ContentAlignment al = ContentAlignment.TopLeft;
            GridColumn parentCol = AddColumn(100, 130, "Идентификаторы", al, null);
            AddColumn(101, 120, "Host", al, parentCol);
            AddColumn(102, 150, "ProgID", al, parentCol);
            AddColumn(103, 150, "ItemID", al, parentCol);

            parentCol = AddColumn(104, 60, "Номер", al, parentCol);
            AddColumn(1041, 60, "Тип", al, parentCol);
            AddColumn(1042, 50, "Номер", al, parentCol);
            AddColumn(1, 50, "Ед. изм.", al, null);
            AddColumn(5, 55, "Формат", al, null);
            AddColumn(7, 70, "Апертура", al, null);
            AddColumn(2, 60, "Min", al, null);
            AddColumn(3, 60, "Max", al, null);
            // вставляем вложенные колонки
            parentCol = AddColumn(4, 70, "Уставки", al, null);

            AddColumn(41, 70, "Нижняя аварийная", al, parentCol);
            AddColumn(42, 90, "Нижняя преду- предительная", al, parentCol);
            AddColumn(43, 90, "Верхняя преду- предительная", al, parentCol);
            AddColumn(44, 70, "Верхняя аварийная", al, parentCol);

            _arhivCol = AddColumn(6, 100, "Архивирование", al, null);

            CalcColumn.createColumns(this);

            AddColumn(9, 60, "Скрытый", al, null);
            AddColumn(10, 100, "Примечание", al, null);
        }

        /// <summary>
        /// Wires the grid events. A click starts editing only on a row with a node and only if the
        /// cell already had focus or the click is a double click, so a first single click just
        /// focuses. Return, Space and F2 edit the focused cell.
        /// </summary>
        private void init()
        {
            AllowColumnSize = true;

            CellPaint += new CellPaintEventHandler(gridCellPaint);
            CellClick += (sender, e) =>
            {
                if (e.Node != null && (e.Node.Focused && e.Column.Focused || e.Clicks == 2))
                {
                    startEditCell(e.Node, e.Column);
                }
            };

            KeyDown += (sender, e) =>
            {
                switch (e.KeyCode)
                {
                    case Keys.Return:
                    case Keys.Space:
                    case Keys.F2:
                        startEditCell(Tree.FocusedNode, FocusedColumn);
                        break;
                }
            };

            // Commits the edit box text to _editedNode and _editedCol. Any exception, whether from
            // parsing or from the id checks in setNodeValue, sets e.OK to false and shows its
            // message in an error box.
            PostEdit += (sender, e) =>
            {
                try
                {
                    setValue(e.Text, _editedNode, _editedCol);

                    Invalidate();
                }
                catch (Exception Ex)
                {
                    e.OK = false;

                    //пробуем сбросить Multiline
                    editBox.Multiline = false;
                    editBox.Multiline = true;
                    MessageBox.Show(Ex.Message, "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            };
        }

        #endregion
    }

    /// <summary>
    /// Event data for OnDeviceIdEdit and OnItemIdEdit: the node being changed plus its new id. The
    /// id is an int so it can hold both the byte device id and the 16-bit item id.
    /// </summary>
    public class NodeSetIdEventArgs : NodeEventArgs
    {
        public int newID;

        public NodeSetIdEventArgs(ksNode node, int newID)
            : base(node)
        {
            this.newID = newID;
        }
    }
}

/*
 * A two-column grid of values and notes that paints, and in editable mode edits, the rows of a
 * module tree. Painting goes through grid_CellPaint, which draws a checkbox, a TCP role label or
 * text according to the row. Keys and clicks all lead to startGridEdit, which opens a menu, flips
 * a checkbox or starts the inline editor. When an inline edit ends, PostEdit writes the text
 * through setValue to the node stored in _editedNode/_editedCol. _form supplies the menus and the
 * validation data, so it must be assigned before any editing.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Net;
using weldeMex.KS;

namespace weldeMex.ProjectControl
{
    public class ModulesGrid : ksGrid
    {
        /// <summary>
        /// readOnly only decides whether the key, click and post-edit handlers are attached; the
        /// columns and painting are set up either way.
        /// </summary>
        public ModulesGrid(bool readOnly)
        {
            init(readOnly);
        }

        /// <summary>
        /// Checkbox cells draw only the checkbox and return. In column 1 of a protocol row the TCP
        /// role label is drawn right-aligned in silver, and the normal text is then still drawn
        /// left-aligned in the same cell, so both can appear.
        /// </summary>
        private void grid_CellPaint(object sender, CellPaintEventArgs e)
        {
            if (e.Node == null)
                return;

            // sel marks the focused cell, so the checkbox pen turns white to match the white text
            // from getBrush.
            var sel = e.Node.Focused && e.Column.Focused;

            if (isCheckBoxCell(e.Node, e.Column))
            {
                // The checked state comes from the module's NodeData, not from the node itself;
                // isCheckBoxCell has already confirmed that the module is not null.
                var module = weldeMexTree.getModule(e.Node);
                DrawCheckBox(e.Rect, ((NodeData)module.Data).getBool(e.Node),
                    sel ? Pens.White : Pens.Black, true, ContentAlignment.MiddleLeft, e.Graphics);
                return;
            }

            if (e.Column.ID == 1 && weldeMexTree.IsProtocol(e.Node))
            {
                var status = getTcpStatus(e.Node);
                if (status != null)
                    DrawString(status, e.Rect, ContentAlignment.MiddleRight, true,
                        Font, Brushes.Silver, e.Graphics);
            }

            var str = getStr(e.Node, e.Column);
            if (str != null)
                DrawString(str, e.Rect, getAlignment(e.Node, e.Column), true,
                    getFont(e.Node, e.Column), getBrush(e.Node, e.Column), e.Graphics);
        }

        /// <summary>
        /// The edit target is stored when the inline editor opens and read back by the PostEdit
        /// handler, which gets only the text. _form is assigned from outside and is dereferenced by
        /// menus, checkbox toggling and the checks.
        /// </summary>
        internal ksNode _editedNode;
        GridColumn _editedCol;
        internal ModulesConfigForm _form;

        #region Вспомогательные

        /// <summary>
        /// Column 1 of protocol, format, access, mnemo storage protocol and SQL type rows opens a
        /// menu. startGridEdit shows it only if getMenu returns a non-null menu.
        /// </summary>
        private bool isMenuCell(ksNode node, GridColumn col)
        {
            return col.ID == 1 && (weldeMexTree.IsProtocol(node) || weldeMexTree.IsFormat(node) ||
                weldeMexTree.IsAccess(node) || weldeMexTree.IsMnemoStorageProtocol(node) || weldeMexTree.IsSqlType(node));
        }

        /// <summary>
        /// Computer rows never get a checkbox. Other rows in column 1 ask their module's NodeData
        /// whether the node is a checkbox node.
        /// </summary>
        private bool isCheckBoxCell(ksNode node, GridColumn col)
        {
            if (node == null || weldeMexTree.IsComputer(node))
                return false;

            if (col.ID == 1)
            {
                var module = weldeMexTree.getModule(node);
                if (module != null)
                    return ((NodeData)module.Data).isCheckBoxNode(node);
            }

            return false;
        }

        /// <summary>
        /// Column 1 asks the module's NodeData whether the string can be edited; column 2 (the
        /// note) returns true with no node check.
        /// </summary>
        private bool IsEditableCell(ksNode node, GridColumn col)
        {
            switch (col.ID)
            {
                case 1:
                    if (node == null || weldeMexTree.IsComputer(node))
                        return false;

                    var module = weldeMexTree.getModule(node);
                    if (module != null)
                        return ((NodeData)module.Data).isEditableString(node);
                    break;
                case 2:
                    return true;
            }

            return false;
        }

        /// <summary>
        /// The order is menu, then checkbox, then inline editor, so a cell that matches more than
        /// one kind is handled only by the first.
        /// </summary>
        private void startGridEdit(ksNode node, GridColumn col)
        {
            if (isMenuCell(node, col))
            {
                var cr = CellRect(col, node);
                var menu = getMenu(node, col);
                if (menu != null)
                    menu.Show(this, cr.Left, cr.Bottom);
            }
            else if (isCheckBoxCell(node, col))
            {
                var module = weldeMexTree.getModule(node);
                var data = module.Data as ArchivatorData;
                // For an archivator on the current server, the value is flipped temporarily so
                // that checkMnemoViewerArchive sees the new state, then flipped back. If the check
                // fails, the toggle is dropped and the value stays as it was.
                if (data != null && weldeMexTree.IsArchivatorCurrentServer(node))
                {
                    data.invert(node);
                    var stop = !_form.checkMnemoViewerArchive(module);
                    data.invert(node);
                    if (stop)
                    {
                        return;
                    }
                }

                ((NodeData)module.Data).invert(node);
                // Reached only when no check blocked the toggle; Invalidate repaints the new
                // checkbox state.
                this.Invalidate();
            }
            else if (IsEditableCell(node, col))
            {
                // These must be set before Edit, because PostEdit uses them to know which cell
                // receives the text.
                _editedNode = node;
                _editedCol = col;
                Edit(col, node, getStr(node, col), getHorzAlignment(node, col), Font);
            }
        }

        private ContextMenuStrip getMenu(ksNode node, GridColumn col)
        {
            if (weldeMexTree.IsProtocol(node))
            {
                // The protocol menu belongs to the form and is shared by all rows, so it is
                // reconfigured for this row each time before it is returned.
                setProtocolMenu(node);
                return _form.protocolMenu;
            }
            else if (weldeMexTree.IsFormat(node))
                return _form.archiveFormatMenu;
            else if (weldeMexTree.IsAccess(node))
                return _form.archiveAccessMenu;
            else if (weldeMexTree.IsSqlType(node))
                return _form.sqlTypeMenu;

            return null;
        }

        private void setProtocolMenu(ksNode node)
        {
            // The archive item is visible only for message receiver or mnemo viewer protocol rows.
            _form.archiveItem.Visible = weldeMexTree.IsMessageReceiverProtocol(node) || weldeMexTree.IsMnemoViewerProtocol(node);
        }

        /// <summary>
        /// Column 1: OPC rows give text only for tags, showing the type name for the item id; other
        /// rows use their module's getStr. Column 2: the note from NodeData.prim, otherwise
        /// node.Data cast to string, where a null Data gives null.
        /// </summary>
        private string getStr(ksNode node, GridColumn col)
        {
            if (node != null && col != null)
            {
                switch (col.ID)
                {
                    case 1:
                        if (((ModulesTree)Tree).isOpcNode(node))
                        {
                            if (weldeMexTree.IsTag(node))
                            {
                                var data = (ItemData)node.Data;
                                return ItemData.getType(data.id);
                            }
                        }
                        else
                        {
                            var module = weldeMexTree.getModule(node);
                            if (weldeMexTree.IsModule(module))
                                return ((NodeData)module.Data).getStr(node);
                        }
                        break;
                    case 2:
                        {
                            var data = node.Data as NodeData;
                            if (data != null)
                                return data.prim;
                            return (string)(node.Data);
                        }
                }
            }

            return null;
        }

        /// <summary>
        /// In column 1 the receiver and retranslator checks run before setStr and throw on bad
        /// input, so an invalid value is never stored. Parse errors throw too; for example, "300"
        /// overflows byte.Parse. The PostEdit handler catches them.
        /// </summary>
        private void setValue(string value, ksNode node, GridColumn col)
        {
            switch (col.ID)
            {
                case 1:
                    {
                        var module = weldeMexTree.getModule(node);
                        var mr = module.Data as MessageReceiverData;
                        if (mr != null)
                            checkMessageReceiver(mr, value, node);
                        var rt = module.Data as RetranslatorData;
                        if (rt != null)
                            checkRetranslator(rt, value, node);
                        ((NodeData)module.Data).setStr(node, value);
                    }
                    break;
                case 2:
                    {
                        var data = node.Data as NodeData;
                        if (data != null)
                            data.prim = value;
                        else node.Data = value;
                    }
                    break;
            }
        }

        private void init(bool readOnly)
        {
            // Derived from the control's current font; getFont uses it for protocol rows.
            _boldFont = new Font(Font, FontStyle.Bold);
            AllowColumnSize = true;
            // Column IDs 1 and 2 are the keys every switch in this class tests.
            AddColumn(1, 150, "Значение", ContentAlignment.TopLeft);
            AddColumn(2, 140, "Примечание", ContentAlignment.TopLeft);
            CellPaint += grid_CellPaint;
            if (!readOnly)
            {
                    // Space, Return and F2 edit the focused cell.
                    KeyDown += (sender, e) =>
                    {
                        switch (e.KeyCode)
                        {
                            case Keys.Space:
                            case Keys.Return:
                            case Keys.F2:
                                startGridEdit(Tree.FocusedNode, FocusedColumn);
                                break;
                        }
                    };

                CellClick += (sender, e) =>
                {
                    if (e.Node == null)
                        return;

                    // A double click, or a click on the cell that is already focused, starts the
                    // edit; the first single click only moves the focus.
                    if (e.Clicks == 2 || (e.Node.Focused && e.Column.Focused))
                        startGridEdit(e.Node, e.Column);
                };

                PostEdit += (sender, e) =>
                    {
                        {
                            try
                            {
                                setValue(e.Text, _editedNode, _editedCol);
                                Invalidate();
                            }
                            catch (Exception exception)
                            {
                                // The edit is marked not accepted, editBox's Multiline is reset,
                                // and the exception message (for example, from checkItem) is shown
                                // as an error.
                                e.OK = false;
                                editBox.Multiline = false;
                                editBox.Multiline = true;
                                MessageBox.Show(exception.Message, "Ошибка" , MessageBoxButtons.OK, MessageBoxIcon.Error);
                            }
                        }
                    };
            }
        }
        #endregion

        #region Alignment

        /// <summary>
        /// Every cell is MiddleLeft, so this is the one place to change painted alignment.
        /// </summary>
        private ContentAlignment getAlignment(ksNode node, GridColumn col)
        {
            return ContentAlignment.MiddleLeft;
        }

        #endregion

        #region HorzAlignment

        /// <summary>
        /// The inline editor is always left-aligned.
        /// </summary>
        private HorizontalAlignment getHorzAlignment(ksNode node, GridColumn col)
        {
            return HorizontalAlignment.Left;
        }

        #endregion

        #region IP

        /// <summary>
        /// Blank or whitespace input passes. Any other string must parse as an IP address, or
        /// IPAddress.Parse throws. The original, untrimmed string is returned.
        /// </summary>
        private string checkIP(string str)
        {
            if (str.Trim() != "")
                IPAddress.Parse(str);
            return str;
        }

        #endregion

        #region Font
        private System.Drawing.Font _boldFont;

        /// <summary>
        /// Protocol rows in column 1 are bold, except mnemo viewer and message receiver rows whose
        /// Protocol is None, which keep the regular font. Other modules' protocol rows are always
        /// bold.
        /// </summary>
        private Font getFont(ksNode node, GridColumn col)
        {
            if (col.ID == 1 && weldeMexTree.IsProtocol(node))
            {
                switch (weldeMexTree.getModuleAsEnum(node))
                {
                    case Modules.MnemoViewer:
                        if (((MnemoViewerData)weldeMexTree.getModule(node).Data).Protocol == Protocol.None)
                            return Font;
                       break;
                    case Modules.MessageReceiver:
                        if (((MessageReceiverData)weldeMexTree.getModule(node).Data).Protocol == Protocol.None)
                            return Font;
                        break;
                }
                return _boldFont;
            }

            return Font;
        }
        #endregion

        #region Brush
        /// <summary>
        /// The focused cell draws white; column 1 draws IP rows red and port rows blue; everything
        /// else is black.
        /// </summary>
        private Brush getBrush(ksNode node, GridColumn col)
        {
            if (node.Focused && col.Focused)
                return Brushes.White;
            else if (col.ID == 1)
            {
                if (weldeMexTree.IsIP(node))
                    return Brushes.Red;
                else if (weldeMexTree.IsPort(node))
                    return Brushes.Blue;
            }
            return Brushes.Black;
        }
        #endregion

        #region TCP client/server
        /// <summary>
        /// Returns the server or client label when the row's module uses TCP, otherwise null, and
        /// then nothing is painted. Retranslator rows pick InProtocol or OutProtocol by their
        /// parent folder. Archivator rows pick by node ID: 5 tests InProtocol and 10 tests
        /// Protocol.
        /// </summary>
        private string getTcpStatus(ksNode node)
        {
            var module = weldeMexTree.getModule(node);
            switch (weldeMexTree.getModuleAsEnum(module))
            {
                case Modules.Storage:
                    if (((ProjectStorageData)module.Data).Protocol == Protocol.Tcp)
                        return "Сервер";
                    break;
                case Modules.MnemoStorage:
                    if (((MnemoStorageData)module.Data).Protocol == Protocol.Tcp)
                        return "Сервер";
                    break;
                case Modules.Translator:
                    if (((TranslatorData)module.Data).Protocol == Protocol.Tcp)
                        return "Сервер";
                    break;
                case Modules.ManualInput:
                    if (((ManualInputData)module.Data).Protocol == Protocol.Tcp)
                        return "Сервер";
                    break;
                case Modules.Retranslator:
                    var data = (RetranslatorData)module.Data;
                    if (weldeMexTree.IsRetranslatorInDataFolder(node.Parent))
                    {
                        if (data.InProtocol == Protocol.Tcp) return "Клиент";
                    }
                    else if (weldeMexTree.IsRetranslatorOutDataFolder(node.Parent))
                    {
                        if (data.OutProtocol == Protocol.Tcp) return "Сервер";
                    }
                    break;
                case Modules.Archivator:
                    var archivator = (ArchivatorData)module.Data;
                    switch (node.ID)
                    {
                        case 5:
                            if (archivator.InProtocol == Protocol.Tcp) return "Клиент";
                            break;
                        case 10:
                            if (archivator.Protocol == Protocol.Tcp) return "Сервер";
                            break;
                    }
                    break;
                case Modules.MnemoViewer:
                    if (((MnemoViewerData)module.Data).Protocol == Protocol.Tcp)
                        return "Клиент";
                    break;
                case Modules.MessageReceiver:
                    if (((MessageReceiverData)module.Data).Protocol == Protocol.Tcp)
                        return "Клиент";
                    break;
            }

            return null;
        }
        #endregion

        #region Проверки
        /// <summary>
        /// Node ID 14 parses a byte device number and checks it against the id of the archive named
        /// by the parent row's text. ID 15 parses a ushort item number and checks it against that
        /// archive's device. Other IDs are not checked.
        /// </summary>
        private void checkMessageReceiver(MessageReceiverData data, string value, ksNode node)
        {
            switch (node.ID)
            {
                case 14:
                    checkLogicDevice(byte.Parse(value), data.getArchive(node.Parent.Text).id);
                    break;
                case 15:
                    checkItem(data.getArchive(node.Parent.Text).device, ushort.Parse(value));
                    break;
            }
        }

        /// <summary>
        /// The same pairing as checkMessageReceiver, but for IDs 21 and 22, and it takes the item
        /// id and device id from messageGenerator.
        /// </summary>
        private void checkRetranslator(RetranslatorData data, string value, ksNode node)
        {
            switch (node.ID)
            {
                case 21:
                    checkLogicDevice(byte.Parse(value), data.messageGenerator.itemID);
                    break;
                case 22:
                    checkItem(data.messageGenerator.deviceID, ushort.Parse(value));
                    break;
            }
        }

        /// <summary>
        /// Device 0 skips every check. Any other device must exist in the form's points tree, and
        /// then the item is checked on it.
        /// </summary>
        private void checkLogicDevice(byte device, ushort id)
        {
            if (device != 0)
            {

                if (_form._pointsTree.getDevice(device) == null)
                    throw new Exception("Устройства с таким номером не существует");
                checkItem(device, id);
            }
        }

        /// <summary>
        /// If either number is 0, no check is made. Otherwise the id must be in [0xC000, 0xD000)
        /// and exist on the device. For example, 0xBFFF and 0xD000 throw, while 0xC000 passes the
        /// range test.
        /// </summary>
        private void checkItem(byte device, ushort id)
        {
            if (id != 0 && device != 0)
            {
                if (id < 0xC000 || id >= 0xD000 || _form._pointsTree.getItem(device, id) == null)
                    throw new Exception(string.Format("В данном устройстве не существует string-тега с номером {0}", id));
            }
        }
        #endregion
    }
}

/*
 * Backs a dialog for defining a parameterized block: a tree lists the block's properties, and a
 * grid beside it shows each property's type, default value, minimum, maximum and script name,
 * while the lower panel chooses an algorithm, either a class in an existing .NET assembly or C#
 * source compiled into a temporary one. SetProperties loads a specification into the controls, the
 * toolbar and grid handlers edit it in place on the Property objects held in each node's Data, and
 * CreateSpecification reads everything back out. The OK button builds the code once to check that
 * it loads and implements IParameterizator, and closes the dialog only if that succeeds. Grid
 * edits share state through _editNode and _editColumn, which EditCell sets before any edit handler
 * runs.
 */
#region Using directives

using System;
using System.IO;
using System.Drawing;
using System.Windows.Forms;
using System.Globalization;
using System.ComponentModel;
using System.Collections.Generic;

using weldeMex.KS;
using weldeMex.drasaVo;
using weldeMex.MacroCode;
using weldeMex.Properties;

#endregion

namespace weldeMex.drasaVoEditor
{
    public partial class ParameterizedBlockForm : Form
    {
        #region Fields

        /// <summary>
        /// Tree and grid come from one ksContainer built in the constructor, so a grid row belongs
        /// to the tree node at the same position.
        /// </summary>
        ksTree _tree;
        ksGrid _grid;
        /// <summary>
        /// Node and column of the cell being edited; set by EditCell and read later by the
        /// post-edit, cursor-clip and menu handlers.
        /// </summary>
        ksNode _editNode;
        GridColumn _editColumn;
        /// <summary>
        /// Default rectangle size used when the block is inserted as a rectangle; kept in step with
        /// sizeBox by SetInsertAs and sizeBox_TextChanged.
        /// </summary>
        SizeF _defaultSize = new SizeF(100, 100);

        /// <summary>
        /// Display names for property types, indexed by type tag minus one: tag 1 gives "Двоичный",
        /// tag 11 gives "Дата/время". The tags match the menu item Tags, GetTag and the cases in
        /// AddItemClick.
        /// </summary>
        string[] _types = new string[]
        {
            "Двоичный",
            "Целое число",
            "Действительное число",
            "Строка",
            "Точка",
            "Цвет",
            "Шрифт",
            "Формат",
            "Выравнивание",
            "Вариант",
            "Дата/время"  	
        };

        #endregion

        #region Properties

        /// <summary>
        /// Used to parse and format the float minimum and maximum cells; copied from the editor in
        /// the constructor.
        /// </summary>
        public NumberFormatInfo NumberFormat { get; set; }
        public Editor Editor { get; set; }
        public PropertyEditor PropertyEditor { get; set; }

        #endregion

        #region Init

        /// <summary>
        /// The ordering matters: InitializeComponent must create the controls first, the tree must
        /// be set up before the grid is added to the same container, and PropertyEditor needs _grid
        /// to exist.
        /// </summary>
        public ParameterizedBlockForm(Editor editor)
        {
            InitializeComponent();                       

            Editor = editor;
            Owner = editor;
            NumberFormat = Editor.NumberFormat;
            // Ten tab stops 20 pixels apart, so tabs typed into the code box line up.
            codeBox.SelectionTabs = new int[] 
            { 20, 40, 60, 80, 100, 120, 140, 160, 180, 200 };

            // The container is placed in the "Свойства блока" group box and supplies both the tree
            // and the grid.
            ksContainer container = new ksContainer();
            container.Parent = groupBox2;
            container.Dock = DockStyle.Fill;
            container.BringToFront();
            container.CaptionHeight = 28;
            container.SplitterDistance = 205;
            container.TopColor = container.BottomColor = 
                Color.FromKnownColor(KnownColor.Control);
            _tree = container.Tree;
            InitTree();
            _grid = container.AddGrid(430, 100);
            InitGrid();

            // Value-column edits go through PropertyEditor, which calls back into this form's
            // PostEdit and PreTextEdit for refresh and cursor clipping.
            PropertyEditor = new PropertyEditor(_grid)
            {
                DraftEdit = Editor.DraftEdit,
                PostEdit = PostEdit,
                PreTextEdit = PreTextEdit,
            };

            // Brings the toolbar buttons in line with the tree's current focus.
            SetButtons();
        }
        
        /// <summary>
        /// Empties the code fields and removes every property node; assemblyBox, the insert mode
        /// and the default size keep their values.
        /// </summary>
        public void Clear()
        {
            assembliesBox.Text = "";
            namespaceBox.Text = "";
            classnameBox.Text = "";
            codeBox.Text = "";
            _tree.Nodes.Clear();
        }

        public void SetProperties(ParameterizedBlock block)
        {
            Clear();
            
            // The cast assumes the block carries a ParameterizedBlockSpecification.
            ParameterizedBlockSpecification spec = 
                (ParameterizedBlockSpecification)block.Specification;
            SetProperties(spec.Code, spec.Properties, spec.InsertAs, spec.DefaultSize);
        }

        public void SetProperties(Code code, weldeMex.drasaVo.Properties properties, 
            InsertAs insertAs, SizeF defaultSize)
        {
            // All text fields are blanked first, so a code object of neither recognized type
            // leaves them empty and the radio buttons unchanged.
            assembliesBox.Text = namespaceBox.Text = 
                classnameBox.Text = codeBox.Text = assemblyBox.Text = "";
            if (code as CSCode != null)
            {
                CSCode csCode = (CSCode)code;
                assembliesBox.Lines = csCode.Assemblies;
                namespaceBox.Text = csCode.NamespaceName;
                classnameBox.Text = csCode.ClassName;
                codeBox.Text = csCode.Code;
                // Checking a radio button fires realAssemblyButton_CheckedChanged, which enables
                // the code panel or the assembly path box to match.
                createAssemblyButton.Checked = true;
            }
            if (code as NETAssemblyCode != null)
            {
                NETAssemblyCode netCode = (NETAssemblyCode)code;
                namespaceBox.Text = netCode.NamespaceName;
                classnameBox.Text = netCode.ClassName;
                assemblyBox.Text = netCode.AssemblyName;
                realAssemblyButton.Checked = true;
            }

            // _defaultSize is assigned before SetInsertAs because that method writes sizeBox's
            // text from it when rectangle mode is active.
            _defaultSize = defaultSize;
            asBlockItem.Checked = InsertAs.block == insertAs;
            SetInsertAs();
            
            if (properties != null)
            {
                _tree.BeginUpdate();
                // Each property becomes a top-level node, enum choices becoming its children; a
                // null collection leaves the tree empty.
                foreach(Property property in properties)
                    CreatePropertyNode(property);
                _tree.EndUpdate();
            }
            SetButtons();
        }

        public ParameterizedBlockSpecification CreateSpecification()
        {
            ParameterizedBlockSpecification specification =
                new ParameterizedBlockSpecification();

            // In block mode DefaultSize is not set; in rectangle mode it is parsed from sizeBox,
            // so a malformed size surfaces here as whatever Helper.ParsePoint throws.
            if (asBlockItem.Checked)
                specification.InsertAs = InsertAs.block;
            else
            {
                specification.InsertAs = InsertAs.rectangle;
                PointF size = Helper.ParsePoint(sizeBox.Text);
                specification.DefaultSize = new SizeF(size.X, size.Y);
            }

            // Only top-level nodes are read, in their displayed order, so moving a node with the
            // up and down buttons changes the property order in the specification.
            foreach(ksNode node in _tree.Nodes)
                specification.Properties.Add((Property)node.Data);

            // CreateCode may throw if the code does not build or does not implement
            // IParameterizator.
            specification.Code = CreateCode();
            
            return specification;
        }

        /// <summary>
        /// Builds the code object described by the lower panel and checks that the algorithm object
        /// it produces implements IParameterizator, throwing otherwise. The existing-assembly path
        /// extracts the class from the named assembly; the other path compiles the source with the
        /// listed assemblies.
        /// </summary>
        public Code CreateCode()
        {
            object algorithm = null;
            Code code = null;

            if (realAssemblyButton.Checked)
            {
                NETAssemblyCode netCode = new NETAssemblyCode();
                netCode.AssemblyName = assemblyBox.Text;
                netCode.NamespaceName = namespaceBox.Text;
                netCode.ClassName = classnameBox.Text;
                netCode.ExtractAlgorithm();
                algorithm = netCode.Code;
                code = netCode;
            }
            else
            {
                CSCode csCode = new CSCode();
                csCode.Assemblies = assembliesBox.Lines;
                csCode.NamespaceName = namespaceBox.Text;
                csCode.ClassName = classnameBox.Text;
                csCode.Code = codeBox.Text;
                csCode.Compile();
                algorithm = csCode.MacroCode;
                code = csCode;
            }
            
            // A null algorithm also fails this test, so any failure to produce an instance ends in
            // the same exception.
            IParameterizator parameterizator = algorithm as IParameterizator;
            if (parameterizator == null)
                throw new Exception("Не реализован интерфейс IParameterizator");
            
            return code;
        }
        
        void InitTree()
        {
            _tree.DrawLines = false;
            _tree.RowClickFocus = true;
            
            // The same image list serves the default style and the extra style added here; the
            // image positions match what GetImageIndex returns.
            ImageList imageList = CreateImageList();
            _tree.DefaultStyle.Images = imageList;
            
            NodeStyle tagStyle = new NodeStyle();
            tagStyle.Images = imageList;
            tagStyle.Icon = new Size(8, 8);
            _tree.Styles.Add(tagStyle);
            
            // Renaming a property node sets the property's Name. A node with no Data is an enum
            // choice, so its text is written to the parent's PossibleValues at the node's own
            // index, which works because choice nodes are added in array order.
            _tree.PostEdit += delegate(object sender, NodeEditedEventArgs e)
            {
                if (e.Node.Data != null)
                    ((Property)e.Node.Data).Name = e.Text;
                else
                {
                    PropertyEnum property = (PropertyEnum)e.Node.Parent.Data;
                    property.PossibleValues[e.Node.Index] = e.Text;
                    _grid.Invalidate();
                }
            };
            _tree.PostChange += delegate(object sender, NodeEventArgs e)
            {
                SetButtons();
            };
            // Rows are at least 18 pixels tall. For nodes with ID 7 the Data is read as a
            // PropertyFont and the row grows to the font size plus 4, so a 20-point font gives at
            // least 24 pixels.
            _tree.PreSetHeight += delegate(object sender, NodeSetHeightEventArgs e)
            {
                if (e.NewHeight < 18)
                    e.NewHeight = 18;
                if (e.Node.ID == 7)
                {
                    PropertyFont property = (PropertyFont)e.Node.Data;
                    float fontSize = property.Value.Size;
                    if (e.NewHeight < fontSize + 4)
                        e.NewHeight = (int)fontSize + 4;
                }             
            };
            // F2 renames the focused node, but only while the edit button is enabled, which
            // SetButtons ties to there being a focused node.
            _tree.KeyDown += delegate(object sender, KeyEventArgs e)
            {
                if (e.KeyCode == Keys.F2 && editButton.Enabled)
                    _tree.FocusedNode.Edit();
            };
            // Draws an index number such as "3." to the left of each visible top-level node that
            // has no children, walking from the top node and stopping once the running height
            // passes the tree's bottom. Two-digit numbers start at x 0 instead of 6 so they fit in
            // the same space.
            _tree.PostPaint += delegate(object sender, PaintEventArgs e)
            {
                int y = 3;
                for (ksNode node = _tree.TopNode; node != null; 
                        node = node.NextVisible)
                {
                    if (!node.HasChildren && node.Level == 0)
                    {
                        e.Graphics.DrawString(node.Index.ToString() + '.', _tree.Font,
                            node.Focused ? Brushes.White : Brushes.Black,
                            node.Index > 9 ? 0 : 6, y);
                    }
                    y += node.Height;
                    if (y > _tree.Height)
                        break;
                }
            };
            _tree.PlusMinusDraw += delegate(object sender, NodePlusMinusDrawEventArgs e)
            {
                e.Graphics.DrawImage(e.Node.Expanded ? KS.Images.minus : KS.Images.plus,
                    e.PlusMinusRect.Location);
            };
        }
        
        /// <summary>
        /// Image order: font 0, enum 1, float 2, integer 3, bool 4, string 5, point 6, color 7,
        /// format 8, alignment 9, date/time 10.
        /// </summary>
        ImageList CreateImageList()
        {
            ImageList imageList = new ImageList();
            imageList.ImageSize = new Size(16, 16);
            imageList.Images.AddRange(new Image[] 
            {
                Resources.font,
                Resources._1,
                Resources.green,
                Resources.blue,
                Resources.black,
                Resources.yellow,
                Resources.point,
                Resources.chart_pie,
                Resources.format,
                Resources.align1,
                Resources.clock
            });
            return imageList;
        }
        
        /// <summary>
        /// Column IDs are 0, 1, 3, 4, 2 in display order, so the script-name column (ID 2) appears
        /// last; GetString, IsEditable and _grid_PostEdit all switch on the ID, not the position.
        /// </summary>
        void InitGrid()
        {
            _grid.AddColumn(0, 90, "Тип", ContentAlignment.TopCenter, null);
            _grid.AddColumn(1, 75, "Значение по умолчанию", ContentAlignment.TopCenter, null);
            _grid.AddColumn(3, 65, "Минимум", ContentAlignment.TopCenter, null);
            _grid.AddColumn(4, 65, "Максимум", ContentAlignment.TopCenter, null);
            _grid.AddColumn(2, 125, "Скриптовое название (без пробелов)", ContentAlignment.TopCenter, null);
            _grid.AllowColumnSize = true;

            _grid.CellPaint += new CellPaintEventHandler(_grid_CellPaint);
            _grid.CellClick += new CellMouseEventHandler(_grid_CellClick);
            _grid.KeyDown += new KeyEventHandler(_grid_KeyDown);
            _grid.PostEdit += new EditedEventHandler(_grid_PostEdit);
            // A cancelled text edit releases the cursor clip that PreTextEdit set.
            _grid.CancelEdit += delegate(object sender, EventArgs e)
            {
                Cursor.Clip = Rectangle.Empty;
            };
        }

        /// <summary>
        /// Each "add" menu item carries its type tag as a string Tag; the tag picks the Property
        /// subclass and names the new property after its type label. For example Tag "6" creates a
        /// PropertyColor set to black and named "Цвет".
        /// </summary>
        void AddItemClick(object sender, EventArgs e)
        {
            int tag = int.Parse((string)((ToolStripMenuItem)sender).Tag);
            Property property = null;
            switch(tag)
            {
                case 1:
                    property = new PropertyBool();
                    break;
                case 2:
                    property = new PropertyInt32();
                    break;
                case 3:
                    property = new PropertySingle();
                    break;
                case 4:
                    property = new PropertyString();
                    break;
                case 5:
                    property = new PropertyPoint();
                    break;
                case 6:
                    property = new PropertyColor();
                    ((PropertyColor)property).Value = Color.Black;
                    break;
                case 7:
                    // The form's font is cloned, so later edits to the property's font do not
                    // affect the form itself.
                    property = new PropertyFont();
                    ((PropertyFont)property).Value = (Font)Font.Clone();
                    break;
                case 8:
                    property = new PropertyFormat();
                    break;
                case 9:
                    property = new PropertyAlignment();
                    ((PropertyAlignment)property).Value = ContentAlignment.TopLeft;
                    break;
                case 10:
                    property = new PropertyEnum();
                    break;
                case 11:
                    property = new PropertyDateTime();
                    break;
            }
            property.Name = _types[tag - 1];
            // The new node is focused and the toolbar updated before Edit, so the user can type a
            // name right away.
            _tree.BeginUpdate();
            ksNode node = CreatePropertyNode(property);
            node.Focused = true;
            _tree.EndUpdate();
            SetButtons();
            node.Edit();
        }

        /// <summary>
        /// Adds one top-level node for the property, with the type tag in Tag and the property
        /// itself in Data. An enum with possible values gets one child node per value in array
        /// order; choice nodes carry no Data, which is how other handlers tell them apart.
        /// </summary>
        ksNode CreatePropertyNode(Property property)
        {
            _tree.BeginUpdate();
            int index = GetImageIndex(property);
            ksNode node = _tree.Add(null, 0, property.Name, index);
            node.Tag = GetTag(property);
            node.Centering = true;
            node.Data = property;
            if (property as PropertyEnum is PropertyEnum &&
                    ((PropertyEnum)property).PossibleValues != null)
            {
                foreach(string possibleValue in 
                        ((PropertyEnum)property).PossibleValues)
                {
                    ksNode choiceNode = _tree.Add(node, 0, possibleValue, 0);
                    choiceNode.StyleIndex = 0;
                }
            }
            _tree.EndUpdate();
            return node;
        }

        /// <summary>
        /// Checks the font and enum kinds first, then the numeric and other kinds, and returns -1
        /// when no kind matches.
        /// </summary>
        int GetImageIndex(Property property)
        {
            if (property.IsFont())
                return 0;
            if (property.IsEnum())
                return 1;
            else if (property.IsFloat() || property.IsDouble())
                return 2;
            else if (property.IsInt() || property.IsInt64())
                return 3;
            else if (property.IsBool())
                return 4;
            else if (property.IsString())
                return 5;
            else if (property.IsPoint())
                return 6;
            else if (property.IsColor())
                return 7;
            else if (property.IsFormat())
                return 8;
            else if (property.IsAlignment())
                return 9;
            else if (property.IsDateTime())
                return 10;
            
            return -1;
        }
        
        /// <summary>
        /// Maps the concrete property class to the same tag numbers used by the add menu and
        /// _types; 0 means no match.
        /// </summary>
        int GetTag(Property property)
        {
            if (property as PropertyBool != null)
                return 1;
            if (property as PropertyInt32 != null)
                return 2;
            if (property as PropertySingle != null)
                return 3;
            if (property as PropertyString != null)
                return 4;
            if (property as PropertyPoint != null)
                return 5;
            if (property as PropertyColor != null)
                return 6;
            if (property as PropertyFont != null)
                return 7;
            if (property as PropertyFormat != null)
                return 8;
            if (property as PropertyAlignment != null)
                return 9;
            if (property as PropertyEnum != null)
                return 10;
            if (property as PropertyDateTime != null)
                return 11;            
            return 0;
        }

        /// <summary>
        /// Choice rows (Level above 0) paint nothing in the grid. The value column is drawn by
        /// PropertyRender; the other columns draw GetString's text, left-aligned for IDs below 3
        /// and right-aligned for minimum and maximum.
        /// </summary>
        void _grid_CellPaint(object sender, CellPaintEventArgs e)
        {
            if (e.Node == null || e.Node.Level > 0)
                return;

            Property property = (Property)e.Node.Data;
            if (e.Column.ID == 1)
            {
                PropertyRender.Instance.Render(_grid, e.Graphics, property, 
                    e.Rect, e.Node.Focused && e.Column.Focused);
            }
            else
            {
                string str = GetString(e.Node, e.Column.ID);
                if (str != null)
                {
                    ContentAlignment alignment = e.Column.ID < 3 ? 
                        ContentAlignment.MiddleLeft : ContentAlignment.MiddleRight;
                    PropertyRender.Instance.DrawString(e.Graphics, e.Rect, str,
                        e.Node.Focused && e.Column.Focused, _grid, alignment);
                }
            }
        }

        /// <summary>
        /// Returns the cell text for a column ID, or null when the cell should stay blank. Minimum
        /// and maximum exist only for integer (tag 2), float (tag 3) and date/time (tag 11)
        /// properties.
        /// </summary>
        string GetString(ksNode node, int id)
        {
            Property property = (Property)node.Data;
            switch(id)
            {
                case 0:
                    return _types[node.Tag - 1];
                case 1:
                    return property.ToString();
                case 2:
                    return property.EngName;
                case 3:
                    switch(node.Tag)
                    {
                        case 2:
                            int min = ((PropertyInt32)property).Min;
                            // A bound left at its type's extreme means "unbounded" and shows as an
                            // empty cell: a Min of int.MinValue returns null.
                            if (min != int.MinValue)
                                return min.ToString();
                            break;
                        case 3:
                            float fmin = ((PropertySingle)property).Min;
                            if (fmin != float.MinValue)
                                return fmin.ToString(NumberFormat);
                            break;
                        case 11:
                            DateTime dmin = ((PropertyDateTime)property).Min;
                            if (dmin != DateTime.MinValue)
                                return dmin.ToString();                            
                            break;
                    }
                    break;
                case 4:
                    switch(node.Tag)
                    {
                        case 2:
                            int max = ((PropertyInt32)property).Max;
                            if (max != int.MaxValue)
                                return max.ToString();                            
                            break;
                        case 3:
                            float fmax = ((PropertySingle)property).Max;
                            if (fmax != float.MaxValue)
                                return fmax.ToString(NumberFormat);                            
                            break;
                        case 11:
                            DateTime dmax = ((PropertyDateTime)property).Max;
                            if (dmax != DateTime.MaxValue)
                                return dmax.ToString();                            
                            break;
                    }
                    break;
            }
            return null;
        }
        
        #endregion

        #region Events

        /// <summary>
        /// The button is enabled only when a node is focused, so FocusedNode is expected to be
        /// non-null here.
        /// </summary>
        void editButton_Click(object sender, EventArgs e)
        {
            _tree.FocusedNode.Edit();
        }
        
        /// <summary>
        /// Deleting a choice node also rebuilds the parent enum's PossibleValues without that entry
        /// and shifts CurrentIndex down when it was at or past the removed position. For
        /// ["A","B","C"] with CurrentIndex 2, deleting "B" leaves ["A","C"] and CurrentIndex 1.
        /// </summary>
        void deleteButton_Click(object sender, EventArgs e)
        {
            ksNode node = _tree.FocusedNode;
            if (node.Data == null)
            {
                PropertyEnum property = (PropertyEnum)node.Parent.Data;
                List<string> possibleValues = new List<string>();
                for(int i = 0; i < property.PossibleValues.Length; i++)
                {
                    if (i != node.Index)
                        possibleValues.Add(property.PossibleValues[i]);
                    else if (property.CurrentIndex >= i)
                        property.CurrentIndex--;
                }
                property.PossibleValues = possibleValues.ToArray();
            }
            node.Free();
            SetButtons();
        }

        /// <summary>
        /// Moves the focused top-level node one step; SetButtons enables this only when the node is
        /// not already last, and the up button only when it is not first.
        /// </summary>
        void downButton_Click(object sender, EventArgs e)
        {
            ksNode node = _tree.FocusedNode;
            node.Index++;
            SetButtons();
        }

        void upButton_Click(object sender, EventArgs e)
        {
            ksNode node = _tree.FocusedNode;
            node.Index--;
            SetButtons();
        }

        /// <summary>
        /// Adds a child node named "Вариант" under the focused enum node and appends the same
        /// string to PossibleValues, keeping child positions equal to array indexes. For ["A","B"]
        /// the new node is child 2 and the array becomes ["A","B","Вариант"].
        /// </summary>
        void addChoiceButton_Click(object sender, EventArgs e)
        {
            if (_tree.FocusedNode != null)
            {
                _tree.BeginUpdate();
                ksNode choiceNode = _tree.Add(_tree.FocusedNode, 0, "Вариант", 0);
                choiceNode.StyleIndex = 0;
                choiceNode.ExpandParents();
                choiceNode.ScrollInView();
                choiceNode.Focused = true;
                _tree.EndUpdate();
                choiceNode.Edit();
                PropertyEnum property = (PropertyEnum)choiceNode.Parent.Data;
                if (property.PossibleValues == null)
                    property.PossibleValues = new string[] { "Вариант" };
                else
                {
                    string[] possibleValues = new string[property.PossibleValues.Length + 1];
                    property.PossibleValues.CopyTo(possibleValues, 0);
                    possibleValues[possibleValues.Length - 1] = "Вариант";
                    property.PossibleValues = possibleValues;
                }
            }
        }
        
        /// <summary>
        /// With three properties and focus on the third, up is enabled and down disabled. Choice
        /// nodes (Level 1) never get up or down. Adding a choice is allowed only on an enum node,
        /// tag 10.
        /// </summary>
        void SetButtons()
        {
            ksNode node = _tree.FocusedNode;
            if (node == null)
            {
                editButton.Enabled = 
                    deleteButton.Enabled = 
                    upButton.Enabled = 
                    downButton.Enabled = 
                    addChoiceButton.Enabled = false;
                return;
            }           
            editButton.Enabled = deleteButton.Enabled = true;
            upButton.Enabled = node.Level == 0 && node.Index > 0;
            downButton.Enabled = node.Level == 0 && node.Index < _tree.Nodes.Count - 1;
            addChoiceButton.Enabled = node.Tag == 10;
        }

        /// <summary>
        /// Only property rows are editable; an edit starts on a double click or on a click on the
        /// cell that already has focus.
        /// </summary>
        void _grid_CellClick(object sender, CellMouseEventArgs e)
        {
            if (e.Node == null || e.Node.Level != 0)
                return;
            if (e.Clicks == 2 || e.Node.Focused && e.Column.Focused)
                EditCell(e.Node, e.Column);
        }
        
        void _grid_KeyDown(object sender, KeyEventArgs e)
        {
            switch(e.KeyCode)
            {
                case Keys.Enter:
                case Keys.F2:
                    if (_tree.FocusedNode != null && _tree.FocusedNode.Level == 0)
                        EditCell(_tree.FocusedNode, _grid.FocusedColumn);
                    break;
            }
        }
        
        /// <summary>
        /// Records the node and column, then edits the value column through PropertyEditor; other
        /// editable columns get an inline text box prefilled with the current cell text, with the
        /// cursor confined to the cell first.
        /// </summary>
        void EditCell(ksNode node, GridColumn column)
        {
            Property property = (Property)node.Data;
            _editNode = node;
            _editColumn = column;
            if (column.ID == 1)
                PropertyEditor.EditProperty(property, null, node, column);
            else if (IsEditable(node, column))
            {
                PreTextEdit();
                _grid.Edit(column, node, GetString(node, column.ID), 
                    column.ID < 3 ? HorizontalAlignment.Left : 
                    HorizontalAlignment.Right, Font);
            }
        }

        /// <summary>
        /// Script name is always editable; minimum and maximum only for integer, float and
        /// date/time properties; the type column never.
        /// </summary>
        bool IsEditable(ksNode node, GridColumn column)
        {
            switch(column.ID)
            {
                case 2:
                    return true;
                case 3:
                case 4:
                    return node.Tag == 2 ||
                           node.Tag == 3 ||
                           node.Tag == 11;
                default:
                    return false;
            }
        }
        
        /// <summary>
        /// Applies the typed text to the property for the column being edited. Any parse error
        /// lands in the catch, which sets e.OK to false so the text editor stays open with the
        /// rejected text, releases the cursor clip for the message box, restores it afterwards and
        /// returns focus to the editor.
        /// </summary>
        void _grid_PostEdit(object sender, EditedEventArgs e)
        {
            Property property = (Property)_editNode.Data;
            try
            {
                switch(_editColumn.ID)
                {
                    case 1:
                        PropertyEditor.grid_PostEdit(sender, e);
                        break;
                    case 2:
                        property.EngName = e.Text;
                        break;
                    case 3:
                        switch(_editNode.Tag)
                        {
                            case 2:
                                ((PropertyInt32)property).Min = int.Parse(e.Text);
                                break;
                            case 3:
                                ((PropertySingle)property).Min = 
                                    float.Parse(e.Text, NumberFormat);
                                break;
                            case 11:
                                ((PropertyDateTime)property).Min = DateTime.Parse(e.Text);
                                break;
                        }
                        break;
                    case 4:                        
                        switch(_editNode.Tag)
                        {
                            case 2:
                                ((PropertyInt32)property).Max = int.Parse(e.Text);
                                break;
                            case 3:
                                ((PropertySingle)property).Max = 
                                    float.Parse(e.Text, NumberFormat);
                                break;
                            case 11:
                                ((PropertyDateTime)property).Max = DateTime.Parse(e.Text);
                                break;
                        }
                        break;
                }
                
                PostEdit();
            }
            catch
            {
                e.OK = false;
                _grid.editBox.Multiline = false;
                _grid.editBox.Text = e.Text;
                _grid.editBox.Multiline = true;
                Rectangle clip = Cursor.Clip;
                Cursor.Clip = Rectangle.Empty;
                MessageBox.Show("Неверное значение");
                Cursor.Clip = clip;
                _grid.editBox.Focus();
            }
        }
        
        /// <summary>
        /// The menu item's Tag is parsed to a number and stored as the Value of the edited node's
        /// property through a PropertyInt32 cast.
        /// </summary>
        void alignItemClick(object sender, EventArgs e)
        {
            int align  = int.Parse((string)((ToolStripMenuItem)sender).Tag);
            ((PropertyInt32)_editNode.Data).Value = align;
            _grid.Invalidate();
        }
        
        /// <summary>
        /// The clicked item's position in choiceMenu becomes the enum's CurrentIndex, so the menu
        /// items must be in PossibleValues order.
        /// </summary>
        void choiceItemClick(object sender, EventArgs e)
        {
            int index = choiceMenu.Items.IndexOf((ToolStripItem)sender);
            PropertyEnum property = (PropertyEnum)_editNode.Data;
            property.CurrentIndex = index;
            _grid.Invalidate();
        }

        void insertAsItemClick(object sender, EventArgs e)
        {
            ToolStripMenuItem menuItem = (ToolStripMenuItem)sender;
            // Tag "0" selects block insertion; any other Tag selects rectangle insertion.
            asBlockItem.Checked = ((string)menuItem.Tag == "0");                      
            SetInsertAs();
        }
        
        /// <summary>
        /// Syncs the drop-down caption, the check marks and the size controls with asBlockItem. In
        /// rectangle mode the default size is written as "width; height", so 100 by 100 gives "100;
        /// 100"; setting this text also fires sizeBox_TextChanged, which parses it back into
        /// _defaultSize.
        /// </summary>
        void SetInsertAs()
        {
            if(asBlockItem.Checked)
            {
                insertAsButton.Text = "Вставлять в чертеж как блок";
                asRectangleItem.Checked = sizeLabel.Enabled = sizeBox.Enabled = false;
            }
            else
            {
                asRectangleItem.Checked = true;
                insertAsButton.Text = "Вставлять в чертеж как прямоугольник";
                asRectangleItem.Checked = sizeLabel.Enabled = sizeBox.Enabled = true;
                sizeBox.Text = _defaultSize.Width.ToString(Editor.NumberFormat) + "; " + 
                    _defaultSize.Height.ToString(Editor.NumberFormat);
            }            
        }

        /// <summary>
        /// Confines the mouse cursor to the edited cell, converting the cell rectangle to screen
        /// coordinates because Cursor.Clip works in screen space.
        /// </summary>
        void PreTextEdit()
        {
            Rectangle rect = _grid.CellRect(_editColumn, _editNode);
            rect.Location = _grid.PointToScreen(rect.Location);
            Cursor.Clip = rect;
        }

        /// <summary>
        /// Runs after every successful edit: adjusts the font node's height, releases the cursor
        /// clip, and marks the editor's draft for refresh so the change is redrawn.
        /// </summary>
        void PostEdit()
        {
            PropertyTree.Instance.SetFontNodeHeight(_editNode);
            Cursor.Clip = Rectangle.Empty;
            Editor.DraftEdit.NeedsRefresh = true;
            Editor.DraftEdit.Control.Invalidate();
            _grid.Invalidate();
        }
        
        /// <summary>
        /// Fills in a working sample: an integer property inserted at index 0, so the sample code
        /// finds it as Properties[0] and sets the width of the block's first rectangle to its
        /// value.
        /// </summary>
        void exampleButtonClick(object sender, EventArgs e)
        {
            _tree.BeginUpdate();
            PropertyInt32 property = new PropertyInt32();
            property.Value = 200;
            property.Min = 50;
            property.Max = 500;
            property.Name = "Ширина прямоугольника";
            CreatePropertyNode(property).Index = 0;
            _tree.EndUpdate();
            
            assembliesBox.Lines = new string[]
            {
                "System.dll",
                "System.Drawing.dll",
                "C:\\Program Files\\Reference Assemblies\\Microsoft\\Framework" + 
                    "\\v3.5\\System.Core.dll"
            };
            namespaceBox.Text = "Test";
            classnameBox.Text = "BlockAlgorithm";
            codeBox.Text = @"using System;
using System.Drawing;
using weldeMex.drasaVo;
namespace Test
{
	public class BlockAlgorithm : IParameterizator
	{
		public void Execute(ParameterizedBlock block, Draft draft) 
		{
			if (block.Count > 0 && block.Properties.Count > 0)
			{
				ksRectangle rectangle = block[0] as ksRectangle;
				PropertyInt32 propertyInt32 = 
					block.Properties[0] as PropertyInt32;
				if (rectangle != null && propertyInt32 != null)
					rectangle.Width = propertyInt32.Value;
			}
		}
	}
}";
        }
        
        void clearButton_Click(object sender, EventArgs e)
        {
            Clear();
        }
        
        /// <summary>
        /// The code is built only as a check and disposed at once; DialogResult is set to OK only
        /// when the size check and CreateCode both succeed, otherwise the message is shown and the
        /// dialog stays open.
        /// </summary>
        void okButton_Click(object sender, EventArgs e)
        {
            try
            {
                if (asRectangleItem.Checked)
                    CheckSize();
                Code code = CreateCode();
                code.Dispose();
                DialogResult = DialogResult.OK;
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.Message);
            }
        }
        
        /// <summary>
        /// Rejects a width or height of zero or less, such as "0; 50"; errors from
        /// Helper.ParsePoint also propagate to the caller.
        /// </summary>
        void CheckSize()
        {
            PointF point = Helper.ParsePoint(sizeBox.Text);
            if (point.X <= 0 || point.Y <= 0)
                throw new ArgumentException("Недопустимый размер");
        }

        /// <summary>
        /// Both radio buttons share this handler: existing-assembly mode enables the path box and
        /// browse button, code mode enables the panel with the assemblies and source.
        /// </summary>
        void realAssemblyButton_CheckedChanged(object sender, EventArgs e)
        {
            assemblyBox.Enabled = assemblyButton.Enabled = realAssemblyButton.Checked;
            panel2.Enabled = !realAssemblyButton.Checked;
        }

        void assemblyButton_Click(object sender, EventArgs e)
        {
            // Only the file name is kept, not its directory.
            if (openFileDialog1.ShowDialog() == DialogResult.OK)
                assemblyBox.Text = Path.GetFileName(openFileDialog1.FileName);
        }

        /// <summary>
        /// A parsable size updates _defaultSize and clears the highlight; unparsable text turns the
        /// box pink and leaves _defaultSize unchanged.
        /// </summary>
        void sizeBox_TextChanged(object sender, EventArgs e)
        {
            try
            {
                PointF point = Helper.ParsePoint(sizeBox.Text);
                sizeBox.BackColor = Color.White;
                _defaultSize.Width = point.X;
                _defaultSize.Height = point.Y;
            }
            catch
            {
                sizeBox.BackColor = Color.Pink;
            }
        }
        #endregion
    }
}

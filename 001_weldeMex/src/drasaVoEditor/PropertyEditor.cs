/*
 * Edits one property of one drawing entity from a cell of a ksGrid. According to the property's ID
 * and type, it opens a modal dialog, a drop-down menu under the cell, or an inline text box.
 * EditProperty stores the property, entity, node and column in fields. The menu click handlers and
 * grid_PostEdit read those fields later, after EditProperty has returned. New values are written
 * into Property objects, often the shared entries of Property.Properties, and then cloned into an
 * EditPropertyCommand, or into an EditParameterizedPropertyCommand for a parameterized block's own
 * properties. Properties that must change together are queued in _commitProperties in the order
 * they apply, and each commit ends by invoking PostEdit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;
using weldeMex.KS;
using weldeMex.drasaVo;
using System.Drawing.Drawing2D;

namespace weldeMex.drasaVoEditor
{
    public class PropertyEditor
    {
        /// <summary>
        /// Invoked at the end of every Commit overload, even when the entity is null and no command
        /// was built.
        /// </summary>
        public Action PostEdit;
        /// <summary>
        /// Invoked by EditString just before the grid's inline editor opens.
        /// </summary>
        public Action PreTextEdit;
        /// <summary>
        /// Supplies the draft whose texture list EditTexture searches and extends, and the settings
        /// form that holds the custom pen pattern; it is also handed to every command.
        /// </summary>
        public DraftEdit DraftEdit { get; set; }
        /// <summary>
        /// Properties applied together by Commit(Entity), cleared at the start of each
        /// EditProperty. Order matters: a pen or background created on the fly is queued before the
        /// attribute that needs it.
        /// </summary>
        readonly List<Property> _commitProperties = new List<Property>();
        readonly FontDialog _fontDialog;
        readonly OpenFileDialog _openFileDialog;
        ContextMenuStrip _penStyleMenu;
        ContextMenuStrip _alignmentMenu;
        ContextMenuStrip _flipMenu;
        ContextMenuStrip _hatchStyleMenu;
        ContextMenuStrip _formatMenu;
        ContextMenuStrip _enumMenu;
        /// <summary>
        /// Current edit context, set by EditProperty and read afterwards by grid_PostEdit and the
        /// menu click handlers, which run once the user finishes in the grid or menu.
        /// </summary>
        Property _property;
        Entity _entity;
        readonly ksGrid _grid;
        ksNode _node;
        GridColumn _column;

        /// <summary>
        /// The font and file dialogs are created here once and reused by every later edit.
        /// </summary>
        public PropertyEditor(ksGrid grid)
        {
            _grid = grid;
            _fontDialog = new FontDialog();
            _openFileDialog = new OpenFileDialog();
            _openFileDialog.Filter = "Файлы изображений|*.bmp;*.gif;*.jpg;*.jpeg;*.png;*.tif;*.tiff;*.emf;*.wmf";
            _openFileDialog.FilterIndex = 0;
        }

        /// <summary>
        /// Starts an edit. A string of a MultiString is caught before the ID switch and goes to a
        /// multi-line dialog; specific IDs come next, then type tests. Anything unmatched becomes a
        /// right-aligned inline edit of property.ToString().
        /// </summary>
        public void EditProperty(Property property, Entity entity, ksNode node, GridColumn column)
        {
            _property = property;
            _entity = entity;
            _node = node;
            _column = column;
            // Anything queued by an earlier edit is dropped, so a new edit starts with an empty
            // batch.
            _commitProperties.Clear();

            if (property.ID == Property.ID_STRING && entity is MultiString)
            {
                EditMultiText(property, entity);
                return;
            }

            switch (property.ID)
            {
                case Property.ID_STRING_FONT_NAME:
                    EditFont(property, entity);
                    break;
                case Property.ID_BACKGROUND_TEXTURE_IMAGE:
                    EditTexture(property, entity);
                    break;
                case Property.ID_PLINE_SEGMENT_RADIUS:
                    // A straight segment has a NaN radius, which shows as an empty cell rather than
                    // the text "NaN".
                    float radius = ((PropertySingle)property).Value;
                    string text = Single.IsNaN(radius) ? "" : radius.ToString(Editor.NumberFormat);
                    EditString(property, text, HorizontalAlignment.Right);
                    break;
                default:
                    // These type tests run as an if-else chain, so a property matching more than
                    // one class takes the first branch listed.
                    if (property is PropertyBool)
                        EditBool(property, entity);
                    else if (property is PropertyColor)
                        EditColor(property, entity);
                    else if (property is PropertyFont)
                        EditFont2(property, entity);
                    else if (property is PropertyAlignment)
                        EditAlignment(property, entity);
                    else if (property is PropertyDashStyle)
                        EditPenStyle(property, entity);
                    else if (property is PropertyWrapMode)
                        EditFlip(property, entity);
                    else if (property is PropertyHatchStyle)
                        EditHatchStyle(property, entity);
                    else if (property is PropertyFormat)
                        EditFormat(property, entity);
                    else if (property is PropertyEnum)
                        EditEnum(property, entity);
                    else
                        EditString(property, property.ToString(), HorizontalAlignment.Right);
                    break;
            }
        }

        /// <summary>
        /// Finishes an inline edit by parsing e.Text into the current property and committing it.
        /// Any exception, whether a parse failure, a range check thrown below or an invalid pen
        /// pattern, lands in the catch, which rejects the edit.
        /// </summary>
        public void grid_PostEdit(object sender, EditedEventArgs e)
        {
            
            Property old = _property;
            try
            {
                // For a pen width or style edit on an entity with no foreground, a new
                // PenForeground is queued first, so the width or style is applied to a pen within
                // the same command.
                switch(_node.ID)
                {
                    case Property.ID_FOREGROUND_PEN_WIDTH:
                    case Property.ID_FOREGROUND_PEN_STYLE:
                        if (_entity.Foreground == null)
                            CreatePenForeground();
                        break;
                }

                // On the pen style node the text is a custom dash pattern, reached through the
                // last item of the pen style menu. It goes to SetCustomPattern instead of being
                // parsed as the property's own value.
                if (_node.ID == Property.ID_FOREGROUND_PEN_STYLE)
                {
                    SetCustomPattern(_entity, _node.ID, e.Text);
                }
                else
                {
                    // A block property is parsed into a clone. Parse results above the maximum,
                    // below the minimum or bad throw to the catch. The unparsed original is passed
                    // as old so that GetIndex can find it in the block.
                    if (IsParameterizedBlockProperty(_property, _entity))
                    {
                        _property = _property.Clone();

                        switch (_property.Parse(e.Text))
                        {
                            case ParseResult.aboveMax:
                                throw new ArgumentException("Значение выше максимума");
                            case ParseResult.belowMin:
                                throw new ArgumentException("Значение ниже минимума");
                            case ParseResult.bad:
                                throw new ArgumentException("Неверное значение");
                        }

                        Commit(old, _property, _entity);
                        return;
                    }

                    // The node's Tag travels with the parsed property, and Commit copies it onto
                    // the clone it sends.
                    if (_property.IsPoint())
                    {
                        ((PropertyPoint)_property).Value = Helper.ParsePoint(e.Text);
                        _property.Tag = _node.Tag;
                    }
                    else if (_property.IsString())
                    {
                        ((PropertyString)_property).Value = e.Text;
                    }
                    else if (_property.IsFloat())
                    {
                        ((PropertySingle)_property).Value = Single.Parse(e.Text, Editor.NumberFormat);
                        // X and Y rows sit under a point node, so their Tag comes from the parent;
                        // segment rows carry their own. A radius shown as an empty cell and left
                        // empty makes Single.Parse throw, and the catch rejects it.
                        switch (_node.ID)
                        {
                            case Property.ID_POINT_X:
                            case Property.ID_POINT_Y:
                                _property.Tag = _node.Parent.Tag;
                                break;
                            case Property.ID_PLINE_SEGMENT_BULGE:
                            case Property.ID_PLINE_SEGMENT_START_WIDTH:
                            case Property.ID_PLINE_SEGMENT_END_WIDTH:
                            case Property.ID_PLINE_SEGMENT_RADIUS:
                                _property.Tag = _node.Tag;
                                break;
                        }
                    }
                    else if (_property.IsInt())
                    {
                        ((PropertyInt32)_property).Value = Int32.Parse(e.Text);
                    }
                    else if (_property.IsDateTime())
                    {
                        ((PropertyDateTime)_property).Value = DateTime.Parse(e.Text);
                    }

                    // The parsed property is queued after any pen foreground queued above, and
                    // both go out together in the single command built at 172.
                    _commitProperties.Add(_property);
                }
                Commit(_entity);
            }
            catch (Exception exception)
            {
                // The edit is marked not OK and _property is restored. The rejected text is
                // written back into the edit box, and focus returns to it, so the user can correct
                // the entry.
                e.OK = false;
                _property = old;
                _grid.editBox.Multiline = false;
                _grid.editBox.Text = e.Text;
                _grid.editBox.Multiline = true;
                // The cursor may be clipped to the grid while editing. It is freed so the message
                // box can be reached, then the previous clip is restored.
                Rectangle rectangle = Cursor.Clip;
                Cursor.Clip = Rectangle.Empty;
                MessageBox.Show(exception.Message);
                Cursor.Clip = rectangle;
                _grid.editBox.Focus();
            }
        }

        /// <summary>
        /// Opens the grid's inline editor on the current cell with the given starting text. The
        /// result arrives later in grid_PostEdit, which depends on the fields EditProperty set.
        /// </summary>
        void EditString(Property property, string @string, HorizontalAlignment alignment)
        {
            if (PreTextEdit != null)
                PreTextEdit();
            _grid.Edit(_column, _node, @string, alignment, _grid.Font);
        }

        /// <summary>
        /// Toggles a boolean. For a block property, a clone is toggled and committed. Pen and
        /// background checkboxes are not stored as booleans: they replace the entity's whole
        /// foreground or background.
        /// </summary>
        void EditBool(Property property, Entity entity)
        {
            if (IsParameterizedBlockProperty(property, entity))
            {
                PropertyBool p = (PropertyBool)property.Clone();
                p.Value = !p.Value;
                Commit(property, p, entity);
                return;
            }

            switch (property.ID)
            {
                // Committing a null foreground removes the pen. This branch does not read the
                // checkbox's current value.
                case Property.ID_FOREGROUND_PEN:
                    property = Property.Properties[Property.ID_FOREGROUND];
                    ((PropertyClass)property).Value = null;
                    Commit(property, entity);
                    break;
                case Property.ID_BACKGROUND_DEFAULT:
                case Property.ID_BACKGROUND_SOLID:
                case Property.ID_BACKGROUND_HATCH:
                case Property.ID_BACKGROUND_TEXTURE:
                case Property.ID_BACKGROUND_GRADIENT:
                case Property.ID_BACKGROUND_PATH_GRADIENT:
                case Property.ID_BACKGROUND_WINDOW:
                    Background background = null;
                    PropertyBool pb = (PropertyBool)property;
                    // If the clicked background kind is already checked, background stays null and
                    // the fill is removed. Clicking a checked default kind returns without
                    // committing anything.
                    if (pb.Value)
                    {
                        if (property.ID == Property.ID_BACKGROUND_DEFAULT)
                            return;
                    }
                    else
                    {
                        // An unchecked kind gets a new background from CreateBackground. For
                        // ID_BACKGROUND_DEFAULT that is null, so choosing the default commits no
                        // background.
                        background = CreateBackground(property.ID);
                        switch (property.ID)
                        {
                            case Property.ID_BACKGROUND_GRADIENT:
                                RectangleF bounds1 = entity.GetPath().GetBounds();
                                GradientBackground gradientBackground = (GradientBackground)background;
                                // The gradient's endpoints sit 10 units outside the path bounds.
                                // Bounds at (0,0) of size 100 by 50 give Point1 (-10,-10) and
                                // Point2 (110,60).
                                gradientBackground.Point1 = new PointF(bounds1.Left - 10, bounds1.Top - 10);
                                gradientBackground.Point2 = new PointF(bounds1.Right + 10, bounds1.Bottom + 10);
                                break;
                            case Property.ID_BACKGROUND_PATH_GRADIENT:
                                RectangleF bounds2 = entity.GetPath().GetBounds();
                                PathGradientBackground pathGradientBackground = (PathGradientBackground)background;
                                // The center is the middle of the bounds, which is (50,25) for the
                                // same 100 by 50 box.
                                pathGradientBackground.Center = new PointF(bounds2.Left + bounds2.Width / 2, bounds2.Top + bounds2.Height / 2);
                                break;
                        }
                    }
                    // Whichever case ran, the result is committed through the shared ID_BACKGROUND
                    // property.
                    property = Property.Properties[Property.ID_BACKGROUND];
                    ((PropertyClass) property).Value = background;
                    Commit(property, entity);
                    break;
                default:
                    // The value is flipped in place, and Commit sends a clone of it.
                    PropertyBool p = (PropertyBool)property;
                    p.Value = !p.Value;
                    Commit(property, entity);
                    break;
            }
        }

        /// <summary>
        /// Seeds the dialog with the current color; cancelling leaves everything unchanged.
        /// </summary>
        void EditColor(Property property, Entity entity)
        {
            using (ColorDialog colorDialog = new ColorDialog())
            {
                PropertyColor p = (PropertyColor)property;
                colorDialog.Color = p.Value;
                if (colorDialog.ShowDialog() == DialogResult.OK)
                {
                    if (IsParameterizedBlockProperty(property, entity))
                    {
                        PropertyColor pc = (PropertyColor)property.Clone();
                        pc.Value = colorDialog.Color;
                        Commit(property, pc, entity);
                        return;
                    }

                    // Editing a pen color or a solid fill color on an entity that lacks one first
                    // queues a new PenForeground or SolidBackground. The color is queued after it,
                    // and both are sent in one command.
                    switch (p.ID)
                    {
                        case Property.ID_FOREGROUND_PEN_COLOR:
                            if (entity.Foreground == null)
                                CreatePenForeground();
                            break;
                        case Property.ID_BACKGROUND_SOLID_COLOR:
                            if (!(entity.Background is SolidBackground))
                                CreateSolidBackground();
                            break;
                    }
                    p.Value = colorDialog.Color;
                    _commitProperties.Add(property);
                    Commit(entity);
                }
            }
        }

        /// <summary>
        /// Serves the font name row, but the chosen font is written to the shared ID_STRING_FONT
        /// property rather than to the name property. The font is cloned, so the stored value is
        /// not the dialog's own Font object.
        /// </summary>
        void EditFont(Property property, Entity entity)
        {
            if (_fontDialog.ShowDialog() == DialogResult.OK)
            {
                property = Property.Properties[Property.ID_STRING_FONT];
                ((PropertyFont)property).Value = (Font)_fontDialog.Font.Clone();
                Commit(property, entity);
            }
        }

        /// <summary>
        /// Uses the same dialog for any other PropertyFont. A block property receives a clone
        /// carrying the new font.
        /// </summary>
        void EditFont2(Property property, Entity entity)
        {
            if (_fontDialog.ShowDialog() == DialogResult.OK)
            {
                if (IsParameterizedBlockProperty(property, entity))
                {
                    PropertyFont pf = (PropertyFont)property.Clone();
                    pf.Value = (Font)_fontDialog.Font.Clone();
                    Commit(property, pf, entity);
                    return;
                }

                ((PropertyFont)property).Value = (Font)_fontDialog.Font.Clone();
                Commit(property, entity);
            }
        }

        /// <summary>
        /// Edits multi-line text in a modal TextForm and commits only when the dialog returns OK.
        /// </summary>
        void EditMultiText(Property property, Entity entity)
        {
            using (TextForm textForm = new TextForm())
            {
                textForm.textBox1.Text = ((PropertyString)property).Value;
                if (textForm.ShowDialog() == DialogResult.OK)
                {
                    ((PropertyString)property).Value = textForm.textBox1.Text;
                    Commit(property, entity);
                }
            }
        }

        /// <summary>
        /// Loads the chosen image as a Texture. If Textures.Find returns a match already in the
        /// draft, that match is reused; otherwise the new texture is added. Load errors are shown
        /// in a message box, and nothing is committed.
        /// </summary>
        void EditTexture(Property property, Entity entity)
        {
            if (_openFileDialog.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    Texture newTexture = new Texture(_openFileDialog.FileName);
                    Texture oldTexture = DraftEdit.Draft.Textures.Find(newTexture);
                    if (oldTexture == null)
                        DraftEdit.Draft.Textures.Add(newTexture);
                    else
                        newTexture = oldTexture;
                    ((PropertyClass)property).Value = newTexture;
                    // A property with ID 0 only receives the texture value here; every other ID is
                    // committed at once.
                    if (property.ID != 0)
                    {
                        Commit(property, entity);
                    }
                }
                catch (Exception exception)
                {
                    MessageBox.Show(exception.Message);                    
                }
            }
        }

        /// <summary>
        /// The alignment menu is built on first use and kept. On each call the current value is
        /// checked, and the menu opens just below the cell at its left edge.
        /// </summary>
        void EditAlignment(Property property, Entity entity)
        {
            if (_alignmentMenu == null)
            {
                CreateAlignmentMenu();
            }
            CheckCurrentAlignment(property, entity);

            Rectangle r = _grid.CellRect(this._column, this._node);            
            _alignmentMenu.Show(_grid, r.Left, r.Bottom);
        }

        /// <summary>
        /// The pen style menu is built once, but PreparePenStyleMenu refreshes its custom item and
        /// check marks on every call.
        /// </summary>
        void EditPenStyle(Property property, Entity entity)
        {
            if (_penStyleMenu == null)
            {
                CreatePenStyleMenu();
            }
            PreparePenStyleMenu(property, entity);

            Rectangle r = _grid.CellRect(this._column, this._node);            
            _penStyleMenu.Show(_grid, r.Left, r.Bottom);
        }

        /// <summary>
        /// The wrap-mode menu is built once and re-checked against the current value on each call.
        /// </summary>
        void EditFlip(Property property, Entity entity)
        {
            if (_flipMenu == null)
            {
                CreateFlipMenu();
            }
            CheckCurrentFlip();

            Rectangle r = _grid.CellRect(this._column, this._node);            
            _flipMenu.Show(_grid, r.Left, r.Bottom);
        }

        /// <summary>
        /// The hatch menu is built once and re-checked against the current value on each call.
        /// </summary>
        void EditHatchStyle(Property property, Entity entity)
        {
            if (_hatchStyleMenu == null)
            {
                CreateHatchStyleMenu();
            }
            CheckCurrentHatchStyle();

            Rectangle r = _grid.CellRect(this._column, this._node);            
            _hatchStyleMenu.Show(_grid, r.Left, r.Bottom);
        }

        /// <summary>
        /// The format menu is built once and re-checked against the current value on each call.
        /// </summary>
        void EditFormat(Property property, Entity entity)
        {
            if (_formatMenu == null)
            {
                CreateFormatMenu();
            }
            CheckCurrentFormat();

            Rectangle r = _grid.CellRect(this._column, this._node);
            _formatMenu.Show(_grid, r.Left, r.Bottom);
        }

        void EditEnum(Property property, Entity entity)
        {
            
            // The enum menu is rebuilt on every call, because its items come from this particular
            // property's possible values.
            CreateEnumMenu();
            CheckCurrentEnum();

            Rectangle r = _grid.CellRect(this._column, this._node);            
            _enumMenu.Show(_grid, r.Left, r.Bottom);
        }

        /// <summary>
        /// Maps a background checkbox ID to a new background of that kind. A texture background
        /// shares the draft's texture list. Any other ID, including ID_BACKGROUND_DEFAULT, gives
        /// null.
        /// </summary>
        Background CreateBackground(int id)
        {
            switch (id)
            {
                case Property.ID_BACKGROUND_SOLID:
                    return new SolidBackground();
                case Property.ID_BACKGROUND_HATCH:
                    return new HatchBackground();
                case Property.ID_BACKGROUND_TEXTURE:
                    return new TextureBackground()
                    {
                        Textures = DraftEdit.Draft.Textures
                    };
                case Property.ID_BACKGROUND_GRADIENT:
                    return new GradientBackground();
                case Property.ID_BACKGROUND_PATH_GRADIENT:
                    return new PathGradientBackground();
                case Property.ID_BACKGROUND_WINDOW:
                    return new WindowBackground();
                default:
                    return null;
            }
        }

        /// <summary>
        /// Queues a new PenForeground through the shared ID_FOREGROUND property without committing
        /// it. The caller's Commit(Entity) sends it together with the attribute queued after it.
        /// </summary>
        void CreatePenForeground()
        {
            Property property = Property.Properties[Property.ID_FOREGROUND];
            ((PropertyClass)property).Value = new PenForeground();
            _commitProperties.Add(property);
        }

        /// <summary>
        /// Queues a new SolidBackground through the shared ID_BACKGROUND property, so the color
        /// queued next has a solid fill to apply to.
        /// </summary>
        void CreateSolidBackground()
        {
            Property property = Property.Properties[Property.ID_BACKGROUND];
            ((PropertyClass)property).Value = new SolidBackground();
            _commitProperties.Add(property);
        }

        /// <summary>
        /// Builds nine items for alignment codes 1 to 9 from Helper.IntToAlignment. Item i stands
        /// for code i+1, and its Tag keeps the ContentAlignment for AlignmentClick.
        /// </summary>
        void CreateAlignmentMenu()
        {
            _alignmentMenu = new ContextMenuStrip();

            for (int i = 0; i < 9; i++)
            {
                ContentAlignment alignment = Helper.IntToAlignment(i + 1);
                ToolStripMenuItem it = (ToolStripMenuItem) _alignmentMenu.Items.Add(alignment.ToString());
                it.Tag = alignment;
                it.Click += AlignmentClick;
            }
        }

        /// <summary>
        /// Checks the item whose index is the current code minus one: code 5 checks item 4. A code
        /// outside 1 to 9 checks no item.
        /// </summary>
        void CheckCurrentAlignment(Property property, Entity entity)
        {
            int intAlignment = Helper.AlignmentToInt(((PropertyAlignment)property).Value);
            for (int i = 0; i < _alignmentMenu.Items.Count; i++)
            {
                ((ToolStripMenuItem) _alignmentMenu.Items[i]).Checked = i == intAlignment - 1;
            }
        }

        /// <summary>
        /// Applies the clicked alignment to the property recorded by EditProperty. A block property
        /// receives a clone instead.
        /// </summary>
        void AlignmentClick(object sender, EventArgs e)
        {
            ContentAlignment alignment = (ContentAlignment)((ToolStripMenuItem)sender).Tag;

            if (IsParameterizedBlockProperty(_property, _entity))
            {
                PropertyAlignment pa = (PropertyAlignment)_property.Clone();
                pa.Value = alignment;
                Commit(_property, pa, _entity);
                return;
            }

            ((PropertyAlignment)_property).Value = alignment;
            Commit(_property, _entity);
        }

        /// <summary>
        /// Items 0 to 5 are named after DashStyle values 0 to 5, the last of which is Custom. Item
        /// 6 opens a text edit for a pattern instead. Each Tag holds its index.
        /// </summary>
        void CreatePenStyleMenu()
        {
            _penStyleMenu = new ContextMenuStrip();
            for (int i = 0; i < 7; i++)
            {
                ToolStripMenuItem it = (ToolStripMenuItem) _penStyleMenu.Items.Add("");
                it.Text = i == 6 ? "Другой" : ((DashStyle) i).ToString();
                it.Tag = i;
                it.Click += PenStyleClick;
            }
        }

        /// <summary>
        /// Item 6 opens the inline editor, preloaded with the property's own pattern, or with the
        /// settings pattern when the property has none; grid_PostEdit then routes the text to
        /// SetCustomPattern. The other items set the style at once.
        /// </summary>
        void PenStyleClick(object sender, EventArgs e)
        {
            int it = (int)((ToolStripMenuItem) sender).Tag;
            if (it == 6)
            {
                float[] dashPattern = ((PropertyDashStyle) _property).DashPattern;
                string s = dashPattern == null ? DraftEdit.Editor.CurrentSettingsForm.penCustomStyleBox.Text : PenForeground.PenPatternToString(dashPattern);
                EditString(_property, s, HorizontalAlignment.Left);
            }
            else
            {
                if (_entity.Foreground == null)
                    CreatePenForeground();
                ((PropertyDashStyle) _property).Value = ((DashStyle) it);
                _commitProperties.Add(_property);
                PropertyString p = (PropertyString)Property.Properties[Property.ID_FOREGROUND_PEN_PATTERN];
                // Item 5 (Custom) takes its pattern from the settings form, while every other
                // style clears the pattern. The style and the pattern are queued together.
                if (it == 5)
                {
                    p.Value = DraftEdit.Editor.CurrentSettingsForm.penCustomStyleBox.Text;
                }
                else
                {
                    p.Value = "";
                }
                _commitProperties.Add(p);
                Commit(_entity);
            }
        }

        /// <summary>
        /// Relabels item 5 with the settings pattern and enables it only if that pattern parses to
        /// at least one value. A parse exception is swallowed and leaves the item disabled.
        /// </summary>
        void PreparePenStyleMenu(Property property, Entity entity)
        {
            DashStyle style = ((PropertyDashStyle)property).Value;
            ToolStripMenuItem customStyleItem = (ToolStripMenuItem)_penStyleMenu.Items[5];
            customStyleItem.Text = DraftEdit.Editor.CurrentSettingsForm.penCustomStyleBox.Text;
            customStyleItem.Enabled = false;
            try
            {
                float[] pattern = PenForeground.ParsePattern(customStyleItem.Text);
                customStyleItem.Enabled = pattern.Length > 0;
            }
            catch
            {
            }
            foreach (ToolStripMenuItem menuItem in _penStyleMenu.Items)
            {
                menuItem.Checked = false;
            }
            // For a custom style, the entity's pattern, read through GetValue, is compared with
            // the settings pattern. A match checks item 5; any other pattern checks item 6.
            if (style == DashStyle.Custom)
            {
                PropertyString p = (PropertyString)Property.Properties[Property.ID_FOREGROUND_PEN_PATTERN];
                p.GetValue(p, entity);
                if (PenForeground.IsEqual(p.Value, customStyleItem.Text))
                {
                    customStyleItem.Checked = true;
                }
                else
                {
                    ((ToolStripMenuItem)_penStyleMenu.Items[6]).Checked = true;
                }
                return;
            }
            // Otherwise the item whose index equals the style value is checked among items 0 to 4;
            // DashDot, value 3, checks item 3.
            for (int i = 0; i < _penStyleMenu.Items.Count - 2; i++)
            {
                ((ToolStripMenuItem)_penStyleMenu.Items[i]).Checked = (int)style == i;
            }
        }

        void CreateFlipMenu()
        {
            _flipMenu = new ContextMenuStrip();

            // Five items for WrapMode values 0 to 4, so each item's index equals its enum value.
            // Because `it` is declared inside the loop, each handler reads its own item's Tag.
            for (int i = 0; i < 5; i++)
            {
                ToolStripMenuItem it = new ToolStripMenuItem(((WrapMode)i).ToString());
                it.Tag = (WrapMode)i;
                _flipMenu.Items.Add(it);
                it.Click += delegate
                {
                    ((PropertyWrapMode)_property).Value = (WrapMode)it.Tag;
                    Commit(_property, _entity);
                };
            }
        }

        /// <summary>
        /// Relies on item index equaling the WrapMode value.
        /// </summary>
        void CheckCurrentFlip()
        {
            int wrapMode = (int) ((PropertyWrapMode) _property).Value;
            for (int i = 0; i < _flipMenu.Items.Count; i++)
            {
                ToolStripMenuItem it = (ToolStripMenuItem) _flipMenu.Items[i];
                it.Checked = wrapMode == i;
            }
        }

        void CreateHatchStyleMenu()
        {
            _hatchStyleMenu = new ContextMenuStrip();

            // Creates one item per HatchStyle value from Horizontal (0) through SolidDiamond (52),
            // which makes 53 items. Each item's index equals its value, and CheckCurrentHatchStyle
            // relies on that.
            for (HatchStyle hs = HatchStyle.Horizontal; hs <= HatchStyle.SolidDiamond; hs++)
            {
                ToolStripMenuItem it = new ToolStripMenuItem(hs.ToString());
                it.Tag = hs;
                _hatchStyleMenu.Items.Add(it);
                it.Click += delegate
                {
                    ((PropertyHatchStyle)_property).Value = (HatchStyle) it.Tag;
                    Commit(_property, _entity);
                };
            }
        }

        void CheckCurrentHatchStyle()
        {
            int hatchStyle = (int) ((PropertyHatchStyle) _property).Value;
            for (int i = 0; i < _hatchStyleMenu.Items.Count; i++)
            {
                ToolStripMenuItem it = (ToolStripMenuItem) _hatchStyleMenu.Items[i];
                it.Checked = hatchStyle == i;
            }
        }

        /// <summary>
        /// Built once from the PossibleValues of a fresh PropertyFormat, so every format property
        /// shares the same list. The item's text is the value that gets committed.
        /// </summary>
        void CreateFormatMenu()
        {
            _formatMenu = new ContextMenuStrip();

            PropertyFormat pf = new PropertyFormat();
            foreach (string val in pf.PossibleValues)
            {
                ToolStripMenuItem item = new ToolStripMenuItem((string) val);
                _formatMenu.Items.Add(item);
                item.Click += delegate
                {
                    if (IsParameterizedBlockProperty(_property, _entity))
                    {
                        PropertyFormat p = (PropertyFormat)_property.Clone();
                        p.Value = item.Text;
                        Commit(_property, p, _entity);
                        return;
                    }

                    ((PropertyFormat)_property).Value = item.Text;
                    Commit(_property, _entity);
                };
            }
        }

        /// <summary>
        /// Matches by exact text; if no item equals the current value, none is checked.
        /// </summary>
        void CheckCurrentFormat()
        {
            for (int i = 0; i < _formatMenu.Items.Count; i++)
            {
                ToolStripMenuItem item = (ToolStripMenuItem) _formatMenu.Items[i];
                item.Checked = (item.Text == ((PropertyFormat) _property).Value);
            }
        }

        /// <summary>
        /// Disposes the previous menu and builds items from the current PropertyEnum's
        /// PossibleValues. A click sets CurrentIndex to the first value equal to the item's text. A
        /// block property receives a clone.
        /// </summary>
        void CreateEnumMenu()
        {
            if (_enumMenu != null)
            {
                _enumMenu.Dispose();
            }
            _enumMenu = new ContextMenuStrip();

            PropertyEnum pe = _property as PropertyEnum;
            foreach (string val in pe.PossibleValues)
            {
                ToolStripMenuItem item = new ToolStripMenuItem((string)val);
                _enumMenu.Items.Add(item);
                item.Click += delegate
                {
                    if (IsParameterizedBlockProperty(_property, _entity))
                    {
                        pe = (PropertyEnum)_property.Clone();
                        for (int i = 0; i < pe.PossibleValues.Length; i++)
                        {
                            if (pe.PossibleValues[i] == item.Text)
                            {
                                pe.CurrentIndex = i;
                                break;
                            }
                        }
                        Commit(_property, pe, _entity);
                        return;
                    }

                    for (int i = 0; i < pe.PossibleValues.Length; i++)
                    {
                        if (pe.PossibleValues[i] == item.Text)
                        {
                            pe.CurrentIndex = i;
                            break;
                        }
                    }
                    Commit(_property, _entity);
                };
            }
        }

        /// <summary>
        /// Checks by position, so a CurrentIndex outside the item range checks none.
        /// </summary>
        void CheckCurrentEnum()
        {
            for (int i = 0; i < _enumMenu.Items.Count; i++)
            {
                ToolStripMenuItem item = (ToolStripMenuItem)_enumMenu.Items[i];
                item.Checked = (i == ((PropertyEnum) _property).CurrentIndex);
            }
        }

        /// <summary>
        /// Throws before queuing anything if the pattern is bad; grid_PostEdit's catch then reports
        /// the error and skips Commit. Otherwise it queues the shared dash style set to Custom,
        /// followed by the pattern.
        /// </summary>
        void SetCustomPattern(Entity entity, int id, string pattern)
        {
            if (PenForeground.IsBadPattern(pattern))
            {
                throw new ArgumentException("Неверный образец стиля");
            }
            PropertyDashStyle dashStyle = (PropertyDashStyle)Property.Properties[Property.ID_FOREGROUND_PEN_STYLE];
            dashStyle.Value = DashStyle.Custom;
            _commitProperties.Add(dashStyle);
            PropertyString dashStylePattern = (PropertyString)Property.Properties[Property.ID_FOREGROUND_PEN_PATTERN];
            dashStylePattern.Value = pattern;
            _commitProperties.Add(dashStylePattern);
        }

        /// <summary>
        /// Commits a clone rather than the property itself, which may be a shared entry of
        /// Property.Properties. The Tag is copied onto the clone as an int, so a non-int Tag throws
        /// here.
        /// </summary>
        void Commit(Property property, Entity entity)
        {
            if (entity != null)
            {
                Property p = property.Clone();
                if (property.Tag != null)
                    p.Tag = (int)property.Tag;
                new EditPropertyCommand(entity, p, entity.Layer, DraftEdit).Commit();
            }
            if (PostEdit != null)
                PostEdit();
        }

        /// <summary>
        /// Sends every queued property to the entity in one command, in the order they were queued.
        /// </summary>
        void Commit(Entity entity)
        {
            if (entity != null)
            {
                Property[] properties = GetCommitProperties();
                EditPropertyCommand command = new EditPropertyCommand(new[] { entity }, properties,
                    new[] { entity.Layer }, DraftEdit);
                command.Commit();
            }
            if (PostEdit != null)
                PostEdit();
        }

        void Commit(Property old, Property @new, Entity entity)
        {
            if (entity != null)
            {
                EditParameterizedPropertyCommand command = new EditParameterizedPropertyCommand(entity,
                                                                                                @new,
                                                                                                GetIndex(old,
                                                                                                         entity),
                                                                                                entity.Layer,
                                                                                                DraftEdit);
                command.Commit();
            }
            if (PostEdit != null)
                PostEdit();
        }

        /// <summary>
        /// Clones the queued properties in order and copies each Tag onto its clone as an int.
        /// </summary>
        Property[] GetCommitProperties()
        {
            Property[] properties = _commitProperties.ToArray();
            for (int i = 0; i < properties.Length; i++)
            {
                properties[i] = properties[i].Clone();
                if (_commitProperties[i].Tag != null)
                    properties[i].Tag = (int)_commitProperties[i].Tag;
            }
            return properties;
        }

        /// <summary>
        /// Maps each property to its position in the block's Properties through IndexOf.
        /// </summary>
        int[] GetPropertyIndexes(Property[] properties, ParameterizedBlock block)
        {
            int[] indexes = new int[properties.Length];
            for (int i = 0; i < properties.Length; i++)
            {
                indexes[i] = block.Properties.IndexOf(properties[i]);
            }
            return indexes;
        }

        /// <summary>
        /// The cast throws if the entity is not a ParameterizedBlock; callers reach this only after
        /// IsParameterizedBlockProperty has returned true.
        /// </summary>
        int GetIndex(Property property, Entity entity)
        {
            return ((ParameterizedBlock)entity).Properties.IndexOf(property);
        }

        /// <summary>
        /// ID 0 marks a parameterized block's own properties. A null entity always gives false,
        /// which sends the property to the ordinary branches.
        /// </summary>
        bool IsParameterizedBlockProperty(Property property, Entity entity)
        {
            return property.ID == 0 && entity != null;
        }
    }
}

/*
 * Hosts the drawing canvas and wires every menu item, key and mouse event to a drawing command or
 * a file action. Within this file, commands start through DoCommand, which cancels any running
 * command, subscribes to its step and finish events and drives the command line: the hint label
 * shows the current step's prompt and the text box shows its default. SetDraft is the one place
 * where a drawing is swapped in; it rolls back the running command and drops the Lua state, undo
 * history and selection. It then refreshes the layers, the block menu, the fit, the scale and the
 * title. The constructor must build the controls before DraftEdit and the input handlers, which
 * take the panel and the text box.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using weldeMex.drasaVo;
using weldeMex.drasaVoViewer;

namespace weldeMex.drasaVoEditor
{
    /// <summary>
    /// Main window of the drawing editor: the canvas with its DraftEdit, one menu item per editor
    /// command, file new/open/save of .ocv drawings, undo/redo, the command line fed by
    /// KeyboardInput and the status texts for scale and cursor position.
    /// </summary>
    public class Editor : Form
    {
        #region Fields

        /// <summary>
        /// Числа в командной строке и в свойствах записываются с точкой, без разделителя групп
        /// </summary>
        public static NumberFormatInfo NumberFormat { get; private set; }

        /// <summary>
        /// Обработчики событий чертежа (Lua), которые редактор выполняет по щелчкам и клавишам
        /// </summary>
        public DraftEvents _events;

        /// <summary>
        /// The preview window, reused by CreateViewer until the user closes it.
        /// </summary>
        protected Viewer _viewer;
        protected Panel _panel;
        protected ToolStripMenuItem viewMenuItem;

        private MenuStrip _menu;
        private ToolStripMenuItem fileMenuItem;
        private ToolStripMenuItem editMenuItem;
        private ToolStripMenuItem drawMenuItem;
        private ToolStripMenuItem blockMenuItem;
        private ToolStripMenuItem insertBlockMenuItem;
        private Label _hintLabel;
        private TextBox _commandBox;
        private StatusStrip _statusStrip;
        private ToolStripStatusLabel _scaleLabel;
        private ToolStripStatusLabel _positionLabel;
        private OpenFileDialog _openDialog;
        private SaveFileDialog _saveDialog;
        /// <summary>
        /// Created on the first RunLua call and disposed when another drawing is loaded or the
        /// editor is disposed, so script state does not carry over from one drawing to the next.
        /// </summary>
        private EditorLua _lua;

        #endregion

        #region Properties

        public DraftEdit DraftEdit { get; private set; }
        public MouseInput MouseInput { get; private set; }
        public KeyboardInput KeyboardInput { get; private set; }
        public DraggedEntity DraggedEntity { get; private set; }
        public Command CurrentCommand { get; private set; }
        public LayersForm LayersForm { get; private set; }
        public SelectedForm SelectedForm { get; private set; }
        public CurrentSettingsForm CurrentSettingsForm { get; private set; }

        /// <summary>
        /// Перо вспомогательных линий (рамка выбора, оси, предварительный просмотр)
        /// </summary>
        public Pen HelpersPen { get; private set; }
        /// <summary>
        /// Перо перекрестия курсора
        /// </summary>
        public Pen CursorPen { get; private set; }
        public bool Ortho { get; set; }
        public bool ShowGrid { get; set; }
        /// <summary>
        /// The constructor starts it at 10.
        /// </summary>
        public float GridStep { get; set; }

        #endregion

        #region Creation

        /// <summary>
        /// Runs once before the first Editor exists, so Inputs and Property parse and print numbers
        /// with a point as the decimal separator whatever the system culture. NumberStyles.Float
        /// also admits a sign, surrounding spaces and an exponent, so "1.5e2" reads as 150.
        /// </summary>
        static Editor()
        {
            NumberFormat = new NumberFormatInfo { NumberDecimalSeparator = ".", NumberGroupSeparator = "" };
            Inputs.NumberFormat = NumberFormat;
            drasaVo.Property.NumberFormat = NumberFormat;
            drasaVo.Property.NumberStyles = NumberStyles.Float;
        }

        /// <summary>
        /// The first argument, if any, is the .ocv drawing to open; otherwise a new drawing is made.
        /// </summary>
        public Editor(string[] args)
        {
            Text = "Редактор чертежей";
            Size = new Size(1000, 750);
            // KeyPreview lets the form's own KeyDown and KeyUp see keys pressed in any child
            // control, which the held-key tracking in InitEvents relies on.
            KeyPreview = true;
            HelpersPen = new Pen(Color.Gray) { DashStyle = DashStyle.Dash };
            CursorPen = new Pen(Color.Black);
            GridStep = 10;

            // Must come before the lines below, which pass _panel, _commandBox and _positionLabel
            // to DraftEdit and the input handlers.
            InitializeComponent();

            DraftEdit = new DraftEdit(this, _panel);
            DraftEdit.Alignment = ContentAlignment.MiddleCenter;
            DraftEdit.AutoScroll = true;
            MouseInput = new MouseInput(this, _commandBox, _positionLabel);
            KeyboardInput = new KeyboardInput(this, _commandBox);
            DraggedEntity = new DraggedEntity(this);

            LayersForm = new LayersForm(this);
            SelectedForm = new SelectedForm(this);
            CurrentSettingsForm = new CurrentSettingsForm(this);
            foreach (Form form in new Form[] { LayersForm, SelectedForm, CurrentSettingsForm })
            {
                // Owned forms stay in front of the editor and are minimized with it.
                form.Owner = this;
                // The tool forms live as long as the editor: commands keep refreshing them.
                form.FormClosing += toolFormClosing;
            }

            // Needs MouseInput and KeyboardInput to exist already, because their methods become
            // the event handlers.
            InitEvents();

            // A missing argument or a path that does not exist falls back to an empty drawing,
            // with no message.
            if (args != null && args.Length > 0 && File.Exists(args[0]))
                Open(args[0]);
            else
                NewDraft();
        }

        /// <summary>
        /// Docked controls are laid out from the last one added to the first. So the menu takes the
        /// top, the status strip and then the command line take the bottom, and the Fill panel,
        /// added first, gets the rest. The same holds inside the command line, where the box fills
        /// what the hint label leaves.
        /// </summary>
        private void InitializeComponent()
        {
            _panel = new CanvasPanel { Dock = DockStyle.Fill, BackColor = SystemColors.AppWorkspace };

            _hintLabel = new Label { Text = "Команда:", AutoSize = true, Dock = DockStyle.Left, Padding = new Padding(3, 5, 3, 0) };
            _commandBox = new TextBox { Dock = DockStyle.Fill };
            var commandPanel = new Panel { Dock = DockStyle.Bottom, Height = 24 };
            commandPanel.Controls.Add(_commandBox);
            commandPanel.Controls.Add(_hintLabel);

            _scaleLabel = new ToolStripStatusLabel();
            _positionLabel = new ToolStripStatusLabel { BorderSides = ToolStripStatusLabelBorderSides.Left };
            _statusStrip = new StatusStrip();
            _statusStrip.Items.AddRange(new ToolStripItem[] { _scaleLabel, _positionLabel });

            _openDialog = new OpenFileDialog { Filter = "Рисунки drasaVo|*.ocv", FilterIndex = 0 };
            _saveDialog = new SaveFileDialog { Filter = "Рисунки drasaVo|*.ocv", FilterIndex = 0, DefaultExt = "ocv" };

            _menu = new MenuStrip();
            CreateFileMenu();
            CreateEditMenu();
            CreateDrawMenu();
            CreateBlockMenu();
            CreateViewMenu();
            _menu.Items.AddRange(new ToolStripItem[] { fileMenuItem, editMenuItem, drawMenuItem, blockMenuItem, viewMenuItem });

            Controls.Add(_panel);
            Controls.Add(commandPanel);
            Controls.Add(_statusStrip);
            Controls.Add(_menu);
            MainMenuStrip = _menu;
        }

        private void CreateFileMenu()
        {
            fileMenuItem = new ToolStripMenuItem("Файл");
            fileMenuItem.DropDownItems.Add(MenuItem("Создать", Keys.Control | Keys.N, (s, e) => NewDraft()));
            fileMenuItem.DropDownItems.Add(MenuItem("Открыть...", Keys.Control | Keys.O, (s, e) =>
                {
                    if (_openDialog.ShowDialog(this) == DialogResult.OK)
                        Open(_openDialog.FileName);
                }));
            fileMenuItem.DropDownItems.Add(MenuItem("Сохранить", Keys.Control | Keys.S, (s, e) => Save(false)));
            fileMenuItem.DropDownItems.Add(MenuItem("Сохранить как...", Keys.None, (s, e) => Save(true)));
            fileMenuItem.DropDownItems.Add("-");
            // Unlike Open, the chosen file becomes a separate Draft handed to InsertFileCommand,
            // and the current drawing stays loaded.
            fileMenuItem.DropDownItems.Add(MenuItem("Вставить файл...", Keys.None, (s, e) =>
                {
                    if (_openDialog.ShowDialog(this) == DialogResult.OK)
                        DoCommand(new InsertFileCommand(DraftEdit) { Draft = new Draft(_openDialog.FileName) });
                }));
            fileMenuItem.DropDownItems.Add("-");
            fileMenuItem.DropDownItems.Add(MenuItem("Выход", Keys.None, (s, e) => Close()));
        }

        private void CreateEditMenu()
        {
            editMenuItem = new ToolStripMenuItem("Правка");
            var items = editMenuItem.DropDownItems;
            items.Add(MenuItem("Отменить", Keys.Control | Keys.Z, (s, e) => Undo()));
            items.Add(MenuItem("Повторить", Keys.Control | Keys.Y, (s, e) => Redo()));
            items.Add("-");
            // Cut runs as a command with the selection attached, while Copy to clipboard is called
            // directly and so does not cancel a running command.
            items.Add(MenuItem("Вырезать", Keys.Control | Keys.X, (s, e) => DoCommand(Edit(new CutClipboardCommand(DraftEdit)))));
            items.Add(MenuItem("Копировать в буфер", Keys.Control | Keys.C, (s, e) => CopyPaste.Instance.Copy(DraftEdit)));
            items.Add(MenuItem("Вставить из буфера", Keys.Control | Keys.V, (s, e) => DoCommand(new PasteClipboardCommand(DraftEdit))));
            items.Add("-");
            items.Add(EditItem("Переместить", () => new MoveCommand(DraftEdit)));
            items.Add(EditItem("Копировать", () => new CopyCommand(DraftEdit)));
            items.Add(EditItem("Повернуть", () => new RotateCommand(DraftEdit)));
            items.Add(EditItem("Масштабировать", () => new ScaleCommand(DraftEdit)));
            items.Add(EditItem("Зеркально отразить", () => new MirrorCommand(DraftEdit)));
            items.Add(EditItem("Удалить", () => new DeleteCommand(DraftEdit)));
            items.Add(EditItem("Массив", () => new ArrayCommand(DraftEdit)));
            items.Add(EditItem("Круговой массив", () => new RoundArrayCommand(DraftEdit)));
            items.Add(EditItem("Круговой массив без поворота", () => new RoundArrayWithoutRotationCommand(DraftEdit)));
            items.Add("-");
            items.Add(EditItem("Обрезать", () => new TrimCommand(DraftEdit)));
            items.Add(EditItem("Удлинить", () => new ExtendCommand(DraftEdit)));
            items.Add(EditItem("Разделить", () => new DivideCommand(DraftEdit)));
            items.Add(EditItem("Соединить", () => new ConnectCommand(DraftEdit)));
            items.Add(EditItem("Добавить точку", () => new AddPointCommand(DraftEdit)));
            items.Add(EditItem("Удалить точку", () => new RemovePointCommand(DraftEdit)));
            items.Add(EditItem("Сгладить", () => new SmoothCommand(DraftEdit)));
            items.Add(EditItem("Разбить блок", () => new ExplodeBlockCommand(DraftEdit)));
            items.Add("-");
            items.Add(EditItem("На передний план", () => new MoveForwardCommand(DraftEdit)));
            items.Add(EditItem("На задний план", () => new MoveBackwardCommand(DraftEdit)));
            items.Add(EditItem("Перенести на текущий слой", () => new SetCurrentLayerCommand(DraftEdit)));
            items.Add(EditItem("Копировать настройки", () => new CopySettingsCommand(DraftEdit)));
            items.Add("-");
            var settingsItem = new ToolStripMenuItem("Применить текущие настройки");
            items.Add(settingsItem);
            settingsItem.DropDownItems.Add(EditItem("Все", () => new SetCurrentSettingsCommand(DraftEdit)));
            settingsItem.DropDownItems.Add(EditItem("Толщина линии", () => new SetCurrentPenWidthCommand(DraftEdit)));
            settingsItem.DropDownItems.Add(EditItem("Цвет линии", () => new SetCurrentPenColorCommand(DraftEdit)));
            settingsItem.DropDownItems.Add(EditItem("Стиль линии", () => new SetCurrentPenStyleCommand(DraftEdit)));
            settingsItem.DropDownItems.Add(EditItem("Шрифт", () => new SetCurrentFontCommand(DraftEdit)));
            settingsItem.DropDownItems.Add(EditItem("Заливка", () => new SetCurrentBackgroundCommand(DraftEdit)));
            settingsItem.DropDownItems.Add(EditItem("Линия", () => new SetCurrentForegroundCommand(DraftEdit)));
        }

        private void CreateDrawMenu()
        {
            drawMenuItem = new ToolStripMenuItem("Рисование");
            var items = drawMenuItem.DropDownItems;
            // Several items share a command class and differ only in the type code. Ellipse uses
            // NewRectangleCommand like Rectangle, and Pie uses NewArcCommand like Arc, with
            // Manager picking the entity class.
            items.Add(DrawItem("Линия", Entity.ENTITY_LINE, () => new NewPointsEntityCommand(DraftEdit)));
            items.Add(DrawItem("Кривая", Entity.ENTITY_CURVE, () => new NewPointsEntityCommand(DraftEdit)));
            items.Add(DrawItem("Кривая Безье", Entity.ENTITY_BEZIER, () => new NewPointsEntityCommand(DraftEdit)));
            items.Add(DrawItem("Многоугольник", Entity.ENTITY_POLYGON, () => new NewPointsEntityCommand(DraftEdit)));
            items.Add(DrawItem("Полилиния", Entity.ENTITY_PLINE, () => new NewPlineCommand(DraftEdit)));
            items.Add("-");
            items.Add(DrawItem("Окружность", Entity.ENTITY_CIRCLE, () => new NewCircleCommand(DraftEdit)));
            items.Add(DrawItem("Прямоугольник", Entity.ENTITY_RECTANGLE, () => new NewRectangleCommand(DraftEdit)));
            items.Add(DrawItem("Эллипс", Entity.ENTITY_ELLIPSE, () => new NewRectangleCommand(DraftEdit)));
            items.Add(DrawItem("Дуга", Entity.ENTITY_ARC, () => new NewArcCommand(DraftEdit)));
            items.Add(DrawItem("Сектор", Entity.ENTITY_PIE, () => new NewArcCommand(DraftEdit)));
            items.Add(DrawItem("Правильный многоугольник", Entity.ENTITY_NRECT, () => new NewRegularPolygonCommand(DraftEdit)));
            items.Add("-");
            items.Add(DrawItem("Строка", Entity.ENTITY_STRING, () => new NewStringCommand(DraftEdit)));
            items.Add(DrawItem("Текст", Entity.ENTITY_TEXT, () => new NewTextCommand(DraftEdit)));
            items.Add(MenuItem("Рисунок...", Keys.None, (s, e) =>
                {
                    // A cancelled file dialog returns null and no command starts; otherwise the
                    // picture gets the current settings and is placed at a point.
                    var entity = CreateImageEntity();
                    if (entity != null)
                    {
                        CurrentSettings.Instance.InitEntity(entity, DraftEdit.Draft);
                        DoCommand(new PlaceEntityCommand(DraftEdit, Command.ID_NEW_RECTANGLE) { Entity = entity });
                    }
                }));
        }

        private void CreateBlockMenu()
        {
            blockMenuItem = new ToolStripMenuItem("Блоки");
            blockMenuItem.DropDownItems.Add(EditItem("Создать блок", () => new CreateBlockCommand(DraftEdit)));
            blockMenuItem.DropDownItems.Add(EditItem("Создать параметризованный блок", () => new CreateParameterizedBlockCommand(DraftEdit)));
            // Left empty here; CreateBlockMenuItems fills it for each loaded drawing.
            insertBlockMenuItem = new ToolStripMenuItem("Вставить блок");
            blockMenuItem.DropDownItems.Add(insertBlockMenuItem);
        }

        private void CreateViewMenu()
        {
            viewMenuItem = new ToolStripMenuItem("Вид");
            viewMenuItem.DropDownItems.Add(MenuItem("Слои", Keys.None, (s, e) => LayersForm.Show()));
            viewMenuItem.DropDownItems.Add(MenuItem("Свойства (F3)", Keys.None, propButton_Click));
            viewMenuItem.DropDownItems.Add(MenuItem("Текущие настройки (F4)", Keys.None, ustButton_Click));
            viewMenuItem.DropDownItems.Add("-");
            var gridItem = new ToolStripMenuItem("Сетка") { CheckOnClick = true };
            // Invalidate repaints the canvas at once, so the grid appears or disappears without
            // waiting for another redraw.
            gridItem.CheckedChanged += (s, e) => { ShowGrid = gridItem.Checked; _panel.Invalidate(); };
            viewMenuItem.DropDownItems.Add(gridItem);
            var orthoItem = new ToolStripMenuItem("Орто") { CheckOnClick = true };
            orthoItem.CheckedChanged += (s, e) => Ortho = orthoItem.Checked;
            viewMenuItem.DropDownItems.Add(orthoItem);
            viewMenuItem.DropDownItems.Add("-");
            viewMenuItem.DropDownItems.Add(MenuItem("Просмотр", Keys.None, (s, e) =>
                {
                    var viewer = CreateViewer();
                    // The viewer gets the copy made by Draft.Clone rather than the drawing being
                    // edited.
                    viewer.Open((Draft)DraftEdit.Draft.Clone());
                    viewer.Show();
                }));
        }

        private ToolStripMenuItem MenuItem(string text, Keys keys, EventHandler click)
        {
            var item = new ToolStripMenuItem(text);
            // Keys.None means no shortcut is set.
            if (keys != Keys.None)
                item.ShortcutKeys = keys;
            item.Click += click;
            return item;
        }

        /// <summary>
        /// A command that edits entities works on the selection taken at the moment it starts.
        /// </summary>
        private ToolStripMenuItem EditItem(string text, Func<EditCommand> create)
        {
            // create runs on each click, so every click starts a new command object.
            return MenuItem(text, Keys.None, (s, e) => DoCommand(Edit(create())));
        }

        private EditCommand Edit(EditCommand command)
        {
            command.Entities = DraftEdit.Selection.ToArray();
            return command;
        }

        /// <summary>
        /// A new entity of the given type gets the current settings before its command starts.
        /// </summary>
        private ToolStripMenuItem DrawItem(string text, int type, Func<NewEntityCommand> create)
        {
            return MenuItem(text, Keys.None, (s, e) =>
                {
                    var command = create();
                    // Every type code passed to DrawItem in this file has a case in
                    // Manager.CreateEntity, so Entity is not null here.
                    command.Entity = Manager.Instance.CreateEntity(type);
                    CurrentSettings.Instance.InitEntity(command.Entity, DraftEdit.Draft);
                    DoCommand(command);
                });
        }

        private void InitEvents()
        {
            // The canvas and the command box both send KeyDown and KeyUp to KeyboardInput, but
            // each sends KeyPress to a handler of its own.
            _panel.MouseDown += MouseInput.MouseDown;
            _panel.MouseMove += MouseInput.MouseMove;
            _panel.MouseUp += MouseInput.MouseUp;
            _panel.MouseClick += MouseInput.MouseClick;
            _panel.MouseDoubleClick += MouseInput.MouseDoubleClick;
            _panel.MouseWheel += MouseInput.MouseWheel;
            _panel.KeyDown += KeyboardInput.KeyDown;
            _panel.KeyUp += KeyboardInput.KeyUp;
            _panel.KeyPress += KeyboardInput.Panel_KeyPress;
            _commandBox.KeyDown += KeyboardInput.KeyDown;
            _commandBox.KeyUp += KeyboardInput.KeyUp;
            _commandBox.KeyPress += KeyboardInput.СommandBox_KeyPress;
            // A resize fits the drawing into the canvas again, as in the viewer.
            _panel.Resize += (sender, e) =>
                {
                    // Rectangle and Region are set to the new client area before Fit runs on them,
                    // and SetScaleText then shows the resulting scale.
                    DraftEdit.Rectangle = _panel.ClientRectangle;
                    DraftEdit.Region = new Region(_panel.ClientRectangle);
                    DraftEdit.Fit();
                    _panel.Invalidate();
                    SetScaleText();
                };
            // Held keys are tracked for Selection and DraggedEntity (see Selection.HeldKeys).
            KeyDown += (sender, e) => Selection.HeldKeys.Add(e.KeyCode);
            // Deactivate clears the set because a key released while another window is active
            // sends no KeyUp here and would otherwise stay marked as held.
            KeyUp += (sender, e) => Selection.HeldKeys.Remove(e.KeyCode);
            Deactivate += (sender, e) => Selection.HeldKeys.Clear();
        }

        #endregion

        #region Drawing file

        private void NewDraft()
        {
            var draft = new Draft();
            // One layer is created so that the current layer index 0, set in SetDraft, refers to
            // an existing layer.
            draft.Layers.Add(new Layer { Name = "Слой 1" });
            SetDraft(draft);
        }

        private void Open(string fileName)
        {
            Draft draft;
            try
            {
                draft = new Draft(fileName);
            }
            catch (Exception ex)
            {
                // A file that fails to load shows the exception message and leaves the current
                // drawing in place.
                MessageBox.Show(ex.Message);
                return;
            }
            SetDraft(draft);
        }

        /// <summary>
        /// Saves to the drawing's own file, or asks for a name when it has none or asName is set.
        /// </summary>
        private void Save(bool asName)
        {
            var draft = DraftEdit.Draft;
            var fileName = draft.FileName;
            if (asName || string.IsNullOrEmpty(fileName))
            {
                // Cancelling the dialog saves nothing.
                if (_saveDialog.ShowDialog(this) != DialogResult.OK)
                    return;
                fileName = _saveDialog.FileName;
            }
            draft.Save(fileName);
            SetTitle();
        }

        private void SetDraft(Draft draft)
        {
            // The running command is rolled back while the old drawing is still attached to
            // DraftEdit.
            if (CurrentCommand != null)
                CurrentCommand.Rollback();
            if (_lua != null)
            {
                _lua.Dispose();
                _lua = null;
            }
            var old = DraftEdit.Draft;
            // The undo history, last command, selection and current layer belong to the old
            // drawing and are reset before the new one is assigned.
            DraftEdit.UndoRedo.Clear();
            DraftEdit.LastCommand = null;
            DraftEdit.Selection.Clear();
            DraftEdit.CurrentLayerIndex = 0;
            DraftEdit.Draft = draft;
            // The old drawing is disposed only after DraftEdit points to the new one.
            if (old != null)
                old.Dispose();
            _events = draft.Events;
            LayersForm.GetLayers(draft);
            CreateBlockMenuItems(draft);
            // Fits the new drawing into the canvas the same way the resize handler does.
            DraftEdit.Rectangle = _panel.ClientRectangle;
            DraftEdit.Region = new Region(_panel.ClientRectangle);
            DraftEdit.Fit();
            DraftEdit.NeedsRefresh = true;
            _panel.Invalidate();
            SetScaleText();
            SetTitle();
        }

        private void SetTitle()
        {
            var fileName = DraftEdit.Draft.FileName;
            var name = string.IsNullOrEmpty(fileName) ? "Новый чертеж" : Path.GetFileName(fileName);
            var title = Text;
            // Drops an earlier " - [name]" suffix: "Редактор чертежей - [a.ocv]" is cut back to
            // "Редактор чертежей" and becomes "Редактор чертежей - [b.ocv]". A title that does not
            // end with the bracket is kept whole.
            var k = title.LastIndexOf(" - ");
            if (k >= 0 && title.EndsWith("]"))
                title = title.Substring(0, k);
            Text = title + " - [" + name + "]";
        }

        #endregion

        #region Commands

        /// <summary>
        /// Starts a command: a running one is cancelled first, the command line shows the prompt of
        /// each step, and the first Next either asks for input or commits at once.
        /// </summary>
        public void DoCommand(Command command)
        {
            if (CurrentCommand != null)
                CurrentCommand.Rollback();
            CurrentCommand = command;
            // Handlers are attached before Next, because the first Next may already raise OnNext
            // or OnFinish.
            command.OnNext += commandNext;
            command.OnFinish += commandFinish;
            command.Next();
            _panel.Invalidate();
        }

        private void commandNext(object sender, EventArgs e)
        {
            var command = (Command)sender;
            // No input list, or a negative index, means no step is waiting, so the command line is
            // left as it is.
            if (command.Inputs == null || command.Inputs.CurrentIndex < 0)
                return;
            var step = command.Inputs.CurrentStep;
            _hintLabel.Text = step.Hint;
            // A step without a default clears the command line.
            SetCommandArgument(step.Default ?? "");
            _commandBox.Focus();
        }

        private void commandFinish(object sender, EventArgs e)
        {
            var command = (Command)sender;
            command.OnNext -= commandNext;
            command.OnFinish -= commandFinish;
            // The check leaves a newer command current when an older one finishes after it was
            // replaced.
            if (CurrentCommand == command)
                CurrentCommand = null;
            _hintLabel.Text = "Команда:";
            _commandBox.Text = "";
            DraftEdit.NeedsRefresh = true;
            _panel.Invalidate();
            // Focus returns to the canvas, so keys go to the canvas handlers of KeyboardInput
            // again.
            _panel.Focus();
        }

        /// <summary>
        /// While a command runs, undo and redo step through its inputs; otherwise through the history.
        /// </summary>
        private void Undo()
        {
            if (CurrentCommand != null && CurrentCommand.Inputs != null)
                CurrentCommand.UndoStep();
            else
                DraftEdit.UndoRedo.Undo();
            _panel.Invalidate();
        }

        private void Redo()
        {
            if (CurrentCommand != null && CurrentCommand.Inputs != null)
                CurrentCommand.RedoStep();
            else
                DraftEdit.UndoRedo.Redo();
            _panel.Invalidate();
        }

        /// <summary>
        /// Puts a value in the command line, selected so that typing replaces it.
        /// </summary>
        public void SetCommandArgument(string text)
        {
            _commandBox.Text = text;
            _commandBox.SelectAll();
        }

        public void SetScaleText()
        {
            // For example, a Scale of 1.254 shows "Масштаб: 125%", because F0 rounds to a whole
            // percent.
            _scaleLabel.Text = string.Format(NumberFormat, "Масштаб: {0:F0}%", DraftEdit.Scale * 100);
        }

        public void SetPositionText()
        {
            var point = MouseInput.ViewCursorPoint;
            // The cursor is tracked in canvas coordinates and converted to drawing coordinates for
            // display.
            _positionLabel.Text = Helper.FormatPoint(DraftEdit.PointToDraft(point.X, point.Y));
        }

        /// <summary>
        /// One item per block of the drawing under "Вставить блок"; a click inserts the block at a
        /// point, or, for a block with a size, into a rectangle.
        /// </summary>
        public void CreateBlockMenuItems(Draft draft)
        {
            // Cleared first, so items for the blocks of a previous drawing do not remain.
            insertBlockMenuItem.DropDownItems.Clear();
            foreach (BlockSpecification specification in draft.Blocks)
            {
                // A per-iteration copy, so each click handler keeps its own specification.
                var spec = specification;
                insertBlockMenuItem.DropDownItems.Add(MenuItem(spec.ID, Keys.None, (s, e) =>
                    {
                        // The block is built from the specification at click time, so each
                        // insertion gets a new block for the current drawing.
                        var block = spec.CreateBlock(DraftEdit.Draft);
                        // A block that implements ISize is drawn like a rectangle; any other block
                        // is placed at one point.
                        NewEntityCommand command = block is ISize
                            ? new NewRectangleCommand(DraftEdit)
                            : (NewEntityCommand)new PlaceEntityCommand(DraftEdit, Command.ID_NEW_BLOCK);
                        command.Entity = block;
                        DoCommand(command);
                    }));
            }
            // The submenu is greyed out when the drawing has no blocks.
            insertBlockMenuItem.Enabled = insertBlockMenuItem.DropDownItems.Count > 0;
        }

        /// <summary>
        /// Asks for a picture file; null when the user cancels.
        /// </summary>
        public Entity CreateImageEntity()
        {
            // The using block disposes the dialog on both return paths.
            using (var dialog = new OpenFileDialog { Filter = "Рисунки|*.bmp;*.gif;*.jpg;*.jpeg;*.png;*.tif;*.tiff;*.emf;*.wmf" })
            {
                if (dialog.ShowDialog(this) != DialogResult.OK)
                    return null;
                return new ImageEntity(dialog.FileName);
            }
        }

        /// <summary>
        /// Runs a Lua script of the drawing's events with `editor` and `draftEdit` set.
        /// </summary>
        public void RunLua(string code)
        {
            if (_lua == null)
                _lua = new EditorLua(this);
            // The same EditorLua is reused by later calls until SetDraft or Dispose discards it.
            _lua.ExecuteString(code);
            DraftEdit.NeedsRefresh = true;
            _panel.Invalidate();
        }

        protected virtual Viewer CreateViewer()
        {
            // A closed non-modal form is disposed, so a new viewer is made after the user closes
            // the old one.
            if (_viewer == null || _viewer.IsDisposed)
                _viewer = new Viewer();
            return _viewer;
        }

        #endregion

        #region Tool forms

        /// <summary>
        /// F4: current drawing settings.
        /// </summary>
        internal void ustButton_Click(object sender, EventArgs e)
        {
            // Controls are filled from the current settings before the form is shown.
            CurrentSettingsForm.SettingsToControls();
            CurrentSettingsForm.Show();
            CurrentSettingsForm.Activate();
        }

        /// <summary>
        /// F3: properties of the selection.
        /// </summary>
        internal void propButton_Click(object sender, EventArgs e)
        {
            // Refreshes the form for the present selection before showing it.
            SelectedForm.OnSelectionChange();
            SelectedForm.Show();
            SelectedForm.Activate();
        }

        private void toolFormClosing(object sender, FormClosingEventArgs e)
        {
            // A close by the user only hides the form; a close for any other reason, such as the
            // editor shutting down, goes ahead.
            if (e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                ((Form)sender).Hide();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_lua != null)
                    _lua.Dispose();
                if (DraftEdit != null)
                {
                    // The drawing is disposed before the DraftEdit that holds it.
                    if (DraftEdit.Draft != null)
                        DraftEdit.Draft.Dispose();
                    DraftEdit.Dispose();
                }
                // Both pens are created in the constructor and belong to the editor.
                HelpersPen.Dispose();
                CursorPen.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion

        /// <summary>
        /// The canvas takes the focus and the arrow keys, so KeyboardInput gets them.
        /// </summary>
        private class CanvasPanel : Panel
        {
            public CanvasPanel()
            {
                // Selectable together with TabStop lets the panel take focus and keyboard input,
                // and the two paint styles draw through an off-screen buffer to avoid flicker.
                SetStyle(ControlStyles.Selectable | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
                TabStop = true;
            }

            protected override bool IsInputKey(Keys keyData)
            {
                // Without this, arrow keys would move focus between controls instead of reaching
                // KeyDown.
                switch (keyData & Keys.KeyCode)
                {
                    case Keys.Left:
                    case Keys.Right:
                    case Keys.Up:
                    case Keys.Down:
                        return true;
                }
                return base.IsInputKey(keyData);
            }
        }

        /// <summary>
        /// Places a block or a picture: its one step is the insertion point.
        /// </summary>
        private class PlaceEntityCommand : NewEntityCommand
        {
            public PlaceEntityCommand(DraftEdit draftEdit, int id) : base(draftEdit, id) { }

            protected override void CreateInputs()
            {
                base.CreateInputs();
                Inputs.Add(new InputStep("Точка вставки:", new PropertyPoint(), ""));
            }

            protected override bool IsEnoughInfo()
            {
                return true;
            }

            protected override void PreEntityDraw(Graphics graphics)
            {
                // Before each preview draw the entity is moved to the cursor in drawing
                // coordinates, so it follows the mouse.
                Entity.Location = Editor.MouseInput.DraftCursorPoint;
            }
        }
    }
}

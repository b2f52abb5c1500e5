/*
 * Base for every editor command. It gathers user input step by step, applies the change and hands
 * itself to the draft's undo/redo history. The constructor builds Inputs through the overridable
 * CreateInputs. Next advances through the steps, presets point steps from the cursor with optional
 * ortho snapping, and calls Commit once the steps run out. Commit records the prior selection,
 * runs the subclass's OnCommit, registers the command with UndoRedo, refreshes the views, raises
 * OnFinish and drops Inputs. Undo and Redo wrap OnUndo and OnRedo, and switch between saved
 * selections when the command changes the selection.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using weldeMex.drasaVo;
using weldeMex.KS;
using weldeMex.drasaVo;
using weldeMex.drasaVo;
//Все комманды программы, очень важная часть программмы, наследуют класс Command, класс абстрактный - предок всех других классов
//рзбор комманд программы может послужить хорошим подспорьем в изучении и доработке программы
namespace weldeMex.drasaVoEditor
{
    public abstract class Command : IDisposable
    {
        #region Constants
        
        /// <summary>
        /// Identifiers that derived commands pass to the constructor and that ID exposes; the
        /// values run from 1 to 57, and none of these constants takes the value 6.
        /// </summary>
        public const int ID_NEW_POINTS = 1;

        public const int ID_NEW_CIRCLE = 2;

        public const int ID_NEW_RECTANGLE = 3;

        public const int ID_NEW_ARC = 4;

        public const int ID_NEW_REGULAR_POLYGON = 5;

        public const int ID_NEW_STRING = 7;

        public const int ID_NEW_TEXT = 8;

        public const int ID_NEW_BLOCK = 9;

        public const int ID_NEW_PLINE = 10;

        public const int ID_NEW_RECTANGLE_BLOCK = 11;

        public const int ID_LAYER_ADD = 12;

        public const int ID_LAYER_REMOVE = 13;

        public const int ID_LAYER_RENAME = 14;

        public const int ID_LAYER_CLEAR = 15;

        public const int ID_LAYER_COLOR = 16;

        public const int ID_LAYER_CURRENT = 17;

        public const int ID_LAYER_UP_DOWN = 18;

        public const int ID_LAYER_PROPERTY = 19;

        public const int ID_EDIT_PROPERTY = 20;

        public const int ID_EDIT_PARAMETERIZED_PROPERTY = 21;

        public const int ID_MOVE = 22;

        public const int ID_COPY = 23;

        public const int ID_ROTATE = 24;

        public const int ID_SCALE = 25;

        public const int ID_DELETE = 26;

        public const int ID_ARRAY = 27;

        public const int ID_ROUND_ARRAY = 28;

        public const int ID_ROUND_ARRAY_WITHOUT_ROTATION = 29;

        public const int ID_MIRROR = 30;

        public const int ID_MIRROR_MINUS_TEXT = 31;

        public const int ID_CREATE_BLOCK = 32;

        public const int ID_CREATE_PARAMETERIZED_BLOCK = 33;

        public const int ID_EDIT_PARAMETERIZED_BLOCK = 34;

        public const int ID_PASTE = 35;

        public const int ID_CUT = 36;

        public const int ID_EXPLODE = 37;

        public const int ID_SMOOTH = 38;

        public const int ID_MOVE_FORWARD = 39;

        public const int ID_MOVE_BACKWARD = 40;

        public const int ID_SET_CURRENT_SETTINGS = 41;

        public const int ID_SET_CURRENT_PEN_WIDTH = 42;

        public const int ID_SET_CURRENT_PEN_COLOR = 43;

        public const int ID_SET_CURRENT_PEN_STYLE = 44;

        public const int ID_SET_CURRENT_FONT = 45;

        public const int ID_SET_CURRENT_BACKGROUND = 46;

        public const int ID_SET_CURRENT_FOREGROUND = 47;

        public const int ID_SET_CURRENT_LAYER = 48;

        public const int ID_COPY_SETTINGS = 49;

        public const int ID_ADD_POINT = 50;

        public const int ID_REMOVE_POINT = 51;

        public const int ID_DIVIDE = 52;

        public const int ID_CONNECT = 53;

        public const int ID_EXTEND = 54;

        public const int ID_TRIM = 55;

        public const int ID_INSERT_FILE = 56;

        public const int ID_RENAME_BLOCK = 57;

        #endregion

        /// <summary>
        /// Backing delegate for OnNext; Next, UndoStep, RedoStep and DoOnNext invoke it directly
        /// after a null check.
        /// </summary>
        private EventHandler OnNextEvent;

        /// <summary>
        /// Backing delegate for OnFinish, raised by Commit after the view update and by Rollback.
        /// </summary>
        private EventHandler OnFinishEvent;

        /// <summary>
        /// Selection captured by Commit before OnCommit runs, and reselected by Undo; it is filled
        /// only when IsChangingSelection is true.
        /// </summary>
        protected Entity[] _selectedBefore;

        /// <summary>
        /// Selection captured by Undo just before OnUndo, so that Redo can put it back; it stays
        /// null until the first Undo.
        /// </summary>
        private Entity[] _selectedAfter;

        //СОБЫТИЯ КОММАНД
        public event EventHandler OnNext
        {
            // Adds a handler without a lock: it combines the new handler with the delegate read
            // earlier and stores the result only if the field still holds that delegate. If
            // another thread changed the field in between, the loop retries.
            add
            {
                EventHandler eventHandler = OnNextEvent; EventHandler eventHandler2;
                do
                {
                    eventHandler2 = eventHandler;
                    EventHandler value2 = (EventHandler)Delegate.Combine(eventHandler2, value);
                    eventHandler = System.Threading.Interlocked.CompareExchange(ref OnNextEvent, value2, eventHandler2);
                } while (eventHandler != eventHandler2);

            }
            // Same compare-and-retry loop as add, using Delegate.Remove; removing a handler that
            // was never added leaves the list unchanged.
            remove
            {
                EventHandler eventHandler = OnNextEvent; EventHandler eventHandler2;
                do
                {
                    eventHandler2 = eventHandler;
                    EventHandler value2 = (EventHandler)Delegate.Remove(eventHandler2, value);
                    eventHandler = System.Threading.Interlocked.CompareExchange(ref OnNextEvent, value2, eventHandler2);
                } while (eventHandler != eventHandler2);
            }
        }

        public event EventHandler OnFinish//событие завершения команды
        {
            add
            {
                EventHandler eventHandler = OnFinishEvent; EventHandler eventHandler2;
                do
                {
                    eventHandler2 = eventHandler;
                    EventHandler value2 = (EventHandler)Delegate.Combine(eventHandler2, value);
                    eventHandler = System.Threading.Interlocked.CompareExchange(ref OnFinishEvent, value2, eventHandler2);
                } while (eventHandler != eventHandler2);
            }
            remove
            {
                EventHandler eventHandler = OnFinishEvent; EventHandler eventHandler2;
                do
                {
                    eventHandler2 = eventHandler;
                    EventHandler value2 = (EventHandler)Delegate.Remove(eventHandler2, value);
                    eventHandler = System.Threading.Interlocked.CompareExchange(ref OnFinishEvent, value2, eventHandler2);
                } while (eventHandler != eventHandler2);
            }
        }

        //СВОЙСТВА КОММАНД
        public int ID
        {
            get;
            private set;
        }

        public Inputs Inputs//доступ к вводам от пользователя
        {
            get;
            set;
        }

        /// <summary>
        /// Valid only while Inputs is set: Commit ends with ClearGarbage, which sets Inputs to
        /// null.
        /// </summary>
        public InputStep CurrentStep//Текущий шаг ввода пользователем
        {
            get
            {
                return Inputs[Inputs.CurrentIndex];
            }
        }

        /// <summary>
        /// When true, Commit, Undo and Redo save and restore the selection, and UpdateView rebuilds
        /// the properties form instead of only refreshing its values.
        /// </summary>
        public virtual bool IsChangingSelection
        {
            get
            {
                return false;
            }
        }

        public Editor Editor
        {
            get
            {
                return DraftEdit.Editor;
            }
        }

        public DraftEdit DraftEdit
        {
            get;
            private set;
        }

        public object Tag
        {
            get;
            set;
        }

        //КОНСТРУКТОР
        protected Command(DraftEdit draftEdit, int id)
        {
            DraftEdit = draftEdit;
            ID = id;
            // CreateInputs is virtual and runs here in the base constructor, so an override
            // executes before the derived constructor body has run and can rely only on state
            // already set at that point.
            CreateInputs();
        }

        //МЕТОДЫ
        public virtual void Dispose()
        {
        }

        public virtual Command Clone()//метод полного клонирования команды
        {
            // MemberwiseClone is shallow: the clone shares DraftEdit, Tag, the saved selection
            // arrays and the current event subscribers with the original.
            Command command = (Command)MemberwiseClone(); //клонируем объект
            // Fresh Inputs keep the clone's step progress independent of the original's.
            command.CreateInputs();// и делаем ввод информации новым
            return command;
        }

        /// <summary>
        /// Advances one input step and commits when none remain, so a command without Inputs
        /// commits on its first Next.
        /// </summary>
        public virtual void Next()//переход к следующему шагу ввода
        {
            //если нет ввода, завершаем команду
            if (Inputs == null)
            {
                Commit();
                return;
            }
            //иначе переходим к следующему шагу
            Inputs.Next();
            //если ввод завершён, завершаем команду
            if (Inputs.IsFinished)
            {
                Commit();
                return;
            }
            //если это точка, ... 
            PropertyPoint propertyPoint = Inputs.Current as PropertyPoint;
            // The new step is a point, so its value is preset to the cursor position on the
            // drawing.
            if (propertyPoint != null)
            {
                PointF draftCursorPoint = Editor.MouseInput.DraftCursorPoint;//положение курсора на чертеже
                // Ortho snapping applies only when the editor's Ortho mode is on and the current
                // step allows it.
                if (Editor.Ortho && Inputs.CurrentStep.CanBeOrtho)
                {
                    draftCursorPoint = CorrectOrthoPoint(draftCursorPoint);//выравниваем точку по горизонтали или вертикали
                }
                propertyPoint.Value = draftCursorPoint;//задаём значение точки
            }
            //вызываем событие OnNext
            if (OnNextEvent != null)
            {
                OnNextEvent(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// The order of steps matters. The selection is captured before OnCommit changes anything.
        /// The command is registered in UndoRedo before the views refresh and before listeners hear
        /// OnFinish. Inputs is dropped last, so OnFinish handlers can still read it.
        /// </summary>
        public virtual void Commit()//завершение команды
        {
            if (IsChangingSelection)
            {
                _selectedBefore = DraftEdit.Selection.ToArray();//сохраняем выделенные объекты в перемнную "_selectedBefore"
            }
            OnCommit();
            DraftEdit.UndoRedo.Commit(this);
            UpdateView();//обновляем формы
            if (OnFinishEvent != null)//возбуждаем событие по окончании
            {
                OnFinishEvent(this, EventArgs.Empty);
            }
            ClearGarbage();//очищаем ввод
        }

        /// <summary>
        /// Cancels without applying anything: only OnFinish is raised. There is no OnCommit and no
        /// history entry, and Inputs is left in place.
        /// </summary>
        public virtual void Rollback()
        {
            if (OnFinishEvent != null)
            {
                OnFinishEvent(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Reverses a committed command. The current selection is saved for Redo, OnUndo reverts
        /// the data, and then the pre-command selection saved by Commit is reselected.
        /// </summary>
        public void Undo()//метод отката, сделанного
        {
            if (IsChangingSelection)
            {
                _selectedAfter = DraftEdit.Selection.ToArray(); //выделенные объекты
            }
            OnUndo();
            if (IsChangingSelection)
            {
                DraftEdit.Selection.Select(_selectedBefore);
            }
            UpdateView();
        }

        public void Redo()
        {
            // Repeats the change through OnRedo and reselects what was selected when Undo ran.
            OnRedo();
            if (IsChangingSelection)
            {
                DraftEdit.Selection.Select(_selectedAfter);
            }
            UpdateView();
        }

        /// <summary>
        /// Steps back within the current input only; at the first step (index 0) nothing happens
        /// and OnNext is not raised.
        /// </summary>
        public virtual void UndoStep()//метод отката, только текущего шага
        {
            if (Inputs.CurrentIndex > 0)
            {
                Inputs.UndoStep();
                if (OnNextEvent != null)
                {
                    OnNextEvent(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Re-applies a step undone by UndoStep when Inputs reports one is available, then notifies
        /// OnNext listeners.
        /// </summary>
        public virtual void RedoStep()
        {
            if (Inputs.CanRedo)
            {
                Inputs.RedoStep();
                if (OnNextEvent != null)
                {
                    OnNextEvent(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Hooks for subclasses; the base versions do nothing.
        /// </summary>
        protected virtual void OnCommit()//виртуальные методы, переопределяемые в наследниках
        {
        }

        protected virtual void OnUndo()
        {
        }

        protected virtual void OnRedo()
        {
        }

        /// <summary>
        /// Marks the draft for repaint and invalidates the drawing control and the layers grid. It
        /// then updates the properties form: a full rebuild when the selection may have changed,
        /// otherwise a refresh of the shown values.
        /// </summary>
        protected virtual void UpdateView()//метод обновления областей формы
        {
            DraftEdit.NeedsRefresh = true;
            DraftEdit.Control.Invalidate();
            Editor.LayersForm._grid.Invalidate();
            if (IsChangingSelection)
            {
                Editor.SelectedForm.OnSelectionChange();
                return;
            }
            Editor.SelectedForm.OnPropertyChange();
        }

        /// <summary>
        /// Base inputs start empty; subclasses call this and then add their own steps, as
        /// RoundArrayCommand does.
        /// </summary>
        protected virtual void CreateInputs()//метод фабричный, служащий для создания ввода информации для программы
        {
            Inputs = new Inputs();
        }

        protected virtual void ClearGarbage()//метод очисткИ ввода
        {
            Inputs = null;
        }

        /// <summary>
        /// Snaps to the axis along which the point moved more from the previous point. Example:
        /// previous (0,0) and cursor (5,2) give |dx| 5 &gt; |dy| 2, so Y is set to 0 and the result
        /// is (5,0). On a tie, X is snapped instead.
        /// </summary>
        protected internal PointF CorrectOrthoPoint(PointF point)//выравнивание точки по горизонтали или вертикали относительно предыдущей точки
        {
            PointF prevPoint = GetPrevPoint();
            if (Math.Abs(point.X - prevPoint.X) > Math.Abs(point.Y - prevPoint.Y))
            {
                point.Y = prevPoint.Y;
            }
            else
            {
                point.X = prevPoint.X;
            }
            return point;
        }

        /// <summary>
        /// Walks back from the step before the current one to the nearest point input. If there is
        /// none, it returns PointF.Empty, so snapping is then relative to (0,0).
        /// </summary>
        private PointF GetPrevPoint()//метод получения предыдущей введённой точки
        {
            for (int i = Inputs.CurrentIndex - 1; i >= 0; i--)
            {
                PropertyPoint propertyPoint = Inputs[i].Property as PropertyPoint;
                if (propertyPoint != null)
                {
                    return propertyPoint.Value;
                }
            }
            return PointF.Empty;
        }

        /// <summary>
        /// Lets subclasses raise OnNext outside Next, UndoStep and RedoStep.
        /// </summary>
        protected void DoOnNext()
        {
            if (OnNextEvent != null)
            {
                OnNextEvent(this, EventArgs.Empty);
            }
        }

        //Методы обработки событий мыши и клавиатуры
        public virtual void MouseDown(PointF point, MouseEventArgs e)
        {
        }

        /// <summary>
        /// Mouse and keyboard handlers have empty defaults; subclasses override the ones they react
        /// to.
        /// </summary>
        public virtual void MouseUp(PointF point, MouseEventArgs e)
        {
        }

        public virtual void MouseMove(PointF point, MouseEventArgs e)
        {
        }

        public virtual void KeyDown(KeyEventArgs e, string text)
        {
        }

        public virtual void KeyUp(KeyEventArgs e, string text)
        {
        }

        public virtual void KeyPress(KeyPressEventArgs e, string text)
        {
        }

        /// <summary>
        /// Draws the command's preview between PreEntityDraw and PostEntityDraw; DoDraw runs only
        /// when IsEnoughInfo allows it.
        /// </summary>
        public virtual void Draw(Graphics graphics, Matrix matrix)
        {
            PreEntityDraw(graphics);
            try
            {
                // Any exception from IsEnoughInfo or DoDraw is swallowed, so an incomplete preview
                // does not stop painting and PostEntityDraw still runs; an exception from
                // PreEntityDraw is not caught.
                if (IsEnoughInfo())
                {
                    DoDraw(graphics, matrix);//отрисовка
                }
            }
            catch
            {
            }
            PostEntityDraw(graphics);
        }

        /// <summary>
        /// False by default, so the base class draws no preview.
        /// </summary>
        protected virtual bool IsEnoughInfo()//достаточно ли данных для отрисовки
        {
            return false;
        }

        protected virtual void PreEntityDraw(Graphics graphics)
        {
        }

        protected virtual void PostEntityDraw(Graphics graphics)
        {
        }

        protected virtual void DoDraw(Graphics graphics, Matrix matrix)
        {
        }
    }
}

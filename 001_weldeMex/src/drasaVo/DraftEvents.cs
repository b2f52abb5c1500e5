using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using weldeMex.MacroCode;

namespace weldeMex.drasaVo
{
    /// <summary>
    /// Represents collection of events of a draft component.
    /// </summary>
    public class DraftEvents : IDisposable, ICloneable
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DraftEvents"/> class.
        /// and binds with specified draft component.
        /// </summary>
        /// <param name="draft"><see cref="Draft"/> component</param>
        public DraftEvents(Draft draft)
        {
            _draft = draft;
            // The bound draft is passed to OnLoad and OnTimer macros and is the sender of PostLoad
            // and PostTimer.
            Init();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DraftEvents"/> class.
        /// </summary>
        private DraftEvents()
        {
            // This constructor is used only by Clone, so a cloned collection has no bound draft.
            Init();
        }

        /// <summary>
        /// Initializes the <see cref="DraftEvents"/>.
        /// </summary>
        private void Init()
        {
            TimerInterval = 1000;
            // There are seven fixed slots: 0 KeyPress, 1 MouseClick, 2 MouseDblClick, 3
            // MouseEnter, 4 MouseLeave, 5 Timer, 6 Load. Write and Read walk this array in order,
            // so reordering or resizing it changes the stream layout.
            Events = new DraftEvent[] { null, null, null, null, null, null, null };
        }

        /// <summary>
        /// Releases all resources used by this <see cref="DraftEvents"/>.
        /// </summary>
        public virtual void Dispose()
        {
            if (_lua != null)
                _lua.Dispose();

            if (_timer != null)
            {
                _timer.Stop();
                _timer.Dispose();
            }
            // _timer2 is static and shared by every instance, so disposing it here affects click
            // handling for all drafts.
            if (_timer2 != null)
            {
                _timer2.Stop();
                _timer2.Dispose();
            }
        }

        public DraftEvent OnKeyPress
        {
            get
            {
                return Events[0];
            }
            set
            {
                Events[0] = value;
            }
        }

        public DraftEvent OnMouseClick
        {
            get
            {
                return Events[1];
            }
            set
            {
                Events[1] = value;
            }
        }

        public DraftEvent OnMouseDblClick
        {
            get
            {
                return Events[2];
            }
            set
            {
                Events[2] = value;
            }
        }

        public DraftEvent OnMouseEnter
        {
            get
            {
                return Events[3];
            }
            set
            {
                Events[3] = value;
            }
        }

        public DraftEvent OnMouseLeave
        {
            get
            {
                return Events[4];
            }
            set
            {
                Events[4] = value;
            }
        }

        public DraftEvent OnTimer
        {
            get
            {
                return Events[5];
            }
            set
            {
                Events[5] = value;
            }
        }

        public DraftEvent OnLoad
        {
            get
            {
                return Events[6];
            }
            set
            {
                Events[6] = value;
            }
        }

        /// <summary>
        /// Gets a value (in milliseconds) that shows how often OnTimer event occures.
        /// </summary>
        public int TimerInterval
        {
            get;
            set;
        }

        /// <summary>
        /// Gets collection of events of draft component.
        /// </summary>
        public DraftEvent[] Events { get; private set; }

        /// <summary>
        /// Occurs after keyboard key has been pressed over a draft component
        /// and appropriate event's macrocode has been executed, so that event
        /// foreseen execution of a macrocode.
        /// </summary>
        /// <remarks>
        /// This event fires only when at least one macrocode (hence, event's rutine)
        /// has been executed successfully.
        /// </remarks>
        public event EventHandler PostKeyPress;

        /// <summary>
        /// Occurs after when clicked over a draft component and that
        /// appropriate event's macrocode has been executed, so that event
        /// foreseen execution of a macrocode.
        /// </summary>
        /// <remarks>
        /// This event fires only when at least one macrocode (hence, event's rutine)
        /// has been executed successfully.
        /// </remarks>
        public event EventHandler PostMouseClick;

        /// <summary>
        /// Occurs after when double clicked over a draft component and that
        /// appropriate event's macrocode has been executed, so that event
        /// foreseen execution of a macrocode.
        /// </summary>
        /// <remarks>
        /// This event fires only when at least one macrocode (hence, event's rutine)
        /// has been executed successfully.
        /// </remarks>
        public event EventHandler PostMouseDblClick;

        /// <summary>
        /// Occurs after the mouse pointer enters a draft element
        /// and appropriate event's macrocode has been executed, so that event
        /// foreseen execution of a macrocode.
        /// </summary>
        /// <remarks>
        /// This event fires only when at least one macrocode (hence, event's rutine)
        /// has been executed successfully.
        /// </remarks>
        public event EventHandler PostMouseEnter;

        /// <summary>
        /// Occurs after the mouse pointer leaves a draft element
        /// and appropriate event's macrocode has been executed, so that event
        /// foreseen execution of a macrocode.
        /// </summary>
        /// <remarks>
        /// This event fires only when at least one macrocode (hence, event's rutine)
        /// has been executed successfully.
        /// </remarks>
        public event EventHandler PostMouseLeave;

        /// <summary>
        /// Occurs every <see cref="TimerInterval"/> milliseconds
        /// and appropriate event's macrocode has been executed, so that event
        /// foreseen execution of a macrocode.
        /// </summary>
        /// <remarks>
        /// This event fires only when at least one macrocode (hence, event's rutine)
        /// has been executed successfully.
        /// </remarks>
        public event EventHandler PostTimer;

        /// <summary>
        /// Occurs after form has been loaded and that
        /// appropriate event's macrocode has been executed, so that event
        /// foreseen execution of a macrocode.
        /// </summary>
        /// <remarks>
        /// This event fires only when at least one macrocode (hence, event's rutine)
        /// has been executed successfully.
        /// </remarks>
        public event EventHandler PostLoad;

        /// <summary>
        /// Stores events information of draft component to a stream.
        /// </summary>
        /// <param name="writer">A binary writer to save data to a stream.</param>
        public void Write(BinaryWriter writer)
        {
            // TimerInterval is written after every present event, so it appears once per non-null
            // slot. If all slots are null it is not stored at all, and Read keeps the default of
            // 1000.
            foreach (DraftEvent e in Events)
            {
                if (e == null)
                    writer.Write(0);
                else
                {
                    writer.Write(1);
                    e.Write(writer);
                    writer.Write(TimerInterval);
                }
            }
        }

        /// <summary>
        /// Restore events information of draft component from a stream.
        /// </summary>
        /// <param name="reader">Binary reader to read data.</param>
        public void Read(BinaryReader reader)
        {
            // Reading always expects Events.Length (seven) flags, matching the count Write emits.
            for (int i = 0; i < Events.Length; i++)
            {
                if (reader.ReadInt32() == 0)
                    Events[i] = null;
                else
                {
                    Events[i] = new DraftEvent();
                    Events[i].Read(reader);
                    // Every stored copy holds the same interval, so each overwrite here leaves the
                    // saved value.
                    TimerInterval = reader.ReadInt32();
                }
            }
        }

        /// <summary>
        /// Creates a new object that is a copy of the current instance.
        /// </summary>
        /// <returns>A new copy of the current object.</returns>
        public virtual object Clone()
        {
            DraftEvents e = new DraftEvents();
            e.TimerInterval = TimerInterval;
            int i = 0;
            // The index keeps slot positions aligned. Null slots stay null in the copy because
            // Init fills it with nulls.
            foreach (DraftEvent ev in Events)
            {
                if (ev != null)
                    e.Events[i] = (DraftEvent)ev.Clone();
                i++;
            }
            return e;
        }

        /// <summary>
        /// Executes OnPostLoad draft's event.
        /// </summary>
        public void DoPostLoad()
        {
            // This method checks neither null nor Enabled, so the caller must guarantee OnLoad is
            // set. Lua counts as executed as soon as it is called. C# and assembly code count only
            // when their object implements IOnLoad.
            bool post = false;

            if (OnLoad.LuaCode != null)
            {
                RunLua(OnLoad.LuaCode.Code);
                post = true;
            }

            if (OnLoad.CSCode != null)
                post |= RunOnLoad(OnLoad.CSCode.MacroCode);

            if (OnLoad.NETAssemblyCode != null)
                post |= RunOnLoad(OnLoad.NETAssemblyCode.Code);

            if (post)
                if (PostLoad != null)
                    PostLoad(_draft, EventArgs.Empty);
        }

        /// <summary>
        /// Starts internal timer for OnTimer event of draft component.
        /// </summary>
        public void StartTimer()
        {
            // A Windows Forms timer ticks on the UI thread. Enabled = true starts it immediately,
            // and Interval must be positive.
            _timer = new Timer
            {
                Enabled = true,
                Interval = TimerInterval
            };

            _timer.Tick += (_sender, ee) =>
            {
                bool post = false;

                // OnTimer is read on each tick, so replacing the event later changes what runs.
                // OnTimer must therefore remain non-null while the timer is running.
                if (OnTimer.LuaCode != null)
                {
                    RunLua(OnTimer.LuaCode.Code);
                    post = true;
                }

                if (OnTimer.CSCode != null)
                    post |= RunOnTimer(OnTimer.CSCode.MacroCode);

                if (OnTimer.NETAssemblyCode != null)
                    post |= RunOnTimer(OnTimer.NETAssemblyCode.Code);

                if (post)
                    if (PostTimer != null)
                        PostTimer(_draft, EventArgs.Empty);
            };
        }

        /// <summary>
        /// Switches events on or off for specified <see cref="DraftView"/>.
        /// </summary>
        /// <param name="view">A <see cref="DraftView"/> whose events should be switched on or off.</param>
        /// <param name="on"><c>true</c> to switch events on, otherwise <c>false</c>.</param>
        public void SwitchEvents(DraftView view, bool on)
        {
            // The view is registered before any handler is attached, because the handlers locate
            // it through GetView.
            if (on)
                RegisterView(view);
            else
                UnregisterView(view);

            // Unsubscribing evaluates the same conditions as subscribing. Enabled must not change
            // between switching on and off, or the handlers stay attached.
            if ((OnMouseClick != null && OnMouseClick.Enabled) ||
                (OnMouseDblClick != null && OnMouseDblClick.Enabled))
            {
                if (on)
                {
                    // Both click handlers are attached if either click event is enabled.
                    // RunOnMouseClick rechecks each event's own Enabled flag.
                    view.Control.MouseClick += MouseClick;
                    view.Control.MouseDoubleClick += MouseDoubleClick;
                }
                else
                {
                    view.Control.MouseClick -= MouseClick;
                    view.Control.MouseDoubleClick -= MouseDoubleClick;
                }
            }
            if (OnKeyPress != null && OnKeyPress.Enabled)
            {
                if (on)
                    view.Control.KeyPress += KeyPress;
                else
                    view.Control.KeyPress -= KeyPress;
            }
            if ((OnMouseEnter != null && OnMouseEnter.Enabled) ||
                (OnMouseLeave != null && OnMouseLeave.Enabled))
            {
                // MouseMove alone drives both the enter and the leave events.
                if (on)
                    view.Control.MouseMove += MouseMove;
                else
                    view.Control.MouseMove -= MouseMove;
            }
        }

        /// <summary>
        /// Activates draft component for specified <see cref="DraftView"/>.
        /// </summary>
        /// <param name="view"><see cref="DraftView"/> to activate.</param>
        public void Activate(DraftView view)
        {
            // Macros are compiled first so that the C# and assembly objects exist before OnLoad
            // runs. OnLoad runs before input handlers are attached and before the timer starts.
            GetAlgorithms();

            if (OnLoad != null && OnLoad.Enabled)
                DoPostLoad();

            SwitchEvents(view, true);

            if (OnTimer != null && OnTimer.Enabled)
                StartTimer();
        }

        /// <summary>
        /// Deactivates draft component for specified <see cref="DraftView"/>.
        /// </summary>
        /// <param name="view"><see cref="DraftView"/> to deactivate.</param>
        public void Deactivate(DraftView view)
        {
            // Only this instance's timer is stopped. The shared click timer is left alone.
            if (_timer != null)
            {
                _timer.Stop();
                _timer.Dispose();
            }

            SwitchEvents(view, false);
        }

        /// <summary>
        /// Carries out mouse click event for a <see cref="DraftView"/>.
        /// </summary>
        /// <param name="sender">A <see cref="DraftView"/> being association with mouse click event.</param>
        /// <param name="e">Event data.</param>
        private void MouseClick(object sender, MouseEventArgs e)
        {
            // Click state is held in static fields because the single click is deferred by the
            // double-click time. If MouseDoubleClick arrives first, it stops the timer and only
            // the double-click event runs.
            _clickedControl = (Control)sender;
            _x = e.X;
            _y = e.Y;
            _button = (int)e.Button;

            if (_timer2 == null)
            {
                // The timer is created once for all instances. Its handler resolves the view from
                // _clickedControl and uses that view's draft events, not the instance that created
                // the timer.
                _timer2 = new Timer
                {
                    Enabled = false,
                    Interval = SystemInformation.DoubleClickTime,
                };

                _timer2.Tick += (_sender, ee) =>
                {
                    _timer2.Stop();
                    DraftView view = GetView(_clickedControl);
                    if (view != null && view.Draft.Events.OnMouseClick != null)
                        view.Draft.Events.RunOnMouseClick(view.Draft.Events.OnMouseClick,
                            _x, _y, _button, view, view.Draft.Events.PostMouseClick);
                };
            }

            _timer2.Start();
        }

        /// <summary>
        /// Carries out mouse double click event for a <see cref="DraftView"/>.
        /// </summary>
        /// <param name="sender">A <see cref="DraftView"/> being association with mouse double click event.</param>
        /// <param name="e">Event data.</param>
        private void MouseDoubleClick(object sender, MouseEventArgs e)
        {
            // Cancelling the pending single click makes a double click run only OnMouseDblClick.
            if (_timer2 != null)
                _timer2.Stop();

            DraftView view = GetView((Control)sender);

            RunOnMouseClick(OnMouseDblClick, e.X, e.Y, (int)e.Button, view, PostMouseDblClick);
        }

        /// <summary>
        /// Carries out mouse move event for a <see cref="DraftView"/>.
        /// </summary>
        /// <param name="sender">A <see cref="DraftView"/> being association with mouse move event.</param>
        /// <param name="e">Event data.</param>
        private void MouseMove(object sender, MouseEventArgs e)
        {
            // If the view is not found, view is null and the exception inside the try ends
            // handling without changing the tracked entity.
            DraftView view = GetView((Control)sender);
            Entity entity = null;

            // Any failure to hit-test just ignores this mouse move.
            try { entity = view.EntityAt(e.Location); }
            catch { return; }

            // Handlers run only when the entity under the pointer changes: leave for the old
            // entity, then enter for the new one.
            if (!ReferenceEquals(entity, _entity))
            {
                bool post = false;

                if (OnMouseLeave != null && OnMouseLeave.Enabled && _entity != null)
                {
                    if (OnMouseLeave.LuaCode != null)
                    {
                        // This Lua prelude binds the global entity to the previous entity, by
                        // layer index and entity index, before the user code runs. The trailing
                        // space separates the two statements.
                        string expr = string.Format("entity = draft.Layers[{0}][{1}] ",
                            view.Draft.Layers.IndexOf(_entity.Layer),
                            _entity.Index);
                        RunLua(expr + OnMouseLeave.LuaCode.Code);
                        post = true;
                    }
                    if (OnMouseLeave.CSCode != null)
                        post |= RunOnLeave(OnMouseLeave.CSCode.MacroCode, view);

                    if (OnMouseLeave.NETAssemblyCode != null)
                        post |= RunOnLeave(OnMouseLeave.NETAssemblyCode.Code, view);

                    if (post)
                        if (PostMouseLeave != null)
                            PostMouseLeave(view, EventArgs.Empty);
                }

                // _entity is switched between the two phases, so leave handlers see the old entity
                // and enter handlers see the new one.
                _entity = entity;
                // The flag is reset so a successful leave does not also raise PostMouseEnter.
                post = false;

                if (OnMouseEnter != null && OnMouseEnter.Enabled && _entity != null)
                {
                    if (OnMouseEnter.LuaCode != null)
                    {
                        string expr = string.Format("entity = draft.Layers[{0}][{1}] ",
                            view.Draft.Layers.IndexOf(_entity.Layer),
                            _entity.Index);
                        RunLua(expr + OnMouseEnter.LuaCode.Code);
                        post = true;
                    }
                    if (OnMouseEnter.CSCode != null)
                        post |= RunOnEnter(OnMouseEnter.CSCode.MacroCode, view);

                    if (OnMouseEnter.NETAssemblyCode != null)
                        post |= RunOnEnter(OnMouseEnter.NETAssemblyCode.Code, view);
                }

                if (post)
                    if (PostMouseEnter != null)
                        PostMouseEnter(view, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Carries out key press event for a <see cref="DraftView"/>.
        /// </summary>
        /// <param name="sender">A <see cref="DraftView"/> being association with key press event.</param>
        /// <param name="e">Event data.</param>
        private void KeyPress(object sender, KeyPressEventArgs e)
        {
            bool post = false;
            DraftView view = GetView((Control)sender);

            // OnKeyPress is not null-checked here. The handler is only attached when OnKeyPress is
            // set and enabled.
            if (OnKeyPress.LuaCode != null)
            {
                // This builds a Lua string literal. A control character becomes a decimal escape,
                // for example '\r' (13) gives key = '\13'. Quote and backslash get a backslash
                // prefix, and every other character is inserted as is.
                string keyText = e.KeyChar < ' ' ? "\\" + (int)e.KeyChar :
                    (e.KeyChar == '\'' || e.KeyChar == '\\' ? "\\" + e.KeyChar : e.KeyChar.ToString());
                string expr = string.Format("key = '{0}' ", keyText);
                RunLua(expr + OnKeyPress.LuaCode.Code);
                post = true;
            }

            if (OnKeyPress.CSCode != null)
                post |= RunOnKeyPress(OnKeyPress.CSCode.MacroCode, e.KeyChar, view);

            if (OnKeyPress.NETAssemblyCode != null)
                post |= RunOnKeyPress(OnKeyPress.NETAssemblyCode.Code, e.KeyChar, view);

            if (post)
                if (PostKeyPress != null)
                    PostKeyPress(view, EventArgs.Empty);
        }

        /// <summary>
        /// Executes a macrocode for OnLoad draft's event.
        /// </summary>
        /// <param name="macroCod">A macrocode object.</param>
        private bool RunOnLoad(object macroCod)
        {
            // This returns false, so PostLoad does not fire, when the code is absent or does not
            // implement IOnLoad.
            if (macroCod != null)
            {
                IOnLoad macro = macroCod as IOnLoad;
                if (macro != null)
                {
                    macro.OnLoad(_draft);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Executes a macrocode for OnTimer draft's event.
        /// </summary>
        /// <param name="macroCod">A macrocode object.</param>
        private bool RunOnTimer(object macroCod)
        {
            if (macroCod != null)
            {
                IOnTimer macro = macroCod as IOnTimer;
                if (macro != null)
                {
                    macro.OnTimer(_draft);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Executes a macrocode for OnKeyPress draft's event.
        /// </summary>
        /// <param name="macroCod">A macrocode object.</param>
        private bool RunOnKeyPress(object macroCod, char key, DraftView view)
        {
            if (macroCod != null)
            {
                IOnKeyPress macro = macroCod as IOnKeyPress;
                if (macro != null)
                {
                    macro.OnKeyPress(view, key);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Executes a macrocode for OnMouseEnter draft's event.
        /// </summary>
        /// <param name="macroCod">A macrocode object.</param>
        private bool RunOnEnter(object macroCod, DraftView view)
        {
            // A null code fails the as-cast, so no separate null check is needed.
            IOnEntityEnter macro = macroCod as IOnEntityEnter;
            if (macro != null)
            {
                macro.OnEntityEnter(view, _entity);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Executes a macrocode for OnMouseLeave draft's event.
        /// </summary>
        /// <param name="macroCod">A macrocode object.</param>
        private bool RunOnLeave(object macroCod, DraftView view)
        {
            IOnEntityLeave macro = macroCod as IOnEntityLeave;
            if (macro != null)
            {
                macro.OnEntityLeave(view, _entity);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Executes algorithm for MouseClick event of a draft component.
        /// </summary>
        /// <param name="draftEvent"><see cref="DraftEvent"/> object.</param>
        /// <param name="X">The X coordinate of point clicked in screen pixels.</param>
        /// <param name="Y">The Y coordinate of point clicked in screen pixels.</param>
        /// <param name="button">An <see cref="MouseButtons"/> object.</param>
        /// <param name="view">A <see cref="DraftView"/> that made post-click event.</param>
        /// <param name="eventHandler">Reference to external <see cref="EventHandler"/> for post-click event.</param>
        private void RunOnMouseClick(DraftEvent draftEvent, int X, int Y, int button,
            DraftView view, EventHandler eventHandler)
        {
            // The event may be null or disabled, because the click handlers are attached when
            // either click event is enabled.
            if (draftEvent != null && draftEvent.Enabled)
            {
                bool post = false;
                // The point is converted from control pixels to draft coordinates before any code
                // runs.
                PointF point = view.PointToDraft(X, Y);

                if (draftEvent.LuaCode != null)
                {
                    // The Lua globals X, Y and Button are formatted with Property.NumberFormat
                    // rather than the current culture.
                    string expr = string.Format("X = {0}; Y = {1}; Button = {2}; ",
                    point.X.ToString(Property.NumberFormat),
                    point.Y.ToString(Property.NumberFormat),
                    button);
                    RunLua(expr + draftEvent.LuaCode.Code);
                    post = true;
                }

                if (draftEvent.CSCode != null)
                    post |= RunOnMouseClick(draftEvent.CSCode.MacroCode, button, point, view);

                if (draftEvent.NETAssemblyCode != null)
                    post |= RunOnMouseClick(draftEvent.NETAssemblyCode.Code, button, point, view);

                if (post)
                    if (eventHandler != null)
                        eventHandler(view, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Executes a macrocode for OnMouseClick draft's event.
        /// </summary>
        /// <param name="macroCod">A macrocode object.</param>
        private bool RunOnMouseClick(object macroCod, int button, PointF point, DraftView view)
        {
            if (macroCod != null)
            {
                IOnMouseClick macro = macroCod as IOnMouseClick;
                if (macro != null)
                {
                    macro.OnMouseClick(view, button, point.X, point.Y);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Executes Lua code.
        /// </summary>
        /// <param name="code">Lua code to execute.</param>
        internal void RunLua(string code)
        {
            // A single Lua runner is created on first use and reused. Globals such as key, X or
            // entity persist between executions.
            if (_lua == null)
                InitLua();

            _lua.ExecuteString(code);
        }

        /// <summary>
        /// Initializes Lua runner.
        /// </summary>
        private void InitLua()
        {
            _lua = new Lua(_draft);
        }

        /// <summary>
        /// Extracts macrocodes from assembly code strings
        /// if assembly code exists.
        /// </summary>
        public void GetAlgorithms()
        {
            foreach (DraftEvent devent in Events)
            {
                if (devent != null)
                {
                    if (devent.CSCode != null)
                    {
                        // Errors are swallowed here, whereas Read shows them. A failed C# or
                        // assembly code then does not take part in event handling.
                        try { devent.CSCode.Compile(); }
                        catch { }
                    }

                    if (devent.NETAssemblyCode != null)
                    {
                        try { devent.NETAssemblyCode.ExtractAlgorithm(); }
                        catch { }
                    }
                }
            }
        }

        internal Draft _draft;

        /// <summary>
        /// Registers a <see cref="DraftView"/> in a static list.
        /// </summary>
        /// <param name="view">A <see cref="DraftView"/> to register.</param>
        private void RegisterView(DraftView view)
        {
            // The list is static and shared by all instances. It is created on the first
            // registration.
            if (_views == null)
                _views = new List<DraftView>();

            _views.Add(view);
        }

        /// <summary>
        /// Unregisters a <see cref="DraftView"/> in a static list.
        /// </summary>
        /// <param name="view">A <see cref="DraftView"/> to unregister.</param>
        private void UnregisterView(DraftView view)
        {
            // The catch covers a null list when no view has been registered yet.
            try { _views.Remove(view); }
            catch { }
        }

        /// <summary>
        /// Gets a <see cref="DraftView"/> by a <see cref="Control"/> which is a host of the <see cref="DraftView"/>.
        /// </summary>
        /// <param name="control">A <see cref="Control"/> whose host is finding.</param>
        /// <returns>A <see cref="DraftView"/> that is a host of specified <see cref="Control"/>
        /// if it exists in a static list, otherwise is null.
        /// </returns>
        private DraftView GetView(Control control)
        {
            // GetView performs a linear search by hosting control and returns null if the control
            // is not registered.
            foreach (DraftView view in _views)
                if (view.Control == control)
                    return view;

            return null;
        }

        private Lua _lua;
        private Timer _timer;
        private static Timer _timer2;
        private static int _x;
        private static int _y;
        private static int _button;
        private static List<DraftView> _views;
        /// <summary>
        /// This is the entity currently under the pointer for this instance, or null when the
        /// pointer is over none.
        /// </summary>
        private Entity _entity;
        private static Control _clickedControl;
    }
}

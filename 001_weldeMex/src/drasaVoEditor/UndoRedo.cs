/*
 * Keeps undo history in two stacks, each with its newest command last: _commands holds committed
 * and redone commands, and _undoCommands holds undone ones. Commit pushes a new command and
 * disposes the whole redo stack, because a new edit makes those commands unreachable. Undo moves
 * the top command to the redo stack and then calls its Undo, and Redo does the reverse. Each
 * change raises its event afterwards. An empty stack makes Undo or Redo do nothing and raise no
 * event.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using weldeMex.KS;

namespace weldeMex.drasaVoEditor
{
    public class UndoRedo
    {
        #region Fields
        
        List<Command> _commands = new List<Command>();
        List<Command> _undoCommands = new List<Command>();

        #endregion

        #region Properties
        
        public IList<Command> Commands
        {
            get { return _commands; }
        }
        public IList<Command> UndoCommands
        {
            get { return _undoCommands; }
        }
        #endregion
        
        #region Events
        
        public event EventHandler OnCommit, OnUndo, OnRedo;
        
        #endregion

        #region Methods

        public void Commit(Command command)
        {
            _commands.Add(command);
            // Discarded redo commands are disposed, not just dropped.
            if (_undoCommands.Count > 0) ClearList(_undoCommands);
            if (OnCommit != null) OnCommit(this, EventArgs.Empty);
        }
        public void Undo()
        {
            int count = _commands.Count;
            if (count > 0)
            {
                count --;
                Command command = _commands[count];
                // The command changes stacks before its Undo runs.
                _commands.RemoveAt(count);
                _undoCommands.Add(command);
                command.Undo();
                if (OnUndo != null) OnUndo(this, EventArgs.Empty);
            }
        }
        public void Redo()
        {
            int count = _undoCommands.Count;
            if (count > 0)
            {
                count--;
                Command command = _undoCommands[count];
                _undoCommands.RemoveAt(count);
                _commands.Add(command);
                command.Redo();
                if (OnRedo != null) OnRedo(this, EventArgs.Empty);
            }
        }
        public void Clear()
        {
            ClearList(_commands);
            ClearList(_undoCommands);
        }
        /// <summary>
        /// Each command is disposed before the list is emptied; Clear applies this to both stacks.
        /// </summary>
        void ClearList(List<Command> list)
        {
            foreach (Command command in list)
            {
                command.Dispose();
            }
            list.Clear();
        }
        #endregion
    }
}

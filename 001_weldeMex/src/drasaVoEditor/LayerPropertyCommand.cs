/*
 * An undoable command that flips one flag of a layer, either visibility or selectability. When the
 * layer comes back on, it restores the selection of its entities that were selected when the
 * command was made; when it goes off, it removes them from the selection.
 */
using System;
using System.Collections.Generic;

using weldeMex.drasaVo;

namespace weldeMex.drasaVoEditor
{
  public class LayerPropertyCommand : LayerCommand
  {
    public Boolean VisibleProperty { get; set; }		// Признак: true - видимость слоя, false - выбираемость слоя
    private Entity[] _selected;

    public LayerPropertyCommand(Layer layer, DraftEdit draftEdit, Boolean visible)
      : base(layer, draftEdit, Command.ID_LAYER_PROPERTY)
    {
      VisibleProperty = visible;
    }

    public override void Commit()
    {
      List<Entity> l = new List<Entity>();
      // Only the selected entities that belong to this layer are kept. If there are none,
      // _selected stays null and Select and Unselect do nothing.
      foreach (Entity e in DraftEdit.Selection)
          if (Layer.Contains(e))
            l.Add(e);

      if (l.Count > 0) _selected = l.ToArray();
      
      // The capture happens before base.Commit, so undo and redo work on the same fixed set.
      base.Commit();
    }

    protected override void OnCommit()
    {
      Do();
    }

    protected override void OnUndo()
    {
      Do();
    }

    protected override void OnRedo()
    {
      Do();
    }

    /// <summary>
    /// Each call flips the flag, so one method serves commit, undo and redo: a second call puts the
    /// layer back as it was.
    /// </summary>
    private void Do()
    {
      if (VisibleProperty)
      {
        Layer.Visible = !Layer.Visible;

        if (Layer.Visible) Select();
        else Unselect();
      }
      else
      {
        Layer.Selectable = !Layer.Selectable;

        if (Layer.Selectable) Select();
        else Unselect();
      }
    }

    private void Select()
    {
      if (_selected != null)
      {
        // BeginUpdate and EndUpdate wrap the batch of additions.
        DraftEdit.Selection.BeginUpdate();
        foreach (Entity e in _selected)
          DraftEdit.Selection.Add(e);
        DraftEdit.Selection.EndUpdate();
      }
    }

    private void Unselect()
    {
      if (_selected != null)
      {
        DraftEdit.Selection.BeginUpdate();
        // TryRemove is used because an entity may already be out of the selection.
        foreach (Entity e in _selected)
          DraftEdit.Selection.TryRemove(e);
        DraftEdit.Selection.EndUpdate();
      }
    }
  }
}

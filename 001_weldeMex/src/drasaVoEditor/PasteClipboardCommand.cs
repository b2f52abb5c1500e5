/*
 * Pastes entities from the clipboard with a preview that follows the cursor. On the first Next,
 * GetAddedEntities reads a serialized drawing plus a list of entity references from the clipboard.
 * It also collects block specifications the target drawing lacks and records the smallest X and Y
 * of the entity locations in _upperLeftPoint. DoDraw and OnCommit both shift the entities by the
 * cursor position minus that point. Commit adds the collected blocks to the drawing, adds the
 * entities to the current layer and selects them; undo removes the blocks and redo adds them back.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Windows.Forms;
using weldeMex.drasaVo;

namespace weldeMex.drasaVoEditor
{
  /// <summary>
  /// Команда, вставляющая объекты из буфера обмена
  /// </summary>
  public class PasteClipboardCommand : AddEntitiesCommand
  {
    /// <summary>
    /// Имя блока, из-за которого команда потерпела неудачу
    /// </summary>
    private String _wrongBlockName = null;
    /// <summary>
    /// Блоки, добавленные в чертеж этой командой
    /// </summary>
    private List<BlockSpecification> _addedBlocks = new List<BlockSpecification>();
    /// <summary>
    /// Самая левая верхняя точка габаритов объектов
    /// </summary>
    private PointF _upperLeftPoint = new PointF(Single.MaxValue, Single.MaxValue);

    /// <summary>
    /// Создает команду
    /// </summary>
    /// <param name="draftEdit">Редактор чертежей, в котором будет выполняться команда</param>
    public PasteClipboardCommand(DraftEdit draftEdit)
      : base(draftEdit, Command.ID_PASTE)
    {
    	// The constructor creates the insertion-point step itself and captures the layer that is
    	// current at this moment.
    	CreateInputs();
      this._layer = this.DraftEdit.CurrentLayer;

    }

    public override Command Clone()
    {
      return new PasteClipboardCommand(this.DraftEdit);
    }

    public override void Next()
    {
      // Because of the short-circuit, the clipboard is read only on the first Next, when no step
      // is active yet; a failed read shows an error and rolls the command back instead of
      // advancing.
      if ((this.Inputs.CurrentIndex == -1) && (!GetAddedEntities()))
      {
        String message;
        // The block name is set only when a block fails its insertion check; any other failure,
        // such as missing or malformed clipboard data, gets the generic message.
        if (this._wrongBlockName != null)
          message = String.Format("Блок {0} не может быть вставлен в данный чертеж", this._wrongBlockName);
        else message = "Неправильный формат данных в буфере обмена";

        MessageBox.Show(message, "", MessageBoxButtons.OK, MessageBoxIcon.Error);
        Rollback();
        return;
      }

      base.Next();
    }

    protected override void OnCommit()
    {
      PointF mouse = this.Editor.MouseInput.DraftCursorPoint;
      // If the upper-left point is (10, 20) and the cursor is at (100, 50), every entity moves by
      // (90, 30), so that point lands on the cursor.
      Single deltaX = mouse.X - this._upperLeftPoint.X;
      Single deltaY = mouse.Y - this._upperLeftPoint.Y;
      foreach (Entity entity in this.AddedEntities)
        entity.Move(deltaX, deltaY);

      // The collected block specifications go into the drawing before the entities are added to
      // the layer.
      Do();
      // вставку надо делать тут, иначе при горлячей клавише вставка будет добавлять уже третий экземпляр
      this.DraftEdit.CurrentLayer.AddRange(this.AddedEntities);
      this.DraftEdit.Selection.Select(this.AddedEntities);

      base.OnCommit();
    }

    protected override void OnUndo()
    {
      base.OnUndo();
      // Only specifications that this command added are removed; blocks already in the drawing
      // stay.
      if (this._addedBlocks != null)
        foreach (BlockSpecification bs in this._addedBlocks)
          this.DraftEdit.Draft.Blocks.Remove(bs);
    }

    protected override void OnRedo()
    {
      base.OnRedo();
      Do();
    }

    /// <summary>
    /// Обновляет отображение выполняемой команды в элементах интерфейса
    /// </summary>
    protected override void UpdateView()
    {
      base.UpdateView();

      // The block menu is rebuilt so that blocks added or removed by this command show up.
      if (this._addedBlocks != null)
        this.DraftEdit.Editor.CreateBlockMenuItems(this.DraftEdit.Draft);
    }

    protected override Boolean IsEnoughInfo()
    {
      // The command may finish at any time, because OnCommit places the entities at the cursor
      // rather than at the value of the input step.
      return true;
    }

    protected override void DoDraw(Graphics graphics, Matrix matrix)
    {
      PointF mouse = this.Editor.MouseInput.DraftCursorPoint;
      Single deltaX = mouse.X - this._upperLeftPoint.X;
      Single deltaY = mouse.Y - this._upperLeftPoint.Y;
      foreach (Entity entity in this.AddedEntities)
      {
        // A parameterized block is previewed through a disposable clone, which is parameterized
        // and moved. Other entities are moved by (dx, dy), drawn, and moved back by (-dx, -dy), so
        // the preview never leaves them displaced.
        ParameterizedBlock pb = entity as ParameterizedBlock;
        if (pb != null)
          using (ParameterizedBlock block = (ParameterizedBlock)pb.Clone())
          {
            block.Parameterize();
            block.Move(deltaX, deltaY);
            block.Render(graphics, matrix);
          }
        else
        {
          entity.Move(deltaX, deltaY);
          entity.Render(graphics, matrix);
          entity.Move(-deltaX, -deltaY);
        }
      }
    }

    /// <summary>
    /// Выполняет основные операции команды (или возвращает все, что выполняли при первом вызове OnCommit)
    /// </summary>
    private void Do()
    {
      if (this._addedBlocks != null)
        foreach (BlockSpecification bs in this._addedBlocks)
          this.DraftEdit.Draft.Blocks.Add(bs);
    }

    /// <summary>
    /// Добавляет в список ввода запросы новой команды
    /// </summary>
    protected override void CreateInputs()
    {
      base.CreateInputs();

      this.Inputs.Add(new InputStep("Укажите точку вставки:",
        new PropertyPoint(), ""));
    }

    /// <summary>
    /// Читает из буфера обмена вставляемые объекты
    /// </summary>
    private Boolean GetAddedEntities()
    {
      try
      {
        // If the clipboard holds no serializable data, the cast yields null and the stream
        // constructor throws. That exception, and any thrown while parsing, lands in the catch,
        // which clears Inputs and reports failure.
        Byte[] data = (Byte[])Clipboard.GetData(DataFormats.Serializable);
        using (MemoryStream ms = new MemoryStream(data))
          using (BinaryReader reader = new BinaryReader(ms))
            ParseClipboard(reader);

        // The base commit runs as soon as parsing succeeds, before an insertion point is chosen.
        base.OnCommit();
      }
      catch
      {
        this.Inputs = null;
        return false;
      }

      return true;
    }

    private void ParseClipboard(BinaryReader reader)
    {
      // The clipboard data is a whole drawing, followed by an Int32 count and that many pairs of
      // layer index and entity index that point into it.
      Draft draft = new Draft();
      draft.Read(reader);

      BlockSpecifications blocks = this.DraftEdit.Draft.Blocks;

      List<Entity> list = new List<Entity>();
      Int32 entityCount = reader.ReadInt32();
      // The loop runs exactly entityCount times; a count of 0 or less leaves an empty entity array
      // and the upper-left point at Single.MaxValue.
      while (entityCount-- > 0)
      {
        Int32 layerIndex = reader.ReadInt32();
        Int32 entityIndex = reader.ReadInt32();
        Entity entity = draft.Layers[layerIndex][entityIndex];

        Block block = entity as Block;
        if (block != null)
        {
          if (block.CanBeInserted(this.DraftEdit.Draft))
            RegisterBlock(block, blocks);

          else
          {
            // Throwing aborts the whole paste; GetAddedEntities catches it and the stored name
            // selects the error message.
            this._wrongBlockName = block.SpecificationID;
            throw new Exception();
          }
        }
        list.Add(entity);

        // X and Y are minimized separately: entities at (5, 30) and (20, 10) give (5, 10), a point
        // no entity need occupy.
        if (entity.Location.X < this._upperLeftPoint.X)
          this._upperLeftPoint.X = entity.Location.X;
        if (entity.Location.Y < this._upperLeftPoint.Y)
          this._upperLeftPoint.Y = entity.Location.Y;
			}
      this._addedEntities = list.ToArray();
    }

    /// <summary>
    /// Регистрирует блоки, отсутствующие в чертеже
    /// </summary>
    private void RegisterBlock(Block block, BlockSpecifications blocks)
    {
      // This skips a specification already collected, for example when several pasted blocks share
      // it or when it is nested in more than one block.
      if (this._addedBlocks.Contains(block.Specification))
        return;

      // Nested blocks inside a missing specification are registered first, so inner specifications
      // come before outer ones in _addedBlocks and are added to the drawing in that order.
      if (blocks.Find(block.SpecificationID) == null)
      {
        foreach (Entity entity in block.Specification)
        {
          Block blk = entity as Block;
          if (blk != null)
            RegisterBlock(blk, blocks);
        }
        this._addedBlocks.Add(block.Specification);
      }
    }
  }
}

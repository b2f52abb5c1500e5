/*
 * Turns the chosen entities into a named block definition, and inserts a block made from it at a
 * picked point. The inputs ask for an insertion point and a name. OnCommit shifts the entities so
 * that point becomes their origin and adds the new definition. When a definition with the same ID
 * already exists, it replaces it and swaps existing instances through BlocksInfo. It then puts the
 * block on the current layer and lets DeleteCommand take the original entities out of the drawing.
 * Undo and redo replay these steps backward or forward.
 */
using System.Drawing;
using weldeMex.drasaVo;

namespace weldeMex.drasaVoEditor;

public class CreateBlockCommand : DeleteCommand
{
	protected PointF _point;

	protected string _name;

	protected BlockSpecification _specification;

	protected BlockSpecification _oldSpecification;

	protected Block _block;

	private Layer _layer;

	private BlocksInfo _blocksInfo;

	public CreateBlockCommand(DraftEdit draftEdit)
		: base(draftEdit, 32)
	{
	}

	protected CreateBlockCommand(DraftEdit draftEdit, int id)
		: base(draftEdit, id)
	{
	}

	protected override void CreateInputs()
	{
		base.CreateInputs();
		Inputs.Add(new InputStep("Определить блок. Точка вставки:", new PropertyPoint(), ""));
		InputStep inputStep = new InputStep("Определить блок. Название:", new PropertyString(), "");
		Inputs.Add(inputStep);
		// A name that is blank or only whitespace is rejected. An existing name is accepted only
		// if the user answers Yes to overwriting.
		inputStep.CheckValue += delegate(object sender, CheckValueEventArgs e)
		{
			string text = (string)e.Value;
			if (text.Trim() == "")
			{
				e.OK = false;
			}
			else if (NameExists(sender as DraftEdit, text) && System.Windows.Forms.MessageBox.Show("Блок с таким именем уже существует. Переписать его?", "", System.Windows.Forms.MessageBoxButtons.YesNo) != System.Windows.Forms.DialogResult.Yes)
			{
				e.OK = false;
			}
		};
	}

	protected override void OnCommit()
	{
		_point = ((PropertyPoint)Inputs[0].Property).Value;
		_name = ((PropertyString)Inputs[1].Property).Value;
		DraftEdit.Selection.BeginUpdate();
		_specification = CreateBlockSpecification();
		_block = CreateBlock();
		_block.Location = _point;
		// The ID is the typed name, so a hit here means a same-named block is being replaced
		// rather than added.
		_oldSpecification = DraftEdit.Draft.Blocks.Find(_specification.ID);
		if (_oldSpecification != null)
		{
			_blocksInfo = new BlocksInfo(DraftEdit.Draft, _specification);
			_blocksInfo.SwapBlocks();
			DraftEdit.Draft.Blocks.Remove(_oldSpecification);
		}
		DraftEdit.Draft.Blocks.Add(_specification);
		_layer = DraftEdit.CurrentLayer;
		_layer.Add(_block);
		// LastCommand is saved and restored, so the value it holds before base.OnCommit is the one
		// kept.
		Command lastCommand = DraftEdit.LastCommand;
		base.OnCommit();
		DraftEdit.LastCommand = lastCommand;
		// DeleteCommand cleared the selection, so after the update the new block is the only
		// selected entity.
		DraftEdit.Selection.Add(_block);
		DraftEdit.Selection.EndUpdate();
		GetLayersThis();
	}

	/// <summary>
	/// Each entity is shifted by minus the insertion point. With point (10,5), an entity at (12,7)
	/// ends at (2,2) inside the definition.
	/// </summary>
	protected virtual BlockSpecification CreateBlockSpecification()
	{
		BlockSpecification blockSpecification = new BlockSpecification();
		blockSpecification.ID = _name;
		Entity[] entities = Entities;
		foreach (Entity entity in entities)
		{
			entity.Move(0f - _point.X, 0f - _point.Y);
			blockSpecification.Add(entity);
		}
		return blockSpecification;
	}

	protected virtual Block CreateBlock()
	{
		return _specification.CreateBlock(DraftEdit.Draft);
	}

	/// <summary>
	/// The base undo restores the deleted entities, and the block is removed by its index. The
	/// entities are then shifted back by the block's X and Y, which were set from _point.
	/// </summary>
	protected override void OnUndo()
	{
		base.OnUndo();
		_layer.RemoveAt(_block.Index);
		foreach (Entity item in _specification)
		{
			item.Move(_block.X, _block.Y);
		}
		DraftEdit.Draft.Blocks.Remove(_specification);
		if (_oldSpecification != null)
		{
			DraftEdit.Draft.Blocks.Add(_oldSpecification);
			_blocksInfo.SwapBlocks();
		}
	}

	/// <summary>
	/// Redo repeats the origin shift, because undo moved the entities back to their drawing
	/// positions.
	/// </summary>
	protected override void OnRedo()
	{
		Entity[] entities = Entities;
		foreach (Entity entity in entities)
		{
			entity.Move(0f - _point.X, 0f - _point.Y);
		}
		if (_oldSpecification != null)
		{
			DraftEdit.Draft.Blocks.Remove(_oldSpecification);
			_blocksInfo.SwapBlocks();
		}
		DraftEdit.Draft.Blocks.Add(_specification);
		_layer.Add(_block);
		base.OnRedo();
	}

	protected override void UpdateView()
	{
		base.UpdateView();
		DraftEdit.Editor.CreateBlockMenuItems(DraftEdit.Draft);
	}

	/// <summary>
	/// Layers stays null here; the real list is built by GetLayersThis once the commit has run.
	/// </summary>
	protected override void GetLayers()
	{
		Layers = null;
	}

	/// <summary>
	/// Merges the base layers, the current layer and, when a definition was replaced, the layers of
	/// the swapped blocks. No layer is added twice.
	/// </summary>
	private void GetLayersThis()
	{
		base.GetLayers();
		System.Collections.Generic.List<Layer> list = new System.Collections.Generic.List<Layer>(Layers);
		if (list.IndexOf(DraftEdit.CurrentLayer) == -1)
		{
			list.Add(DraftEdit.CurrentLayer);
		}
		if (_oldSpecification != null)
		{
			Layer[] layers = _blocksInfo.GetLayers();
			foreach (Layer item in layers)
			{
				if (list.IndexOf(item) == -1)
				{
					list.Add(item);
				}
			}
		}
		Layers = list.ToArray();
	}

	/// <summary>
	/// Exact string comparison against every definition's ID, so a name that differs only in letter
	/// case counts as new.
	/// </summary>
	protected bool NameExists(DraftEdit draftEdit, string blockName)
	{
		foreach (BlockSpecification block in draftEdit.Draft.Blocks)
		{
			if (block.ID == blockName)
			{
				return true;
			}
		}
		return false;
	}
}

/*
 * Replaces selected blocks with transformed copies of their contents, and separately swaps every
 * draft block of a specification for one built from a new version of it. ExplodeBlockCommand picks
 * the blocks out of the selection on commit. Its Do method clones each block's entities into the
 * block's layer right after it, then removes the blocks and keeps what undo needs. BlocksInfo
 * builds replacement blocks when it is constructed. Each SwapBlocks call trades them with the
 * blocks in place and repoints specification references, so alternating calls flip the draft
 * between the old and the new specification.
 */
using System;
using System.Collections.Generic;
using weldeMex;
using weldeMex.drasaVo;

namespace weldeMex.drasaVoEditor
{
	public class ExplodeBlockCommand : EditCommand
	{
		/// <summary>
		/// Clones created by the latest Do; commit selects them and undo deletes them from their
		/// layers.
		/// </summary>
		private Entity[] _addedEntities;
		private Block[] _explodedBlocks;
		/// <summary>
		/// Whatever Data.Remove returned for the exploded blocks; undo hands it back to
		/// Data.Restore.
		/// </summary>
		private Data[] _removedBlocks;

		public override bool IsChangingSelection
		{
			get { return true; }
		}

		public ExplodeBlockCommand(DraftEdit draftEdit)
			: base(draftEdit, Command.ID_EXPLODE)
		{
		}

		protected override void OnCommit()
		{
			// Non-block entities in the selection are ignored; if none are blocks, Do inserts
			// nothing and removes nothing.
			_explodedBlocks = GetBlocks(Entities);
			Do();
			DraftEdit.Selection.Select(_addedEntities);

			base.OnCommit();
		}

		protected override void OnUndo()
		{
			Data.Restore(_removedBlocks);
			// Removed from last to first, the reverse of the order in which Do inserted them.
			for (int i = _addedEntities.Length - 1; i >= 0; i--)
			{
				Entity entity = _addedEntities[i];
				entity.Layer.RemoveAt(entity.Index);
			}

			base.OnUndo();
		}

		protected override void OnRedo()
		{
			// Redo clones the entities again, so _addedEntities and _removedBlocks are replaced by
			// new objects on every redo.
			Do();
			base.OnRedo();
		}

		private void Do()
		{
			List<Entity> entities = new List<Entity>();
			foreach (Block block in _explodedBlocks)
			{
				ParameterizedBlock pblock = block as ParameterizedBlock;
				// A parameterized block is enumerated itself as its entity collection; any other
				// block uses its specification's entities.
				ICollection<Entity> collection;
				if (pblock == null)
					collection = block.Specification;
				else
					collection = pblock;

				int count = 0;
				foreach (Entity entity in collection)
				{
					Entity newEntity = entity.Clone();
					block.Transform(newEntity);
					entities.Add(newEntity);
					// Clones go right after the block, in collection order: a block at index 5
					// with three entities yields clones at 6, 7 and 8, each already moved into
					// place by block.Transform.
					block.Layer.Insert(block.Index + 1 + count++, newEntity);
				}
			}

			_addedEntities = entities.ToArray();
			// The blocks are removed only after every clone has been inserted next to them.
			_removedBlocks = Data.Remove(_explodedBlocks);

		}

		private Block[] GetBlocks(Entity[] entities)
		{
			List<Block> blocks = new List<Block>();
			foreach (Entity entity in entities)
			{
				if (entity is Block)
					blocks.Add((Block)entity);
			}

			return blocks.ToArray();
		}
	}

	internal class BlocksInfo
	{
		internal class BlockInfo
		{
			public Layer layer;
			public int index;
			public Block block;

			public BlockInfo(Block block, Layer layer, int index)
			{
				this.block = block;
				this.layer = layer;
				this.index = index;
			}
		}
		/// <summary>
		/// Stays null when no block in the draft uses the specification; SwapBlocks and GetLayers
		/// both test for that.
		/// </summary>
		internal List<BlockInfo> _list = null;
		private BlockSpecification _oldSpecification;
		private BlockSpecification _newSpecification;
		private Draft _draft;

		public BlocksInfo(Draft draft, BlockSpecification newSpecification)
		{
			_draft = draft;
			_newSpecification = newSpecification;
			// The specification the draft currently holds under the same ID; it becomes the target
			// of the second swap.
			_oldSpecification = draft.Blocks.Find(newSpecification.ID);

			int index;
			Block block;
			foreach (Layer layer in draft.Layers)
			{
				for (index = 0; index < layer.Count; index++)
				{
					block = layer[index] as Block;
					if (block != null && block.SpecificationID == newSpecification.ID)
					{
						if (_list == null) _list = new List<BlockInfo>();
						// Stores the replacement with the layer and index it must occupy;
						// SwapBlocks relies on those positions still holding the same block.
						_list.Add(new BlockInfo(CreateNewBlock(newSpecification, block), layer, index));
					}
				}
			}
		}

		public void SwapBlocks()
		{
			Block tmpBlock;

			if (_list != null)
			{
				foreach (BlockInfo info in _list)
				{
					// The block taken out of the layer is kept in info.block, so the next call
					// puts it back.
					tmpBlock = info.block;
					info.block = (Block)info.layer[info.index];
					info.layer.RemoveAt(info.index);
					info.layer.Insert(info.index, tmpBlock);
				}
			}

			// Specification contents and parameterized blocks, including nested ones, are pointed
			// at _newSpecification before the two fields are exchanged below.
			foreach (BlockSpecification spec in _draft.Blocks)
			{
				CheckInternalBlocks(spec);
			}

			ParameterizedBlock block;
			foreach (Layer layer in _draft.Layers)
			{
				foreach (Entity entity in layer)
				{
					block = entity as ParameterizedBlock;
					if (block != null)
					{
						CheckInternalBlocks(block);
					}
				}
			}

			// After this exchange, the next call restores the previous specification.
			BlockSpecification tmpSpec = _oldSpecification;
			_oldSpecification = _newSpecification;
			_newSpecification = tmpSpec;
		}

		public Layer[] GetLayers()
		{
			List<Layer> layers = new List<Layer>();
			if (_list != null)
			{
				foreach (BlockInfo info in _list)
				{
					// Each layer appears once, in order of first occurrence; the array is empty
					// when nothing matched.
					if (layers.IndexOf(info.layer) == -1)
						layers.Add(info.layer);
				}
			}

			return layers.ToArray();
		}

		private Block CreateNewBlock(BlockSpecification newSpecification, Block block)
		{
			Block newBlock = newSpecification.CreateBlock(block.Draft);
			// Keeps the old block's ID, placement and transform; the pens are cloned, so the two
			// blocks don't share them.
			newBlock.ID = block.ID;
			newBlock.Location = block.Location;
			newBlock.BlockScale = block.BlockScale;
			newBlock.Mirrored = block.Mirrored;
			newBlock.Angle = block.Angle;

			newBlock.Foreground = block.Foreground == null ? null : block.Foreground.Clone();
			newBlock.Background = block.Background == null ? null : block.Background.Clone();

			ParameterizedBlock pBlock = newBlock as ParameterizedBlock;
			if (pBlock != null)
			{
				ParameterizedBlock pBlock2 = block as ParameterizedBlock;
				if (pBlock2 != null)
				{
					ReplaceProperties(pBlock, pBlock2);
				}
			}

			return newBlock;
		}

		private void ReplaceProperties(ParameterizedBlock newBlock, ParameterizedBlock block)
		{
			// Each new property takes the value of the first old property with the same name;
			// properties without a match keep whatever value the new block already had.
			foreach (Property newProperty in newBlock.Properties)
			{
				foreach (Property property in block.Properties)
				{
					if (property.Name == newProperty.Name)
					{
						ParameterizedBlock.SetPropertyValue(newProperty, property);
						break;
					}
				}
			}
		}

		private void CheckInternalBlocks(ICollection<Entity> entities)
		{
			Block block;
			ParameterizedBlock pblock;
			foreach (Entity entity in entities)
			{
				block = entity as Block;
				if (block != null)
				{
					if (block.SpecificationID == _newSpecification.ID)
					{
						block.Specification = _newSpecification;

					}

					pblock = block as ParameterizedBlock;
					if (pblock != null)
					{
						// Recursion reaches parameterized blocks nested at any depth.
						CheckInternalBlocks(pblock);
					}
				}
			}
		}
	}
}

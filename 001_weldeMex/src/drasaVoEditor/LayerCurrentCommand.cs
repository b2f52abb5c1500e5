using System;
using weldeMex.drasaVo;

namespace weldeMex.drasaVoEditor
{
	/// <summary>
	/// установка текущего слоя
	/// </summary>
	public class LayerCurrentCommand : LayerCommand
	{
		int _oldCurrent;
		bool _visible;

		/// <summary>
		/// Создает команду
		/// </summary>
		/// <param name="draftEdit">Редактор чертежа, в котором будет выполняться команда</param>
		/// <param name="layer">Устанавливаемый слой</param>
		public LayerCurrentCommand(Layer layer, DraftEdit draftEdit)
			: base(layer, draftEdit, Command.ID_LAYER_CURRENT)
		{
			// Saves the layer that was current and this layer's visibility at construction time,
			// so undo can put both back.
			this._oldCurrent = draftEdit.CurrentLayerIndex;
			this._visible = layer.Visible;
		}

		protected override void OnCommit()
		{
			Do();
		}

		protected override void OnUndo()
		{
			this.DraftEdit.CurrentLayerIndex = this._oldCurrent;
			this.Layer.Visible = this._visible;
		}

		protected override void OnRedo()
		{
			Do();
		}

		private void Do()
		{
			// Making a layer current also makes it visible, so new shapes are never drawn on a
			// hidden layer.
			this.DraftEdit.CurrentLayerIndex = this.DraftEdit.Draft.Layers.IndexOf(this.Layer);
			this.Layer.Visible = true;
		}
	}
}

/*
 * Base for commands that act on one layer. It holds that layer and gives subclasses the layers
 * form tree.
 */
using weldeMex.drasaVo;
using weldeMex.KS;

#nullable disable
namespace weldeMex.drasaVoEditor;

public abstract class LayerCommand : Command
{
    public Layer Layer { get; set; }

    protected ksTree Tree => DraftEdit.Editor.LayersForm._tree;

    protected LayerCommand(Layer layer, DraftEdit draftEdit, int id)
        : base(draftEdit, id)
    {
        Layer = layer;
    }
}

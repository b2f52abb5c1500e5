/*
 * Extends the property tree so that a parameterized block's input properties are grouped under one
 * "ВХОД" node per input. The flat rows the base tree made for these properties are hidden, and
 * copies appear under each group.
 */
using weldeMex.drasaVo;
using weldeMex.drasaVoEditor;
using weldeMex.ksIndicator;
using weldeMex.KS;

namespace weldeMex.ksMnemoEdit
{
    public class MnemoPropertyTree : PropertyTree
    {
        private MnemoEditor _editor;

        public MnemoPropertyTree(MnemoEditor editor)
        {
            _instance = this;
            _editor = editor;
        }

        protected override void CreateParamBlockNodes(ParameterizedBlock block, ksNode root)
        {
            // Taking the count before the base call makes start the index of the first row the
            // base adds for this block.
            int start = root.Children.Count;
            base.CreateParamBlockNodes(block, root);
            int inputsCount = MnemoIndicator.GetInputsCount(block);
            if (inputsCount > 0)
            {
                for (int i = 0; i < inputsCount; i++)
                {
                    // Each insert shifts later children down by one, so the index in the
                    // hidden-row line below adds i + 1 to step past the i + 1 input nodes.
                    ksNode inputNode = root.Children.Insert(start + i);
                    inputNode.Text = "ВХОД " + (inputsCount == 1 ? "" : (i + 1).ToString());
                    inputNode.StyleIndex = 0;
                    inputNode.Visible = inputNode.RowSelect = true;
                    for (int j = 0; j < MnemoIndicator.INPUT_ITEMS_COUNT; j++)
                    {
                        // With 3 items per input and start 0, input 1 item 0 is property 3. Two
                        // input nodes now sit ahead of the base rows, so its row is at 0 + 3 + 0 +
                        // 1 + 1 = 5.
                        root.Children[start + i * MnemoIndicator.INPUT_ITEMS_COUNT + j + 1 + i].Visible = false;
                        CreateNode(inputNode, block.Properties[i * MnemoIndicator.INPUT_ITEMS_COUNT + j]);
                    }
                    inputNode.Expanded = true;
                }
            }
        }

        private void CreateNode(ksNode parent, Property property)
        {
            ksNode node = parent.Tree.Add(parent, 0, property.Name, 0);
            node.StyleIndex = 0;
            // Data holds the block's Property object itself, so editing through this node changes
            // the block's property.
            node.Data = property;
        }
    }
}

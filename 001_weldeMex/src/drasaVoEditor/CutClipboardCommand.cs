/*
 * Cutting copies the draft edit through the shared CopyPaste instance, then lets the inherited
 * delete remove it.
 */
using System.Windows.Forms;
using weldeMex.drasaVo;

namespace weldeMex.drasaVoEditor
{
	public class CutClipboardCommand : DeleteCommand
	{
		public CutClipboardCommand(DraftEdit draftEdit)
			: base(draftEdit, 36)
		{}

		protected override void OnCommit()
		{
			CopyPaste.Instance.Copy(DraftEdit);
			base.OnCommit();
		}
	}
}

using System.IO;
using System.Windows.Forms;
using weldeMex.drasaVo;

namespace weldeMex.drasaVoEditor
{
    /// <summary>
    /// Копирование выбранных объектов в буфер обмена. The clipboard holds (DataFormats.Serializable)
    /// the whole drawing as Draft.Write, then the count of copied entities and a layer index and
    /// entity index for each: the layout PasteClipboardCommand.ParseClipboard reads back.
    /// </summary>
    public class CopyPaste
    {
        private static CopyPaste _instance;

        public static CopyPaste Instance
        {
            get { return _instance ?? (_instance = new CopyPaste()); }
        }

        private CopyPaste()
        {
        }

        public void Copy(DraftEdit draftEdit)
        {
            Draft draft = draftEdit.Draft;
            Entity[] entities = draftEdit.Selection.ToArray();
            using (var stream = new MemoryStream())
            {
                using (var writer = new BinaryWriter(stream))
                {
                    draft.Write(writer);
                    writer.Write(entities.Length);
                    foreach (Entity entity in entities)
                    {
                        writer.Write(draft.Layers.IndexOf(entity.Layer));
                        writer.Write(entity.Index);
                    }
                }
                Clipboard.SetData(DataFormats.Serializable, stream.ToArray());
            }
        }
    }
}

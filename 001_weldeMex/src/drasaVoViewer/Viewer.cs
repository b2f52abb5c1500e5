/*
 * Adapts the multi-document viewer to drasaVo drawings: documents are created as ksView and opened
 * from command-line file names or from a Draft already in memory. Both constructors run Init
 * first, so the number format, the dialogs and the menu layout are in place before ParseArgs opens
 * any file.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Globalization;

namespace weldeMex.drasaVoViewer
{

    /// <summary>
    /// Viewer for drasaVo drawings. Its documents are ksView, and the File menu gets single-page and
    /// multi-page print entries.
    /// </summary>
    public class Viewer : MultiDocViewer
    {
        public Viewer()
        {
            Init();
        }

        /// <summary>
        /// Конструктор принимает аргументы, переданные приложению при запуске.
        /// Загружает документы, указанные в списке аргументов.
        /// </summary>
        /// <param name="args">Аргументы, переданные приложению при запуске.</param>
        public Viewer(string[] args)
        {
            Init();
            if (args != null)
                ParseArgs(args);
        }

        /// <summary>
        /// Shows a Draft that is already loaded instead of reading a file. The Draft assignment
        /// sits inside the try block, so any failure there, including the cast when CreateDocument
        /// returns something other than ksView, is reported and the document is disposed.
        /// </summary>
        public void Open(weldeMex.drasaVo.Draft draft)
        {
            Document doc;
            doc = CreateDocument();
            try
            {
                ((ksView)doc).Draft = draft;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                doc.Dispose();
                return;
            }

            doc.Name = Path.GetFileNameWithoutExtension(draft.FileName);
            InitNewDocument(doc);
        }

        protected override Document CreateDocument()
        {
            return new ksView(this);
        }

        protected virtual void Init()
        {
            this.Text = "drasaVoViewer";
            InitNumberFormat();
            InitDialogs();
            ConfigureMenu();

            // This handler is subscribed after the designer's viewItem_Click, so it runs after the
            // switch to tab view and tiles the MDI frames horizontally.
            tabItem.Click += new EventHandler((sender, e) => { this.LayoutMdi(MdiLayout.TileHorizontal); });
        }

        protected virtual void ParseArgs(string[] args)
        {
            // Opens each argument that names an existing file. Exceptions are swallowed, so one
            // bad argument does not stop the others from opening.
            if (args != null)
                foreach (string fileName in args)
                {
                    fileName.ToUpper();
                    try
                    {
                        if (File.Exists(fileName))
                            Open(fileName);
                    }
                    catch
                    {
                    }
                }
        }

        #region Privite members

        /// <summary>
        /// Fills the shared drasaVo.Property settings with '.' as the decimal separator, no group
        /// separator, and the Float style for parsing.
        /// </summary>
        private void InitNumberFormat()
        {
            // Формат для записи чисел соответствует англоязычному
            drasaVo.Property.NumberFormat = new NumberFormatInfo();
            drasaVo.Property.NumberFormat.NumberDecimalSeparator = ".";
            drasaVo.Property.NumberFormat.NumberGroupSeparator = "";

            // Разрешенные для чтения из текстового файла форматы чисел
            drasaVo.Property.NumberStyles = NumberStyles.Float;
        }

        /// <summary>
        /// The open dialog accepts only *.ocv drawings, and the save dialog offers seven image
        /// formats.
        /// </summary>
        private void InitDialogs()
        {
            // Настройка диалогов открытия и сохранения
            openDialog.Filter = "Рисунки drasaVo|*.ocv";
            openDialog.FilterIndex = 0;
            saveDialog.Filter =
                "BMP|*.bmp|GIF|*.gif|JPEG|*.jpeg|PNG|*.png|TIFF|*.tiff|EMF|*.emf|WMF|*.wmf";
            saveDialog.FilterIndex = 0;
        }

        /// <summary>
        /// Replaces the flat print entries of the File menu with a Печать submenu inserted at
        /// position 5, where the base preview item sat. Adding the existing print and preview items
        /// to the submenu moves them out of the File menu. The submenu holds single-page print and
        /// preview first, then multi-page print and preview.
        /// </summary>
        private void ConfigureMenu()
        {
            ToolStripMenuItem printMenuItem = new ToolStripMenuItem("Печать");
            printMenuItem.Enabled = false;
            this.fileMenuItem.DropDownItems.Insert(5, printMenuItem);

            this.printMenuItem.Text = "Одностраничная";
            this.printMenuItem.Enabled = true;
            printMenuItem.DropDownItems.Add(this.printMenuItem);
            printMenuItem.DropDownItems.Add(this.previewMenuItem);
            printMenuItem.DropDownItems.Add("-");

            ToolStripMenuItem multiPrintMenuItem = new ToolStripMenuItem("Многостраничная");
            printMenuItem.DropDownItems.Add(multiPrintMenuItem);
            ToolStripMenuItem multiPreviewMenuItem = new ToolStripMenuItem("Предварительный просмотр");
            printMenuItem.DropDownItems.Add(multiPreviewMenuItem);

            // The base printMenuItem field now refers to the submenu parent, so
            // SetDocumentMenuItemsState turns the whole submenu on and off. The parent starts
            // disabled like the other document commands, while the single-page item inside it
            // stays enabled.
            this.printMenuItem = printMenuItem;

            // The multi-page commands act only when ActiveDocument is a ksView; with no active
            // document they do nothing.
            multiPreviewMenuItem.Click += new EventHandler((sender, e) =>
                                                               {
                                                                   ksView view = ActiveDocument as ksView;
                                                                   if (view != null)
                                                                       view.PreviewMultiPage();
                                                               });

            multiPrintMenuItem.Click += new EventHandler((sender, e) =>
                                                             {
                                                                 ksView view = ActiveDocument as ksView;
                                                                 if (view != null)
                                                                     view.PrintMultiPage();
                                                             });
        }

        #endregion
    }
}

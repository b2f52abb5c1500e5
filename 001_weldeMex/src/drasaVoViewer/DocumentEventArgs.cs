// weldeMex.ViewsEditors.cs.drasaVoViewer.DocumentEventArgs
using System;
using System.Windows.Forms;

namespace weldeMex.drasaVoViewer {
    /// <summary>
    /// Класс аргумента события
    /// </summary>
    public class DocumentEventArgs : EventArgs {
        // Поля

        /// <summary>
        /// Документ
        /// </summary>
        public Document Document;

        // Методы

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="document">Документ</param>
        public DocumentEventArgs(Document document) {
            // The document is stored as given, without any check.
            Document = document;
        }
    }

    public delegate void DocumentEvent(object sender, DocumentEventArgs e);

}

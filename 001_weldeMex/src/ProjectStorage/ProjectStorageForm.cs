/*
 * Hosts a ProjectStorageServer built from the reader and titles the form with the server's
 * configured name. A close by the user only hides the form, so it can be shown again. Any other
 * close reason, or Free, disposes the server and drops the reference to it.
 */
using System.Windows.Forms;
using System.IO;

namespace weldeMex.ProjectStorage
{
    /// <summary>
    /// Форма для параметров архива проектов
    /// </summary>
    public class ProjectStorageForm : Form, IFree
    {
        ProjectStorageServer _server;
        
        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="reader">Бинарный читатель</param>
        public ProjectStorageForm(BinaryReader reader)
        {
            _server = new ProjectStorageServer(reader);
            Text = _server._config.name;
            FormClosing += (sender, e) =>
            {
                if (e.CloseReason == CloseReason.UserClosing)
                {
                    e.Cancel = true;
                    Hide();
                }
                else
                {
                    clearServer();
                }
            };
        }

        /// <summary>
        /// Ликвидация формы
        /// </summary>
        public void Free()
        {
            // The name is read before clearServer sets _server to null, so both log lines can
            // still use it.
            string name = _server._config.name;
            weldeMexForm.Instance.addLogLine(string.Format("{0}: Ликвидация формы...", name));
            this.clearServer();
            this.Close();
            weldeMexForm.Instance.addLogLine(string.Format("{0}: Ликвидация формы OK.", name));
        }

        // Ликвидация сервера
        void clearServer()
        {
            // The null check lets clearServer run more than once without disposing twice.
            if (_server != null)
            {
                _server.Dispose();
                _server = null;
            }
        }
    }
}

/*
 * Hosts a MnemoStorageServer in a window, titled with the server's configured name, that the user
 * can only hide. Other close reasons and Free release the server.
 */
using System;
using System.Windows.Forms;
using System.Threading;
using System.IO;

namespace weldeMex.MnemoStorage
{
	public class MnemoStorageServerForm : Form, IFree
	{
		#region Variables

		/// <summary>Сервер</summary>
		private MnemoStorageServer _server;

		#endregion

		/// <summary>Конструктор</summary>
		/// <param name="reader"></param>
		public MnemoStorageServerForm(BinaryReader reader)
		{
			_server = new MnemoStorageServer(reader);
			Text = _server._config.name;
			// A user close is turned into Hide, so the server keeps running; any other close
			// reason disposes it.
			FormClosing += delegate(object sender, FormClosingEventArgs e)
			{
				if (e.CloseReason == CloseReason.UserClosing)
				{
					e.Cancel = true;
					Hide();
				}
				else
					clearServer();
			};
			Thread.Sleep(20);
		}

		/// <summary>Ликвидация</summary>
		public void Free()
		{
			string name = _server._config.name;
			weldeMexForm.Instance.addLogLine(String.Format("{0}: Ликвидация формы...", name));
			// The server is released before Close, whatever the closing handler then does;
			// clearServer's null check makes repeated calls harmless.
			clearServer();
			Close();
			weldeMexForm.Instance.addLogLine(String.Format("{0}: Ликвидация формы OK.", name));
		}

		private void clearServer()
		{
			if (_server != null)
			{
				_server.Dispose();
				_server = null;
			}
		}
	}
}

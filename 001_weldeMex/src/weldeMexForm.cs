using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using weldeMex.ProjectStorage;

namespace weldeMex
{
    /// <summary>
    /// Главная форма: значок в трее с меню модулей, журнал работы ("О программе").
    /// Окно скрыто, пока его не откроют из меню трея; закрытие пользователем только прячет его.
    /// </summary>
    public class weldeMexForm : Form
    {
        /// <summary>Конфигурационный файл компьютера, лежит рядом с программой.</summary>
        public const string CONFIG_FILE = "weldeMex.cfg";
        /// <summary>Файл журнала; null - журнал пишется только в окно (Program.setLog).</summary>
        public static string LOG_FILE = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "weldeMex.log");

        private static weldeMexForm _instance;
        public static weldeMexForm Instance
        {
            get
            {
                if (_instance == null) _instance = new weldeMexForm();
                return _instance;
            }
        }

        internal ContextMenuStrip trayMenu;
        internal ToolStripStatusLabel configCheckLabel;
        private NotifyIcon _notifyIcon;
        private TextBox _logBox;
        private MenuManager _menuManager;
        private List<string> _log = new List<string>();
        private int _shownLines;
        private bool _allowShow;
        private bool _shownOnce;

        private weldeMexForm()
        {
            trayMenu = new ContextMenuStrip();
            _logBox = new TextBox();
            _logBox.Multiline = true;
            _logBox.ReadOnly = true;
            _logBox.ScrollBars = ScrollBars.Both;
            _logBox.WordWrap = false;
            _logBox.Dock = DockStyle.Fill;
            Label label = new Label();
            label.Dock = DockStyle.Top;
            label.Height = 24;
            label.TextAlign = ContentAlignment.MiddleLeft;
            label.Text = "weldeMex, версия " + GetType().Assembly.GetName().Version + ". Журнал работы:";
            configCheckLabel = new ToolStripStatusLabel();
            StatusStrip status = new StatusStrip();
            status.Items.Add(new ToolStripStatusLabel("Конфигурирование:"));
            status.Items.Add(configCheckLabel);
            Controls.Add(_logBox);
            Controls.Add(label);
            Controls.Add(status);
            Text = "О программе";
            ClientSize = new Size(640, 400);
            ShowInTaskbar = false;
        }

        /// <summary>
        /// Значок в трее, менеджер меню, чтение конфигурационного файла, проверка версий, сервер
        /// управления и хранилища проекта. Вызывается до Application.Run.
        /// </summary>
        public void configureBegin()
        {
            addLogLine("Запуск программы.");
            _notifyIcon = new NotifyIcon();
            _notifyIcon.Icon = Icon.FromHandle(Properties.Resources.computer.GetHicon());
            _notifyIcon.Text = "weldeMex";
            _notifyIcon.ContextMenuStrip = trayMenu;
            _notifyIcon.Visible = true;
            _menuManager = new MenuManager(this);
            // Invoke из таймеров VersionChecker требует окна, даже скрытого
            CreateHandle();

            string path = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), CONFIG_FILE);
            VersionChecker.Instance.ConfigFile = path;
            if (File.Exists(path))
                Configurator.Instance.readConfig(path);
            VersionChecker.Instance.CheckMode = Configurator.Instance.CheckMode;
            Server.Instance.Settings = Configurator.Instance.Settings;
            Configurator.Instance.configureStorages();
        }

        /// <summary>
        /// Запуск модулей и меню трея (Configurator.PostConfigure). Также после перечитывания
        /// конфигурации (VersionChecker.Reconfigure), поэтому режим проверки и параметры сервера
        /// применяются заново.
        /// </summary>
        public void configureRest()
        {
            VersionChecker.Instance.CheckMode = Configurator.Instance.CheckMode;
            Server.Instance.Settings = Configurator.Instance.Settings;
            Configurator.Instance.configure();
            configCheckLabel.Text = DateTime.Now.ToString();
            addLogLine("Конфигурирование завершено.");
        }

        /// <summary>Строка журнала; вызывается из любого потока, в том числе до создания окна.</summary>
        public void addLogLine(string s)
        {
            string line = DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss.fff") + "  " + s;
            lock (_log)
            {
                _log.Add(line);
                if (LOG_FILE != null)
                    try { File.AppendAllText(LOG_FILE, line + Environment.NewLine); }
                    catch { }
            }
            if (IsHandleCreated)
                try { BeginInvoke((MethodInvoker)showLog); }
                catch { }
        }

        private void showLog()
        {
            lock (_log)
            {
                if (_shownLines < _log.Count)
                    _logBox.AppendText(string.Join(Environment.NewLine, _log.GetRange(_shownLines, _log.Count - _shownLines).ToArray()) + Environment.NewLine);
                _shownLines = _log.Count;
            }
        }

        /// <summary>Окно "О программе" с журналом.</summary>
        public void ShowWindow()
        {
            _allowShow = true;
            showLog();
            Show();
            if (WindowState == FormWindowState.Minimized)
                WindowState = FormWindowState.Normal;
            Activate();
        }

        /// <summary>Остановка модулей, сервера и проверок версий, завершение процесса.</summary>
        public void Free()
        {
            addLogLine("Завершение работы.");
            try
            {
                Configurator.Instance.Dispose();
                Server.Instance.Dispose();
                VersionChecker.Instance.Dispose();
                Storages.Instance.Clear();
            }
            catch (Exception ex) { addLogLine("Ошибка: " + ex.Message); }
            if (_notifyIcon != null)
            {
                _notifyIcon.Visible = false;
                _notifyIcon.Dispose();
            }
            addLogLine("Работа завершена.");
            Environment.Exit(0);
        }

        protected override void SetVisibleCore(bool value)
        {
            // Application.Run показывает главную форму; окно появляется только по ShowWindow.
            // Mono запускает таймеры форм лишь после того, как главная форма была показана:
            // первый показ проходит и сразу сменяется скрытием.
            if (value && !_allowShow && !_shownOnce)
            {
                _shownOnce = true;
                base.SetVisibleCore(true);
            }
            base.SetVisibleCore(_allowShow && value);
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            if (e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                Hide();
            }
            base.OnFormClosing(e);
        }
    }
}

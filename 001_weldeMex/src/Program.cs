/*
 * Starts the WinForms application and runs the singleton main form. Command-line arguments decide
 * whether file logging stays on. The form is then configured in two stages, and the second stage
 * is skipped when a start-up version check returns 1. Exceptions are written to the form's log,
 * with RestartException reported as a restart signal, before the form is freed.
 */
using System;
using System.Windows.Forms;
using System.Net.Sockets;
using weldeMex.ProjectControl;
using weldeMex.KS;

namespace weldeMex
{
  static class Program
  {
    /// <summary>
    /// Главная точка входа для приложения.
    /// </summary>
    [STAThread]
    static void Main(string[] args)
    {
      Application.EnableVisualStyles();
      Application.SetCompatibleTextRenderingDefault(false);
      setLog(args);

      weldeMexForm kForm = null;
      try
      {
        kForm = weldeMexForm.Instance;
        kForm.configureBegin();
        bool startForm = true;
        if (Configurator.Instance.CheckMode.start)
          startForm = !(VersionChecker.Instance.checkOnStart() == 1);  //false, если выполняется рестарт
        if (startForm)
          kForm.configureRest();
        Application.Run(kForm);
      }
      catch (Exception ex)
      {
        // If getting weldeMexForm.Instance itself throws, kForm is still null and the exception is
        // dropped without logging.
        if (kForm != null)
        {
          if (ex is RestartException)
            kForm.addLogLine("Получен сигнал перезагрузки.");
          else
            kForm.addLogLine("Ошибка: " + ex.Message);
          kForm.Free();
        }
      }
    }

    /// <summary>
    /// Logging stays enabled only when some argument equals LOG or -LOG, ignoring case; otherwise
    /// LOG_FILE is cleared.
    /// </summary>
    static void setLog(string[] args)
    {
      if (args != null)
        foreach (string s in args)
          if (s.ToUpper() == "LOG" || s.ToUpper() == "-LOG")
            return;
      weldeMexForm.LOG_FILE = null;
    }
  }
}

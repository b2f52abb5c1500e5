/*
 * Keeps the local configuration file and the companion files it lists in step with the versions
 * held by the storage layer. A check compares the stored config timestamp with the local file's
 * write time. When they differ, it downloads the config, writes it stamped with the stored time,
 * rereads it, and then updates each listed file in the same way. If the running executable was
 * among the files replaced, Starter.exe is launched and the program exits through RestartException
 * or by freeing the form; otherwise storages and the form are reconfigured. Checks run at start,
 * on demand, or from a periodic timer set through CheckMode, and timer-driven follow-ups reach the
 * form through Control.Invoke.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using System.IO;
using weldeMex;
using weldeMex.ProjectControl;
using weldeMex.ProjectStorage;
using Timer = System.Threading.Timer;

namespace weldeMex
{
    class VersionChecker : IDisposable
    {
        /// <summary>
        /// Periodic check timer, rebuilt whenever CheckMode is set and left null while periodic
        /// checking is off.
        /// </summary>
        private Timer _checkTimer = null;
        /// <summary>
        /// One-shot 500 ms timer set by rereadConfig to run a restart or reconfiguration; its
        /// callback disposes and clears it.
        /// </summary>
        private Timer _timer;
        private String _dir;
        private String _configFile;
        /// <summary>
        /// Write time of the config file recorded when ConfigFile is set or the config is reread;
        /// DateTime.MinValue when the file did not exist.
        /// </summary>
        private DateTime _lastWriteTime;
        private static VersionChecker _instance;
        private ConfigurationCheckMode _mode;
        /// <summary>
        /// Parameterless delegates so Reconfigure, Restart2 and setCheckTime can be passed to
        /// Control.Invoke and run on the form's thread.
        /// </summary>
        private delegate void MyDelegate();
        private MyDelegate _reconfigure;
        private MyDelegate _restart;
        private MyDelegate _setCheckTime;
        /// <summary>
        /// Held by rereadConfig so a timer check and an on-demand check cannot reread the config
        /// and schedule follow-ups at the same time.
        /// </summary>
        internal Object _lockObj = new Object();

        /// <summary>
        /// Created on first access; the constructor is private, so this is the only way to obtain
        /// an instance.
        /// </summary>
        public static VersionChecker Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new VersionChecker();
                }
                return _instance;
            }
        }

        private VersionChecker()
        {
            // The executable's folder is the base for every companion file path, the isInsideDir
            // boundary and the Starter.exe location.
            _dir = Path.GetDirectoryName(Application.ExecutablePath);

            _reconfigure = new MyDelegate(Reconfigure);
            _restart = new MyDelegate(Restart2);
            _setCheckTime = new MyDelegate(setCheckTime);
        }

        public void Dispose()
        {
            if (_checkTimer != null)
            {
                _checkTimer.Dispose();
            }
        }

        public ConfigurationCheckMode CheckMode
        {
            get { return _mode; }
            // Stores a clone, drops any running timer, then starts a new one only for periodic
            // mode; the first tick and every later one come after period minutes, e.g. period 5
            // gives 300000 ms.
            set
            {
                _mode = value.Clone();
                if (_checkTimer != null)
                {
                    _checkTimer.Dispose();
                    _checkTimer = null;
                }
                if (value.periodical)
                {
                    int period = _mode.period * 60000;
                    _checkTimer = new Timer(onTimerTick, null, period, period);
                }
            }
        }

        public String ConfigFile
        {
            get
            {
                return _configFile;
            }
            // Captures the current write time of the new file, or MinValue if it does not exist
            // yet.
            set
            {
                _configFile = value;
                if (File.Exists(value))
                {
                    _lastWriteTime = File.GetLastWriteTime(_configFile);
                }
                else
                {
                    _lastWriteTime = DateTime.MinValue;
                }
            }
        }

        /// <summary>
        /// Runs the check synchronously on the caller's thread and returns 0 when the config is
        /// unchanged or missing, 1 after reconfiguring. When a restart is needed, Restart throws
        /// RestartException, which propagates out of this method to the caller.
        /// </summary>
        public int checkOnStart()
        {
            addLog("Стартовая проверка версии конфигурации...");
            if (checkConfigFile())
            {
                Configurator.Instance.readConfig(_configFile);
                if (checkAdditionalSoft() == 2)
                {
                    addLog("Перезапуск...");
                    Thread.Sleep(100);
                    Restart();
                    return 2;
                }
                else
                {
                    addLog("Переконфигурация...");
                    Reconfigure();
                    return 1;
                }
            }
            else
            {
                if (File.Exists(_configFile))
                {
                    addLog("Конфигурация не изменялась.");
                }
                else
                {
                    addLog("Конфигурационный файл отсутствует.");
                }
                return 0;
            }
        }

        /// <summary>
        /// Runs the same check as a timer tick, but on the caller's thread; any follow-up is still
        /// deferred through the one-shot timer.
        /// </summary>
        public void checkOnDemand()
        {
            OnTimerCheck();
        }

        /// <summary>
        /// Rereads the config and updates companion files, then schedules a restart or
        /// reconfiguration 500 ms later instead of running it here, so the work reaches the form
        /// through Invoke from the timer callback.
        /// </summary>
        internal void rereadConfig()
        {
            lock (_lockObj)
            {
                Configurator.Instance.readConfig(_configFile);
                _lastWriteTime = File.GetLastWriteTime(_configFile);
                if (checkAdditionalSoft() == 2)
                {
                    addLog("Нужен перезапуск.");
                    _timer = new Timer(onRestart, null, 500, Timeout.Infinite); 
                }
                else
                {
                    addLog("Нужна переконфигурация.");
                    _timer = new Timer(onReconfiguration, null, 500, Timeout.Infinite);
                }
            }
        }

        /// <summary>
        /// Starts a separate thread for every tick, so the timer callback returns at once while the
        /// check downloads and writes files.
        /// </summary>
        private void onTimerTick(Object state)
        {
            Thread thr = new Thread(OnTimerCheck);
            thr.Start();
        }

        private void OnTimerCheck()
        {
            addLog("Проверка версии конфигурационного файла.");
            if (checkConfigFile())
            {
                rereadConfig();
            }
            else
            {
                if (File.Exists(_configFile))
                {
                    addLog("Конфигурационный файл не изменялся.");
                }
                else
                {
                    addLog("Конфигурационный файл отсутствует.");
                }
            }
        }

        /// <summary>
        /// Clears the one-shot timer, then runs Reconfigure on the form's thread.
        /// </summary>
        private void onReconfiguration(Object state)
        {
            _timer.Dispose();
            _timer = null;
            weldeMexForm.Instance.Invoke(_reconfigure);
        }

        private void onRestart(Object state)
        {
            _timer.Dispose();
            _timer = null;
            weldeMexForm.Instance.Invoke(_restart);
        }

        /// <summary>
        /// Same check-and-reread as OnTimerCheck, without its log lines.
        /// </summary>
        private void checkConfig()
        {
            if (checkConfigFile())
            {
                rereadConfig();
            }
        }

        private void Reconfigure()
        {
            Configurator.Instance.configureStorages();
            weldeMexForm.Instance.configureRest();
        }

        /// <summary>
        /// Used from the start-up path: launches Starter.exe, then unwinds by throwing
        /// RestartException.
        /// </summary>
        private void Restart()
        {
            runStarter();
            throw new RestartException();
        }

        /// <summary>
        /// Used from the timer path: launches Starter.exe, then frees the form instead of throwing.
        /// </summary>
        private void Restart2()
        {
            runStarter();
            weldeMexForm.Instance.Free();
        }

        private void runStarter()
        {
            // A launch failure is only logged, so the restart still goes on to throw or free the
            // form.
            try
            {
                System.Diagnostics.Process.Start(Path.Combine(_dir, "Starter.exe"));
                addLog("Запущен Starter.exe");
            }
            catch (Exception ex)
            {
                addLog("Ошибка при запуске Starter.exe: " + ex.Message);
            }
        }

        /// <summary>
        /// Returns true once a differing stored timestamp was seen and the write step did not
        /// throw. Any exception from storage or file I/O is swallowed and reported as false, the
        /// same result as an unchanged config.
        /// </summary>
        private bool checkConfigFile()
        {
            try
            {
                DateTime cfgTime = getConfigTime();
                if (differs(_configFile, cfgTime))
                {
                    byte[] bytes = Storages.Instance.getHostConfig(Configurator.Instance.HostID);
                    addLog("Замена конфигурационного файла.");
                    replaceFile(_configFile, bytes, cfgTime);
                    return true;
                }
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// Returns 0 when nothing was replaced, 1 when some file was replaced and 2 when the
        /// running executable was; 2 is never lowered. For example, changed files [lib.dll,
        /// app.exe] give 1 and then 2, and the reverse order gives 2, which stays 2. A file that
        /// cannot be overwritten, such as the running executable, is written as name.NEW instead
        /// and still counts.
        /// </summary>
        private int checkAdditionalSoft()
        {
            int result = 0;
            foreach (FileData fd in Configurator.Instance.Settings.files)
            {
                addLog("Проверка файла: " + fd.dir);
                DateTime fTime = getFileTime(fd);
                String fName = getFileName(fd);
                if (!isInsideDir(fName))
                {
                    addLog("Файл вне папки программы пропущен: " + fName);
                    continue;
                }
                if (differs(fName, fTime))
                {
                    byte[] bytes = Storages.Instance.getFile(fd.id);
                    if (bytes != null)
                    {
                        bytes = Zip.unzip(bytes);
                        try
                        {
                            addLog("Замена файла " + fName + ": ");
                            replaceFile(fName, bytes, fTime);
                        }
                        catch
                        {
                            addLog("Запись файла " + fName + ".NEW: ");
                            replaceFile(fName + ".NEW", bytes, fTime);
                        }

                        if (fName.ToUpper() == Application.ExecutablePath.ToUpper())
                        {
                            result = 2;
                        }
                        else if (result != 2)
                        {
                            result = 1;
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// A MinValue stored time means there is no stored version, so nothing differs. Times are
        /// compared to the second, ignoring fractions: stored 10:15:30.7 and local 10:15:30.2
        /// match. A missing local file always differs.
        /// </summary>
        private bool differs(String file, DateTime time)
        {
            if (time == DateTime.MinValue)
            {
                return false;
            }
            if (File.Exists(file))
            {
                DateTime fTime = File.GetLastWriteTime(file);
                if (time.Date == fTime.Date && time.Hour == fTime.Hour && time.Minute == fTime.Minute && time.Second == fTime.Second)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Null or empty content leaves the file untouched. Stamping it with the stored time makes
        /// the next differs call report it as equal.
        /// </summary>
        private void replaceFile(String file, byte[] bytes, DateTime time)
        {
            if (bytes != null && bytes.Length > 0)
            {
                File.WriteAllBytes(file, bytes);
                File.SetLastWriteTime(file, time);
            }
        }

        private DateTime getConfigTime()
        {
            return Storages.Instance.getHostConfigTime(Configurator.Instance.HostID);
        }

        private DateTime getFileTime(FileData file)
        {
            return Storages.Instance.getFileTime(file.id);
        }

        /// <summary>
        /// Only the file-name part of path is kept and placed under the program folder plus the
        /// optional subfolder, e.g. dir "plugins" with path "C:\x\a.dll" gives &lt;exe
        /// folder&gt;\plugins\a.dll.
        /// </summary>
        private String getFileName(FileData file)
        {
            String dir = _dir;
            if (file.dir != "")
            {
                dir = Path.Combine(dir, file.dir);
            }
            return Path.Combine(dir, Path.GetFileName(file.path));
        }

        /// <summary>
        /// Both paths are normalised and a trailing separator is added, so "..\other" resolves
        /// outside and a sibling folder such as "C:\app2" does not pass as inside "C:\app". The
        /// comparison ignores case.
        /// </summary>
        private bool isInsideDir(String file)
        {
            String baseDir = Path.GetFullPath(_dir).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            String full = Path.GetFullPath(file);
            return full.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase);
        }

        private void setCheckTime()
        {
            // Shows the current local time on the form's label.
            weldeMexForm.Instance.configCheckLabel.Text = DateTime.Now.ToString();
        }

        private void addLog(String s)
        {
            weldeMexForm.Instance.addLogLine(s);
        }
    }

    /// <summary>
    /// Thrown by Restart after Starter.exe has been launched, so the start-up caller can stop.
    /// </summary>
    public class RestartException : Exception
    {
        public RestartException() : base() { }
    }

    public class ReconfException : Exception
    {
        public ReconfException() : base() { }
    }
}

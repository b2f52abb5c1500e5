/*
 * Loads, checks and saves a project configuration, and builds the per-host configuration blocks
 * that are stored and sent over the network. It is a single shared instance, and ModulesForm must
 * be set before any member that touches the module tree, the points tree, the grid or the settings
 * is used. Reading unzips a file and parses settings, the module tree and the points tree in the
 * same order that getConfig writes them. It then keeps a compressed snapshot and a cached block
 * per host, and later calls compare against these to find changes. Saving assigns missing IDs,
 * stores the project and changed host blocks in the project storages, sends blocks to hosts that
 * ask for them, and writes a local file with a .bak copy.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using weldeMex.KS;
using weldeMex.ProjectStorage;

namespace weldeMex.ProjectControl
{
    /// <summary>
    /// Класс сохраняет и считывает конфигурацию проекта
    /// </summary>
    public class ConfigWriter
    {
        /// <summary>
        /// Что изменилось в конфигурации
        /// </summary>
        enum ChangedData
        {
            /// <summary>
            /// Bit flags: whatIsChanged combines Config and Files with |, and save tests each one
            /// with HasFlag.
            /// </summary>
            None = 0x00,
            Config = 0x01,
            Files = 0x02
        }

        /// <summary>
        /// Изображение конфигурации в файле
        /// </summary>
        byte[] _fileImage;

        /// <summary>
        /// Изображение информации ТУ/ТС/ТИ в файле
        /// </summary>
        byte[] _faultRepairImage;

        /// <summary>
        /// Единственный экземпляр класса
        /// </summary>
        private static ConfigWriter _instance;
        /// <summary>
        /// Created lazily on the first get, and the same object is returned on every later call.
        /// </summary>
        public static ConfigWriter Instance
        {
            get
            {
                if (_instance == null)
                    _instance = new ConfigWriter();
                return _instance;
            }
        }

        /// <summary>
        /// Окно конфигурации
        /// </summary>
        public ModulesConfigForm ModulesForm { get; set; }

        /// <summary>
        /// Текущий пользователь
        /// </summary>
        internal String User { get; set; }

        /// <summary>
        /// Информация ТУ/ТС/ТИ
        /// </summary>
        private PointsTree _pointsTree { get { return ModulesForm._pointsTree; } }

        /// <summary>
        /// Грид ТУ/ТС/ТИ
        /// </summary>
        private PointsGrid _pointsGrid { get { return ModulesForm._pointsGrid; } }

        /// <summary>
        /// Собственно конфигурация
        /// </summary>
        private ModulesTree _tree { get { return ModulesForm.Tree; } }

        /// <summary>
        /// Текущая конфигурация
        /// </summary>
        private Settings _settings { get { return ModulesForm._settings; } }

        /// <summary>
        /// Последний идентификатор, присвоенный файлам, пользователям,
        /// программным тегам и SCADA тегам
        /// </summary>
        private UInt64 _ID = (UInt64)DateTime.Now.ToBinary();

        /// <summary>
        /// Назначает имя файла, при чтении конфигурации
        /// </summary>
        internal string _fileName = "";
        #region Конструирование

        /// <summary>
        /// Конструирует новый экземпляр.
        /// Скрывает конструктор класса.
        /// </summary>
        private ConfigWriter()
        {
            // Stays empty until askPassword accepts a user name and password.
            User = "";
        }
        #endregion

        /// <summary>
        /// Считывает конфигурацию
        /// </summary>
        /// <param name="path">имя открываемого файла</param>
        internal void readFileConfig(String path)
        {
            // The whole file is read into memory, and it is expected to be in the compressed form
            // that save writes.
            byte[] bytes = File.ReadAllBytes(path);

            bytes = Zip.unzip(bytes);
            // A file opened by the user always goes through the password check and is never opened
            // read-only.
            readFileConfig(bytes, true, false);
            // Set only after the read succeeds, so a refused login or a parse error leaves the
            // previous file name in place.
            _fileName = path;
        }

        /// <summary>
        /// Читает конфигурацию из потока байтов
        /// </summary>
        /// <param name="bytes">поток</param>
        /// <param name="password">спрашивать пользователя и пароль или нет</param>
        /// <param name="readOnly">только для чтения или нет</param>
        internal void readFileConfig(byte[] bytes, bool password, bool readOnly)
        {
            // One reader is shared by the three read steps, so its position carries from settings
            // to the module tree to the points tree; this order must match getConfig.
            MemoryStream stream = new MemoryStream(bytes);
            BinaryReader reader = new BinaryReader(stream);
            Settings settings = new Settings();

            settings.read(reader);
            // Login is asked only when the project defines at least one user; a UserException
            // thrown here leaves the form's current settings untouched.
            if (password && settings.users.Count > 0)
                askPassword(settings);
            // The new settings are installed only after a successful login.
            ModulesForm._settings = settings;
            // Updates are suspended on all three views while they are refilled, and the finally
            // block resumes them even if parsing throws.
            _tree.BeginUpdate();
            _pointsTree.BeginUpdate();
            _pointsGrid.BeginUpdate();
            try
            {
                _tree.readConfig(reader);
                _pointsTree.readConfig(reader);
                // In read-only mode no baseline is taken, so the change check keeps comparing
                // against the previous snapshot and host caches.
                if (!readOnly)
                {
                    rememberStorages();
                    // The state just loaded becomes the baseline, so isChanged returns false
                    // straight after opening.
                    createFileImages();
                    // Each host's current block is cached, so getChangedHosts on the next save
                    // reports only hosts whose block differs from what was loaded.
                    foreach (ksNode host in _tree.Nodes)
                    {
                        ((ComputerData)host.Data).config = getHostConfig(host);
                    }
                }
            }
            finally
            {
                _tree.EndUpdate();
                _pointsTree.EndUpdate();
                _pointsGrid.EndUpdate();
            }
        }
        #region Пользователи

        /// <summary>
        /// Спрашивает пользователя и его пароль
        /// </summary>
        /// <param name="settings">настройки проекта</param>
        /// <exception cref="UserException">бросается, когда отказывается проходить
        /// идентификацию</exception>
        private void askPassword(Settings settings)
        {
            // The form is disposed when the method ends, whether the login succeeds or an
            // exception is thrown.
            using (UserForm form = new UserForm())
            {
                // Only user names are offered; the password must be typed.
                foreach (UserData user in settings.users)
                    form.comboBox1.Items.Add(user.name);
                // None means keep asking; the loop ends when a check sets OK or Cancel.
                DialogResult dlgResult = DialogResult.None;
                int tries = 0;
                while (dlgResult == DialogResult.None)
                {
                    // Closing or cancelling the dialog ends the login at once with Cancel,
                    // whatever the number of failed tries.
                    if (form.ShowDialog() == DialogResult.OK)
                    {
                        String userName = form.comboBox1.Text;
                        String password = form.textBox1.Text;
                        // Name and password must both match one user exactly, with case-sensitive
                        // string equality.
                        foreach (UserData user in settings.users)
                            if (user.name == userName && user.password == password)
                            {
                                dlgResult = DialogResult.OK;
                                User = userName;
                                ModulesForm.statusLabel.Text = "Текущий пользователь: " + User;
                                break;
                            }
                        // The counter rises only on a failed try: after the first failure tries is
                        // 1, after the second 2, and after the third 3, which is above 2, so three
                        // wrong entries end the login.
                        if (dlgResult != DialogResult.OK && ++tries > 2)
                            dlgResult = DialogResult.Cancel;
                        if (dlgResult != DialogResult.OK)
                        {
                            // Each failed try, including the last one, waits two seconds before
                            // the dialog is shown again or the method throws.
                            System.Threading.Thread.Sleep(2000);
                        }                            
                    }
                    else
                        dlgResult = DialogResult.Cancel;
                }
                // Callers learn of a refused login only through this exception.
                if (dlgResult == DialogResult.Cancel)
                    throw new UserException();
            }
        }
        #endregion

        #region Комментарий

        /// <summary>
        /// Спрашивает комментарий
        /// </summary>
        /// <param name="comment">возвращает комментарий</param>
        /// <returns>OK или Cancel</returns>
        internal bool askComment(out String comment)
        {
            // When change history is off, no comment is asked, the out value stays empty, and the
            // save is allowed.
            comment = "";
            if (_settings.enabled)
            {
                // True only when the comment dialog ends with OK.
                if (CommentForm.getComment(out comment) == DialogResult.OK)
                    return true;
                else
                    return false;
            }
            else
                return true;
        }
        #endregion

        #region Сохранение конфигурации

        /// <summary>
        /// Пакует конфигурацию хоста для передачи ее по сети
        /// </summary>
        /// <param name="bytes">конфигурация</param>
        /// <param name="time">время, когда эта конфигурация введена</param>
        /// <returns>запакованная конфигурация</returns>
        internal byte[] packHostConfig(byte[] bytes, DateTime time)
        {
            // Block layout: the time as an 8-byte ToBinary value, then the length as a 4-byte int,
            // then the configuration bytes themselves.
            MemoryStream memory = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(memory);


            // ToBinary keeps the DateTime Kind along with the ticks.
            writer.Write(time.ToBinary());
            writer.Write(bytes.Length);
            writer.Write(bytes);
            return memory.ToArray();
        }

        /// <summary>
        /// Сохраняет конфигурацию проекта
        /// </summary>
        /// <param name="file">имя файла сохранения</param>
        /// <param name="comment">комментарий к изменениям</param>
        internal void save(String file, String comment)
        {
            // Each step of the save is written to the main log, and the final line reports OK or
            // errors.
            addLog("Сохранение конфигурации проекта...");
            // The same list is given to Storages, so storage failures, failed sends and any caught
            // exception all end up in one count for the final log line.
            List<String> errors = new List<String>();
            Storages.Instance.Errors = errors;
            try
            {
                // Reconfiguration by the server is held off for the whole save, and the finally
                // block always releases it.
                Server.Instance.SuspendReconfiguration = true;
                // The whole check-and-save runs under VersionChecker's lock object, so anything
                // else that takes that lock waits until the save ends.
                lock (VersionChecker.Instance._lockObj)
                {
                    ChangedData changedData = whatIsChanged();

                    // When neither flag is set, nothing is stored, sent or written, but the
                    // baseline is still refreshed below.
                    if (changedData.HasFlag(ChangedData.Config) || changedData.HasFlag(ChangedData.Files))
                    {
                        // IDs are assigned before serializing, so new nodes, files and users are
                        // written with their IDs.
                        checkHistoryID();
                        byte[] bytes = getConfig();

                        if (_settings.enabled) //если мы сохраняем истоию изменений
                        {
                            // The storage list is refreshed from the module tree before the count
                            // below is checked.
                            Storages.Instance.update(_tree);
                            // Without any storage the history branch is skipped entirely: no files
                            // or host blocks are stored and nothing is sent to hosts.
                            if (Storages.Instance.Count > 0) //если нет хранилища, то нам не заброить ничего
                            {
                                FileData[] files = getNewFiles();
                                // The project bytes are built again after getNewFiles has set id
                                // values on new files, so the stored and written bytes come from
                                // the state after that assignment.
                                bytes = getConfig();
                                // This also replaces each changed host's cached block, so only
                                // hosts whose block differs from the cache are stored and sent.
                                ComputerData[] hosts = getChangedHosts();
                                DateTime time = DateTime.Now;

                                // Fractions of a second are dropped, so 12:30:45.678 becomes
                                // 12:30:45.000; the same value goes to the storage and into every
                                // packed host block.
                                time = new DateTime(time.Year, time.Month, time.Day, time.Hour, time.Minute, time.Second);
                                Storages.Instance.saveConfig(time, User, comment, bytes, files, hosts);
                                foreach (ComputerData host in hosts)
                                {
                                    // Only hosts with configurationMode.signal set are sent their
                                    // block; the others are only stored.
                                    if (host.configurationMode.signal)
                                    {
                                        try
                                        {
                                            // A simple sum of the bytes for the log: the bytes 1,
                                            // 2 and 255 give 258.
                                            int checkSum = 0;

                                            for (int i = 0; i < host.config.Length; i++)
                                            {
                                                checkSum += host.config[i];
                                            }
                                            addLog(String.Format("{0}: Передача конфигурационного файла (контрольная сумма {1}).", host.host, checkSum));
                                            // The send uses the protocol and ports stored on the
                                            // host. They are replaced by the current settings only
                                            // after the send returns without throwing, so a failed
                                            // send keeps the old values.
                                            Requester.Instance.sendConfig(host.host, packHostConfig(host.config, time), host.protocol, host.port, host.centerPort);
                                            host.protocol = _settings.protocol;
                                            // Only Udp and Tcp set a new port; any other protocol
                                            // leaves the host's port as it was.
                                            switch (_settings.protocol)
                                            {
                                                case Protocol.Udp: host.port = _settings.udpPort; break;
                                                case Protocol.Tcp: host.port = _settings.tcpPort; break;
                                            }
                                            addLog(String.Format("{0}: Файл конфигурации отправлен.", host.host));
                                        }
                                        catch
                                        {
                                            // A failed send is logged by host name and counted as
                                            // an error, and the loop goes on to the next host.
                                            String msg = String.Format("{0}: Передача конфигурационного файла не удалась.", host.name);
                                            addLog(msg);
                                            errors.Add(msg);
                                        }
                                    }
                                }
                                // Reset after the history branch, whether or not any host was sent
                                // its block.
                                _settings.currentProtocol = Protocol.Unassigned;
                            }
                        }
                        // An empty name means no local file is written, for example when only the
                        // history storages are used.
                        if (file != "") //если мы сохраняем локальное имя
                        {
                            if (File.Exists(file))
                            {
                                // The previous file becomes name.bak, so project.cfg is kept as
                                // project.cfg.bak; an older .bak is deleted first because
                                // File.Move will not overwrite.
                                String newName = file + ".bak";

                                if (File.Exists(newName))
                                    File.Delete(newName);
                                File.Move(file, newName);
                                addLog("Сохраненена BAK-копия файла конфигурации.");
                            }
                            // The same compressed bytes that readFileConfig unzips.
                            File.WriteAllBytes(file, bytes);
                            addLog(String.Format("Сохранен файл конфигурации '{0}'.", file));
                        }
                    }
                    // The baseline is refreshed only when no exception was thrown, so after a
                    // failed save isChanged still reports the changes.
                    createFileImages();
                }
            }
            catch (Exception e)
            {
                // Exceptions are not rethrown; callers see the failure only in the log.
                errors.Add(e.Message);
            }
            finally
            {
                addLog(String.Format("Сохранение конфигурации проекта {0}.", errors.Count == 0 ? "OK" : "(есть ошибки)"));
                Server.Instance.SuspendReconfiguration = false;
            }
        }
        #endregion

        #region Проверка на изменение конфигурации

        /// <summary>
        /// Проверяет была ли конфигурация изменена
        /// </summary>
        /// <returns>была или нет</returns>
        internal bool isChanged()
        {
            // True when whatIsChanged reports Config, Files or both.
            return (whatIsChanged() != ChangedData.None);
        }

        /// <summary>
        /// Проверяет сохранять конфигурацию или нет и если да, то сохраняет
        /// </summary>
        /// <returns>продолжать выполнение программы или нет</returns>
        internal bool checkSave()
        {
            // Returns true when the program may go on, such as closing, and false when the user
            // cancelled.
            if (isChanged())
            {
                switch (MessageBox.Show("Есть изменения. Сохранить их?", "Вопрос", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question))
                {
                    case DialogResult.Yes:
                        // A project with checker remarks is saved only if the user agrees.
                        if (IsOK())
                        {
                            // Saves in place when there is a file name or when history storage
                            // alone can take the save.
                            if (this._fileName != "" || _settings.enabled)
                            {
                                WaitFormDelegate saveDelegate = null;
                                string comment = "";
                                // Cancelling the comment dialog stops both the save and the
                                // program action.
                                if (askComment(out comment))
                                {
                                    if (saveDelegate == null)
                                        saveDelegate = () => Instance.save(_fileName, comment);
                                    // Returns true after WaitForm.Run, because save records errors
                                    // in its own log and does not throw.
                                    WaitForm.Run(saveDelegate);
                                    return true;
                                }
                                else
                                    return false;
                                
                            }
                            else
                            {
                                // With no file name and history off, the Save As path runs
                                // instead.
                                ModulesForm.saveAsItem_Click(null, EventArgs.Empty);
                                // Continues only if the save left nothing changed; cancelling the
                                // Save As dialog leaves changes, so the action stops.
                                return (whatIsChanged() == ChangedData.None);
                            }
                        }
                        else
                            return false;
                    // No discards the changes and lets the action go on.
                    case DialogResult.No: return true;
                    case DialogResult.Cancel: return false;
                }
            }
            // With no changes the user is not asked.
            return true;

        }
        #endregion

        #region Чтение конфигурации из метасхемы

        /// <summary>
        /// Запоминает образы файла конфигурации и файла информации ТУ/ТС/ТИ
        /// </summary>
        internal void createFileImages()
        {
            // Both snapshots are compressed bytes taken from the current trees and settings.
            _fileImage = getConfig();
            _faultRepairImage = _pointsTree.getFaultRepair();
        }
        #endregion

        #region Поиск изменений в конфигурации

        /// <summary>
        /// Получает конфигурацию хоста
        /// </summary>
        /// <param name="node">хост</param>
        /// <returns>конфигурация</returns>
        internal byte[] getHostConfig(ksNode node)
        {
            // Builds one host's block in memory and returns it compressed; readFileConfig and
            // getChangedHosts both cache and compare this result.
            MemoryStream memory = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(memory);

            writeHostConfig(writer, node);
            return Zip.zip(memory.ToArray());
        }

        /// <summary>
        /// Получает проект в виде потока байтов
        /// </summary>
        private byte[] getConfig()
        {
            // Settings first, then the module tree, then the points tree: the order readFileConfig
            // reads them back.
            MemoryStream memory = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(memory);

            _settings.write(writer);
            _tree.writeConfig(writer);
            _pointsTree.writeConfig(writer);
            // Compressed, so _fileImage and the saved file hold the same bytes.
            return Zip.zip(memory.ToArray());
        }

        /// <summary>
        /// Выясняет, что изменилось в конфигурации
        /// </summary>
        private ChangedData whatIsChanged()
        {
            // The project is serialized again on every call and compared with the baseline from
            // createFileImages.
            bool config = Helper.differs(getConfig(), _fileImage);
            // File changes count only when history is on: with the project bytes equal, files
            // changed and history off, the result is None.
            bool files = _settings.files.isChanged();
            ChangedData what = ChangedData.None;
            
            if (config)
                what = ChangedData.Config;
            if (_settings.enabled)
            {
                if (files)
                    what |= ChangedData.Files;
            }

            return what;
        }

        /// <summary>
        /// Проверяет нормально ли заполнен проект
        /// </summary>
        /// <returns>нормально или нет</returns>
        public bool IsOK()
        {
            // The checker is disposed after use; any remark makes the user choose.
            using (ProjectChecker projectChecker = new ProjectChecker(this.ModulesForm))
            {
                if (projectChecker.getCheckResult().Length > 0)
                    return MessageBox.Show("Имеются замечания к проекту. Все равно сохранить?", "Вопрос", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes;
                else
                    return true;
            }
        }
        #endregion

        #region Запись и чтение конфигурации

        /// <summary>
        /// Записывет конфигурацию хоста
        /// </summary>
        /// <param name="writer">куда писать</param>
        /// <param name="host">узел-хост</param>
        private void writeHostConfig(BinaryWriter writer, ksNode host)
        {
            // Every host block begins with a "1.0" format mark.
            writer.Write("1.0");
            ComputerData computer = (ComputerData)host.Data;
            computer.write(writer);
            // A 1 or 0 flag tells the reader whether a storage list follows; with history on,
            // every storage in the tree is written into each host's block.
            if (_settings.enabled)
            {
                writer.Write(1);
                ksNode[] storages = ModulesForm.Tree.getStorages();
                writer.Write(storages.Length);
                foreach (ksNode storage in storages)
                    ((ProjectStorageData)storage.Data).write(writer);
            }
            else
                writer.Write(0);
            // The protocol is written as an int, followed by its own fields: port and IP for Tcp,
            // data and control ports for Udp, and nothing more for any other value.
            writer.Write((int)_settings.protocol);
            switch (_settings.protocol)
            {
                case Protocol.Tcp:
                    writer.Write(_settings.tcpPort);
                    writer.Write(_settings.tcpIP);
                    break;
                case Protocol.Udp:
                    writer.Write(_settings.udpPort);
                    writer.Write(_settings.controlPort);
                    break;
            }
            // Each extra program name is matched by file name alone against the project files, and
            // the first match wins: for "a.exe", files C:\x\a.exe and D:\a.exe give only the
            // first. Names with no match are left out, so the count can be lower than the list.
            List<FileData> softFiles = new List<FileData>();
            foreach (String additionalSoft in computer.additionalSoft)
                foreach(FileData fileData in _settings.files)
                    if (Path.GetFileName(fileData.path) == additionalSoft)
                    {
                        softFiles.Add(fileData);
                        break;
                    }
            writer.Write(softFiles.Count);
            foreach (FileData fileData in softFiles)
                fileData.write(writer);

            // OPC nodes are not written as modules; the count is written first so the reader knows
            // how many follow.
            List<ksNode> modules = new List<ksNode>();
            foreach (ksNode module in host.Children)
            {
                if (!this._tree.isOpcNode(module))
                    modules.Add(module);
            }
            writer.Write(modules.Count);
            foreach (ksNode module in modules) //и все модули
            {
                // The image index comes before each module and tells the reader its kind.
                writer.Write(module.ImageIndex);
                writeModule(writer, module);
            }
        }

        /// <summary>
        /// Делает дамп модуля в поток
        /// </summary>
        /// <param name="writer">поток</param>
        /// <param name="node">модуль</param>
        private void writeModule(BinaryWriter writer, ksNode node)
        {
            // The module is written to a separate buffer first so that its length can be written
            // before its content.
            MemoryStream memory = new MemoryStream();
            BinaryWriter writer_ = new BinaryWriter(memory);

            // The first matching kind wins; a module of none of these kinds is written as an empty
            // block of length 0.
            if (weldeMexTree.IsTranslator(node))
                writeTranslator(writer_, node);
            else if (weldeMexTree.IsManualInput(node))
                writeManualInput(writer_, node);
            else if (weldeMexTree.IsRetranslator(node))
                writeRetranslator(writer_, node);
            else if (weldeMexTree.IsArchiv(node))
                writeArchive(writer_, node);
            else if (weldeMexTree.IsGraphicViewer(node))
                writeGraphicViewer(writer_, node);
            else if (weldeMexTree.IsMessageReceiver(node))
                writeMessageReceiver(writer_, node);
            else if (weldeMexTree.IsMnemoViewer(node))
                writeMnemoViewer(writer_, node);
            else if (weldeMexTree.IsMnemoEditor(node))
                writeMnemoEditor(writer_, node);
            else if (weldeMexTree.IsMnemoStorage(node))
                writeMnemoStorage(writer_, node);
            else if (weldeMexTree.IsStorage(node))
                writeStorage(writer_, node);
            else if (weldeMexTree.IsProjectControl(node))
                writeProjectControl(writer_, node);
            else if (weldeMexTree.IsFaultRepair(node))
                writeFaultRepair(writer_, node);
            byte[] mem = memory.ToArray();
            writer.Write(mem.Length);
            writer.Write(mem);
        }

        /// <summary>
        /// Делает дамп транслятора в поток
        /// </summary>
        /// <param name="writer">поток</param>
        /// <param name="translator">транслятор</param>
        private void writeTranslator(BinaryWriter writer, ksNode translator)
        {
            // Collects the devices from the points tree that belong to this translator and have at
            // least one tag with both a program ID and an item ID.
            List<ksNode> devices = new List<ksNode>();
            ksNode host = translator.Parent;
            ksNode[] translators = _tree.getTranslators(host);

            writer.Write("1.0");
            ((TranslatorData)translator.Data).write(writer);

            foreach (ksNode device in _pointsTree.Nodes)
                if (device.Children.Count > 0)
                {
                    String tHost = ((NodeData)device.Data).host;

                    // With one translator on the host, a device may name either the host or
                    // host/translator. With several, only host/translator matches: for host PC1
                    // and translator T1, one translator accepts "PC1" or "PC1/T1", and two accept
                    // only "PC1/T1".
                    if (translators.Length == 1)
                    {
                        if (tHost != host.Text && tHost != String.Format("{0}/{1}", host.Text, translator.Text))
                            continue;
                    }
                    else
                        if (tHost != String.Format("{0}/{1}", host.Text, translator.Text))
                            continue;
                    // This sets UserBool2 across the device's subtree, and both the device test
                    // below and the recursive write read those flags.
                    markNotEmptiesProgItemIDs(device);
                    if (device.UserBool2)
                        devices.Add(device);
                }
            // Only devices without children and those with no usable tags are left out of the
            // count.
            writer.Write(devices.Count);
            foreach (ksNode device in devices)
            {
                writeTranslatorChildNode(writer, device);
            }
        }

        /// <summary>
        /// Отмечает, у каких тегов есть программный ID элемента
        /// </summary>
        /// <param name="device">тег типа устройства</param>
        private void markNotEmptiesProgItemIDs(ksNode device)
        {
            // Walks from the device by Next until the device's next sibling. A parent is reached
            // before its children, so a folder reset to false is set true again when a tag under
            // it qualifies.
            for (ksNode node = device; node != device.NextSibling; node = node.Next)
            {
                if (weldeMexTree.IsOpcTag(node))
                {
                    ItemData itemData = (ItemData)node.Data;

                    // Both the program ID and the item ID must be non-blank after trimming.
                    if (itemData.progID.Trim() != "" && itemData.itemID.Trim() != "")
                    {
                        // A qualifying tag marks itself and every ancestor up to the root, so the
                        // whole path to it is written.
                        node.UserBool2 = true;
                        for (ksNode parent = node.Parent; parent != null; parent = parent.Parent)
                            parent.UserBool2 = true;
                    }
                }
                else
                    node.UserBool2 = false;
            }
        }

        /// <summary>
        /// Делает дамп дочернего тега транслятора
        /// </summary>
        /// <param name="writer">поток</param>
        /// <param name="node">тег</param>
        private void writeTranslatorChildNode(BinaryWriter writer, ksNode node)
        {
            // Each node begins with its image index, which the reader uses to tell items, devices
            // and folders apart.
            writer.Write(node.ImageIndex);
            ItemData item = node.Data as ItemData;
            // An item is a leaf: its translator data is written with no child count.
            if (item != null)
            {
                item.translatorWrite(writer);
                return;
            }
            else
            {
                DeviceData device = node.Data as DeviceData;
                if (device != null)
                    device.translatorWrite(writer);
                else
                    (node.Data as FolderData).translatorWrite(writer);
            }

            // Only children marked by markNotEmptiesProgItemIDs are written, each one by the same
            // recursion.
            List<ksNode> nodes = new List<ksNode>();
            foreach (ksNode child in node.Children)
            {
                if (child.UserBool2)
                    nodes.Add(child);
            }
            writer.Write(nodes.Count);
            foreach (ksNode child in nodes)
                writeTranslatorChildNode(writer, child);
        }

        /// <summary>
        /// Делает дамп ручного ввода в поток
        /// </summary>
        /// <param name="writer">поток</param>
        /// <param name="node">ручной ввод</param>
        private void writeManualInput(BinaryWriter writer, ksNode node)
        {
            // Same selection rules as writeTranslator, but applied to manual-input modules and
            // manual tags.
            List<ksNode> devices = new List<ksNode>();
            ksNode host = node.Parent;
            ksNode[] translators = _tree.getManualInputs(host);

            writer.Write("1.0");
            ((ManualInputData)node.Data).write(writer);

            foreach (ksNode device in _pointsTree.Nodes)
                if (device.Children.Count > 0)
                {
                    String tHost = ((NodeData)device.Data).host;

                    if (translators.Length == 1)
                    {
                        if (tHost != host.Text && tHost != String.Format("{0}/{1}", host.Text, node.Text))
                            continue;
                    }
                    else
                        if (tHost != String.Format("{0}/{1}", host.Text, node.Text))
                            continue;
                    // This sets UserBool2 so that only devices and folders leading to manual tags
                    // are kept.
                    checkManuals(device);
                    if (device.UserBool2)
                        devices.Add(device);
                }
            writer.Write(devices.Count);
            foreach (ksNode device in devices)
            {
                writeManualChildNode(writer, device);
            }
        }

        /// <summary>
        /// Помечает, у каких тегов есть ручной ввод
        /// </summary>
        /// <param name="device">тег типа устройства</param>
        private void checkManuals(ksNode device)
        {
            // Same walk as markNotEmptiesProgItemIDs: every manual tag is marked along with all
            // its ancestors, and every other node visited is reset first.
            for (ksNode node = device; node != device.NextSibling; node = node.Next)
            {
                if (weldeMexTree.IsManualTag(node))
                {
                    node.UserBool2 = true;
                    for (ksNode parent = node.Parent; parent != null; parent = parent.Parent)
                        parent.UserBool2 = true;
                }
                else
                    node.UserBool2 = false;
            }
        }

        /// <summary>
        /// Делает дамп дочернего тега ручного ввода
        /// </summary>
        /// <param name="writer">поток</param>
        /// <param name="node">тег</param>
        private void writeManualChildNode(BinaryWriter writer, ksNode node)
        {
            writer.Write(node.ImageIndex);
            ItemData item = node.Data as ItemData;
            if (item != null)
            {
                // Manual-input items are written in full with write, unlike the translatorWrite
                // used for translator items.
                item.write(writer);
                return;
            }
            else
            {
                DeviceData device = node.Data as DeviceData;
                if (device != null)
                    device.translatorWrite(writer);
                else
                    (node.Data as FolderData).translatorWrite(writer);
            }

            // Only children marked by checkManuals are written.
            List<ksNode> nodes = new List<ksNode>();
            foreach (ksNode child in node.Children)
            {
                if (child.UserBool2)
                    nodes.Add(child);
            }
            writer.Write(nodes.Count);
            foreach (ksNode child in nodes)
                writeManualChildNode(writer, child);
        }

        /// <summary>
        /// Делает дамп ретранслятора в поток
        /// </summary>
        /// <param name="writer">поток</param>
        /// <param name="retranslator">ретранслятор</param>
        private void writeRetranslator(BinaryWriter writer, ksNode retranslator)
        {
            List<ksNode> nodes = new List<ksNode>();
            ksNode host = retranslator.Parent;
            ksNode[] retranslators = _tree.getRetranslators(host);

            writer.Write("1.0");
            ((RetranslatorData)retranslator.Data).write(writer);

            // Walks the whole points tree by Next and picks calculated tags. The host is read from
            // the root of each tag's tree, with the same host and host/retranslator rules as
            // writeTranslator.
            for (ksNode node = _pointsTree.Nodes.First; node != null; node = node.Next)
            {
                if (weldeMexTree.IsCalcTag(node))
                {
                    String tHost = ((NodeData)node.Root.Data).host;

                    if (retranslators.Length == 1)
                    {
                        if (tHost != host.Text && tHost != String.Format("{0}/{1}", host.Text, retranslator.Text))
                            continue;
                    }
                    else
                        if (tHost != String.Format("{0}/{1}", host.Text, retranslator.Text))
                            continue;
                    nodes.Add(node);
                }
            }
            // Only the tag data is written, as a flat list with no device or folder structure.
            writer.Write(nodes.Count);
            foreach (ksNode node in nodes)
            {
                ItemData tag = (ItemData)node.Data;

                tag.write(writer);
            }
        }

        /// <summary>
        /// Делает дамп архиватора в поток
        /// </summary>
        /// <param name="writer">поток</param>
        /// <param name="archive">архиватор</param>
        private void writeArchive(BinaryWriter writer, ksNode archive)
        {
            writer.Write("1.0");
            ((ArchivatorData)archive.Data).write(writer);
            // The archive's own settings are followed by the points tree's information for this
            // archive's index.
            this._pointsTree.saveArhivInfo(writer, Archive.Instance.getArchiveIndex(archive));
        }

        /// <summary>
        /// Пишет информацию о графодностроителе
        /// </summary>
        /// <param name="writer">куда писать</param>
        /// <param name="viewer">графодностроитель</param>
        private void writeGraphicViewer(BinaryWriter writer, ksNode viewer)
        {
            writer.Write("1.0");
            GraphicsViewerData data = (GraphicsViewerData)viewer.Data;

            data.write(writer);
            // For each archive named by the viewer, that archive's settings and its tag
            // information are written, with hidden tags included as showHidden says.
            foreach (String archive in data.Arhives)
            {
                ksNode node = _tree.getArchive(archive);

                ((ArchivatorData)node.Data).write(writer);
                _pointsTree.writeArhivInfo(writer, Archive.Instance.getArchiveIndex(node), data.showHidden);
            }
        }

        /// <summary>
        /// Пишет информацию о просмотрщике мнемосхем
        /// </summary>
        /// <param name="writer">куда писать</param>
        /// <param name="viewer">просмотрщик мнемосхем</param>
        private void writeMnemoViewer(BinaryWriter writer, ksNode viewer)
        {
            writer.Write("1.0");
            MnemoViewerData data = (MnemoViewerData)viewer.Data;

            data.write(writer);
            // Each named graphic storage is written, then each named archive's settings; unlike
            // the graphics viewer, no tag information is added.
            foreach (String storage in data.storages)
            {
                ksNode node = _tree.getMnemoStorage(storage);

                ((MnemoStorageData)node.Data).write(writer);
            }
            foreach (String archive in data.arhives)
            {
                ksNode node = _tree.getArchive(archive);

                ((ArchivatorData)node.Data).write(writer);
            }
        }

        /// <summary>
        /// Пишет информацию о графовом редакторе
        /// </summary>
        /// <param name="writer">куда писать</param>
        /// <param name="editor">графовый редактор</param>
        private void writeMnemoEditor(System.IO.BinaryWriter writer, weldeMex.KS.ksNode editor)
        {
            writer.Write("1.0");

            ((MnemoEditorData)editor.Data).write(writer);
            // The editor is sent the whole points tree structure after its own settings.
            _pointsTree.writeStructure(writer);
        }

        /// <summary>
        /// Пишет информацию о хранилище графических схем
        /// </summary>
        /// <param name="writer">куда писать</param>
        /// <param name="node">узел-хранилище</param>
        private void writeMnemoStorage(BinaryWriter writer, ksNode node)
        {
            writer.Write("1.0");
            ((MnemoStorageData)node.Data).write(writer);
        }

        /// <summary>
        /// Пишет информацию о модуле управления проектами
        /// </summary>
        /// <param name="writer">куда писать</param>
        /// <param name="node">узел</param>
        private void writeProjectControl(BinaryWriter writer, ksNode node)
        {
            writer.Write("1.0");
            ((ProjectControlData)node.Data).write(writer);
            
            // Every storage in the module tree is written, preceded by their count.
            ksNode[] storages = this._tree.getStorages();
            
            writer.Write(storages.Length); 
            foreach (ksNode storage in storages)
                ((NodeData)storage.Data).write(writer);
        }

        /// <summary>
        /// Пишет информацию об истории изменений
        /// </summary>
        /// <param name="writer">куда писать</param>
        /// <param name="node">узел-хранилище</param>
        private void writeStorage(BinaryWriter writer, ksNode node)
        {
            writer.Write("1.0");
            ((ProjectStorageData)node.Data).write(writer);
        }

        /// <summary>
        /// Пишет информацию об информации ТУ/ТС/ТИ
        /// </summary>
        /// <param name="writer">куда писать</param>
        /// <param name="node">информация ТУ/ТС/ТИ</param>
        private void writeFaultRepair(BinaryWriter writer, ksNode node)
        {
            writer.Write("1.0");
            ((FaultRepairData)node.Data).write(writer);
            // The whole points tree configuration follows the module's own data.
            _pointsTree.writeConfig(writer);
        }

        /// <summary>
        /// Делает дамп принимающего сообщения модуля в поток
        /// </summary>
        /// <param name="writer">поток</param>
        /// <param name="node">модуль</param>
        private void writeMessageReceiver(BinaryWriter writer, ksNode node)
        {
            // This block begins with the module's text instead of the "1.0" mark.
            writer.Write(node.Text);
            MessageReceiverData data = (MessageReceiverData)node.Data;

            data.write(writer);
            // Archive settings are added only when the receiver's protocol is None, one for each
            // of its archive items.
            if (data.Protocol == Protocol.None)
            {
                foreach (MessageReceiverData.ArchiveItem item in data.archives)
                {
                    ksNode arch = _tree.getArchive(item.archive);

                    ((ArchivatorData)arch.Data).write(writer);
                }
            }
        }
        #endregion

        #region Вспомогательные функции

        /// <summary>
        /// Получает новые файлы проекта
        /// </summary>
        /// <returns>новые файлы проекта</returns>
        private FileData[] getNewFiles()
        {
            // A file whose id is 0 has not yet been stored, so it counts as new.
            List<FileData> newFiles = new List<FileData>();

            foreach (FileData fileData in _settings.files)
                if (fileData.id == 0)
                    newFiles.Add(fileData);
            if (newFiles.Count > 0)
            {
                //ищем свободный ID
                int id = weldeMex.ProjectStorage.Storages.Instance.getFreeID();

                // A free ID of 0 is raised to 1, because 0 marks a file as new.
                if (id == 0)
                    id = 1;
                foreach (FileData fileData in newFiles)
                    fileData.id = id++;
            }

            foreach (FileData fileData in newFiles)
            {
                // Each new file is read from its path on disk and compressed; a missing file
                // throws, and save catches it as an error.
                fileData.bytes = Zip.zip(File.ReadAllBytes(fileData.path));
            }
            return newFiles.ToArray();
        }

        /// <summary>
        /// Подготавливает массив параметров хостов, конфигурация которых
        /// была изменена
        /// </summary>
        /// <returns>массив</returns>
        private ComputerData[] getChangedHosts()
        {
            // Every host's block is built afresh and compared with the cached one; a missing cache
            // counts as changed.
            List<ComputerData> changedHosts = new List<ComputerData>();

            foreach (ksNode host in _tree.Nodes)
            {
                ComputerData computer = (ComputerData)host.Data;
                byte[] bytes = this.getHostConfig(host);

                if (computer.config == null || 
                    Helper.differs(computer.config, bytes))
                {
                    // The cache is replaced as soon as a difference is found, before anything is
                    // stored or sent.
                    computer.config = bytes;
                    changedHosts.Add(computer);
                }
            }
            return changedHosts.ToArray();
        }

        /// <summary>
        /// Присваивает узлам, модулям, тегам и файлам идентификаторы (ID),
        /// которых у них не было (при создании проекта)
        /// </summary>
        private void checkHistoryID()
        {
            // Host nodes get IDs, and so do their modules except OPC folders.
            foreach (ksNode node in _tree.Nodes)            
            {
                checkID(node);
                foreach (ksNode module in node.Children)
                    if (!weldeMexTree.IsOpcFolder(module))
                    {
                        checkID(module);
                    }
            }
            // Every node of the points tree gets an ID, in Next order.
            for (ksNode node = _pointsTree.Nodes.First; node != null; node = node.Next)
                checkID(node);

            // Files and users share the same counter as the nodes, so no two items are given the
            // same new ID during a session.
            foreach (FileData file in _settings.files)
                if (file.ID == 0)
                    file.ID = ++_ID;
            
            foreach (UserData user in _settings.users)
                if (user.ID == 0)
                    user.ID = ++_ID;
        }

        /// <summary>
        /// Проверяет, есть ли у узла ID
        /// </summary>
        /// <param name="node">узел</param>
        private void checkID(ksNode node)
        {
            // Every node reached here must carry NodeData, or the cast throws.
            NodeData data = (NodeData)node.Data;

            // Existing IDs are kept; 0 means none yet, and the next counter value is given.
            if (data.ID == 0)
                data.ID = ++_ID;
        }

        /// <summary>
        /// Запоминает хранилища, которые хранятся в узлах,
        /// чтобы потом можно было удалить бывшие хранилища
        /// которые не нашли своего узла (если они были удалены)
        /// </summary>
        private void rememberStorages()
        {
            // Each storage module's data is added to a list kept in its own Tag; the list is
            // created on first use.
            foreach (ksNode host in _tree.Nodes)
            {
                foreach (ksNode module in host.Children)
                    if (weldeMexTree.IsStorage(module))
                    {
                        ProjectStorageData data = (ProjectStorageData)module.Data;
                        List<ProjectStorageData> list = (List<ProjectStorageData>)data.Tag;

                        if (list == null)
                        {
                            list = new List<ProjectStorageData>();
                            data.Tag = list;
                        }
                        list.Add(data);
                    }
            }
        }

        /// <summary>
        /// Получает дамп архива
        /// </summary>
        /// <param name="node">архив</param>
        /// <returns>дамп</returns>
        internal byte[] getArchiveConfig(ksNode node)
        {
            // Unlike getHostConfig, the archive block is returned uncompressed.
            MemoryStream memory = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(memory);

            writeArchive(writer, node);
            return memory.ToArray();
        }

        /// <summary>
        /// Добавляет строчку в лог
        /// </summary>
        /// <param name="s">строчка</param>
        private void addLog(String s)
        {
            // All log lines go to the main form's log.
            weldeMexForm.Instance.addLogLine(s);
        }
        #endregion
    }
}

/*
 * Keeps, as a lazily created singleton, this host's module windows and the configuration blocks
 * they were built from, in a form list and a config list for each module index. readConfig unpacks
 * a zipped configuration file and loads the host data and project-control settings. It then sorts
 * each module block into a pending list for automatic modules, or straight into the current list
 * with an empty form slot for manual ones. configureStorages reconciles module 25 and configure
 * reconciles the other automatic modules: windows whose block is unchanged are kept, the rest are
 * released, and windows are created for new blocks. Dispose closes or frees each tracked window.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Windows.Forms;
using weldeMex.GraphicsViewer;
using weldeMex.ksMnemoEdit;
using weldeMex.ksMnemoView;
using weldeMex.MnemoStorage;
using weldeMex.ManualInput;
using weldeMex.ProjectControl;
using weldeMex.ProjectStorage;
using weldeMex.Archivator;

namespace weldeMex {
  internal class Configurator : IDisposable {
    /// <summary>
    /// Window lists per module index; getForms maps an index to its list.
    /// </summary>
    private List<Form> _translators = new List<Form>(), _retranslators = new List<Form>(), _arhivators = new List<Form>();
    private List<Form> _messageReceivers = new List<Form>(), _mnemoViewers = new List<Form>(), _mnemoEditors = new List<Form>();
    private List<Form> _graphicViewers = new List<Form>(), _mnemoStorages = new List<Form>(), _projectStorages = new List<Form>();
    internal List<Form> _projectControls = new List<Form>();
    private List<Form> _faultRepairs = new List<Form>(), _manualInputs = new List<Form>();

    /// <summary>
    /// Current config blocks, aligned by position with the matching form list: the window at
    /// position i was built from, or is reserved for, the block at position i.
    /// </summary>
    private List<byte[]> _translatorConfigs = new List<byte[]>(), _retranslatorConfigs = new List<byte[]>(), _arhivatorConfigs = new List<byte[]>();
    internal List<byte[]> _messageReceiverConfigs = new List<byte[]>(), _mnemoViewerConfigs = new List<byte[]>(), _mnemoEditorConfigs = new List<byte[]>();
    internal List<byte[]> _graphicViewerConfigs = new List<byte[]>();
    private List<byte[]> _mnemoStorageConfigs = new List<byte[]>(), _storageConfigs = new List<byte[]>();
    internal List<byte[]> _projectControlConfigs = new List<byte[]>(), _faultRepairsConfigs = new List<byte[]>(), _manualInputConfigs = new List<byte[]>();

    /// <summary>
    /// Pending blocks for automatic modules only, filled by readConfig and copied into the current
    /// lists by correctForms(int).
    /// </summary>
    private List<byte[]> _newTranslatorConfigs = new List<byte[]>(), _newRetranslatorConfigs = new List<byte[]>(), _newArchivatorConfigs = new List<byte[]>();
    private List<byte[]> _newMessageReceiverConfigs = new List<byte[]>(), _newMnemoStorageConfigs = new List<byte[]>(), _newStorageConfigs = new List<byte[]>();
    private List<byte[]> _newManualInputConfigs = new List<byte[]>();

    /// <summary>
    /// Windows of manual modules from earlier configurations, kept here so Dispose can still close
    /// them after clearNewConfigs empties their lists.
    /// </summary>
    private List<Form> _manuallyCreatedForms = new List<Form>();
    /// <summary>
    /// Automatic modules are reconciled on configure, except 25, which is handled only in
    /// configureStorages. The manual modules have their windows and blocks dropped from the lists
    /// on each readConfig.
    /// </summary>
    private int[] _autoRunModulesID = new int[] { 10, 11, 12, 13, 21, 25, 28 };
    private int[] _manualRunModulesID = new int[] { 19, 18, 20, 26, 27 };

    public event EventHandler PostReadConfig, PostConfigure;

    private static Configurator _instance;
    internal static Configurator Instance { 
      get {
        if (_instance == null)  _instance = new Configurator();
        return _instance;
      }
    }

    /// <summary>
    /// Host data; replaced by each readConfig, and CheckMode and HostID read through it.
    /// </summary>
    private ComputerData _config;
    internal ConfigurationCheckMode CheckMode { get { return _config.configurationMode; } }
    internal weldeMex.ProjectControl.Settings Settings { get; private set; }
    internal int HostID { get { return _config.id; } }

    /// <summary>
    /// Private, so Instance is the only way to get a Configurator; starts with empty host data and
    /// a fresh Settings.
    /// </summary>
    private Configurator() {
      _config = new ComputerData();
      Settings = new weldeMex.ProjectControl.Settings();
    }

    #region Instance available methods
    public void Dispose() {
      List<Form> forms = new List<Form>();
      // Closing runs over a copy, so handlers that remove forms from _projectControls during Close
      // cannot break the loop.
      forms.AddRange(_projectControls.ToArray());
      foreach (Form form in forms)
        try { form.Close(); }
        catch { }

      // The foreach casts each element to the loop type, so every entry must be a MnemoViewer or
      // null.
      foreach (MnemoViewer viewer in _mnemoViewers)
        try { viewer.Close(); }
        catch { }

      foreach (MnemoEditor editor in _mnemoEditors)
        try { editor.Close(); }
        catch { }

      foreach (MainForm graphic in _graphicViewers)
        try { graphic.Close(); }
        catch { }

      foreach (FaultRepairForm repair in _faultRepairs)
        try { repair.Close(); }
        catch { }

      // These Free calls have no try, so an exception in one stops Dispose at that point.
      foreach (ManualInputForm manual in _manualInputs)
        manual.Free();
      _manualInputs.Clear();
      _manualInputConfigs.Clear();

      foreach (MessageReceiver mr in _messageReceivers)
        mr.Free();
      _messageReceivers.Clear();
      _messageReceiverConfigs.Clear();

      foreach (TranslatorForm t in _translators)
        t.Free();
      _translators.Clear();
      _translatorConfigs.Clear();

      foreach (RetranslatorForm rt in _retranslators)
        rt.Free();
      _retranslators.Clear();
      _retranslatorConfigs.Clear();

      foreach (ProjectStorageForm ps in _projectStorages)
        ps.Free();
      _projectStorages.Clear();
      _storageConfigs.Clear();

      // Entries that are not MnemoStorageServerForm are disposed instead of freed.
      foreach (Form f in _mnemoStorages) {
        MnemoStorageServerForm ms = f as MnemoStorageServerForm;
        if (ms != null)  ms.Free();
        else  f.Dispose();
      }

      foreach (ArchivatorForm a in _arhivators)
        a.Free();
      _arhivators.Clear();
      _arhivatorConfigs.Clear();

      // Windows moved aside by clearNewConfigs are closed last.
      foreach (Form f in _manuallyCreatedForms)
        try { f.Close(); }
        catch { }
      _manuallyCreatedForms.Clear();
    }
    #endregion

    /// <summary>
    /// The file is a zip of a binary stream read strictly in order: a skipped leading string, the
    /// host node, an Int32 flag (1 enables project control and is followed by storage data), an
    /// Int32 protocol with its fields, a counted list of files and a counted list of module blocks.
    /// Reading any field out of order shifts all later ones.
    /// </summary>
    internal void readConfig(String configFile) {
      // The version shown is the file's last write time.
      weldeMexForm.Instance.addLogLine("Чтение конфигурационного файла (версия " + File.GetLastWriteTime(configFile) + ").");

      MemoryStream memStream = new MemoryStream(Zip.unzip(File.ReadAllBytes(configFile)));
      BinaryReader reader = new BinaryReader(memStream);
      reader.ReadString();
      _config = (ComputerData)NodeData.Read(reader);

      Settings.enabled = (reader.ReadInt32() == 1);
      if (Settings.enabled)
        Storages.Instance.read(reader);

      // Tcp is followed by a UInt16 port and an IP string, Udp by two UInt16 ports; any other
      // protocol has no extra fields.
      Settings.protocol = (Protocol)reader.ReadInt32();
      switch (Settings.protocol) {
      case Protocol.Tcp:
        Settings.tcpPort = reader.ReadUInt16();
        Settings.tcpIP = reader.ReadString();
        break;

      case Protocol.Udp:
        Settings.udpPort = reader.ReadUInt16();
        Settings.controlPort = reader.ReadUInt16();
        break;
      }

      Settings.files.Clear();
      int count = reader.ReadInt32();
      while (count-- > 0)
        Settings.files.Add(FileData.read(reader));

      // Must run before blocks are added: it empties the pending lists and drops the manual
      // modules' windows and blocks.
      clearNewConfigs();
      count = reader.ReadInt32();
      while (count-- > 0) {
        // Each block is an index, a byte length, then the bytes. For example, index 10 goes to the
        // pending translator list and index 19 to the current viewer list; an index with no list
        // gives null, and the Add throws.
        int index = reader.ReadInt32();
        int bytesCount = reader.ReadInt32();
        byte[] bytes = reader.ReadBytes(bytesCount);

        if (isAutomaticModule(index))
          getNewConfigs(index).Add(bytes);
        else {
          getConfigs(index).Add(bytes);
          // The null window keeps the form list aligned with the config list until a window is
          // made for this block.
          getForms(index).Add(null);
        }
      }
      reader.Close();
      memStream.Close();

      // событие после чтения конфигурации
      if (PostReadConfig != null)
        PostReadConfig(this, EventArgs.Empty);

      weldeMexForm.Instance.addLogLine("Чтение конфигурационного файла завершено.");
    }

    /// <summary>
    /// Storages (25) are reconciled here because configure skips them; any exception is swallowed
    /// so the caller continues.
    /// </summary>
    internal void configureStorages() {
      weldeMexForm.Instance.addLogLine("Конфигурирование хранилищ проекта.");
      weldeMexForm.Instance.addLogLine("Текущих хранилищ проекта: " + getConfigs(25).Count);
      weldeMexForm.Instance.addLogLine("Хранилищ проекта в новой конфигурации: " + getNewConfigs(25).Count);
      try { correctForms(25); }
      catch { }
    }

    /// <summary>
    /// Works on the pending lists, so call after readConfig; PostConfigure is raised even if some
    /// modules failed.
    /// </summary>
    internal void configure() {
      correctForms();

      // событие после конфигурирования и запуска всех задач
      if (PostConfigure != null)
        PostConfigure(this, EventArgs.Empty);
    }

    private void clearNewConfigs() {
      foreach (int index in _autoRunModulesID)
        getNewConfigs(index).Clear();

      foreach (int index in _manualRunModulesID) {
        // Old manual windows are kept in _manuallyCreatedForms so Dispose can still close them.
        _manuallyCreatedForms.AddRange(getForms(index).ToArray());
        getForms(index).Clear();
        getConfigs(index).Clear();
      }
    }

    /// <summary>
    /// Each module has its own try, so one failure does not prevent the others.
    /// </summary>
    private void correctForms() {
      foreach (int index in _autoRunModulesID)
        if (index != 25)
          try { correctForms(index); }
          catch { }
    }

    /// <summary>
    /// Each pending block is matched to the first identical current block, and that block's window
    /// is reused. Unmatched windows are freed through IFree if they implement it and are otherwise
    /// closed. Example: current [A,B] with windows [wA,wB] and pending [B,C] give right =
    /// [wB,null]; wA is released, forms become [wB, new window from C] and configs become [B,C].
    /// </summary>
    private void correctForms(int id) {
      List<Form> forms = getForms(id);
      List<byte[]> configs = getConfigs(id), newConfigs = getNewConfigs(id);
      List<Form> right = new List<Form>();
      // right[n] holds the reused window for pending block n, or null if none matched.
      right.AddRange(new Form[newConfigs.Count]);
      for (int n = 0; n < newConfigs.Count; n++)
        for (int c = 0; c < configs.Count; c++)
          if (isEqual(newConfigs[n], configs[c])) {
            right[n] = forms[c];
            weldeMexForm.Instance.addLogLine(forms[c].Text + ": Конфигурация не изменена.");
            break;
          }

      foreach (Form form in forms) {
        if (!right.Contains(form)) {
          IFree f = (form as IFree);
          if (f != null)  f.Free();
          else  form.Close();
        }
      }

      forms.Clear();
      for (int r = 0; r < right.Count; r++)
        forms.Add(right[r] ?? createForm(newConfigs[r], id));

      // Pending blocks are copied, not moved; the pending list is emptied only by the next
      // readConfig.
      configs.Clear();
      configs.AddRange(newConfigs.ToArray());
    }

    /// <summary>
    /// Byte-by-byte equality; two nulls are equal, and a null and a non-null are not.
    /// </summary>
    private bool isEqual(byte[] bytes1, byte[] bytes2) {
      if (bytes1 == null)   return bytes2 == null;
      if (bytes2 == null)   return bytes1 == null;
      if (bytes1.Length != bytes2.Length)  return false;
      for (int n = 0; n < bytes1.Length; n++)
        if (bytes1[n] != bytes2[n])  return false;

      return true;
    }

    #region Form config readers
    /// <summary>
    /// Chooses the window type by module index. The reader wraps the block for every case except
    /// 13, which gets the raw bytes. An index with no case leaves f null, and the log line then
    /// throws.
    /// </summary>
    internal Form createForm(byte[] config, int imageIndex) {
      Form f = null;

      using (MemoryStream memStream = new MemoryStream(config)) {
        using (BinaryReader reader = new BinaryReader(memStream)) {
          // 10 - Трансляция / 11 - Ретрансляция / 12 - Хранилище мнемосхем / 13 - Архив / 18 - Редактор мнемосхем / 19 - Просмотр мнемосхем / 20 - Просмотр графиков / 21 - Система сообщений / 25 - Хранилище проекта / 26 - Конфигуратор
          FormClosingEventHandler editor_Closing = null;
          switch (imageIndex) {
          // 10 - Трансляция
          case 10:  f = new TranslatorForm(reader);  break;
          // 11 - Ретрансляция
          case 11:  f = new RetranslatorForm(reader);  break;
          // 12 - Хранилище мнемосхем
          case 12:  f = new MnemoStorageServerForm(reader);  break;
          // 13 - Архив
          case 13:  f = ArchivatorForm.Create(config);  break;
          // 18 - Редактор мнемосхем
          case 18:
            // An editor gets a viewer built from the first viewer block, if there is one. A user
            // close of that viewer is cancelled and the viewer is hidden, so the same viewer
            // object stays alive for the editor.
            MnemoViewer viewer = null;
            if (_mnemoViewerConfigs.Count > 0) {
              viewer = (MnemoViewer)createForm(_mnemoViewerConfigs[0], 19);
              viewer.FormClosing += editor_Closing ?? new FormClosingEventHandler(delegate(Object sender, FormClosingEventArgs e) {
                if (e.CloseReason == CloseReason.UserClosing) {
                  e.Cancel = true;
                  viewer.Hide();
                }
              });
            }
            f = new MnemoEditor(reader, viewer);
            break;
          // 19 - Просмотр мнемосхем
          case 19:
            // FaultRepair is started before each viewer is built.
            FaultRepair.Instance.run();
            f = new MnemoViewer(reader);
            break;
          // 20 - Просмотр графиков
          case 20:  f = new MainForm(reader);  break;
          // 21 - Система сообщений
          case 21:  f = new MessageReceiver(reader);  break;
          // 25 - Хранилище проекта
          case 25:  f = new ProjectStorageForm(reader);  break;
          // 26 - Конфигуратор модулей
          case 26:
            // A failing configurator form returns null instead of throwing, and nothing is logged.
            try {
              f = new ModulesConfigForm(reader);
            } catch {
              return null;
            }
            break;
          // 27 - Устранение аварии
          case 27:  f = new FaultRepairForm(reader);  break;
          // 28 - Модуль внесения
          case 28:  f = new ManualInputForm(reader);  break;
          }
        }
      }
      weldeMexForm.Instance.addLogLine(f.Text + ": Создана форма.");
      return f;
    }

    /// <summary>
    /// Only automatic modules have pending lists; other indices give null.
    /// </summary>
    private List<byte[]> getNewConfigs(int imageIndex) {
      switch (imageIndex) {
      // 10 - Трансляция
      case 10:  return _newTranslatorConfigs;
      // 11 - Ретрансляция
      case 11:  return _newRetranslatorConfigs;
      // 12 - Хранилище мнемосхем
      case 12:  return _newMnemoStorageConfigs;
      // 13 - Архив
      case 13:  return _newArchivatorConfigs;
      // 21 - Система сообщений
      case 21:  return _newMessageReceiverConfigs;
      // 25 - Хранилище проекта
      case 25:  return _newStorageConfigs;
      // 28 - Модуль внесения
      case 28:  return _newManualInputConfigs;
      }
      return null;
    }

    /// <summary>
    /// Twelve indices are mapped; any other index gives null.
    /// </summary>
    internal List<byte[]> getConfigs(int imageIndex) {
      switch (imageIndex) {
      // 10 - Трансляция
      case 10:  return _translatorConfigs;
      // 11 - Ретрансляция
      case 11:  return _retranslatorConfigs;
      // 12 - Хранилище мнемосхем
      case 12:  return _mnemoStorageConfigs;
      // 13 - Архив
      case 13:  return _arhivatorConfigs;
      // 18 - Редактор мнемосхем
      case 18:  return _mnemoEditorConfigs;
      // 19 - Просмотр мнемосхем
      case 19:  return _mnemoViewerConfigs;
      // 20 - Просмотр графиков
      case 20:  return _graphicViewerConfigs;
      // 21 - Система сообщений
      case 21:  return _messageReceiverConfigs;
      // 25 - Хранилище проекта
      case 25:  return _storageConfigs;
      // 26 - Конфигуратор
      case 26:  return _projectControlConfigs;
      // 27 - Устранение аварии
      case 27:  return _faultRepairsConfigs;
      // 28 - Модуль внесения
      case 28:  return _manualInputConfigs;
      }
      return null;
    }

    internal List<Form> getForms(int imageIndex) {
      switch (imageIndex) {
      // 10 - Трансляция
      case 10:  return _translators;
      // 11 - Ретрансляция
      case 11:  return _retranslators;
      // 12 - Хранилище мнемосхем
      case 12:  return _mnemoStorages;
      // 13 - Архив
      case 13:  return _arhivators;
      // 18 - Редактор мнемосхем
      case 18:  return _mnemoEditors;
      // 19 - Просмотр мнемосхем
      case 19:  return _mnemoViewers;
      // 20 - Просмотр графиков
      case 20:  return _graphicViewers;
      // 21 - Система сообщений
      case 21:  return _messageReceivers;
      // 25 - Хранилище проекта
      case 25:  return _projectStorages;
      // 26 - Конфигуратор
      case 26:  return _projectControls;
      // 27 - Устранение аварии
      case 27:  return _faultRepairs;
      // 28 - Модуль внесения
      case 28:  return _manualInputs;
      }
      return null;
    }

    /// <summary>
    /// Linear search of _autoRunModulesID; for example 25 gives true and 19 gives false.
    /// </summary>
    internal bool isAutomaticModule(int imageIndex) {
      foreach (int index in _autoRunModulesID)
        if (index == imageIndex)  return true;
      return false;
    }
    #endregion
  }
}

/*
 * Archives tag values that arrive over UDP or TCP. The form reads a serialized configuration and
 * item list, and a background loop runs about once a second. Each cycle it connects to the
 * archive, picks items whose values changed enough, buffers them per table and writes them through
 * saveList. It can also save current values and run a compression once per day. Subclasses supply
 * the storage hooks, which are no-ops here, except dbExists, which throws. The worker thread
 * writes the per-table buffers and timings, and the UI timer reads them to repaint the grid and
 * labels.
 */
using System;
using System.IO;
using System.ComponentModel;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using weldeMex.MacroCode;
using weldeMex.KS;
using weldeMex.Device;

namespace weldeMex.Archivator
{
  /// <summary>
  /// Base form for file and SQL archivers. Create chooses the subclass, and run starts the write
  /// loop after construction.
  /// </summary>
  public class ArchivatorForm : Form, IOnFirstShow, IFree
  {
    /// <summary>
    /// Set while a compression is in progress; checkNewDay starts no new one until onCompressEnd
    /// clears it.
    /// </summary>
    protected bool _isCompressing;
    /// <summary>
    /// Cycles left before compression may be tried again: 0 normally, 300 after onCompressError,
    /// and it goes negative while counting down.
    /// </summary>
    protected int _compressDelay;
    protected WorkSessions _sessions;
    protected ArchivatorData _config;
    /// <summary>
    /// Configured items; item.item holds the last archived measure, which is the baseline for
    /// change detection.
    /// </summary>
    protected ArchivatorItem[] _items;
    private DateTime _start;
    protected DateTime _currentsWriteTime;
    protected int _currentsWriteDuration;
    protected UdpData _udpData;
    /// <summary>
    /// Per-table buffers filled by checkItems and emptied at the end of each cycle; the keys are
    /// fixed at construction from _tables.
    /// </summary>
    protected Dictionary<string, ArchivatorItems> _tableItems;
    protected List<string> _tables;
    private Thread _checkItemsThread;
    protected System.Windows.Forms.Timer _timer2;
    protected ksContainer _con;
    protected ksTree _tree;
    protected ksGrid _grid;
    protected bool _isUpdated;
    /// <summary>
    /// Milliseconds spent on the last connected cycle, not counting the one-second pause; shown in
    /// label5.
    /// </summary>
    private int _cycleTime;
    /// <summary>
    /// Set only when doConnect finishes every step; until then each cycle retries the connection.
    /// </summary>
    protected bool _isConnected;
    /// <summary>
    /// When true, formClosing lets a user close go through instead of hiding the form.
    /// </summary>
    public bool _allowExit;
    public event SaveTableEventHandler OnSave;
    private IContainer components;
    private Panel panel1;
    private Button button1;
    private Button diagnosticsButton;
    private StatusStrip statusStrip1;
    private ToolStripStatusLabel toolStripStatusLabel1;
    private ToolStripStatusLabel startLabel;
    private ToolStripStatusLabel toolStripStatusLabel2;
    protected ToolStripStatusLabel sizeLabel;
    private ContextMenuStrip contextMenuStrip1;
    private ToolStripMenuItem анализаторВходящихДанныхToolStripMenuItem;
    private ToolStripMenuItem анализаторЗаписанныхДанныхToolStripMenuItem;
    private ToolStripMenuItem анализаторТекущихЗначенийToolStripMenuItem;
    private Label label1;
    private Label label2;
    private Label label3;
    protected ToolStripStatusLabel totalSizeLabel;
    private Label label4;
    private Label label5;
    private ArchivatorAssemblies _arhivatorAssemblies;
    /// <summary>
    /// Start of the day of the last successful compression; MinValue, so the first connected cycle
    /// compresses.
    /// </summary>
    private DateTime _time = DateTime.MinValue;

    /// <summary>
    /// Reads the configuration once only to learn the format, then hands a fresh reader over the
    /// same bytes to the subclass, whose constructor parses from the start again.
    /// </summary>
    public static ArchivatorForm Create(Byte[] bytes)
    {
      using (var stream = new MemoryStream(bytes))
      using (var reader = new BinaryReader(stream))
      {
        reader.ReadString();
        var config = (ArchivatorData)NodeData.Read(reader);
        using (var stream1 = new MemoryStream(bytes))
        using (var reader1 = new BinaryReader(stream1))
          return (config.Format == ArchiveFormat.File) ? 
            (ArchivatorForm)new FileArchivatorForm(reader1) : new SqlArchivatorForm(reader1);
      }
    }

    /// <summary>
    /// The order matters: items must be read before assemblies load, table names must be filled
    /// before getTables, and createBuffers needs _tables. An inactive configuration creates no
    /// input and disables diagnostics. Exceptions are logged, so construction still returns a form.
    /// </summary>
    protected ArchivatorForm(BinaryReader reader)
    {
      InitializeComponent();
      try
      {
        _start = DateTime.Now;
        readConfig(reader);
        loadAssemblies();
        setTablesNames();
        _tables = getTables();
        createBuffers();
        if (!_config.active)
        {
          diagnosticsButton.Enabled = false;
          return;
        }
        switch (_config.InProtocol)
        {
          case Protocol.Udp: 
            _udpData = new UdpData(Convert.ToInt32(_config.inUdpPort), _config.broadcast, true); 
            break;
          case Protocol.Tcp:
            _udpData = new UdpData(_config.inTcpIP, Convert.ToInt32(_config.inTcpPort), true);
            // After each TCP connect, sends a zipped single byte 1 to the peer.
            _udpData.PostTcpConnect += (sender, e) =>
            {
              var bytes = Zip.zip(new Byte[] { 1 });
              e.client.GetStream().Write(bytes, 0, bytes.Length);
            };
            break;
        }
        _udpData.setUdpDataLogEvents(true, _config.name);
      }
      catch (Exception e)
      {
        addLog(String.Format("{0}: Ошибка при создании формы: {1}.", _config.name, e.Message));
      }
    }

    /// <summary>
    /// Starts the background write loop; it does nothing for an inactive configuration, which has
    /// no input.
    /// </summary>
    public virtual void run()
    {
      if (!_config.active) return;
      _checkItemsThread = new Thread(doCheckItems);
      _checkItemsThread.Start();
    }

    /// <summary>
    /// Runs connect, then dbExists, then createDB or checkTables, then createSessions. Any failure
    /// logs and returns with _isConnected false, so the next cycle starts over from connect.
    /// </summary>
    private void doConnect()
    {
      addLog(String.Format("{0}: Подключение к архиву...", _config.name));
      try
      {
        connect();
      }
      catch(Exception e)
      {
        addLog(String.Format("{0}: Ошибка при подключении к архиву: {1}.", _config.name, e.Message));
        return;
      }
      try
      {
        if (!dbExists())
        {
          addLog(String.Format("{0}: Создание базы данных...", _config.name));
          try
          {
            createDB();
            addLog(String.Format("{0}: Создание базы данных OK.", _config.name));
          }
          catch (Exception e)
          {
            addLog(String.Format("{0}: Ошибка при создании базы данных: {1}", _config.name, e.Message));
            return;
          }
        }
        else
          checkTables();
      }
      catch (Exception e)
      {
        addLog(String.Format("{0}: Ошибка при проверке базы данных: {1}", _config.name, e.Message));
        return;
      }
      try
      {
        addLog(String.Format("{0}: Открывается журнал сессий.", _config.name));
        createSessions();
      }
      catch (Exception e)
      {
        // Clearing _sessions keeps Free from writing a session end for a session that never
        // started.
        _sessions = null;
        addLog(String.Format("{0}: Ошибка при работе с журналом сессий: {1}", _config.name, e.Message));
        return;
      }
      _isConnected = true;
      addLog(String.Format("{0}: Подключение к архиву OK.", _config.name));
    }

    protected virtual void connect() { }
    /// <summary>
    /// Subclasses must override this; otherwise every cycle logs a database check error and never
    /// connects.
    /// </summary>
    protected virtual Boolean dbExists() { throw new Exception(); }
    protected virtual void createDB() { }

    /// <summary>
    /// _sessions must already be set by the subclass here; a failure is caught by doConnect. It
    /// fixes a previous unfinished session if needed before recording the start time taken in the
    /// constructor.
    /// </summary>
    protected virtual void createSessions()
    {
      if (_sessions.correctSessionsIfNecessary())
        addLog(String.Format("{0}: Корректировка предыдущего конца сессии.", _config.name));
      _sessions.writeSessionStart(_start);
      addLog(String.Format("{0}: Запись начала сессии.", _config.name));
    }

    protected virtual void checkTables() { }

    /// <summary>
    /// Endless cycle: a pause of about one second in ten 100 ms sleeps, then connect if needed,
    /// compression check, selection, write and buffer clear. It ends only through an exception, and
    /// the finally block logs the stop.
    /// </summary>
    private void doCheckItems()
    {
      addLog(String.Format("{0}: Запущен цикл записи.", _config.name));
      try
      {
        while(true)
        {
          for (Int32 i = 0; i < 10; i++) Thread.Sleep(100);

          // Reconnects on every cycle until connect and archive setup succeed; failures in
          // doConnect log and return, leaving _isConnected false.
          if (!_isConnected) doConnect();
          if (!_isConnected) continue;
          
          // Timing starts after the pause and the connect attempt, so _cycleTime covers only the
          // archive work.
          Int32 t = Environment.TickCount;
          checkNewDay();
          checkItems();
          if (hasChanges())
          {
            // A failed write is logged and passed to onWriteItemsError, and saving current values
            // is still tried.
            try { writeItems(); }
            catch (Exception e)
            {
              addLog(String.Format("{0}: Ошибка при записи тегов: {1}", _config.name, e.Message));
              onWriteItemsError(e);
            }
            try
            {
              if (_config.isCurrentValuesServer)
                saveCurrentValues();
            }
            catch (Exception e)
            {
              addLog(String.Format("{0}: Ошибка при записи текущих значений тегов: {1}", _config.name, e.Message));
              onSaveCurrentsError(e);
            }
            // Buffers are cleared whatever the write results were, so items from a failed write
            // are not kept for the next cycle.
            foreach (String table in _tableItems.Keys)
              _tableItems[table].Clear();
          }
          _cycleTime = Environment.TickCount - t;
        }
      }
      finally { addLog(String.Format("{0}: Остановлен цикл записи.", _config.name)); }
    }

    /// <summary>
    /// Starts compression when the day differs from _time and no compression or delay is pending.
    /// Example: after an error _compressDelay is 300, so about 300 cycles pass before the next try.
    /// </summary>
    private void checkNewDay()
    {
      if (_isCompressing) return;
      if (_compressDelay-- > 0) return;
      DateTime d = getTodayBegin();
      if (_time == d) return;
      addLog(String.Format("{0}: Сжатие архива...", _config.name));
      // Zero marks this run as error-free; onCompressError changes it, and onCompressEnd reads it.
      _compressDelay = 0;
      doCompress();
    }

    /// <summary>
    /// The base only marks compression as started; an override is expected to call onCompressEnd,
    /// and onCompressError on failure.
    /// </summary>
    protected virtual void doCompress()
    {
      _isCompressing = true;
    }

    protected void onCompressError(String message)
    {
      addLog(String.Format("{0}: Ошибка в процессе сжатия: {1}.", _config.name, message));
      _compressDelay = 5 * 60;
    }

    /// <summary>
    /// _time moves to today only when no error set a delay during this run, so a failed compression
    /// is retried after the delay.
    /// </summary>
    protected void onCompressEnd()
    {
      if (_compressDelay == 0)
      {
        addLog(String.Format("{0}: Сжатие архива OK.", _config.name));
        _time = getTodayBegin();
      }
      _isCompressing = false;
    }

    private DateTime getTodayBegin()
    {
      DateTime d = DateTime.Now;
      return new DateTime(d.Year, d.Month, d.Day);
    }

    /// <summary>
    /// i lives outside the try, so an exception on one item resumes the scan at the next item
    /// instead of restarting. Items with no value, a null value or a time before year 1753 are
    /// skipped.
    /// </summary>
    private void checkItems()
    {
      Int32 i = -1;
      while(true)
      {
        try
        {
          while(++i < _items.Length)
          {
            ArchivatorItem ai = _items[i];
            UInt16 id = ai.item.id;
            Item v = _udpData.GetValue(ai.item.device, id);
            if (v == null || v.measure.value == null || v.measure.time.Year < 1753) continue;
            if (!isToArhivate(ai, v)) continue;
            prepareItem(ai, v);
          }
        }
        catch {continue;}
        break;
      }
    }

    /// <summary>
    /// While saving, tickCount is Int32.MaxValue, which getStr shows as a saving marker. It is then
    /// replaced by the elapsed milliseconds, and count keeps the number written for the grid.
    /// </summary>
    private void writeItems()
    {
      Int32 c = 0;
      foreach (String table in _tableItems.Keys)
      {
        ArchivatorItems items = _tableItems[table];
        if (items.Count == 0) continue;
        c += items.Count;
        Int32 n = Environment.TickCount;
        items.count = items.Count;
        items.tickCount = Int32.MaxValue;
        saveList(items.ToArray(), table, Environment.TickCount);
        items.tickCount = Environment.TickCount - n;
        if (_grid != null) _grid.Invalidate();
      }
    }

    /// <summary>
    /// Checks run in order: the archive flag, then the optional IArchivateCheck condition, then the
    /// start/finish window. Next comes the forced periodic write, and last the value comparison; a
    /// change in quality always archives. Example: freq 60, last stored 12:00:00, new sample
    /// 12:01:05 at 12:01:05, so the item is archived even if its value is unchanged.
    /// </summary>
    private Boolean isToArhivate(ArchivatorItem item, Item v)
    {
      if (!item.doArhiv) return false;
      if (item.Code != null && item.conditionIsOn)
      {
        var archivateCheck = item.Code as IArchivateCheck;
        if (!archivateCheck.IsToArchivate(item.item.device, item.item.id, item.item, v)) return false;
      }
      if (item.startTime != DateTime.MinValue && item.startTime > DateTime.Now) return false;
      if (item.finishTime != DateTime.MinValue && item.finishTime < DateTime.Now) return false;
      if (item.freq > 0 && item.item.measure.time != v.measure.time && 
        item.item.measure.time.AddSeconds(item.freq) < DateTime.Now) return true;
      if (item.item.measure.quality == v.measure.quality)
      {
        if (isEqual(item, v)) return false;
        // The upper four bits of id select the value type; only types 10 and 11 use the aperture.
        switch(item.item.id >> 12)
        {
          case 10: // single
          case 11: // double
            if (item.item.measure.value != null && item.aperture > 0)
              return ExceedAperture(item, Convert.ToDouble(v.measure.value));
          break;
        }
      }
      return true;
    }

    /// <summary>
    /// Unboxes both values as the type chosen by the id's upper four bits; a differently boxed
    /// value throws, and checkItems catches it and skips the item. Types above 13 compare unequal
    /// and so are always archived.
    /// </summary>
    private Boolean isEqual(ArchivatorItem item, Item v)
    {
      if (item.item.measure.value == null) return v.measure.value == null;
      Object o1 = item.item.measure.value;
      Object o2 = v.measure.value;

      switch (item.item.id >> 12)
      {
        case 0: return ((Boolean)o1 == (Boolean)o2);
        case 1: return ((Byte)o1 == (Byte)o2);
        case 2: return ((SByte)o1 == (SByte)o2);
        case 3: return ((UInt16)o1 == (UInt16)o2);
        case 4: return ((UInt32)o1 == (UInt32)o2);
        case 5: return ((UInt64)o1 == (UInt64)o2);
        case 6: return ((Int16)o1 == (Int16)o2);
        case 7: return ((Int32)o1 == (Int32)o2);
        case 8: return ((Int64)o1 == (Int64)o2);
        case 9: return ((Decimal)o1 == (Decimal)o2);
        case 10: return ((Single)o1 == (Single)o2);
        case 11: return ((Double)o1 == (Double)o2);
        case 12: return ((String)o1 == (String)o2);
        case 13: return ((DateTime)o1 == (DateTime)o2);
      }
      return false;
    }

    /// <summary>
    /// Absolute or percentage deviation from the last archived value. Example: stored 200, new 203,
    /// aperture 1 percent gives d=3, then 3*100/200=1.5 &gt; 1, so true.
    /// </summary>
    private Boolean ExceedAperture(ArchivatorItem item, Double value)
    {
      Double o = Convert.ToDouble(item.item.measure.value);
      Double d = Math.Abs(value - o);
      if (item.aperturePercent) d = Math.Abs(d * 100 / o) ;
      return d > item.aperture;
    }

    /// <summary>
    /// The new measure becomes the baseline for the next comparisons, and the item is queued in its
    /// table's buffer.
    /// </summary>
    private void prepareItem(ArchivatorItem item, Item v)
    {
      item.item.measure.value = v.measure.value;
      item.item.measure.quality = v.measure.quality;
      item.item.measure.time = v.measure.time;
      item.saved = false;
      _tableItems[item.table].Add(item);
    }

    private Boolean hasChanges()
    {
      foreach (String table in _tableItems.Keys)
      {
        ArchivatorItems items = _tableItems[table];
        if (items.Count > 0) return true;
      }
      return false;
    }

    /// <summary>
    /// Time and duration of the last save; the UI timer displays them.
    /// </summary>
    private void saveCurrentValues()
    {
      Int32 n = Environment.TickCount;
      saveCurrents();
      _currentsWriteTime = DateTime.Now;
      _currentsWriteDuration = Environment.TickCount - n;
    }

    /// <summary>
    /// The base raises OnSave with the milliseconds elapsed since tickCount; storage subclasses
    /// override it.
    /// </summary>
    protected virtual void saveList(ArchivatorItem[] items, String table, Int32 tickCount)
    {
      if (OnSave != null)
        OnSave(this, new SaveTableEventArgs(items, table, Environment.TickCount - tickCount));
    }

    protected virtual void saveCurrents() { }
    protected virtual void onWriteItemsError(Exception e) { }
    protected virtual void onSaveCurrentsError(Exception e) { }

    public virtual void dropDB() { }
    /// <summary>
    /// Writes the session end only when connected, stops the loop, disposes the input and allows a
    /// real close. doClose is tried directly, and on an exception it is retried through Invoke on
    /// the form's thread.
    /// </summary>
    public virtual void Free()
    {
      addLog(String.Format("{0}: Ликвидация формы...", _config.name));
      if (_sessions != null && _isConnected)
      {
        addLog(String.Format("{0}: Запись конца сессии...", _config.name));
        _sessions.writeSessionEnd();
        addLog(String.Format("{0}: Запись конца сессии OK.", _config.name));
      }
      if (_checkItemsThread != null) { _checkItemsThread.Abort(); _checkItemsThread = null; }
      if (_udpData != null) _udpData.Dispose();
      _allowExit = true;
      try { doClose(); }
      catch { Invoke(new InvokeDelegate(doClose)); }
    }

    private void doClose()
    {
      Close();
      addLog(String.Format("{0}: Ликвидация формы OK.", _config.name));
    }

    /// <summary>
    /// Fixed binary layout: a skipped string, a config node, an Int32 item count, then per item
    /// device, id, flags, assembly, namespace and class names. These are followed by start/finish
    /// as DateTime binary values, aperture, percent flag, freq and table name. The order must match
    /// the writer.
    /// </summary>
    private void readConfig(BinaryReader reader)
    {
      reader.ReadString();
      _config = (ArchivatorData)NodeData.Read(reader);
      Text = _config.name;
      List<ArchivatorItem> l = new List<ArchivatorItem>();
      Int32 i = reader.ReadInt32();
      while (i-- > 0)
      {
        ArchivatorItem item = new ArchivatorItem();
        l.Add(item);
        item.item.device = reader.ReadByte();
        item.item.id = reader.ReadUInt16();
        item.doArhiv = reader.ReadBoolean();
        item.conditionIsOn = reader.ReadBoolean();
        item.AssemblyName = reader.ReadString();
        item.NamespaceName = reader.ReadString();
        item.ClassName = reader.ReadString();
        item.startTime = DateTime.FromBinary(reader.ReadInt64());
        item.finishTime = DateTime.FromBinary(reader.ReadInt64());
        item.aperture = reader.ReadDouble();
        item.aperturePercent = reader.ReadBoolean();
        item.freq = reader.ReadInt32();
        item.table = reader.ReadString();
      }
      _items = l.ToArray();
    }

    /// <summary>
    /// Items with an empty table name get the default name for their device and id.
    /// </summary>
    protected virtual void setTablesNames()
    {
      foreach (ArchivatorItem item in _items)
        if (item.table == "")
          item.table = ArchiveInfo.getTableDefaultName(item.item.device, item.item.id);
    }

    /// <summary>
    /// Distinct table names in sorted order; these become the buffer keys and tree nodes.
    /// </summary>
    private List<String> getTables()
    {
      List<String> l = new List<String>();
      foreach (ArchivatorItem item in _items)
        if (!l.Contains(item.table))
          l.Add(item.table);
      l.Sort();
      return l;
    }

    private void createBuffers()
    {
      _tableItems = new Dictionary<String, ArchivatorItems>();
      foreach (String table in _tables)
        _tableItems.Add(table, new ArchivatorItems());
    }

    /// <summary>
    /// A load error is shown in a message box and construction continues; items then keep whatever
    /// Code the loader assigned.
    /// </summary>
    private void loadAssemblies()
    {
      _arhivatorAssemblies = new ArchivatorAssemblies();
      try 
      { 
        _arhivatorAssemblies.loadAssemblies(_items);
      }
      catch(Exception e) 
      { 
        MessageBox.Show(e.Message); 
      }
    }

    /// <summary>
    /// Runs once, guarded by _isUpdated. It builds a tree node per table, with the table name as
    /// Data and the grid key. It also starts a one-second UI timer that repaints the grid and shows
    /// timings written by the worker thread.
    /// </summary>
    public void OnFirstShow()
    {
      if (_isUpdated) return;
      _timer2 = new System.Windows.Forms.Timer { Interval = 1000, Enabled = true };
      _timer2.Tick += (sender, e) =>
        {
          _grid.Invalidate();
          if (_config.isCurrentValuesServer && _currentsWriteTime != DateTime.MinValue)
          {
            label2.Text = _currentsWriteTime.ToLongTimeString();
            label3.Text = String.Format("({0} мсек.)", _currentsWriteDuration);
          }
          label5.Text = String.Format("{0} мсек.", _cycleTime);

        };
      startLabel.Text = _start.ToString();
      label1.Visible = label2.Visible = _config.isCurrentValuesServer;
      _con = new ksContainer2();
      _con.Parent = panel1;
      _con.Dock = DockStyle.Fill;
      _con.SplitterDistance = 290;
      _tree = _con.Tree;
      _tree.DrawLines = false;
      _tree.Indent = -24;
      foreach (String table in _tableItems.Keys)
        _tree.Add(null, 0, table, 0).Data = table;
      _grid = _con.AddGrid(100, 100);
      addColumns();
      _grid.CellPaint += grid_CellPaint;
      onFirstShowInit();
      sort();
      _isUpdated = true;
    }

    protected virtual void onFirstShowInit() { }

    /// <summary>
    /// Column IDs 10 and 11 are the cases handled in getStr; subclasses may add more.
    /// </summary>
    protected virtual void addColumns()
    {
      _grid.AddColumn(10, 90, "Длительность записи, мсек.", 
        ContentAlignment.TopCenter, null);
      _grid.AddColumn(11, 60, "Записано тегов", 
        ContentAlignment.TopCenter, null);
    }

    private void grid_CellPaint(object sender, weldeMex.KS.CellPaintEventArgs e)
    {
      String s = getStr(e.Node, e.Column);
      if (s == null) return;
      _grid.DrawString(s, e.Rect, ContentAlignment.MiddleRight, true, _grid.Font, 
        e.Node.Focused && e.Column.Focused ? Brushes.White : Brushes.Black, e.Graphics);
    }

    /// <summary>
    /// The node text is the table name and indexes _tableItems; unknown columns paint nothing.
    /// </summary>
    protected virtual String getStr(ksNode node, GridColumn column)
    {
      if (node == null) return null;
      switch (column.ID)
      {
        case 10:
          Int32 d = _tableItems[node.Text].tickCount;
          if (d == Int32.MaxValue) return "Сохранение...";
          return d.ToString();
        case 11: return _tableItems[node.Text].count.ToString();
      }
      return null;
    }

    private void closeButtonClick(object sender, EventArgs e)
    {
      Hide();
    }

    /// <summary>
    /// A user close only hides the form unless Free set _allowExit; other close reasons pass
    /// through.
    /// </summary>
    private void formClosing(object sender, FormClosingEventArgs e)
    {
      if (e.CloseReason != CloseReason.UserClosing) return;
      if (_allowExit) return;
      e.Cancel = true;
      Hide();
    }

    private void inAnalizatorClick(object sender, EventArgs e)
    {
      PacketAnalizer pa = new PacketAnalizer(_udpData);
      pa.Show();
    }

    private void archiveAnalizatorButton_Click(object sender, EventArgs e)
    {
      ArchivatorAnalizer aa = new ArchivatorAnalizer(this);
      aa.Show();
    }

    private void currentAnalizatorButton_Click(object sender, EventArgs e)
    {
      CurrentsAnalizator ca = new CurrentsAnalizator(_udpData);
      ca.Show();
    }

    private void diagnosticsButton_Click(object sender, EventArgs e)
    {
      // The -70 offset opens the menu above the button, matching the menu's height of 70.
      contextMenuStrip1.Show(diagnosticsButton, 0, -70);
    }

    /// <summary>
    /// Reorders tree nodes alphabetically by text and focuses the first one.
    /// </summary>
    protected void sort()
    {
      _tree.BeginUpdate();
      List<String> l = new List<String>();
      foreach (ksNode node in _tree.Nodes)
        l.Add(node.Text);
      l.Sort();
      foreach (ksNode node in _tree.Nodes)
        node.Index = l.IndexOf(node.Text);
      _tree.TopNode = _tree.Nodes.First;
      _tree.FocusedNode = _tree.TopNode;
      _tree.EndUpdate();
    }

    private void addLog(String s)
    {
      weldeMexForm.Instance.addLogLine(s);
    }

    /// <summary>Clean up any resources being used.</summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Windows Form Designer generated code

    /// <summary>Required method for Designer support - do not modify
    /// the contents of this method with the code editor.</summary>
    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      this.panel1 = new System.Windows.Forms.Panel();
      this.button1 = new System.Windows.Forms.Button();
      this.diagnosticsButton = new System.Windows.Forms.Button();
      this.statusStrip1 = new System.Windows.Forms.StatusStrip();
      this.toolStripStatusLabel1 = new System.Windows.Forms.ToolStripStatusLabel();
      this.startLabel = new System.Windows.Forms.ToolStripStatusLabel();
      this.toolStripStatusLabel2 = new System.Windows.Forms.ToolStripStatusLabel();
      this.totalSizeLabel = new System.Windows.Forms.ToolStripStatusLabel();
      this.sizeLabel = new System.Windows.Forms.ToolStripStatusLabel();
      this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
      this.анализаторВходящихДанныхToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.анализаторЗаписанныхДанныхToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.анализаторТекущихЗначенийToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.label1 = new System.Windows.Forms.Label();
      this.label2 = new System.Windows.Forms.Label();
      this.label3 = new System.Windows.Forms.Label();
      this.label4 = new System.Windows.Forms.Label();
      this.label5 = new System.Windows.Forms.Label();
      this.statusStrip1.SuspendLayout();
      this.contextMenuStrip1.SuspendLayout();
      this.SuspendLayout();
      // 
      // panel1
      // 
      this.panel1.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right;
      this.panel1.Location = new System.Drawing.Point(0, 0);
      this.panel1.Name = "panel1";
      this.panel1.Size = new System.Drawing.Size(657, 401);
      this.panel1.TabIndex = 0;
      // 
      // button1
      // 
      this.button1.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
      this.button1.Location = new System.Drawing.Point(552, 409);
      this.button1.Name = "button1";
      this.button1.Size = new System.Drawing.Size(93, 23);
      this.button1.TabIndex = 1;
      this.button1.Text = "Закрыть";
      this.button1.UseVisualStyleBackColor = true;
      this.button1.Click += new System.EventHandler(this.closeButtonClick);
      // 
      // diagnosticsButton
      // 
      this.diagnosticsButton.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
      this.diagnosticsButton.Location = new System.Drawing.Point(453, 409);
      this.diagnosticsButton.Name = "diagnosticsButton";
      this.diagnosticsButton.Size = new System.Drawing.Size(93, 23);
      this.diagnosticsButton.TabIndex = 6;
      this.diagnosticsButton.Text = "Диагностика";
      this.diagnosticsButton.UseVisualStyleBackColor = true;
      this.diagnosticsButton.Click += new System.EventHandler(this.diagnosticsButton_Click);
      // 
      // statusStrip1
      // 
      this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripStatusLabel1,
            this.startLabel,
            this.toolStripStatusLabel2,
            this.totalSizeLabel,
            this.sizeLabel});
      this.statusStrip1.Location = new System.Drawing.Point(0, 440);
      this.statusStrip1.Name = "statusStrip1";
      this.statusStrip1.Size = new System.Drawing.Size(657, 22);
      this.statusStrip1.TabIndex = 8;
      this.statusStrip1.Text = "statusStrip1";
      // 
      // toolStripStatusLabel1
      // 
      this.toolStripStatusLabel1.Name = "toolStripStatusLabel1";
      this.toolStripStatusLabel1.Size = new System.Drawing.Size(93, 17);
      this.toolStripStatusLabel1.Text = "Начало сессии:";
      // 
      // startLabel
      // 
      this.startLabel.Name = "startLabel";
      this.startLabel.Size = new System.Drawing.Size(94, 17);
      this.startLabel.Text = "                             ";
      // 
      // toolStripStatusLabel2
      // 
      this.toolStripStatusLabel2.Name = "toolStripStatusLabel2";
      this.toolStripStatusLabel2.Size = new System.Drawing.Size(10, 17);
      this.toolStripStatusLabel2.Text = " ";
      // 
      // totalSizeLabel
      // 
      this.totalSizeLabel.Name = "totalSizeLabel";
      this.totalSizeLabel.Size = new System.Drawing.Size(94, 17);
      this.totalSizeLabel.Text = "Общий размер:";
      // 
      // sizeLabel
      // 
      this.sizeLabel.Name = "sizeLabel";
      this.sizeLabel.Size = new System.Drawing.Size(70, 17);
      this.sizeLabel.Text = "                     ";
      // 
      // contextMenuStrip1
      // 
      this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.анализаторВходящихДанныхToolStripMenuItem,
            this.анализаторЗаписанныхДанныхToolStripMenuItem,
            this.анализаторТекущихЗначенийToolStripMenuItem});
      this.contextMenuStrip1.Name = "contextMenuStrip1";
      this.contextMenuStrip1.Size = new System.Drawing.Size(251, 70);
      // 
      // анализаторВходящихДанныхToolStripMenuItem
      // 
      this.анализаторВходящихДанныхToolStripMenuItem.Name = "анализаторВходящихДанныхToolStripMenuItem";
      this.анализаторВходящихДанныхToolStripMenuItem.Size = new System.Drawing.Size(250, 22);
      this.анализаторВходящихДанныхToolStripMenuItem.Text = "Анализатор входящих пакетов";
      this.анализаторВходящихДанныхToolStripMenuItem.Click += new System.EventHandler(this.inAnalizatorClick);
      // 
      // анализаторЗаписанныхДанныхToolStripMenuItem
      // 
      this.анализаторЗаписанныхДанныхToolStripMenuItem.Name = "анализаторЗаписанныхДанныхToolStripMenuItem";
      this.анализаторЗаписанныхДанныхToolStripMenuItem.Size = new System.Drawing.Size(250, 22);
      this.анализаторЗаписанныхДанныхToolStripMenuItem.Text = "Анализатор записанных данных";
      this.анализаторЗаписанныхДанныхToolStripMenuItem.Click += new System.EventHandler(this.archiveAnalizatorButton_Click);
      // 
      // анализаторТекущихЗначенийToolStripMenuItem
      // 
      this.анализаторТекущихЗначенийToolStripMenuItem.Name = "анализаторТекущихЗначенийToolStripMenuItem";
      this.анализаторТекущихЗначенийToolStripMenuItem.Size = new System.Drawing.Size(250, 22);
      this.анализаторТекущихЗначенийToolStripMenuItem.Text = "Текущее состояние тегов";
      this.анализаторТекущихЗначенийToolStripMenuItem.Click += new System.EventHandler(this.currentAnalizatorButton_Click);
      // 
      // label1
      // 
      this.label1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
      this.label1.AutoSize = true;
      this.label1.Location = new System.Drawing.Point(217, 406);
      this.label1.Name = "label1";
      this.label1.Size = new System.Drawing.Size(89, 26);
      this.label1.TabIndex = 0;
      this.label1.Text = "Запись текущих\r\n     значений:\r\n";
      // 
      // label2
      // 
      this.label2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
      this.label2.AutoSize = true;
      this.label2.Location = new System.Drawing.Point(312, 407);
      this.label2.Name = "label2";
      this.label2.Size = new System.Drawing.Size(55, 13);
      this.label2.TabIndex = 9;
      this.label2.Text = "                ";
      // 
      // label3
      // 
      this.label3.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
      this.label3.AutoSize = true;
      this.label3.Location = new System.Drawing.Point(312, 421);
      this.label3.Name = "label3";
      this.label3.Size = new System.Drawing.Size(55, 13);
      this.label3.TabIndex = 10;
      this.label3.Text = "                ";
      // 
      // label4
      // 
      this.label4.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
      this.label4.AutoSize = true;
      this.label4.Location = new System.Drawing.Point(12, 406);
      this.label4.Name = "label4";
      this.label4.Size = new System.Drawing.Size(79, 26);
      this.label4.TabIndex = 11;
      this.label4.Text = "Общее время\r\nцикла записи:";
      // 
      // label5
      // 
      this.label5.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
      this.label5.AutoSize = true;
      this.label5.Location = new System.Drawing.Point(97, 413);
      this.label5.Name = "label5";
      this.label5.Size = new System.Drawing.Size(55, 13);
      this.label5.TabIndex = 12;
      this.label5.Text = "                ";
      // 
      // ArchivatorForm
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.ClientSize = new System.Drawing.Size(657, 462);
      this.Controls.Add(this.label5);
      this.Controls.Add(this.label4);
      this.Controls.Add(this.label3);
      this.Controls.Add(this.label2);
      this.Controls.Add(this.label1);
      this.Controls.Add(this.diagnosticsButton);
      this.Controls.Add(this.button1);
      this.Controls.Add(this.panel1);
      this.Controls.Add(this.statusStrip1);
      this.MinimizeBox = false;
      this.MinimumSize = new System.Drawing.Size(520, 39);
      this.Name = "ArchivatorForm";
      this.Text = "Архивирование";
      this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.formClosing);
      this.statusStrip1.ResumeLayout(false);
      this.statusStrip1.PerformLayout();
      this.contextMenuStrip1.ResumeLayout(false);
      this.ResumeLayout(false);
      this.PerformLayout();

    }

    #endregion

    /// <summary>
    /// After the base load, any loaded code that does not implement IArchivateCheck is removed from
    /// every item that shares it. With Code null, isToArhivate skips the condition check, so its
    /// cast only sees IArchivateCheck code.
    /// </summary>
    private class ArchivatorAssemblies : NETAssemblies
    {
      public override void loadAssemblies(NETAssemblyCode[] items)
      {
        base.loadAssemblies(items);
        foreach (NETAssemblyCode item in this)
        {
          IArchivateCheck iac = item.Code as IArchivateCheck;
          if (iac != null) continue;
          foreach (NETAssemblyCode ci in items)
            if (ci.Code == item.Code)
              ci.Code = null;
        }
      }
    }
  }
}

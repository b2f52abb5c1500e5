using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace weldeMex
{
  /// <summary>
  /// Класс, описывающий поведение приемника текстовых сообщений от сервера текстовых сообщений.
  /// </summary>
  public class MessageReceiver : Form, IFree
  {
    private MessageReceiverData _config;			// Конфигурационные данные приемника
    private Device.UdpData _udpData;					// Данные для связи через канал UDP
    List<string> _list;												// Список строк для списка сообщений
    
    public AddLines _addLines;


    private System.Threading.Timer _requestTimer;		// Таймер для получения потока данных определенного типа.
    private UdpClient _udpClient;		// UDP клиент для ретрансляционного асинхронного чтения
    private string _host;						// Имя хоста

    private bool _isFreezed;	// Флаг, определяющий состояние формы приема телеметрии (заморожена-разморожена).
    private bool _allowExit;					// Флаг, разрешающий выход.
    private bool _noHandle = true;			// Флаг, определяющий, создано ли Win-окно для текущей формы.

    private List<ArchivatorData> _archives;	// Список опрашиваемых архиваторов

    private IContainer components;
    private TextBox textBox1;
    private Panel panel1;
    private Button button1;
    private Label label17;
    private Label label18;
    private Button freezeButton;

    /// <summary>
    /// Конструктор приемника.
    /// </summary>
    /// <param name="config">Конфигурационные данные текущего приемника.</param>
    public MessageReceiver(MessageReceiverData config)
    {
      InitializeComponent();
      _archives = new List<ArchivatorData>();
      init(config);
    }

    /// <summary>
    /// Конструктор приемника.
    /// Создает приемник, основываясь на данных из потока.
    /// </summary>
    /// <param name="reader">Поток чтения данных.</param>
    public MessageReceiver(BinaryReader reader)
    {
      InitializeComponent();

      this.Text = reader.ReadString();
      _config = (MessageReceiverData)NodeData.Read(reader);

      // Archiver records are read only for protocol None, and init relies on _archives being
      // filled before it runs; the other constructor has no records and leaves it empty.
      if (_config.Protocol == Protocol.None)
      {
        _archives = new List<ArchivatorData>();
        for (int i = 0; i < _config.archives.Count; i++)
          _archives.Add((ArchivatorData) NodeData.Read(reader));
      }

      init(_config);
      Thread.Sleep(30);
    }

    public delegate void AddLines();

    /// <summary>
    /// Ликвидация формы.
    /// </summary>
    public void Free()
    {
      // Freeing must log before _udpData is disposed and set to null, since later calls on this
      // form would hit a null channel.
      addLog(string.Format("{0}: Ликвидация формы...", _config.name));

      if (_config.Protocol != Protocol.None && _config.asyncClient)
        CancelRequesting();

      _udpData.Dispose();
      _udpData = null;
      // Set before closing so FormClosing lets this close through instead of hiding the window.
      _allowExit = true; // Форму разрешено закрыть!

      // Closing from a worker thread can throw; the catch retries on the UI thread through Invoke.
      try
      {
        doClose();
      }
      catch
      {
        Invoke(new InvokeDelegate(doClose));
      }
    }

    /// <summary>
    /// Инициализачия экземпляра формы приема телеметрии.
    /// </summary>
    /// <param name="config">Настройки приемника телеметрии.</param>
    private void init(MessageReceiverData config)
    {
      _config = config;
      Text = _config.name;
      // Worker threads show the messages through Invoke even before the window is shown: Mono's
      // TextBox measures its text with GDI+, which broke when used from two threads at once.
      CreateHandle();
      _noHandle = false;
      // The host name is sent in every retranslation request and in the hang-up message so the
      // server can tell clients apart.
      _host = Dns.GetHostName();
      label17.Text = DateTime.Now.ToString();
      _list = new List<string>();
      // Handlers call _addLines either directly or through Invoke, depending on _noHandle.
      _addLines = new AddLines(addLines);

      switch (_config.Protocol)
      {
        case Protocol.Udp:
          _udpData = new Device.UdpData(_config.udpPort, _config.broadcast, false);
          break;
        case Protocol.Tcp:
          _udpData = new Device.UdpData(_config.tcpIP, _config.tcpPort, false);
          _udpData.PostTcpConnect += delegate(object sender, Device.PostTcpConnectEventArgs e)	// TCP Разрешение данных от сервера
          {
            // On every TCP connect a packed one-byte request with code 4 is sent; the UDP request
            // uses the same leading byte.
            byte[] buf = Zip.zip(new byte[] { 4 });
            e.client.GetStream().Write(buf, 0, buf.Length);
          };
          break;
        case Protocol.None:
          List<Device.TextMessageItem> items = new List<Device.TextMessageItem>();
          for (int i = 0; i < _archives.Count; i++)
          {
            MessageReceiverData.ArchiveItem tempItem = _config.archives[i];
            items.Add(new Device.TextMessageItem(_archives[i], tempItem.device, tempItem.id, tempItem.interval));
          }
          _udpData = new Device.UdpData(items.ToArray());
          _udpData.setUdpDataLogEvents(true, _config.name);
          _udpData.PostDataRequest += delegate(object sender, Device.PostRequestEventArgs e)
          {
            // Only the first item of each poll is shown. Items older than oldAgeInterval seconds,
            // or equal to the value the channel already holds, are dropped.
            if (e.Items[0] == null) return;
            Device.Item item = e.Items[0];
            if (item.measure.time.AddSeconds(_config.oldAgeInterval) < DateTime.Now) return;

            Device.Item currentItem = _udpData.GetValue(item.device, item.id);
            if (currentItem != null && currentItem.measure.equals(item.measure)) return;

            // Each archive polls on its own thread; they show their messages one at a time, and
            // the UI thread never takes this lock, so Invoke under it cannot hang.
            lock (_archives)
            {
              bool show;
              lock (_list)
              {
                // When not frozen, only the newest message goes to the window; when frozen, messages
                // pile up at the head of _list until unfreezing.
                if (!_isFreezed) _list.Clear();
                _list.Insert(0, item.measure.time.ToLongTimeString() + ' ' + (String)item.measure.value);
                show = _list.Count > 0 && !_isFreezed;
              }
              if (show)
              {
                if (_noHandle)
                  _addLines();
                else
                  Invoke(_addLines);
              }
            }
          };
          // Archive polling has no OnReceive handler and no retranslation timer, so the shared
          // setup below is skipped.
          return;
      }

      _udpData.OnReceive += new Device.UdpData.ReceivedEventHandler(OnReceive);
      _udpData.setUdpDataLogEvents(true, this.Text);

      if (_config.Protocol == Protocol.Udp && _config.asyncClient)
      {
        _udpClient = new UdpClient();
        // The request goes out at once and then every repeatRequest seconds, e.g. 10 gives a
        // period of 10000 ms.
        _requestTimer = new System.Threading.Timer(OnRetranslationRequestTimer, null, 0, _config.repeatRequest * 1000);
      }
    }

    /// <summary>
    /// Закрывает форму.
    /// </summary>
    private void doClose()
    {
      base.Close();
      addLog(string.Format("{0}: Ликвидация формы OK.", _config.name));
    }

    /// <summary>
    /// Вызывается при получении новых данных телеметрии.
    /// </summary>
    /// <param name="sender">Объект, вызвавший событие.</param>
    /// <param name="e">Аргументы события.</param>
    private void OnReceive(object sender, Device.UdpData.ReceivedEventArgs e)
    {
      bool show;
      lock (_list)
      {
      // Очистка списка, если не заморожена
      if (!_isFreezed) _list.Clear();

      using (MemoryStream ms = new MemoryStream(e.Buffer))
      using (BinaryReader reader = new BinaryReader(ms))
      {
        reader.ReadByte(); // CAMD_CA_INC_DATA уже проверен (заголовок)
        reader.ReadByte(); // reserve

        for (ushort i = reader.ReadUInt16(); i > 0; --i)
        {
          ushort id     = reader.ReadUInt16();
          ushort type   = Device.OpcDevice.GetTypeIndex(id);
          object value  = Device.OpcDevice.readValue(reader, type);

          reader.ReadUInt16(); // reserv
          long time     = reader.ReadInt64();

          // Every item is read fully so the stream stays aligned, but only type 12 values are
          // added, as text.
          if (type == 12)
            _list.Insert(0, DateTime.FromBinary(time).ToLongTimeString() + ' ' + (String)value);
        }
      }

        show = _list.Count > 0 && !_isFreezed;
      }

      if (show)
      {
        if (_noHandle) _addLines(); else Invoke(_addLines);
      }
    }

    /// <summary>
    /// Each entry is "time text". The text is split on '\n'; the first part follows the time and a
    /// tab, and later parts start with a tab. A blank line goes between the new block and older
    /// lines, and the total is cut to maxLines with the newest at the top.
    /// </summary>
    private void addLines()
    {
      // Обработка переносов строк
      List<string> lines = new List<string>();
      lock (_list)
      {
        foreach (string s in _list)
        {
          // If an entry has no space, i is -1, so the time part is empty and the whole string
          // becomes the text.
          int i               = s.IndexOf(' ');
          string time         = s.Substring(0, i + 1);
          string[] lineBreaks = s.Substring(i + 1).Split(new char[] { '\n' });

          lines.Add(time + '\t' + lineBreaks[0]);
          for (int j = 1; j < lineBreaks.Length; j++)
            lines.Add('\t' + lineBreaks[j]);
        }
      }

      lines.Add("");
      lines.AddRange(textBox1.Lines);

      // maxLines must not be negative, or RemoveRange throws.
      if (lines.Count > _config.maxLines)
        lines.RemoveRange(_config.maxLines, lines.Count - _config.maxLines);
      textBox1.Lines = lines.ToArray();
    }

    /// <summary>
    /// Вызыввается по таймауту запроса.
    /// </summary>
    /// <param name="state">Не используется.</param>
    private void OnRetranslationRequestTimer(Object state)
    {
      using (MemoryStream ms = new MemoryStream())
      using (BinaryWriter writer = new BinaryWriter(ms))
      {
        // Request: code 4, host name, then the UDP port where this receiver listens for
        // retranslated data.
        writer.Write((byte)4);
        writer.Write(_host);
        writer.Write(_config.udpPort);
        byte[] buf = Zip.zip(ms.ToArray());
        _udpClient.Send(buf, buf.Length, _config.serverIP, _config.serverPort);
      }
    }

    /// <summary>
    /// Ликвидация канала получения данных, выполнение отбоя серверу
    /// </summary>
    private void CancelRequesting()
    {
      // Остановка таймера запросов данных
      if (_requestTimer != null)
      {
        _requestTimer.Dispose();
        _requestTimer = null;
      }

      if (_udpClient != null)
      {
        using (MemoryStream ms = new MemoryStream())
        using (BinaryWriter writer = new BinaryWriter(ms))
        {
          // Hang-up: code 0, host name and the receiver's UDP port (as in the requests), sent to
          // the same server address as the requests.
          writer.Write((byte)0);
          writer.Write(_host);
          writer.Write(_config.udpPort);
          byte[] buf = Zip.zip(ms.ToArray());
          _udpClient.Send(buf, buf.Length, _config.serverIP, _config.serverPort);
        }

        addLog(string.Format("{0}: Послан сигнал отбоя серверу текстовых сообщений.", _config.name));
      }
    }

    /// <summary>
    /// Устанавливает состояние формы приема телеметрии (заморожена-разморожена)
    /// </summary>
    /// <param name="state">true - заморожена, false - нет</param>
    private void setFreeze(bool state)
    {
      if (state)
        _isFreezed = true;
      else
      {
        // Unfreezing flushes everything gathered while frozen in one go, under the same lock the
        // handlers use.
        lock (_list)
        {
          _isFreezed = false;
          if (_list.Count > 0)
          {
            // Until the form has been shown there is no window handle and Invoke would throw, so
            // the call is made directly.
            if (_noHandle) _addLines(); else Invoke(_addLines);
          }
        }
      }
    }

    /// <summary>
    /// Вызывается перед закрытием формы.
    /// </summary>
    /// <param name="sender">Объект, вызвавший событие.</param>
    /// <param name="e">Аргументы события.</param>
    private void MessageReceiver_FormClosing(object sender, FormClosingEventArgs e)
    {
      // Проверяем, запрещен ли выход
      if (e.CloseReason == CloseReason.UserClosing && !_allowExit)
      {
        e.Cancel = true;
        Hide();  // Сворачиваем форму
      }
    }

    /// <summary>
    /// Обработчик клика на кнопке закрытия окна.
    /// </summary>
    /// <param name="sender">Объект, вызвавший событие.</param>
    /// <param name="e">Аргументы события.</param>
    private void button1_Click(object sender, EventArgs e)
    {
      Hide();
    }

    /// <summary>
    /// Обработчик события отрисовки окна. (прорисовались все контролы)
    /// </summary>
    /// <param name="sender">Объект, вызвавший событие.</param>
    /// <param name="e">Аргументы события.</param>
    private void MessageReceiver_Shown(object sender, EventArgs e)
    {
      // Shown fires once the window handle exists; from then on updates from other threads go
      // through Invoke.
      _noHandle = false;
    }

    /// <summary>
    /// Обработчик клика кнопки заморозки.
    /// </summary>
    /// <param name="sender">Объект, вызвавший событие.</param>
    /// <param name="e">Аргументы события.</param>
    private void freezeButton_Click(object sender, EventArgs e)
    {
      setFreeze(!_isFreezed);
      freezeButton.Text = _isFreezed ? "Разморозить" : "Заморозить";
    }

    /// <summary>
    /// Заносит запись в журнал главной формы.
    /// </summary>
    /// <param name="s">Строка добавляемого сообщения.</param>
    private void addLog(string s)
    {
      weldeMexForm.Instance.addLogLine(s);
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing && components != null)
        components.Dispose();
      base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
      textBox1 = new TextBox();
      panel1 = new Panel();
      label17 = new Label();
      label18 = new Label();
      button1 = new Button();
      freezeButton = new Button();
      panel1.SuspendLayout();
      SuspendLayout();
      // 
      // textBox1
      // 
      textBox1.AcceptsTab = true;
      textBox1.BackColor = SystemColors.Window;
      textBox1.Dock = DockStyle.Fill;
      textBox1.Location = new Point(0, 0);
      textBox1.Multiline = true;
      textBox1.Name = "textBox1";
      textBox1.ReadOnly = true;
      textBox1.ScrollBars = ScrollBars.Vertical;
      textBox1.Size = new Size(621, 247);
      textBox1.TabIndex = 0;
      textBox1.TabStop = false;
      textBox1.WordWrap = false;
      // 
      // panel1
      // 
      panel1.Controls.Add(freezeButton);
      panel1.Controls.Add(label17);
      panel1.Controls.Add(label18);
      panel1.Controls.Add(button1);
      panel1.Dock = DockStyle.Bottom;
      panel1.Location = new Point(0, 247);
      panel1.Name = "panel1";
      panel1.Size = new Size(621, 40);
      panel1.TabIndex = 1;
      // 
      // label17
      // 
      label17.AutoSize = true;
      label17.Location = new Point(104, 14);
      label17.Name = "label17";
      label17.Size = new Size(86, 13);
      label17.TabIndex = 18;
      label17.Text = "Начало сессии:";
      // 
      // label18
      // 
      label18.AutoSize = true;
      label18.Location = new Point(12, 14);
      label18.Name = "label18";
      label18.Size = new Size(86, 13);
      label18.TabIndex = 17;
      label18.Text = "Начало сессии:";
      // 
      // button1
      // 
      button1.Anchor = AnchorStyles.Top | AnchorStyles.Right;
      button1.Location = new Point(535, 8);
      button1.Name = "button1";
      button1.Size = new Size(74, 25);
      button1.TabIndex = 0;
      button1.Text = "Закрыть";
      button1.UseVisualStyleBackColor = true;
      button1.Click += new EventHandler(button1_Click);
      // 
      // freezeButton
      // 
      freezeButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
      freezeButton.Location = new Point(441, 8);
      freezeButton.Name = "freezeButton";
      freezeButton.Size = new Size(88, 25);
      freezeButton.TabIndex = 19;
      freezeButton.Text = "Заморозить";
      freezeButton.UseVisualStyleBackColor = true;
      freezeButton.Click += new EventHandler(freezeButton_Click);
      // 
      // MessageReceiver
      // 
      AutoScaleDimensions = new SizeF(6F, 13F);
      AutoScaleMode = AutoScaleMode.Font;
      ClientSize = new Size(621, 287);
      Controls.Add(textBox1);
      Controls.Add(panel1);
      MinimizeBox = false;
      Name = "MessageReceiver";
      Text = "MessageReceiver";
      FormClosing += new FormClosingEventHandler(MessageReceiver_FormClosing);
      Shown += new EventHandler(MessageReceiver_Shown);
      panel1.ResumeLayout(false);
      panel1.PerformLayout();
      ResumeLayout(false);
      PerformLayout();
    }
  }
}

/*
 * Runs a retranslator from a configuration stream. The constructor reads the config and the
 * calculated tags, then start opens the input, the output (a UDP sender, plus a TcpServer for TCP
 * output), a UDP request thread and a worker thread. Each received packet is compressed and
 * forwarded. Once a second the worker expires client registrations, sends asynchronous answers and
 * recalculates the calculated tags. The client list is shared by these threads and locked on every
 * access, and statistics lists are locked on _statistics.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using weldeMex.Device;
using weldeMex.Retranslator;

namespace weldeMex
{
  /// <summary>
  /// Ретранслятор (модуль 11): принимает OPC-пакеты (UDP inUdpPort или TCP от серверов данных
  /// tcpRoutes), передает каждый пакет по маршрутам UDP или TCP-клиентам, отвечает на запросы
  /// клиентов (UDP portClientIn: 0 отбой, 1 передавать все, 2 синхронный, 3 асинхронный,
  /// 4 текстовые сообщения), рассчитывает расчетные теги и рассылает текстовые сообщения.
  /// </summary>
  public class RetranslatorForm : Form, IFree
  {
    /// <summary>
    /// The first byte of each client request. It also serves as the stored client type and as the
    /// TCP connection tag.
    /// </summary>
    private const byte HANG_UP = 0;
    private const byte SEND_ALL = 1;
    private const byte SYNC_REQUEST = 2;
    private const byte ASYNC_REQUEST = 3;
    private const byte TEXT_MESSAGES = 4;

    private RetranslatorData _config;
    /// <summary>
    /// Full ItemData records read after the config. Both createCalculator and calculate walk this
    /// list.
    /// </summary>
    private List<ItemData> _calcTags = new List<ItemData>();
    private UdpData _udpData;
    private UdpClient _sender;            // Передача пакетов по UDP
    private UdpClient _requestsClient;    // Прием запросов клиентов
    private Thread _requestsThread;
    private Thread _timerThread;          // Асинхронные ответы, расчет, сроки регистраций
    private TcpServer _tcpServer;
    private Calculator _calculator;
    /// <summary>
    /// The key is (device &lt;&lt; 16) | tag id, so device 3 with tag 10 gives 196618. The value is
    /// compared with the current measurement time to detect a new value.
    /// </summary>
    private Dictionary<int, DateTime> _calcSent = new Dictionary<int, DateTime>();   // Время значения последней посылки
    private Dictionary<int, DateTime> _calcLast = new Dictionary<int, DateTime>();   // Время последней посылки
    /// <summary>
    /// Time of the last calculation run. MinValue makes the first timer pass calculate.
    /// </summary>
    private DateTime _calcTime = DateTime.MinValue;
    private List<Client> _clients = new List<Client>();
    private Statictics _statistics;
    private System.Windows.Forms.Timer _timer;
    /// <summary>
    /// Set by Free so that formClosing lets a user close go through. Until then, a user close only
    /// hides the form.
    /// </summary>
    private bool _allowExit;

    private IContainer components;
    private Panel panel1;
    private Panel panel2;
    private Label label1;
    private Label startLabel;
    private Button closeButton;

    /// <summary>
    /// Зарегистрированный клиент: куда отвечать, что запрошено и до какого времени.
    /// </summary>
    private class Client
    {
      /// <summary>
      /// type is the request byte that registered the client, and expires is now plus
      /// requestInterval seconds at each registration.
      /// </summary>
      public byte type;
      public string host;
      public ushort port;
      public DateTime expires;
      /// <summary>
      /// interval and next drive asynchronous answers: interval is the seconds between sends, and
      /// next is the time the next send is due.
      /// </summary>
      public int interval;
      public DateTime next;
      /// <summary>
      /// Requested tag ids per device number, filled only for request types 2 and 3.
      /// </summary>
      public Dictionary<byte, int[]> items;
    }

    public RetranslatorForm(BinaryReader reader)
    {
      InitializeComponent();
      startLabel.Text = DateTime.Now.ToString();
      _statistics = new Statictics(panel1);
      // Errors while reading or starting are logged and the form still opens. _config may be null
      // then, so the log message falls back to the window text.
      try
      {
        _statistics.createTree();
        readConfig(reader);
        Text = _config.name;
        start();
      }
      catch (Exception e)
      {
        addLog(String.Format("{0}: Ошибка при создании формы: {1}.", _config != null ? _config.name : Text, e.Message));
      }
      // The UI timer calls Trim under the same lock that addStatistics takes on the worker
      // threads, then repaints.
      _timer = new System.Windows.Forms.Timer(components) { Interval = 1000, Enabled = true };
      _timer.Tick += (sender, e) =>
      {
        lock (_statistics) _statistics.Trim();
        _statistics.Invalidate();
      };
    }

    private void readConfig(BinaryReader reader)
    {
      // A leading string comes before the node data and is read only to skip it.
      reader.ReadString();
      _config = (RetranslatorData)NodeData.Read(reader);
      // Расчетные теги: полные записи ItemData с CalcInfo.
      for (int n = reader.ReadInt32(); n > 0; n--)
        _calcTags.Add((ItemData)NodeData.Read(reader));
    }

    private void start()
    {
      // The UDP sender is created even for TCP output, because text messages to generator routes
      // and UDP clients always go through it.
      _sender = new UdpClient();
      if (_config.OutProtocol == Protocol.Tcp)
      {
        _tcpServer = new TcpServer(_config.outTcpIP, _config.outTcpPort, _config.maxConnections);
        _tcpServer.onReceive += onTcpReceive;
        addLog(String.Format("{0}: Создан TCP-сервер ({1}:{2}).", _config.name, _config.outTcpIP, _config.outTcpPort));
      }

      switch (_config.InProtocol)
      {
        case Protocol.Udp:
          _udpData = new UdpData(_config.inUdpPort, _config.broadcastAllowed, true);
          break;
        case Protocol.Tcp:
          _udpData = new UdpData(_config.tcpRoutes, true);
          // Серверу данных после подключения посылается запрос "передавать все".
          _udpData.PostTcpConnect += (sender, e) =>
          {
            // The request is the single SEND_ALL byte, compressed like every other packet.
            byte[] bytes = Zip.zip(new byte[] { SEND_ALL });
            e.client.GetStream().Write(bytes, 0, bytes.Length);
          };
          break;
      }
      _udpData.setUdpDataLogEvents(true, _config.name);
      _udpData.OnReceive += onReceive;

      createCalculator();

      // The request socket and its thread are opened only when some request type or the message
      // generator is enabled.
      if (_config.requestAllAllowed || _config.syncClientsAllowed || _config.asyncClientsAllowed || _config.messageGenerator != null)
      {
        _requestsClient = new UdpClient(_config.portClientIn);
        _requestsThread = new Thread(listenRequests) { IsBackground = true };
        _requestsThread.Start();
        addLog(String.Format("{0}: Прием запросов клиентов (порт {1}).", _config.name, _config.portClientIn));
      }
      // The worker thread always starts, though calculate returns at once when there is no
      // calculator.
      _timerThread = new Thread(onTimer) { IsBackground = true };
      _timerThread.Start();
    }

    private void createCalculator()
    {
      List<CalcItem> items = new List<CalcItem>();
      foreach (ItemData tag in _calcTags)
      {
        // Tags without CalcInfo, or with disabled set, are left out. The aperture is taken as an
        // absolute value.
        if (tag.calcInfo == null || tag.calcInfo.disabled) continue;
        items.Add(new CalcItem
        {
          device = tag.device,
          id = tag.id,
          Code = tag.calcInfo,
          Aperture = (float)Math.Abs(tag.calcInfo.aperture),
          AperturePersent = tag.calcInfo.aperturePercent
        });
        // Расчетный тег хранится в устройстве своего прибора, даже если пакетов этого прибора нет.
        if (_udpData.Devices[tag.device] == null)
          _udpData.Devices[tag.device] = new OpcDevice() { ID = tag.device };
      }
      // With no enabled calculated tags there is no calculator, and calculate then does nothing.
      if (items.Count == 0) return;
      _calculator = new Calculator() { items = _udpData, calcItems = items.ToArray() };
      try
      {
        // If extracting the algorithm throws, calculation is off for this session and the error is
        // logged.
        _calculator.ExtractAlgorithm();
      }
      catch (Exception e)
      {
        _calculator = null;
        addLog(String.Format("{0}: Ошибка при загрузке расчетов: {1}.", _config.name, e.Message));
      }
    }

    /// <summary>
    /// Каждый принятый пакет передается дальше; сообщения генератора - также его адресатам.
    /// </summary>
    private void onReceive(object sender, UdpData.ReceivedEventArgs e)
    {
      // Statistics count the uncompressed received size. The forwarded copy is compressed, and
      // SEND_ALL selects the UDP clients that asked for everything.
      addStatistics(_statistics.received, e.Buffer.Length);
      byte[] packet = Zip.zip(e.Buffer);
      send(packet, _statistics.send, SEND_ALL);
      // The message is cut from the uncompressed buffer. It goes to generator routes by UDP even
      // when the output is TCP.
      byte[] message = getMessage(e.Buffer);
      if (message != null)
      {
        foreach (RouteItem route in _config.messageGenerator.routes)
          sendUdp(message, route.ip, route.port, _statistics.sendMessages);
        sendToClients(message, TEXT_MESSAGES, _statistics.sendMessages);
        if (_tcpServer != null) sendTcp(message, _statistics.sendMessages, TEXT_MESSAGES);
      }
    }

    /// <summary>
    /// Пакет из одной записи тега генератора текстовых сообщений, если она есть в пакете.
    /// </summary>
    private byte[] getMessage(byte[] buffer)
    {
      MessageGeneratorConfig generator = _config.messageGenerator;
      // Only OPC packets from the generator's device qualify, and at least 4 bytes are needed for
      // the type, device and record count.
      if (generator == null || buffer.Length < 4 || buffer[0] != OpcDevice.PACKET_TYPE_OPC || buffer[1] != generator.deviceID)
        return null;
      using (MemoryStream ms = new MemoryStream(buffer))
      using (BinaryReader reader = new BinaryReader(ms))
      {
        // Skips the type and device bytes as one UInt16, then reads the record count.
        reader.ReadUInt16();
        for (int i = reader.ReadUInt16(); i > 0; i--)
        {
          // Each record is a ushort id, a value whose type follows from the id, a ushort and an
          // Int64. begin marks the record start so the whole record can be copied.
          long begin = ms.Position;
          ushort id = reader.ReadUInt16();
          OpcDevice.readValue(reader, OpcDevice.GetTypeIndex(id));
          reader.ReadUInt16();
          reader.ReadInt64();
          // Records of other tags are skipped, and the first record of the generator tag is used.
          if (id != generator.itemID) continue;
          using (MemoryStream result = new MemoryStream())
          using (BinaryWriter writer = new BinaryWriter(result))
          {
            writer.Write(OpcDevice.PACKET_TYPE_OPC);
            writer.Write(generator.deviceID);
            // The new packet keeps the type and device header, with a record count of 1 followed
            // by the one copied record.
            writer.Write((ushort)1);
            writer.Write(buffer, (int)begin, (int)(ms.Position - begin));
            return Zip.zip(result.ToArray());
          }
        }
      }
      return null;
    }

    /// <summary>
    /// Передача сжатого пакета: по UDP - по маршрутам и клиентам заданного типа, по TCP - всем
    /// подключенным клиентам (кадр: длина Int32 и пакет).
    /// </summary>
    private void send(byte[] packet, List<StatisticItem> statistics, byte clientType)
    {
      // With TCP output, routes and UDP clients get nothing from this method.
      if (_config.OutProtocol == Protocol.Tcp)
      {
        sendTcp(packet, statistics, clientType);
        return;
      }
      foreach (RouteItem route in _config.routes)
        sendUdp(packet, route.ip, route.port, statistics);
      sendToClients(packet, clientType, statistics);
    }

    /// <summary>
    /// TCP-клиентам заданного типа: приветствие 4 (прием сообщений) - только текстовые сообщения,
    /// остальные - все пакеты.
    /// </summary>
    private void sendTcp(byte[] packet, List<StatisticItem> statistics, byte clientType)
    {
      // The frame is built once and reused for every connection.
      byte[] frame = getFrame(packet);
      lock (_tcpServer._connections)
      {
        foreach (ConnectionInfo connection in _tcpServer._connections.ToArray())
        {
          // An untagged connection counts as SEND_ALL. Equals compares boxed values, so a matching
          // tag must hold a byte equal to clientType.
          if (!Equals(connection.Tag ?? SEND_ALL, clientType)) continue;
          _tcpServer.send(connection, frame);
          addStatistics(statistics, packet.Length);
        }
      }
    }

    private void sendToClients(byte[] packet, byte clientType, List<StatisticItem> statistics)
    {
      Client[] clients;
      // The list is copied under the lock and sent outside it, so network sends do not hold the
      // client lock.
      lock (_clients) clients = _clients.ToArray();
      foreach (Client client in clients)
        if (client.type == clientType)
          sendUdp(packet, client.host, client.port, statistics);
    }

    private void sendUdp(byte[] packet, string host, ushort port, List<StatisticItem> statistics)
    {
      try
      {
        // The receive callback and the worker thread share this UdpClient, so sends are
        // serialized. A failed send is logged and the remaining destinations still get theirs.
        lock (_sender) _sender.Send(packet, packet.Length, host, port);
        addStatistics(statistics, packet.Length);
      }
      catch (Exception e)
      {
        addLog(String.Format("{0}: Ошибка при передаче на {1}:{2}: {3}", _config.name, host, port, e.Message));
      }
    }

    private static byte[] getFrame(byte[] packet)
    {
      byte[] frame = new byte[packet.Length + 4];
      // The frame is a 4-byte length in BitConverter's machine byte order followed by the packet,
      // so a 100-byte packet gives a 104-byte frame.
      BitConverter.GetBytes(packet.Length).CopyTo(frame, 0);
      packet.CopyTo(frame, 4);
      return frame;
    }

    private void listenRequests()
    {
      IPEndPoint point = new IPEndPoint(IPAddress.Any, 0);
      while (true)
      {
        byte[] request;
        try
        {
          // Free closes the socket and nulls the field, which ends this loop through one of the
          // caught exceptions.
          request = _requestsClient.Receive(ref point);
        }
        catch (SocketException) { break; }
        catch (ObjectDisposedException) { break; }
        catch (NullReferenceException) { break; }
        try
        {
          // Requests arrive compressed. A malformed one is logged and the loop goes on.
          processRequest(Zip.unzip(request), null);
        }
        catch (Exception e)
        {
          addLog(String.Format("{0}: Ошибка в запросе клиента: {1}", _config.name, e.Message));
        }
      }
    }

    /// <summary>
    /// Запрос: byte тип, string хост, ushort UDP-порт ответа [тип 2/3: ushort интервал (с),
    /// byte число приборов, по прибору: byte прибор, ushort n, n × ushort id тега].
    /// По TCP синхронный ответ идет в то же соединение.
    /// </summary>
    private void processRequest(byte[] request, ConnectionInfo connection)
    {
      using (MemoryStream ms = new MemoryStream(request))
      using (BinaryReader reader = new BinaryReader(ms))
      {
        byte type = reader.ReadByte();
        // With nothing after the type byte there is no host or port to register, so nothing
        // happens.
        if (ms.Position == ms.Length) return; // приветствие TCP-клиента без адреса
        Client client = new Client { type = type, host = reader.ReadString(), port = reader.ReadUInt16() };
        // A registration lasts requestInterval seconds. The worker drops it after that unless the
        // client renews it.
        client.expires = DateTime.Now.AddSeconds(_config.requestInterval);
        switch (type)
        {
          case HANG_UP:
            // A hang-up removes every registration of this host and port, whatever its type.
            lock (_clients) _clients.RemoveAll(c => c.host == client.host && c.port == client.port);
            addLog(String.Format("{0}: Отбой клиента {1}:{2}.", _config.name, client.host, client.port));
            return;
          case SEND_ALL:
            if (!_config.requestAllAllowed) return;
            break;
          case TEXT_MESSAGES:
            if (_config.messageGenerator == null) return;
            break;
          case SYNC_REQUEST:
          case ASYNC_REQUEST:
            client.interval = reader.ReadUInt16();
            client.items = new Dictionary<byte, int[]>();
            // Example: one device 2 with ids 7 and 9 gives items {2: [7, 9]}.
            for (int n = reader.ReadByte(); n > 0; n--)
            {
              byte device = reader.ReadByte();
              int[] ids = new int[reader.ReadUInt16()];
              for (int i = 0; i < ids.Length; i++) ids[i] = reader.ReadUInt16();
              client.items[device] = ids;
            }
            // A synchronous request is answered once, right away, and never stored, so it needs no
            // renewal.
            if (type == SYNC_REQUEST)
            {
              if (!_config.syncClientsAllowed) return;
              addStatistics(_statistics.receivedSync, request.Length);
              sendValues(client, connection, _statistics.sendSync);
              return;
            }
            if (!_config.asyncClientsAllowed) return;
            addStatistics(_statistics.receivedAsync, request.Length);
            break;
          default:
            return;
        }
        // Повторная регистрация того же клиента заменяет прежнюю и продлевает ее срок.
        lock (_clients)
        {
          Client old = _clients.Find(c => c.type == type && c.host == client.host && c.port == client.port);
          if (old != null)
          {
            // Keeping old.next stops a renewal from causing an extra immediate asynchronous send,
            // which a default next would cause.
            client.next = old.next;
            _clients.Remove(old);
          }
          _clients.Add(client);
        }
      }
    }

    /// <summary>
    /// Текущие значения запрошенных тегов, по пакету на прибор.
    /// </summary>
    private void sendValues(Client client, ConnectionInfo connection, List<StatisticItem> statistics)
    {
      foreach (KeyValuePair<byte, int[]> pair in client.items)
      {
        // Devices that are missing or not an OpcDevice are skipped, as are those for which
        // CreateUdpPacket returns null.
        OpcDevice device = _udpData.Devices[pair.Key] as OpcDevice;
        if (device == null) continue;
        byte[] packet = device.CreateUdpPacket(OpcDevice.PACKET_TYPE_OPC, pair.Value);
        if (packet == null) continue;
        // A TCP request is answered on its own connection as a length-prefixed frame. Otherwise
        // the answer goes by UDP to the host and port given in the request.
        if (connection != null)
        {
          _tcpServer.send(connection, getFrame(packet));
          addStatistics(statistics, packet.Length);
        }
        else
          sendUdp(packet, client.host, client.port, statistics);
      }
    }

    private void onTcpReceive(ConnectionInfo connection)
    {
      try
      {
        // Over TCP only synchronous requests and the text-messages greeting are acted on. Other
        // types and any error are ignored.
        byte[] request = Zip.unzip(connection.Buffer);
        if (request.Length > 0 && request[0] == SYNC_REQUEST)
          processRequest(request, connection);
        else if (request.Length > 0 && request[0] == TEXT_MESSAGES)
          connection.Tag = TEXT_MESSAGES;
      }
      catch { }
    }

    /// <summary>
    /// Раз в секунду: сроки регистраций, асинхронные ответы, расчет тегов.
    /// </summary>
    private void onTimer()
    {
      while (true)
      {
        // The loop sleeps first, so the first pass runs about one second after start.
        Thread.Sleep(1000);
        try
        {
          DateTime now = DateTime.Now;
          Client[] clients;
          lock (_clients)
          {
            // Expired registrations are removed before sending, so a client past its expiry gets
            // no more answers.
            _clients.RemoveAll(c => c.expires < now);
            clients = _clients.ToArray();
          }
          foreach (Client client in clients)
          {
            if (client.type != ASYNC_REQUEST || client.next > now) continue;
            // An interval of 0 is treated as 1 second. The next due time is set before sending.
            client.next = now.AddSeconds(Math.Max(1, client.interval));
            sendValues(client, null, _statistics.sendAsync);
          }
          calculate(now);
        }
        catch (ThreadAbortException) { throw; }
        catch (Exception e)
        {
          addLog(String.Format("{0}: Ошибка расчета: {1}", _config.name, e.Message));
        }
      }
    }

    /// <summary>
    /// Расчет с наименьшим заданным периодом (1 с по умолчанию); рассчитанные теги передаются,
    /// если изменилось их время или прошел их максимальный промежуток между посылками.
    /// </summary>
    private void calculate(DateTime now)
    {
      if (_calculator == null) return;
      // The period is the smallest positive calcInterval among enabled tags. Intervals 0, 5 and 3
      // give 3, and all zeros give 0, which means 1 second.
      int period = 0;
      Dictionary<int, int> transmits = new Dictionary<int, int>();
      foreach (ItemData tag in _calcTags)
      {
        if (tag.calcInfo == null || tag.calcInfo.disabled) continue;
        // Maximum seconds between sends for each key. Zero or less means a tag is resent only when
        // its value time changes.
        transmits[(tag.device << 16) | tag.id] = tag.calcInfo.transmitInterval;
        if (tag.calcInfo.calcInterval > 0 && (period == 0 || tag.calcInfo.calcInterval < period))
          period = tag.calcInfo.calcInterval;
      }
      // With a period of 3 s and the last run at time t, passes before t + 3 s return here.
      if (_calcTime.AddSeconds(Math.Max(1, period)) > now) return;
      _calcTime = now;
      _calculator.Calculate();

      Dictionary<byte, List<int>> changed = new Dictionary<byte, List<int>>();
      foreach (CalcItem item in _calculator.calcItems)
      {
        Item value = _udpData.GetValue(item.device, item.id);
        // Tags that have no value yet are not sent.
        if (value == null || value.measure.value == null) continue;
        int key = (item.device << 16) | item.id;
        DateTime sent, last;
        bool wasSent = _calcSent.TryGetValue(key, out sent);
        _calcLast.TryGetValue(key, out last);
        int transmit = transmits[key];
        // Skipped when the tag was already sent with the same value time and there is either no
        // transmit interval or less than that interval since the last send. With transmit 10, a
        // send 4 s ago skips and one 10 s ago resends.
        if (wasSent && sent == value.measure.time && (transmit <= 0 || _calcTime.AddSeconds(-transmit) < last)) continue;
        _calcSent[key] = value.measure.time;
        _calcLast[key] = _calcTime;
        if (!changed.ContainsKey(item.device)) changed[item.device] = new List<int>();
        changed[item.device].Add(item.id);
      }
      foreach (KeyValuePair<byte, List<int>> pair in changed)
      {
        // One packet per device holds only its changed calculated tags, sent through send with
        // SEND_ALL. createCalculator made sure each such device exists.
        byte[] packet = ((OpcDevice)_udpData.Devices[pair.Key]).CreateUdpPacket(OpcDevice.PACKET_TYPE_OPC, pair.Value.ToArray());
        if (packet != null) send(packet, _statistics.sendCalcs, SEND_ALL);
      }
    }

    private void addStatistics(List<StatisticItem> list, int size)
    {
      lock (_statistics) list.Add(new StatisticItem { time = DateTime.Now, _size = (ulong)size });
    }

    public void Free()
    {
      addLog(String.Format("{0}: Ликвидация формы...", _config.name));
      // The worker stops first. The request socket is closed before its thread is aborted, then
      // the input and the TCP server are disposed.
      if (_timerThread != null) { _timerThread.Abort(); _timerThread = null; }
      if (_requestsClient != null) { _requestsClient.Close(); _requestsClient = null; }
      if (_requestsThread != null) { _requestsThread.Abort(); _requestsThread = null; }
      if (_udpData != null) { _udpData.Dispose(); _udpData = null; }
      if (_tcpServer != null) { _tcpServer.Dispose(); _tcpServer = null; }
      if (_sender != null) { _sender.Close(); }
      _allowExit = true;
      // If Close throws when called off the UI thread, it is retried on the UI thread through
      // Invoke.
      try { doClose(); }
      catch { Invoke(new InvokeDelegate(doClose)); }
    }

    private void doClose()
    {
      Close();
      addLog(String.Format("{0}: Ликвидация формы OK.", _config.name));
    }

    private void formClosing(object sender, FormClosingEventArgs e)
    {
      // Only a user close is turned into hiding, and only until Free has run. Closes for any other
      // reason pass through.
      if (e.CloseReason != CloseReason.UserClosing || _allowExit) return;
      e.Cancel = true;
      Hide();
    }

    private void closeButton_Click(object sender, EventArgs e)
    {
      // Hides rather than closes, so the retranslator keeps running.
      Hide();
    }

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
      this.components = new Container();
      this.panel1 = new Panel();
      this.panel2 = new Panel();
      this.label1 = new Label();
      this.startLabel = new Label();
      this.closeButton = new Button();
      this.panel2.SuspendLayout();
      this.SuspendLayout();
      // 
      // panel1
      // 
      this.panel1.Dock = DockStyle.Fill;
      this.panel1.Name = "panel1";
      // 
      // panel2
      // 
      this.panel2.Controls.Add(this.label1);
      this.panel2.Controls.Add(this.startLabel);
      this.panel2.Controls.Add(this.closeButton);
      this.panel2.Dock = DockStyle.Bottom;
      this.panel2.Size = new Size(420, 40);
      this.panel2.Name = "panel2";
      // 
      // label1
      // 
      this.label1.AutoSize = true;
      this.label1.Location = new Point(12, 14);
      this.label1.Text = "Начало сессии:";
      // 
      // startLabel
      // 
      this.startLabel.AutoSize = true;
      this.startLabel.Location = new Point(104, 14);
      this.startLabel.Text = "";
      // 
      // closeButton
      // 
      this.closeButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
      this.closeButton.Location = new Point(334, 8);
      this.closeButton.Size = new Size(74, 25);
      this.closeButton.Text = "Закрыть";
      this.closeButton.UseVisualStyleBackColor = true;
      this.closeButton.Click += new EventHandler(this.closeButton_Click);
      // 
      // RetranslatorForm
      // 
      this.AutoScaleDimensions = new SizeF(6F, 13F);
      this.AutoScaleMode = AutoScaleMode.Font;
      this.ClientSize = new Size(420, 340);
      this.Controls.Add(this.panel1);
      this.Controls.Add(this.panel2);
      this.MinimizeBox = false;
      this.Name = "RetranslatorForm";
      this.Text = "Ретранслятор";
      this.FormClosing += new FormClosingEventHandler(this.formClosing);
      this.panel2.ResumeLayout(false);
      this.panel2.PerformLayout();
      this.ResumeLayout(false);
    }
  }
}

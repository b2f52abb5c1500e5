/*
 * Answers a control center's requests over UDP or TCP, as chosen by the current Settings, and is
 * reached through a lazily created single instance. Assigning Settings stores the new values and,
 * when the protocol or its endpoint differs, stops the running transport through Dispose and
 * starts the new one through Run. Both transports handle request codes 1 to 4: a readiness reply,
 * the OPC tag bytes, an on-demand version check, or saving a received configuration file and
 * rereading it. The reread can be held back through SuspendReconfiguration and replayed later.
 * _lockObj guards the teardown, which runs both from Dispose and from the exiting TCP thread.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using weldeMex.KS;
using weldeMex.ProjectControl;

namespace weldeMex
{
  class Server : IDisposable
  {
    /// <summary>
    /// Created on the first read of Instance, with no locking around the check.
    /// </summary>
    private static Server _instance;
    private Settings _settings;
    private ksUdpClient _udpClient;
    private TcpListener _tcpListener;
    private Thread _tcpThread;
    private string _host;
    /// <summary>
    /// _suspendReconf blocks rereading. _isReconfSuspended records that a file arrived while
    /// rereading was blocked.
    /// </summary>
    private bool _suspendReconf = false, _isReconfSuspended = false;

    public static Server Instance
    {
      get
      {
        if (_instance == null)
          _instance = new Server();
        return _instance;
      }
    }

    /// <summary>
    /// Indexed by request code minus one through addLog(int), so code 1 logs entry 0.
    /// </summary>
    private string[] logLines = 
    { 
      "Получен запрос проверки доступности.",
      "Получен запрос на OPC-конфигурацию.",
      "Получено уведомление об изменении конфигурации.",
      "Получен новый конфигурационный файл."
    };

    /// <summary>
    /// Sent on the UDP path in place of the one-byte {1} when handling code 3 or 4 throws.
    /// </summary>
    private byte[] _errorBytes = new byte[] { 5, 5, 5 };
    private Object _lockObj = new object();

    public Settings Settings
    {
      get
      {
        return _settings;
      }
      set
      {
        // A first assignment, with _settings null, always restarts. With the same protocol, None
        // never restarts. Udp keeps running when udpPort is unchanged, for example 5000 to 5000,
        // and Tcp keeps running only when both port and address match.
        bool restart = true;
        if (_settings != null && _settings.protocol == value.protocol)
        {
          switch (_settings.protocol)
          {
            case Protocol.None: restart = false; break;
            case Protocol.Udp:
              {
                if (_settings.udpPort == value.udpPort)
                  restart = false;
              }
              break;
            case Protocol.Tcp:
              {
                if (_settings.tcpPort == value.tcpPort && _settings.tcpIP == value.tcpIP)
                  restart = false;
              }
              break;
          }
        }
        // Stored before the restart because Run reads the protocol and ports from the stored
        // settings.
        _settings = value.Clone();
        if (restart)
        {
          Dispose();
          Run();
        }
      }
    }

    public bool SuspendReconfiguration
    {
      get { return _suspendReconf; }
      set 
      { 
        _suspendReconf = value;
        // Setting true only blocks rereading. A reread happens only when false is assigned while a
        // file is pending.
        if (!value && _isReconfSuspended)
        {
          _isReconfSuspended = false; // отложенное перечитывание выполняется один раз
          VersionChecker.Instance.rereadConfig();
        }
      }
    }

    public bool IsReconfRequested
    { // требуется перечитать конфигурацию, но отложено
      get { return _isReconfSuspended; }
    }

    private Server()
    {
      _host = Dns.GetHostName();
    }

    public void Dispose()
    {
      // The listener is stopped before the thread is aborted, so a blocked AcceptTcpClient ends
      // with an exception. Each step checks for null, so repeated calls do nothing.
      clearUdpClient();
      clearTcpListener();
      // A local copy is used because the TCP thread may null the field in its own finally.
      Thread tcpThread = _tcpThread;
      if (tcpThread != null)
      {
        tcpThread.Abort();
        _tcpThread = null;
      }
    }

    private void Run()
    {
      // Protocol.None creates nothing, so Dispose has nothing to release.
      switch (Settings.protocol)
      {
        case Protocol.Udp:
          addLog(string.Format("Параметры связи с центром: UDP, порт приема {0}, порт передачи {1}.",
                               _settings.udpPort, _settings.controlPort));
          _udpClient = new ksUdpClient();
          addLog("Server: Создан UdpClient.");
          _udpClient.setLogEvents(true, "Server");
          _udpClient.InPort = Settings.udpPort;
          _udpClient.OnReceive += onUdpReceive;
          _udpClient.Run();
          break;
        case Protocol.Tcp:
          addLog(string.Format("Параметры связи с центром: TCP, {0}, '{1}'.",
                               _settings.tcpPort, _settings.tcpIP));
          _tcpThread = new Thread(ListenTcp);
          _tcpThread.Start();
          break;
        case Protocol.None:
          addLog("Связь с центром не предполагается.");
          break;
      }
    }

    private void onUdpReceive(object sender, UdpClientEventArgs e)
    {
      // A null result, returned for an unknown code, means no datagram is sent back.
      byte[] b = process(e.request, e.bytes);
      if (b != null)
      {
        // The reply carries the same request code and goes back to the sender's host and port.
        byte[] r = _udpClient.pack(b, e.request, "", 0);
        _udpClient.Transmit(r, e.host, e.port);
      }
    }

    /// <summary>
    /// Maps a request code to reply bytes: code 1 gives {1}, code 2 gives the tag bytes, codes 3
    /// and 4 give {1} or _errorBytes, and any other code gives null. For code 4, bytes holds the
    /// payload that saveConfig parses.
    /// </summary>
    private byte[] process(int request, byte[] bytes)
    {
      switch (request)
      {
        case 1: // „Запрос состояния готовности” 
          addLog(0);
          return new byte[] { 1 };
        case 2: // „Запрос на включение конфигурации” 
          addLog(1);
          return OpcStructureWriter.GetOpcTags();
        case 3: // „Изменение конфигурации” 
          addLog(2);
          try
          {
            VersionChecker.Instance.checkOnDemand();
            return new byte[] { 1 };
          }
          catch
          {
            return _errorBytes;
          }
        case 4: // „Прием новой конфигурации” 
          addLog(3);
          try
          {
            saveConfig(bytes);
            // The file is already on disk at this point, so a later reread picks up the newest
            // file received.
            if (_suspendReconf)
              _isReconfSuspended = true;
            else
              VersionChecker.Instance.rereadConfig();
            return new byte[] { 1 };
          }
          catch (Exception e)
          {
            addLog("Server=================: " + e.Message);
            return _errorBytes;
          }
      }
      return null;
    }

    /// <summary>
    /// Serves one request per connection: it accepts, reads one code byte, answers, waits, then
    /// closes. The loop ends only through an exception, such as a thread abort or a stopped
    /// listener, and the outer catch swallows it.
    /// </summary>
    private void ListenTcp()
    {
      addLog("Server: Запущен TCP поток.");
      TcpClient tcpClient = null;
      try
      {
        try
        {
          IPAddress ip = ksTcpClient.getIP(_settings.tcpIP);
          _tcpListener = new TcpListener(new IPEndPoint(ip, _settings.tcpPort));
          _tcpListener.Start();
          addLog("Server: Создан TcpListener.");
          while (true)
          {
            // The finally nulls tcpClient on every pass, so every request waits here for a new
            // connection.
            if (tcpClient == null || !tcpClient.Connected)
              tcpClient = _tcpListener.AcceptTcpClient();

            try
            {
              NetworkStream stream = tcpClient.GetStream();
              // ReadByte returns -1 at the end of the stream, which matches no case, so the
              // connection is just closed.
              switch (stream.ReadByte())
              {
                case 1: // „Запрос состояния готовности” 
                  // отправляем ответ
                  addLog(0);
                  stream.WriteByte(1);
                  break;
                case 2: // „Запрос на включение конфигурации“ 
                  addLog(1);
                  byte[] bytes = OpcStructureWriter.GetOpcTags();
                  ksTcpClient.writeBytes(stream, bytes);
                  break;
                case 3: // „Изменение конфигурации“ 
                  addLog(2);
                  // An exception here skips the reply, is logged by the inner catch, and the
                  // client gets no answer byte.
                  VersionChecker.Instance.checkOnDemand();
                  stream.WriteByte(1);
                  break;
                case 4: // „Прием новой конфигурации“ 
                  // Запись принятого конфигурационного файла 
                  addLog(3);
                  bytes = ksTcpClient.readBytes(stream);
                  saveConfig(bytes);
                  // The acknowledgement is written before the reread, so the sender gets it even
                  // if the reread fails.
                  stream.WriteByte(1);
                  if (_suspendReconf)
                    _isReconfSuspended = true;
                  else
                    VersionChecker.Instance.rereadConfig();
                  break;
              }
              // Waits about 500 ms (5 × 100 ms) after each request before the connection is
              // closed.
              for (int i = 0; i < 5; i++)
              {
                Thread.Sleep(100);
              }
            }
            catch (Exception e)
            {
              addLog("Server================: " + e.Message);
            }
            finally
            {
              tcpClient.Close();
              tcpClient = null;
            }
          }
        }
        catch { }
      }
      finally
      {
        // Reached when the loop ends through an exception or a thread abort.
        if (tcpClient != null)
          tcpClient.Close();
        if (_tcpThread == Thread.CurrentThread)
        { // после Dispose поле может уже принадлежать новому потоку
          clearTcpListener();
          _tcpThread = null;
        }
        addLog("Server: Ликвидирован TCP поток.");
      }
    }

    private void clearUdpClient()
    {
      lock (_lockObj)
      {
        if (_udpClient != null)
        {
          _udpClient.Dispose();
          _udpClient = null;
          addLog("Server: Ликвидирован UdpClient.");
        }
      }
    }

    private void clearTcpListener()
    {
      lock (_lockObj)
      {
        if (_tcpListener != null)
        {
          _tcpListener.Stop();
          _tcpListener = null;
          addLog("Server: Ликвидирован TcpListener.");
        }
      }
    }

    /// <summary>
    /// The payload holds an Int64 DateTime in binary form, an Int32 length, then that many file
    /// bytes. Any existing file becomes the .BAK file, replacing an older backup, and the new file
    /// gets the sent time as its write time.
    /// </summary>
    private void saveConfig(byte[] bytes)
    {
      string dir = Path.GetDirectoryName(Application.ExecutablePath);
      string fileName = Path.Combine(dir, weldeMexForm.CONFIG_FILE);
      using (MemoryStream stream = new MemoryStream(bytes))
      {
        using (BinaryReader reader = new BinaryReader(stream))
        {
          DateTime time = DateTime.FromBinary(reader.ReadInt64());
          // ReadBytes returns fewer bytes if the payload is shorter than the stated length. A
          // negative length throws, which the callers catch.
          byte[] cfgBytes = reader.ReadBytes(reader.ReadInt32());
          string s;
          if (File.Exists(fileName))
          {
            s = fileName + ".BAK";
            if (File.Exists(s))
              File.Delete(s);
            File.Move(fileName, s);
          }
          File.WriteAllBytes(fileName, cfgBytes);
          File.SetLastWriteTime(fileName, time);
          // The checksum is a plain sum of byte values, so the bytes {1, 2, 250} log 253.
          int crc = 0;
          for (int i = 0; i < cfgBytes.Length; i++)
          {
            crc = crc + cfgBytes[i];
          }
          addLog(string.Format("Сохранен конфигурационный файл (контрольная сумма {0}).", crc));
        }
      }
    }

    private void addLog(int i)
    {
      // i must be 0 to 3, the range of logLines.
      addLog(logLines[i]);
    }

    private void addLog(string s)
    {
      weldeMexForm.Instance.addLogLine(s);
    }
  }
}

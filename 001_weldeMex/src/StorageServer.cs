/*
 * Runs a request server that answers over UDP or over TCP, chosen by the protocol in its
 * configuration. The constructor reads a version string and then the node configuration. Run then
 * starts one of two paths. The UDP path starts a ksUdpClient whose receive event goes to
 * process(int, byte[]). The TCP path starts a thread that accepts connections and passes each
 * stream to process(NetworkStream). Both process methods throw in this class, so a subclass
 * supplies the replies, and Dispose stops both transports under a shared lock.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.IO;


namespace weldeMex
{
    public class StorageServer
    {
        #region Конструктор, поля

        public NodeData _config; // Конфигурация сервера
        protected string _version; // Версия сервера



        private ksUdpClient _udpClient; // Udp-клиент
        private TcpListener _tcpListener; // Тсp-сервер
        private Thread _tcpThread; // Поток Тсp-сервера

        protected byte[] _emptyBytes = new byte[] {}; // Пустой массив байтов
        protected byte[] _errorBytes = new byte[] { 5, 5, 5 }; // Массив, свидетельствующий об ошибке

        private Object _lockObj = new Object(); // Объект для блокирования ликвидации TcpListener

        /// <summary>
        /// The reader must be positioned at the version string, because the node data is read
        /// directly after it and the two reads cannot be swapped.
        /// </summary>
        public StorageServer(BinaryReader reader)
        {
            _version = reader.ReadString();
            _config = NodeData.Read(reader);
        }

        #endregion


        #region Work methods

        ///<summary>
        ///Запустить сервер
        ///</summary>
        public void Run()
        {
            // _config must implement IStorageServer, or config is null and the switch throws. A
            // protocol other than Udp or Tcp starts nothing.
            IStorageServer config = _config as IStorageServer;

            switch (config.Protocol)
            {
                case Protocol.Udp:
                    // Создать Udp-клиент
                    _udpClient = new ksUdpClient();
                    _udpClient.setLogEvents(true, _config.name);
                    _udpClient.InPort = config.udpPort;
                    _udpClient.OnReceive += new UdpClientEventHandler(onUdpReceive);
                    _udpClient.Run();
                    addLog(string.Format("{0}: Создан UdpClient сервера (порт {1}).", _config.name, config.udpPort));
                    break;

                case Protocol.Tcp:
                    // Запустить поток сервера
                    _tcpThread = new Thread(new ThreadStart(ListenTcp));
                    _tcpThread.Start();
                    break;
            }
        }


        ///<summary>
        ///Остановить сервер
        ///</summary>
        public virtual void Dispose()
        {
            clearUdpClient();
            clearTcpListener();

            // The field is copied first because ListenTcp's finally block sets _tcpThread to null
            // from the server thread. Stopping the listener above already makes AcceptTcpClient
            // fail and ends the loop.
            Thread tcpThread = _tcpThread;
            if (tcpThread != null)
            {
                tcpThread.Abort();
                _tcpThread = null;
            }
        }

        #endregion


        // Методы Udp-клиента
        private void onUdpReceive(object sender, UdpClientEventArgs e)
        {
            byte[] bytes = process((int) e.request, e.bytes);
            // A null result sends no reply. Otherwise the reply is packed under the same request
            // code and sent back to the sender's host and port.
            if (bytes != null)
            {
                var buffer = _udpClient.pack(bytes, e.request, "", 0);
                _udpClient.Transmit(buffer, e.host, e.port);
            }
        }


        ///<summary>
        ///Запрос, приходящий по UDP
        ///</summary>
        protected virtual byte[] process(int request, byte[] bytes)
        {
            // A subclass must override this, since the base throws for every request.
            throw new Exception();
        }


        // Методы Tcp-сервера
        private void ListenTcp()
        {
            IStorageServer config = _config as IStorageServer;

            addLog(string.Format("{0}: Запущен сервер (TCP).", _config.name));

            TcpClient client = null;

            try
            {
                // Создать сетевой слушатель
                IPAddress ipAddress = ksTcpClient.getIP(config.tcpIP);
                IPEndPoint ep = new IPEndPoint(ipAddress, config.tcpPort);
                _tcpListener = new TcpListener(ep);
                _tcpListener.Start();
                addLog(string.Format("{0}: Создан TcpListener сервера ({1}).", _config.name, ep));

                // Получить и обработать данные
                while (true)
                {
                    // The finally block below sets client to null, so every pass accepts a new
                    // connection, and each connection carries exactly one process call.
                    if (client == null || !client.Connected)
                    {
                        client = _tcpListener.AcceptTcpClient();
                    }

                    // Errors from one connection are swallowed here, so the listener keeps
                    // accepting.
                    try
                    {
                        using (NetworkStream stream = client.GetStream())
                        {
                            process(stream);
                        }

                        // Five sleeps of 100 ms give a 500 ms pause before the connection is
                        // closed.
                        for (int i = 0; i < 5; i++) Thread.Sleep(100);
                    }
                    catch
                    {
                        // единичная ошибка
                    }
                    finally
                    {
                        client.Close();
                        client = null;
                    }
                }
            }
            catch
            {
                // остановка сервера
            }
            finally
            {
                // This is reached when the listener is stopped or any error escapes the loop.
                // Clearing _tcpThread here leaves Dispose nothing to abort.
                if (client != null) client.Close();
                clearTcpListener();
                addLog(string.Format("{0}: Остановлен сервер (TCP).", _config.name));
                _tcpThread = null;
            }
        }


        ///<summary>
        ///Сетевой поток Tcp
        ///</summary>
        protected virtual void process(NetworkStream stream)
        {
            throw new Exception();
        }


        #region Вспомогательные методы

        private void clearTcpListener()
        {
            // Both clear methods share _lockObj, so Dispose and the listener thread's cleanup can
            // both call them, yet only one call stops the object and logs.
            lock (_lockObj)
            {
                if (_tcpListener != null)
                {
                    _tcpListener.Stop();
                    _tcpListener = null;
                    addLog(string.Format("{0}: Ликвидирован TcpListener.", _config.name));
                }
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
                    addLog(string.Format("{0}: Ликвидирован UdpClient.", _config.name));
                }
            }
        }

        private void addLog(string s)
        {
            weldeMexForm.Instance.addLogLine(s);
        }

        #endregion
    }
}

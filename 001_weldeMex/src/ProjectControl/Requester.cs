using System;
using System.Collections.Generic;
using System.Threading;
using System.Net;
using System.Net.Sockets;


namespace weldeMex.ProjectControl
{
    ///<summary>
    ///Класс запросов к модулям Фокус-шлюза
    ///</summary>
    public class Requester : IDisposable
    {
        #region Рабочие поля

        /// <summary>
        /// Shared client on Settings.controlPort, created on first access through the UdpClient
        /// property.
        /// </summary>
        private ControlUdpClient _udpClient; // Приёмник-источник Udp-сообщений
        private static Requester _instance; // Экземпляр класса Requester

        /// <summary>
        /// One client per local port. getClient reuses an entry whose InPort matches and never adds
        /// a second one for the same port.
        /// </summary>
        private List<ControlUdpClient> _udpClients =
            new List<ControlUdpClient>(); // Множество объектов Udp-клиента для различных локальных портов

        /// <summary>
        /// The index is the first argument of addLog: 0 ping, 1 OPC request, 2 notification, 3 file
        /// transfer. {0} takes the host.
        /// </summary>
        private string[] _logLines = new[]
            {
                "{0}: Проверка доступности ",
                "{0}: Запрос OPC-конфигурации ",
                "{0}: Извещение о изменении конфигурации ",
                "{0}: Передача конфигурационного файла "
            }; // Строки для логгирования

        #endregion


        #region Конструкторы, деструкторы

        private Requester()
        {
        }

        ///<summary>
        ///Экземпляр класса Requester, реализованного через шаблон "Одиночка"
        ///</summary>
        public static Requester Instance
        {
            get
            {
                // Created lazily with no lock.
                if (_instance == null) _instance = new Requester();
                return _instance;
            }
        }

        ///<summary>
        ///Окно настройки
        ///</summary>
        public ModulesConfigForm ModulesForm { get; set; }


        ///<summary>
        ///Удаление объектов
        ///</summary>
        public void Dispose()
        {
            // Disposes the per-port clients and the shared client, then drops the instance. The
            // next Instance access builds a new Requester with empty collections.
            clearUdpClients();

            if (_udpClient != null)
            {
                _udpClient.Dispose();
                _udpClient = null;
                weldeMexForm.Instance.addLogLine("Requester: Ликвидирован UdpClient.");
            }

            _instance = null;
        }

        #endregion


        #region Методы команд/запросов

        ///<summary>
        ///Синхронная проверка связи
        ///</summary>
        ///<param name="host">Узел (DNS-имя или IP-адрес)</param>
        ///<param name="protocol">Сетевой протокол</param>
        ///<param name="port">Сетевой порт</param>
        ///<param name="controlPort">Локальный порт</param>
        internal void ping(string host, Protocol protocol, ushort port, ushort controlPort)
        {
            // Only Udp and Tcp are handled. Any other value returns without sending anything or
            // raising an error.
            switch (protocol)
            {
                    #region Udp

                case Protocol.Udp:
                    // UDP timeouts are in seconds: 10 here, 30 for the OPC request.
                    getClient(controlPort).ping(host, port, 10);
                    break;

                    #endregion

                    #region Tcp

                case Protocol.Tcp:
                    // Each TCP command opens a fresh connection and closes it on return. A failed
                    // connect or a bad status throws to the caller.
                    using (var client = new ControlTcpClient())
                    {
                        client.Connect(host, port);
                        client.ping();
                    }
                    break;

                    #endregion
            }
        }


        ///<summary>
        ///Синхронный запрос конфигурации OPC
        ///</summary>
        ///<param name="host">Хост Фокус-шлюза</param>
        ///<param name="protocol">Сетевой протокол</param>
        ///<param name="port">Порт Фокус-шлюза</param>
        ///<param name="controlPort">Локальный порт</param>
        ///<returns>Конфигурация OPC</returns>
        internal byte[] getOpcConfig(string host, Protocol protocol, ushort port, ushort controlPort)
        {
            switch (protocol)
            {
                    #region Udp

                case Protocol.Udp:
                {
                    var client = getClient(controlPort);
                    return client.getOpc(host, port, 30);
                }

                    #endregion

                    #region Tcp

                case Protocol.Tcp:
                {
                    using (var client = new ControlTcpClient())
                    {
                        client.Connect(host, port);
                        return client.getOpc();
                    }
                }

                    #endregion

                // For any protocol other than Udp or Tcp the result is null, the same as an empty
                // TCP reply.
                default:
                    return null;
            }
        }


        ///<summary>
        ///Синхронное извещение об изменении конфигурации
        ///</summary>
        ///<param name="host">Хост Фокус-шлюза</param>
        ///<param name="protocol">Сетевой протокол</param>
        ///<param name="port">Порт Фокус-шлюза</param>
        ///<param name="controlPort">Локальный порт</param>
        internal void notify(string host, Protocol protocol, ushort port, ushort controlPort)
        {
            switch (protocol)
            {
                    #region Udp

                case Protocol.Udp:
                    getClient(controlPort).notify(host, port, 10);
                    break;

                    #endregion

                    #region Tcp

                case Protocol.Tcp:
                    using (var client = new ControlTcpClient())
                    {
                        client.Connect(host, port);
                        client.notify();
                    }
                    break;

                    #endregion
            }
        }


        ///<summary>
        ///Синхронная передача конфигурационного файла
        ///</summary>
        ///<param name="host">Хост Фокус-шлюза</param>
        ///<param name="bytes">Конфигурационный файл</param>
        ///<param name="protocol">Сетевой протокол</param>
        ///<param name="port">Порт Фокус-шлюза</param>
        ///<param name="controlPort">Локальный порт</param>
        internal void sendConfig(string host, byte[] bytes, Protocol protocol, ushort port, ushort controlPort)
        {
            switch (protocol)
            {
                    #region Udp

                case Protocol.Udp:
                    getClient(controlPort).sendConfigFile(host, port, bytes, 10);
                    break;

                    #endregion

                    #region Tcp

                case Protocol.Tcp:
                    using (var client = new ControlTcpClient())
                    {
                        client.Connect(host, port);
                        client.sendConfigFile(bytes);
                        // Keeps the connection open 500 ms after the success status before it is
                        // disposed.
                        Thread.Sleep(500);
                    }
                    break;

                    #endregion
            }
        }

        #endregion


        #region Рабочие методы

        // private property Udp client for control
        private ControlUdpClient UdpClient
        {
            get
            {
                if (_udpClient == null)
                {
                    // Needs ModulesForm to be set, since Settings reads ModulesForm._settings.
                    _udpClient = new ControlUdpClient(Settings.controlPort);
                    _udpClient.Run();
                    // Waits 500 ms after Run before the client is handed out.
                    Thread.Sleep(500);
                }
                return _udpClient;
            }
        }


        // private property Settings
        private Settings Settings
        {
            get { return ModulesForm._settings; }
        }


        // метод получения порта для выбранного протокола
        private ushort _getPort()
        {
            // рабочий протокол задан сразу
            if (Settings.currentProtocol != Protocol.Unassigned)
                return Settings.currentPort;

            // рабочий протокол выбирается пользователем
            switch (Settings.protocol)
            {
                // Used only when currentProtocol is Unassigned. Then the port follows the
                // user-selected protocol, and 0 means neither Udp nor Tcp.
                case Protocol.Udp:
                    return Settings.udpPort;
                case Protocol.Tcp:
                    return Settings.tcpPort;
                default:
                    return 0;
            }
        }


        // метод получения выбранного протокола
        private Protocol _getProtocol()
        {
            // рабочий протокол задан сразу
            if (Settings.currentProtocol != Protocol.Unassigned)
                return Settings.currentProtocol;

            // рабочий протокол выбирается пользователем
            return Settings.protocol;
        }


        // Вывод строки в лог
        private void addLog(int i, string host, bool ok)
        {
            // i must be 0..3 to index _logLines. A successful call gets " (OK)" appended.
            string s = string.Format(_logLines[i], host);

            if (ok)
                s += " (OK)";

            weldeMexForm.Instance.addLogLine(s);
        }


        // Получение Udp-клиента, прикреплённого к порту для приёма данных
        private ControlUdpClient getClient(ushort controlPort)
        {
            // сначала ищем среди существующих
            foreach (var client in _udpClients)
            {
                // Returns the first client bound to this local port, so repeated requests on one
                // port share a socket.
                if (client.InPort == controlPort)
                {
                    return client;
                }
            }

            // создаём и регистрируем новый
            var newClient = new ControlUdpClient(controlPort);
            // Registered before Run, so Dispose and clearUdpClients also reach a client whose Run
            // failed.
            _udpClients.Add(newClient);
            newClient.Run();
            // Same 500 ms pause after Run as the shared client, before the first request.
            Thread.Sleep(500);
            return newClient;
        }


        // Ликвидация Udp-клиентов в коллекции
        internal void clearUdpClients()
        {
            // The list is not changed inside the loop. It is emptied only after every client is
            // disposed.
            foreach (var client in _udpClients)
            {
                weldeMexForm.Instance.addLogLine(string.Format("Requester: Ликвидирован UdpClient (порт {0}).",
                                                             client.InPort));
                client.Dispose();
            }
            _udpClients.Clear();
        }

        #endregion


        #region Классы синхронного Udp-запроса и Tcp-клиента

        ///<summary>
        ///Класс UDP-контроллера
        ///</summary>
        private class ControlUdpClient : ksUdpClient
        {
            private string _host;


            public ControlUdpClient(ushort port)
            {
                InPort = port;
                // The local machine name is passed to SyncRequest as the source host of each
                // request.
                _host = Dns.GetHostName();
            }


            ///<summary>
            ///Синхронная команда проверки связи
            ///</summary>
            ///<param name="host">Сетевой узел (DNS-имя или IP-адрес)</param>
            ///<param name="port">Порт контроллера ksWebCtrl</param>
            ///<param name="timeout">Таймаут ожидания</param>
            public void ping(string host, ushort port, int timeout)
            {
                // A false result throws a plain Exception with no message, so callers only learn
                // that the ping failed.
                if (!getBoolResult(SyncRequest((int) requests.ping, new byte[0], _host, InPort, host, port, timeout)))
                {
                    throw new Exception();
                }
            }


            ///<synopsis>Синхронный запрос конфигурации OPC</synopsis>
            ///<param name="host">Хост получателя</param>
            ///<param name="port">Порт получателя</param>
            ///<param name="timeout">Таймаут (сек)</param>
            ///<returns>Конфигурация OPC</returns>
            public byte[] getOpc(string host, ushort port, int timeout)
            {
                var response = SyncRequest((int) requests.opc, new byte[0], _host, InPort, host, port, timeout);
                // The error check runs before the result is extracted. An error reply throws
                // instead of returning data.
                checkError(response);
                return checkResult(response);
            }


            ///<summary>
            ///Синхронное извещение об изменении конфигурации
            ///</summary>
            ///<param name="host">Сетевой узел (DNS-имя или IP-адрес)</param>
            ///<param name="port">Порт контроллера ksWebCtrl</param>
            ///<param name="timeout">Таймаут ожидания</param>
            public void notify(string host, ushort port, int timeout)
            {
                if (
                    !getBoolResult(
                         SyncRequest((int) requests.notification, new byte[0], _host, InPort, host, port, timeout)))
                {
                    throw new Exception();
                }
            }


            ///<synopsis>Синхронная передача конфигурационного файла</synopsis>
            ///<param name="host">Хост получателя</param>
            ///<param name="port">Порт получателя</param>
            ///<param name="buffer">Буфер отсылаемых данных</param>
            ///<param name="timeout">Таймаут (сек)</param>
            public void sendConfigFile(string host, ushort port, byte[] buffer, int timeout)
            {
                if (
                    !getBoolResult(
                         SyncRequest((int) requests.cnfFile, buffer, _host, InPort, host, port, timeout)))
                {
                    throw new Exception();
                }
            }
        }


        ///<summary>
        ///Синхронный запрос с помощью Tcp-клиента
        ///</summary>
        private class ControlTcpClient : TcpClient
        {
            ///<summary>
            ///Команда проверка связи
            ///</summary>
            public void ping()
            {
                // Disposing the stream closes the connection, so each ControlTcpClient carries
                // exactly one command.
                using (var stream = GetStream())
                {
                    stream.WriteByte((byte) requests.ping);

                    // Protocol: one command byte out, one status byte back. Any other byte, or -1
                    // at end of stream, throws.
                    if (stream.ReadByte() != (int) StateFlags.Success)
                    {
                        throw new Exception();
                    }
                }
            }


            ///<summary>
            ///Запрос конфигурации OPC
            ///</summary>
            public byte[] getOpc()
            {
                using (var stream = GetStream())
                {
                    stream.WriteByte((byte) requests.opc);
                    var response = ksTcpClient.readBytes(stream);

                    // An empty payload is returned as null, so callers test for null rather than
                    // for length 0.
                    if (response.Length == 0)
                        return null;
                    return response;
                }
            }


            ///<summary>
            ///Извещение об изменении конфигурации
            ///</summary>
            public void notify()
            {
                using (var stream = GetStream())
                {
                    stream.WriteByte((byte) requests.notification);

                    if (stream.ReadByte() != (int) StateFlags.Success)
                    {
                        throw new Exception();
                    }
                }
            }


            ///<summary>
            ///Передача конфигурационного файла
            ///</summary>
            ///<param name="buffer">Буфер отсылаемых данных</param>
            public void sendConfigFile(byte[] buffer)
            {
                using (var stream = GetStream())
                {
                    stream.WriteByte((byte) requests.cnfFile);
                    // The payload is written with ksTcpClient's framing after the command byte,
                    // then one status byte is read.
                    ksTcpClient.writeBytes(stream, buffer);

                    // В ответ - статус
                    if (stream.ReadByte() != (int) StateFlags.Success)
                    {
                        throw new Exception();
                    }
                }
            }
        }

        #endregion
    }
}

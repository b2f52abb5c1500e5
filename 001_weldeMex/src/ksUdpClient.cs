/*
 * Sends and receives framed requests over UDP. pack builds each frame from the request byte, the
 * sender host and port, and the length-prefixed payload, then passes it through Zip.zip. Listen
 * runs on the thread started by Run and reverses that framing. Listen and SyncRequest share
 * _isWaiting and _bytes: SyncRequest raises the flag and polls, and Listen treats a port-0 frame
 * that arrives while the flag is up as the answer. Every other frame goes to OnReceive. InPort
 * must be set and Run called before SyncRequest can receive replies.
 */
using System;
using System.Net.Sockets;
using System.Threading;
using System.Net;
using System.IO;

namespace weldeMex
{
    public class ksUdpClient : IDisposable
    {
        /// <summary>
        /// Created by the listen thread on InPort. Dispose closes it, and a SocketException from
        /// Receive ends the listen loop.
        /// </summary>
        protected UdpClient _udpClient;
        Thread _listenThread;
        /// <summary>
        /// Read only when Listen creates the socket, so changing it after Run has no effect on the
        /// running listener.
        /// </summary>
        public ushort InPort { get; set; }

        /// <summary>
        /// Вызывается при приеме датаграммы (запросы и ответы в одном событии).
        /// </summary>
        public event UdpClientEventHandler OnReceive;

        /// <summary>
        /// Вызывается при старте потока приема запросов. (Текст для лога.)
        /// </summary>
        public event EventHandler OnListenThreadStart;
        /// <summary>
        /// Вызывается при окончании потока приема запросов. (Текст для лога.)
        /// </summary>
        public event EventHandler OnListenThreadStop;
        /// <summary>
        /// Вызывается при ошибке отправки сообщения. (Текст для лога.)
        /// </summary>
        public event ErrorEventHandler OnTransmitError;

        public void Run()
        {
            // The thread runs Listen until a SocketException or a failure to create the socket.
            _listenThread = new Thread(Listen);
            _listenThread.Start();
        }

        public virtual void Dispose()
        {
            if (_listenThread != null)
                _listenThread.Abort();
            if (_udpClient != null)
                _udpClient.Close();
        }

        public void Transmit(byte[] bytes, String ip, ushort port)
        {
            // Each send uses a fresh unbound client, so the source port is chosen by the OS.
            // Replies come back through the InPort listener, not through this socket.
            UdpClient udpClient = new UdpClient();
            try
            {
                udpClient.Send(bytes, bytes.Length, ip, port);
            }
            catch (Exception ex)
            {
                // Send failures are reported, not thrown, so a failed send inside SyncRequest
                // simply ends in its timeout and a null result.
                if (OnTransmitError != null)
                    OnTransmitError(this, new ErrorEventArgs(ex));
            }
            finally
            {
                udpClient.Close();
            }
        }

        public byte[] pack(byte[] bytes, byte request, String senderHost, UInt16 senderPort)
        {
            using (MemoryStream ms = new MemoryStream())
            using (BinaryWriter writer = new BinaryWriter(ms))
            {
                writer.Write(request);
                writer.Write(senderHost);
                writer.Write(senderPort);
                writer.Write(bytes.Length);
                writer.Write(bytes);
                return Zip.zip( ms.ToArray());
            }
        }

        #region Синхронный запрос.

        /// <summary>
        /// Синхронный запрос к другому серверу.
        /// Блокируется до получения ответа или по таймауту.
        /// </summary>
        /// <param name="request">Байт запроса.</param>
        /// <param name="bytes">Данные, связанные с запросом.</param>
        /// <param name="senderHost">ip компьютера-отправителя.</param>
        /// <param name="senderPort">Порт компьютера-отправителя.</param>
        /// <param name="ip">ip компьютера-получателя.</param>
        /// <param name="port">Порт компьютера-получателя.</param>
        /// <param name="timeout">Время ожидания ответа в секундах.</param>
        /// <returns>Данные ответа. NULL - истек таймаут ожидания ответа.</returns>
        public byte[] SyncRequest(byte request, byte[] bytes, String senderHost, ushort senderPort, String ip, ushort port, Int32 timeout)
        {
            // The timeout is in seconds and is counted down by 0.1 per 100 ms sleep. With timeout
            // 2 the loop gives up after about 21 sleeps.
            double t = (double)timeout;
            bytes = pack(bytes, request, senderHost, senderPort);
            // Set before Transmit so that an answer arriving before the polling loop starts is
            // still captured by Listen.
            _isWaiting = true;
            Transmit(bytes, ip, port);
            while(_isWaiting)
            {
                Thread.Sleep(100);
                t -= 0.1;
                if (t < 0)
                {
                    _isWaiting = false;
                    return null;
                }
            }
            // Taking the payload and clearing _bytes keeps a later call from returning a stale
            // answer.
            bytes = _bytes;
            _bytes = null;
            return bytes;
        }

        protected byte[] packID(Int32 id)
        {
            using (MemoryStream stream = new MemoryStream())
            using (BinaryWriter writer = new BinaryWriter(stream))
            {
                // Produces the 4 little-endian bytes that BinaryWriter writes for an Int32.
                writer.Write(id);
                return stream.ToArray();
            }
        }

        protected Boolean getBoolResult(byte[] bytes)
        {
            // True only for exactly one byte equal to 1. Null, empty or longer arrays give false.
            return bytes != null && bytes.Length == 1 && bytes[0] == 1;
        }

        protected Int32 getIntResult(byte[] bytes)
        {
            using (MemoryStream stream = new MemoryStream(bytes))
            using (BinaryReader reader = new BinaryReader(stream))
            {
                // Needs at least 4 bytes. A shorter array makes ReadInt32 throw, and any extra
                // bytes are ignored.
                return reader.ReadInt32();
            }
        }

        protected DateTime getDateTimeResult(byte[] bytes)
        {
            using (MemoryStream stream = new MemoryStream(bytes))
            using (BinaryReader reader = new BinaryReader(stream))
            {
                // Reads 8 bytes as the Int64 encoding that DateTime.FromBinary expects, which
                // keeps the DateTimeKind.
                return DateTime.FromBinary(reader.ReadInt64());
            }
        }

        /// <summary>
        /// Возвращает массив байтов ответа или NULL, если он пуст.
        /// </summary>
        /// <param name="bytes">Массив байтов, принятый в ответе.</param>
        protected byte[] checkResult(byte[] bytes)
        {
            // An empty answer becomes null. A null argument throws on Length instead of passing
            // through.
            if (bytes.Length == 0)
                return null;
            return bytes;
        }

        /// <summary>
        /// Если произошла ошибка, то бросает исключение.
        /// </summary>
        /// <param name="bytes">Массив ответа, могущий содержать признак ошибки.</param>
        protected void checkError(byte[] bytes)
        {
            // Null is what SyncRequest returns on timeout, so a timeout counts as an error here.
            if (bytes == null)
                throw new Exception();
            // Only an exact three-byte marker {5,5,5} is an error. For example, {5,5,1} returns at
            // the third byte and is accepted.
            if (bytes != null && bytes.Length == 3)
            {
                for (int i = 0; i < 3; i++)
                {
                    if (bytes[i] != 5)
                        return;
                }
                throw new Exception();
            }
        }

        /// <summary>
        /// Written by both the caller of SyncRequest and the listen thread. They form the only
        /// hand-off between the two threads.
        /// </summary>
        private bool _isWaiting;
        private byte[]_bytes;

        #endregion

        private void Listen()
        {
            if (OnListenThreadStart != null)
                OnListenThreadStart(this, EventArgs.Empty);
            try
            {
                // Binds to InPort on every local address.
                _udpClient = new UdpClient(InPort);
                _udpClient.EnableBroadcast = false;
                // Accepts any sender. Receive overwrites this endpoint, but the value is not used
                // afterwards.
                IPEndPoint ip = new IPEndPoint(IPAddress.Any, 0);

                while (true)
                {
                    byte[] bytes = null;
                    try
                    {
                        bytes = _udpClient.Receive(ref ip);
                        bytes = Zip.unzip(bytes);

                        using (MemoryStream ms = new MemoryStream(bytes))
                        using (BinaryReader reader = new BinaryReader(ms))
                        {
                            byte request = reader.ReadByte();
                            string senderHost = reader.ReadString();
                            ushort senderPort = reader.ReadUInt16();
                            bytes = reader.ReadBytes(reader.ReadInt32());
                            // A frame counts as a reply only when its sender port is 0 and a
                            // request is waiting. A port-0 frame that arrives when nothing is
                            // waiting goes to OnReceive like a request.
                            if (_isWaiting && senderPort == 0) // ответ упакован с портом отправителя 0
                            {
                                _bytes = bytes;
                                _isWaiting = false;
                                continue;
                            }
                            if (OnReceive != null)
                                OnReceive(this, new UdpClientEventArgs(request, senderHost, senderPort, bytes));
                        }
                    }
                    catch (Exception ex)
                    {
                        // Bad frames, unzip failures and exceptions thrown by OnReceive handlers
                        // drop only that datagram. Only a SocketException stops the loop.
                        if (ex is SocketException)
                            break;
                    }
                }
            }
            catch
            {
            }
            finally
            {
                // Raised however the thread ends, including when the socket could not be bound.
                if (OnListenThreadStop != null)
                    OnListenThreadStop(this, EventArgs.Empty);
            }
        }

        #region Лог

        string _name;
        /// <summary>
        /// Добавить события в лог.
        /// </summary>
        /// <param name="name">Имя класса.</param>
        public void setLogEvents(bool on, String name)
        {
            // Passing false detaches the handlers. Passing true twice attaches them twice, so each
            // event is then logged twice.
            _name = name;
            if (on)
            {
                OnListenThreadStart += onListenThreadStart;
                OnListenThreadStop += onListenThreadStop;
                OnTransmitError += onTransmitError;
            }
            else
            {
                OnListenThreadStart -= onListenThreadStart;
                OnListenThreadStop -= onListenThreadStop;
                OnTransmitError -= onTransmitError;
            }
        }

        private void addLog(string s)
        {
            // Every log line goes through the form's static Instance, so that instance must exist
            // before any logged event fires.
            weldeMexForm.Instance.addLogLine(s);
        }

        private void onListenThreadStart(object sender, EventArgs e)
        {
            addLog(String.Format("{0}: Запущен поток приема запросов (UDP).", _name));
        }

        private void onListenThreadStop(object sender, EventArgs e)
        {
            addLog(String.Format("{0}: Ликвидирован поток приема запросов (UDP).", _name));
        }

        private void onTransmitError(object sender, ErrorEventArgs e)
        {
            addLog(String.Format("{0}: Ошибка передачи UDP: {1}", _name, e.GetException().Message));
        }

        #endregion
    }
}

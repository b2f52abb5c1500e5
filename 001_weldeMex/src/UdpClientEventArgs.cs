using System;

namespace weldeMex
{
    /// <summary>
    /// Аргументы события DataReceived UdpClient.
    /// </summary>
    public class UdpClientEventArgs : EventArgs
    {
        public UdpClientEventArgs(byte request, String host, UInt16 port, byte[] bytes)
        {
            this.request = request;
            // Host and port are the values the sender wrote into the packet header, not the
            // socket's remote endpoint.
            this.host = host;
            this.port = port;
            this.bytes = bytes;
        }

        /// <summary>
        /// Байт запроса.
        /// </summary>
        public byte request;

        /// <summary>
        /// Адрес компьютера-отправителя.
        /// </summary>
        public String host;

        /// <summary>
        /// Порт компьютера-отправителя.
        /// </summary>
        public UInt16 port;

        /// <summary>
        /// Массив данных.
        /// </summary>
        public byte[] bytes;
    }
}

/*
 * Serves as the base for request/response clients that open a new TCP connection for every
 * request. doRequest creates the client, connects, hands the stream to the overridable process,
 * and always closes the client afterwards. The four events report creation, a successful connect,
 * a failure before connecting, and the close. Any exception is swallowed and the call returns
 * null, so subclasses must treat null as failure.
 */
namespace weldeMex
{
    using System;
    using System.Net.Sockets;

    public class StorageTcpClient
    {
        public event EventHandler OnClientCreate;
        public event EventHandler OnConnect;
        public event EventHandler OnConnectError;
        public event EventHandler OnClientClose;

        /// <summary>
        /// Guards closing, so that Dispose and the end of a request cannot both close and clear the
        /// same client.
        /// </summary>
        private object _lockObj = new object();
        private TcpClient _tcpClient;
        private string _host;
        private ushort _port;

        public StorageTcpClient(string host, ushort port)
        {
            _host = host;
            _port = port;
        }

        public void Dispose()
        {
            clearTcpClient();
        }

        /// <summary>
        /// A value returned from inside the using block is passed out only after the stream is
        /// disposed and the finally block has closed the client.
        /// </summary>
        protected object doRequest(byte request, object obj)
        {
            _tcpClient = new TcpClient();
            if (OnClientCreate != null)
            {
                OnClientCreate(this, EventArgs.Empty);
            }
            bool connected = false;
            try
            {
                _tcpClient.Connect(_host, _port);
                if (OnConnect != null)
                {
                    OnConnect(this, EventArgs.Empty);
                }
                connected = true;
                using (NetworkStream stream = _tcpClient.GetStream())
                {
                    return process(request, obj, stream);
                }
            }
            catch
            {
                // connected is set only after Connect and the OnConnect handlers succeed.
                // OnConnectError therefore fires when connecting fails or an OnConnect handler
                // throws, but not for errors while exchanging data.
                if (!connected && (OnConnectError != null))
                {
                    OnConnectError(this, EventArgs.Empty);
                }
            }
            finally
            {
                clearTcpClient();
            }
            
            return null;
        }

        /// <summary>
        /// Subclasses override this to write the request and read the reply on the connected
        /// stream.
        /// </summary>
        protected virtual object process(byte request, object obj, NetworkStream stream)
        {
            throw new NotImplementedException();
        }

        private void clearTcpClient()
        {
            lock (_lockObj)
            {
                if (_tcpClient != null)
                {
                    _tcpClient.Close();
                    _tcpClient = null;
                    if (OnClientClose != null)
                    {
                        OnClientClose(this, EventArgs.Empty);
                    }
                }
            }
        }
    }
}

/*
 * Runs an asynchronous TCP listener with the Begin/End socket pattern and reports each
 * connection's lifecycle through four events. The constructor binds, listens and posts ten pending
 * accepts. Each accepted socket gets a ConnectionInfo with its own buffer, joins the shared list,
 * and repeats BeginReceive until it gets zero bytes or an error. Every failure path ends in
 * CloseConnection, which always runs under a lock on _connections. Callbacks and events run on I/O
 * completion threads.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;

namespace weldeMex
{
    public class TcpServer : IDisposable
    {
        public event SocketEvent onAccept;
        public event SocketEvent onReceive;
        public event SocketEvent onSend;
        public event SocketEvent onClose;

        /// <summary>
        /// Every method here locks on this list itself before reading or changing it.
        /// </summary>
        public List<ConnectionInfo> _connections = new List<ConnectionInfo>();
        private int _port;
        private Socket _socket;

        public TcpServer(string ip, int port, int maxConnections)
        {
            // A blank or whitespace-only ip binds all interfaces; a null ip throws from Trim.
            IPAddress address = ip.Trim() == ""? IPAddress.Any : IPAddress.Parse(ip);
			_port = port;
			IPEndPoint endPoint = new IPEndPoint(address, _port);
			_socket = new Socket(endPoint.Address.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
			_socket.Bind(endPoint);
			_socket.Listen(maxConnections);
			// Ten accepts stay outstanding while the listener is open, because each completion in
			// OnAccept posts one replacement.
			for (int i = 0; i < 10; i++)
			{
				_socket.BeginAccept(new AsyncCallback(OnAccept), _socket);
			}
		}

		public void Dispose()
		{
            int i;
            lock (_connections)
            {
                // Iterates backwards because CloseConnection removes the entry.
                for (i = _connections.Count - 1; i >= 0; i--)
                {
                    CloseConnection(_connections[i]);
                }
            }
            // Closing the listener makes pending accepts fail in EndAccept; those ConnectionInfo
            // objects were never listed, so no onClose is raised for them.
            _socket.Close();
		}

        public void send(ConnectionInfo connection, byte[] buffer)
        {
            try
            {
                // Only a failure to start the send is handled here; completion and later errors go
                // through OnSend.
                connection.Socket.BeginSend(buffer, 0, buffer.Length, SocketFlags.None, new AsyncCallback(OnSend), connection);
            }
            catch
            {
                lock (_connections)
                {
                    CloseConnection(connection);
                }
            }
        }

        private void OnAccept(IAsyncResult result)
        {
            ConnectionInfo info = new ConnectionInfo();
            try
            {
                Socket socket = (Socket)result.AsyncState;
                info.Socket = socket.EndAccept(result);
                // Each connection owns a 4000-byte buffer reused for every receive.
                info.Buffer = new byte[4000];
                lock (_connections)
                {
                    _connections.Add(info);
                }
                if (onAccept != null)
                {
                    // Raised before the first receive is posted, so a handler can set Tag before
                    // any onReceive for this connection.
                    onAccept(info);
                }
                info.Socket.BeginReceive(info.Buffer, 0, info.Buffer.Length, SocketFlags.None, new AsyncCallback(OnReceive), info);
            }
            catch
            {
                lock (_connections)
                {
                    CloseConnection(info);
                }
            }
            finally
            {
                // Every completed accept posts one replacement. Once the listener is closed this
                // throws and is ignored.
                try
                {
                    _socket.BeginAccept(new AsyncCallback(OnAccept), _socket);
                }
                catch
                {
                }
            }
        }

        private void OnReceive(IAsyncResult result)
        {
            ConnectionInfo info = (ConnectionInfo)result.AsyncState;
            try
            {
                int count = info.Socket.EndReceive(result);
                // Zero bytes means the peer has shut down its side.
                if (count != 0)
                {
                    if (onReceive != null)
                    {
                        onReceive(info);
                    }
                    // The next receive is posted only after the handler returns, so Buffer does
                    // not change while the handler reads it.
                    info.Socket.BeginReceive(info.Buffer, 0, info.Buffer.Length, SocketFlags.None, new AsyncCallback(OnReceive), info);
                }
                else
                {
                    lock (_connections)
                    {
                        CloseConnection(info);
                    }
                }
            }
            catch
            {
                lock (_connections)
                {
                    CloseConnection(info);
                }
            }
        }

        private void OnSend(IAsyncResult result)
        {
            ConnectionInfo info = (ConnectionInfo)result.AsyncState;
            try
            {
                int count = info.Socket.EndSend(result);
                if (count != 0)
                {
                    if (onSend != null)
                    {
                        onSend(info);
                    }
                }
                else
                {
                    lock (_connections)
                    {
                        CloseConnection(info);
                    }
                }
            }
            catch
            {
                lock (_connections)
                {
                    CloseConnection(info);
                }
            }
        }

        private void CloseConnection(ConnectionInfo info)
        {
            // Remove returns false for a connection already closed or never added, so onClose
            // fires once even if both send and receive fail; the socket is closed on every call.
            bool listed = _connections.Remove(info);
            if (listed && onClose != null)
            {
                onClose(info);
            }
            if (info.Socket != null)
            {
                info.Socket.Close();
            }
        }        
    }

    public class ConnectionInfo
    {
        public Socket Socket;
        public byte[] Buffer;
        /// <summary>
        /// Not used by this class; event handlers can store per-connection state here.
        /// </summary>
        public Object Tag;
    }
}

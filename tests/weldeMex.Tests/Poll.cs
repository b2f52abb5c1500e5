using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Method)]
    sealed class ModuleInitializerAttribute : Attribute { }
}

namespace weldeMex.Tests
{
    /// <summary>The suite runs on loaded 2-core machines: waits poll for their condition, ports are free ones.</summary>
    static class Poll
    {
        /// <summary>
        /// Before any test: the main form that every module logs to is made here, on one thread,
        /// as Program.Main makes it first (made lazily by two threads at once, its text measuring
        /// crashed libgdiplus); the test host's log would go to the SDK's folder: none is written.
        /// </summary>
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Init()
        {
            weldeMexForm.LOG_FILE = null;
            weldeMexForm.Instance.addLogLine("Тесты.");
        }

        /// <summary>True as soon as done() holds, false after the deadline; GUI messages are pumped meanwhile.</summary>
        public static bool Until(Func<bool> done, int ms = 20000)
        {
            for (DateTime end = DateTime.Now.AddMilliseconds(ms); !done(); Thread.Sleep(50))
            {
                if (DateTime.Now > end) return false;
                Application.DoEvents();
            }
            return true;
        }

        /// <summary>
        /// A loopback port no one listens on. Mono binds UDP with SO_REUSEADDR, so a taken fixed port gives
        /// no error, and a probe with it may be given a port that such a socket holds: the probe has none.
        /// </summary>
        public static ushort FreePort()
        {
            using (Socket s = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
            {
                s.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, false);
                s.Bind(new IPEndPoint(IPAddress.Loopback, 0));
                return (ushort)((IPEndPoint)s.LocalEndPoint).Port;
            }
        }
    }
}

/*
 * Helpers for fixtures that start local servers: pick a free loopback port and block until
 * something accepts connections on it, polling up to a time limit.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace EvmeLio.Tests
{
    public static class LocalServer
    {
        public static int FreePort()
        {
            // Port 0 makes the OS choose an unused port; stopping the listener frees it for the
            // server to bind.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public static void WaitUntilListening(int port)
        {
            Poll(() =>
            {
                try
                {
                    // A completed connect means something listens; a refused one throws
                    // SocketException and counts as not yet.
                    using (new TcpClient("127.0.0.1", port))
                        return true;
                }
                catch (SocketException)
                {
                    return false;
                }
            }, $"nothing listens on 127.0.0.1:{port}");
        }

        /// <summary>Waits, at most 20 seconds, until the condition holds.</summary>
        public static void Poll(Func<bool> condition, string failure)
        {
            for (var waited = 0; !condition(); waited += 100)
            {
                // The condition is checked every 100 ms; if it still fails when waited reaches
                // 20100, after 201 sleeps, the call throws.
                if (waited > 20000)
                    throw new TimeoutException(failure);
                Thread.Sleep(100);
            }
        }
    }
}

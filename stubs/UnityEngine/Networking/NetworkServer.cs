// Stand-in for Unity's networking (UNET low-level API): NetworkServer, one listening socket per process
// (on loopback), connection ids from 1 with freed slots reused.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace UnityEngine.Networking
{
    public sealed class NetworkServer
    {
        static readonly Dictionary<short, NetworkMessageDelegate> __handlers = new Dictionary<short, NetworkMessageDelegate>();
        static readonly List<NetworkConnection> __connections = new List<NetworkConnection> { null };
        static TcpListener __listener;

        NetworkServer()
        {
        }

        public static bool Listen(int port)
        {
            if (__listener != null)
            {
                Debug.LogError("NetworkServer is already listening");
                return false;
            }
            // This stub accepts only loopback connections, unlike Unity's
            // NetworkServer.Listen(port), which listens on all network interfaces.
            var listener = new TcpListener(IPAddress.Loopback, port);
            try
            {
                listener.Start();
            }
            catch (SocketException exception)
            {
                Debug.LogError("NetworkServer cannot listen on port " + port + ": " + exception.Message);
                return false;
            }
            __listener = listener;
            new Thread(() => __AcceptAll(listener)) { IsBackground = true, Name = "NetworkServer " + port }.Start();
            return true;
        }

        public static void RegisterHandler(short msgType, NetworkMessageDelegate handler)
        {
            __handlers[msgType] = handler;
        }

        public static bool SendToClient(int connectionId, short msgType, MessageBase msg)
        {
            var conn = connectionId > 0 && connectionId < __connections.Count ? __connections[connectionId] : null;
            // An unknown or freed id gives false here without any message, unlike Unity, which
            // also logs an error for a connection id it cannot find.
            return conn != null && conn.Send(msgType, msg);
        }

        /// <summary>Stops listening, closes every connection and drops the handlers.</summary>
        public static void Shutdown()
        {
            if (__listener != null)
            {
                __listener.Stop();
                __listener = null;
            }
            foreach (var conn in __connections.ToArray())
            {
                if (conn != null)
                {
                    conn.Disconnect();
                }
            }
            __connections.Clear();
            __connections.Add(null);
            __handlers.Clear();
        }

        static void __AcceptAll(TcpListener listener)
        {
            while (true)
            {
                TcpClient tcp;
                try
                {
                    tcp = listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return;
                }
                var conn = new NetworkConnection();
                conn.__Accept(tcp, () => __OnAccepted(listener, conn));
            }
        }

        static void __OnAccepted(TcpListener listener, NetworkConnection conn)
        {
            if (listener != __listener)
            {
                conn.Disconnect();
                return;
            }
            var id = __connections.IndexOf(null, 1);
            if (id < 0)
            {
                id = __connections.Count;
                __connections.Add(null);
            }
            __connections[id] = conn;
            conn.connectionId = id;
            conn.__handlers = __handlers;
            conn.__onClosed = () =>
            {
                if (id < __connections.Count && __connections[id] == conn)
                {
                    __connections[id] = null;
                }
            };
            conn.__OnConnected();
        }
    }
}

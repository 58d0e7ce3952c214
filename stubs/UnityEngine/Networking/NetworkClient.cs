// Stand-in for Unity's networking (UNET low-level API): NetworkClient, one connection to a server.
using System.Collections.Generic;

namespace UnityEngine.Networking
{
    /// <summary>
    /// Each client keeps its own handler table and hands it to the connection it creates; Connect
    /// first drops any earlier connection, and a static list holds clients until Disconnect.
    /// </summary>
    public class NetworkClient
    {
        internal static readonly List<NetworkClient> __all = new List<NetworkClient>();
        readonly Dictionary<short, NetworkMessageDelegate> __handlers = new Dictionary<short, NetworkMessageDelegate>();
        NetworkConnection __connection;

        public bool isConnected
        {
            get { return __connection != null && __connection.isConnected; }
        }

        /// <summary>Connects in the background; MsgType.Connect or MsgType.Error follows on a later frame.</summary>
        public void Connect(string address, int port)
        {
            Disconnect();
            __connection = new NetworkConnection { __handlers = __handlers };
            __connection.__Connect(address, port);
            __all.Add(this);
        }

        public bool Send(short msgType, MessageBase msg)
        {
            if (!isConnected)
            {
                Debug.LogError("NetworkClient Send when not connected to a server");
                return false;
            }
            return __connection.Send(msgType, msg);
        }

        public void RegisterHandler(short msgType, NetworkMessageDelegate handler)
        {
            __handlers[msgType] = handler;
        }

        public void UnregisterHandler(short msgType)
        {
            __handlers.Remove(msgType);
        }

        public void Disconnect()
        {
            if (__connection != null)
            {
                __connection.Disconnect();
                __connection = null;
            }
            __all.Remove(this);
        }
    }
}

// Stand-in for Unity's networking (UNET low-level API): messages, their types and handlers.
namespace UnityEngine.Networking
{
    /// <summary>
    /// ReadMessage builds a new message and fills it from the reader through its Deserialize
    /// override; the base Serialize and Deserialize do nothing.
    /// </summary>
    public delegate void NetworkMessageDelegate(NetworkMessage netMsg);

    public abstract class MessageBase
    {
        public virtual void Deserialize(NetworkReader reader)
        {
        }

        public virtual void Serialize(NetworkWriter writer)
        {
        }
    }

    public class MsgType
    {
        public const short Connect = 32;
        public const short Disconnect = 33;
        public const short Error = 34;
    }

    public class NetworkMessage
    {
        public NetworkConnection conn;
        public NetworkReader reader;

        public TMsg ReadMessage<TMsg>() where TMsg : MessageBase, new()
        {
            var message = new TMsg();
            message.Deserialize(reader);
            return message;
        }
    }
}

namespace UnityEngine.Networking.NetworkSystem
{
    public class EmptyMessage : MessageBase
    {
    }
}

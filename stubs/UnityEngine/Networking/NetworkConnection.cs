// Stand-in for Unity's networking (UNET low-level API): NetworkConnection, one TCP connection carrying
// frames of [int32 length][int16 msgType][payload], little-endian.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Threading;

namespace UnityEngine.Networking
{
    public class NetworkConnection
    {
        readonly object __lock = new object();
        TcpClient __tcp;
        NetworkStream __stream;
        bool __isConnected;
        bool __isClosed;
        internal Dictionary<short, NetworkMessageDelegate> __handlers;
        internal Action __onClosed;

        public int connectionId { get; internal set; } = -1;

        public bool isConnected
        {
            get { return __isConnected && !__isClosed; }
        }

        public bool Send(short msgType, MessageBase msg)
        {
            if (!isConnected)
            {
                return false;
            }
            var writer = new NetworkWriter();
            if (msg != null)
            {
                msg.Serialize(writer);
            }
            var payload = writer.ToArray();
            // This stub sends its own length-prefixed frames over TCP; for an empty payload the
            // length field is 2 and the frame is 6 bytes. Unity's UNET transport uses UDP with its
            // own packet format, so only peers that use this same framing can talk to this stub.
            var frame = new byte[6 + payload.Length];
            BinaryPrimitives.WriteInt32LittleEndian(frame, payload.Length + 2);
            BinaryPrimitives.WriteInt16LittleEndian(frame.AsSpan(4), msgType);
            payload.CopyTo(frame, 6);
            try
            {
                lock (__lock)
                {
                    __stream.Write(frame, 0, frame.Length);
                }
                return true;
            }
            catch (Exception)
            {
                // The reading thread sees the broken socket and reports the disconnect.
                return false;
            }
        }

        /// <summary>Closes the connection from this side; this side's Disconnect handler is not called.</summary>
        public void Disconnect()
        {
            if (__isClosed)
            {
                return;
            }
            __isClosed = true;
            if (__tcp != null)
            {
                __tcp.Close();
            }
            if (__onClosed != null)
            {
                __onClosed();
            }
        }

        /// <summary>Client side: connects on a background thread, then reads.</summary>
        internal void __Connect(string address, int port)
        {
            new Thread(() =>
            {
                var tcp = new TcpClient();
                try
                {
                    tcp.Connect(address, port);
                }
                catch (Exception exception)
                {
                    tcp.Dispose();
                    NetworkTransport.__Post(() => __OnError(address, port, exception));
                    return;
                }
                __Attach(tcp);
                NetworkTransport.__Post(__OnConnected);
                __Read();
            }) { IsBackground = true, Name = "NetworkClient " + address + ":" + port }.Start();
        }

        /// <summary>Server side: an accepted socket; its accept event is queued before anything it reads.</summary>
        internal void __Accept(TcpClient tcp, Action onAccepted)
        {
            __Attach(tcp);
            NetworkTransport.__Post(onAccepted);
            new Thread(__Read) { IsBackground = true, Name = "NetworkServer connection" }.Start();
        }

        internal void __OnConnected()
        {
            if (__isClosed)
            {
                __tcp.Close();
                return;
            }
            __isConnected = true;
            __Invoke(MsgType.Connect, new NetworkReader());
        }

        void __Attach(TcpClient tcp)
        {
            tcp.NoDelay = true;
            __stream = tcp.GetStream();
            __tcp = tcp;
        }

        void __Read()
        {
            try
            {
                var header = new byte[6];
                while (true)
                {
                    __stream.ReadExactly(header, 0, header.Length);
                    var payload = new byte[BinaryPrimitives.ReadInt32LittleEndian(header) - 2];
                    var msgType = BinaryPrimitives.ReadInt16LittleEndian(header.AsSpan(4));
                    __stream.ReadExactly(payload, 0, payload.Length);
                    NetworkTransport.__Post(() => __OnData(msgType, payload));
                }
            }
            catch (Exception)
            {
                NetworkTransport.__Post(__OnLost);
            }
        }

        void __OnData(short msgType, byte[] payload)
        {
            if (!__isClosed)
            {
                __Invoke(msgType, new NetworkReader(payload));
            }
        }

        void __OnLost()
        {
            if (__isClosed)
            {
                return;
            }
            Disconnect();
            __Invoke(MsgType.Disconnect, new NetworkReader());
        }

        void __OnError(string address, int port, Exception exception)
        {
            if (__isClosed)
            {
                return;
            }
            __isClosed = true;
            Debug.LogWarning("NetworkClient: cannot connect to " + address + ":" + port + ": " + exception.Message);
            __Invoke(MsgType.Error, new NetworkReader());
        }

        void __Invoke(short msgType, NetworkReader reader)
        {
            NetworkMessageDelegate handler;
            if (__handlers != null && __handlers.TryGetValue(msgType, out handler))
            {
                handler(new NetworkMessage { conn = this, reader = reader });
            }
            else if (msgType != MsgType.Connect && msgType != MsgType.Disconnect && msgType != MsgType.Error)
            {
                Debug.LogError("Unknown message ID " + msgType + " connId:" + connectionId);
            }
        }
    }
}

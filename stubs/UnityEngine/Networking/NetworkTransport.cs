// Stand-in for Unity's networking (UNET low-level API): the transport's event queue. Socket threads only
// queue events; the frame loop runs them, so every callback happens on the frame loop.
using System;
using System.Collections.Concurrent;

namespace UnityEngine.Networking
{
    internal static class NetworkTransport
    {
        static readonly ConcurrentQueue<Action> __events = new ConcurrentQueue<Action>();

        internal static void __Post(Action e)
        {
            __events.Enqueue(e);
        }

        /// <summary>Stops the server, closes every client and drops the queued events.</summary>
        internal static void __Reset()
        {
            NetworkServer.Shutdown();
            foreach (var client in NetworkClient.__all.ToArray())
            {
                client.Disconnect();
            }
            __events.Clear();
        }

        /// <summary>Runs the events queued before this call; EngineLoop.Step calls it once a frame.</summary>
        internal static void Update()
        {
            Action e;
            for (var count = __events.Count; count > 0 && __events.TryDequeue(out e); --count)
            {
                try
                {
                    e();
                }
                catch (Exception exception)
                {
                    Debug.LogException(exception);
                }
            }
        }
    }
}

namespace UnityEngine
{
    public static partial class EngineLoop
    {
        static partial void __PumpNetwork()
        {
            Networking.NetworkTransport.Update();
        }

        static partial void __ResetNetwork()
        {
            Networking.NetworkTransport.__Reset();
        }
    }
}

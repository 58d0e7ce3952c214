/*
 * Client side of a room relay: it opens a NetworkClient to address and port and mirrors the
 * server's room by keeping one behaviour per player. Create spawns a behaviour, Destroy removes
 * one, and Rpc and Ready are dispatched to the behaviour whose index matches the message. Handlers
 * are cached in __handlers so that every new NetworkClient built by Create gets them again.
 * __Close is the one teardown path, shared by Create, Shutdown and a disconnect; it drops the
 * client and destroys every player.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Networking.NetworkSystem;

/// <summary>
/// Connects to a master server, joins a room and keeps a behaviour for every player of it.
/// </summary>
public class MasterClient : Master
{
    public string address;

    public int port;

    /// <summary>
    /// Null before Create and after __Close; Send returns false while it is null.
    /// </summary>
    NetworkClient __client;

    /// <summary>
    /// Set from a spawned behaviour whose isLocalPlayer is true; null when no such player exists.
    /// </summary>
    MasterBehaviour __localPlayer;

    List<MasterBehaviour> __players = new List<MasterBehaviour>();

    /// <summary>
    /// Handlers by message type, kept across connections; registering a type again replaces its
    /// earlier handler.
    /// </summary>
    Dictionary<short, NetworkMessageDelegate> __handlers = new Dictionary<short, NetworkMessageDelegate>();

    public event NetworkMessageDelegate onConnect;

    public event NetworkMessageDelegate onDisconnect;

    public event NetworkMessageDelegate onError;

    public MasterBehaviour localPlayer
    {
        get
        {
            return __localPlayer;
        }
    }

    public IEnumerable<MasterBehaviour> players
    {
        get
        {
            return __players;
        }
    }

    public int playerCount
    {
        get
        {
            return __players.Count;
        }
    }

    /// <summary>
    /// Ends an earlier connection, then connects; onConnect or onError follows.
    /// </summary>
    public override void Create()
    {
        // Closing first drops any earlier client and its players, so calling Create twice never
        // leaves two connections or stale players.
        __Close();

        __client = new NetworkClient();
        // Handlers go on before Connect, so the Connect or Error message that follows already has
        // a receiver.
        foreach (var handler in __handlers)
        {
            __client.RegisterHandler(handler.Key, handler.Value);
        }

        __client.Connect(address, port);
    }

    /// <summary>
    /// Asks to join a room; the server reads the message when it chooses the room.
    /// </summary>
    public void Register(MessageBase message)
    {
        // A null message is replaced by an empty one, so a body is always sent.
        Send(MasterMessage.Register, message == null ? new EmptyMessage() : message);
    }

    public void Unregister(int index, MessageBase message)
    {
        // The caller's message is serialized into bytes and carried as the data of a MasterMessage
        // whose index names the player leaving; a null message gives zero bytes.
        var writer = new NetworkWriter();
        if (message != null)
        {
            message.Serialize(writer);
        }

        var data = writer.ToArray();
        Send(MasterMessage.Unregister, new MasterMessage(index, 0, data, data.Length));
    }

    public bool Send(short msgType, MessageBase message)
    {
        // False both when no client exists and when the client's send fails.
        return __client != null && __client.Send(msgType, message);
    }

    public void RegisterHandler(short msgType, NetworkMessageDelegate handler)
    {
        __handlers[msgType] = handler;
        if (__client != null)
        {
            // Without a client the handler only waits in the cache until the next Create registers
            // it.
            __client.RegisterHandler(msgType, handler);
        }
    }

    public void UnregisterHandler(short msgType)
    {
        // Removed from the cache as well, so a later Create does not restore it.
        __handlers.Remove(msgType);
        if (__client != null)
        {
            __client.UnregisterHandler(msgType);
        }
    }

    /// <summary>
    /// Disconnects and destroys the players.
    /// </summary>
    public override void Shutdown()
    {
        __Close();
    }

    internal override void _Rpc(MasterBehaviour behaviour, short msgType, byte[] data, int count)
    {
        // The behaviour's index lets the server find its node, and msgType travels in the
        // message's value.
        Send(MasterMessage.Rpc, new MasterMessage(behaviour.index, msgType, data, count));
    }

    internal void _SendReady(MasterBehaviour behaviour)
    {
        Send(MasterMessage.Ready, new MasterMessage(behaviour.index, 0, null, 0));
    }

    /// <summary>
    /// Replaces every player's behaviour by one spawned from the prefab that copies it.
    /// </summary>
    protected void _Swap(MasterBehaviour prefab, bool isCreate)
    {
        if (prefab == null)
        {
            return;
        }

        // The loop runs by index because each element is replaced in place and the count never
        // changes.
        for (var i = 0; i < __players.Count; ++i)
        {
            var player = __players[i];
            var behaviour = Instantiate(prefab, transform);
            // When CopyFrom refuses, the new copy is discarded and the old behaviour stays at i.
            if (!behaviour.CopyFrom(player))
            {
                Destroy(behaviour.gameObject);
                continue;
            }

            __players[i] = behaviour;
            // Keeps localPlayer pointing at the replacement rather than at the object about to be
            // destroyed.
            if (ReferenceEquals(__localPlayer, player))
            {
                __localPlayer = behaviour;
            }

            if (player != null)
            {
                Destroy(player.gameObject);
            }

            if (isCreate)
            {
                behaviour._OnCreate();
            }
        }
    }

    protected override void Awake()
    {
        base.Awake();

        // Registered in Awake, so the handlers are cached before any Create can build a client.
        RegisterHandler(MsgType.Connect, __OnConnect);
        RegisterHandler(MsgType.Disconnect, __OnDisconnect);
        RegisterHandler(MsgType.Error, __OnError);
        RegisterHandler(MasterMessage.Create, __OnCreate);
        RegisterHandler(MasterMessage.Destroy, __OnDestroy);
        RegisterHandler(MasterMessage.Rpc, __OnRpc);
        RegisterHandler(MasterMessage.Ready, __OnReady);
    }

    MasterBehaviour __GetPlayer(int index)
    {
        foreach (var player in __players)
        {
            // Linear search; the first behaviour with that index is returned.
            if (player.index == index)
            {
                return player;
            }
        }

        return null;
    }

    void __Close()
    {
        if (__client != null)
        {
            __client.Disconnect();
            __client = null;
        }

        // The list and the local player are cleared before any player is destroyed, so they are
        // already empty while _Destroy runs.
        var players = __players.ToArray();
        __players.Clear();
        __localPlayer = null;
        foreach (var player in players)
        {
            _Destroy(player);
        }
    }

    void __OnConnect(NetworkMessage message)
    {
        if (onConnect != null)
        {
            onConnect(message);
        }
    }

    void __OnDisconnect(NetworkMessage message)
    {
        // Closing before raising means listeners see no client and no players.
        __Close();

        if (onDisconnect != null)
        {
            onDisconnect(message);
        }
    }

    void __OnError(NetworkMessage message)
    {
        if (onError != null)
        {
            onError(message);
        }
    }

    /// <summary>
    /// A player of the room: spawned, then onCreate and onStart.
    /// </summary>
    void __OnCreate(NetworkMessage message)
    {
        var masterMessage = message.ReadMessage<MasterMessage>();
        // A second Create for an index already held is ignored.
        if (!ReferenceEquals(__GetPlayer(masterMessage.index), null))
        {
            return;
        }

        // A nonzero value marks the local player; the server sends 1 for players owned by the
        // receiving connection.
        var behaviour = _Spawn(clientPrefab, masterMessage.index, masterMessage.value != 0);
        if (behaviour == null)
        {
            return;
        }

        __players.Add(behaviour);
        if (behaviour.isLocalPlayer)
        {
            __localPlayer = behaviour;
        }

        // The behaviour is already in players, and already the localPlayer when local, before
        // _OnCreate runs.
        behaviour._OnCreate();

        // Lobby behaviours also get _OnStart, always after _OnCreate.
        var lobbyBehaviour = behaviour as MasterLobbyBehaviour;
        if (lobbyBehaviour != null)
        {
            lobbyBehaviour._OnStart();
        }
    }

    void __OnDestroy(NetworkMessage message)
    {
        var behaviour = __GetPlayer(message.ReadMessage<MasterMessage>().index);
        if (ReferenceEquals(behaviour, null))
        {
            return;
        }

        __players.Remove(behaviour);
        if (ReferenceEquals(__localPlayer, behaviour))
        {
            // Another player flagged as local takes over; Find gives null when none is left.
            __localPlayer = __players.Find(player => player.isLocalPlayer);
        }

        _Destroy(behaviour);
    }

    void __OnRpc(NetworkMessage message)
    {
        _OnRpc(message.ReadMessage<MasterMessage>());
    }

    /// <summary>
    /// Hands a player's message to its behaviour.
    /// </summary>
    internal virtual void _OnRpc(MasterMessage message)
    {
        var behaviour = __GetPlayer(message.index);
        if (behaviour != null)
        {
            // The message's value selects the call, and its data is wrapped in a reader.
            behaviour._Invoke(message.value, new NetworkReader(message.data));
        }
    }

    void __OnReady(NetworkMessage message)
    {
        var masterMessage = message.ReadMessage<MasterMessage>();
        // Only lobby behaviours keep a ready state; Ready for any other player is ignored.
        var behaviour = __GetPlayer(masterMessage.index) as MasterLobbyBehaviour;
        if (behaviour != null)
        {
            behaviour._SetReady(masterMessage.value != 0);
        }
    }
}

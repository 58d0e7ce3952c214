/*
 * Server side of the room relay: it listens on port with NetworkServer, places each player that
 * registers into a room, and relays messages among the players of a room. __nodes maps a global
 * player index to its room, its slot in the room and its connection, and __rooms maps a room index
 * to its behaviours by slot. On Register the server spawns a behaviour, sends the joiner one
 * Create per room member, and sends the rest of the room a Create for the joiner. Incoming Rpc and
 * Unregister are accepted only from the connection that owns the index. _Remove is the single
 * leaving path, used by unregister, disconnect and __Close; it notifies the room and drops a room
 * once it is empty.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Listens for master clients, puts each registered player in a room and relays the players'
/// messages within their rooms.
/// </summary>
public class MasterServer : Master
{
    /// <summary>
    /// Where a player is: its room, its number in the room and its connection.
    /// </summary>
    public struct Node
    {
        /// <summary>
        /// Key of the player's room in __rooms.
        /// </summary>
        public int roomIndex;
        /// <summary>
        /// Slot of the player within its room's pool.
        /// </summary>
        public int playerIndex;
        /// <summary>
        /// NetworkServer connection that owns this player.
        /// </summary>
        public int connectionId;

        public Node(int roomIndex, int playerIndex, int connectionId)
        {
            this.roomIndex = roomIndex;
            this.playerIndex = playerIndex;
            this.connectionId = connectionId;
        }
    }

    public int port;

    /// <summary>
    /// Players a room holds.
    /// </summary>
    public int roomSize = 2;

    /// <summary>
    /// True only after a successful Listen; it gates live handler registration and the shutdown in
    /// __Close.
    /// </summary>
    bool __isListening;

    /// <summary>
    /// Keyed by the global player index, which is also behaviour.index and the index in every
    /// MasterMessage.
    /// </summary>
    Pool<Node> __nodes = new Pool<Node>();

    /// <summary>
    /// Room index to a pool of behaviours keyed by playerIndex.
    /// </summary>
    Pool<Pool<MasterBehaviour>> __rooms = new Pool<Pool<MasterBehaviour>>();

    Dictionary<short, NetworkMessageDelegate> __handlers = new Dictionary<short, NetworkMessageDelegate>();

    /// <summary>
    /// Raised after a player joined and its room was told.
    /// </summary>
    public event Action<MasterBehaviour> onRegistered;

    public int nodeCount
    {
        get
        {
            // Counted by walking the pool's entries.
            var count = 0;
            foreach (var node in __nodes)
            {
                ++count;
            }

            return count;
        }
    }

    /// <summary>
    /// Ends an earlier session, then listens.
    /// </summary>
    public override void Create()
    {
        __Close();

        foreach (var handler in __handlers)
        {
            NetworkServer.RegisterHandler(handler.Key, handler.Value);
        }

        // The Listen result is stored so RegisterHandler and __Close know whether the server is
        // running.
        __isListening = NetworkServer.Listen(port);
    }

    /// <summary>
    /// Stops listening and destroys the players.
    /// </summary>
    public override void Shutdown()
    {
        __Close();
    }

    public void RegisterHandler(short msgType, NetworkMessageDelegate handler)
    {
        __handlers[msgType] = handler;
        // Otherwise the handler waits in the cache until Create registers it.
        if (__isListening)
        {
            NetworkServer.RegisterHandler(msgType, handler);
        }
    }

    public bool GetNode(int index, out Node node)
    {
        return __nodes.TryGetValue(index, out node);
    }

    public int GetPlayerCount(int roomIndex)
    {
        var count = 0;
        var room = GetRoom(roomIndex);
        if (room != null)
        {
            foreach (var player in room)
            {
                // Slots holding null are not counted; for example, a room with behaviours in slots
                // 0 and 2 and null in slot 1 counts 2.
                if (!ReferenceEquals(player.Value, null))
                {
                    ++count;
                }
            }
        }

        return count;
    }

    public MasterBehaviour GetPlayer(int roomIndex, int playerIndex)
    {
        MasterBehaviour player;
        var room = GetRoom(roomIndex);

        return room != null && room.TryGetValue(playerIndex, out player) ? player : null;
    }

    /// <summary>
    /// The room's players by their number in it; null for a room with nobody.
    /// </summary>
    public Pool<MasterBehaviour> GetRoom(int roomIndex)
    {
        Pool<MasterBehaviour> room;

        return __rooms.TryGetValue(roomIndex, out room) ? room : null;
    }

    /// <summary>
    /// A room takes a player while it is not full.
    /// </summary>
    public virtual bool CheckRoom(int roomIndex)
    {
        // With roomSize 2, a room holding one player accepts and a room holding two refuses.
        return GetPlayerCount(roomIndex) < roomSize;
    }

    /// <summary>
    /// Sends behaviour index's message to one player of its room.
    /// </summary>
    public void Rpc(int playerIndex, int index, short msgType, byte[] data, int count)
    {
        Node node;
        Node target;
        // An unknown sender index sends nothing.
        if (!__nodes.TryGetValue(index, out node))
        {
            return;
        }

        // The target is searched only in the sender's room, so playerIndex is a slot of that room;
        // the message carries the sender's index, so the receiving client dispatches it on the
        // sender's behaviour.
        var player = GetPlayer(node.roomIndex, playerIndex);
        if (player != null && __nodes.TryGetValue(player.index, out target))
        {
            NetworkServer.SendToClient(target.connectionId, MasterMessage.Rpc, new MasterMessage(index, msgType, data, count));
        }
    }

    internal override void _Rpc(MasterBehaviour behaviour, short msgType, byte[] data, int count)
    {
        Node node;
        // A behaviour that is not the one stored at its node's slot sends nothing.
        if (__nodes.TryGetValue(behaviour.index, out node) && ReferenceEquals(GetPlayer(node.roomIndex, node.playerIndex), behaviour))
        {
            _Send(node.roomIndex, MasterMessage.Rpc, new MasterMessage(behaviour.index, msgType, data, count));
        }
    }

    /// <summary>
    /// The room for a player who asks to join: the first room CheckRoom accepts, else a new one.
    /// </summary>
    protected virtual int _GetRoomIndex(NetworkMessage message)
    {
        // Rooms are tried in the pool's enumeration order.
        foreach (var room in __rooms)
        {
            if (CheckRoom(room.Key))
            {
                return room.Key;
            }
        }

        // Otherwise the lowest unused index is taken; if rooms 0 and 2 exist and are both full,
        // the result is 1.
        var roomIndex = 0;
        while (GetRoom(roomIndex) != null)
        {
            ++roomIndex;
        }

        return roomIndex;
    }

    /// <summary>
    /// Sends a message to every connection with a player in the room.
    /// </summary>
    protected void _Send(int roomIndex, short msgType, MessageBase message)
    {
        // Each connection is sent the message once, even when it owns several players in the room.
        foreach (var connectionId in __GetConnectionIds(roomIndex))
        {
            NetworkServer.SendToClient(connectionId, msgType, message);
        }
    }

    /// <summary>
    /// Destroys a player's behaviour (onDestroy first) and tells its room.
    /// </summary>
    protected virtual void _Remove(int index)
    {
        Node node;
        if (!__nodes.TryGetValue(index, out node))
        {
            return;
        }

        var behaviour = GetPlayer(node.roomIndex, node.playerIndex);
        if (behaviour != null)
        {
            // onDestroy runs while the behaviour is still in its room and its node still exists.
            behaviour._OnDestroy();
        }

        // Connections are gathered before removal, so the leaving player's own connection also
        // gets Destroy.
        var connectionIds = __GetConnectionIds(node.roomIndex);
        var room = GetRoom(node.roomIndex);
        room.RemoveAt(node.playerIndex);
        __nodes.RemoveAt(index);

        var message = new MasterMessage(index, 0, null, 0);
        foreach (var connectionId in connectionIds)
        {
            NetworkServer.SendToClient(connectionId, MasterMessage.Destroy, message);
        }

        if (behaviour != null)
        {
            // The game object is destroyed only after the clients have been told.
            Destroy(behaviour.gameObject);
        }

        // An empty room is dropped, so _GetRoomIndex can hand out its index again.
        if (GetPlayerCount(node.roomIndex) == 0)
        {
            __rooms.RemoveAt(node.roomIndex);
        }
    }

    protected override void Awake()
    {
        base.Awake();

        RegisterHandler(MsgType.Disconnect, __OnDisconnect);
        RegisterHandler(MasterMessage.Register, __OnRegister);
        RegisterHandler(MasterMessage.Unregister, __OnUnregister);
        RegisterHandler(MasterMessage.Rpc, __OnRpc);
    }

    List<int> __GetConnectionIds(int roomIndex)
    {
        var connectionIds = new List<int>();
        var room = GetRoom(roomIndex);
        if (room != null)
        {
            Node node;
            foreach (var player in room)
            {
                // Null slots are skipped and connections are added without duplicates.
                if (!ReferenceEquals(player.Value, null) && __nodes.TryGetValue(player.Value.index, out node) && !connectionIds.Contains(node.connectionId))
                {
                    connectionIds.Add(node.connectionId);
                }
            }
        }

        return connectionIds;
    }

    void __Close()
    {
        if (__isListening)
        {
            __isListening = false;
            NetworkServer.Shutdown();
        }

        // The keys are copied first because _Remove changes __nodes.
        var indices = new List<int>();
        foreach (var node in __nodes)
        {
            indices.Add(node.Key);
        }

        foreach (var index in indices)
        {
            _Remove(index);
        }
    }

    /// <summary>
    /// Spawns the joiner (onCreate), tells it of everyone in the room and the room of it, then raises
    /// onRegistered.
    /// </summary>
    void __OnRegister(NetworkMessage message)
    {
        var connectionId = message.conn.connectionId;
        var roomIndex = _GetRoomIndex(message);
        // A negative index from an override, a full room or a missing serverPrefab refuses the
        // joiner, who gets no message.
        if (serverPrefab == null || roomIndex < 0 || !CheckRoom(roomIndex))
        {
            Debug.LogWarning("MasterServer: no room for connection " + connectionId);
            return;
        }

        var room = GetRoom(roomIndex);
        // A new room is inserted under the chosen index.
        if (room == null)
        {
            room = new Pool<MasterBehaviour>();
            __rooms.Insert(roomIndex, room);
        }

        // The slot is reserved with null first, so the node can record playerIndex and _Spawn can
        // get the global index; the slot is then filled with the behaviour.
        var playerIndex = room.Add(null);
        var index = __nodes.Add(new Node(roomIndex, playerIndex, connectionId));
        var behaviour = _Spawn(serverPrefab, index, false);
        room.Insert(playerIndex, behaviour);
        behaviour._OnCreate();

        Node node;
        foreach (var player in room)
        {
            if (__nodes.TryGetValue(player.Value.index, out node))
            {
                // The joiner gets one Create per room member, itself included, and value 1 marks
                // the players its own connection owns, which its client takes as local.
                message.conn.Send(MasterMessage.Create, new MasterMessage(player.Value.index, (short)(node.connectionId == connectionId ? 1 : 0), null, 0));
            }
        }

        var joiner = new MasterMessage(index, 0, null, 0);
        // The other connections get a single Create for the joiner; the joiner's connection is
        // skipped because it was just told.
        foreach (var id in __GetConnectionIds(roomIndex))
        {
            if (id != connectionId)
            {
                NetworkServer.SendToClient(id, MasterMessage.Create, joiner);
            }
        }

        if (onRegistered != null)
        {
            onRegistered(behaviour);
        }
    }

    void __OnUnregister(NetworkMessage message)
    {
        Node node;
        var index = message.ReadMessage<MasterMessage>().index;
        // Only the connection that owns the index can unregister it.
        if (__nodes.TryGetValue(index, out node) && node.connectionId == message.conn.connectionId)
        {
            _Remove(index);
        }
    }

    void __OnDisconnect(NetworkMessage message)
    {
        // Indices are collected first, since one connection may own several players and _Remove
        // changes __nodes.
        var indices = new List<int>();
        foreach (var node in __nodes)
        {
            if (node.Value.connectionId == message.conn.connectionId)
            {
                indices.Add(node.Key);
            }
        }

        foreach (var index in indices)
        {
            _Remove(index);
        }
    }

    void __OnRpc(NetworkMessage message)
    {
        Node node;
        var masterMessage = message.ReadMessage<MasterMessage>();
        // An index not owned by the sending connection is ignored.
        if (__nodes.TryGetValue(masterMessage.index, out node) && node.connectionId == message.conn.connectionId)
        {
            var behaviour = GetPlayer(node.roomIndex, node.playerIndex);
            if (behaviour != null)
            {
                // The call runs on the server's behaviour for that player.
                behaviour._Invoke(masterMessage.value, new NetworkReader(masterMessage.data));
            }
        }
    }
}

using System.Collections.Generic;
using UnityEngine.Networking;
using UnityEngine.Networking.NetworkSystem;

/// <summary>
/// A master server with a lobby: a full room whose players are all ready starts its match, and a room
/// in a match whose players are all ready again ends it.
/// </summary>
public class MasterLobbySever : MasterServer
{
    HashSet<int> __matchRoomIndices = new HashSet<int>();

    /// <summary>
    /// A room takes a player while it is not full and not in a match.
    /// </summary>
    public override bool CheckRoom(int roomIndex)
    {
        return base.CheckRoom(roomIndex) && !__matchRoomIndices.Contains(roomIndex);
    }

    protected override void _Remove(int index)
    {
        Node node;
        var hasNode = GetNode(index, out node);

        base._Remove(index);

        if (hasNode)
        {
            __Check(node.roomIndex);
        }
    }

    protected override void Awake()
    {
        base.Awake();

        RegisterHandler(MasterMessage.Ready, __OnReady);
    }

    void __SetReady(int roomIndex, MasterLobbyBehaviour behaviour, bool isReady)
    {
        behaviour._SetReady(isReady);
        _Send(roomIndex, MasterMessage.Ready, new MasterMessage(behaviour.index, (short)(isReady ? 1 : 0), null, 0));
    }

    /// <summary>
    /// Starts or ends the room's match once all its players are ready; ready states are reset.
    /// </summary>
    void __Check(int roomIndex)
    {
        var count = GetPlayerCount(roomIndex);
        if (count == 0)
        {
            __matchRoomIndices.Remove(roomIndex);
            return;
        }

        var isMatch = __matchRoomIndices.Contains(roomIndex);
        if (!isMatch && count < roomSize)
        {
            return;
        }

        var players = new List<MasterLobbyBehaviour>();
        foreach (var player in GetRoom(roomIndex))
        {
            var lobbyBehaviour = player.Value as MasterLobbyBehaviour;
            if (lobbyBehaviour == null || !lobbyBehaviour.isReady)
            {
                return;
            }

            players.Add(lobbyBehaviour);
        }

        foreach (var player in players)
        {
            __SetReady(roomIndex, player, false);
        }

        if (isMatch)
        {
            __matchRoomIndices.Remove(roomIndex);
            foreach (var player in players)
            {
                player._OnUnload();
            }

            _Send(roomIndex, MasterMessage.Unload, new EmptyMessage());
        }
        else
        {
            __matchRoomIndices.Add(roomIndex);
            _Send(roomIndex, MasterMessage.Load, new EmptyMessage());
        }
    }

    void __OnReady(NetworkMessage message)
    {
        Node node;
        var index = message.ReadMessage<MasterMessage>().index;
        if (!GetNode(index, out node) || node.connectionId != message.conn.connectionId)
        {
            return;
        }

        var behaviour = GetPlayer(node.roomIndex, node.playerIndex) as MasterLobbyBehaviour;
        if (behaviour != null)
        {
            __SetReady(node.roomIndex, behaviour, !behaviour.isReady);
            __Check(node.roomIndex);
        }
    }
}

/*
 * Groups connections into rooms by game type and scene index. A client first sends a
 * GameTypeMessage on the Info id. __OnPostScene records that type against the connection id and
 * replies with the challenge or tournament scene list. When the base server later asks
 * _GetRoomIndex about a message from a recorded connection, the message is read as a
 * GameIndexMessage. It is matched to an existing room of the same type and index, or a new room is
 * added. GetRoomType and GetRoomSceneData map a room id back to its type and scene data.
 */
using UnityEngine.Networking;

public class GameServer : MasterLobbySever
{
    public int startTime;
    public GameSceneInfo[] challengeInfos;
    public GameSceneInfo[] tournamentInfos;

    public struct Room
    {
        public GameType type;
        public int index;
        public bool isLoaded;

        public Room(GameType type, int index, bool isLoaded)
        {
            this.type = type;
            this.index = index;
            this.isLoaded = isLoaded;
        }
    }

    /// <summary>
    /// Room ids map to rooms, and connection ids to the game type chosen in __OnPostScene. Both
    /// pools are created on first use.
    /// </summary>
    private Pool<Room> __rooms;
    private Pool<GameType> __players;

    /// <summary>
    /// Unknown ids return false with type left as Challenge.
    /// </summary>
    public bool GetRoomType(int index, out GameType type)
    {
        type = GameType.Challenge;
        if (__rooms == null)
            return false;

        Room room;
        if (!__rooms.TryGetValue(index, out room))
            return false;

        type = room.type;

        return true;
    }

    /// <summary>
    /// Returns false for an unknown id, an unlisted type, or an index outside that type's scene
    /// list.
    /// </summary>
    public bool GetRoomSceneData(int index, out GameSceneData data)
    {
        data = new GameSceneData();

        if (__rooms == null)
            return false;

        Room room;
        if (!__rooms.TryGetValue(index, out room))
            return false;
        
        switch (room.type)
        {
            case GameType.Challenge:
                if (room.index < 0 || room.index >= challengeInfos.Length)
                    return false;

                data = challengeInfos[room.index].data;
                break;
            case GameType.Tournament:
                if (room.index < 0 || room.index >= tournamentInfos.Length)
                    return false;

                data = tournamentInfos[room.index].data;
                break;
            default:
                return false;
        }
        
        return true;
    }

    /// <summary>
    /// Falls back to the base index when there is no connection, no recorded type for it, or no
    /// index message.
    /// </summary>
    protected override int _GetRoomIndex(NetworkMessage message)
    {
        var conn = message == null ? null : message.conn;
        if (conn == null)
            return base._GetRoomIndex(message);

        GameType type;
        if (__players == null || !__players.TryGetValue(conn.connectionId, out type))
            return base._GetRoomIndex(message);

        var indexMessage = message.ReadMessage<GameIndexMessage>();
        if (indexMessage == null)
            return base._GetRoomIndex(message);
        
        if (__rooms == null)
        {
            __rooms = new Pool<Room>();
        }
        else
        {
            Room room;
            var id = -1;
            foreach (var roomById in __rooms)
            {
                id = roomById.Key;
                room = roomById.Value;

                // The first room in iteration order that matches type and index, is either not
                // loaded yet or empty, and passes CheckRoom wins.
                if (type == room.type && 
                    indexMessage.index == room.index && 
                    (!room.isLoaded || GetPlayerCount(id) == 0) && 
                    CheckRoom(id))
                    break;

                // Resetting here means a loop that ends without a match leaves -1.
                id = -1;
            }

            if (id != -1 && __rooms.TryGetValue(id, out room))
            {
                // Room is a struct, so the changed copy is stored back under the same id. If a
                // second player joins a room that already has one, isLoaded becomes true, and
                // later joiners skip the room until it empties.
                room.isLoaded = GetPlayerCount(id) > 0;
                __rooms.Insert(id, room);

                return id;
            }
        }

        // Also reached right after the pool is created. The new room starts unloaded, and its id
        // from Add is returned.
        return __rooms.Add(new Room(type, indexMessage.index, false));
    }

    private void __OnPostScene(NetworkMessage message)
    {
        var conn = message == null ? null : message.conn;
        if (conn == null)
            return;
        
        var typeMessage = message.ReadMessage<GameTypeMessage>();
        if (typeMessage == null)
            return;

        if (__players == null)
        {
            __players = new Pool<GameType>();
        }

        // Keyed by connection id, so a later type message from the same connection is recorded
        // under the same key.
        __players.Insert(conn.connectionId, typeMessage.type);

        // Any other type is recorded but gets no scene list.
        switch(typeMessage.type)
        {
            case GameType.Challenge:
                conn.Send((short)GameLobby.Message.Info, new GameSceneMessage(challengeInfos));
                break;
            case GameType.Tournament:
                conn.Send((short)GameLobby.Message.Info, new GameSceneMessage(tournamentInfos));
                break;
        }
    }

    private void Awake()
    {
        base.Awake();

        RegisterHandler((short)GameLobby.Message.Info, __OnPostScene);
    }
}

/*
 * Network messages for the lobby. GameSceneMessage carries scene entries (scene data plus player
 * count), GameTypeMessage carries a game type as an Int32, and GameIndexMessage carries an index
 * as a packed unsigned integer. In each class, Deserialize reads fields back in the order
 * Serialize writes them.
 */
using UnityEngine.Networking;

[System.Serializable]
public struct GameSceneInfo
{
    public GameSceneData data;
    public int playerCount;

    public GameSceneInfo(GameSceneData data, int playerCount)
    {
        this.data = data;
        this.playerCount = playerCount;
    }
}

public class GameSceneMessage : MessageBase
{
    public GameSceneInfo[] infos;

    public GameSceneMessage(GameSceneInfo[] infos)
    {
        this.infos = infos;
    }

    public GameSceneMessage() { }

    public override void Serialize(NetworkWriter writer)
    {
        // Array encoding is delegated to the generated network code, and Deserialize uses its
        // matching reader.
        Unity.GeneratedNetworkCode._WriteArrayGameSceneInfo_None(writer, infos);
    }

    public override void Deserialize(NetworkReader reader)
    {
        infos = Unity.GeneratedNetworkCode._ReadArrayGameSceneInfo_None(reader);
    }
}

public class GameTypeMessage : MessageBase
{
    public GameType type;

    public GameTypeMessage() { }
    public GameTypeMessage(GameType type)
    {
        this.type = type;
    }

    public override void Serialize(NetworkWriter writer)
    {
        writer.Write((int)type);
    }

    public override void Deserialize(NetworkReader reader)
    {
        // Any Int32 is cast to GameType, including values with no named member.
        type = (GameType)reader.ReadInt32();
    }
}

public class GameIndexMessage : MessageBase
{
    public int index;

    public GameIndexMessage() { }
    public GameIndexMessage(int index)
    {
        this.index = index;
    }

    public override void Serialize(NetworkWriter writer)
    {
        // A negative index round-trips through the uint cast: -1 becomes 0xFFFFFFFF and reads back
        // as -1, but costs the widest packed form.
        writer.WritePackedUInt32((uint)index);
    }

    public override void Deserialize(NetworkReader reader)
    {
        index = (int)reader.ReadPackedUInt32();
    }
}

using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Spawns the players' behaviours and carries their messages. On its own it is the in-process master
/// for practice: one server-side and one local client-side behaviour.
/// </summary>
public class Master : MonoBehaviour
{
    /// <summary>
    /// The behaviour spawned for a player on the server side.
    /// </summary>
    public MasterBehaviour serverPrefab;

    /// <summary>
    /// The behaviour spawned for a player on the client side.
    /// </summary>
    public MasterBehaviour clientPrefab;

    MasterBehaviour __server;

    MasterBehaviour __client;

    /// <summary>
    /// Ends an earlier session, then spawns both sides and raises their onCreate.
    /// </summary>
    public virtual void Create()
    {
        __End();

        __server = _Spawn(serverPrefab, 0, false);
        __client = _Spawn(clientPrefab, 0, true);

        if (__server != null)
        {
            __server._OnCreate();
        }

        if (__client != null)
        {
            __client._OnCreate();
        }
    }

    /// <summary>
    /// Ends the session.
    /// </summary>
    public virtual void Shutdown()
    {
        __End();
    }

    /// <summary>
    /// Sends a behaviour's message to the other side; here it arrives a frame later.
    /// </summary>
    internal virtual void _Rpc(MasterBehaviour behaviour, short msgType, byte[] data, int count)
    {
        MasterBehaviour target = null;
        if (ReferenceEquals(behaviour, __server))
        {
            target = __client;
        }
        else if (ReferenceEquals(behaviour, __client))
        {
            target = __server;
        }

        if (target != null)
        {
            var writer = new NetworkWriter();
            writer.Write(data, count);
            StartCoroutine(__Deliver(target, msgType, writer.ToArray()));
        }
    }

    /// <summary>
    /// Spawns a behaviour under this object.
    /// </summary>
    protected MasterBehaviour _Spawn(MasterBehaviour prefab, int index, bool isLocalPlayer)
    {
        if (prefab == null)
        {
            return null;
        }

        var behaviour = Instantiate(prefab, transform);
        behaviour._Init(this, index, isLocalPlayer);

        return behaviour;
    }

    /// <summary>
    /// Raises onDestroy, then destroys the behaviour's object.
    /// </summary>
    protected static void _Destroy(MasterBehaviour behaviour)
    {
        if (behaviour == null)
        {
            return;
        }

        behaviour._OnDestroy();
        if (behaviour != null)
        {
            Destroy(behaviour.gameObject);
        }
    }

    protected virtual void Awake()
    {
    }

    IEnumerator __Deliver(MasterBehaviour target, short msgType, byte[] data)
    {
        yield return null;

        if (target != null)
        {
            target._Invoke(msgType, new NetworkReader(data));
        }
    }

    void __End()
    {
        var server = __server;
        var client = __client;
        __server = null;
        __client = null;

        _Destroy(client);
        _Destroy(server);
    }
}

/// <summary>
/// The masters' own message: a behaviour index, a value (a message type or a flag) and bytes.
/// </summary>
class MasterMessage : MessageBase
{
    public const short Register = 1000;
    public const short Unregister = 1001;
    public const short Rpc = 1002;
    public const short Create = 1003;
    public const short Destroy = 1004;
    public const short Ready = 1005;
    public const short Load = 1006;
    public const short Unload = 1007;

    public int index;
    public short value;
    public byte[] data;

    int __count;

    public MasterMessage()
    {
    }

    public MasterMessage(int index, short value, byte[] data, int count)
    {
        this.index = index;
        this.value = value;
        this.data = data;
        __count = count;
    }

    public override void Serialize(NetworkWriter writer)
    {
        writer.WritePackedUInt32((uint)index);
        writer.Write(value);
        writer.WriteBytesAndSize(data, __count);
    }

    public override void Deserialize(NetworkReader reader)
    {
        index = (int)reader.ReadPackedUInt32();
        value = reader.ReadInt16();
        data = reader.ReadBytesAndSize();
    }
}

using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// A player's behaviour on one side of a master. Rpc reaches the same behaviour on the other side.
/// </summary>
public class MasterBehaviour : MonoBehaviour
{
    Master __master;

    int __index;

    bool __isLocalPlayer;

    Dictionary<short, Action<MasterBehaviour, NetworkReader>> __handlers;

    /// <summary>
    /// Raised once the master has set this behaviour up.
    /// </summary>
    public event Action onCreate;

    /// <summary>
    /// Raised when the player leaves, before the object is destroyed.
    /// </summary>
    public event Action onDestroy;

    public Master master
    {
        get
        {
            return __master;
        }
    }

    /// <summary>
    /// The player's number on the server.
    /// </summary>
    public int index
    {
        get
        {
            return __index;
        }
    }

    public bool isLocalPlayer
    {
        get
        {
            return __isLocalPlayer;
        }
    }

    public void RegisterHandler(short msgType, Action<MasterBehaviour, NetworkReader> handler)
    {
        if (__handlers == null)
        {
            __handlers = new Dictionary<short, Action<MasterBehaviour, NetworkReader>>();
        }

        __handlers[msgType] = handler;
    }

    public void Rpc(short msgType, MessageBase message)
    {
        var writer = new NetworkWriter();
        if (message != null)
        {
            message.Serialize(writer);
        }

        var data = writer.ToArray();
        Rpc(msgType, data, data.Length);
    }

    /// <summary>
    /// On a client it goes to this behaviour on the server; on the server to this behaviour on every
    /// client of its room.
    /// </summary>
    public void Rpc(short msgType, byte[] data, int count)
    {
        if (__master != null)
        {
            __master._Rpc(this, msgType, data, count);
        }
    }

    /// <summary>
    /// Takes the master, index and local flag of a behaviour this one replaces (even a destroyed one).
    /// </summary>
    public virtual bool CopyFrom(MasterBehaviour behaviour)
    {
        if (ReferenceEquals(behaviour, null))
        {
            return false;
        }

        __master = behaviour.__master;
        __index = behaviour.__index;
        __isLocalPlayer = behaviour.__isLocalPlayer;

        return true;
    }

    internal void _Init(Master master, int index, bool isLocalPlayer)
    {
        __master = master;
        __index = index;
        __isLocalPlayer = isLocalPlayer;
    }

    internal void _OnCreate()
    {
        if (onCreate != null)
        {
            onCreate();
        }
    }

    internal void _OnDestroy()
    {
        if (onDestroy != null)
        {
            onDestroy();
        }
    }

    internal void _Invoke(short msgType, NetworkReader reader)
    {
        Action<MasterBehaviour, NetworkReader> handler;
        if (__handlers != null && __handlers.TryGetValue(msgType, out handler))
        {
            handler(this, reader);
        }
    }
}

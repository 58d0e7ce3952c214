using System;

/// <summary>
/// A player's behaviour in a lobby: its ready state, the start of its match and the end of it.
/// </summary>
public class MasterLobbyBehaviour : MasterBehaviour
{
    bool __isReady;

    public event Action onReady;

    public event Action onNotReady;

    /// <summary>
    /// Raised on a client after onCreate, for a player the server announced.
    /// </summary>
    public event Action onStart;

    /// <summary>
    /// Raised on the server when the room's match ends.
    /// </summary>
    public event Action onUnload;

    public bool isReady
    {
        get
        {
            return __isReady;
        }
    }

    /// <summary>
    /// Asks the server to flip this player's ready state.
    /// </summary>
    public void SendReadyMessage()
    {
        var client = master as MasterClient;
        if (client != null)
        {
            client._SendReady(this);
        }
    }

    public override bool CopyFrom(MasterBehaviour behaviour)
    {
        if (!base.CopyFrom(behaviour))
        {
            return false;
        }

        var lobbyBehaviour = behaviour as MasterLobbyBehaviour;
        if (!ReferenceEquals(lobbyBehaviour, null))
        {
            __isReady = lobbyBehaviour.__isReady;
        }

        return true;
    }

    internal void _SetReady(bool isReady)
    {
        if (__isReady == isReady)
        {
            return;
        }

        __isReady = isReady;

        var handler = isReady ? onReady : onNotReady;
        if (handler != null)
        {
            handler();
        }
    }

    internal void _OnStart()
    {
        if (onStart != null)
        {
            onStart();
        }
    }

    internal void _OnUnload()
    {
        if (onUnload != null)
        {
            onUnload();
        }
    }
}

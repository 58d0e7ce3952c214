using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;

/// <summary>
/// A master client with a lobby: when the room's match starts it loads the online scene and swaps the
/// lobby behaviours for game ones; when the match is over it goes back.
/// </summary>
public class MasterLobbyClient : MasterClient
{
    /// <summary>
    /// The behaviour a player has during a match.
    /// </summary>
    public MasterBehaviour gamePrefab;

    public string onlineSceneName;

    public string offlineSceneName;

    /// <summary>
    /// Raised once the game behaviours are in place.
    /// </summary>
    public event Action onLoad;

    /// <summary>
    /// Set from the server's start or end of the match until the behaviours are swapped: the old ones
    /// are gone on the server, so what they send is dropped, and what the server sends the players
    /// waits for the new ones.
    /// </summary>
    bool __isSwapping;

    List<MasterMessage> __held = new List<MasterMessage>();

    public override void Create()
    {
        __isSwapping = false;
        __held.Clear();
        base.Create();
    }

    protected virtual IEnumerator _LoadOnlineScene()
    {
        if (!string.IsNullOrEmpty(onlineSceneName))
        {
            yield return SceneManager.LoadSceneAsync(onlineSceneName);
        }

        _OnOnlineSceneLoadedComplete();
    }

    protected void _OnOnlineSceneLoadedComplete()
    {
        _Swap(gamePrefab, true);
        __Release();

        if (onLoad != null)
        {
            onLoad();
        }
    }

    protected virtual IEnumerator _LoadOfflineScene()
    {
        if (!string.IsNullOrEmpty(offlineSceneName))
        {
            yield return SceneManager.LoadSceneAsync(offlineSceneName);
        }

        _OnOfflineSceneLoadedComplete();
    }

    protected void _OnOfflineSceneLoadedComplete()
    {
        _Swap(clientPrefab, false);
        __Release();
    }

    protected override void Awake()
    {
        base.Awake();

        RegisterHandler(MasterMessage.Load, __OnLoad);
        RegisterHandler(MasterMessage.Unload, __OnUnload);
    }

    internal override void _Rpc(MasterBehaviour behaviour, short msgType, byte[] data, int count)
    {
        if (!__isSwapping)
        {
            base._Rpc(behaviour, msgType, data, count);
        }
    }

    internal override void _OnRpc(MasterMessage message)
    {
        if (__isSwapping)
        {
            __held.Add(message);
        }
        else
        {
            base._OnRpc(message);
        }
    }

    void __Release()
    {
        __isSwapping = false;
        var held = __held.ToArray();
        __held.Clear();
        foreach (var message in held)
        {
            base._OnRpc(message);
        }
    }

    void __OnLoad(NetworkMessage message)
    {
        __isSwapping = true;
        StartCoroutine(_LoadOnlineScene());
    }

    void __OnUnload(NetworkMessage message)
    {
        __isSwapping = true;
        StartCoroutine(_LoadOfflineScene());
    }
}

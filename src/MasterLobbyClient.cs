using System;
using System.Collections;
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
    /// are gone on the server, so what they send is dropped.
    /// </summary>
    bool __isSwapping;

    public override void Create()
    {
        __isSwapping = false;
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
        __isSwapping = false;
        _Swap(gamePrefab, true);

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
        __isSwapping = false;
        _Swap(clientPrefab, false);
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

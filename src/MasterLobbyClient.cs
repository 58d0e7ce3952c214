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
    }

    protected override void Awake()
    {
        base.Awake();

        RegisterHandler(MasterMessage.Load, __OnLoad);
        RegisterHandler(MasterMessage.Unload, __OnUnload);
    }

    void __OnLoad(NetworkMessage message)
    {
        StartCoroutine(_LoadOnlineScene());
    }

    void __OnUnload(NetworkMessage message)
    {
        StartCoroutine(_LoadOfflineScene());
    }
}

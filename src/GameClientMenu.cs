/*
 * Runs the main menu. After login it either starts the challenge guide, when the user's flag is 0,
 * or raises onLogin. The play buttons ask the GameClient to create a game of a given type. When
 * the client calls back, the menu builds one venue entry per scene from a template SceneStyle.
 * Each entry gets a download button for scenes whose local copy is not current and a load button
 * that checks the entry fee before loading the lobby and the scene bundle. Practice and the guide
 * paths load the first scene's bundle, then its scene, and then either show the level's guide or
 * create a Master.
 */
using System.IO;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class GameClientMenu : MonoBehaviour
{
    public UnityEvent onLogin;
    public UnityEvent onFail;

    public string databaseAssetBundleName;
    public string databaseAssetName;

    public SceneStyle sceneStyle;

    /// <summary>
    /// Set by the Guide methods and read once the practice scene has loaded.
    /// </summary>
    private GameType __type;
    /// <summary>
    /// Reset after use, so a later plain Practice call creates a Master instead of showing the
    /// guide again.
    /// </summary>
    private bool __isGuide;

    public void Quit()
    {
        Transform container = sceneStyle != null ? sceneStyle.transform : null;
        Transform containerParent = container != null ? container.parent : null;
        if (containerParent != null)
        {
            // Every sibling of the template is destroyed, including all entries __LoadScenes put
            // under the same parent; the template itself is kept. Destroy takes effect at the end
            // of the frame, so the loop over children is not disturbed.
            foreach (Transform item in containerParent)
            {
                if (item != container)
                {
                    if (item != null)
                    {
                        Destroy(item.gameObject);
                    }
                }
            }
        }

        GameClientMain clientMain = GameClientMain.instance;
        GameClient client = clientMain != null ? clientMain.client : null;
        if (client != null)
        {
            client.Shutdown();
        }
    }

    public void PlayChallenge()
    {
        GameClientMain clientMain = GameClientMain.instance;
        GameClient client = clientMain != null ? clientMain.client : null;
        if (client != null)
        {
            // __OnPostScene runs when the client calls back from Create and starts building the
            // scene list.
            client.Create(GameType.Challenge, __OnPostScene);
        }
    }

    public void PlayTournament()
    {
        GameClientMain clientMain = GameClientMain.instance;
        GameClient client = clientMain != null ? clientMain.client : null;
        if (client != null)
        {
            client.Create(GameType.Tournament, __OnPostScene);
        }
    }

    public void GuideChallenge()
    {
        __isGuide = true;
        __type = GameType.Challenge;
        Practice();
    }

    public void GuideTournament()
    {
        __isGuide = true;
        __type = GameType.Tournament;
        Practice();
    }

    /// <summary>
    /// Loads the firstSceneName bundle; the chain continues in __OnSceneAssetLoadedComplete and
    /// then __OnSceneLoadedComplete. Called on its own, it takes the Master path unless a Guide
    /// method has set the flag.
    /// </summary>
    public void Practice()
    {
        GameClientMain clientMain = GameClientMain.instance;
        if (clientMain != null)
        {
            clientMain.LoadSceneAsset(clientMain.firstSceneName, __OnSceneAssetLoadedComplete);
        }
    }

    private void __OnPostScene()
    {
        StartCoroutine(__LoadScenes());
    }

    private void __OnSceneAssetLoadedComplete()
    {
        GameClientMain clientMain = GameClientMain.instance;
        if (clientMain == null)
        {
            return;
        }

        // LoadScene loads client.onlineSceneName, which __LoadSceneAsset has just set from the
        // bundle name.
        clientMain.LoadScene(__OnSceneLoadedComplete);
    }

    private void __OnSceneLoadedComplete()
    {
        if (__isGuide)
        {
            __isGuide = false;

            GameLevel level = GameLevel.instance;
            if (level != null && level.guide != null)
            {
                // The guide gets the type chosen by GuideChallenge or GuideTournament before its
                // object is switched on.
                level.guide.type = __type;

                GameObject guideObject = level.guide.gameObject;
                if (guideObject != null)
                {
                    guideObject.SetActive(true);
                }
            }
        }
        else
        {
            GameClientMain clientMain = GameClientMain.instance;
            if (clientMain == null)
            {
                return;
            }

            Master master = clientMain.master;
            if (master != null)
            {
                master.Create();
            }
        }
    }

    private void __OnLogin()
    {
        GameClientMain clientMain = GameClientMain.instance;
        if (clientMain != null)
        {
            // Unsubscribes first, so a later onLogin from GameClientMain does not call this again
            // when Awake subscribed it.
            clientMain.onLogin -= __OnLogin;
        }

        GameUserData userData = GameUserData.instance;
        // Without GameUserData nothing further happens: no guide and no onLogin.
        if (userData != null)
        {
            // A flag of 0 sends the user into the challenge guide instead of raising onLogin.
            if (userData.flag == 0)
            {
                GuideChallenge();
            }
            else
            {
                if (onLogin != null)
                {
                    onLogin.Invoke();
                }
            }
        }
    }

    /// <summary>
    /// One entry per venue, capped at the smaller of the database scene count and the client's
    /// scene info count, so both arrays are indexed in step. A scene missing from assetManager gets
    /// no entry, and its copy of the template is destroyed.
    /// </summary>
    private void __LoadScenes(AssetManager assetManager)
    {
        if (sceneStyle == null)
        {
            return;
        }

        GameClientMain main = GameClientMain.instance;
        GameClient client = main != null ? main.client : null;
        if (client == null)
        {
            return;
        }

        AssetBundle database = AssetManager.Load(databaseAssetBundleName);
        if (database == null)
        {
            return;
        }

        GameSceneDatabase sceneDatabase = database.LoadAsset<GameSceneDatabase>(databaseAssetName);

        GameSceneInfo[] sceneInfos = client.sceneInfos;

        // Example: 5 database scenes and 3 scene infos give 3 entries; if either list is null or
        // empty, nothing is built.
        int sceneCount = Mathf.Min(sceneDatabase != null && sceneDatabase.scenes != null ? sceneDatabase.scenes.Length : 0, sceneInfos != null ? sceneInfos.Length : 0);
        if (sceneCount < 1)
        {
            return;
        }

        AssetManager.Asset asset;
        GameSceneDatabase.Scene scene;
        GameSceneInfo sceneInfo;

        UnityEngine.UI.Button.ButtonClickedEvent onClickEvent;

        SceneStyle instance;

        GameObject view;

        Transform instanceTransform;
        Transform sceneStyleParent = sceneStyle.transform;
        // Entries go under the template's parent, beside the template.
        sceneStyleParent = sceneStyleParent != null ? sceneStyleParent.parent : null;

        for (int i = 0; i < sceneCount; ++i)
        {
            // Only the copy is changed below; the template itself is never modified.
            instance = Instantiate(sceneStyle);
            if (instance == null)
            {
                continue;
            }

            scene = sceneDatabase.scenes[i];
            sceneInfo = sceneInfos[i];

            // assetManager is the scene listing that __LoadScenes() loaded from the server.
            if (!assetManager.Get(scene.sceneName, out asset))
            {
                Destroy(instance.gameObject);
                continue;
            }
         
            // With no GameClientMain the scene counts as ready; otherwise it is ready when
            // CheckScene accepts the hash from that listing.
            if (main == null || main.CheckScene(scene.sceneName, asset.hash))
            {
                if (instance.download.root != null)
                {
                    instance.download.root.SetActive(false);
                }

                // Only the panel for the client's current game type is shown; any other type shows
                // neither panel.
                switch (client.type)
                {
                    case GameType.Challenge:
                        if (instance.challenge != null)
                        {
                            instance.challenge.SetActive(true);
                        }

                        break;
                    case GameType.Tournament:
                        if (instance.tournament != null)
                        {
                            instance.tournament.SetActive(true);
                        }

                        break;
                }
            }
            else
            {
                if (instance.download.root != null)
                {
                    instance.download.root.SetActive(true);
                }

                // A scene that is not ready shows the download block. Its button hides itself,
                // shows a progress bar and downloads the scene, then hides the block and reveals
                // the type panel when done.
                onClickEvent = instance.download.button.onClick;
                if (onClickEvent == null)
                {
                    onClickEvent = new UnityEngine.UI.Button.ButtonClickedEvent();
                    instance.download.button.onClick = onClickEvent;
                }

                GameObject typePanel = null;
                switch (client.type)
                {
                    case GameType.Challenge:
                        typePanel = instance.challenge;
                        break;
                    case GameType.Tournament:
                        typePanel = instance.tournament;
                        break;
                }

                // Copied to locals so the closures capture this entry's values, not instance and
                // scene, which are declared outside the loop and overwritten by later iterations.
                SceneStyle.Download download = instance.download;
                string name = scene.sceneName;
                onClickEvent.AddListener(() =>
                {
                    GameObject buttonObject = download.button != null ? download.button.gameObject : null;
                    if (buttonObject != null)
                    {
                        buttonObject.SetActive(false);
                    }

                    if (download.progressbarRoot != null)
                    {
                        download.progressbarRoot.SetActive(true);
                    }

                    if (main != null)
                    {
                        main.DownloadScene(name, (sceneName, progress, bytesDownload, index, count) =>
                        {
                            if (download.progressbar != null)
                            {
                                // Same batch mapping as GameClientMain's handler: (index +
                                // progress) / count.
                                download.progressbar.value = (index + progress) / count;
                            }
                        },
                        () =>
                        {
                            if (download.root != null)
                            {
                                download.root.SetActive(false);
                            }

                            if (typePanel != null)
                            {
                                typePanel.SetActive(true);
                            }
                        });
                    }
                });
            }

            if (instance.load != null)
            {
                onClickEvent = instance.load.onClick;
                if (onClickEvent == null)
                {
                    onClickEvent = new UnityEngine.UI.Button.ButtonClickedEvent();
                    instance.load.onClick = onClickEvent;
                }

                // index, money and name are copied for the same capture reason as above.
                int index = i;
                int money = sceneInfo.data.money;
                string name = scene.sceneName;
                onClickEvent.AddListener(() =>
                {
                    GameUserData userData = GameUserData.instance;
                    // The fee check is skipped when there is no GameUserData. Example: money 30
                    // against an admission of 50 fires onFail and loads nothing.
                    if (userData != null && userData.money < money)
                    {
                        if (onFail != null)
                        {
                            onFail.Invoke();
                        }

                        return;
                    }

                    // The lobby scene load and the bundle load start together and run side by
                    // side; the bundle load waits only behind other bundle loads.
                    main.LoadLobbyScene(index, null);
                    main.LoadSceneAsset(name, null);
                });
            }

            if (instance.image != null)
            {
                instance.image.sprite = scene.sprite;
            }

            if (instance.prize != null)
            {
                // The prize shows twice the admission: money 50 shows 100.
                instance.prize.text = (sceneInfo.data.money << 1).ToString();
            }

            if (instance.admission != null)
            {
                instance.admission.text = sceneInfo.data.money.ToString();
            }

            if (instance.players != null)
            {
                instance.players.text = sceneInfo.playerCount.ToString();
            }

            if (instance.time != null)
            {
                instance.time.text = sceneInfo.data.time.ToString();
            }

            if (instance.score != null)
            {
                instance.score.text = sceneInfo.data.score.ToString();
            }
            
            instanceTransform = instance.transform;
            if (instanceTransform != null)
            {
                // With worldPositionStays false, the copy keeps the template's local layout under
                // the new parent.
                instanceTransform.SetParent(sceneStyleParent, false);
            }

            view = instance.gameObject;
            if (view != null)
            {
                // Activated last, after every field has been filled.
                view.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Loads the server's scene listing for scenePath, then the scene database bundle, then builds
    /// the entries from the listing.
    /// </summary>
    private IEnumerator __LoadScenes()
    {
        GameClientMain main = GameClientMain.instance;
        if (main == null)
        {
            yield break;
        }

        AssetManager assetManager = new AssetManager();

        yield return assetManager.LoadFrom(main.url + '/' + main.scenePath, main.timeout);

        GameSceneDatabase database = null;

        yield return AssetManager.Load<GameSceneDatabase>(databaseAssetBundleName, databaseAssetName, (assetBundle, sceneDatabase) => {
            database = sceneDatabase;
        });

        __LoadScenes(assetManager);
    }

    private void Awake()
    {
        GameClientMain main = GameClientMain.instance;
        if (main != null)
        {
            // If login has already happened, the handler runs at once; otherwise it waits on
            // GameClientMain.onLogin. With no GameClientMain, neither happens.
            if (main.isLogin)
            {
                __OnLogin();
            }
            else
            {
                main.onLogin += __OnLogin;
            }
        }
    }
}

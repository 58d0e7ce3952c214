/*
 * Boots the client and manages every scene load. Start runs the startup steps in order: fill the
 * resource AssetManager from StreamingAssets when the local copy is empty, update it from the
 * server, and do the same for the scene AssetManager. It then downloads the first scene, loads the
 * main scene and asks the current Channel to log in, which loads user data and raises onLogin.
 * Other components reach it through the static instance to load the main or lobby scene, download
 * or load scene bundles and check whether a scene is current. Each load drives the shared
 * progressbar: ShowProgressbar resets it, and the loading routines update and hide it.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;

public class GameClientMain : MonoBehaviour
{
    /// <summary>
    /// unzip, downloadResources, downloadScene and load are stage objects that Start switches on
    /// and off in turn; root, text and instance form the shared bar itself.
    /// </summary>
    [Serializable]
    public struct ProgressbarInfo
    {
        public GameObject unzip;
        public GameObject downloadResources;
        public GameObject downloadScene;
        public GameObject load;

        public GameObject root;
        public Text text;
        public Progressbar instance;
    }

    /// <summary>
    /// The first GameClientMain to be enabled claims this field in OnEnable, and only that object
    /// clears it in OnDisable.
    /// </summary>
    public static GameClientMain instance;

    /// <summary>
    /// Raised by __Login once user data has loaded; GameClientMenu subscribes here when it wakes
    /// before login has finished.
    /// </summary>
    public Action onLogin;

    public ProgressbarInfo progressbarInfo;

    public string logo;
    public string logURL;
    public string url;
    public string path;
    public string scenePath;
    public string firstSceneName;
    public string mainSceneName;
    public string lobbySceneName;

    /// <summary>
    /// Passed to the server loads; the startup fill from StreamingAssets passes 0 instead.
    /// </summary>
    public float timeout;
    /// <summary>
    /// Maximum screen width; 0 or less leaves the resolution alone, as Awake shows.
    /// </summary>
    public int width;

    private bool __isLogin;
    /// <summary>
    /// Gate held by __WaitToRun so that scene-bundle loads run one at a time.
    /// </summary>
    private bool __isWaiting;

    /// <summary>
    /// Created partway through Start; until then CheckScene returns false and DownloadScene does
    /// nothing.
    /// </summary>
    private AssetManager __sceneAssetManager;

    /// <summary>
    /// The scene bundle currently loaded, or null.
    /// </summary>
    private AssetBundle __sceneAssetBundle;

    private GameClient __client;
    private Master __master;

    public bool isLogin { get { return __isLogin; } }

    public GameClient client { get { return __client; } }

    public Master master { get { return __master; } }

    public void ShowProgressbar()
    {
        if (progressbarInfo.root != null)
        {
            progressbarInfo.root.SetActive(true);
        }

        if (progressbarInfo.text != null)
        {
            progressbarInfo.text.text = "0%";
        }

        if (progressbarInfo.instance != null)
        {
            progressbarInfo.instance.value = 0;
            progressbarInfo.instance.Reset();
        }
    }

    public void ClearProgressbar()
    {
        if (progressbarInfo.root != null)
        {
            progressbarInfo.root.SetActive(false);
        }
    }

    /// <summary>
    /// The client is shut down before the scene load starts.
    /// </summary>
    public void LoadMainScene(Action onComplete = null)
    {
        ShowProgressbar();

        if (__client != null)
        {
            __client.Shutdown();
        }

        StartCoroutine(LoadScene(mainSceneName, onComplete));
    }

    /// <summary>
    /// index is handed to GameClient.Register only after the lobby scene has finished loading.
    /// </summary>
    public void LoadLobbyScene(int index, Action onComplete)
    {
        ShowProgressbar();
        StartCoroutine(__LoadLobbyScene(index, onComplete));
    }

    public bool CheckScene(string name, string hash)
    {
        if (__sceneAssetManager == null)
        {
            return false;
        }

        return __sceneAssetManager.Check(name, hash);
    }

    public void DownloadScene(string name, AssetManager.DownloadHandler handler, Action onComplete)
    {
        if (__sceneAssetManager == null)
        {
            return;
        }

        StartCoroutine(__DownloadScene(name, handler, onComplete));
    }

    /// <summary>
    /// Loads the client's onlineSceneName, which __LoadSceneAsset sets once a bundle has loaded;
    /// with no client nothing happens, and the bar is not shown either.
    /// </summary>
    public void LoadScene(Action onComplete)
    {
        if (__client != null)
        {
            ShowProgressbar();
            StartCoroutine(LoadScene(__client.onlineSceneName, onComplete));
        }
    }

    /// <summary>
    /// Keeps at most one scene bundle loaded. A bundle whose name matches the file name without
    /// extension is reused and onComplete runs at once; any other is unloaded together with its
    /// loaded objects before the new one is loaded, or, when this load was queued behind another,
    /// once the new one has loaded.
    /// </summary>
    public void LoadSceneAsset(string name, Action onComplete)
    {
        if (__sceneAssetBundle != null)
        {
            if (__sceneAssetBundle.name == Path.GetFileNameWithoutExtension(name))
            {
                if (onComplete != null)
                {
                    onComplete();
                }

                return;
            }
            else
            {
                __sceneAssetBundle.Unload(true);
                __sceneAssetBundle = null;
            }
        }

        // __WaitToRun queues this behind any bundle load already running.
        StartCoroutine(__WaitToRun(__LoadSceneAsset(name, onComplete)));
    }

    /// <summary>
    /// If LoadSceneAsync returns null the loop is skipped, but the bar is still hidden and
    /// onComplete still runs.
    /// </summary>
    public IEnumerator LoadScene(string sceneName, Action onComplete = null)
    {
        AsyncOperation sceneLoader = SceneManager.LoadSceneAsync(sceneName);
        if (sceneLoader != null)
        {
            while (!sceneLoader.isDone)
            {
                // The yield comes before progress is read, so the bar updates once per frame;
                // progress runs from 0 to 1, so 0.45 shows as 45%.
                yield return null;

                float progress = sceneLoader.progress;
                if (progressbarInfo.text != null)
                {
                    progressbarInfo.text.text = Mathf.RoundToInt(progress * 100).ToString() + '%';
                }

                if (progressbarInfo.instance != null)
                {
                    progressbarInfo.instance.value = progress;
                }
            }
        }

        if (progressbarInfo.root != null)
        {
            progressbarInfo.root.SetActive(false);
        }

        if (onComplete != null)
        {
            onComplete();
        }
    }

    /// <summary>
    /// Same progress loop as LoadScene, but the chosen index is registered with the client before
    /// the bar is hidden and onComplete runs.
    /// </summary>
    private IEnumerator __LoadLobbyScene(int index, Action onComplete)
    {
        AsyncOperation sceneLoader = SceneManager.LoadSceneAsync(lobbySceneName);
        if (sceneLoader != null)
        {
            while (!sceneLoader.isDone)
            {
                yield return null;

                float progress = sceneLoader.progress;
                if (progressbarInfo.text != null)
                {
                    progressbarInfo.text.text = Mathf.RoundToInt(progress * 100).ToString() + '%';
                }

                if (progressbarInfo.instance != null)
                {
                    progressbarInfo.instance.value = progress;
                }
            }
        }

        if (__client != null)
        {
            __client.Register(index);
        }

        if (progressbarInfo.root != null)
        {
            progressbarInfo.root.SetActive(false);
        }

        if (onComplete != null)
        {
            onComplete();
        }
    }

    /// <summary>
    /// The bundle path is name joined to the directory part of scenePath; scenePath "scenes/list"
    /// with name "arena.unity3d" gives arena.unity3d inside the scenes folder.
    /// </summary>
    private IEnumerator __LoadSceneAsset(string name, Action onComplete)
    {
        yield return AssetManager.Load(Path.Combine(Path.GetDirectoryName(scenePath), name), (assetBundle) => {
            // The field may have been set by a load that ran while this one was queued; that
            // bundle is unloaded with its objects so only one stays loaded.
            if (__sceneAssetBundle != null && __sceneAssetBundle != assetBundle)
            {
                __sceneAssetBundle.Unload(true);
            }
            __sceneAssetBundle = assetBundle;
        });

        // When no bundle was stored, onComplete is never called and onlineSceneName keeps its
        // previous value.
        if (__sceneAssetBundle == null)
        {
            yield break;
        }

        if (__client != null)
        {
            // Stored without its extension, matching the name check in LoadSceneAsset and the
            // scene that LoadScene(Action) later loads.
            __client.onlineSceneName = Path.GetFileNameWithoutExtension(name);
        }

        if (onComplete != null)
        {
            onComplete();
        }
    }

    /// <summary>
    /// Waits until no other runner holds the flag, takes it, runs the wrapped coroutine to its end
    /// through a nested yield, then releases the flag.
    /// </summary>
    private IEnumerator __WaitToRun(IEnumerator runner)
    {
        while (__isWaiting)
        {
            yield return null;
        }

        __isWaiting = true;
        yield return runner;
        __isWaiting = false;
    }

    /// <summary>
    /// Used by Start for the first scene and by the menu's download buttons; onComplete runs once
    /// Load has returned.
    /// </summary>
    private IEnumerator __DownloadScene(string name, AssetManager.DownloadHandler handler, Action onComplete)
    {
        yield return __sceneAssetManager.Load(url + '/' + scenePath, name, handler, timeout);
        if (onComplete != null)
        {
            onComplete();
        }
    }

    private IEnumerator __Login(string name)
    {
        GameUserData userData = GameUserData.instance;
        if (userData != null)
        {
            yield return userData.LoadUserData(name);
        }

        // Set, and onLogin fired, even when no GameUserData exists; when it does exist, its data
        // is loaded first.
        __isLogin = true;
        if (onLogin != null)
        {
            onLogin();
        }
    }

    private void __OnLogin(ChannelUser user)
    {
        StartCoroutine(__Login(user.id));
    }

    private void __Download(string name, float progress, int bytesDownload, int index, int count)
    {
        // Maps one file's progress onto the whole batch: with count 4, file index 1 at 0.25 gives
        // (1 + 0.25) / 4 = 0.3125, shown as 31%.
        progress = (index + progress) / count;

        if (progressbarInfo.text != null)
        {
            progressbarInfo.text.text = Mathf.RoundToInt(progress * 100).ToString() + '%';
        }

        if (progressbarInfo.instance != null)
        {
            progressbarInfo.instance.value = progress;
        }
    }

    private void Awake()
    {
        // Downscales only when the screen is wider than width, keeping the aspect ratio: a
        // 2160x1080 screen with width 1080 becomes 1080x540.
        if (width > 0 && Screen.width > width)
        {
            Screen.SetResolution(width, Mathf.RoundToInt(width * 1.0f / Screen.width * Screen.height), Screen.fullScreen);
        }

        if (!string.IsNullOrEmpty(logo))
        {
            // The logo movie plays full screen, and any input skips it.
            Handheld.PlayFullScreenMovie(logo, Color.white, FullScreenMovieControlMode.CancelOnInput, FullScreenMovieScalingMode.None);
        }
    }

    private IEnumerator Start()
    {
        __client = GetComponent<GameClient>();
        __master = GetComponent<Master>();

        if (progressbarInfo.unzip != null)
        {
            progressbarInfo.unzip.SetActive(true);
        }

        string persistentDataPath = Application.persistentDataPath;
        string streamingAssetsPath = Application.streamingAssetsPath;

        // Uses persistentDataPath, or its path subfolder when path is set.
        AssetManager assetManager = new AssetManager(string.IsNullOrEmpty(path) ? persistentDataPath : Path.Combine(persistentDataPath, path));
        // An empty local store is first filled from the copy shipped in StreamingAssets, with
        // timeout 0.
        if (assetManager.assetCount < 1)
        {
            yield return assetManager.Load(string.IsNullOrEmpty(path) ? streamingAssetsPath : Path.Combine(streamingAssetsPath, path), __Download, 0);
        }

        if (progressbarInfo.unzip != null)
        {
            progressbarInfo.unzip.SetActive(false);
        }

        if (progressbarInfo.downloadResources != null)
        {
            progressbarInfo.downloadResources.SetActive(true);
        }

        ShowProgressbar();
        // The resource store is then updated from url/path on the server.
        yield return assetManager.Load(url + '/' + path, __Download, timeout);

        __sceneAssetManager = new AssetManager(string.IsNullOrEmpty(scenePath) ? persistentDataPath : Path.Combine(persistentDataPath, scenePath));
        if (__sceneAssetManager.assetCount < 1)
        {
            ShowProgressbar();
            yield return __sceneAssetManager.Load(string.IsNullOrEmpty(scenePath) ? streamingAssetsPath : Path.Combine(streamingAssetsPath, scenePath), __Download, 0);
        }

        if (progressbarInfo.downloadResources != null)
        {
            progressbarInfo.downloadResources.SetActive(false);
        }

        if (progressbarInfo.downloadScene != null)
        {
            progressbarInfo.downloadScene.SetActive(true);
        }

        ShowProgressbar();
        // Called directly rather than through DownloadScene, so Start waits until it finishes.
        yield return __DownloadScene(firstSceneName, __Download, null);

        if (progressbarInfo.downloadScene != null)
        {
            progressbarInfo.downloadScene.SetActive(false);
        }

        if (progressbarInfo.load != null)
        {
            progressbarInfo.load.SetActive(true);
        }

        // The percentage text is hidden for the main-scene load, although LoadScene still writes
        // to it.
        GameObject progressbarText = progressbarInfo.text != null ? progressbarInfo.text.gameObject : null;
        if (progressbarText != null)
        {
            progressbarText.SetActive(false);
        }

        ShowProgressbar();
        yield return LoadScene(mainSceneName, null);

        Channel channel = Channel.current;
        if (channel != null)
        {
            // __OnLogin starts __Login with the channel user's id.
            channel.Login(__OnLogin);
        }
    }

    private void OnEnable()
    {
        if (instance == null)
        {
            instance = this;
        }
    }

    private void OnDisable()
    {
        if (instance == this)
        {
            instance = null;
        }
    }
}

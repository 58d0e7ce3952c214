/*
 * Drives the end-of-match screen. Replay first checks the player's money against the current
 * scene's entry cost and fires onFail if it is short. Otherwise it marks the shared GameClient for
 * replay, hides the replay object and waits in a coroutine until the client reaches Finish, then
 * shows the finish object. Back hands control to GameClientMain to reload the main scene, and the
 * component publishes itself through a static instance while enabled.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System;
using System.Collections;

public class GameClientLobby : MonoBehaviour
{
    [Serializable]
    public struct Player
    {
        public Image image;
        public Text name;
        public Text level;
        public Text money;
        public Text score;
        public AnimatorStyle start;
        public AnimatorStyle end;
        public GameObject win;
        public GameObject replay;
    }

    /// <summary>
    /// Claimed by the first lobby enabled and cleared only when that same object is disabled, so a
    /// second enabled lobby never replaces it.
    /// </summary>
    private static GameClientLobby __instance;

    public UnityEvent onFinish;
    public UnityEvent onUpgrade;
    public UnityEvent onFail;

    public GameResources resources;

    public AnimatorStyle play;
    public AnimatorStyle set;

    public Player local;
    public Player opponent;

    public Text money;

    public GameObject replay;
    public GameObject finish;

    public static GameClientLobby instance { get { return __instance; } }

    /// <summary>
    /// The money check runs only when client, user data, scene list and an in-range sceneIndex all
    /// exist; any missing piece skips the check instead of blocking replay. Example: money 40
    /// against a scene cost of 50 fires onFail and returns with the status unchanged.
    /// </summary>
    public void Replay()
    {
        GameClientMain clientMain = GameClientMain.instance;
        GameClient client = clientMain != null ? clientMain.client : null;
        if (client != null)
        {
            GameUserData userData = GameUserData.instance;
            if (userData != null)
            {
                GameSceneInfo[] sceneInfos = client.sceneInfos;
                if (sceneInfos != null)
                {
                    int index = client.sceneIndex;
                    if (index >= 0 && index < sceneInfos.Length)
                    {
                        GameSceneInfo sceneInfo = sceneInfos[index];
                        if (userData.money < sceneInfo.data.money)
                        {
                            if (onFail != null)
                            {
                                onFail.Invoke();
                            }

                            return;
                        }
                    }
                }
            }

            // An already finished match shows the finish object at once and starts no waiting
            // coroutine.
            if (client.status == GameClient.Status.Finish)
            {
                if (finish != null)
                {
                    finish.SetActive(true);
                }

                return;
            }
            else
            {
                client.status = GameClient.Status.Replay;
            }
        }

        // Also reached with no client, in which case the coroutine ends at once without showing
        // finish.
        if (replay != null)
        {
            replay.SetActive(false);
        }

        StartCoroutine(__WaitForFinish());
    }

    public void Back()
    {
        GameClientMain clientMain = GameClientMain.instance;
        if (clientMain != null)
        {
            // No completion callback; LoadMainScene also shuts the client down before loading.
            clientMain.LoadMainScene(null);
        }
    }

    private IEnumerator __WaitForFinish()
    {
        GameClientMain main = GameClientMain.instance;
        GameClient client = main != null ? main.client : null;
        if (client != null)
        {
            // Polls once per frame; the coroutine runs until status becomes Finish or the
            // GameObject is deactivated or destroyed.
            while (client.status != GameClient.Status.Finish)
            {
                yield return null;
            }

            if (finish != null)
            {
                finish.SetActive(true);
            }
        }
    }

    private void OnEnable()
    {
        if (__instance == null)
        {
            __instance = this;
        }
    }

    private void OnDisable()
    {
        if (__instance == this)
        {
            __instance = null;
        }
    }
}

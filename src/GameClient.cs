/*
 * Drives one client's side of a two-player match across its scene changes. Create subscribes the
 * connect, disconnect and error handlers and stores the play type. On connect, the type is sent
 * under GameLobby.Message.Info, and the reply's scene list lands in __sceneInfos before the
 * onPostScene callback runs. Register queues the player and records which entry of that list
 * belongs to the local player. _LoadOnlineScene plays the stake animations and loads the online
 * scene; _LoadOfflineScene waits for isFinish, moves actors under the player roots, loads the
 * offline scene and pays out the pot by score, while Shutdown undoes Create's subscriptions and
 * clears the scene state.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

/// <summary>
/// 게임을 시작한다.
/// </summary>
[RequireComponent(typeof(Master))]
public class GameClient : MasterLobbyClient
{
    /// <summary>
    /// 게임 상태
    /// </summary>
    public enum Status
    {
        /// <summary>
        /// 일반 상태
        /// </summary>
        Normal,

        /// <summary>
        /// 리플레이 상태
        /// </summary>
        Replay,

        /// <summary>
        /// 게임 종료 상태
        /// </summary>
        Finish,

        /// <summary>대기 상태: 로비가 Replay를 기다린다.</summary>
        Standby
    }

    /// <summary>게임 메시지 (EventCode와 같은 번호)</summary>
    public enum Message
    {
        Init = 4,
        Finish = 17
    }

    /// <summary>
    /// 게임을 종료시킨다.
    /// </summary>
    public bool isFinish;

    /// <summary>
    /// 승리자인지 여부
    /// </summary>
    public bool isWin;

    /// <summary>
    /// 게임 시작 연출을 한다.
    /// </summary>
    public float startTime;

    /// <summary>
    /// 게임 종료 연출을 한다.
    /// </summary>
    public float endTime;

    /// <summary>
    /// 게임 상태 정보
    /// </summary>
    public Status status;

    /// <summary>
    /// 로컬 플레이어 라벨
    /// </summary>
    public Player local;

    /// <summary>
    /// 상대 플레이어 라벨
    /// </summary>
    public Player opponent;

    /// <summary>
    /// Play type given to Create, and sent to the server each time a connection is made.
    /// </summary>
    GameType __type;

    /// <summary>
    /// Index into __sceneInfos for the local player. The value -1, set in Awake and Shutdown, means
    /// none, and then both load coroutines skip the money display.
    /// </summary>
    int __sceneIndex;

    /// <summary>
    /// Scene list from the server's Info reply. It is null from Create until __OnPostScene receives
    /// it, and null again after Shutdown.
    /// </summary>
    GameSceneInfo[] __sceneInfos;

    /// <summary>
    /// Called after each scene list arrives.
    /// </summary>
    System.Action __onPostScene;

    /// <summary>
    /// 게임 플레이 유형
    /// </summary>
    public GameType type
    {
        get
        {
            return __type;
        }
    }

    /// <summary>
    /// 로컬 플레이어 장면 번호
    /// </summary>
    public int sceneIndex
    {
        get
        {
            return __sceneIndex;
        }
    }

    /// <summary>
    /// 게임 장면들
    /// </summary>
    public GameSceneInfo[] sceneInfos
    {
        get
        {
            return __sceneInfos;
        }
    }

    /// <summary>
    /// 대기열에 추가한다.
    /// </summary>
    /// <param name="sceneIndex">로컬 플레이어 장면 번호</param>
    public void Register(int sceneIndex)
    {
        // The index is kept locally so both load coroutines can pick the local player's entry from
        // __sceneInfos, and status returns to Normal for the new game.
        Register(new GameIndexMessage(sceneIndex));

        status = Status.Normal;
        __sceneIndex = sceneIndex;
    }

    /// <summary>
    /// 게임을 생성한다.
    /// </summary>
    /// <param name="type">게임 플레이 유형</param>
    /// <param name="onPostScene">게임 장면 메시지 함수</param>
    public void Create(GameType type, System.Action onPostScene)
    {
        // Each call adds one subscription per event and Shutdown removes one, so Create and
        // Shutdown are meant to be called in pairs.
        onError += __OnError;
        onConnect += __OnConnect;
        onDisconnect += __OnDisconnect;

        Create();

        __type = type;
        // Clearing the list keeps a previous game's entries from being read before the new reply
        // arrives.
        __sceneInfos = null;
        __onPostScene = onPostScene;
    }

    /// <summary>
    /// 게임을 종료한다.
    /// </summary>
    public override void Shutdown()
    {
        // Destroys every child under both player roots, which are the actors that
        // _LoadOfflineScene moved there. Object.Destroy takes effect at the end of the frame, so
        // the children stay in place while they are iterated.
        if (local.transform != null)
        {
            foreach (Transform transform in local.transform)
            {
                if (transform != null)
                {
                    Object.Destroy(transform.gameObject);
                }
            }
        }

        if (opponent.transform != null)
        {
            foreach (Transform transform in opponent.transform)
            {
                if (transform != null)
                {
                    Object.Destroy(transform.gameObject);
                }
            }
        }

        // Removes the reply handler added in __OnConnect.
        UnregisterHandler((short)GameLobby.Message.Info);

        onError -= __OnError;
        onConnect -= __OnConnect;
        onDisconnect -= __OnDisconnect;

        // With the index at -1 the bounds checks in the load coroutines fail, so no stake
        // animation runs until Register is called again.
        __sceneIndex = -1;
        __sceneInfos = null;

        base.Shutdown();
    }

    /// <summary>
    /// 온라인 장면을 불러온다.
    /// </summary>
    protected override IEnumerator _LoadOnlineScene()
    {
        isWin = false;

        var userData = GameUserData.instance;
        if (userData != null)
        {
            userData.Init();
        }

        var lobby = GameClientLobby.instance;
        if (lobby != null)
        {
            if (lobby.resources != null)
            {
                lobby.resources.Collect();
                // Money is shown only when the scene list has arrived and the index is in range;
                // otherwise the coroutine goes straight to the wait.
                if (__sceneInfos != null && __sceneIndex >= 0 && __sceneIndex < __sceneInfos.Length)
                {
                    var info = __sceneInfos[__sceneIndex];
                    if (lobby.local.money != null)
                    {
                        // Both player labels start at the local entry's stake, and
                        // GameResources.Set is started with a target of 0. The pot label starts at
                        // 0 with a target of twice the stake, so a stake of 100 gives a pot target
                        // of 200.
                        lobby.local.money.text = info.data.money.ToString();
                        StartCoroutine(GameResources.Set(0, lobby.resources.smoothTime, lobby.resources.maxSpeed, lobby.local.money, lobby.resources.resources));
                    }
                    if (lobby.local.start != null && lobby.local.start.animator != null)
                    {
                        lobby.local.start.animator.SetTrigger(lobby.local.start.trigger);
                    }
                    if (lobby.opponent.money != null)
                    {
                        lobby.opponent.money.text = info.data.money.ToString();
                        StartCoroutine(GameResources.Set(0, lobby.resources.smoothTime, lobby.resources.maxSpeed, lobby.opponent.money, lobby.resources.resources));
                    }
                    if (lobby.opponent.start != null && lobby.opponent.start.animator != null)
                    {
                        lobby.opponent.start.animator.SetTrigger(lobby.opponent.start.trigger);
                    }
                    if (lobby.money != null)
                    {
                        lobby.money.text = 0.ToString();
                        StartCoroutine(GameResources.Set(info.data.money << 1, lobby.resources.smoothTime, lobby.resources.maxSpeed, lobby.money, lobby.resources.resources));
                    }
                }
            }

            // The start wait runs only when a lobby exists; without one the online scene loads at
            // once.
            yield return new WaitForSeconds(startTime);
        }

        var main = GameClientMain.instance;
        if (main != null)
        {
            main.ShowProgressbar();
            yield return main.LoadScene(onlineSceneName);
            main.ShowProgressbar();
        }

        // Reached after the load finishes, or at once when no main instance exists.
        _OnOnlineSceneLoadedComplete();
    }

    /// <summary>
    /// 오프라인 장면을 불러온다.
    /// </summary>
    protected override IEnumerator _LoadOfflineScene()
    {
        // Polls once per frame until other code sets the public isFinish.
        while (!isFinish)
        {
            yield return null;
        }

        // Reset here so the next game's coroutine waits again.
        isFinish = false;
        // players comes from the base class; ReferenceEquals tests for a plain null reference.
        if (!ReferenceEquals(players, null))
        {
            foreach (var player in players)
            {
                var controller = player as GameClientController;
                var actor = controller != null ? controller.actor : null;
                var transform = actor != null ? actor.transform : null;
                if (transform != null)
                {
                    // Each actor goes under the local or opponent root according to isLocalPlayer,
                    // keeping its local position, before the scene changes. Shutdown later
                    // destroys these children.
                    transform.SetParent(controller.isLocalPlayer ? local.transform : opponent.transform, false);
                }
            }
        }

        var main = GameClientMain.instance;
        if (main != null)
        {
            main.ShowProgressbar();
            yield return main.LoadScene(offlineSceneName);
        }

        // Standby marks that the lobby is waiting for a replay.
        status = Status.Standby;
        _OnOfflineSceneLoadedComplete();

        var userData = GameUserData.instance;
        if (userData != null)
        {
            // __OnUpgrade runs when the user data finishes and refreshes the level label.
            userData.Finish(__OnUpgrade);
        }

        var lobby = GameClientLobby.instance;

        if (lobby != null)
        {
            if (!ReferenceEquals(lobby.onFinish, null))
            {
                lobby.onFinish.Invoke();
            }

            if (lobby.set != null && lobby.set.animator != null)
            {
                lobby.set.animator.SetTrigger(lobby.set.trigger);
            }

            if (lobby.local.score != null)
            {
                lobby.local.score.text = local.score.ToString();
            }
            if (lobby.opponent.score != null)
            {
                lobby.opponent.score.text = opponent.score.ToString();
            }

            FinishType finishType;
            // A game with fewer than two players always counts as a win for the local player,
            // whatever the scores. With two players, scores of 3 to 3 give Draw and 3 to 5 give
            // Lose.
            if (playerCount < 2 || local.score > opponent.score)
            {
                finishType = FinishType.Win;
                if (lobby.local.win != null)
                {
                    lobby.local.win.SetActive(true);
                }
            }
            else if (local.score < opponent.score)
            {
                finishType = FinishType.Lose;
                if (lobby.opponent.win != null)
                {
                    lobby.opponent.win.SetActive(true);
                }
            }
            else
            {
                finishType = FinishType.Draw;
            }

            if (lobby.resources != null)
            {
                lobby.resources.Collect();
                if (__sceneInfos != null && __sceneIndex >= 0 && __sceneIndex < __sceneInfos.Length)
                {
                    var info = __sceneInfos[__sceneIndex];
                    // The pot is twice the local entry's stake, so 100 gives 200. The pot label
                    // starts at 200 with a target of 0, while the winner's label starts at 0 with
                    // the full pot as its target. On a draw, each player's label instead targets
                    // the single stake of 100.
                    var money = info.data.money << 1;
                    if (lobby.money != null)
                    {
                        lobby.money.text = money.ToString();
                        StartCoroutine(GameResources.Set(0, lobby.resources.smoothTime, lobby.resources.maxSpeed, lobby.money, lobby.resources.resources));
                    }

                    switch (finishType)
                    {
                        case FinishType.Win:
                            if (lobby.local.money != null)
                            {
                                lobby.local.money.text = 0.ToString();
                                StartCoroutine(GameResources.Set(money, lobby.resources.smoothTime, lobby.resources.maxSpeed, lobby.local.money, lobby.resources.resources));
                            }
                            if (lobby.local.end != null && lobby.local.end.animator != null)
                            {
                                lobby.local.end.animator.SetTrigger(lobby.local.end.trigger);
                            }
                            break;

                        case FinishType.Lose:
                            if (lobby.opponent.money != null)
                            {
                                lobby.opponent.money.text = 0.ToString();
                                StartCoroutine(GameResources.Set(money, lobby.resources.smoothTime, lobby.resources.maxSpeed, lobby.opponent.money, lobby.resources.resources));
                            }
                            if (lobby.opponent.end != null && lobby.opponent.end.animator != null)
                            {
                                lobby.opponent.end.animator.SetTrigger(lobby.opponent.end.trigger);
                            }
                            break;

                        case FinishType.Draw:
                            if (lobby.local.money != null)
                            {
                                lobby.local.money.text = 0.ToString();
                                StartCoroutine(GameResources.Set(info.data.money, lobby.resources.smoothTime, lobby.resources.maxSpeed, lobby.local.money, lobby.resources.resources));
                            }
                            if (lobby.local.end != null && lobby.local.end.animator != null)
                            {
                                lobby.local.end.animator.SetTrigger(lobby.local.end.trigger);
                            }
                            if (lobby.opponent.money != null)
                            {
                                lobby.opponent.money.text = 0.ToString();
                                StartCoroutine(GameResources.Set(info.data.money, lobby.resources.smoothTime, lobby.resources.maxSpeed, lobby.opponent.money, lobby.resources.resources));
                            }
                            if (lobby.opponent.end != null && lobby.opponent.end.animator != null)
                            {
                                lobby.opponent.end.animator.SetTrigger(lobby.opponent.end.trigger);
                            }
                            break;
                    }
                }
            }

            // The replay control appears only after the end wait. With no lobby, the coroutine
            // ends right after the load and user data steps.
            yield return new WaitForSeconds(endTime);

            if (lobby.replay != null)
            {
                lobby.replay.SetActive(true);
            }
        }
    }

    void __OnConnect(NetworkMessage message)
    {
        // The handler is registered before the request goes out, so the Info reply carrying the
        // scene list is handled by __OnPostScene.
        RegisterHandler((short)GameLobby.Message.Info, __OnPostScene);
        Send((short)GameLobby.Message.Info, new GameTypeMessage(__type));
    }

    void __OnDisconnect(NetworkMessage message)
    {
        var main = GameClientMain.instance;
        if (main != null)
        {
            // Losing the connection sends the player back to the main scene.
            main.LoadMainScene();
        }
    }

    void __OnError(NetworkMessage message)
    {
        Debug.Log(message.ToString());
    }

    void __OnPostScene(NetworkMessage message)
    {
        // A null message or a null read result returns early, leaving __sceneInfos as it was and
        // skipping the callback.
        var sceneMessage = message?.ReadMessage<GameSceneMessage>();
        if (ReferenceEquals(sceneMessage, null))
        {
            return;
        }

        // Replaces any earlier list outright.
        __sceneInfos = sceneMessage.infos;
        if (!ReferenceEquals(__onPostScene, null))
        {
            __onPostScene();
        }
    }

    void __OnUpgrade(bool result)
    {
        var lobby = GameClientLobby.instance;
        if (lobby != null)
        {
            // The level label is refreshed only when both the label and the user data instance
            // exist; onUpgrade is raised whatever the result argument is.
            if (lobby.local.level != null)
            {
                var userData = GameUserData.instance;

                if (userData != null)
                {
                    lobby.local.level.text = userData.level.ToString();
                }
            }

            if (!ReferenceEquals(lobby.onUpgrade, null))
            {
                lobby.onUpgrade.Invoke();
            }
        }
    }

    /// <inheritdoc />
    void Awake()
    {
        // Set before the base Awake so that no scene entry counts as the local player's until
        // Register is called.
        __sceneIndex = -1;
        base.Awake();
    }

    /// <summary>
    /// 게임 종료 유형
    /// </summary>
    enum FinishType
    {
        /// <summary>
        /// 로컬 플레이어 승리
        /// </summary>
        Win = 0,

        /// <summary>
        /// 로컬 플레이어 패배
        /// </summary>
        Lose,

        /// <summary>
        /// 무승부
        /// </summary>
        Draw
    }

    /// <summary>
    /// 게임 플레이어
    /// </summary>
    [System.Serializable]
    public struct Player
    {
        /// <summary>
        /// 이름
        /// </summary>
        public string name;

        /// <summary>
        /// 레벨
        /// </summary>
        public int level;

        /// <summary>
        /// 점수
        /// </summary>
        public int score;

        /// <summary>
        /// 트랜스폼 정보
        /// </summary>
        public Transform transform;
    }
}

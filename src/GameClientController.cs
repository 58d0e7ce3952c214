/*
 * Drives one networked player's avatar and HUD in a shooting game with goals, rebounds and a
 * backboard, and handles both the local player and a remote opponent. Input from the drag handler
 * and turn buttons is turned into a pending action in __actionType and __actionStatus by Draw and
 * Action. Update then sends that action as one command once the actor is idle. Incoming event
 * codes registered in Awake are read from a NetworkReader and routed to Rpc methods, which animate
 * the actor and update the local or opponent UI. __Create wires the actor, the UI and the load
 * callback when the object is created, and __Destroy removes the load callback.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using UnityEngine.Networking.NetworkSystem;
using UnityEngine.Events;

public class GameClientController : MasterLobbyBehaviour
{
    /// <summary>
    /// Hold means a drag passed a threshold and is being tracked. Push means the drag already
    /// queued a one-shot action, so the rest of the drag is ignored. Send means a command went out,
    /// and no other is sent until the actor reports an action has run.
    /// </summary>
    [System.Flags] public enum ActionStatus : int { Hold = 1 << 0, Push = 1 << 1, Send = 1 << 2 };
    /// <summary>
    /// A queued value waits here until Update sends it, then goes back to None; None is the only
    /// value that Update does not send.
    /// </summary>
    public enum ActionType : int { None = 0x00, Shoot, Jump, Squat, MoveLeft, MoveRight, TurnLeft, TurnRight };
    /// <summary>
    /// The lateral step tracked on this side. Update uses it to allow at most one step left or
    /// right of Center, and resets and holds put it back to Center.
    /// </summary>
    public enum Position : int { Center, Left, Right };

    #region Attributes
    /// <summary>
    /// Point in the actor's local space that RpcReset moves this object to.
    /// </summary>
    public Vector3 cacherOffset;
    /// <summary>
    /// x is the upward drag distance that starts a hold or jump; y is the downward distance that
    /// starts a squat.
    /// </summary>
    public Vector2 verticalThreshold;
    /// <summary>
    /// Sideways drag distance needed, when the sideways part is larger than the vertical part, to
    /// queue a move.
    /// </summary>
    public float horizontalThreshold;
    /// <summary>
    /// Bottom fraction of the slider that is not part of the shot value. With 0.2, a slider value
    /// of 0.6 becomes (0.6 - 0.2) / 0.8 = 0.5 in Action, and a held ratio of 0.5 places the handle
    /// at 0.5 * 0.8 + 0.2 = 0.6 of the height in RpcHold.
    /// </summary>
    [Range(0.0f, 1.0f)]
    public float playerOffset;
    /// <summary>
    /// Seconds RpcBreak waits before CmdReset when the break was not from a jump; jumpBreakTime is
    /// used for jumps.
    /// </summary>
    public float squatBreakTime;
    public float jumpBreakTime;

    /// <summary>
    /// Stored by Goal so that the later RpcGoal on this same instance can choose the task type and
    /// the score popup. These stay false on instances whose Goal never runs.
    /// </summary>
    bool __isCollision;
    bool __isRebound;
    /// <summary>
    /// Result of the backboard Set from the previous RpcGoal. It is read before being overwritten,
    /// so it affects the popup of the next goal.
    /// </summary>
    bool __isSetBackboard;
    ActionStatus __actionStatus;
    ActionType __actionType;
    Position __position;
    /// <summary>
    /// Index into GameScene.positions last applied. It is sent with shots only for the current
    /// player.
    /// </summary>
    int __positionIndex;
    /// <summary>
    /// Absolute Time.time at which the countdown ends and the timer starts counting.
    /// </summary>
    float __startTime;
    /// <summary>
    /// Round length in seconds; while it is 0, Update shows no timer.
    /// </summary>
    float __endTime;
    float __moveTime;
    /// <summary>
    /// x is the last raw horizontal drag; y is the highest normalized slider value reached during a
    /// hold. After Action rescales it, this is what CmdShoot sends.
    /// </summary>
    Vector2 __offset;

    GameActor __actor;
    #endregion
    #region Properties
    public GameActor actor { get { return __actor; } }
    #endregion
    #region Methods
    /// <summary>
    /// Takes the actor from a GameClientPlayer source so the avatar carries over; any other source
    /// type clears __actor. If the base copy fails, __actor is left untouched.
    /// </summary>
    public override bool CopyFrom(MasterBehaviour behaviour)
    {
        if (!base.CopyFrom(behaviour)) return false;

        var gameClientPlayer = behaviour as GameClientPlayer;
        __actor = gameClientPlayer != null ? gameClientPlayer.actor : null;
        return true;
    }

    /// <summary>
    /// Wired to the actor's onGoal for the local player only.
    /// </summary>
    public void Goal(bool isCollision, bool isRebound)
    {
        __isCollision = isCollision;
        __isRebound = isRebound;
        CmdGoal(isCollision, isRebound);
    }

    /// <summary>
    /// Wired to the actor's onEnd for the local player, so each finished action requests a reset.
    /// </summary>
    public void Reset()
    {
        CmdReset();
    }

    /// <summary>
    /// Turns are queued only for a player-type actor; Update sends them.
    /// </summary>
    public void TurnLeft() { if (__actor != null && __actor.isPlayer) __actionType = ActionType.TurnLeft; }
    public void TurnRight() { if (__actor != null && __actor.isPlayer) __actionType = ActionType.TurnRight; }
    /// <summary>
    /// Called on each drag move. Until Hold is set, the drag is classified once: horizontal moves,
    /// downward squats, and upward either jumps or starts aiming. After Hold is set, only the
    /// slider follows the drag. Once Push is set, every later move is ignored until Action clears
    /// it.
    /// </summary>
    public void Draw(Vector2 offset)
    {
        if ((__actionStatus & ActionStatus.Push) == ActionStatus.Push) return;
        var gameLevel = GameLevel.instance;
        if ((__actionStatus & ActionStatus.Hold) != ActionStatus.Hold)
        {
            float absX = Mathf.Abs(offset.x);
            float absY = Mathf.Abs(offset.y);
            // Example: offset (30, -10) with horizontalThreshold 20 gives absX 30 > absY 10 and 30
            // > 20, so MoveRight is queued.
            if (absX > absY)
            {
                if (absX > horizontalThreshold)
                {
                    if (gameLevel != null)
                    {
                        // Hides the drag target and empties the slider, so a sideways move never
                        // leaves an aim in progress.
                        var target = gameLevel != null && gameLevel.controller.rectTransformDragHandler != null && gameLevel.controller.rectTransformDragHandler.target != null ? gameLevel.controller.rectTransformDragHandler.target.gameObject : null;
                        if (target != null) target.SetActive(false);

                        if (gameLevel.info.slider != null)
                        {
                            gameLevel.info.slider.value = 0.0f;
                            __offset = Vector2.zero;
                        }
                    }
                    __actionStatus |= ActionStatus.Hold;
                    __actionStatus |= ActionStatus.Push;
                    __actionType = offset.x < 0.0f ? ActionType.MoveLeft : ActionType.MoveRight;
                    return;
                }
            }
            else
            {
                if (offset.y < 0.0f)
                {
                    // Downward drags are compared to verticalThreshold.y; the squat is a one-shot
                    // action, so Push is set with it.
                    if (absY > verticalThreshold.y)
                    {
                        __actionStatus |= ActionStatus.Hold;
                        __actionStatus |= ActionStatus.Push;
                        __actionType = ActionType.Squat;
                    }
                }
                else if (absY > verticalThreshold.x)
                {
                    // A non-player actor jumps on an upward drag. A player actor instead shows the
                    // drag target and only sets Hold, which Action later turns into a shot.
                    if (__actor != null && !__actor.isPlayer)
                    {
                        __actionType = ActionType.Jump;
                        __actionStatus |= ActionStatus.Push;
                    }
                    else
                    {
                        if (gameLevel != null)
                        {
                            var target = gameLevel.controller.rectTransformDragHandler != null && gameLevel.controller.rectTransformDragHandler.target != null ? gameLevel.controller.rectTransformDragHandler.target.gameObject : null;
                            if (target != null) target.SetActive(true);
                        }
                    }
                    __actionStatus |= ActionStatus.Hold;
                }
                else
                {
                    // Upward drag still below the threshold: the drag target stays hidden and
                    // nothing is queued.
                    var target = gameLevel != null && gameLevel.controller.rectTransformDragHandler != null && gameLevel.controller.rectTransformDragHandler.target != null ? gameLevel.controller.rectTransformDragHandler.target.gameObject : null;
                    if (target != null) target.SetActive(false);
                }
            }
        }
        // Runs for every unpushed move, including the one that sets Hold, so the slider follows
        // the drag from its first frame.
        if (gameLevel != null && gameLevel.info.slider != null)
        {
            var rt = gameLevel.info.slider.transform as RectTransform;
            if (rt != null)
            {
                __offset.x = offset.x;
                // Converts pixels into a 0..1 fraction of the slider height. Example: height 400
                // and y 200 give 0.5. Downward drags clamp to 0.
                offset.y /= ScrollRectHandler.GetSize(rt, RectTransform.Axis.Vertical);
                offset.y = Mathf.Clamp01(offset.y);
                // The slider only rises: after 0.5, a later y of 100 (0.25) leaves both the slider
                // and __offset.y at 0.5.
                if (offset.y > __offset.y)
                {
                    gameLevel.info.slider.value = offset.y;
                    __offset.y = offset.y;
                }
            }
        }
    }
    /// <summary>
    /// Called when the drag ends. A pushed gesture already queued its action, so only the flags are
    /// cleared. A gesture that never held is dropped along with its offset. Only a held, unpushed
    /// drag (a player aiming upward) becomes a shot.
    /// </summary>
    public void Action(Vector2 offset)
    {
        if ((__actionStatus & ActionStatus.Push) == ActionStatus.Push)
        {
            __actionStatus &= ~ActionStatus.Hold;
            __actionStatus &= ~ActionStatus.Push;
            return;
        }
        if ((__actionStatus & ActionStatus.Hold) != ActionStatus.Hold)
        {
            __offset = Vector2.zero;
            return;
        }
        __actionStatus &= ~ActionStatus.Hold;

        var gameLevel = GameLevel.instance;
        var root = gameLevel == null ? null : gameLevel.controller.root;
        // Hides the controls so no new drag starts before the next reset or hold shows them again.
        if (root != null) root.SetActive(false);

        __offset.y = Mathf.Max(0.0f, __offset.y - playerOffset) / (1.0f - playerOffset);
        __actionType = ActionType.Shoot;
    }

    /// <summary>
    /// Moves this object under the scene anchor at the given index. Local position is zeroed and
    /// SetParent keeps local values, so it lands on the anchor's origin. The index is recorded even
    /// when it is negative or out of range, in which case the parent is unchanged.
    /// </summary>
    void __SetPosition(int positionIndex)
    {
        if (positionIndex >= 0)
        {
            var gameScene = GameScene.instance;
            if (gameScene != null && gameScene.positions != null && gameScene.positions.Length > positionIndex)
            {
                var position = gameScene.positions[positionIndex];
                var transform = this.transform;
                if (transform != null)
                {
                    transform.localPosition = Vector3.zero;
                    transform.SetParent(position.transform, false);
                }
            }
        }
        __positionIndex = positionIndex;
    }

    /// <summary>
    /// Called by name through Invoke from RpcStart, and directly when there is no GameClient. It
    /// swaps the start screen for the play area.
    /// </summary>
    void __Start()
    {
        var gameLevel = GameLevel.instance;
        if (gameLevel != null)
        {
            if (gameLevel.start != null) gameLevel.start.SetActive(false);
            if (gameLevel.root != null) gameLevel.root.SetActive(true);
        }
    }

    /// <summary>
    /// Subscribed to gameClient.onLoad for the local player. It clears the loading progress and
    /// then requests the first reset.
    /// </summary>
    void __OnLoad()
    {
        var gameClientMain = GameClientMain.instance;
        if (gameClientMain != null) gameClientMain.ClearProgressbar();
        CmdReset();
    }
    /// <summary>
    /// Runs on onCreate. It builds an avatar if CopyFrom gave none, parents it under this object,
    /// and wires input, actor callbacks and name and score UI, splitting between the local player
    /// and the opponent.
    /// </summary>
    void __Create()
    {
        if (__actor == null)
        {
            var avatar = GameAvatarSystem.Create(GameAvatarSystem.partNames);
            __actor = avatar == null ? null : avatar.GetComponent<GameActor>();
            __actor.Stand(isLocalPlayer);
        }
        if (__actor != null)
        {
            // Only the local player reports ends and goals, so only its commands come from actor
            // events.
            if (isLocalPlayer)
            {
                if (__actor.onEnd == null) __actor.onEnd = new UnityEvent();
                __actor.onEnd.AddListener(Reset);
                if (__actor.onGoal == null) __actor.onGoal = new GameClientBall.GoalEvent();
                __actor.onGoal.AddListener(Goal);
            }
            var transform = __actor.transform;
            if (transform != null) transform.SetParent(this.transform, false);
        }

        var gameClient = this.master as GameClient;
        var gameLevel = GameLevel.instance;
        if (isLocalPlayer)
        {
            // Without a GameClient master, the local name comes from GameUserData and play starts
            // at once. With one, scoring starts at 0 and play waits for onLoad.
            if (gameClient == null)
            {
                if (gameLevel != null && gameLevel.local.name != null)
                {
                    var gameUserData = GameUserData.instance;
                    if (gameUserData != null) gameLevel.local.name.text = gameUserData.username;
                }
                CmdReset();
                __Start();
            }
            else
            {
                if (gameLevel != null && gameLevel.local.name != null) gameLevel.local.name.text = gameClient.local.name;
                gameClient.local.score = 0;
                gameClient.onLoad += __OnLoad;
            }

            if (gameLevel != null)
            {
                if (gameLevel.local.root != null) gameLevel.local.root.SetActive(true);
                // The power panel is shown only when a GameClient master exists.
                if (gameLevel.info.power.root != null) gameLevel.info.power.root.SetActive(gameClient != null);
                if (gameLevel.controller.gameController != null)
                {
                    if (gameLevel.controller.gameController.onLeft == null) gameLevel.controller.gameController.onLeft = new UnityEvent();
                    gameLevel.controller.gameController.onLeft.AddListener(TurnLeft);
                    if (gameLevel.controller.gameController.onRight == null) gameLevel.controller.gameController.onRight = new UnityEvent();
                    gameLevel.controller.gameController.onRight.AddListener(TurnRight);
                }
                // Drag moves feed Draw and drag release feeds Action; these are the only two entry
                // points for local shooting, moving, jumping and squatting.
                if (gameLevel.controller.rectTransformDragHandler != null)
                {
                    if (gameLevel.controller.rectTransformDragHandler.onMove == null) gameLevel.controller.rectTransformDragHandler.onMove = new RectTransformDragHandler.OffsetEvent();
                    gameLevel.controller.rectTransformDragHandler.onMove.AddListener(Draw);
                    if (gameLevel.controller.rectTransformDragHandler.onEnd == null) gameLevel.controller.rectTransformDragHandler.onEnd = new RectTransformDragHandler.OffsetEvent();
                    gameLevel.controller.rectTransformDragHandler.onEnd.AddListener(Action);
                }
            }
        }
        else
        {
            // The opponent's score is reset and its name shown from the GameClient's opponent
            // data.
            if (gameClient != null)
            {
                gameClient.opponent.score = 0;
            }
            if (gameLevel != null)
            {
                if (gameLevel.opponent.root != null) gameLevel.opponent.root.SetActive(true);
                if (gameLevel.opponent.name != null) gameLevel.opponent.name.text = gameClient.opponent.name;
            }
        }
    }
    /// <summary>
    /// Hooked to both onNotReady and onDestroy. Removing a delegate that is already gone is a no-op
    /// in C#, so running twice is harmless.
    /// </summary>
    void __Destroy()
    {
        var gameClient = this.master as GameClient;
        if (gameClient != null && isLocalPlayer)
        {
            gameClient.onLoad -= __OnLoad;
        }
    }

    /// <summary>
    /// Each handler reads the payload fields in the exact order and types the sender wrote them,
    /// then forwards them to the matching Rpc method. A null reader is ignored.
    /// </summary>
    void __Start(MasterBehaviour behaviour, NetworkReader reader)
    {
        if (reader == null) return;
        RpcStart(reader.ReadInt32(), reader.ReadInt32());
    }
    void __Goal(MasterBehaviour behaviour, NetworkReader reader)
    {
        if (reader == null) return;
        RpcGoal(reader.ReadInt32(), reader.ReadInt32(), reader.ReadSingle(), reader.ReadSingle(), reader.ReadBoolean());
    }
    void __Break(MasterBehaviour behaviour, NetworkReader reader)
    {
        if (reader == null) return;
        RpcBreak(reader.ReadBoolean());
    }
    void __Reset(MasterBehaviour behaviour, NetworkReader reader)
    {
        if (reader == null) return;
        RpcReset(reader.ReadInt32());
    }
    void __Hold(MasterBehaviour behaviour, NetworkReader reader)
    {
        if (reader == null) return;
        RpcHold(reader.ReadInt32(), reader.ReadSingle(), reader.ReadBoolean());
    }
    void __Shoot(MasterBehaviour behaviour, NetworkReader reader)
    {
        if (reader == null) return;
        RpcShoot(reader.ReadSingle(), reader.ReadVector2());
    }
    void __Jump(MasterBehaviour behaviour, NetworkReader reader)
    {
        if (reader == null) return;
        RpcJump(reader.ReadBoolean());
    }
    /// <summary>
    /// Squat and both turns carry no payload, so the reader is not touched and no null check is
    /// made.
    /// </summary>
    void __Squat(MasterBehaviour behaviour, NetworkReader reader) { RpcSquat(); }
    void __MoveLeft(MasterBehaviour behaviour, NetworkReader reader)
    {
        if (reader == null) return;
        RpcMoveLeft(reader.ReadBoolean());
    }
    void __MoveRight(MasterBehaviour behaviour, NetworkReader reader)
    {
        if (reader == null) return;
        RpcMoveRight(reader.ReadBoolean());
    }
    void __TurnLeft(MasterBehaviour behaviour, NetworkReader reader) { RpcTurnLeft(); }
    void __TurnRight(MasterBehaviour behaviour, NetworkReader reader) { RpcTurnRight(); }
    void __Finish(MasterBehaviour behaviour, NetworkReader reader)
    {
        if (reader == null) return;
        RpcFinish(reader.ReadBoolean());
    }

    /// <summary>
    /// startTime is the countdown length in seconds. The local player shows the start screen and
    /// runs __Start after it. Example: with Time.time 10, startTime 3 and endTime 60, __startTime
    /// is 13; at time 20 Update shows (int)max(0, 60 - 20 + 13) = 53.
    /// </summary>
    void RpcStart(int startTime, int endTime)
    {
        if (isLocalPlayer)
        {
            var gameLevel = GameLevel.instance;
            if (gameLevel != null)
            {
                if (gameLevel.start != null) gameLevel.start.SetActive(true);
                if (gameLevel.root != null) gameLevel.root.SetActive(false);
            }
            Invoke("__Start", startTime);
        }
        __startTime = Time.time + startTime;
        __endTime = endTime;
    }
    /// <summary>
    /// score is the new total, not a gain. The gain shown in the popup is the total minus the
    /// number currently displayed. The backboard and actor are updated after the UI, so
    /// __isSetBackboard from this call only affects the next goal.
    /// </summary>
    void RpcGoal(int score, int backboardItemIndex, float powerValue, float powerLoss, bool isPower)
    {
        var gameClient = this.master as GameClient;
        if (gameClient != null)
        {
            if (isLocalPlayer) gameClient.local.score = score;
            else gameClient.opponent.score = score;
        }

        var gameUserData = GameUserData.instance;
        // A task type is chosen from Goal's flags: collision with rebound gives Rebound, collision
        // alone gives Normal, and no collision gives Net.
        if (gameUserData != null && isLocalPlayer) gameUserData.AddTaskCount(__isCollision ? (__isRebound ? GameUserData.TaskType.Rebound : GameUserData.TaskType.Normal) : GameUserData.TaskType.Net);

        var gameLevel = GameLevel.instance;
        if (gameLevel != null)
        {
            Text textComponent;
            if (isLocalPlayer)
            {
                int points = score;
                textComponent = gameLevel.local.score;
                if (textComponent != null)
                {
                    // Example: displayed "12" and score 15 give points 3. Unparseable text gives
                    // the full 15, and a missing text component also leaves points at score.
                    if (int.TryParse(textComponent.text, out points)) points = score - points;
                    else points = score;
                }

                // The rebound popup needs both a rebound and a backboard set by the previous goal;
                // otherwise a collision shows normal and anything else shows swish.
                if (__isRebound && __isSetBackboard)
                {
                    if (gameLevel.rebound != null) gameLevel.rebound.Set(points);
                }
                else if (__isCollision)
                {
                    if (gameLevel.normal != null) gameLevel.normal.Set(points);
                }
                else
                {
                    if (gameLevel.swish != null) gameLevel.swish.Set(points);
                }
            }
            else
            {
                textComponent = gameLevel.opponent.score;
            }

            if (textComponent != null) textComponent.text = score.ToString();
        }
        var gameScene = GameScene.instance;
        if (gameScene != null && gameScene.backboard != null)
        {
            __isSetBackboard = gameScene.backboard.Set(backboardItemIndex);
        }
        if (__actor != null) __actor.Goal(isPower, __isCollision, powerValue, powerLoss);
    }
    /// <summary>
    /// Stops the actor, hides controls, drops any queued action, and schedules CmdReset by name,
    /// waiting jumpBreakTime after a jump or squatBreakTime otherwise.
    /// </summary>
    void RpcBreak(bool isJump)
    {
        if (__actor != null) __actor.Break();
        var gameLevel = GameLevel.instance;
        if (gameLevel != null && gameLevel.controller.root != null) gameLevel.controller.root.SetActive(false);
        __actionType = ActionType.None;
        Invoke("CmdReset", isJump ? jumpBreakTime : squatBreakTime);
    }
    /// <summary>
    /// Puts the player at its anchor and centres the actor. The local player gets controls back and
    /// the shot panel hidden. __position returns to Center to match MoveMiddle.
    /// </summary>
    void RpcReset(int positionIndex)
    {
        __SetPosition(positionIndex);
        if (__actor != null)
        {
            __actor.MoveMiddle();
            __actor.Reset();

            var transform = __actor.transform;
            if (transform != null)
            {
                // The target point is computed from the actor's transform as it is before this
                // object moves; the actor is a child of this object, so it moves too.
                this.transform.position = transform.TransformPoint(cacherOffset);
            }
        }
        
        if (isLocalPlayer)
        {
            var gameLevel = GameLevel.instance;
            if (gameLevel != null)
            {
                if (gameLevel.controller.root != null) gameLevel.controller.root.SetActive(true);
                if (gameLevel.info.root != null) gameLevel.info.root.SetActive(false);
            }
        }
        __position = Position.Center;
    }
    /// <summary>
    /// Starts an aim at a chosen position. ratio is rescaled into the part of the slider above
    /// playerOffset to place the target handle, and a crit fires its animator trigger for the local
    /// player.
    /// </summary>
    void RpcHold(int positionIndex, float ratio, bool isCrit)
    {
        __SetPosition(positionIndex);
        if (__actor != null)
        {
            __actor.MoveMiddle();
            __actor.Hold(true, isCrit);
        }

        if (isLocalPlayer)
        {
            var gameLevel = GameLevel.instance;
            if (gameLevel != null)
            {
                if (isCrit && gameLevel.crit != null && gameLevel.crit.animator != null) gameLevel.crit.animator.SetTrigger(gameLevel.crit.trigger);
                if (gameLevel.controller.root != null) gameLevel.controller.root.SetActive(true);
                if (gameLevel.info.root != null) gameLevel.info.root.SetActive(true);
                if (gameLevel.info.slider != null)
                {
                    gameLevel.info.slider.value = 0.0f;
                    if (gameLevel.info.handle != null)
                    {
                        var rt = gameLevel.info.slider.transform as RectTransform;
                        if (rt != null)
                        {
                            var position = gameLevel.info.handle.anchoredPosition;
                            position.y = ScrollRectHandler.GetSize(rt, RectTransform.Axis.Vertical) * (ratio * (1.0f - playerOffset) + playerOffset);
                            gameLevel.info.handle.anchoredPosition = position;
                        }
                    }
                }
            }
        }
        // Clears the slider maximum so the next Draw starts from zero.
        __offset = Vector3.zero;
        __position = Position.Center;
    }
    /// <summary>
    /// The scene position is passed only for the local player, or for any player in a Tournament
    /// game; otherwise -1 is passed.
    /// </summary>
    void RpcShoot(float moveTime, Vector2 offset)
    {
        if (__actor != null)
        {
            var isCurrent = isLocalPlayer;
            if (!isLocalPlayer)
            {
                var gameClient = this.master as GameClient;
                if (gameClient != null && gameClient.type == GameType.Tournament) isCurrent = true;
            }
            __actor.Shoot(isCurrent ? __positionIndex : -1, moveTime, offset);
        }
    }
    void RpcJump(bool isTurn)
    {
        if (__actor != null)
        {
            __actor.Jump(isTurn);
        }
    }
    void RpcSquat()
    {
        if (__actor != null)
        {
            __actor.Squat();
        }
    }
    void RpcMoveLeft(bool isTurn)
    {
        if (__actor != null)
        {
            __actor.MoveLeft(isTurn);
        }
    }
    void RpcMoveRight(bool isTurn)
    {
        if (__actor != null)
        {
            __actor.MoveRight(isTurn);
        }
    }
    void RpcTurnLeft()
    {
        if (__actor != null)
        {
            __actor.TurnLeft();
        }
    }
    void RpcTurnRight()
    {
        if (__actor != null)
        {
            __actor.TurnRight();
        }
    }
    /// <summary>
    /// Ends the round for this player. The actor is parked at the scene's local or opponent anchor
    /// with its rotation reset. Win receives true for the local player whatever isWin is.
    /// </summary>
    void RpcFinish(bool isWin)
    {
        var gameScene = GameScene.instance;
        var gameClient = this.master as GameClient;
        bool isLocal = isLocalPlayer;
        if (__actor != null)
        {
            __actor.MoveMiddle();

            var transform = __actor.transform;
            if(transform != null)
            {
                transform.localRotation = Quaternion.identity;
                transform.SetParent(gameScene == null ? null : (isLocal ? gameScene.local : gameScene.opponent), false);
            }

            __actor.Win(isWin || isLocal);
        }
        var gameLevel = GameLevel.instance;

        // When this player won, every local controller sends ready, every other player's actor is
        // parked and set to Lose, and the win or lose screen depends on whether the winner is
        // local.
        if (isWin)
        {
            if (gameClient != null)
            {
                gameClient.isWin = isLocal;
                if (gameClient.players != null)
                {
                    foreach (var behaviour in gameClient.players)
                    {
                        var player = behaviour as GameClientController;
                        if (player != null)
                        {
                            if(player.isLocalPlayer) player.SendReadyMessage();
                            if (player != this && player.__actor != null)
                            {
                                player.__actor.MoveMiddle();

                                var transform = player.__actor.transform;
                                if (transform != null)
                                {
                                    transform.localRotation = Quaternion.identity;
                                    transform.SetParent(gameScene == null ? null : (player.isLocalPlayer ? gameScene.local : gameScene.opponent), false);
                                }

                                player.__actor.Lose();
                            }
                        }
                    }
                }
            }
            if (gameLevel != null)
            {
                gameLevel.isFinish = true;
                if (isLocal)
                {
                    if (gameLevel.win != null) gameLevel.win.Invoke();
                }
                else
                {
                    if (gameLevel.lose != null) gameLevel.lose.Invoke();
                }
            }
        }
        else
        {
            // A loss message only changes the UI on the local player's instance; a remote loss
            // only updates its actor.
            if (isLocal)
            {
                SendReadyMessage();
                if (gameLevel != null)
                {
                    gameLevel.isFinish = true;
                    if (gameLevel.lose != null) gameLevel.lose.Invoke();
                }
            }
        }
    }

    /// <summary>
    /// Payload is two booleans, collision then rebound. A null buffer is sent with length 0.
    /// </summary>
    void CmdGoal(bool isCollision, bool isRebound)
    {
        var networkWriter = new NetworkWriter();
        networkWriter.Write(isCollision);
        networkWriter.Write(isRebound);
        var bytes = networkWriter.ToArray();
        Rpc((short)EventCode.Goal, bytes, bytes == null ? 0 : bytes.Length);
    }

    /// <summary>
    /// Reset, jump, squat, move and turn commands carry no payload and send an EmptyMessage.
    /// </summary>
    void CmdReset()
    {
        Rpc((short)EventCode.Reset, new EmptyMessage());
    }

    /// <summary>
    /// The shot sends __offset as a Vector2.
    /// </summary>
    void CmdShoot(Vector2 offset)
    {
        var networkWriter = new NetworkWriter();
        networkWriter.Write(offset);
        var bytes = networkWriter.ToArray();
        Rpc((short)EventCode.Shoot, bytes, bytes == null ? 0 : bytes.Length);
    }

    void CmdJump()
    {
        Rpc((short)EventCode.Jump, new EmptyMessage());
    }

    void CmdSquat()
    {
        Rpc((short)EventCode.Squat, new EmptyMessage());
    }

    void CmdMoveLeft()
    {
        Rpc((short)EventCode.MoveLeft, new EmptyMessage());
    }

    void CmdMoveRight()
    {
        Rpc((short)EventCode.MoveRight, new EmptyMessage());
    }

    void CmdTurnLeft()
    {
        Rpc((short)EventCode.TurnLeft, new EmptyMessage());
    }

    void CmdTurnRight()
    {
        Rpc((short)EventCode.TurnRight, new EmptyMessage());
    }
    #endregion
    #region Unity
    /// <summary>
    /// All event handlers are registered here, before any message can arrive, along with the
    /// creation and teardown hooks.
    /// </summary>
    void Awake()
    {
        RegisterHandler((short)EventCode.Start, __Start);
        RegisterHandler((short)EventCode.Goal, __Goal);
        RegisterHandler((short)EventCode.Break, __Break);
        RegisterHandler((short)EventCode.Reset, __Reset);
        RegisterHandler((short)EventCode.Hold, __Hold);
        RegisterHandler((short)EventCode.Shoot, __Shoot);
        RegisterHandler((short)EventCode.Jump, __Jump);
        RegisterHandler((short)EventCode.Squat, __Squat);
        RegisterHandler((short)EventCode.MoveLeft, __MoveLeft);
        RegisterHandler((short)EventCode.MoveRight, __MoveRight);
        RegisterHandler((short)EventCode.TurnLeft, __TurnLeft);
        RegisterHandler((short)EventCode.TurnRight, __TurnRight);
        RegisterHandler((short)EventCode.Finish, __Finish);

        onCreate += __Create;
        onNotReady += __Destroy;
        onDestroy += __Destroy;
    }
    void Update()
    {
        if (isLocalPlayer)
        {
            var gameLevel = GameLevel.instance;
            // The timer appears once a round length is known and counts down only after the
            // countdown ends.
            if (gameLevel != null && __endTime > 0.0f)
            {
                var root = gameLevel.timer == null ? null : gameLevel.timer.gameObject;
                if (root != null) root.SetActive(true);
                var time = Time.time;
                if (time > __startTime && gameLevel.timer != null) gameLevel.timer.text = ((int)Mathf.Max(0.0f, __endTime - time + __startTime)).ToString();
            }
            if(__actor != null)
            {
                // While the actor is acting, Send is cleared but nothing is sent. The next queued
                // action goes out only after the actor becomes idle, and Send then blocks repeats
                // until the actor starts acting.
                if (__actor.isAction) __actionStatus &= ~ActionStatus.Send;
                else if ((__actionStatus & ActionStatus.Send) != ActionStatus.Send && __actionType != ActionType.None)
                {
                    __actionStatus |= ActionStatus.Send;
                    switch (__actionType)
                    {
                        case ActionType.Shoot: CmdShoot(__offset); break;
                        case ActionType.Jump: CmdJump(); break;
                        case ActionType.Squat: CmdSquat(); break;
                        case ActionType.MoveLeft:
                            // Moves are limited to one step each side. Example: at Center,
                            // MoveLeft sends and goes to Left. A second MoveLeft at Left sends
                            // nothing and clears Send so later actions are not blocked, while
                            // __actionType is still reset below.
                            switch (__position)
                            {
                                case Position.Center: CmdMoveLeft(); __position = Position.Left; break;
                                case Position.Left: __actionStatus &= ~ActionStatus.Send; break;
                                case Position.Right: CmdMoveLeft(); __position = Position.Center; break;
                            }
                            break;
                        case ActionType.MoveRight:
                            switch (__position)
                            {
                                case Position.Center: CmdMoveRight(); __position = Position.Right; break;
                                case Position.Left: CmdMoveRight(); __position = Position.Center; break;
                                case Position.Right: __actionStatus &= ~ActionStatus.Send; break;
                            }
                            break;
                        case ActionType.TurnLeft: CmdTurnLeft(); break;
                        case ActionType.TurnRight: CmdTurnRight(); break;
                    }
                    __actionType = ActionType.None;
                }
            }
        }
    }
    #endregion
}

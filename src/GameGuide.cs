/*
 * Drives a two-phase tutorial: a shooting challenge that must score a set number of goals, then a
 * tournament that walks the local actor through a fixed sequence of shoot, move, squat and turn
 * gestures before loading the next scene. One counter, __step, is read and advanced by Next(), the
 * drag callbacks __Draw and __Action, the turn callbacks and __OnReset, while __mask decides which
 * swipe __Action accepts. __Init wires the drag handler's move and end events to __Draw and
 * __Action, and the local actor's goal and end events to __OnGoal and __OnReset. Most progress
 * therefore comes from gestures and ball events, with Invoke timers covering animation delays.
 * Awake builds the two actors, and Start places them under the current phase's anchors.
 */
using UnityEngine;

using UnityEngine.Events;
using UnityEngine.Serialization;

using System;

public class GameGuide : MonoBehaviour
{
    /// <summary>
    /// Scene setup for the challenge phase: the anchors the actors are parented to in Start, and
    /// the animator triggers fired as the phase advances.
    /// </summary>
    [Serializable]
    public struct Challenge
    {
        /// <summary>
        /// Goals needed to finish the challenge. __step counts goals from 2, so Next() switches
        /// phases only when __step equals 2 + goalCount, for example 5 for a goalCount of 3.
        /// </summary>
        [FormerlySerializedAs("step")]
        public int goalCount;

        public Transform local;
        public Transform opponent;

        /// <summary>
        /// Triggered by __OnReset when a challenge shot ends without __OnGoal having run.
        /// </summary>
        [FormerlySerializedAs("end")]
        public AnimatorStyle fail;

        /// <summary>
        /// Fired at challenge step 0, on the first drag at step 1 and on every goal. Start shows
        /// its GameObject, and Next() hides it when the phase ends.
        /// </summary>
        [FormerlySerializedAs("goal")]
        public AnimatorStyle next;
    }

    /// <summary>
    /// Anchors for the tournament phase. After a goal at step 3, __OnReset swaps which actor sits
    /// under player and which under catcher, and at step 6 it swaps them back.
    /// </summary>
    [Serializable]
    public struct Tournament
    {
        [FormerlySerializedAs("local")]
        public Transform player;
        [FormerlySerializedAs("opponent")]
        public Transform catcher;

        /// <summary>
        /// Fired at nearly every tournament transition, from Next, __Action, __Reset, __OnJump and
        /// __OnReset; Start shows its GameObject.
        /// </summary>
        public AnimatorStyle next;
    }

    /// <summary>
    /// Selects which swipe __Action accepts. Values are compared with == everywhere and never
    /// combined as flags, so Move (0x03) is its own state rather than Jump plus Squat.
    /// </summary>
    public enum ActionMask
    {
        None = 0,
        Jump = 0x01,
        Squat = 0x02,
        Move = 0x03
    }

    /// <summary>
    /// Current phase. It starts as Challenge, and Next() switches it to Tournament once the goal
    /// count is met, after which Start() runs again.
    /// </summary>
    [HideInInspector]
    public GameType type = GameType.Challenge;

    public Challenge challenge;
    public Tournament tournament;

    /// <summary>
    /// Passed unchanged to the local actor's Shoot call.
    /// </summary>
    public int positionIndex;

    /// <summary>
    /// Delays in seconds for Invoke callbacks. breakTime runs from __OnShoot to __OnReset.
    /// shootTime runs from the first tournament shot to __OnShoot, and from the opponent's shot to
    /// __OnJump.
    /// </summary>
    public float breakTime;
    public float shootTime;

    /// <summary>
    /// Delay before __OnReset after the non-player jump in __Action.
    /// </summary>
    public float jumpTime;

    /// <summary>
    /// Delay before __OnReset after a squat at tournament step 6; throwTime is the same delay for
    /// step 7.
    /// </summary>
    [FormerlySerializedAs("squatTime")]
    public float catchTime;
    public float throwTime;

    /// <summary>
    /// Delay before __OnReset after either turn callback.
    /// </summary>
    public float turnTime;

    /// <summary>
    /// Passed to the local actor's Shoot as its time argument.
    /// </summary>
    public float moveTime;

    /// <summary>
    /// Compared with the squared length of the release offset, so it acts as a squared distance: a
    /// value of 100 rejects swipes shorter than 10 units.
    /// </summary>
    public float actionThreshold;

    /// <summary>
    /// Multiplier applied to the horizontal drag before it is clamped to range.xMin..range.xMax.
    /// </summary>
    public float offset;
    /// <summary>
    /// Half-width of the band around the slider point for 1 in which the vertical shot value snaps
    /// to exactly 1.
    /// </summary>
    public float accuracy;

    /// <summary>
    /// x bounds the scaled horizontal aim; yMin and yMax are the vertical shot values for an empty
    /// and for a full slider.
    /// </summary>
    public Rect range;

    /// <summary>
    /// Part lists handed to GameAvatarSystem.Create in Awake to build each actor.
    /// </summary>
    public string[] localPartNames;
    public string[] opponentPartNames;

    private GameActor __local;
    private GameActor __opponent;

    /// <summary>
    /// Carries the drag between callbacks. __Draw sets x to the latest horizontal offset and y to
    /// the highest normalized slider fraction reached, and __Action consumes both.
    /// </summary>
    private Vector2 __offset;

    private ActionMask __mask = ActionMask.None;

    /// <summary>
    /// Progress counter shared by Next, __Draw, __Action, the turn callbacks and __OnReset; each
    /// phase restarts it at 0.
    /// </summary>
    private int __step;

    /// <summary>
    /// Set by __OnGoal, cleared before each shot, and read in __OnReset to choose between success
    /// and retry.
    /// </summary>
    private bool __isGoal;

    /// <summary>
    /// Advances the scripted steps that wait on an outside call. Only the listed steps act; at any
    /// other step the call is ignored, since those steps move on through gestures and __OnReset.
    /// </summary>
    public void Next()
    {
        switch (type)
        {
            case GameType.Challenge:
                switch (__step)
                {
                    // Wires input and ball events and holds the ball, then waits for the first
                    // drag in __Draw to move on to step 2.
                    case 0:
                        __Init();

                        if(challenge.next != null && challenge.next.animator != null)
                        {
                            challenge.next.animator.SetTrigger(challenge.next.trigger);
                        }

                        __step++;
                        break;
                    default:
                        // Goals start counting at step 2, so with goalCount 3 this matches once
                        // __step reaches 5; earlier calls do nothing.
                        if(__step == 2 + challenge.goalCount)
                        {
                            var next = challenge.next == null ? null : challenge.next.gameObject;

                            if (next != null) next.SetActive(false);

                            type = GameType.Tournament;

                            __step = 0;

                            // Start is run again by hand to reparent the actors under the
                            // tournament anchors and show the tournament prompt.
                            Start();
                        }
                        break;
                }
                break;
            case GameType.Tournament:
                switch (__step)
                {
                    case 0:
                        // Started by GuideTournament, the challenge's step 0 (input, ball events, hold) has not run.
                        if (__local != null && !__local.isPlayer) __Init();
                        // Re-enables the drag input, which __OnReset hides once the challenge's
                        // goal count is reached, and resets the opponent before the first
                        // tournament shot.
                        var level = GameLevel.instance;

                        var handler = level == null || level.controller.rectTransformDragHandler == null ? null : level.controller.rectTransformDragHandler.gameObject;

                        if (handler != null) handler.SetActive(true);

                        if (__opponent != null)
                        {
                            __opponent.Reset();
                        }

                        if (tournament.next != null && tournament.next.animator != null)
                        {
                            tournament.next.animator.SetTrigger(tournament.next.trigger);
                        }

                        __step++;
                        // The first tournament swipe must be upward; because __step is then 1,
                        // __Action schedules __OnShoot.
                        __mask = ActionMask.Jump;
                        break;
                    // Reached after __OnReset at step 1. It opens a sideways move, which __Action
                    // turns back into a Jump mask for a second shot at step 3.
                    case 2:
                        level = GameLevel.instance;

                        handler = level == null || level.controller.rectTransformDragHandler == null ? null : level.controller.rectTransformDragHandler.gameObject;

                        if (handler != null) handler.SetActive(true);

                        if (tournament.next != null && tournament.next.animator != null)
                        {
                            tournament.next.animator.SetTrigger(tournament.next.trigger);
                        }

                        __step++;
                        __mask = ActionMask.Move;
                        break;
                    // After the swap at step 3 the opponent shoots with fixed arguments. __OnJump
                    // later pauses both actors and waits for an upward swipe.
                    case 4:
                        if (__opponent != null)
                        {
                            __opponent.Shoot(-1, 0f, Vector3.zero);
                        }

                        __step++;

                        Invoke("__OnJump", shootTime);
                        break;
                    // Reached after a turn and its __OnReset. Step 9 matches no case, so further
                    // calls do nothing while __Load moves to the next scene.
                    case 8:
                        __step++;

                        __Load();
                        break;
                }
                break;
        }
    }

    /// <summary>
    /// Handles each drag move. The vertical offset is divided by the slider's height and clamped to
    /// 0..1, and the slider only moves up: drags at 0.6 and then 0.4 leave it at 0.6. That maximum
    /// is what __Action later turns into the shot.
    /// </summary>
    private void __Draw(Vector2 offset)
    {
        // The first drag of the challenge advances the prompt and moves the step from 1 to 2.
        if (type == GameType.Challenge && __step == 1)
        {
            if (challenge.next != null && challenge.next.animator != null)
            {
                challenge.next.animator.SetTrigger(challenge.next.trigger);
            }

            __step++;
        }

        var level = GameLevel.instance;

        if (level == null || level.info.slider == null) return;

        var transform = level.info.slider.transform as RectTransform;

        if (transform == null) return;

        // x is overwritten on each move, so only the latest horizontal offset reaches __Action.
        __offset.x = offset.x;

        offset.y /= ScrollRectHandler.GetSize(transform, RectTransform.Axis.Vertical);
        offset.y = Mathf.Clamp01(offset.y);

        if (offset.y > __offset.y)
        {
            level.info.slider.value = offset.y;
            __offset.y = offset.y;
        }
    }

    /// <summary>
    /// Handles drag release. The release offset picks the gesture by its larger axis and its sign,
    /// while the shot itself uses the values __Draw stored in __offset. A gesture that does not
    /// match __mask is ignored.
    /// </summary>
    private void __Action(Vector2 offset)
    {
        // A short swipe, or a swipe while the actor is still acting, discards the stored drag.
        if (__local == null || __local.isAction || offset.sqrMagnitude < actionThreshold)
        {
            __offset = Vector2.zero;
            return;
        }

        if (Mathf.Abs(offset.x) < Mathf.Abs(offset.y))
        {
            if (offset.y < 0f)
            {
                if (__mask == ActionMask.Squat)
                {
                    __local.Squat();
                    // Steps 6 and 7 each schedule __OnReset, which moves the sequence on; at other
                    // steps the squat only clears the mask.
                    switch (__step)
                    {
                        case 6:
                            if (__opponent != null)
                            {
                                __opponent.Break();
                            }

                            Invoke("__OnReset", catchTime);
                            break;
                        case 7:
                            if (__opponent != null)
                            {
                                __opponent.Jump(true);
                            }

                            Invoke("__OnReset", throwTime);
                            break;
                    }

                    __mask = ActionMask.None;
                }
            }
            else
            {
                if (__mask == ActionMask.Jump)
                {
                    // When the local actor is not the player, an upward swipe makes both actors
                    // move at speed 1 and jump and break instead of shooting. __OnReset at step 5
                    // follows.
                    if(!__local.isPlayer)
                    {
                        __local.speed = 1f;
                        __local.Jump(false);

                        if(__opponent != null)
                        {
                            __opponent.speed = 1f;
                            __opponent.Break();
                        }

                        __mask = ActionMask.None;

                        Invoke("__OnReset", jumpTime);

                        return;
                    }

                    var level = GameLevel.instance;

                    var handler = level == null || level.controller.rectTransformDragHandler == null ? null : level.controller.rectTransformDragHandler.gameObject;

                    // The drag input stays hidden during the shot until __Clear or a later step
                    // enables it again.
                    if (handler != null) handler.SetActive(false);

                    __offset.x *= this.offset;
                    __offset.x = Mathf.Clamp(__offset.x, range.xMin, range.xMax);

                    // Maps the slider fraction onto yMin..yMax with a flat band at 1. Example with
                    // yMin 0.5, yMax 1.5 and accuracy 0.1, so distance is 0.5: a fraction of 0.2
                    // gives 0.5 + 0.2 * 0.5 / 0.4 = 0.75. A fraction of 0.5 lies in the 0.4..0.6
                    // band and gives 1. A fraction of 0.8 gives 1 + 0.2 * 0.5 / 0.4 = 1.25, and a
                    // full slider gives yMax.
                    var min = range.yMin;
                    var max = range.yMax;

                    var height = range.height;

                    var direction = __offset.y * height;
                    var distance = 1f - min;

                    var threshold = distance - accuracy;

                    // Below the band the value rises linearly from yMin at an empty slider to 1 at
                    // the band's lower edge.
                    if (direction < threshold)
                    {
                        __offset.y = min + (direction * distance) / threshold;
                    }
                    else
                    {
                        var rest = max - 1f;

                        threshold = distance + accuracy;

                        if (direction > threshold)
                        {
                            // Above the band the value rises past 1 up to 1 + rest, where rest is
                            // range.yMax - 1; a yMax above 1 + accuracy is needed for a positive
                            // divisor.
                            __offset.y = 1f + ((direction - threshold) * rest) / (rest - accuracy);
                        }
                        else
                        {
                            __offset.y = 1f;
                        }
                    }

                    // A new shot has no goal yet, also after a first tournament shot that scored.
                    __isGoal = false;
                    __local.Shoot(positionIndex, moveTime, __offset);
                    // Zeroing y lets __Draw track a fresh maximum on the next drag.
                    __offset = Vector3.zero;

                    // Only the first tournament shot schedules __OnShoot.
                    if (type == GameType.Tournament && __step == 1)
                    {
                        Invoke("__OnShoot", shootTime);
                    }
                }
            }
        }
        else
        {
            // A sideways swipe moves the actor once, then reopens the slider at 0 and returns the
            // mask to Jump for the next shot.
            if (__mask == ActionMask.Move)
            {
                if (offset.x < 0f)
                {
                    __local.MoveLeft(false);
                }
                else
                {
                    __local.MoveRight(false);
                }
                __offset = Vector2.zero;

                var level = GameLevel.instance;

                if (level != null)
                {
                    if (level.info.root != null) level.info.root.SetActive(true);

                    if (level.info.slider != null) level.info.slider.value = 0f;
                }

                if (tournament.next != null && tournament.next.animator != null)
                {
                    tournament.next.animator.SetTrigger(tournament.next.trigger);
                }

                __mask = ActionMask.Jump;
            }
        }
    }

    /// <summary>
    /// Listener on the game controller's left event, added at tournament step 7. The two actors
    /// turn in opposite directions and the controller is hidden. __step then moves from 7 to 8
    /// before __OnReset runs after turnTime.
    /// </summary>
    private void __TurnLeft()
    {
        if (__local != null)
        {
            __local.TurnLeft();
        }

        if(__opponent != null)
        {
            __opponent.TurnRight();
        }

        var level = GameLevel.instance;

        var handler = level == null || level.controller.gameController == null ? null : level.controller.gameController.gameObject;

        if (handler != null) handler.SetActive(false);

        __step++;

        Invoke("__OnReset", turnTime);
    }

    /// <summary>
    /// Mirror of __TurnLeft with the two turn directions swapped.
    /// </summary>
    private void __TurnRight()
    {
        if (__local != null)
        {
            __local.TurnRight();
        }

        if (__opponent != null)
        {
            __opponent.TurnLeft();
        }

        var level = GameLevel.instance;

        var handler = level == null || level.controller.gameController == null ? null : level.controller.gameController.gameObject;

        if (handler != null) handler.SetActive(false);

        __step++;

        Invoke("__OnReset", turnTime);
    }

    /// <summary>
    /// Subscribes to drag and ball events and shows the slider UI. UnityEvent.AddListener keeps
    /// duplicate subscriptions, so each extra call would run every callback once more. Next() calls
    /// this at challenge step 0, and at tournament step 0 only when the local actor is not the
    /// player.
    /// </summary>
    private void __Init()
    {
        var level = GameLevel.instance;

        if (level != null)
        {
            if(level.controller.rectTransformDragHandler != null)
            {
                if(level.controller.rectTransformDragHandler.onMove == null)
                {
                    level.controller.rectTransformDragHandler.onMove = new RectTransformDragHandler.OffsetEvent();
                }

                level.controller.rectTransformDragHandler.onMove.AddListener(__Draw);

                if (level.controller.rectTransformDragHandler.onEnd == null)
                {
                    level.controller.rectTransformDragHandler.onEnd = new RectTransformDragHandler.OffsetEvent();
                }

                level.controller.rectTransformDragHandler.onEnd.AddListener(__Action);

                var handler = level.controller.rectTransformDragHandler.gameObject;

                if (handler != null) handler.SetActive(true);
            }

            if (level.info.root != null) level.info.root.SetActive(true);

            if (level.info.handle != null)
            {
                var transform = level.info.slider == null ? null : level.info.slider.transform as RectTransform;

                if (transform != null)
                {
                    // Places the handle at slider fraction (1 - yMin) / height, where the shot
                    // value reaches 1. For example, yMin 0.5, height 1 and a 400-unit slider give
                    // 200.
                    var position = level.info.handle.anchoredPosition;
                    position.y = ScrollRectHandler.GetSize(transform, RectTransform.Axis.Vertical) * (1f - range.y) / range.height;
                    level.info.handle.anchoredPosition = position;
                }
            }
        }

        if (__local != null)
        {
            var onGoal = __local.onGoal;

            if (onGoal == null)
            {
                onGoal = new GameClientBall.GoalEvent();

                __local.onGoal = onGoal;
            }

            onGoal.AddListener(__OnGoal);

            var onEnd = __local.onEnd;

            if(onEnd == null)
            {
                onEnd = new UnityEngine.Events.UnityEvent();

                __local.onEnd = onEnd;
            }

            onEnd.AddListener(__OnReset);

            // Holds the ball ready for the first shot.
            __local.Hold(true, false);
        }
    }

    /// <summary>
    /// Readies a retry: the drag input is turned back on, and the slider and stored drag return to
    /// zero.
    /// </summary>
    private void __Clear()
    {
        var level = GameLevel.instance;

        if (level != null)
        {
            var handler = level.controller.rectTransformDragHandler == null ? null : level.controller.rectTransformDragHandler.gameObject;

            if (handler != null) handler.SetActive(true);

            if (level.info.slider != null) level.info.slider.value = 0f;
        }

        __offset = Vector2.zero;
    }

    /// <summary>
    /// Returns the local actor to holding and resets the opponent; __Reset does the reverse for
    /// when the roles are swapped.
    /// </summary>
    private void __Hold(bool isReset)
    {
        if (__local != null)
        {
            __local.Hold(isReset, false);
        }

        if(__opponent != null)
        {
            __opponent.Reset();
        }
    }

    /// <summary>
    /// Resets the local actor, gives the hold to the opponent and advances the tournament prompt.
    /// </summary>
    private void __Reset()
    {
        if (__local != null)
        {
            __local.Reset();
        }

        if (__opponent != null)
        {
            __opponent.Hold(true, false);
        }

        if (tournament.next != null && tournament.next.animator != null)
        {
            tournament.next.animator.SetTrigger(tournament.next.trigger);
        }
    }

    /// <summary>
    /// Runs shootTime after the first tournament shot; after breakTime, __OnReset moves the
    /// sequence from step 1 to step 2.
    /// </summary>
    private void __OnShoot()
    {
        if (__local != null)
        {
            __local.Break();
        }

        if (__opponent != null)
        {
            __opponent.Jump(false);
        }

        Invoke("__OnReset", breakTime);
    }

    /// <summary>
    /// Runs shootTime after the opponent's shot at step 4. Setting both speeds to 0 pauses the
    /// actors until the upward swipe in __Action sets them back to 1.
    /// </summary>
    private void __OnJump()
    {
        if (__local != null)
        {
            __local.speed = 0f;
        }

        if (__opponent != null)
        {
            __opponent.speed = 0f;
        }

        var level = GameLevel.instance;

        var handler = level == null || level.controller.rectTransformDragHandler == null ? null : level.controller.rectTransformDragHandler.gameObject;

        if (handler != null) handler.SetActive(true);

        if (tournament.next != null && tournament.next.animator != null)
        {
            tournament.next.animator.SetTrigger(tournament.next.trigger);
        }

        __mask = ActionMask.Jump;
    }

    /// <summary>
    /// Listener on the local actor's goal event; the flag it sets is read by __OnReset when the
    /// shot ends.
    /// </summary>
    private void __OnGoal(bool isCollision, bool isRebound)
    {
        __isGoal = true;

        switch (type)
        {
            case GameType.Challenge:
                if (challenge.next != null && challenge.next.animator != null)
                {
                    challenge.next.animator.SetTrigger(challenge.next.trigger);
                }
                break;
            case GameType.Tournament:
                break;
        }
    }

    /// <summary>
    /// Runs when a shot ends or a timer fires, and chooses what follows from the phase, __step and
    /// __isGoal. In the challenge, each goal adds 1 to __step and each miss fires the fail trigger.
    /// In the tournament, each listed step sets up the next gesture, and other steps do nothing.
    /// </summary>
    private void __OnReset()
    {
        switch (type)
        {
            case GameType.Challenge:
                if (__local != null)
                {
                    __local.Hold(true, false);
                }
                __Clear();

                if (__isGoal)
                {
                    __isGoal = false;
                    __step++;

                    // Goals scored equal __step - 2. Once they reach goalCount, the slider panel
                    // and drag input are hidden, leaving Next() to switch phases.
                    if (__step - 2 >= challenge.goalCount)
                    {
                        var level = GameLevel.instance;

                        if (level != null)
                        {
                            if (level.info.root != null) level.info.root.SetActive(false);

                            var handler = level.controller.rectTransformDragHandler == null ? null : level.controller.rectTransformDragHandler.gameObject;

                            if (handler != null) handler.SetActive(false);
                        }
                    }
                }
                else
                {
                    if (challenge.fail != null && challenge.fail.animator != null)
                    {
                        challenge.fail.animator.SetTrigger(challenge.fail.trigger);
                    }
                }
                break;
            case GameType.Tournament:
                switch (__step)
                {
                    case 1:
                        __offset = Vector2.zero;

                        __Hold(true);

                        var level = GameLevel.instance;

                        if (level != null && level.info.root != null) level.info.root.SetActive(false);

                        if (tournament.next != null && tournament.next.animator != null)
                        {
                            tournament.next.animator.SetTrigger(tournament.next.trigger);
                        }

                        __step++;
                        break;
                    case 3:
                        __offset = Vector2.zero;

                        // A goal at step 3 swaps the actors' anchors and who holds, so that the
                        // opponent shoots at step 4. A miss keeps the step and clears the slider
                        // for another try.
                        if (__isGoal)
                        {
                            if (__local != null) __local.MoveMiddle();

                            var transform = __local == null ? null : __local.transform;

                            if (transform != null)
                            {
                                // Zeroing localPosition before SetParent(..., false) keeps that
                                // local value, so the actor lands at the new anchor's origin.
                                transform.localPosition = Vector3.zero;
                                transform.SetParent(tournament.catcher, false);
                            }

                            transform = __opponent == null ? null : __opponent.transform;

                            if (transform != null)
                            {
                                transform.localPosition = Vector3.zero;
                                transform.SetParent(tournament.player, false);
                            }

                            __Reset();

                            level = GameLevel.instance;

                            if (level != null && level.info.root != null) level.info.root.SetActive(false);

                            __step++;
                        }
                        else
                        {
                            __Hold(false);

                            __Clear();
                        }
                        break;
                    // Reached after the jump in __Action; opens the squat gesture for step 6.
                    case 5:
                        __Reset();

                        __step++;
                        __mask = ActionMask.Squat;
                        break;
                    // Swaps the anchors back to their tournament starting places and arms a second
                    // squat for step 7.
                    case 6:
                        {
                            var transform = __local == null ? null : __local.transform;

                            if (transform != null)
                            {
                                transform.localPosition = Vector3.zero;
                                transform.SetParent(tournament.player, false);
                            }

                            transform = __opponent == null ? null : __opponent.transform;

                            if (transform != null)
                            {
                                transform.localPosition = Vector3.zero;
                                transform.SetParent(tournament.catcher, false);
                            }
                        }

                        __Hold(true);

                        level = GameLevel.instance;

                        if (level != null && level.info.root != null) level.info.root.SetActive(false);

                        if (tournament.next != null && tournament.next.animator != null)
                        {
                            tournament.next.animator.SetTrigger(tournament.next.trigger);
                        }

                        __step++;
                        __mask = ActionMask.Squat;
                        break;
                    // Opens the turn controller. __step stays at 7 until __TurnLeft or __TurnRight
                    // advances it.
                    case 7:
                        level = GameLevel.instance;

                        if (level != null && level.controller.rectTransformDragHandler != null)
                        {
                            if (level.controller.gameController.onLeft == null)
                            {
                                level.controller.gameController.onLeft = new UnityEvent();
                            }

                            level.controller.gameController.onLeft.AddListener(__TurnLeft);

                            if (level.controller.gameController.onRight == null)
                            {
                                level.controller.gameController.onRight = new UnityEvent();
                            }

                            level.controller.gameController.onRight.AddListener(__TurnRight);

                            var handler = level.controller.gameController.gameObject;

                            if (handler != null) handler.SetActive(true);
                        }

                        if (tournament.next != null && tournament.next.animator != null)
                        {
                            tournament.next.animator.SetTrigger(tournament.next.trigger);
                        }

                        break;
                    // Both actors stand and the prompt moves on, leaving Next() at step 8 to load
                    // the next scene.
                    case 8:
                        if (__local != null)
                        {
                            __local.Stand(true);
                        }

                        if(__opponent != null)
                        {
                            __opponent.Stand(false);
                        }

                        if (tournament.next != null && tournament.next.animator != null)
                        {
                            tournament.next.animator.SetTrigger(tournament.next.trigger);
                        }
                        break;
                }
                break;
        }
    }

    /// <summary>
    /// Shows the progress bar and starts requesting the next user data.
    /// </summary>
    private void __Load()
    {
        var main = GameClientMain.instance;

        if (main != null)
        {
            main.ShowProgressbar();
        }

        __Next();
    }

    /// <summary>
    /// The coroutine runs on the GameUserData object, so it follows that object's lifetime rather
    /// than this component's.
    /// </summary>
    private void __Next()
    {
        var userData = GameUserData.instance;

        if (userData != null)
        {
            userData.StartCoroutine(userData.Next(__OnNextComplete));
        }
    }

    /// <summary>
    /// Returns to the lobby scene with index 0 when GameClientMain exists.
    /// </summary>
    private void __OnPostScene()
    {
        var main = GameClientMain.instance;
        if (main == null) return;

        main.LoadLobbyScene(0, null);
    }

    /// <summary>
    /// A false result starts __Next again, so the request repeats until it reports success, which
    /// then loads the main scene.
    /// </summary>
    private void __OnNextComplete(bool result)
    {
        if (result)
        {
            var main = GameClientMain.instance;

            if (main != null)
            {
                main.LoadMainScene(null);
            }

            return;
        }

        __Next();
    }

    /// <summary>
    /// Builds both actors from their part lists, stands them in opposite poses and parents the main
    /// camera under the local actor so the view moves with it. It then hides the power panel.
    /// </summary>
    private void Awake()
    {
        var avatarSystem = GameAvatarSystem.Create(localPartNames);
        __local = avatarSystem == null ? null : avatarSystem.GetComponent<GameActor>();

        if (__local != null)
        {
            __local.Stand(true);

            var transform = __local.transform;

            if(transform != null)
            {
                var camera = Camera.main;

                var child = camera == null ? null : camera.transform;

                if(child != null)
                {
                    // With worldPositionStays false the camera keeps its local offset, now
                    // relative to the actor.
                    child.SetParent(transform, false);
                }
            }
        }

        avatarSystem = GameAvatarSystem.Create(opponentPartNames);
        __opponent = avatarSystem == null ? null : avatarSystem.GetComponent<GameActor>();

        if (__opponent != null)
        {
            __opponent.Stand(false);
        }

        var level = GameLevel.instance;

        if (level != null && level.info.power.root != null)
        {
            level.info.power.root.SetActive(false);
        }
    }

    /// <summary>
    /// Places the actors under the current phase's anchors and shows that phase's prompt; Next()
    /// calls it again after switching to Tournament.
    /// </summary>
    private void Start()
    {
        switch (type)
        {
            case GameType.Challenge:
                if(challenge.local != null)
                {
                    var transform = __local == null ? null : __local.transform;

                    if (transform != null)
                    {
                        transform.SetParent(challenge.local, false);
                    }
                }

                if(challenge.opponent != null)
                {
                    var transform = __opponent == null ? null : __opponent.transform;

                    if (transform != null)
                    {
                        transform.SetParent(challenge.opponent, false);
                    }
                }

                var next = challenge.next == null ? null : challenge.next.gameObject;

                if (next != null) next.SetActive(true);

                var level = GameLevel.instance;

                if (level.info.root != null) level.info.root.SetActive(false);

                // Challenge input starts by accepting an upward swipe.
                __mask = ActionMask.Jump;
                break;
            case GameType.Tournament:
                if(tournament.player != null)
                {
                    var transform = __local == null ? null : __local.transform;

                    if (transform != null)
                    {
                        transform.SetParent(tournament.player, false);
                    }
                }

                if (tournament.catcher != null)
                {
                    var transform = __opponent == null ? null : __opponent.transform;

                    if (transform != null)
                    {
                        transform.SetParent(tournament.catcher, false);
                    }
                }

                level = GameLevel.instance;

                if (level.info.root != null) level.info.root.SetActive(false);

                next = tournament.next == null ? null : tournament.next.gameObject;

                if (next != null) next.SetActive(true);
                break;
        }
    }
}

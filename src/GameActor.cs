/*
 * Drives one character's animator, movement, camera pivot and decaying power meter from calls such
 * as Hold, Reset, Shoot, Jump, Break and the Move methods. Shoot only records throw parameters and
 * clears __isBreak. The throw itself happens later in __Shoot, which does nothing if Break, Hold
 * or Reset has set __isBreak again in between. Several setters call Start so the child
 * GameClientBall is found even before Unity runs Start. Update eases the actor toward __position
 * and the camera pivot toward __cameraPosition every frame.
 */
using UnityEngine;
using UnityEngine.Events;

public class GameActor : MonoBehaviour {
	public float cameraTime = 0.1f;
	public float cameraSpeed = 100.0f;
	public float smoothTime;
	public float maxSpeed;
	public Vector3 moveOffset;
	public Vector3 cameraOffset = new Vector3(-0.5f, 0, 0);
	public string standTrigger;
	public string attendTrigger;
	public string resetTrigger;
	public string holdTrigger;
	public string shootTrigger;
	public string jumpTrigger;
	public string turnTrigger;
	public string goalTrigger;
	public string moveLeftTrigger;
	public string moveRightTrigger;
	public string turnLeftTrigger;
	public string turnRightTrigger;
	public string catchTrigger;
	public string throwTrigger;
	public string jumpBreakTrigger;
	public string squatBreakTrigger;
	public string finishTrigger;
	public string winTrigger;
	public string loseTrigger;
	/// <summary>
	/// isAction is true while the current state's normalizedTime is below this; 0.8 means the first
	/// 80% of one pass.
	/// </summary>
	public float actionThreshold = 0.8f;
	public string holdState = "Base Layer.Hold";
	public string resetState = "Base Layer.Reset";
	Animator __animator;
	Player __player;
	GameClientBall __ball;
	Rigidbody __rigidbody;
	Transform __cameraTransform;
	Vector3 __cameraPosition;
	Vector3 __cameraVelocity;
	/// <summary>
	/// Target local offset built up by MoveLeft and MoveRight; Update rotates it by the actor's
	/// local rotation before easing toward it.
	/// </summary>
	Vector3 __position;
	Vector3 __velocity;
	Vector3 __offset;
	/// <summary>
	/// Power decays in Update by __powerLoss per second; below zero the ball loses its power flag.
	/// </summary>
	float __powerValue;
	float __powerLoss;
	float __moveTime;
	int __positionIndex;
	bool __isSetCamera;
	/// <summary>
	/// Set by Hold, Reset and Break to block a pending __Shoot; only Shoot clears it.
	/// </summary>
	bool __isBreak;
	bool __isJump;
	/// <summary>
	/// True after Hold and false after Reset; it picks the idle state in isAction, throw or catch
	/// in Squat, and whether Reset fires the level reset animation.
	/// </summary>
	bool __isPlayer;
	bool __isLocal;

	public bool isAction {
		get {
			if (__animator == null) {
				return false;
			}
			var state = __animator.GetCurrentAnimatorStateInfo(0);
			// The idle state (Hold for the thrower, Reset otherwise) never counts as an action.
			// Example: another state at normalizedTime 0.5 gives true, and at 0.9 gives false.
			if (__isPlayer ? state.IsName(holdState) : state.IsName(resetState)) {
				return false;
			}
			return state.normalizedTime < actionThreshold;
		}
	}

	public bool isPlayer {
		get {
			return __isPlayer;
		}
	}

	public float speed {
		get {
			return __animator == null ? 0.0f : __animator.speed;
		}
		set {
			if (__animator != null) {
				__animator.speed = value;
			}
		}
	}

	public GameClientBall.GoalEvent onGoal {
		get {
			return __ball == null ? null : __ball.onGoal;
		}
		set {
			// Looks the ball up first, so a value assigned before Unity's Start is not dropped
			// because __ball is still null.
			Start();
			if (__ball != null) {
				__ball.onGoal = value;
			}
		}
	}

	public UnityEvent onEnd {
		get {
			return __ball == null ? null : __ball.onEnd;
		}
		set {
			Start();
			if (__ball != null) {
				__ball.onEnd = value;
			}
		}
	}

	public void Stand(bool isLocal) {
		if (__animator != null) {
			__animator.SetTrigger(standTrigger);
		}
		Start();
		if (__ball != null) {
			__ball.isPower = false;
			__ball.isCrit = false;
		}
		// __isLocal gates the power UI and the camera triggers in the other methods.
		__isLocal = isLocal;
	}

	public void Attend() {
		if (__animator != null) {
			__animator.SetTrigger(attendTrigger);
		}
	}

	public void Goal(bool isPower, bool isCollision, float powerValue, float powerLoss) {
		if (__ball != null) {
			__ball.isPower = isPower;
		}
		if (__isLocal) {
			var level = GameLevel.instance;
			if (level != null) {
				if (level.info.power.progressbar != null) {
					level.info.power.progressbar.value = powerValue;
				}
				if (isPower && level.info.power.onEnable != null) {
					level.info.power.onEnable.Invoke();
				}
			}
		}
		// Only a throw whose __Shoot found a camera position, and which did not collide, plays the
		// camera goal animation.
		if (!isCollision && __isSetCamera) {
			var camera = Camera.main;
			var animator = camera == null ? null : camera.GetComponent<Animator>();
			if (animator != null) {
				animator.SetTrigger(goalTrigger);
			}
		}
		__powerValue = powerValue;
		__powerLoss = powerLoss;
	}

	public void Win(bool isSetCamera) {
		if (isSetCamera) {
			var camera = Camera.main;
			if (camera != null) {
				var transform = camera.transform;
				if (transform != null) {
					// With worldPositionStays false, the camera's local position values become
					// world values once it has no parent.
					transform.SetParent(null, false);
				}
				var animator = camera.GetComponent<Animator>();
				if (animator != null) {
					animator.SetTrigger(finishTrigger);
				}
			}
			var level = GameLevel.instance;
			if (level != null && level.root != null) {
				level.root.SetActive(false);
			}
		}
		if (__animator != null) {
			// Clears pending hold and reset triggers so they cannot pull the animator out of the
			// win state.
			__animator.ResetTrigger(holdTrigger);
			__animator.ResetTrigger(resetTrigger);
			__animator.SetTrigger(winTrigger);
		}
	}

	public void Lose() {
		if (__animator != null) {
			__animator.ResetTrigger(holdTrigger);
			__animator.ResetTrigger(resetTrigger);
			__animator.SetTrigger(loseTrigger);
		}
	}

	public void Hold(bool isReset, bool isCrit) {
		if (__player != null) {
			var scene = GameScene.instance;
			if (__player.target == null) {
				__player.target = scene == null ? null : scene.target;
			}
			if (isReset && __player.target != null) {
				var transform = base.transform;
				if (transform != null) {
					// Flattening y turns the actor only about the vertical axis. Example: target
					// at (3,2,4) and actor at the origin give forward (3,0,4).
					var target = __player.target.position - transform.position;
					target.y = 0;
					transform.forward = target;
				}
			}
			if (__ball != null) {
				__ball.isCrit = isCrit;
			}
		}

		if (__isLocal) {
			var camera = __GetCamera();
			var animator = camera == null ? null : camera.GetComponent<Animator>();
			if (animator != null) {
				animator.SetTrigger(holdTrigger);
			}
		}

		if (__animator != null) {
			__animator.ResetTrigger(resetTrigger);
			__animator.SetTrigger(holdTrigger);
		}

		// Marks this actor as the thrower and blocks any pending __Shoot until the next Shoot
		// call.
		__offset = Vector3.zero;
		__isJump = false;
		__isPlayer = true;
		__isBreak = true;
	}

	public void Reset() {
		if (__player != null) {
			var scene = GameScene.instance;
			if (__player.target == null) {
				__player.target = scene == null ? null : scene.target;
			}
			if (__player.target != null) {
				var transform = base.transform;
				if (transform != null) {
					var target = __player.target.position - transform.position;
					target.y = 0;
					// Negating the flattened vector makes the actor face away from the target,
					// opposite to Hold.
					transform.forward = -target;
				}
			}
		}

		if (__isLocal) {
			var camera = __GetCamera();
			var animator = camera == null ? null : camera.GetComponent<Animator>();
			if (animator != null) {
				animator.SetTrigger(resetTrigger);
			}
		}

		if (__animator != null) {
			__animator.ResetTrigger(holdTrigger);
			__animator.SetTrigger(resetTrigger);
		}

		// The level reset animation fires only when the thrower resets, and the actor then becomes
		// the catcher.
		if (__isPlayer) {
			var level = GameLevel.instance;
			if (level != null && level.reset != null && level.reset.animator != null) {
				level.reset.animator.SetTrigger(level.reset.trigger);
			}
			__isPlayer = false;
		}
		__isBreak = true;
	}

	/// <summary>
	/// Stores the throw parameters for __Shoot, which the shoot animation's event calls later, and
	/// clears __isBreak so that throw can happen.
	/// </summary>
	public void Shoot(int positionIndex, float moveTime, Vector2 offset) {
		if (__animator != null) {
			__animator.SetTrigger(shootTrigger);
		}
		// Stays false until __Shoot finds a valid camera position, which Goal checks.
		__isSetCamera = false;
		__isBreak = false;
		__positionIndex = positionIndex;
		__moveTime = moveTime;
		// The Vector2 offset becomes a Vector3 with z set to 0.
		__offset = offset;
		__isJump = true;
	}

	public void Jump(bool isTurn) {
		if (__animator != null) {
			__animator.SetTrigger(isTurn ? turnTrigger : jumpTrigger);
		}
		__isJump = true;
	}

	public void Break() {
		var level = GameLevel.instance;
		if (level != null) {
			// A jumping or shooting actor plays the jump block, and any other plays the squat
			// block.
			var style = __isJump ? level.jumpBlock : level.squatBlock;
			if (style != null && style.animator != null) {
				style.animator.SetTrigger(style.trigger);
			}
		}
		if (__rigidbody != null) {
			// Removes the ball thrown by __Shoot.
			Destroy(__rigidbody.gameObject);
		}
		if (__animator != null) {
			__animator.SetTrigger(__isJump ? jumpBreakTrigger : squatBreakTrigger);
		}
		__isBreak = true;
	}

	public void Squat() {
		if (__animator != null) {
			__animator.SetTrigger(__isPlayer ? throwTrigger : catchTrigger);
		}
	}

	public void MoveMiddle() {
		// Zeroes both targets and snaps the transforms, so Update does not ease back from the old
		// place.
		__position = Vector3.zero;
		__cameraPosition = Vector3.zero;

		var transform = base.transform;
		if (transform != null) {
			transform.localPosition = Vector3.zero;
		}
		if (__cameraTransform != null) {
			__cameraTransform.localPosition = Vector3.zero;
		}
	}

	public void MoveLeft(bool isTurn) {
		// Each call shifts one step. Two MoveLeft calls with moveOffset (1,0,0) give a target of
		// (-2,0,0). With the default cameraOffset, the camera pivot moves +0.5 in x.
		__position -= moveOffset;
		__cameraPosition -= cameraOffset;
		if (__animator != null) {
			__animator.SetTrigger(isTurn ? turnLeftTrigger : moveLeftTrigger);
		}
	}

	public void MoveRight(bool isTurn) {
		__position += moveOffset;
		__cameraPosition += cameraOffset;
		if (__animator != null) {
			__animator.SetTrigger(isTurn ? turnRightTrigger : moveRightTrigger);
		}
	}

	public void TurnLeft() {
		if (__animator != null) {
			__animator.SetTrigger(turnLeftTrigger);
		}
	}

	public void TurnRight() {
		if (__animator != null) {
			__animator.SetTrigger(turnRightTrigger);
		}
	}

	void __Shoot() {
		if (__player == null || __isBreak) {
			return;
		}
		// __isBreak being false means no Break, Hold or Reset came after Shoot.
		__player.moveTime = __moveTime;
		__rigidbody = __player.Throw(__offset);

		var ball = __rigidbody == null ? null : __rigidbody.GetComponent<GameClientBall>();
		if (ball != null) {
			if (__ball != null) {
				// Copies the held ball's goal and end callbacks so listeners fire for the thrown
				// ball.
				ball.onGoal = __ball.onGoal;
				ball.onEnd = __ball.onEnd;
			}
			ball.isEnd = true;
		}

		var scene = GameScene.instance;
		// A negative or out-of-range index skips the camera trigger and leaves __isSetCamera
		// false.
		if (__positionIndex >= 0 && scene != null && scene.positions != null && scene.positions.Length > __positionIndex) {
			var camera = __GetCamera();
			var animator = camera == null ? null : camera.GetComponent<Animator>();
			if (animator != null) {
				animator.ResetTrigger(resetTrigger);
				animator.ResetTrigger(holdTrigger);
				animator.SetTrigger(scene.positions[__positionIndex].trigger);
			}
			__isSetCamera = true;
		}
	}

	Camera __GetCamera() {
		var camera = Camera.main;
		var transform = camera == null ? null : camera.transform;
		if (transform != null) {
			// Creates the pivot once as a child of the actor. Every call then reparents the main
			// camera under it, keeping the camera's local values relative to the pivot.
			if (__cameraTransform == null) {
				var gameObject = new GameObject();
				__cameraTransform = gameObject.transform;
				if (__cameraTransform != null) {
					__cameraTransform.SetParent(base.transform, false);
				}
			}
			transform.SetParent(__cameraTransform, false);
		}
		return camera;
	}

	void Awake() {
		__animator = GetComponent<Animator>();
		__player = GetComponent<Player>();
	}

	void Start() {
		if (__ball == null) {
			__ball = GetComponentInChildren<GameClientBall>();
			if (__ball != null && __player != null) {
				// Links the player's ball to the child ball's Rigidbody the first time the child
				// ball is found.
				__player.ball = __ball.GetComponent<Rigidbody>();
			}
		}
	}

	void Update() {
		// Linear decay. Example: a value of 1 with a loss of 0.5 drops below zero after 2 seconds.
		__powerValue -= Time.deltaTime * __powerLoss;
		if (__powerValue < 0.0f && __ball != null) {
			__ball.isPower = false;
		}

		var transform = base.transform;
		if (transform != null) {
			transform.localPosition = Vector3.SmoothDamp(transform.localPosition, transform.localRotation * __position, ref __velocity, smoothTime, maxSpeed);
		}
		if (__cameraTransform != null) {
			__cameraTransform.localPosition = Vector3.SmoothDamp(__cameraTransform.localPosition, __cameraPosition, ref __cameraVelocity, cameraTime, cameraSpeed);
		}

		if (__isLocal) {
			var level = GameLevel.instance;
			if (level != null) {
				if (level.info.power.progressbar != null) {
					level.info.power.progressbar.value = __powerValue;
				}
				// Fires on every frame while the value stays below zero, not once.
				if (__powerValue < 0.0f && level.info.power.onDisable != null) {
					level.info.power.onDisable.Invoke();
				}
			}
		}
	}
}

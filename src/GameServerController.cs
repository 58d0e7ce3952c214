/*
 * Runs one player's match logic on the game server. Client requests arrive as event codes, the
 * handlers registered in Awake decode them, the Cmd methods check and apply them, and the Rpc
 * methods answer by serializing results with NetworkWriter. Players in the same room share a
 * static Room entry holding the backboard item, the designated player and the claimed positions.
 * In tournament rooms only that designated player may shoot, while the others jump or squat to
 * break its attempts. CmdInit starts the flow, the first successful CmdReset starts the clock, and
 * a match ends by timeout, by passing the scene score, or when a player is destroyed.
 */
using UnityEngine;
using UnityEngine.Networking;
using NetworkSystem = UnityEngine.Networking.NetworkSystem;
using System.Collections.Generic;

public class GameServerController : MasterLobbyBehaviour
{
	/// <summary>
	/// Slot of a player within its position. The Cmd methods treat the pairs Center/Center,
	/// Left/Right and Right/Left between two players as matched for catching, breaking and turn
	/// effects.
	/// </summary>
	private enum PositionType
	{
		Center,
		Left,
		Right,
	}

	/// <summary>
	/// Bit flags. Reset (4) marks the states in which moving, turning and shooting are allowed, and
	/// bits 0 and 1 give the turn direction, so TurnLeft is 5, TurnRight 6 and Turn 7. Finish is 3
	/// and lacks the Reset bit, so those guards reject it; Goal is 0.
	/// </summary>
	[System.Flags]
	private enum Status
	{
		Goal = 0,
		Shoot = 1 << 0,
		Break = 1 << 1,

		Finish = Shoot | Break,

		Reset = 1 << 2,
		TurnLeft = Reset | (1 << 0),
		TurnRight = Reset | (1 << 1),
		Turn = TurnLeft | TurnRight,
	}

	/// <summary>
	/// Shared state of one room, stored by value in __rooms, so every change must be written back
	/// with __rooms[roomIndex] = room or it is lost.
	/// </summary>
	private struct Room
	{
		/// <summary>
		/// Index into data.backboardItems of the item currently placed, or -1 for none.
		/// </summary>
		public int backboardItemIndex;
		/// <summary>
		/// Player allowed to shoot in a tournament room; null means the player getter picks one the
		/// next time it is read.
		/// </summary>
		public GameServerController player;
		/// <summary>
		/// Position indices already claimed by players of the room, consulted by CmdReset so that
		/// positions held by others are skipped.
		/// </summary>
		public Pool<int> positionIndices;
	}

	/// <summary>
	/// Shared by every controller on the server and keyed by room index. It is created lazily in
	/// __Reset, so the player accessors and Cmd methods treat a null dictionary as no room.
	/// </summary>
	private static Dictionary<int, Room> __rooms;

	/// <summary>
	/// Tuning values set on the component and shifted by the equipped parts in __Init. The rates
	/// are compared against Random.value, and the times are compared with Time.time differences.
	/// </summary>
	public float holdRate;
	public float catchRate;
	public float jumpTime;
	public float shootStartTime;
	public float shootEndTime;
	public float critRate;
	public float critReward;
	public float powerReward;
	public float powerNormalLoss;
	public float powerFireLoss;
	public float powerNormalGrowth;
	public float powerNetGrowth;
	public float accuracy;
	public float moveTime;

	/// <summary>
	/// Power gauge, capped at 1. Reaching 1 switches on power mode, during which the gauge drains
	/// at powerFireLoss per second.
	/// </summary>
	private float __powerValue;
	/// <summary>
	/// Time.time of the last power update, advanced by each goal so that the next goal measures
	/// decay from this point.
	/// </summary>
	private float __powerTime;
	/// <summary>
	/// Time.time of the last shot; CmdReset waits __moveTime after it before accepting another
	/// reset.
	/// </summary>
	private float __shootTime;
	private float __moveTime;
	/// <summary>
	/// Time.time after which jumps, squats, moves, turns and shots are accepted. The first reset
	/// sets it to now plus server.startTime.
	/// </summary>
	private float __startTime;
	private bool __isStart;
	private bool __isCrit;
	private bool __isPower;
	private int __maxDepth;
	/// <summary>
	/// Current depth, raised in CmdReset when __isNextDepth is set and capped by data.maxDepth.
	/// </summary>
	private int __depth;
	/// <summary>
	/// Index into data.positions of the current position, -1 until CmdReset assigns one.
	/// </summary>
	private int __positionIndex;
	private int __score;
	/// <summary>
	/// Set by CmdGoal when the total score reaches the level for the position's depth; read by the
	/// next CmdReset.
	/// </summary>
	private bool __isNextDepth;
	private bool __isWin;
	private Status __status;
	private PositionType __positionType;
	/// <summary>
	/// Serialized level, name and part names from __Init, sent in RpcInit and sent again to each
	/// player who registers later in the room.
	/// </summary>
	private byte[] __data;
	/// <summary>
	/// Identifier received in CmdInit and passed to GameServerData for init and finish.
	/// </summary>
	private string __id;

	/// <summary>
	/// Designated shooter of this controller's room, returned only in tournament rooms and null
	/// elsewhere, which lets every player act alone. If none is set, the room's players are scanned
	/// from a random start to the end and then wrapped from 0; with 3 players and start 2 the order
	/// is 2, 0, 1. The first GameServerController found is stored back into __rooms.
	/// </summary>
	public GameServerController player
	{
		get
		{
			if (__rooms == null)
				return null;

			var server = master as GameServer;

			if (server == null)
				return null;

			MasterServer.Node node;

			if (!server.GetNode(index, out node))
				return null;

			GameType type;

			if (!server.GetRoomType(node.roomIndex, out type) || type != GameType.Tournament)
				return null;

			Room room;

			if (!__rooms.TryGetValue(node.roomIndex, out room))
				return null;
			
			if (room.player != null)
				return room.player;

			var count = server.GetPlayerCount(node.roomIndex);
			var start = Random.Range(0, count);

			for (var i = start; i < count; ++i)
			{
				room.player = server.GetPlayer(node.roomIndex, i) as GameServerController;

				if (room.player != null)
					break;
			}

			if (room.player == null)
			{
				for (var i = 0; i < start; ++i)
				{
					room.player = server.GetPlayer(node.roomIndex, i) as GameServerController;

					if (room.player != null)
						break;
				}
			}

			__rooms[node.roomIndex] = room;

			return room.player;
		}
		// Replaces the room's designated player, as CmdReset does when the turn passes. Does
		// nothing if the node or the room entry is missing.
		set
		{
			if (__rooms == null)
				return;

			var server = master as MasterServer;

			if (server == null)
				return;

			MasterServer.Node node;

			if (!server.GetNode(index, out node))
				return;

			Room room;

			if (!__rooms.TryGetValue(node.roomIndex, out room))
				return;

			room.player = value;

			__rooms[node.roomIndex] = room;
		}
	}

	/// <summary>
	/// Completion callback given to data.Init in CmdInit. Writes level, name, part count and part
	/// names, then sums the parts' stats from the database and applies them as percentages to the
	/// tuning fields.
	/// </summary>
	private void __Init(int level, string name, string[] partNames)
	{
		var writer = new NetworkWriter();

		writer.Write(level);
		writer.Write(name);

		if (partNames == null)
		{
			writer.Write(0);
		}
		else
		{
			writer.Write(partNames.Length);

			foreach (var partName in partNames)
			{
				writer.Write(partName);
			}

			var data = GameServerData.instance;

			if (data != null && data.database != null && data.database.parts != null)
			{
				GameDatabase.Part part;
				var total = new GameDatabase.Part();

				foreach (var partName in partNames)
				{
					if (data.database.parts.TryGetValue(partName, out part))
					{
						total.accuracy += part.accuracy;
						total.speed += part.speed;
						total.luck += part.luck;
						total.energy += part.energy;
						total.jumpTime += part.jumpTime;
						total.shootTime += part.shootTime;
						total.catchRate += part.catchRate;
						total.holdRate += part.holdRate;
					}
				}

				// Accuracy rises by 1.5% of itself per point, so 0.1 with 10 points becomes 0.1 +
				// 0.1 * 10 * 0.015 = 0.115. Each speed point shortens moveTime by 1%, so 20 points
				// multiply it by 0.8.
				accuracy += accuracy * total.accuracy * 0.015f;
				moveTime *= 1 - total.speed * 0.01f;
				critRate += total.luck * 0.01f;

				var energy = total.energy * 0.01f;

				powerNormalGrowth += energy;
				powerNetGrowth += energy;

				// The shoot window widens at both ends by a percentage of its length: start 0.3
				// and end 0.6 with 10 points shift by 0.03 to 0.27 and 0.63.
				var shootTime = (shootEndTime - shootStartTime) * total.shootTime * 0.01f;

				shootStartTime -= shootTime;
				shootEndTime += shootTime;

				jumpTime *= 1 - total.jumpTime * 0.01f;
				catchRate += total.catchRate * 0.01f;
				holdRate += total.holdRate * 0.01f;
			}
		}

		// Stored before subscribing to onRegistered, so __OnRegistered has the payload ready to
		// resend to players who join afterwards.
		__data = writer.ToArray();

		var server = master as MasterServer;

		if (server != null)
			server.onRegistered += __OnRegistered;

		RpcInit();
	}
	/// <summary>
	/// Records the result and asks GameServerData to settle rewards, with the scene's money doubled
	/// on a win (the shift turns 50 into 100). __OnFinish sends the result to the client once that
	/// completes. Without GameServerData or room scene data, no finish message is sent from here.
	/// </summary>
	private void __Finish(bool isWin)
	{
		__isWin = isWin;

		var data = GameServerData.instance;

		if (data == null)
			return;

		var server = master as GameServer;
		MasterServer.Node node;
		GameSceneData scene;

		if (server != null && server.GetNode(index, out node) && server.GetRoomSceneData(node.roomIndex, out scene))
			StartCoroutine(data.Finish(__id, isWin ? scene.money << 1 : scene.money, scene.experience, __OnFinish));
	}
	/// <summary>
	/// Scheduled by CmdReset for when the match time runs out. Marks this player finished, then
	/// compares scores with the other players. If any opponent has a higher score, it returns
	/// without calling __Finish; a tie ends as a loss; otherwise this player wins.
	/// </summary>
	private void __Timeout()
	{
		__status = Status.Finish;

		var server = master as GameServer;

		if (server == null)
			return;

		MasterServer.Node node;
		GameSceneData scene;

		if (server.GetNode(index, out node) && server.GetRoomSceneData(node.roomIndex, out scene))
		{
			var players = server.GetRoom(node.roomIndex);

			if (players != null)
			{
				GameServerController opponent;

				foreach (var pair in players)
				{
					opponent = pair.Value as GameServerController;

					if (opponent != null && opponent != this)
					{
						if (opponent.__score > __score)
							return;
						else if (opponent.__score == __score)
						{
							__Finish(false);
							return;
						}
					}
				}

				__Finish(true);
			}
		}
	}
	/// <summary>
	/// Runs through onDestroy. Unless the match has already finished, every other player in the
	/// room has its timeout cancelled and is marked finished. If play had started, that player wins
	/// with rewards through __Finish; otherwise it only receives a win message.
	/// </summary>
	private void __Destroy()
	{
		var server = master as MasterServer;

		if (server != null)
		{
			server.onRegistered -= __OnRegistered;

			MasterServer.Node node;

			if (__status != Status.Finish && server.GetNode(index, out node))
			{
				var players = server.GetRoom(node.roomIndex);

				if (players != null)
				{
					GameServerController player;

					foreach (var pair in players)
					{
						player = pair.Value as GameServerController;

						if (player != this && player != null)
						{
							player.CancelInvoke("__Timeout");
							player.__status = Status.Finish;
							if (__isStart)
								player.__Finish(true);
							else
								player.RpcFinish(true);
						}
					}
				}
			}
		}
	}
	/// <summary>
	/// Runs on create and unload. Clears the shared room entry for this player's room (key -1 when
	/// the node is unknown) and all per-player match state, so any player resetting also clears the
	/// whole room's backboard item, designated player and claimed positions.
	/// </summary>
	private void __Reset()
	{
		var roomIndex = -1;
		var server = master as MasterServer;

		if (server != null)
		{
			MasterServer.Node node;

			if (server.GetNode(index, out node))
				roomIndex = node.roomIndex;
		}

		if (__rooms == null)
			__rooms = new Dictionary<int, Room>();

		Room room;

		if (!__rooms.TryGetValue(roomIndex, out room))
			room = new Room();
		room.backboardItemIndex = -1;
		room.player = null;
		room.positionIndices = null;
		__rooms[roomIndex] = room;

		__status = Status.Goal;
		__positionType = PositionType.Center;
		__positionIndex = -1;
		__score = 0;
		__depth = 0;
		__isNextDepth = false;
		__isStart = false;
		__powerValue = 0;
	}
	/// <summary>
	/// The client sees a win only when the reward call succeeded and the match was won.
	/// </summary>
	private void __OnFinish(bool result)
	{
		RpcFinish(result && __isWin);
	}
	/// <summary>
	/// When another behaviour registers in the same room, sends this player's init payload to that
	/// one player, so late joiners receive it too.
	/// </summary>
	private void __OnRegistered(MasterBehaviour behaviour)
	{
		if (behaviour == null || behaviour == this)
			return;

		var server = master as MasterServer;

		if (server == null)
			return;

		MasterServer.Node node;

		if (!server.GetNode(behaviour.index, out node))
			return;

		var index = this.index;
		MasterServer.Node own;

		if (!server.GetNode(index, out own) || own.roomIndex != node.roomIndex)
			return;

		server.Rpc(node.playerIndex, index, (short)EventCode.Init, __data, __data == null ? 0 : __data.Length);
	}
	/// <summary>
	/// Decodes the init request: an id, a part count, then that many names. A count of zero or less
	/// leaves partNames null.
	/// </summary>
	private void __Init(MasterBehaviour behaviour, NetworkReader reader)
	{
		if (reader == null)
			return;

		var id = reader.ReadString();
		string[] partNames = null;
		var length = reader.ReadInt32();

		if (length > 0)
		{
			partNames = new string[length];

			for (var i = 0; i < length; ++i)
				partNames[i] = reader.ReadString();
		}

		CmdInit(id, partNames);
	}
	private void __Goal(MasterBehaviour behaviour, NetworkReader reader)
	{
		if (reader == null)
			return;

		// Arguments are evaluated left to right, so the first boolean read becomes isCollision and
		// the second isRebound.
		CmdGoal(reader.ReadBoolean(), reader.ReadBoolean());
	}
	private void __Reset(MasterBehaviour behaviour, NetworkReader reader)
	{
		CmdReset();
	}
	private void __Shoot(MasterBehaviour behaviour, NetworkReader reader)
	{
		if (reader == null)
			return;

		CmdShoot(reader.ReadVector2());
	}
	private void __Jump(MasterBehaviour behaviour, NetworkReader reader)
	{
		CmdJump();
	}
	private void __Squat(MasterBehaviour behaviour, NetworkReader reader)
	{
		CmdSquat();
	}
	private void __MoveLeft(MasterBehaviour behaviour, NetworkReader reader)
	{
		CmdMoveLeft();
	}
	private void __MoveRight(MasterBehaviour behaviour, NetworkReader reader)
	{
		CmdMoveRight();
	}
	private void __TurnLeft(MasterBehaviour behaviour, NetworkReader reader)
	{
		CmdTurnLeft();
	}
	private void __TurnRight(MasterBehaviour behaviour, NetworkReader reader)
	{
		CmdTurnRight();
	}

	/// <summary>
	/// Starts the server-side init for this id with the room's money. GameServerData calls back
	/// into __Init with level, name and parts, and __Init then broadcasts the result.
	/// </summary>
	private void CmdInit(string id, string[] partNames)
	{
		__id = id;

		var server = master as GameServer;

		if (server != null)
		{
			var data = GameServerData.instance;
			MasterServer.Node node;
			GameSceneData scene;

			if (data != null && server.GetNode(index, out node) && server.GetRoomSceneData(node.roomIndex, out scene))
				StartCoroutine(data.Init(id, scene.money, partNames, __Init));
		}
	}
	/// <summary>
	/// Scores a shot. It is allowed only in Shoot status with a valid position and, in tournament
	/// rooms, only for the designated player. The base gain is the position's score, plus 1 when
	/// isCollision is false.
	/// </summary>
	private void CmdGoal(bool isCollision, bool isRebound)
	{
		if (__status != Status.Shoot || __positionIndex < 0)
			return;

		var data = GameServerData.instance;

		if (data == null || data.positions == null || data.positions.Length <= __positionIndex)
			return;

		var opponent = player;

		if (opponent != null && opponent != this)
			return;

		__status = Status.Goal;
		var position = data.positions[__positionIndex];
		var score = __score + position.score + (!isCollision ? 1 : 0);
		var roomIndex = -1;
		var server = master as GameServer;
		MasterServer.Node node;

		if (server != null && server.GetNode(index, out node))
			roomIndex = node.roomIndex;

		var backboardItemIndex = -1;
		Room room;

		// A rebound off a placed item adds that item's score and draws a new item. A goal without
		// a rebound keeps and reports the current item. With no item placed, a new one is drawn.
		if (__rooms != null && __rooms.TryGetValue(roomIndex, out room))
		{
			var count = data.backboardItems == null ? 0 : data.backboardItems.Length;

			if (count > 0)
			{
				var isSeed = false;

				if (room.backboardItemIndex >= 0 && room.backboardItemIndex < data.backboardItems.Length)
				{
					if (isRebound)
					{
						backboardItemIndex = -1;

						var backboardItem = data.backboardItems[room.backboardItemIndex];

						score += backboardItem.score;
						isSeed = true;
					}
					else
					{
						backboardItemIndex = room.backboardItemIndex;
					}
				}
				else
				{
					isSeed = true;
				}

				if (isSeed)
				{
					// Weighted draw that subtracts each probability from a uniform value. With
					// probabilities 0.2 and 0.3, a value of 0.35 skips item 0 (0.15 left) and
					// picks item 1; a value of 0.9 leaves -1, meaning no item.
					var probability = Random.value;
					float item;

					for (var i = 0; i < count; ++i)
					{
						item = data.backboardItems[i].probability;

						if (probability < item)
						{
							backboardItemIndex = i;
							break;
						}
						else
							probability -= item;
					}

					room.backboardItemIndex = backboardItemIndex;

					__rooms[roomIndex] = room;
				}
			}
		}

		// The power update uses the time since the last goal. In power mode the gauge lasts
		// __powerValue / powerFireLoss seconds (1 / 0.2 = 5); once that has passed, power mode
		// ends and the gauge restarts at this goal's growth, otherwise it drains. Outside power
		// mode it decays at powerNormalLoss, never below 0, and then grows.
		var interval = Time.time - __powerTime;

		if (__isPower)
		{
			var power = __powerValue / powerFireLoss;

			if (power < interval)
			{
				__powerValue = isCollision ? powerNormalGrowth : powerNetGrowth;
				__isPower = false;
			}
			else
				__powerValue -= interval * powerFireLoss;
		}
		else
		{
			__powerValue = Mathf.Max(__powerValue - powerNormalLoss * interval, 0);
			__powerValue += isCollision ? powerNormalGrowth : powerNetGrowth;
		}

		// Same as setting __powerTime to Time.time.
		__powerTime += interval;

		// The multipliers apply only to this goal's gain, and power mode is taken from the state
		// before this goal, since __isPower is switched on further below. A previous total of 10,
		// a gain of 3, crit 2 and power 1.5 give 10 + round(9) = 19.
		var rate = __isCrit ? critReward : 1;

		if (__isPower)
			rate *= powerReward;

		score = __score + Mathf.RoundToInt((score - __score) * rate);

		// Whether the next reset advances depth depends on the total score reaching the level for
		// the position's depth. Positions without a level keep the previous flag.
		if (data.scoreLevels != null && position.depth >= 0 && position.depth < data.scoreLevels.Length)
			__isNextDepth = score >= data.scoreLevels[position.depth];

		__score = score;

		// A full gauge is capped at 1 and turns on power mode for later goals, which is reported
		// together with the fire loss rate.
		if (__powerValue >= 1f)
		{
			__powerValue = 1;
			__isPower = true;
		}

		var powerLoss = __isPower ? powerFireLoss : powerNormalLoss;

		RpcGoal(score, backboardItemIndex, __powerValue, powerLoss, __isPower);

		GameSceneData scene;

		// Passing a positive scene score target wins at once: timeouts are cancelled and every
		// player in the room, this one included, is marked finished.
		if (server != null && server.GetRoomSceneData(roomIndex, out scene) && scene.score > 0 && score > scene.score)
		{
			CancelInvoke("__Timeout");

			__status = Status.Finish;

			__Finish(true);

			var players = server.GetRoom(roomIndex);

			if (players != null)
			{
				foreach (var pair in players)
				{
					opponent = pair.Value as GameServerController;

					if (opponent != null)
					{
						opponent.CancelInvoke("__Timeout");
						opponent.__status = Status.Finish;
					}
				}
			}
		}
	}
	/// <summary>
	/// Prepares the next shot. Accepted after a shot, goal or break, but only once the shot's
	/// __moveTime has elapsed, and in tournament rooms only from the designated player.
	/// </summary>
	private void CmdReset()
	{
		if (__status != Status.Shoot && __status != Status.Goal && __status != Status.Break || Time.time - __shootTime < __moveTime)
			return;

		var opponent = player;

		if (opponent != null && opponent != this)
			return;

		var data = GameServerData.instance;

		if (data == null)
			return;

		var positionsCount = data.positions == null ? 0 : data.positions.Length;

		if (positionsCount < 1)
			return;

		MasterServer.Node node;
		var server = master as GameServer;

		if (server == null || !server.GetNode(index, out node))
			node = new MasterServer.Node(-1, 0, 0);

		// In tournament rooms, the next player by player index, wrapping to 0 after the last; with
		// 3 players, player 2 passes to player 0.
		var nextProxy = opponent == null || server == null ? null : server.GetPlayer(node.roomIndex, (node.playerIndex + 1) % server.GetPlayerCount(node.roomIndex)) as GameServerController;

		// After a goal this player keeps shooting from a new position, with the depth raised first
		// if the score earned it. GetPositionIndices receives __depth by ref.
		if (__status == Status.Goal)
		{
			if (__isNextDepth && __depth < data.maxDepth)
				++__depth;

			var positionIndices = data.GetPositionIndices(ref __depth);
			var count = positionIndices == null ? 0 : positionIndices.Count;

			if (count > 0 && __rooms != null)
			{
				Room room;

				if (__rooms.TryGetValue(node.roomIndex, out room))
				{
					// This player's previous claim is removed from the room pool before choosing,
					// so its old position can be drawn again. Candidates claimed by others or
					// outside data.positions are skipped.
					__positionIndex = -1;

					if (room.positionIndices == null)
					{
						room.positionIndices = new Pool<int>();
					}
					else
					{
						room.positionIndices.RemoveAt(node.playerIndex);
					}

					// The scan starts at a random candidate and wraps: with 5 candidates and pos 3
					// the order is 3, 4, 0, 1, 2. If no candidate qualifies, __positionIndex keeps
					// the last candidate tried.
					var pos = Random.Range(0, count);
					var i = pos;

					for (; i < count; ++i)
					{
						__positionIndex = positionIndices[i];

						if (room.positionIndices.IndexOf(__positionIndex) != -1)
							continue;

						if (__positionIndex >= 0 && __positionIndex < positionsCount)
							break;
					}

					if (i == count)
					{
						for (i = 0; i < pos; ++i)
						{
							__positionIndex = positionIndices[i];

							if (room.positionIndices.IndexOf(__positionIndex) != -1)
								continue;

							if (__positionIndex >= 0 && __positionIndex < positionsCount)
								break;
						}
					}

					if (__positionIndex >= 0 && __positionIndex < positionsCount)
					{
						room.positionIndices.Insert(node.playerIndex, __positionIndex);
					}

					__rooms[node.roomIndex] = room;
				}
			}
		}
		else if (nextProxy != null)
		{
			player = nextProxy;

			nextProxy.__status = Status.Goal;
			nextProxy.CmdReset();

			return;
		}

		// A solo player after a miss reaches here with the same position, so it shoots again from
		// there.
		if (__positionIndex < 0 || __positionIndex >= positionsCount)
			return;

		__positionType = PositionType.Center;
		__status = Status.Reset;
		var positionData = data.positions[__positionIndex];
		// Where 1 lies within the position's vertical range: yMin 0.5 and height 1 give 0.5. Crit
		// is rolled once per hold and applied in CmdGoal.
		var holdRatio = (1 - positionData.range.y) / positionData.range.height;

		__isCrit = critRate > Random.value;

		RpcHold(__positionIndex, holdRatio, __isCrit);

		// The next player is told the same position index.
		if (nextProxy != null)
		{
			nextProxy.__positionType = PositionType.Center;
			nextProxy.__status = Status.Reset;
			nextProxy.RpcReset(__positionIndex);
		}

		// The first reset in the room starts the match for both players. Play opens after
		// server.startTime seconds, and if the scene has a time limit, each player gets a
		// __Timeout at the countdown plus that limit.
		if (!__isStart)
		{
			__isStart = true;

			if (nextProxy != null)
				nextProxy.__isStart = true;

			GameSceneData scene;

			if (server != null && server.GetRoomSceneData(node.roomIndex, out scene))
			{
				__startTime = Time.time + server.startTime;

				RpcStart(server.startTime, scene.time);

				if (nextProxy != null)
				{
					nextProxy.__startTime = __startTime;
					nextProxy.RpcStart(server.startTime, scene.time);
				}

				if (scene.time > 0)
					Invoke("__Timeout", server.startTime + scene.time);
				if (scene.time > 0 && nextProxy != null)
					nextProxy.Invoke("__Timeout", server.startTime + scene.time);
			}
		}
	}
	/// <summary>
	/// Accepts a shot in Reset or a turn state after the start time, from the designated player. x
	/// is scaled by the position's offset and clamped to its range. y from 0 to 1 is mapped onto
	/// yMin..yMax, with a dead zone of plus or minus accuracy around 1 that snaps to exactly 1.
	/// </summary>
	private void CmdShoot(Vector2 offset)
	{
		if ((__status & Status.Reset) != Status.Reset || Time.time < __startTime || __positionIndex < 0)
			return;

		var data = GameServerData.instance;

		if (data == null || data.positions == null || data.positions.Length <= __positionIndex)
			return;

		var opponent = player;

		if (opponent != null && opponent != this)
			return;

		__status = Status.Shoot;
		var position = data.positions[__positionIndex];

		offset.x *= position.offset;
		offset.x = Mathf.Clamp(offset.x, position.range.xMin, position.range.xMax);

		var a = position.range.yMin;
		var b = position.range.yMax;
		var c = 1 - a;
		var d = b - 1;
		var h = position.range.height;
		var e = offset.y * h;
		// Example with yMin 0.5, yMax 1.5, height 1 and accuracy 0.1, so c and d are 0.5. A y of
		// 0.2 gives 0.5 + 0.2 * 0.5 / 0.4 = 0.75; a y of 0.5 falls within 0.4..0.6 and becomes 1;
		// a y of 0.8 gives 1 + 0.2 * 0.5 / 0.4 = 1.25; a y of 1 reaches yMax.
		var f = c - accuracy;

		if (e < f)
			offset.y = a + e * c / f;
		else
		{
			f = c + accuracy;

			if (e > f)
				offset.y = 1 + (e - f) * d / (d - accuracy);
			else
				offset.y = 1;
		}

		// CmdReset waits this long after the shot: the position's time plus this player's move
		// time.
		__moveTime = position.time + moveTime;
		__shootTime = Time.time;

		RpcShoot(__moveTime, offset);
	}
	/// <summary>
	/// Only the non-designated player of a tournament room can jump. When the two players are
	/// matched, a jump breaks the opponent's shot if the time since that shot lies in the
	/// opponent's shoot window moved earlier by this player's jumpTime; start 0.3, end 0.6 and jump
	/// 0.2 give 0.1 to 0.4 seconds.
	/// </summary>
	private void CmdJump()
	{
		if (Time.time < __startTime)
			return;

		var opponent = player;

		if (opponent == null || opponent == this)
			return;

		var isTurn = false;

		if (opponent != null)
		{
			bool isCatch = false;

			switch (opponent.__positionType)
			{
				case PositionType.Center:
					if (__positionType == PositionType.Center)
						isCatch = true;
					break;
				case PositionType.Left:
					if (__positionType == PositionType.Right)
						isCatch = true;
					break;
				case PositionType.Right:
					if (__positionType == PositionType.Left)
						isCatch = true;
					break;
			}

			if (isCatch)
			{
				switch (opponent.__status)
				{
					case Status.Shoot:
						var duration = Time.time - opponent.__shootTime;

						if (duration > opponent.shootStartTime - jumpTime && duration < opponent.shootEndTime - jumpTime)
						{
							opponent.__status = Status.Break;
							opponent.RpcBreak(true);
						}

						break;
					// A jump against a full Turn, which the designated player enters by squatting,
					// is reported as a turn. Any turn state of the opponent falls back to plain
					// Reset.
					case Status.Turn:
						isTurn = true;

						opponent.__status = Status.Reset;
						break;
					case Status.TurnLeft:
						opponent.__status = Status.Reset;
						break;
					case Status.TurnRight:
						opponent.__status = Status.Reset;
						break;
				}
			}
		}

		RpcJump(isTurn);
	}
	/// <summary>
	/// A designated player who squats enters Turn, whatever its previous status. Another player
	/// matched with a designated opponent in Reset or a turn state steals with probability
	/// catchRate minus the opponent's holdRate, for example 0.6 - 0.4 = 0.2.
	/// </summary>
	private void CmdSquat()
	{
		if (Time.time < __startTime)
			return;

		var opponent = player;

		if (opponent != null)
		{
			if (opponent == this)
			{
				__status = Status.Turn;
			}
			else if ((opponent.__status & Status.Reset) == Status.Reset)
			{
				var isCatch = false;

				switch (opponent.__positionType)
				{
					case PositionType.Center:
						if (__positionType == PositionType.Center)
							isCatch = true;
						break;
					case PositionType.Left:
						if (__positionType == PositionType.Right)
							isCatch = true;
						break;
					case PositionType.Right:
						if (__positionType == PositionType.Left)
							isCatch = true;
						break;
				}

				if (isCatch && Random.value < catchRate - opponent.holdRate)
				{
					opponent.__status = Status.Break;
					opponent.RpcBreak(false);
				}
			}
		}

		RpcSquat();
	}
	/// <summary>
	/// Needs this player in Reset or a turn state, and steps one slot left (Right to Center to
	/// Left); at Left nothing is sent. Any opponent turn state is cleared to Reset. The move counts
	/// as a turn only when the opponent was in TurnRight and matched this player's slot before the
	/// move.
	/// </summary>
	private void CmdMoveLeft()
	{
		if ((__status & Status.Reset) != Status.Reset || Time.time < __startTime)
			return;

		var opponent = player;
		var isTurn = false;

		if (opponent != null && opponent != this)
		{
			isTurn = opponent.__status == Status.TurnRight;

			if ((opponent.__status & Status.Reset) == Status.Reset)
				opponent.__status = Status.Reset;
		}

		switch (__positionType)
		{
			case PositionType.Center:
				__positionType = PositionType.Left;
				// isTurn is already false whenever opponent is null, so the short-circuit keeps
				// opponent from being read.
				isTurn = isTurn && opponent.__positionType == PositionType.Center;
				break;
			case PositionType.Left:
				return;
			case PositionType.Right:
				__positionType = PositionType.Center;
				isTurn = isTurn && opponent.__positionType == PositionType.Left;
				break;
		}

		RpcMoveLeft(isTurn);
	}
	/// <summary>
	/// Mirror of CmdMoveLeft: steps right, reacts to the opponent's TurnLeft, and sends nothing at
	/// Right.
	/// </summary>
	private void CmdMoveRight()
	{
		if ((__status & Status.Reset) != Status.Reset || Time.time < __startTime)
			return;

		var opponent = player;
		var isTurn = false;

		if (opponent != null && opponent != this)
		{
			isTurn = opponent.__status == Status.TurnLeft;

			if ((opponent.__status & Status.Reset) == Status.Reset)
				opponent.__status = Status.Reset;
		}

		switch (__positionType)
		{
			case PositionType.Center:
				__positionType = PositionType.Right;
				isTurn = isTurn && opponent.__positionType == PositionType.Center;
				break;
			case PositionType.Left:
				__positionType = PositionType.Center;
				isTurn = isTurn && opponent.__positionType == PositionType.Right;
				break;
			case PositionType.Right:
				return;
		}

		RpcMoveRight(isTurn);
	}
	/// <summary>
	/// Only the designated player turns. From Center the requested direction is used; at the sides
	/// the direction is fixed, with Left giving TurnRight and Right giving TurnLeft, as in
	/// CmdTurnRight.
	/// </summary>
	private void CmdTurnLeft()
	{
		if ((__status & Status.Reset) != Status.Reset || Time.time < __startTime)
			return;

		var opponent = player;

		if (opponent != null && opponent != this)
			return;

		switch (__positionType)
		{
			case PositionType.Center:
				__status = Status.TurnLeft;
				RpcTurnLeft();
				break;
			case PositionType.Left:
				__status = Status.TurnRight;
				RpcTurnRight();
				break;
			case PositionType.Right:
				__status = Status.TurnLeft;
				RpcTurnLeft();
				break;
		}
	}
	private void CmdTurnRight()
	{
		if ((__status & Status.Reset) != Status.Reset || Time.time < __startTime)
			return;

		var opponent = player;

		if (opponent != null && opponent != this)
			return;

		switch (__positionType)
		{
			case PositionType.Center:
				__status = Status.TurnRight;
				RpcTurnRight();
				break;
			case PositionType.Left:
				__status = Status.TurnRight;
				RpcTurnRight();
				break;
			case PositionType.Right:
				__status = Status.TurnLeft;
				RpcTurnLeft();
				break;
		}
	}

	/// <summary>
	/// Broadcasts the stored init payload; a null __data goes out with length 0.
	/// </summary>
	private void RpcInit()
	{
		Rpc((short)EventCode.Init, __data, __data == null ? 0 : __data.Length);
	}
	private void RpcStart(int startTime, int time)
	{
		// Each Rpc method writes its arguments with NetworkWriter in the listed order, which the
		// receiver must read in the same order, and sends the bytes with their length.
		var writer = new NetworkWriter();

		writer.Write(startTime);
		writer.Write(time);
		var data = writer.ToArray();
		var count = data == null ? 0 : data.Length;

		Rpc((short)EventCode.Start, data, count);
	}
	/// <summary>
	/// score is the new total, a backboardItemIndex of -1 means no item, and powerLoss is the drain
	/// rate currently in force.
	/// </summary>
	private void RpcGoal(int score, int backboardItemIndex, float powerValue, float powerLoss, bool isPower)
	{
		var writer = new NetworkWriter();

		writer.Write(score);
		writer.Write(backboardItemIndex);
		writer.Write(powerValue);
		writer.Write(powerLoss);
		writer.Write(isPower);
		var data = writer.ToArray();
		var count = data == null ? 0 : data.Length;

		Rpc((short)EventCode.Goal, data, count);
	}
	private void RpcBreak(bool isJump)
	{
		var writer = new NetworkWriter();

		writer.Write(isJump);
		var data = writer.ToArray();
		var count = data == null ? 0 : data.Length;

		Rpc((short)EventCode.Break, data, count);
	}
	private void RpcReset(int positionIndex)
	{
		var writer = new NetworkWriter();

		writer.Write(positionIndex);
		var data = writer.ToArray();
		var count = data == null ? 0 : data.Length;

		Rpc((short)EventCode.Reset, data, count);
	}
	private void RpcHold(int positionIndex, float ratio, bool isCrit)
	{
		var writer = new NetworkWriter();

		writer.Write(positionIndex);
		writer.Write(ratio);
		writer.Write(isCrit);
		var data = writer.ToArray();
		var count = data == null ? 0 : data.Length;

		Rpc((short)EventCode.Hold, data, count);
	}
	private void RpcShoot(float moveTime, Vector2 offset)
	{
		var writer = new NetworkWriter();

		writer.Write(moveTime);
		writer.Write(offset);
		var data = writer.ToArray();
		var count = data == null ? 0 : data.Length;

		Rpc((short)EventCode.Shoot, data, count);
	}
	private void RpcJump(bool isTurn)
	{
		var writer = new NetworkWriter();

		writer.Write(isTurn);
		var data = writer.ToArray();
		var count = data == null ? 0 : data.Length;

		Rpc((short)EventCode.Jump, data, count);
	}
	private void RpcSquat()
	{
		// Carries no data, so an empty message is sent instead of a byte payload.
		Rpc((short)EventCode.Squat, new NetworkSystem.EmptyMessage());
	}
	private void RpcMoveLeft(bool isTurn)
	{
		var writer = new NetworkWriter();

		writer.Write(isTurn);
		var data = writer.ToArray();
		var count = data == null ? 0 : data.Length;

		Rpc((short)EventCode.MoveLeft, data, count);
	}
	private void RpcMoveRight(bool isTurn)
	{
		var writer = new NetworkWriter();

		writer.Write(isTurn);
		var data = writer.ToArray();
		var count = data == null ? 0 : data.Length;

		Rpc((short)EventCode.MoveRight, data, count);
	}
	private void RpcTurnLeft()
	{
		Rpc((short)EventCode.TurnLeft, new NetworkSystem.EmptyMessage());
	}
	private void RpcTurnRight()
	{
		Rpc((short)EventCode.TurnRight, new NetworkSystem.EmptyMessage());
	}
	private void RpcFinish(bool isWin)
	{
		var writer = new NetworkWriter();

		writer.Write(isWin);
		var data = writer.ToArray();
		var count = data == null ? 0 : data.Length;

		Rpc((short)EventCode.Finish, data, count);
	}

	/// <summary>
	/// Wires every client event code to its decoder, resets state on create and unload, cleans up
	/// the room on destroy, and keeps the object across scene loads.
	/// </summary>
	private void Awake()
	{
		RegisterHandler((short)EventCode.Init, __Init);
		RegisterHandler((short)EventCode.Goal, __Goal);
		RegisterHandler((short)EventCode.Reset, __Reset);
		RegisterHandler((short)EventCode.Shoot, __Shoot);
		RegisterHandler((short)EventCode.Jump, __Jump);
		RegisterHandler((short)EventCode.Squat, __Squat);
		RegisterHandler((short)EventCode.MoveLeft, __MoveLeft);
		RegisterHandler((short)EventCode.MoveRight, __MoveRight);
		RegisterHandler((short)EventCode.TurnLeft, __TurnLeft);
		RegisterHandler((short)EventCode.TurnRight, __TurnRight);

		onCreate += __Reset;
		onDestroy += __Destroy;
		onUnload += __Reset;

		DontDestroyOnLoad(gameObject);
	}
}

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Example;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using Xunit;

// S1, S2, C5-C11: the match server (ServerBoot, in process) against clients. A client with its scenes is the
// example's client (in process, or as child processes for the end-to-end run); the engine being one world per
// process, its opponent here is the game's MasterLobbyClient without scenes, with a behaviour (Probe) that sends
// the client's commands by their EventCode and keeps what the server sends. The match rules are tested between
// two such opponents.
public class MatchTests : GameTest
{
    const string Drag = "Level/HUD/Controller/Drag";
    const string Cards = "Main/Canvas/Venues/Viewport/Content";

    GameServer __server;
    GameServerController __tuning;
    Probe __probe;
    readonly Dictionary<string, GameSceneInfo[]> __stages = new Dictionary<string, GameSceneInfo[]>();

    public MatchTests()
    {
        foreach (string name in new[] { "__database", "__asset", "__partMap" })
        {
            typeof(GameAvatarSystem).GetField(name, BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
        }
        // A new start of the player: the gift offer's rotation starts again.
        SceneGiftsNUM.Gifts_NUM = 0;
        Probe.heard.Clear();
        StartBackend();
        Settings.port = FreePort();
        __server = ServerBoot.Build();
        __tuning = (GameServerController)__server.serverPrefab;
        __tuning.critRate = 0f;
        // GameServerMain.Start listens on the first frame.
        EngineLoop.Step();
        GameObject prefabs = new GameObject("ProbePrefabs");
        prefabs.SetActive(false);
        UnityEngine.Object.DontDestroyOnLoad(prefabs);
        __probe = Make.Node<Probe>("Probe", prefabs.transform, false);
    }

    /// <summary>What a probe's client heard: the behaviour (player) index, the event and its data.</summary>
    public struct Heard
    {
        public string who;
        public int index;
        public EventCode code;
        public byte[] data;

        public NetworkReader reader
        {
            get { return new NetworkReader(data); }
        }
    }

    /// <summary>The opponent's player behaviour: sends the client's commands, keeps the server's events.</summary>
    public class Probe : MasterLobbyBehaviour
    {
        public static readonly List<Heard> heard = new List<Heard>();

        void Awake()
        {
            for (short code = (short)EventCode.Init; code <= (short)EventCode.Finish; code++)
            {
                EventCode c = (EventCode)code;
                RegisterHandler(code, (behaviour, reader) =>
                {
                    byte[] data = reader.ReadBytes(reader.Length);
                    heard.Add(new Heard { who = master.name, index = index, code = c, data = data });
                    // As the client's controller does: a win for anyone, or its own end, readies the player.
                    if (c == EventCode.Finish && (data[0] != 0 || isLocalPlayer))
                    {
                        ((MasterLobbyBehaviour)((MasterClient)master).localPlayer).SendReadyMessage();
                    }
                });
            }
        }

        public void Send(EventCode code, Action<NetworkWriter> write = null)
        {
            NetworkWriter writer = new NetworkWriter();
            write?.Invoke(writer);
            byte[] data = writer.ToArray();
            Rpc((short)code, data, data.Length);
        }
    }

    /// <summary>A client without scenes for the user: reports its mode, joins the stage's room and sends its id and parts.</summary>
    MasterLobbyClient __Join(string uid, GameType type, int stage, params string[] parts)
    {
        GameObject go = new GameObject(uid);
        go.SetActive(false);
        // Kept like the client's own master: the other client's scene changes are not this one's.
        UnityEngine.Object.DontDestroyOnLoad(go);
        MasterLobbyClient client = go.AddComponent<MasterLobbyClient>();
        client.address = Settings.address;
        client.port = Settings.port;
        client.clientPrefab = __probe;
        client.gamePrefab = __probe;
        go.SetActive(true);
        client.RegisterHandler((short)GameLobby.Message.Info, message => __stages[uid] = message.ReadMessage<GameSceneMessage>().infos);
        client.onConnect += message =>
        {
            client.Send((short)GameLobby.Message.Info, new GameTypeMessage(type));
            client.Register(new GameIndexMessage(stage));
        };
        client.Create();
        Until(() => client.localPlayer != null);
        __Local(client).Send(EventCode.Init, w =>
        {
            w.Write(uid);
            w.Write(parts.Length);
            foreach (string part in parts)
            {
                w.Write(part);
            }
        });
        Until(() => Probe.heard.Any(h => h.who == uid && h.code == EventCode.Init && h.index == client.localPlayer.index));
        return client;
    }

    static Probe __Local(MasterClient client)
    {
        return (Probe)client.localPlayer;
    }

    /// <summary>Both ready: the match starts and each asks for its first position, as the level's load does.</summary>
    static void __Start(params MasterLobbyClient[] clients)
    {
        int loaded = 0;
        foreach (MasterLobbyClient client in clients)
        {
            client.onLoad += () => loaded++;
            __Local(client).SendReadyMessage();
        }
        Until(() => loaded == clients.Length);
        int mark = Probe.heard.Count;
        foreach (MasterLobbyClient client in clients)
        {
            __Local(client).Send(EventCode.Reset);
        }
        // Frames run faster than the sockets: the countdown counts from the server's start.
        Until(() => clients.All(c => __HeardSince(mark, c, EventCode.Start, c)));
    }

    /// <summary>The next event after mark heard by a client, for a player (or any).</summary>
    static Heard __Next(ref int mark, MasterClient who, EventCode code, MasterClient of = null)
    {
        int from = mark;
        int index = of == null ? -1 : of.localPlayer.index;
        Heard found = default(Heard);
        Until(() =>
        {
            int i = Probe.heard.FindIndex(from, h => h.who == who.name && h.code == code && (index < 0 || h.index == index));
            if (i < 0)
            {
                return false;
            }
            found = Probe.heard[i];
            from = i + 1;
            return true;
        });
        mark = from;
        return found;
    }

    static bool __HeardSince(int mark, MasterClient who, EventCode code, MasterClient of = null)
    {
        return Probe.heard.Skip(mark).Any(h => h.who == who.name && h.code == code && (of == null || h.index == of.localPlayer.index));
    }

    static void __Seconds(float seconds)
    {
        HostConsole.Frames(Mathf.RoundToInt(seconds / Time.captureDeltaTime));
    }

    /// <summary>A shot and its goal as the client reports them; the score the server answers.</summary>
    static int __Goal(MasterLobbyClient client, bool isCollision, bool isRebound, out bool isPower)
    {
        int mark = Probe.heard.Count;
        __Local(client).Send(EventCode.Shoot, w => w.Write(new Vector2(0f, 1f)));
        __Next(ref mark, client, EventCode.Shoot, client);
        __Local(client).Send(EventCode.Goal, w =>
        {
            w.Write(isCollision);
            w.Write(isRebound);
        });
        NetworkReader reader = __Next(ref mark, client, EventCode.Goal, client).reader;
        int score = reader.ReadInt32();
        reader.ReadInt32();
        reader.ReadSingle();
        reader.ReadSingle();
        isPower = reader.ReadBoolean();
        return score;
    }

    /// <summary>After the ball's flight the thrower asks for the next position; the server's hold (index, crit).</summary>
    static int __Hold(MasterLobbyClient client, out bool isCrit)
    {
        __Seconds(1.5f);
        int mark = Probe.heard.Count;
        __Local(client).Send(EventCode.Reset);
        NetworkReader reader = __Next(ref mark, client, EventCode.Hold, client).reader;
        int position = reader.ReadInt32();
        reader.ReadSingle();
        isCrit = reader.ReadBoolean();
        return position;
    }

    static MasterServer.Node __Node(GameServer server, MasterClient client)
    {
        MasterServer.Node node;
        Assert.True(server.GetNode(client.localPlayer.index, out node));
        return node;
    }

    [Fact]
    public void RoomsAreChosenByModeAndStageAndAFullRoomTakesNobody()
    {
        MasterLobbyClient a = __Join("ace", GameType.Challenge, 0);
        MasterLobbyClient b = __Join("rookie", GameType.Tournament, 0);
        MasterLobbyClient c = __Join("c", GameType.Challenge, 1);
        MasterLobbyClient d = __Join("d", GameType.Challenge, 0);
        MasterLobbyClient e = __Join("e", GameType.Challenge, 0);

        int room = __Node(__server, a).roomIndex;
        Assert.Equal(room, __Node(__server, d).roomIndex);
        Assert.Equal(2, a.playerCount);
        Assert.NotEqual(room, __Node(__server, b).roomIndex);
        Assert.NotEqual(room, __Node(__server, c).roomIndex);
        Assert.NotEqual(room, __Node(__server, e).roomIndex);
        Assert.NotEqual(__Node(__server, c).roomIndex, __Node(__server, e).roomIndex);
        GameType type;
        Assert.True(__server.GetRoomType(__Node(__server, b).roomIndex, out type) && type == GameType.Tournament);
        GameSceneData stage;
        Assert.True(__server.GetRoomSceneData(__Node(__server, c).roomIndex, out stage));
        Assert.Equal(__server.challengeInfos[1].data.money, stage.money);
        // Each client was answered its mode's stage list.
        Assert.Equal(__server.challengeInfos.Select(i => i.data.money), __stages["ace"].Select(i => i.data.money));
        Assert.Equal(__server.tournamentInfos.Select(i => i.data.money), __stages["rookie"].Select(i => i.data.money));
    }

    [Fact]
    public void ScoringCountsSwishNormalReboundWithTheBackboardBonusPowerAndCrit()
    {
        GameServerData data = GameServerData.instance;
        data.backboardItems = new[] { new GameServerData.BackboardItem { score = 2, probability = 1f } };
        data.scoreLevels = new[] { 1000, 1000 };
        __server.challengeInfos[0].data.score = 1000;
        MasterLobbyClient a = __Join("ace", GameType.Challenge, 0);
        MasterLobbyClient b = __Join("rookie", GameType.Challenge, 0);
        __Start(a, b);
        int mark = 0;
        __Next(ref mark, a, EventCode.Start, a);
        __Seconds(ServerBoot.StartTime);

        // Depth 0 positions are worth 2; a clean shot (no contact) adds 1; the first goal sets a backboard item.
        bool isPower, isCrit;
        Assert.Equal(3, __Goal(a, false, false, out isPower));
        __Hold(a, out isCrit);
        Assert.Equal(5, __Goal(a, true, false, out isPower));
        __Hold(a, out isCrit);
        // Off the backboard while it shows its item: the item's 2 on top.
        Assert.Equal(9, __Goal(a, true, true, out isPower));
        __Hold(a, out isCrit);
        // Power fills from goals (swishes more); the goal that fills it is not multiplied, the next ones are (x1.5).
        Assert.Equal(12, __Goal(a, false, false, out isPower));
        Assert.True(isPower);
        __Hold(a, out isCrit);
        Assert.Equal(15, __Goal(a, true, false, out isPower));

        // A crit hold doubles the next goal on top of the power (2 x 2 x 1.5).
        GameServerController player = (GameServerController)__server.GetPlayer(__Node(__server, a).roomIndex, __Node(__server, a).playerIndex);
        player.critRate = 1f;
        __Hold(a, out isCrit);
        Assert.True(isCrit);
        Assert.Equal(21, __Goal(a, true, false, out isPower));
    }

    [Fact]
    public void DepthRisesWithTheScoreToHarderPositions()
    {
        __server.challengeInfos[0].data.score = 1000;
        MasterLobbyClient a = __Join("ace", GameType.Challenge, 0);
        MasterLobbyClient b = __Join("rookie", GameType.Challenge, 0);
        int mark = 0;
        __Start(a, b);
        Assert.InRange(__Next(ref mark, a, EventCode.Hold, a).reader.ReadInt32(), 0, 2);
        __Seconds(ServerBoot.StartTime);
        bool isPower, isCrit;

        // scoreLevels: 6 at depth 0, 14 at depth 1 (three positions a depth).
        __Goal(a, false, false, out isPower);
        Assert.InRange(__Hold(a, out isCrit), 0, 2);
        Assert.Equal(6, __Goal(a, false, false, out isPower));
        int deeper = __Hold(a, out isCrit);
        Assert.InRange(deeper, 3, 5);
        // A miss keeps the position.
        mark = Probe.heard.Count;
        __Local(a).Send(EventCode.Shoot, w => w.Write(new Vector2(0f, 0.5f)));
        __Next(ref mark, a, EventCode.Shoot, a);
        Assert.Equal(deeper, __Hold(a, out isCrit));
    }

    [Fact]
    public void AFullSwipeThrowsToTheTopOfThePositionsRange()
    {
        MasterLobbyClient a = __Join("ace", GameType.Challenge, 0);
        MasterLobbyClient b = __Join("rookie", GameType.Challenge, 0);
        __Start(a, b);
        __Seconds(ServerBoot.StartTime);
        int mark = Probe.heard.Count;
        __Local(a).Send(EventCode.Shoot, w => w.Write(new Vector2(0f, 1f)));
        NetworkReader reader = __Next(ref mark, a, EventCode.Shoot, a).reader;
        reader.ReadSingle();
        Assert.Equal(GameServerData.instance.positions[0].range.yMax, reader.ReadVector2().y, 4);
    }

    [Fact]
    public void AMatchFinishesOnTheScoreAndTheWinnerIsPaidTheDoubleFee()
    {
        int fee = __server.challengeInfos[0].data.money;
        MasterLobbyClient a = __Join("ace", GameType.Challenge, 0);
        MasterLobbyClient b = __Join("rookie", GameType.Challenge, 0);
        int money = backend.game.Get("ace").money;
        __Start(a, b);
        __Seconds(ServerBoot.StartTime);
        bool isPower, isCrit;
        // Score 10 to pass: clean shots, 3 each (more with power).
        int score = __Goal(a, false, false, out isPower);
        while (score <= 10)
        {
            __Hold(a, out isCrit);
            score = __Goal(a, false, false, out isPower);
        }
        int mark = 0;
        Assert.True(__Next(ref mark, b, EventCode.Finish, a).reader.ReadBoolean());
        Until(() => backend.game.Get("ace").money == money + 2 * fee);
        Assert.False(Probe.heard.Any(h => h.code == EventCode.Finish && h.index == b.localPlayer.index));
    }

    [Fact]
    public void OnTimeTheHigherScoreWinsAndADrawGivesBothTheirFeeBack()
    {
        __server.challengeInfos[0].data.time = 6;
        int fee = __server.challengeInfos[0].data.money;
        MasterLobbyClient a = __Join("ace", GameType.Challenge, 0);
        MasterLobbyClient b = __Join("rookie", GameType.Challenge, 0);
        MasterLobbyClient c = __Join("c", GameType.Challenge, 0);
        MasterLobbyClient d = __Join("d", GameType.Challenge, 0);
        int money = backend.game.Get("c").money;
        __Start(a, b);
        __Start(c, d);
        __Seconds(ServerBoot.StartTime);
        bool isPower;
        __Goal(a, false, false, out isPower);

        int mark = 0;
        Heard win = __Next(ref mark, b, EventCode.Finish);
        Assert.Equal(a.localPlayer.index, win.index);
        Assert.True(win.reader.ReadBoolean());
        mark = 0;
        Heard draw1 = __Next(ref mark, c, EventCode.Finish);
        Heard draw2 = __Next(ref mark, c, EventCode.Finish);
        Assert.False(draw1.reader.ReadBoolean() || draw2.reader.ReadBoolean());
        Assert.NotEqual(draw1.index, draw2.index);
        // On a draw the fee taken at the start comes back to both.
        Until(() => backend.game.Get("c").money == money + fee && backend.game.Get("d").money == money + fee);
    }

    [Fact]
    public void TournamentBlockHasItsWindowAndTheRolesSwapAfterABreak()
    {
        MasterLobbyClient a = __Join("ace", GameType.Tournament, 0);
        MasterLobbyClient b = __Join("rookie", GameType.Tournament, 0);
        int mark = 0;
        __Start(a, b);
        Heard hold = __Next(ref mark, a, EventCode.Hold);
        MasterLobbyClient thrower = hold.index == a.localPlayer.index ? a : b;
        MasterLobbyClient catcher = thrower == a ? b : a;
        __Next(ref mark, a, EventCode.Reset, catcher);
        __Seconds(ServerBoot.StartTime);

        // A jump before the shot only jumps.
        __Local(catcher).Send(EventCode.Jump);
        Assert.False(__Next(ref mark, a, EventCode.Jump, catcher).reader.ReadBoolean());
        Assert.False(__HeardSince(0, a, EventCode.Break));
        // Within the window after the shot (shootStartTime..shootEndTime less jumpTime) it blocks.
        __Local(thrower).Send(EventCode.Shoot, w => w.Write(new Vector2(0f, 1f)));
        __Next(ref mark, a, EventCode.Shoot, thrower);
        __Local(catcher).Send(EventCode.Jump);
        Heard block = __Next(ref mark, a, EventCode.Break, thrower);
        Assert.True(block.reader.ReadBoolean());

        // The thrower's reset after a break hands the ball over.
        __Seconds(1.5f);
        __Local(thrower).Send(EventCode.Reset);
        __Next(ref mark, a, EventCode.Hold, catcher);
        __Next(ref mark, a, EventCode.Reset, thrower);
        MasterLobbyClient swap = thrower;
        thrower = catcher;
        catcher = swap;

        // Too late: after the window the jump doesn't block.
        __Local(thrower).Send(EventCode.Shoot, w => w.Write(new Vector2(0f, 1f)));
        __Next(ref mark, a, EventCode.Shoot, thrower);
        __Seconds(0.8f);
        int late = Probe.heard.Count;
        __Local(catcher).Send(EventCode.Jump);
        __Next(ref mark, a, EventCode.Jump, catcher);
        __Seconds(0.2f);
        Assert.False(__HeardSince(late, a, EventCode.Break));
        // A goal keeps the ball with the thrower.
        __Local(thrower).Send(EventCode.Goal, w =>
        {
            w.Write(false);
            w.Write(false);
        });
        __Next(ref mark, a, EventCode.Goal, thrower);
        __Seconds(1.5f);
        __Local(thrower).Send(EventCode.Reset);
        __Next(ref mark, a, EventCode.Hold, thrower);
    }

    [Fact]
    public void PartsWithoutAJumpBonusKeepTheJumpersTime()
    {
        // The block window is the shot's (1..4 s) less the jumper's 1 s: a jump 0.2 s after the shot blocks.
        __tuning.shootStartTime = 1f;
        __tuning.shootEndTime = 4f;
        __tuning.jumpTime = 1f;
        MasterLobbyClient a = __Join("ace", GameType.Tournament, 0, "pants_black");
        MasterLobbyClient b = __Join("rookie", GameType.Tournament, 0, "pants_black");
        int mark = 0;
        __Start(a, b);
        Heard hold = __Next(ref mark, a, EventCode.Hold);
        MasterLobbyClient thrower = hold.index == a.localPlayer.index ? a : b;
        MasterLobbyClient catcher = thrower == a ? b : a;
        __Seconds(ServerBoot.StartTime);
        __Local(thrower).Send(EventCode.Shoot, w => w.Write(new Vector2(0f, 1f)));
        __Next(ref mark, a, EventCode.Shoot, thrower);
        __Seconds(0.2f);
        __Local(catcher).Send(EventCode.Jump);
        Assert.True(__Next(ref mark, a, EventCode.Break, thrower).reader.ReadBoolean());
    }

    [Fact]
    public void ATournamentEndsOnTimeAlsoWhenTheStarterTrails()
    {
        __server.tournamentInfos[0].data.time = 8;
        MasterLobbyClient a = __Join("ace", GameType.Tournament, 0);
        MasterLobbyClient b = __Join("rookie", GameType.Tournament, 0);
        int mark = 0;
        __Start(a, b);
        Heard hold = __Next(ref mark, a, EventCode.Hold);
        MasterLobbyClient starter = hold.index == a.localPlayer.index ? a : b;
        MasterLobbyClient other = starter == a ? b : a;
        __Seconds(ServerBoot.StartTime);
        // The starter is blocked, the ball goes over and the other scores.
        __Local(starter).Send(EventCode.Shoot, w => w.Write(new Vector2(0f, 1f)));
        __Next(ref mark, a, EventCode.Shoot, starter);
        __Local(other).Send(EventCode.Jump);
        __Next(ref mark, a, EventCode.Break, starter);
        __Seconds(1.5f);
        __Local(starter).Send(EventCode.Reset);
        __Next(ref mark, a, EventCode.Hold, other);
        __Goal(other, false, false, out bool isPower);

        Heard finish = __Next(ref mark, a, EventCode.Finish);
        Assert.Equal(other.localPlayer.index, finish.index);
        Assert.True(finish.reader.ReadBoolean());
    }

    [Fact]
    public void TournamentStealNeedsFacingLanesAndTurnsAnswerTheThrowersFakes()
    {
        __tuning.catchRate = 1f;
        __tuning.holdRate = 0f;
        MasterLobbyClient a = __Join("ace", GameType.Tournament, 0);
        MasterLobbyClient b = __Join("rookie", GameType.Tournament, 0);
        int mark = 0;
        __Start(a, b);
        Heard hold = __Next(ref mark, a, EventCode.Hold);
        MasterLobbyClient thrower = hold.index == a.localPlayer.index ? a : b;
        MasterLobbyClient catcher = thrower == a ? b : a;
        __Seconds(ServerBoot.StartTime);

        // Lanes mirror: the thrower's left faces the catcher's right; other lanes can't steal.
        __Local(thrower).Send(EventCode.MoveLeft);
        Assert.False(__Next(ref mark, a, EventCode.MoveLeft, thrower).reader.ReadBoolean());
        __Local(catcher).Send(EventCode.Squat);
        __Next(ref mark, a, EventCode.Squat, catcher);
        __Seconds(0.2f);
        Assert.False(__HeardSince(0, a, EventCode.Break));
        __Local(catcher).Send(EventCode.MoveRight);
        Assert.False(__Next(ref mark, a, EventCode.MoveRight, catcher).reader.ReadBoolean());

        // The thrower turns: the catcher's next move follows as a turn.
        __Local(thrower).Send(EventCode.TurnLeft);
        __Next(ref mark, a, EventCode.TurnRight, thrower);
        __Local(catcher).Send(EventCode.MoveLeft);
        Assert.True(__Next(ref mark, a, EventCode.MoveLeft, catcher).reader.ReadBoolean());
        __Local(catcher).Send(EventCode.MoveRight);
        Assert.False(__Next(ref mark, a, EventCode.MoveRight, catcher).reader.ReadBoolean());
        // The thrower's fake (a squat): the catcher's jump turns.
        __Local(thrower).Send(EventCode.Squat);
        __Next(ref mark, a, EventCode.Squat, thrower);
        __Local(catcher).Send(EventCode.Jump);
        Assert.True(__Next(ref mark, a, EventCode.Jump, catcher).reader.ReadBoolean());

        // Facing lanes while the ball is held: the steal breaks the hold and the ball changes hands.
        __Local(catcher).Send(EventCode.Squat);
        Assert.False(__Next(ref mark, a, EventCode.Break, thrower).reader.ReadBoolean());
        __Seconds(1.5f);
        __Local(thrower).Send(EventCode.Reset);
        __Next(ref mark, a, EventCode.Hold, catcher);
    }

    [Fact]
    public void APlayerLeavingMidMatchMakesTheOtherWin()
    {
        int money = backend.game.Get("ace").money;
        MasterLobbyClient a = __Join("ace", GameType.Challenge, 0);
        MasterLobbyClient b = __Join("rookie", GameType.Challenge, 0);
        __Start(a, b);
        int mark = 0;
        __Next(ref mark, a, EventCode.Hold, a);
        b.Shutdown();
        Assert.True(__Next(ref mark, a, EventCode.Finish, a).reader.ReadBoolean());
        Assert.Equal(1, __server.GetPlayerCount(__Node(__server, a).roomIndex));
        // The win by forfeit is reported: the admission taken, twice it paid back.
        Assert.Equal(money + __server.challengeInfos[0].data.money, backend.game.Get("ace").money);
    }

    // ---- The client with its scenes (in process) against a probe.

    /// <summary>Signs the client in and opens the venue list of the mode.</summary>
    void __Menu(string uid, string mode = "Challenge")
    {
        StartClient(uid);
        Until(() => GameObject.Find("Main/Canvas/Menu/Home") != null);
        HostConsole.Click(HostConsole.Find("Main/Canvas/Menu/Home/" + mode), Vector2.zero);
        Until(() => __Cards().Length == 2);
    }

    static Transform[] __Cards()
    {
        GameObject content = GameObject.Find(Cards);
        return content == null ? new Transform[0] : content.transform.Cast<Transform>().Where(t => t.gameObject.activeSelf).ToArray();
    }

    static string __Text(Transform t, string path)
    {
        return t.Find(path).GetComponent<Text>().text;
    }

    static string __Text(string path)
    {
        return HostConsole.Find(path).GetComponent<Text>().text;
    }

    static bool __Shown(string path)
    {
        return GameObject.Find(path) != null;
    }

    /// <summary>The client plays the first venue of its mode against a probe; returns at the start of the match.</summary>
    MasterLobbyClient __Match(string uid, GameType type, string opponent = "rookie")
    {
        __Menu(uid, type.ToString());
        HostConsole.Click(__Cards()[0].Find("Play").gameObject, Vector2.zero);
        Until(() => __Shown("Lobby") && GameClientMain.instance.client.localPlayer != null);
        MasterLobbyClient b = __Join(opponent, type, 0);
        __Start(b);
        Until(() => __Shown("Level/HUD"), 20f);
        return b;
    }

    static void __Shot(float dy)
    {
        HostConsole.Drag(HostConsole.Find(Drag), new Vector2(0f, dy));
    }

    [Fact]
    public void VenueListShowsTheServersStagesForTheModeAndWhatIsInstalled()
    {
        __server.challengeInfos[1].data.money = 1000000;
        __Menu("ace");
        Transform[] cards = __Cards();
        GameSceneData stage = __server.challengeInfos[0].data;
        Assert.Equal(new[] { stage.money * 2, stage.money, 2, stage.time, stage.score }.Select(n => n.ToString()), new[] { "Prize", "Admission", "Players", "Time", "Score" }.Select(n => __Text(cards[0], n + "/Value")));
        Assert.True(cards[0].Find("Challenge").gameObject.activeSelf);
        Assert.False(cards[0].Find("Download").gameObject.activeSelf);
        // The second venue is only on the back end: a download button instead of the mode mark.
        Assert.Equal(__server.challengeInfos[1].data.money.ToString(), __Text(cards[1], "Admission/Value"));
        Assert.True(cards[1].Find("Download").gameObject.activeSelf);
        Assert.False(cards[1].Find("Challenge").gameObject.activeSelf);
        // The carousel settles on the first venue the user's money can't pay (here the second).
        ScrollRect carousel = HostConsole.Find("Main/Canvas/Venues").GetComponent<ScrollRect>();
        Until(() => carousel.horizontalNormalizedPosition > 0.9f);

        HostConsole.Click(HostConsole.Find("Main/Canvas/Venues/Back"), Vector2.zero);
        HostConsole.Frames(2);
        Assert.Empty(__Cards());
        HostConsole.Click(HostConsole.Find("Main/Canvas/Menu/Home/Tournament"), Vector2.zero);
        Until(() => __Cards().Length == 2);
        Assert.Equal(__server.tournamentInfos.Select(i => i.data.money.ToString()), __Cards().Select(c => __Text(c, "Admission/Value")));
        Assert.True(__Cards()[0].Find("Tournament").gameObject.activeSelf);
    }

    [Fact]
    public void AVenueNotInstalledIsDownloadedThenPlayable()
    {
        __Menu("ace");
        Transform card = __Cards()[1];
        HostConsole.Click(card.Find("Download/Get").gameObject, Vector2.zero);
        HostConsole.Frames(1);
        Assert.True(card.Find("Download/Progress").gameObject.activeSelf);
        Assert.False(card.Find("Download/Get").gameObject.activeSelf);
        Until(() => !card.Find("Download").gameObject.activeSelf);
        Assert.True(card.Find("Challenge").gameObject.activeSelf);
        Assert.True(File.Exists(Path.Combine(data, "Scenes", "Street.unity")));
    }

    [Fact]
    public void PlayChecksTheFeeThenTheLobbyShowsBothPlayersAndTheMatchTakesTheFee()
    {
        __server.challengeInfos[1].data.money = 1000000;
        __Menu("ace");
        HostConsole.Click(__Cards()[1].Find("Play").gameObject, Vector2.zero);
        HostConsole.Frames(1);
        Assert.True(__Shown("Main/Canvas/NotEnoughMoney"));

        int money = GameUserData.instance.money;
        int fee = __server.challengeInfos[0].data.money;
        HostConsole.Click(__Cards()[0].Find("Play").gameObject, Vector2.zero);
        Until(() => __Shown("Lobby") && GameClientMain.instance.client.localPlayer != null);
        MasterLobbyClient b = __Join("rookie", GameType.Challenge, 0);
        Until(() => __Text("Lobby/Opponent/Name") == "Rookie");
        Assert.Equal("Ace", __Text("Lobby/Local/Name"));
        Assert.Equal("5", __Text("Lobby/Local/Level"));
        Assert.Equal("1", __Text("Lobby/Opponent/Level"));
        // Both avatars, with the parts each wears, wait in the client's kept slots.
        Assert.NotNull(HostConsole.Find("Client/Local").GetComponentInChildren<AvatarSystem>().transform.Find("shirt_blue"));
        Assert.NotNull(HostConsole.Find("Client/Opponent").GetComponentInChildren<GameActor>());

        __Local(b).SendReadyMessage();
        Until(() => __Shown("/Level"));
        Assert.Equal(money - fee, GameUserData.instance.money);
        Until(() => backend.game.Get("ace").money == money - fee);
        Until(() => __Shown("Level/HUD"));
        Assert.Equal("Rookie", __Text("Level/HUD/Opponent/Name"));
    }

    [Fact]
    public void ChallengeShotsFromDragsScoreMissAndFinishTheMatch()
    {
        __server.challengeInfos[0].data.score = 5;
        __Match("ace", GameType.Challenge);
        Assert.Equal("Fee: " + __server.challengeInfos[0].data.money, __Text("Level/HUD/Fee"));
        Until(() => __Text("Level/HUD/Timer") != "");

        // A drag that reaches the handle is a clean shot through both triggers: 2 + 1.
        __Shot(LevelScene.SliderHeight * 0.6f);
        Until(() => __Text("Level/HUD/Local/Score") == "3");
        Assert.Equal("3", HostConsole.Find("Level/HUD/Swish").transform.Find("Label/Score").GetComponent<Text>().text);
        // A weak one falls short; the same position comes back.
        Until(() => __Shown(Drag));
        Transform position = GameClientMain.instance.client.localPlayer.transform.parent;
        __Shot(LevelScene.SliderHeight * 0.3f);
        __Seconds(3f);
        Until(() => __Shown(Drag));
        Assert.Equal("3", __Text("Level/HUD/Local/Score"));
        Assert.Same(position, GameClientMain.instance.client.localPlayer.transform.parent);

        __Shot(LevelScene.SliderHeight * 0.6f);
        Until(() => __Shown("Level/Win"));
        Assert.True(__Shown("Level/Gifts"));
    }

    [Fact]
    public void OnlyTheUsersOwnGoalsCountForHisTasks()
    {
        // A new start of the player: the menu loads the tasks again.
        typeof(TargetPanelControl).GetField("isStart", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, true);
        MasterLobbyClient b = __Match("ace", GameType.Challenge);
        GameUserData user = GameUserData.instance;
        Until(() => user.tasks != null);
        __Seconds(ServerBoot.StartTime);
        __Goal(b, true, false, out bool isPower);
        Until(() => __Text("Level/HUD/Opponent/Score") == "2");
        Assert.Equal(new[] { 0, 0, 0, 0 }, user.tasks.Select(t => user.GetTaskCount(t.id)));

        // The user's clean shot counts as a goal and a swish.
        __Shot(LevelScene.SliderHeight * 0.6f);
        Until(() => __Text("Level/HUD/Local/Score") == "3");
        Assert.Equal(new[] { 1, 0, 1, 1 }, user.tasks.Select(t => user.GetTaskCount(t.id)));
    }

    [Fact]
    public void TournamentMatchShowsABlock()
    {
        MasterLobbyClient b = __Match("ace", GameType.Tournament);
        __Seconds(0.5f);
        int mark = 0;
        if (__Shown("Level/HUD/Info"))
        {
            // The client throws: the probe jumps as soon as it sees the shot.
            __Shot(LevelScene.SliderHeight * 0.6f);
            __Next(ref mark, b, EventCode.Shoot, GameClientMain.instance.client);
            __Local(b).Send(EventCode.Jump);
        }
        else
        {
            // The probe throws: the client's upward drag jumps.
            __Local(b).Send(EventCode.Shoot, w => w.Write(new Vector2(0f, 1f)));
            __Next(ref mark, b, EventCode.Shoot, b);
            // The block window opens a moment after the shot (shootStartTime less the jumper's jumpTime).
            __Seconds(0.2f);
            __Shot(200f);
        }
        Until(() => __Shown("Level/HUD/JumpBlock/Label"));
        Assert.Equal("Blocked!", __Text("Level/HUD/JumpBlock/Label"));
    }

    [Fact]
    public void AfterTheMatchThePotIsSplitOnADrawOrGoesToTheWinnerAndReplayStartsAnother()
    {
        __server.challengeInfos[0].data.time = 4;
        __server.challengeInfos[0].data.score = 2;
        string fee = __server.challengeInfos[0].data.money.ToString();
        string pot = (__server.challengeInfos[0].data.money * 2).ToString();
        MasterLobbyClient b = __Match("ace", GameType.Challenge);
        int money = GameUserData.instance.money + __server.challengeInfos[0].data.money;
        int experience = GameUserData.instance.experience;
        // No goal in time: a draw.
        Until(() => __Shown("Level/Lose"), 20f);
        HostConsole.Click(HostConsole.Find("Level/Gifts/Close"), Vector2.zero);
        Until(() => __Shown("Lobby/Replay"), 20f);
        Assert.Equal(fee, __Text("Lobby/Local/Stake"));
        Assert.Equal(fee, __Text("Lobby/Opponent/Stake"));
        Assert.Equal("0", __Text("Lobby/Pot"));
        Assert.False(__Shown("Lobby/Local/Winner") || __Shown("Lobby/Opponent/Winner"));

        // Replay waits for both.
        HostConsole.Click(HostConsole.Find("Lobby/Replay"), Vector2.zero);
        Until(() => __Shown("Lobby/Local/Again"));
        __Seconds(1f);
        Assert.False(__Shown("/Level"));
        __Start(b);
        Until(() => __Shown("Level/HUD"), 20f);
        __Shot(LevelScene.SliderHeight * 0.6f);
        Until(() => __Shown("Level/Win"));
        HostConsole.Click(HostConsole.Find("Level/Gifts/Close"), Vector2.zero);
        Until(() => __Shown("Lobby/Replay"), 20f);
        Assert.Equal(pot, __Text("Lobby/Local/Stake"));
        Assert.Equal("0", __Text("Lobby/Pot"));
        Assert.True(__Shown("Lobby/Local/Winner"));
        Assert.Equal("3", __Text("Lobby/Local/Score"));
        // The user's money and experience: the fee back on the draw, twice the fee on the win.
        Assert.Equal(money + __server.challengeInfos[0].data.money, GameUserData.instance.money);
        Assert.Equal(experience + 2 * __server.challengeInfos[0].data.experience, GameUserData.instance.experience);
    }

    [Fact]
    public void AnOpponentLeavingMidMatchOrInTheLobbyEndsItForTheOther()
    {
        MasterLobbyClient b = __Match("ace", GameType.Challenge);
        b.Shutdown();
        Until(() => __Shown("Level/Win"));
        HostConsole.Click(HostConsole.Find("Level/Gifts/Close"), Vector2.zero);
        Until(() => __Shown("Lobby/Replay"), 20f);
        Assert.True(__Shown("Lobby/Local/Winner"));

        // A new opponent (the room is free again) leaves in the lobby after a match: Replay shows the finish.
        Until(() => __Shown("Lobby/Replay"));
        HostConsole.Click(HostConsole.Find("Lobby/Back"), Vector2.zero);
        Until(() => __Shown("Main/Canvas/Menu/Home"));
        __server.challengeInfos[0].data.time = 3;
        HostConsole.Click(HostConsole.Find("Main/Canvas/Menu/Home/Challenge"), Vector2.zero);
        Until(() => __Cards().Length == 2);
        HostConsole.Click(__Cards()[0].Find("Play").gameObject, Vector2.zero);
        Until(() => __Shown("Lobby") && GameClientMain.instance.client.localPlayer != null);
        MasterLobbyClient c = __Join("c", GameType.Challenge, 0);
        __Start(c);
        Until(() => __Shown("Level/HUD"), 20f);
        Until(() => __Shown("Level/Lose"), 20f);
        HostConsole.Click(HostConsole.Find("Level/Gifts/Close"), Vector2.zero);
        Until(() => __Shown("Lobby/Replay"), 20f);
        int money = backend.game.Get("ace").money;
        c.Shutdown();
        HostConsole.Click(HostConsole.Find("Lobby/Replay"), Vector2.zero);
        Until(() => __Shown("Lobby/Finish"));
        // No match was running: the leave pays the one who stays nothing.
        Assert.Equal(money, backend.game.Get("ace").money);
    }

    [Fact]
    public void AGiftPackIsOfferedAfterTheMatchAndBuyingItAsksTheChannel()
    {
        __server.challengeInfos[0].data.time = 3;
        // The rotation is at its last pack (38), which has no stock left: the offer wraps to the first.
        SceneGiftsNUM.Gifts_NUM = 5;
        Backend.Seed seed = Seed;
        seed.goods.Single(g => g.id == 38).capacity = 0;
        __Match("ace", GameType.Challenge);
        Until(() => __Shown("Level/Gifts"), 20f);
        Until(() => HostConsole.Find("Level/Gifts/Pack").GetComponent<Image>().sprite != null);
        SceneGiftsPay pay = HostConsole.Find("Level/Gifts/Pack").GetComponent<SceneGiftsPay>();
        // Pack 33 with its own stock (the back end holds one, none taken).
        Assert.Equal(33, pay.payID);
        TypeID stock = pay.GetComponent<TypeID>();
        Assert.Equal((0, 1), (stock.count, stock.capacity));
        int money = GameUserData.instance.money;
        HostConsole.Click(HostConsole.Find("Level/Gifts/Buy"), Vector2.zero);
        // The base channel's billing answers unpaid: nothing is bought and the offer stays.
        __Seconds(2f);
        Assert.Equal(money, GameUserData.instance.money);
        Assert.True(__Shown("Level/Gifts"));
        HostConsole.Click(HostConsole.Find("Level/Gifts/Close"), Vector2.zero);
        Until(() => __Shown("Lobby"), 20f);
    }

    [Fact]
    public void DebugPanelCreatesAServerAndAClientRegistersAndReadies()
    {
        // Not this test's server: the debug panel's own listens.
        __server.Shutdown();
        UnityEngine.Object.DestroyImmediate(__server.gameObject);
        Settings.port = FreePort();
        DebugBoot.Build();
        HostConsole.Frames(1);
        Assert.Contains("Create Server", GUI.buttons);
        GUI.Press("Create Server");
        HostConsole.Frames(1);
        GUI.Press("Create Client");
        Until(() => GUI.buttons.Contains("Register"));
        Assert.Contains("0", GUI.labels);
        GUI.Press("Register");
        Until(() => GUI.buttons.Contains("Ready"));
        Assert.Contains("1", GUI.labels);
        GUI.Press("Ready");
        Until(() => GUI.buttons.Contains("Not Ready"));
        GUI.Press("Unregister");
        Until(() => GUI.labels.Contains("0") && GUI.buttons.Contains("Register"));
    }

    // ---- S1 end to end: the match server here, two example clients as the README starts them.

    /// <summary>An example client as a child process, driven through its console.</summary>
    sealed class ExampleClient : IDisposable
    {
        readonly Process __process;
        readonly StringBuilder __output = new StringBuilder();
        int __marks;
        string __mark;
        int __from;

        public ExampleClient(string device, string data)
        {
            ProcessStartInfo start = new ProcessStartInfo("dotnet")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                UseShellExecute = false,
            };
            foreach (string arg in new[] { Path.Combine(AppContext.BaseDirectory, "Example.dll"), "client", "--backend", Settings.backend, "--port", Settings.port.ToString(), "--data", data, "--device", device })
            {
                start.ArgumentList.Add(arg);
            }
            __process = Process.Start(start);
            __process.OutputDataReceived += (sender, e) =>
            {
                lock (__output)
                {
                    __output.AppendLine(e.Data);
                }
            };
            __process.BeginOutputReadLine();
        }

        /// <summary>Sends commands; End waits for their output (an unknown command marks where it stops).</summary>
        public void Begin(params string[] commands)
        {
            __mark = "mark" + ++__marks;
            lock (__output)
            {
                __from = __output.Length;
            }
            foreach (string command in commands.Append(__mark))
            {
                __process.StandardInput.WriteLine(command);
            }
            __process.StandardInput.Flush();
        }

        /// <summary>The output of the commands sent last, stepping the in-process server meanwhile.</summary>
        public string End()
        {
            DateTime end = DateTime.UtcNow.AddSeconds(60);
            while (true)
            {
                lock (__output)
                {
                    string text = __output.ToString(__from, __output.Length - __from);
                    if (text.Contains("unknown command: " + __mark))
                    {
                        return text;
                    }
                }
                Assert.True(DateTime.UtcNow < end, "the client did not answer");
                EngineLoop.Step();
                Thread.Sleep(5);
            }
        }

        public string Run(params string[] commands)
        {
            Begin(commands);
            return End();
        }

        /// <summary>Waits (half a second a step) until the path is shown holding the text; the other client runs meanwhile.</summary>
        public string Until(string path, string text, ExampleClient other = null)
        {
            for (int i = 0; i < 60; i++)
            {
                other?.Begin("wait 0.5");
                string shown = Run("wait 0.5", "show " + path);
                other?.End();
                if (!shown.Contains("error:") && shown.Contains(text))
                {
                    return shown;
                }
            }
            throw new Exception(path + " never showed " + text);
        }

        public void Dispose()
        {
            try
            {
                __process.StandardInput.WriteLine("quit");
                __process.WaitForExit(5000);
            }
            finally
            {
                if (!__process.HasExited)
                {
                    __process.Kill();
                }
                __process.Dispose();
            }
        }
    }

    [Fact]
    public void MatchServerRunsAChallengeBetweenTwoClientsFromTheMenuToReplay()
    {
        Time.captureDeltaTime = 0f;
        // One clean shot to win; the fee (100) the second user can pay twice.
        __server.challengeInfos[0].data.score = 2;
        int money = backend.game.Get("ace").money;
        using (ExampleClient ace = new ExampleClient("ace", Path.Combine(data, "ace")))
        using (ExampleClient rookie = new ExampleClient("rookie", Path.Combine(data, "rookie")))
        {
            foreach (ExampleClient client in new[] { ace, rookie })
            {
                client.Until("Main/Canvas/Menu/Home", "Challenge");
                client.Run("click Main/Canvas/Menu/Home/Challenge");
                client.Until(Cards, "Venue(Clone)");
                client.Run("click " + Cards + "/Venue(Clone)/Play");
            }
            ace.Until("Lobby/Opponent/Name", "Rookie", rookie);
            Assert.Contains("\"Ace\"", rookie.Until("Lobby/Opponent/Name", "Ace", ace));
            Assert.Contains("Avatar(Clone)", rookie.Run("show Client/Opponent"));

            // A drag up to the handle: a clean shot, 3 points for a score of 2 to pass.
            ace.Until(Drag, "Drag", rookie);
            ace.Run("drag " + Drag + " 0 240");
            ace.Until("Level/Win", "You win!", rookie);
            rookie.Until("Level/Lose", "You lose", ace);
            ace.Begin("click Level/Gifts/Close", "wait 5");
            rookie.Run("click Level/Gifts/Close", "wait 5");
            ace.End();
            ace.Until("Lobby/Local/Stake", "\"" + 2 * __server.challengeInfos[0].data.money + "\"", rookie);
            Assert.Contains("WINNER", ace.Run("show Lobby/Local"));
            Until(() => backend.game.Get("ace").money == money + __server.challengeInfos[0].data.money);

            ace.Until("Lobby/Replay", "Replay", rookie);
            rookie.Until("Lobby/Replay", "Replay", ace);
            ace.Begin("click Lobby/Replay");
            rookie.Run("click Lobby/Replay");
            ace.End();
            ace.Until("Level/HUD/Local/Score", "\"0\"", rookie);
        }
    }
}

/*
 * Plays the tutorial and practice end to end through a running client against the in-process back
 * end, using HostConsole clicks, drags and frame counts as input. Helpers turn seconds into
 * frames, wait on GameObject lookups and bundle the fixed order of buttons and swipes that each
 * guide phase needs. Tests must keep that order: sign in, press Next, then the swipes the current
 * hint asks for. The back end's stored flag and the active scene show where the guide left the
 * user. Two tests point the user's URL at a refusing or silent port to see how a step that is not
 * taken is handled.
 */
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Example;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

// C3, C4: the tutorial and practice from the menu as a player plays them (drags on the level's drag area, the
// guide's Next buttons), against the back end stand-in in process; and the guide's step rules.
public class GuideTests : GameTest
{
    /// <summary>
    /// This is the scene path of the drag area that every swipe targets; its presence also shows
    /// that the throw controls are on screen.
    /// </summary>
    const string Drag = "Level/HUD/Controller/Drag";

    static void __Seconds(float seconds)
    {
        // Turns a duration into frames at the fixed frame time: 3 s at 0.02 s is 150 frames, and
        // 1.5 s is 75.
        HostConsole.Frames(Mathf.RoundToInt(seconds / Time.captureDeltaTime));
    }

    static void __Click(string path)
    {
        // Clicks at a zero offset, then runs one frame so the button's handler has acted before
        // the next input.
        HostConsole.Click(HostConsole.Find(path), Vector2.zero);
        HostConsole.Frames(1);
    }

    /// <summary>A swipe on the drag area, then time for the throw and the ball's flight.</summary>
    static void __Swipe(float dx, float dy, float seconds = 3f)
    {
        HostConsole.Drag(HostConsole.Find(Drag), new Vector2(dx, dy));
        __Seconds(seconds);
    }

    static bool __Active(string path)
    {
        // GameObject.Find returns only active objects, so this means "shown" as well as "exists".
        return GameObject.Find(path) != null;
    }

    static Transform __Actor(string anchor)
    {
        // The actor is the first child of its court anchor; when the roles swap, the actors move
        // to each other's anchors, so the parent's name tells the role.
        return GameObject.Find("Court/" + anchor).transform.GetChild(0);
    }

    /// <summary>Signs in, presses the menu's button once it shows (a new user goes to the tutorial by itself), waits for ready.</summary>
    void __SignIn(string device, string button, string ready)
    {
        StartBackend();
        StartClient(device);
        // A null button means no menu press: a new user goes straight to the tutorial, and only
        // the ready object is awaited.
        if (button != null)
        {
            Until(() => __Active("Main/Canvas/Menu/Home"));
            __Click("Main/Canvas/Menu/Home/" + button);
        }
        Until(() => __Active(ready));
    }

    static void __Challenge()
    {
        __Click("Level/Guide/ChallengeHint/Next");
        // One straight-up swipe for each goal the challenge phase asks for, each with 3 s to land.
        for (int i = 0; i < GuideObjects.GoalCount; i++)
        {
            __Swipe(0f, 200f);
        }
        __Click("Level/Guide/ChallengeHint/Next");
    }

    /// <summary>Shoot (blocked), move and score (roles swap), block, steal twice, turn; the last Next ends the guide.</summary>
    static void __Tournament()
    {
        __Click("Level/Guide/TournamentHint/Next");
        __Swipe(0f, 200f, 1.5f);
        __Click("Level/Guide/TournamentHint/Next");
        __Swipe(200f, 0f, 1f);
        __Swipe(0f, 200f);
        __Click("Level/Guide/TournamentHint/Next");
        __Seconds(0.5f);
        __Swipe(0f, 200f, 1.5f);
        __Swipe(0f, -200f, 1.5f);
        __Swipe(0f, -200f, 1.5f);
        // Two taps at the same spot one frame apart, then 1.5 s to settle; this is the last input
        // before the final Next.
        HostConsole.Click(HostConsole.Find(Drag), new Vector2(100f, 100f));
        HostConsole.Frames(1);
        HostConsole.Click(HostConsole.Find(Drag), new Vector2(100f, 100f));
        __Seconds(1.5f);
        __Click("Level/Guide/TournamentHint/Next");
    }

    [Fact]
    public void NewUserPlaysBothPhasesThenTheFlagIsAdvancedAndTheNextSignInOpensTheMenu()
    {
        __SignIn("newcomer", null, "Level/Guide/ChallengeHint");
        // A new user starts with flag 0.
        Assert.Equal(0, GameUserData.instance.flag);

        __Challenge();
        Assert.True(__Active("Level/Guide/TournamentHint"));
        Assert.False(__Active("Level/Guide/ChallengeHint"));
        __Tournament();
        Until(() => __Active("Main/Canvas/Menu/Home"));

        // The finished guide raises the back end's flag to 1; after an engine reset, a fresh
        // client for the same device lands on the main menu instead of the tutorial.
        Assert.Equal(1, backend.game.Get("newcomer").flag);
        EngineLoop.Reset();
        StartClient("newcomer");
        Until(() => __Active("Main/Canvas/Menu/Home"));
        Assert.Equal("Main", SceneManager.activeSceneName);
    }

    [Fact]
    public void PracticeShootsFromTheServerDataPositionsAndScoresWithoutTimer()
    {
        __SignIn("ace", "Practice", "Level/HUD/Controller/Drag");
        Assert.Equal("Play", SceneManager.activeSceneName);
        // The local player sits under one of the court's positions; its index in GameScene's list
        // is used to read the matching GameServerData entry, which must have depth 0.
        GameClientController player = GameObject.Find("Court/Positions").GetComponentInChildren<GameClientController>();
        int index = System.Array.FindIndex(GameScene.instance.positions, p => p.transform == player.transform.parent);
        Assert.Equal(0, GameServerData.instance.positions[index].depth);

        // A 240 swipe scores from that position, so the score label reaches at least the
        // position's score; practice shows no timer and no opponent panel.
        __Swipe(0f, 240f);

        Assert.True(int.Parse(HostConsole.Find("Level/HUD/Local/Score").GetComponent<Text>().text) >= GameServerData.instance.positions[index].score);
        Assert.False(__Active("Level/HUD/Timer"));
        Assert.False(__Active("Level/HUD/Opponent"));
    }

    [Fact]
    public void AVenueBundleLoadQueuedBehindPracticesUnloadsPracticesBundle()
    {
        StartBackend();
        GameClientMain main = StartClient("ace");
        Until(() => main.isLogin);
        // The street scene is downloaded first, so the later load finds its bundle on disk.
        bool downloaded = false;
        main.DownloadScene("Street.unity", (name, progress, bytes, index, count) => { }, () => downloaded = true);
        Until(() => downloaded);

        AssetBundle practice = null;
        bool venue = false;
        // The practice load is queued before the venue's, and its callback keeps the bundle it
        // loaded.
        main.LoadSceneAsset(ClientBoot.FirstScene, () => practice = AssetManager.Load("Scenes/" + ClientBoot.FirstScene));
        main.LoadSceneAsset("Street.unity", () => venue = true);
        Until(() => venue);

        // The reference is still held, but UnityEngine.Object's == reports a destroyed object as
        // null, so loading the venue has unloaded the practice bundle.
        Assert.False(ReferenceEquals(practice, null));
        Assert.True(practice == null);
    }

    [Fact]
    public void AMissReplaysTheFailHintAndKeepsTheStepUntilTheLastGoalHidesTheDragArea()
    {
        __SignIn("learner", null, "Level/Guide/ChallengeHint");
        __Click("Level/Guide/ChallengeHint/Next");
        // One goal, then a weaker drag of 100 that misses and brings up the fail hint.
        __Swipe(0f, 200f);
        HostConsole.Drag(HostConsole.Find(Drag), new Vector2(0f, 100f));
        Until(() => __Active("Level/Guide/Miss/Label"));
        // After the hint the step keeps waiting: a goal now still leaves the drag area shown, and
        // only the last goal hides it along with the HUD's info.
        __Seconds(2f);
        __Swipe(0f, 200f);
        Assert.True(__Active(Drag));

        __Swipe(0f, 200f);

        Assert.False(__Active(Drag));
        Assert.False(__Active("Level/HUD/Info"));
    }

    [Fact]
    public void ATournamentGoalSwapsTheRolesAndAMissDoesNot()
    {
        __SignIn("ace", "GuideTournament", "Level/Guide/TournamentHint");
        // Both actors are taken by their anchors before any role change, so their later parents
        // show whether they swapped.
        Transform local = __Actor("Positions/P0");
        Transform opponent = __Actor("GuideCatcher");
        __Click("Level/Guide/TournamentHint/Next");
        __Swipe(0f, 200f, 1.5f);
        __Click("Level/Guide/TournamentHint/Next");
        __Swipe(200f, 0f, 1f);

        // A swipe of 100 falls short and the local actor stays at P0; the swipe of 200 scores and
        // the two actors trade anchors.
        __Swipe(0f, 100f);
        Assert.Equal("P0", local.parent.name);
        __Swipe(0f, 200f);

        Assert.Equal("GuideCatcher", local.parent.name);
        Assert.Equal("P0", opponent.parent.name);
    }

    [Fact]
    public void NextIsRetriedUntilTheBackEndTakesTheStep()
    {
        __SignIn("ace", "GuideTournament", "Level/Guide/TournamentHint");
        // Written from the listener's worker thread and read on the test thread, hence Interlocked
        // for the increment.
        int posts = 0;
        HttpListener refusing = new HttpListener();
        int port = FreePort();
        refusing.Prefixes.Add("http://127.0.0.1:" + port + "/");
        refusing.Start();
        Task.Run(() =>
        {
            while (refusing.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    // GetContext blocks for the next request and throws HttpListenerException once
                    // Stop is called, which ends the loop.
                    context = refusing.GetContext();
                }
                catch (HttpListenerException)
                {
                    return;
                }
                // The first step is refused (a zero byte), the next taken.
                byte[] answer = { (byte)(Interlocked.Increment(ref posts) > 1 ? 1 : 0) };
                context.Response.OutputStream.Write(answer, 0, 1);
                context.Response.Close();
            }
        });
        string url = GameUserData.instance.url;
        try
        {
            // Only the guide's Next goes to the listener; the URL is put back after the second
            // post so the rest of the flow reaches the back end.
            GameUserData.instance.url = "http://127.0.0.1:" + port + "/user";
            __Tournament();
            // The refused first answer makes Next post again: two posts in all, and then the menu.
            Until(() => posts == 2);
            GameUserData.instance.url = url;
            Until(() => __Active("Main/Canvas/Menu/Home"));
            Assert.Equal(2, posts);
        }
        finally
        {
            // Stopped in finally so that a failed assertion does not leave the port held and the
            // worker blocked.
            refusing.Stop();
        }
    }

    [Fact]
    public void NextThatCannotReachTheBackEndKeepsTheFlag()
    {
        __SignIn("newcomer", null, "Level/Guide/ChallengeHint");
        GameUserData user = GameUserData.instance;
        // A free port with nothing listening: Next's request fails, the callback gets false and
        // the flag stays 0.
        user.url = "http://127.0.0.1:" + FreePort() + "/user";
        bool? taken = null;
        user.StartCoroutine(user.Next(ok => taken = ok));
        Until(() => taken.HasValue);

        Assert.False(taken.Value);
        Assert.Equal(0, user.flag);
    }
}

/*
 * Checks game rules by driving the game's own components directly, with frames advanced through
 * EngineLoop instead of a running player. xUnit makes a new instance for every test, so the
 * constructor and Dispose bracket each test. Each one resets the engine loop, fixes the frame time
 * and points the persistent data path at a fresh temporary folder, which is deleted afterwards.
 * Small helpers build depth-only positions and round-trip network messages. The tests then compare
 * the components' results with hand-worked numbers.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using Xunit;

/// <summary>Game rules that run without network or scenes, through the game's own classes.</summary>
public class GameRulesTests : IDisposable
{
    /// <summary>
    /// A new GUID per instance keeps each test's folder apart; nothing here creates it, so Dispose
    /// checks that it exists before the recursive delete.
    /// </summary>
    readonly string __folder = Path.Combine(Path.GetTempPath(), "rules-" + Guid.NewGuid().ToString("N"));

    public GameRulesTests()
    {
        EngineLoop.Reset();
        // 0.02 s per frame is 50 frames a second, and the step counts below rely on it: 100 steps
        // are 2 s.
        Time.captureDeltaTime = 0.02f;
        Application.persistentDataPath = __folder;
    }

    public void Dispose()
    {
        EngineLoop.Reset();
        if (Directory.Exists(__folder))
        {
            Directory.Delete(__folder, true);
        }
    }

    static GameServerData.Position At(int depth)
    {
        return new GameServerData.Position { depth = depth };
    }

    [Fact]
    public void PositionIndicesAreGroupedByDepthAndMissingDepthsRiseToTheNextOne()
    {
        GameObject go = new GameObject("data");
        // The object is inactive while the component is added and filled, so its Awake waits for
        // SetActive(true) and already sees the positions array.
        go.SetActive(false);
        GameServerData data = go.AddComponent<GameServerData>();
        data.positions = new[] { At(2), At(5), At(2), At(7) };
        go.SetActive(true);

        // With depths 2, 5, 2, 7, depth 2 matches indices 0 and 2.
        int depth = 2;
        Assert.Equal(new[] { 0, 2 }, data.GetPositionIndices(ref depth));
        // No position has depth 3, so the search rises to 5, returns its index 1 and writes 5 back
        // through the ref.
        depth = 3;
        Assert.Equal(new[] { 1 }, data.GetPositionIndices(ref depth));
        Assert.Equal(5, depth);
        // 9 is above the deepest position, 7, so there is nothing to rise to and null comes back.
        depth = 9;
        Assert.Null(data.GetPositionIndices(ref depth));
        // minDepth is expected to stay 0 rather than become the smallest listed depth, 2.
        Assert.Equal(0, data.minDepth);
        Assert.Equal(7, data.maxDepth);
        Assert.Same(data, GameServerData.instance);
    }

    [Fact]
    public void AssetListRoundTripsAndKeepsFilesInsideItsFolder()
    {
        string list = Path.Combine(__folder, "list");
        AssetManager.CreateDirectory(__folder);
        AssetManager manager = AssetManager.Create(list, null);
        manager.Create("a.bundle", new AssetManager.Asset("h1"), new byte[] { 1, 2, 3 }, 0, 3);
        // A name that climbs out of the folder must be neither written nor listed, so the reread
        // below counts only a.bundle.
        manager.Create("../outside", new AssetManager.Asset("h2"), new byte[] { 1 }, 0, 1);

        // A second manager reads the list back from disk, so these checks prove the list was saved
        // and not only kept in memory.
        AssetManager reread = new AssetManager(list);
        Assert.Equal(1, reread.assetCount);
        Assert.True(reread.Check("a.bundle", "h1"));
        Assert.False(reread.Check("a.bundle", "h2"));
        Assert.Equal(3, File.ReadAllBytes(Path.Combine(__folder, "a.bundle")).Length);
        Assert.False(File.Exists(Path.Combine(__folder, "..", "outside")));

        // Delete reports true only for an entry that exists; the repeat returns false, and a fresh
        // read finds the list empty.
        Assert.True(reread.Delete("a.bundle"));
        Assert.False(File.Exists(Path.Combine(__folder, "a.bundle")));
        Assert.False(reread.Delete("a.bundle"));
        Assert.Equal(0, new AssetManager(list).assetCount);
    }

    [Fact]
    public void ResourcesShowSuffixesAndCountUpToTheNewValue()
    {
        GameResources.Resource[] table = new[]
        {
            new GameResources.Resource { name = "K", threshold = 10000, digit = 1 },
            new GameResources.Resource { name = "M", threshold = 10000000, digit = 1 }
        };
        // The order the coroutine sees comes from GameResources.Comparison, not from the array
        // literal.
        Array.Sort(table, GameResources.Comparison);
        GameObject go = new GameObject("resources");
        Text label = go.AddComponent<Text>();
        GameResources owner = go.AddComponent<GameResources>();

        label.text = "25K";
        // StartCoroutine runs the coroutine up to its first yield at once, so the label already
        // reads "3K" with no frame stepped.
        owner.StartCoroutine(GameResources.Set(25400, 0.1f, 1e9f, label, table));
        Assert.Equal("3K", label.text);

        label.text = "0";
        // While counting from "0" to 500, the first text must differ from the target, which proves
        // the value climbs over frames; 500 is under both thresholds and is expected without a
        // suffix.
        owner.StartCoroutine(GameResources.Set(500, 0.1f, 1e9f, label, table));
        string first = label.text;
        // Up to 200 steps, 4 s at 0.02 s, for the count to land.
        EngineLoop.StepUntil(() => label.text == "500", 200);
        Assert.NotEqual("500", first);
        Assert.Equal("500", label.text);
    }

    static T RoundTrip<T>(MessageBase message) where T : MessageBase, new()
    {
        // A fresh T reads the bytes the original wrote, so a field left out on either side shows
        // up as a changed value.
        NetworkWriter writer = new NetworkWriter();
        message.Serialize(writer);
        T copy = new T();
        copy.Deserialize(new NetworkReader(writer.ToArray()));
        return copy;
    }

    [Fact]
    public void StageListTypeAndIndexMessagesRoundTrip()
    {
        GameSceneInfo[] infos =
        {
            new GameSceneInfo(new GameSceneData { money = 1000, experience = 20, time = 60, score = 30 }, 3),
            new GameSceneInfo(new GameSceneData { money = 5000, experience = 80, time = 90, score = 50 }, 0)
        };
        GameSceneInfo[] copy = RoundTrip<GameSceneMessage>(new GameSceneMessage(infos)).infos;
        Assert.Equal(2, copy.Length);
        Assert.Equal(5000, copy[1].data.money);
        Assert.Equal(90, copy[1].data.time);
        Assert.Equal(3, copy[0].playerCount);
        Assert.Equal(GameType.Tournament, RoundTrip<GameTypeMessage>(new GameTypeMessage(GameType.Tournament)).type);
        // -1 and 300 cover a negative index and one beyond a byte's 255.
        Assert.Equal(-1, RoundTrip<GameIndexMessage>(new GameIndexMessage(-1)).index);
        Assert.Equal(300, RoundTrip<GameIndexMessage>(new GameIndexMessage(300)).index);
    }

    [Fact]
    public void ParabolaVelocityAndTimeAgree()
    {
        float angle;
        // The call returns the flight time and gives the launch angle through out; with 9.81
        // gravity a reachable target gives a positive time.
        float time = Player.GetParabolaTime(6f, 2f, 10f, 9.81f, out angle);
        Assert.True(time > 0f);
        // Feeding that angle back must give the speed of 10 again to two decimals, so the two
        // calculations agree.
        float velocity = Player.GetParabolaVelocity(6f, 2f, 9.81f, angle);
        Assert.Equal(10f, velocity, 2);
        // A speed of 1 cannot carry 60 units, and an unreachable target is expected to give a time
        // of 0.
        Assert.Equal(0f, Player.GetParabolaTime(60f, 2f, 1f, 9.81f, out angle));
        // With zero gravity the path is straight, so the angle is atan(4/3) ≈ 0.927 rad, the angle
        // of the 3-4-5 triangle.
        Player.GetParabolaTime(3f, 4f, 5f, 0f, out angle);
        Assert.Equal(Mathf.Atan(4f / 3f), angle, 4);
    }

    [Fact]
    public void BackboardShowsIndexedTexturesAndFallsBackToTheDefault()
    {
        GameObject go = new GameObject("board");
        go.AddComponent<Renderer>();
        GameBackboard board = go.AddComponent<GameBackboard>();
        board.defaultTexture = new Texture { name = "plain" };
        board.textures = new[] { new Texture { name = "x2" }, null };

        // Index 0 holds a texture and is shown; index 1 is null and 5 is past the array's end, so
        // both return false and put the default texture back.
        Assert.True(board.Set(0));
        Assert.Equal("x2", go.GetComponent<Renderer>().material.mainTexture.name);
        Assert.False(board.Set(1));
        Assert.False(board.Set(5));
        Assert.Equal("plain", go.GetComponent<Renderer>().material.mainTexture.name);
    }

    [Fact]
    public void ActorLanesAccumulateAndPowerDrainsOff()
    {
        GameObject go = new GameObject("actor");
        // The actor stays inactive during setup so that it and the ball wake with offset,
        // smoothing and effect already set; playOnAwake false keeps the effect from starting on
        // activation.
        go.SetActive(false);
        GameActor actor = go.AddComponent<GameActor>();
        actor.moveOffset = new Vector3(1f, 0f, 0f);
        actor.smoothTime = 0.05f;
        actor.maxSpeed = 100f;
        GameObject held = new GameObject("ball");
        held.transform.SetParent(go.transform, false);
        GameClientBall ball = held.AddComponent<GameClientBall>();
        ball.powerEffect = held.AddComponent<ParticleSystem>();
        ball.powerEffect.playOnAwake = false;
        go.SetActive(true);
        // One step lets the newly active components run their start-up before any move is issued.
        EngineLoop.Step();

        // Two left moves stack: with a moveOffset of 1 on x the lane target is -2, reached within
        // 100 steps (2 s) of smoothing at smoothTime 0.05.
        actor.MoveLeft(false);
        actor.MoveLeft(false);
        EngineLoop.StepUntil(() => false, 100);
        Assert.Equal(-2f, go.transform.localPosition.x, 2);
        // MoveMiddle puts the actor at zero at once, with no frame stepped.
        actor.MoveMiddle();
        Assert.Equal(Vector3.zero, go.transform.localPosition);

        // After a powered goal the ball stays powered through 90 steps (1.8 s) and turns off
        // within the next 20 (by 2.2 s).
        actor.Goal(true, true, 1f, 0.5f);
        Assert.True(ball.isPower);
        EngineLoop.StepUntil(() => false, 90);
        Assert.True(ball.isPower);
        EngineLoop.StepUntil(() => !ball.isPower, 20);
        Assert.False(ball.isPower);
    }
}

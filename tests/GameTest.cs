using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using Example;
using UnityEngine;
using Xunit;

/// <summary>
/// A test's world: a fresh data folder, a fixed frame time, the example's default settings, and (on demand)
/// the back end stand-in in process on a free port; everything ends on Dispose.
/// </summary>
public abstract class GameTest : IDisposable
{
    protected readonly string data = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
    protected Backend.Server backend;

    protected GameTest()
    {
        EngineLoop.Reset();
        Time.captureDeltaTime = 0.02f;
        Settings.backend = "http://127.0.0.1:" + FreePort();
        Settings.data = data;
        Settings.device = null;
        Settings.channel = "Channel";
        Settings.console = false;
        SystemInfo.deviceUniqueIdentifier = null;
        Settings.Apply();
    }

    public virtual void Dispose()
    {
        EngineLoop.Reset();
        backend?.Stop();
        if (Directory.Exists(data))
        {
            Directory.Delete(data, true);
        }
    }

    /// <summary>A port nothing listens on.</summary>
    protected static int FreePort()
    {
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }

    /// <summary>Starts the back end with the seed users and the given asset folder (default: the example's back-end copy).</summary>
    protected Backend.Server StartBackend(string assets = null)
    {
        backend = new Backend.Server();
        backend.Start(0, Path.Combine(AppContext.BaseDirectory, "seed.json"), assets ?? Path.Combine(AppContext.BaseDirectory, "BackendAssets"));
        Settings.backend = "http://127.0.0.1:" + backend.port;
        return backend;
    }

    /// <summary>The running back end's seed (its catalogue and goods), for a test to change.</summary>
    protected Backend.Seed Seed => (Backend.Seed)typeof(Backend.Game).GetField("__seed", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(backend.game);

    /// <summary>
    /// Builds the client's first scene for a device id, as the example's client mode does. Game time runs ahead
    /// of real time with captureDeltaTime, so the web timeouts (in game time) get room for a slow first request.
    /// </summary>
    protected static GameClientMain StartClient(string device)
    {
        Settings.device = device;
        Settings.Apply();
        ClientBoot.Build();
        GameClientMain.instance.timeout = 600f;
        GameUserData.instance.timeout = 600f;
        return GameClientMain.instance;
    }

    /// <summary>Runs frames until the condition holds; each frame also lets a little real time pass for the network.</summary>
    protected static void Until(Func<bool> condition, float seconds = 10f)
    {
        DateTime end = DateTime.UtcNow.AddSeconds(seconds);
        while (!condition())
        {
            Assert.True(DateTime.UtcNow < end, "timed out");
            EngineLoop.Step();
            Thread.Sleep(1);
        }
    }
}

/*
 * Runs a MasterLobbySever and several MasterLobbyClient instances over loopback in one process,
 * and checks rooms, readiness, a match's load and unload, RPC routing and leaving. The constructor
 * builds the player, game and server prefabs under an inactive root and picks a free port. It then
 * starts the server with per-player handlers that echo message 5 back as 6 and log unloads. Each
 * test creates clients that write their connects and loads into the shared log. Sockets deliver in
 * real time, so the waits step frames with short sleeps; Dispose shuts the server and resets the
 * loop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Networking.NetworkSystem;
using Xunit;

// The Master framework over loopback: a lobby server and two lobby clients in one process, every
// callback on the frame loop.
public class MasterTests : IDisposable
{
    private readonly GameObject __prefabs;
    private readonly MasterLobbyBehaviour __player;
    private readonly MasterLobbyBehaviour __game;
    private readonly MasterLobbySever __server;
    /// <summary>
    /// Ordered record of connect, load and unload callbacks, which the tests search and filter.
    /// </summary>
    private readonly List<string> __log = new List<string>();

    public MasterTests()
    {
        Time.captureDeltaTime = 0.02f;

        // Prefabs sit under an inactive root, so only their copies wake.
        __prefabs = new GameObject("prefabs");
        __prefabs.SetActive(false);
        __player = __Prefab("player");
        __game = __Prefab("game");

        // Binding to port 0 lets the OS pick a free port; the listener is stopped at once and only
        // the number is kept for the server.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();

        __server = new GameObject("server").AddComponent<MasterLobbySever>();
        __server.port = port;
        __server.serverPrefab = __Prefab("server");
        __server.onRegistered += player =>
        {
            var lobbyPlayer = (MasterLobbyBehaviour)player;
            // Every registered player answers message 5 by sending its whole payload back as
            // message 6.
            player.RegisterHandler(5, (behaviour, reader) => behaviour.Rpc(6, reader.ReadBytes(reader.Length), reader.Length));
            // Logged with the player index, so a test can tell whose match was unloaded.
            lobbyPlayer.onUnload += () => __log.Add("unload " + player.index);
        };
        __server.Create();
    }

    public void Dispose()
    {
        __server.Shutdown();
        EngineLoop.Reset();
    }

    private MasterLobbyBehaviour __Prefab(string name)
    {
        var go = new GameObject(name);
        go.transform.SetParent(__prefabs.transform, false);
        return go.AddComponent<MasterLobbyBehaviour>();
    }

    private MasterLobbyClient __Client(string name)
    {
        var client = new GameObject(name).AddComponent<MasterLobbyClient>();
        client.address = "127.0.0.1";
        client.port = __server.port;
        // The client's players are copies of the player prefab, and its match players are copies
        // of the game prefab; __IsGame tells the two apart by name.
        client.clientPrefab = __player;
        client.gamePrefab = __game;
        // Entries are the client's name plus the event, which the waits search for.
        client.onConnect += message => __log.Add(name + " connect");
        client.onLoad += () => __log.Add(name + " load");
        client.Create();
        return client;
    }

    private MasterLobbyClient __Join(string name)
    {
        var client = __Client(name);
        // Register is sent only after the connect callback; the server then creates this client's
        // local player.
        Assert.True(__Until(() => __log.Contains(name + " connect")));
        client.Register(new EmptyMessage());
        Assert.True(__Until(() => client.localPlayer != null));
        return client;
    }

    // Sockets deliver in real time, so frames are stepped with a short sleep.
    private static bool __Until(Func<bool> condition)
    {
        // Up to 2000 steps, each with a sleep of at least 1 ms; the condition is evaluated once
        // more after the loop so the caller's Assert sees the final state.
        for (var i = 0; i < 2000 && !condition(); ++i)
        {
            EngineLoop.Step();
            Thread.Sleep(1);
        }

        return condition();
    }

    private static void __Ready(MasterClient client)
    {
        ((MasterLobbyBehaviour)client.localPlayer).SendReadyMessage();
    }

    private static bool __IsGame(MasterClient client)
    {
        // True when every player this client holds is a copy of the game prefab, whose names start
        // with "game".
        return client.players.All(player => player.name.StartsWith("game"));
    }

    [Fact]
    public void RoomFillsThenReadyStartsAndEndsTheMatch()
    {
        var a = __Client("a");
        // Callbacks run on the frame loop, so nothing is logged before the first step.
        Assert.Empty(__log);
        Assert.True(__Until(() => __log.Contains("a connect")));
        a.Register(new EmptyMessage());
        Assert.True(__Until(() => a.localPlayer != null));
        var b = __Join("b");
        Assert.True(__Until(() => a.playerCount == 2));

        MasterServer.Node nodeA = new MasterServer.Node(), nodeB = new MasterServer.Node();
        Assert.True(__server.GetNode(a.localPlayer.index, out nodeA) && __server.GetNode(b.localPlayer.index, out nodeB));
        Assert.Equal(nodeA.roomIndex, nodeB.roomIndex);
        // The room holding both players reports false from CheckRoom here; after the match ends it
        // reports true.
        Assert.False(__server.CheckRoom(nodeA.roomIndex));

        // One ready player does not start a room.
        __Ready(a);
        Assert.True(__Until(() => b.players.Any(player => ((MasterLobbyBehaviour)player).isReady)));
        Assert.DoesNotContain("a load", __log);

        __Ready(b);
        // With both players ready the match starts: both clients load, every player becomes a game
        // copy, and the ready flags are cleared.
        Assert.True(__Until(() => __log.Contains("a load") && __log.Contains("b load")));
        Assert.True(__IsGame(a) && __IsGame(b) && a.localPlayer.isLocalPlayer);
        Assert.All(a.players, player => Assert.False(((MasterLobbyBehaviour)player).isReady));

        // b leaves mid-match: the room has a free place but takes nobody while in the match.
        b.Unregister(b.localPlayer.index, null);
        Assert.True(__Until(() => a.playerCount == 1));
        // c joins while a's room is mid-match, so it is placed in another room.
        var c = __Join("c");
        MasterServer.Node nodeC = new MasterServer.Node();
        Assert.True(__server.GetNode(c.localPlayer.index, out nodeC));
        Assert.NotEqual(nodeA.roomIndex, nodeC.roomIndex);

        // All who are left being ready ends the match.
        __Ready(a);
        Assert.True(__Until(() => a.localPlayer.name.StartsWith("player")));
        // Only a's player unloads, and only once, since b had already left; a's local player is a
        // player-prefab copy again.
        Assert.Equal(new[] { "unload " + a.localPlayer.index }, __log.Where(line => line.StartsWith("unload")));
        Assert.False(((MasterLobbyBehaviour)a.localPlayer).isReady);
        Assert.True(__server.CheckRoom(nodeA.roomIndex));
    }

    [Fact]
    public void RpcReachesTheRoomOrOnePlayerAndOnlyFromItsOwner()
    {
        var a = __Join("a");
        var b = __Join("b");
        var got = new List<string>();
        foreach (var client in new[] { a, b })
        {
            foreach (var player in client.players)
            {
                var name = client.name + player.index;
                // Every copy on both clients listens for message 6; the entry is the client's
                // name, the player's index and the payload.
                player.RegisterHandler(6, (behaviour, reader) => got.Add(name + ":" + reader.ReadInt32()));
            }
        }

        // a's Rpc 5 reaches the server, whose handler echoes it as 6; only the copies of a's
        // player, index 0, on the two clients receive it.
        a.localPlayer.Rpc(5, BitConverter.GetBytes(7), 4);
        Assert.True(__Until(() => got.Count == 2));
        Assert.Equal(new[] { "a0:7", "b0:7" }, got.OrderBy(line => line));

        // b may not speak for a's player.
        b.players.First(player => !player.isLocalPlayer).Rpc(5, BitConverter.GetBytes(8), 4);
        // The server's own Rpc that follows reaches only b's copy and becomes the third entry,
        // while b's attempt never arrives.
        __server.Rpc(1, 0, 6, BitConverter.GetBytes(9), 4);
        Assert.True(__Until(() => got.Count == 3));
        // 20 more frames give any late message time to arrive before the count is checked.
        for (var i = 0; i < 20; ++i)
        {
            EngineLoop.Step();
            Thread.Sleep(1);
        }

        Assert.Equal("b0:9", got[2]);
        Assert.Equal(3, got.Count);
    }

    [Fact]
    public void LeavingTellsTheRoom()
    {
        var a = __Join("a");
        var b = __Join("b");
        Assert.True(__Until(() => a.playerCount == 2));
        var destroyed = 0;
        // b's copy of a's player reports its destruction once a leaves.
        b.players.First(player => !player.isLocalPlayer).onDestroy += () => ++destroyed;

        a.Unregister(a.localPlayer.index, null);
        Assert.True(__Until(() => a.localPlayer == null && b.playerCount == 1));
        Assert.Equal(1, destroyed);
        Assert.Equal(1, __server.nodeCount);

        // Shutting b down removes its node from the server and empties b's own side.
        b.Shutdown();
        Assert.True(__Until(() => __server.nodeCount == 0));
        Assert.True(b.localPlayer == null && b.playerCount == 0);
    }

    [Fact]
    public void PracticeRpcArrivesAFrameLaterInOrder()
    {
        // Master handles practice without sockets: Create builds a local and a remote behaviour
        // under this object.
        var master = new GameObject("practice").AddComponent<Master>();
        master.serverPrefab = __Prefab("server");
        master.clientPrefab = __player;
        master.Create();

        var players = master.GetComponentsInChildren<MasterLobbyBehaviour>();
        var local = players.Single(player => player.isLocalPlayer);
        var remote = players.Single(player => !player.isLocalPlayer);
        var got = new List<int>();
        remote.RegisterHandler(5, (behaviour, reader) => got.Add(reader.ReadInt32()));

        // Rpcs are queued: none is handled in the frame that sends them, and both arrive on the
        // next Step in the order they were sent.
        local.Rpc(5, BitConverter.GetBytes(1), 4);
        local.Rpc(5, BitConverter.GetBytes(2), 4);
        Assert.Empty(got);
        EngineLoop.Step();
        Assert.Equal(new[] { 1, 2 }, got);
    }
}

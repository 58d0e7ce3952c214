/*
 * Links a networked lobby player to its on-screen actor and lobby labels, and runs the handshake
 * that sends the player's profile and then marks the player ready. When onStart fires, the local
 * player sends its user id and avatar part names through CmdInit. The Init message handler reads a
 * level, a name and part names and passes them to RpcInit. RpcInit stores them on the client's
 * local or opponent slot, builds an avatar under that slot's transform, then runs __Init. __Init
 * stands the actor, fills the name and level labels, and for the local player starts the coroutine
 * that ends in the ready message. __isStart, set in __Start, decides whether ready shows a replay
 * and whether finish loads the main scene or only marks the client finished.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

public class GameClientPlayer : MasterLobbyBehaviour
{
    public string standTrigger;
    public string startTrigger;

    private GameActor __actor;
    private bool __isStart;
    private Coroutine __wait;

    public GameActor actor
    {
        get
        {
            return __actor;
        }
    }
    /// <summary>
    /// Returns false only when the base copy refuses. Otherwise it reuses an actor already under
    /// the matching slot's transform instead of building one, then re-runs __Init.
    /// </summary>
    public override bool CopyFrom(MasterBehaviour behaviour)
    {
        if (!base.CopyFrom(behaviour))
            return false;

        var client = master as GameClient;
        if (client != null)
        {
            var root = isLocalPlayer ? client.local.transform : client.opponent.transform;
            // With no root transform the actor is cleared, so __Init skips Stand and Attend.
            __actor = root == null ? null : root.GetComponentInChildren<GameActor>();
            __Init();
        }

        return true;
    }

    private void __Start()
    {
        if (isLocalPlayer)
        {
            var userData = GameUserData.instance;
            if (userData != null)
            {
                // The part names are copied into a fresh array. Nothing is sent when there is no
                // GameUserData instance, but __isStart is still set below.
                CmdInit(userData.id, new List<string>(GameAvatarSystem.partNames).ToArray());
            }
        }

        __isStart = true;
    }

    /// <summary>
    /// Handler for onReady. Before start it enables the replay object of the matching lobby slot;
    /// after start it does nothing.
    /// </summary>
    private void __Ready()
    {
        if (!__isStart)
        {
            var clientLobby = GameClientLobby.instance;
            if (clientLobby != null)
            {
                var replay = isLocalPlayer ? clientLobby.local.replay : clientLobby.opponent.replay;
                if (replay != null)
                {
                    replay.SetActive(true);
                }
            }
        }
    }

    /// <summary>
    /// Polls once per frame until the online scene name is set. Before start it also waits while
    /// the client is in Standby. If master is not a GameClient, it sends ready at once.
    /// </summary>
    private IEnumerator __WaitToSceneLoadedComplete()
    {
        var client = master as GameClient;
        if (client != null)
        {
            while (string.IsNullOrEmpty(client.onlineSceneName))
                yield return null;

            if (!__isStart)
            {
                while(client.status == GameClient.Status.Standby)
                    yield return null;

                // Whatever status ended the wait is replaced with Normal.
                client.status = GameClient.Status.Normal;
            }
        }

        SendReadyMessage();
    }

    private void __Init()
    {
        // Subscribed once, so an Init after CopyFrom's init adds no second handler.
        onReady -= __Ready;
        onReady += __Ready;

        var isLocal = isLocalPlayer;

        if (__actor != null)
            __actor.Stand(isLocal);

        var clientLobby = GameClientLobby.instance;
        if(isLocal)
        { 
            if (clientLobby != null)
            {
                var client = master as GameClient;
                if (client != null)
                {
                    if (clientLobby.local.name != null)
                        clientLobby.local.name.text = client.local.name;

                    if (clientLobby.local.level != null)
                        clientLobby.local.level.text = client.local.level.ToString();
                }
            }

            // One wait a player, so a second init sends no second ready.
            if (__wait == null)
                __wait = StartCoroutine(__WaitToSceneLoadedComplete());
        }
        else
        {
            if (clientLobby != null)
            {
                var client = master as GameClient;
                if (client != null)
                {
                    if (clientLobby.opponent.name != null)
                        clientLobby.opponent.name.text = client.opponent.name;

                    if (clientLobby.opponent.level != null)
                        clientLobby.opponent.level.text = client.opponent.level.ToString();
                }
            }

            // Only for the opponent after start: plays the lobby's play trigger and makes the
            // actor attend.
            if (__isStart)
            {
                if (clientLobby != null && clientLobby.play != null && clientLobby.play.animator != null)
                {
                    clientLobby.play.animator.SetTrigger(clientLobby.play.trigger);
                }

                if (__actor != null)
                    __actor.Attend();
            }
        }
    }

    /// <summary>
    /// Handler for the Init message. It reads an Int32 level, a name, an Int32 count, then that
    /// many strings, in that order. A null reader does nothing.
    /// </summary>
    private void __Init(MasterBehaviour behaviour, NetworkReader reader)
    {
        if (reader == null)
            return;

        var level = reader.ReadInt32();
        var name = reader.ReadString();
        var count = reader.ReadInt32();
        // A negative count, or one above the unread byte count, is rejected before the array is
        // allocated.
        if (count < 0 || count > reader.Length - (int)reader.Position)
            return;
        var partNames = new string[count];
        for (int i = 0; i < count; i++)
            partNames[i] = reader.ReadString();

        RpcInit(level, name, partNames);
    }

    /// <summary>
    /// Handler for the Finish message; it reads one boolean and passes it to RpcFinish.
    /// </summary>
    private void __Finish(MasterBehaviour behaviour, NetworkReader reader)
    {
        if (reader == null)
            return;

        RpcFinish(reader.ReadBoolean());
    }

    /* Command */
    private void CmdInit(string id, string[] partNames)
    {
        if (partNames == null)
            return;

        var writer = new NetworkWriter();
        writer.Write(id);
        writer.Write(partNames.Length);
        foreach (var partName in partNames)
            writer.Write(partName);

        var data = writer.ToArray();

        Rpc((short)GameClient.Message.Init, data, data == null ? 0 : data.Length);
    }

    /* Rpc */
    private void RpcInit(int level, string name, string[] partNames)
    {
        var client = master as GameClient;
        if (client != null)
        {
            if (isLocalPlayer)
            {
                client.local.name = name;
                client.local.level = level;
            }
            else
            {
                client.opponent.name = name;
                client.opponent.level = level;
            }

            var avatar = GameAvatarSystem.Create(partNames);
            if (avatar != null)
            {
                __actor = avatar.GetComponent<GameActor>();
                var avatarTransform = avatar.transform;
                if (avatarTransform != null)
                {
                    // With worldPositionStays false the local values are kept, so the avatar sits
                    // at the slot origin after parenting.
                    avatarTransform.localPosition = Vector3.zero;
                    avatarTransform.SetParent(isLocalPlayer ? client.local.transform : client.opponent.transform, false);
                }
            }
        }

        // Runs even if no avatar was built, in which case __actor stays as it was.
        __Init();
    }

    /// <summary>
    /// After start it returns to the main scene. Before start it only sets the client to Finish.
    /// </summary>
    private void RpcFinish(bool isWin)
    {
        if (__isStart)
        {
            var clientMain = GameClientMain.instance;
            if (clientMain != null)
            {
                clientMain.LoadMainScene(null);
            }
        }
        else
        {
            var client = master as GameClient;
            if (client != null)
            {
                client.status = GameClient.Status.Finish;
            }
        }
    }
    
    /// <summary>
    /// Handlers must be registered before any Init or Finish message arrives.
    /// </summary>
    private void Awake()
    {
        RegisterHandler((short)GameClient.Message.Init, __Init);
        RegisterHandler((short)GameClient.Message.Finish, __Finish);
        onStart += __Start;
    }
}

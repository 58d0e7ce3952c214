// The host's part: the lobby scene, built when the code loads it by name (the venue's play button, and after
// every match). GameClientLobby with both players' panels (name, level, stake, score, start and end effects,
// winner and ready marks), the pot, Replay, the finish panel for a left opponent, Back, and the top bar
// (LobbyTop, the sale: LobbyTopPanel). Also the client's player behaviours: GameClientPlayer in the lobby and
// GameClientController (with its drag tuning) in the level.
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Example
{
    public static class LobbyScene
    {
        public const string Name = "Lobby";

        /// <summary>Registers the lobby and gives the client its lobby and match behaviours.</summary>
        public static void Register(GameClient client)
        {
            SceneManager.RegisterScene(Name, () => Build());
            client.offlineSceneName = Name;
            GameObject prefabs = Make.Root("MatchPrefabs", false);
            Object.DontDestroyOnLoad(prefabs);
            client.clientPrefab = Make.Node<GameClientPlayer>("GameClientPlayer", prefabs.transform, false);
            client.gamePrefab = ControllerPrefab(prefabs.transform);
        }

        /// <summary>The client's player in a match, with the drag tuning of the level's HUD.</summary>
        public static GameClientController ControllerPrefab(Transform prefabs)
        {
            GameClientController controller = Make.Node<GameClientController>("GameClientController", prefabs, false);
            // The catcher stands this far in front of the thrower (the catcher faces away from the hoop).
            controller.cacherOffset = new Vector3(0f, 0f, -1.5f);
            // Pixels a drag needs: up for a shot or a jump, down for a squat; sideways for a move.
            controller.verticalThreshold = new Vector2(30f, 30f);
            controller.horizontalThreshold = 30f;
            controller.playerOffset = 0.2f;
            controller.squatBreakTime = 1f;
            controller.jumpBreakTime = 1.5f;
            return controller;
        }

        public static GameClientLobby Build()
        {
            GameObject root = Make.Root("Lobby");
            GameClientLobby lobby = root.AddComponent<GameClientLobby>();
            Transform t = root.transform;

            GameResources resources = Make.Node<GameResources>("Purse", t);
            resources.smoothTime = 0.3f;
            resources.maxSpeed = 1000000f;
            resources.money = Make.Text("Money", resources.transform, "0");
            resources.gold = Make.Text("Gold", resources.transform, "0");
            resources.resources = new[]
            {
                new GameResources.Resource { name = "K", threshold = 100000, digit = 100 },
                new GameResources.Resource { name = "M", threshold = 100000000, digit = 100 },
            };
            lobby.resources = resources;

            lobby.local = Side("Local", t);
            lobby.opponent = Side("Opponent", t);
            lobby.money = Make.Text("Pot", t, "0");
            lobby.play = LevelScene.Style<AnimatorStyle>("Play", t, "VS");
            lobby.set = LevelScene.Style<AnimatorStyle>("Set", t, "Match over");

            lobby.replay = Make.Button("Replay", t, lobby, "Replay").gameObject;
            lobby.replay.SetActive(false);
            lobby.finish = Panel("Finish", t, "Your opponent has left");
            Make.Button("Back", lobby.finish.transform, lobby, "Back");
            Make.Button("Back", t, lobby, "Back");

            GameObject fail = Panel("NotEnoughMoney", t, "Not enough money to play again");
            GameObject upgrade = Panel("LevelUp", t, "Level up!");
            lobby.onFail.AddPersistentListener(fail, "SetActive", "true");
            lobby.onUpgrade.AddPersistentListener(upgrade, "SetActive", "true");

            LobbyTopPanel.Build(t);
            root.SetActive(true);
            return lobby;
        }

        static GameClientLobby.Player Side(string name, Transform parent)
        {
            Transform t = Make.Node(name, parent).transform;
            GameClientLobby.Player player = new GameClientLobby.Player
            {
                image = Make.Image("Portrait", t, "portrait"),
                name = Make.Text("Name", t),
                level = Make.Text("Level", t),
                money = Make.Text("Stake", t),
                score = Make.Text("Score", t),
                start = LevelScene.Style<AnimatorStyle>("Start", t, "Ready!"),
                end = LevelScene.Style<AnimatorStyle>("End", t, "Takes the pot"),
                win = Make.Text("Winner", t, "WINNER").gameObject,
                replay = Make.Text("Again", t, "Ready again").gameObject,
            };
            player.win.SetActive(false);
            player.replay.SetActive(false);
            return player;
        }

        static GameObject Panel(string name, Transform parent, string text)
        {
            GameObject panel = Make.Text(name, parent, text).gameObject;
            panel.SetActive(false);
            Make.Button("Close", panel.transform, panel, "SetActive", "false");
            return panel;
        }
    }
}

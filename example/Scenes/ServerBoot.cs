// The host's part: the match server's object as its first scene would hold it (GameServerMain, GameServer
// with the challenge and tournament stage lists, GameServerData with positions, backboard items and score
// levels, the GameServerController prefab with its tuning), pointed at loopback and the back end.
using UnityEngine;

namespace Example
{
    public static class ServerBoot
    {
        /// <summary>Seconds of the "ready" countdown before the first shot.</summary>
        public const int StartTime = 3;

        public static GameServer Build()
        {
            GameObject prefabs = Make.Root("Prefabs", false);
            Object.DontDestroyOnLoad(prefabs);

            GameObject root = Make.Root("GameServer", false);
            GameServer server = root.AddComponent<GameServer>();
            server.port = Settings.port;
            server.startTime = StartTime;
            server.serverPrefab = ControllerPrefab(prefabs.transform);
            // money (fee), experience, time (s), score to pass; players per room
            server.challengeInfos = new[]
            {
                Stage(100, 50, 60, 10),
                Stage(5000, 200, 90, 30),
            };
            server.tournamentInfos = new[]
            {
                Stage(100, 80, 90, 10),
                Stage(10000, 300, 120, 30),
            };
            root.AddComponent<GameServerMain>();
            GameServerData data = root.AddComponent<GameServerData>();
            data.url = Settings.backend + "/server";
            // The parts' stats, the same asset the client is built with.
            data.database = Make.Asset<GameDatabase>("gamedata", "GameDatabase");
            Fill(data);
            Object.DontDestroyOnLoad(root);
            root.SetActive(true);
            Debug.Log("Match server on " + Settings.address + ":" + Settings.port + ", back end " + data.url);
            return server;
        }

        static GameSceneInfo Stage(int money, int experience, int time, int score)
        {
            return new GameSceneInfo(new GameSceneData { money = money, experience = experience, time = time, score = score }, 2);
        }

        /// <summary>
        /// The shooting positions (their order is the level scene's GameScene.positions), the backboard
        /// items and the score that moves a player to the next depth; practice uses the same on the client.
        /// </summary>
        public static void Fill(GameServerData data)
        {
            data.positions = new GameServerData.Position[LevelScene.Positions.Length];
            for (int i = 0; i < data.positions.Length; i++)
            {
                int depth = i / 3;
                data.positions[i] = new GameServerData.Position
                {
                    depth = depth,
                    score = depth < 2 ? 2 : 3,
                    time = 1f + depth * 0.1f,
                    offset = 0.004f,
                    // x: the sideways clamp; y..yMax: the weakest and the strongest throw (1 is on target)
                    range = new Rect(-0.5f, 0.5f, 1f, 1f),
                };
            }
            data.backboardItems = new[]
            {
                new GameServerData.BackboardItem { score = 2, probability = 0.3f },
                new GameServerData.BackboardItem { score = 5, probability = 0.1f },
            };
            data.scoreLevels = new[] { 6, 14 };
        }

        /// <summary>The server-side player behaviour with the match tuning.</summary>
        public static GameServerController ControllerPrefab(Transform prefabs)
        {
            GameServerController controller = Make.Node<GameServerController>("GameServerController", prefabs, false);
            controller.holdRate = 0.2f;
            controller.catchRate = 0.7f;
            controller.jumpTime = 0.1f;
            controller.shootStartTime = 0.1f;
            controller.shootEndTime = 0.7f;
            controller.critRate = 0.1f;
            controller.critReward = 2f;
            controller.powerReward = 1.5f;
            controller.powerNormalLoss = 0.02f;
            controller.powerFireLoss = 0.1f;
            controller.powerNormalGrowth = 0.25f;
            controller.powerNetGrowth = 0.4f;
            controller.accuracy = 0.06f;
            controller.moveTime = 0.2f;
            return controller;
        }
    }
}

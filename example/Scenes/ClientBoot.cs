// The host's part: the client's first scene, as Unity would load it. Its kept boot object holds GameClientMain
// (the back end's url, the asset and scene lists, the scene names, the loading screen), the practice Master,
// GameClient (the match server's address), GameUserData and GameServerData (the back end; the part database),
// TalkingData and the debug Console (the channel has a kept object of its own); the scenes the code loads by
// name are registered here.
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Example
{
    public static class ClientBoot
    {
        /// <summary>The asset list (data folder root) and the venue scenes' list, as GameClientMain reads them.</summary>
        public const string AssetList = "Data";
        public const string SceneList = "Scenes/Scenes";
        /// <summary>The first venue: fetched at start-up, the tutorial's and practice's level.</summary>
        public const string FirstScene = "Play.unity";
        public const string MainSceneName = "Main";

        /// <summary>Builds the first scene; the client starts on the next frame (GameClientMain.Start).</summary>
        public static GameObject Build()
        {
            SceneManager.RegisterScene(MainSceneName, MainScene.Build);
            LevelScene.Register();

            GameObject root = Make.Root("Client", false);
            Type channel = typeof(Channel).Assembly.GetType(Settings.channel);
            if (channel == null || !typeof(Channel).IsAssignableFrom(channel))
            {
                throw new ArgumentException("no channel " + Settings.channel);
            }
            // The channel keeps its own object: its SDK answers it by name, with method names that
            // GameClientMain and GameUserData use too.
            GameObject channelObject = Make.Root("Channel", false);
            if (channelObject.AddComponent(channel) is ChannelGameComb comb)
            {
                comb.goods = GameCombGoods();
            }
            channelObject.SetActive(true);
            root.AddComponent<DontDestroyOnLoadBehaviour>();

            GameClientMain main = root.AddComponent<GameClientMain>();
            main.url = Settings.backend;
            main.path = AssetList;
            main.scenePath = SceneList;
            main.firstSceneName = FirstScene;
            main.mainSceneName = MainSceneName;
            main.lobbySceneName = LobbyScene.Name;
            main.timeout = 10f;

            // GameClient requires a Master: that first one is the in-process master of practice.
            GameClient client = root.AddComponent<GameClient>();
            client.address = Settings.address;
            client.port = Settings.port;
            client.startTime = 2f;
            client.endTime = 2f;
            // The players' actors are kept under these slots between the level and the lobby.
            client.local.transform = Make.Node("Local", root.transform, false).transform;
            client.opponent.transform = Make.Node("Opponent", root.transform, false).transform;
            LobbyScene.Register(client);
            PracticePrefabs.Build(root.GetComponent<Master>());

            string[] starter = { "ball_classic", "hair_short", "shirt_blue", "pants_black", "shoes_white" };
            GameUserData user = root.AddComponent<GameUserData>();
            user.url = Settings.backend + "/user";
            user.timeout = 10f;
            user.defaultPartNames = starter;
            user.defaultUsedPartNames = starter;
            user.defaultSelectedGroupNames = new string[0];

            GameServerData server = root.AddComponent<GameServerData>();
            server.url = Settings.backend + "/server";
            server.database = Make.Asset<GameDatabase>("gamedata", "GameDatabase");
            ServerBoot.Fill(server);

            root.AddComponent<TalkingData>();
            Make.Node<global::Console>("Console", root.transform, false).gameObject.SetActive(Settings.console);
            main.progressbarInfo = LoadingScreen(root.transform);

            root.SetActive(true);
            return root;
        }

        /// <summary>
        /// GameComb's products, one per billing index of the back end's paid goods (GameUserData.Good.index):
        /// 0-5 money, 6-9 gold, 10-14 gift packs, 15-23 level packs; prices in fen.
        /// </summary>
        static ChannelGameComb.Good[] GameCombGoods()
        {
            int[] fen = { 100, 600, 1200, 3000, 6800, 12800, 600, 1800, 3000, 6800, 600, 1200, 1800, 3000, 600, 100, 200, 600, 600, 1200, 1800, 3000, 6800, 100 };
            ChannelGameComb.Good[] goods = new ChannelGameComb.Good[fen.Length];
            for (int i = 0; i < fen.Length; i++)
            {
                goods[i] = new ChannelGameComb.Good { payMoney = fen[i], productName = "good " + i, orderId = "G" + i.ToString("D3"), extraData = i.ToString() };
            }
            return goods;
        }

        /// <summary>The loading screen over every scene: what start-up does, the bar and its percentage, a tip, a spinner.</summary>
        static GameClientMain.ProgressbarInfo LoadingScreen(Transform parent)
        {
            Transform canvas = Make.Node<Canvas>("LoadingCanvas", parent).transform;
            GameObject loading = Make.Node("Loading", canvas);
            loading.AddComponent<UIDepth>().order = 100;
            Make.Image("Background", loading.transform, "loading_background");
            GameClientMain.ProgressbarInfo info = new GameClientMain.ProgressbarInfo
            {
                root = loading,
                unzip = Make.Text("Unzip", loading.transform, "Unpacking resources").gameObject,
                downloadResources = Make.Text("DownloadResources", loading.transform, "Updating resources").gameObject,
                downloadScene = Make.Text("DownloadScene", loading.transform, "Downloading the venue").gameObject,
                load = Make.Text("Load", loading.transform, "Loading").gameObject
            };
            foreach (GameObject step in new[] { info.unzip, info.downloadResources, info.downloadScene, info.load })
            {
                step.SetActive(false);
            }
            Make.Image("Frame", loading.transform, "progressbar_frame");
            info.instance = Make.Node<Progressbar>("Progressbar", loading.transform);
            info.instance.gameObject.AddComponent<Image>().sprite = Make.Sprite("progressbar");
            info.instance.smoothTime = 0.1f;
            info.instance.maxSpeed = 10f;
            info.text = Make.Text("Percent", loading.transform, "0%");
            LoadingTips tips = Make.Node<LoadingTips>("Tips", loading.transform);
            Make.Set(tips, "TipsText", tips.gameObject.AddComponent<Text>());
            Make.Image("Spinner", loading.transform, "loading_ball").gameObject.AddComponent<LoadingRotation>().quate = 180f;
            return info;
        }
    }
}

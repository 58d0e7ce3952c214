// The host's part: the main scene, built when the code loads it by name. A camera, and on the canvas: the menu
// (GameClientMenu, its sign-in listeners and the Challenge, Tournament, Practice and Guide buttons), the venue
// list (VenueList), the player panel (PlayerRank, GameResources), the menu's panels (MenuPanels, with UIManager),
// the sounds (SoundsManager, RandomSounds), a slider and scrollbar kept together (SliderControl) and the exit button.
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Example
{
    public static class MainScene
    {
        public static void Build()
        {
            GameObject root = Make.Root("Main", false);
            Make.Node<Camera>("Main Camera", root.transform, false).gameObject.tag = "MainCamera";
            Transform canvas = Make.Node<Canvas>("Canvas", root.transform).transform;

            GameClientMenu menu = Make.Node<GameClientMenu>("Menu", canvas);
            menu.databaseAssetBundleName = "scenedata";
            menu.databaseAssetName = "GameSceneDatabase";
            menu.onLogin = new UnityEvent();
            menu.onFail = new UnityEvent();
            GameObject home = Make.Node("Home", menu.transform);
            home.SetActive(false);
            Make.Button("Challenge", home.transform, menu, "PlayChallenge");
            Make.Button("Tournament", home.transform, menu, "PlayTournament");
            Make.Button("Practice", home.transform, menu, "Practice");
            Make.Button("Guide", home.transform, menu, "GuideChallenge");
            Make.Button("GuideTournament", home.transform, menu, "GuideTournament");

            PlayerRank rank = PlayerPanel(canvas);
            SoundsManager sounds = Sounds(canvas);

            // A user past the tutorial gets the menu, the panel's rank and name, and the cheer of signing in.
            menu.onLogin.AddPersistentListener(home, "SetActive", "true");
            menu.onLogin.AddPersistentListener(rank, "Rank");
            menu.onLogin.AddPersistentListener(sounds, "OnLine_reciv");

            VenueList.Build(canvas);
            MenuPanels.Build(canvas);
            // Escape (UIManager.Update) and the exit button end the program through the channel.
            Make.Button("ExitGame", canvas, canvas.GetComponentInChildren<UIManager>(true), "OnClick_ExitGame");
            root.SetActive(true);
        }

        /// <summary>Level (twice, as the art has it), name, experience bar and count, money and gold with suffixes.</summary>
        static PlayerRank PlayerPanel(Transform canvas)
        {
            GameObject panel = Make.Node("PlayerPanel", canvas);
            PlayerRank rank = panel.AddComponent<PlayerRank>();
            Make.Set(rank, "PlayerRankText", Make.Text("Rank", panel.transform, "0"));
            Make.Set(rank, "PlayerPanelText", Make.Text("Level", panel.transform, "0"));
            Make.Set(rank, "PlayerName", Make.Text("Name", panel.transform));
            Make.Set(rank, "PlayerExe", Make.Node<Slider>("Experience", panel.transform));
            Make.Set(rank, "PlayerPanelNExe", Make.Text("ExperienceText", panel.transform));
            GameResources resources = panel.AddComponent<GameResources>();
            resources.smoothTime = 0.3f;
            resources.maxSpeed = 1000000f;
            resources.money = Make.Text("Money", panel.transform, "0");
            resources.gold = Make.Text("Gold", panel.transform, "0");
            resources.resources = new[]
            {
                new GameResources.Resource { name = "K", threshold = 100000, digit = 100 },
                new GameResources.Resource { name = "M", threshold = 100000000, digit = 100 }
            };
            return rank;
        }

        /// <summary>The menu's sound source and clips, and a crowd that cheers now and then when the menu opens.</summary>
        static SoundsManager Sounds(Transform canvas)
        {
            GameObject go = Make.Node("Sounds", canvas, false);
            SoundsManager sounds = go.AddComponent<SoundsManager>();
            Make.Set(sounds, "UIAudio", go.AddComponent<AudioSource>());
            sounds.Sounds_ButtonBuilt = Clip("button");
            sounds.OpenTurntable = Clip("turntable_open");
            sounds.StartTurntable = Clip("turntable_start");
            sounds.LoopTurntable = Clip("turntable_loop");
            sounds.EndTurntable = Clip("turntable_end");
            sounds.OpenAvtar = Clip("avatar_open");
            sounds.ExitAvtar = Clip("avatar_exit");
            sounds.OnLine = Clip("online_cheer");
            sounds.OpBackage = Clip("bag_open");

            GameObject crowd = Make.Node("Crowd", canvas, false);
            crowd.AddComponent<AudioSource>().clip = Clip("crowd");
            RandomSounds random = crowd.AddComponent<RandomSounds>();
            random.max = 10;
            random.min = 2;

            GameObject pair = Make.Node("SliderControl", canvas);
            SliderControl control = pair.AddComponent<SliderControl>();
            Slider slider = Make.Button("Slider", pair.transform, control, "OnClick_Slider").gameObject.AddComponent<Slider>();
            Scrollbar scrollbar = Make.Button("Scrollbar", pair.transform, control, "OnClick_ScrollBar").gameObject.AddComponent<Scrollbar>();
            Make.Set(control, "slider", slider);
            Make.Set(control, "scrollbar", scrollbar);
            return sounds;
        }

        static AudioClip Clip(string name)
        {
            return new AudioClip { name = name };
        }
    }
}

// The host's part: the venues' level scene, built when a venue's scene is loaded. The court (GameScene with
// its shooting positions, the target, the top and bottom triggers, Basket, GameBackboard, the net, the floor
// and the camera) and the HUD (GameLevel: drag area with RectTransformDragHandler, GameController for double
// taps and LineDrawer, slider and handle, power bar, score styles, timer, start, win and lose, the gift offer
// with SceneGifs and SceneGiftsPay).
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Example
{
    /// <summary>
    /// Builds a venue's level in code under two roots. The court holds the physics objects and
    /// GameScene's references, and the HUD holds GameLevel and its wiring.
    /// </summary>
    public static class LevelScene
    {
        /// <summary>The venues' scene names: each is a scene bundle of that name (see StreamingAssets).</summary>
        public static readonly string[] Venues = { "Play", "Street" };

        /// <summary>Where the shots are taken from, three per depth (GameServerData's positions in the same order).</summary>
        public static readonly Vector3[] Positions =
        {
            new Vector3(0f, 0f, -4f), new Vector3(-3f, 0f, -3f), new Vector3(3f, 0f, -3f),
            new Vector3(0f, 0f, -6f), new Vector3(-4.5f, 0f, -4.5f), new Vector3(4.5f, 0f, -4.5f),
            new Vector3(0f, 0f, -8f), new Vector3(-6f, 0f, -5.5f), new Vector3(6f, 0f, -5.5f),
        };

        /// <summary>The hoop's centre, which the balls are thrown at.</summary>
        public static readonly Vector3 Hoop = new Vector3(0f, 3.05f, 0f);

        /// <summary>The tag of the floor: a ball that lands there has ended (GameClientBall.finishTag).</summary>
        public const string FloorTag = "Ground";

        /// <summary>Height in pixels of the shot slider (the drag that reaches its handle is a clean shot).</summary>
        public const float SliderHeight = 400f;

        public static void Register()
        {
            foreach (string venue in Venues)
            {
                // Each lambda captures its own copy of the name, so the scene registered as
                // "Street" builds Street.
                string name = venue;
                SceneManager.RegisterScene(name, () => Build(name));
            }
        }

        public static GameLevel Build(string venue)
        {
            // The court is filled in before the HUD exists. GuideObjects then gets both, and both
            // roots are set active only at the end, after every reference is wired.
            GameObject court = Make.Root("Court", false);
            Court(court.transform, venue);
            GameObject level = Make.Root("Level");
            GameLevel hud = Hud(level.transform);
            GuideObjects.Build(hud, court.GetComponent<GameScene>());
            court.SetActive(true);
            level.SetActive(true);
            return hud;
        }

        static void Court(Transform root, string venue)
        {
            GameScene scene = root.gameObject.AddComponent<GameScene>();
            scene.width = 640;
            // A node named after the venue, such as "Play", sits under the court root.
            Make.Node(venue, root, false);

            Camera camera = Make.Node<Camera>("Camera", root, false);
            camera.gameObject.tag = "MainCamera";
            // The camera sits 11 units in front of the hoop's base and 3 up, farther out than the
            // farthest shooting position at z -8.
            camera.transform.localPosition = new Vector3(0f, 3f, -11f);
            camera.gameObject.AddComponent<Animator>();

            // One rubber material with bounciness 0.5 is shared by the floor, the rim and the
            // backboard.
            PhysicMaterial rubber = new PhysicMaterial { name = "Rubber", bounciness = 0.5f };
            BoxCollider floor = Make.Node<BoxCollider>("Floor", root, false);
            floor.gameObject.tag = FloorTag;
            // The floor is 0.2 thick and centred at y -0.1, so its top is at y 0, the height of
            // the shooting positions; it spans 40 by 40.
            floor.transform.localPosition = new Vector3(0f, -0.1f, 0f);
            floor.size = new Vector3(40f, 0.2f, 40f);
            floor.material = rubber;

            Transform hoop = Make.Node("Hoop", root, false).transform;
            hoop.localPosition = Hoop;
            // The target sits at the hoop's own origin, which is Hoop, (0, 3.05, 0).
            scene.target = Make.Node("Target", hoop, false).transform;
            // The top trigger is 0.15 above the centre and the bottom one 0.3 below, at world
            // heights 3.2 and 2.75, so a ball falling through the ring crosses top before bottom.
            scene.top = Trigger("Top", hoop, 0.15f);
            scene.bottom = Trigger("Bottom", hoop, -0.3f);
            Basket basket = Make.Node<Basket>("Basket", hoop, false);
            basket.segment = 12;
            basket.radius = 0.23f;
            basket.width = 0.03f;
            basket.height = 0.03f;
            basket.material = rubber;
            scene.net = Make.Node<Cloth>("Net", hoop, false);

            BoxCollider board = Make.Node<BoxCollider>("Backboard", hoop, false);
            // The backboard is 0.45 above and 0.38 behind the hoop's centre on the positive z
            // side, away from the shooting positions at negative z.
            board.transform.localPosition = new Vector3(0f, 0.45f, 0.38f);
            board.size = new Vector3(1.8f, 1.05f, 0.05f);
            board.material = rubber;
            // A Renderer is added before GameBackboard, whose textures then hold the default and
            // the two named alternatives.
            board.gameObject.AddComponent<Renderer>();
            scene.backboard = board.gameObject.AddComponent<GameBackboard>();
            scene.backboard.defaultTexture = new Texture { name = "Backboard" };
            scene.backboard.textures = new[] { new Texture { name = "Backboard+2" }, new Texture { name = "Backboard+5" } };

            Transform positions = Make.Node("Positions", root, false).transform;
            scene.positions = new GameScene.Position[Positions.Length];
            // Nine nodes P0 to P8 follow the order of Positions; index 3, for example, is "P3" at
            // (0, 0, -6) with trigger "Position3".
            for (int i = 0; i < Positions.Length; i++)
            {
                Transform position = Make.Node("P" + i, positions, false).transform;
                position.localPosition = Positions[i];
                scene.positions[i] = new GameScene.Position { transform = position, trigger = "Position" + i };
            }
            // The local and opponent finish spots are two units apart, one on each side of the
            // centre line at z -3.
            scene.local = Make.Node("LocalFinish", root, false).transform;
            scene.local.localPosition = new Vector3(-1f, 0f, -3f);
            scene.opponent = Make.Node("OpponentFinish", root, false).transform;
            scene.opponent.localPosition = new Vector3(1f, 0f, -3f);
        }

        /// <summary>
        /// A flat box, 0.3 by 0.06 by 0.3, is centred on the hoop's axis at the given height and
        /// marked as a trigger.
        /// </summary>
        static BoxCollider Trigger(string name, Transform hoop, float height)
        {
            BoxCollider trigger = Make.Node<BoxCollider>(name, hoop, false);
            trigger.transform.localPosition = new Vector3(0f, height, 0f);
            trigger.size = new Vector3(0.3f, 0.06f, 0.3f);
            trigger.isTrigger = true;
            return trigger;
        }

        static GameLevel Hud(Transform root)
        {
            GameLevel level = root.gameObject.AddComponent<GameLevel>();
            // The "Ready..." text and the HUD root both start hidden, so nothing under HUD shows
            // until it is activated.
            level.start = Make.Text("Start", root, "Ready...").gameObject;
            level.start.SetActive(false);
            GameObject hud = Make.Node("HUD", root);
            hud.SetActive(false);
            level.root = hud;
            Transform t = hud.transform;

            // Each side is its own hidden group with a name, a score starting at "0" and an image.
            level.local = Side("Local", t);
            level.opponent = Side("Opponent", t);
            // GameLevel appends the venue's admission.
            level.money = Make.Text("Fee", t, "Fee: ");
            level.timer = Make.Text("Timer", t);
            // The timer starts hidden, and Quit calls the level's own "Quit".
            level.timer.gameObject.SetActive(false);
            Make.Button("Quit", t, level, "Quit");

            level.info.root = Make.Node("Info", t);
            level.info.root.SetActive(false);
            // The slider is 40 wide and SliderHeight tall, and its handle is a "<" text under it.
            level.info.slider = Make.Node<Slider>("Slider", level.info.root.transform);
            ((RectTransform)level.info.slider.transform).sizeDelta = new Vector2(40f, SliderHeight);
            level.info.handle = (RectTransform)Make.Text("Handle", level.info.slider.transform, "<").transform;
            GameObject power = Make.Node("Power", level.info.root.transform);
            level.info.power.root = power;
            level.info.power.progressbar = Make.Node<Progressbar>("Bar", power.transform);
            GameObject fire = Make.Text("Fire", power.transform, "POWER!").gameObject;
            fire.SetActive(false);
            // Enabling and disabling the power part show and hide the Fire text through persistent
            // listeners with the string arguments "true" and "false".
            level.info.power.onEnable.AddPersistentListener(fire, "SetActive", "true");
            level.info.power.onDisable.AddPersistentListener(fire, "SetActive", "false");

            level.controller.root = Make.Node("Controller", t);
            level.controller.root.SetActive(false);
            GameObject drag = Make.Node("Drag", level.controller.root.transform);
            RectTransform area = (RectTransform)drag.transform;
            // Anchors from 0 to 1 with a zero size delta stretch Drag over the whole controller
            // area.
            area.anchorMin = Vector2.zero;
            area.anchorMax = Vector2.one;
            area.sizeDelta = Vector2.zero;
            RectTransformDragHandler handler = drag.AddComponent<RectTransformDragHandler>();
            handler.scale = Vector2.one;
            // The aim node starts hidden and is the target the drag handler moves.
            GameObject aim = Make.Node("Aim", drag.transform, false);
            aim.SetActive(false);
            handler.target = aim.transform;
            level.controller.rectTransformDragHandler = handler;
            level.controller.gameController = drag.AddComponent<GameController>();
            level.controller.gameController.clickTime = 0.3f;
            drag.AddComponent<LineDrawer>().count = 8;

            level.swish = Style<ScoreStyle>("Swish", t, "Swish! +");
            level.normal = Style<ScoreStyle>("Normal", t, "Goal! +");
            level.rebound = Style<ScoreStyle>("Rebound", t, "Backboard! +");
            foreach (ScoreStyle style in new[] { level.swish, level.normal, level.rebound })
            {
                // Each score style gets a Score text inside its Label, which Style has already
                // made; the text stays hidden with the label until the animator shows it.
                style.text = Make.Text("Score", style.transform.Find("Label"));
            }
            level.crit = Style<AnimatorStyle>("Crit", t, "Critical!");
            level.reset = Style<AnimatorStyle>("Reset", t, "Switch!");
            level.jumpBlock = Style<AnimatorStyle>("JumpBlock", t, "Blocked!");
            level.squatBlock = Style<AnimatorStyle>("SquatBlock", t, "Stolen!");

            GameObject win = Panel("Win", root, "You win!");
            GameObject lose = Panel("Lose", root, "You lose");
            GameObject gifts = Gifts(root);
            // Winning and losing each show their own panel, and both also show the gift offer.
            level.win.AddPersistentListener(win, "SetActive", "true");
            level.win.AddPersistentListener(gifts, "SetActive", "true");
            level.lose.AddPersistentListener(lose, "SetActive", "true");
            level.lose.AddPersistentListener(gifts, "SetActive", "true");
            return level;
        }

        static GameLevel.Player Side(string name, Transform parent)
        {
            GameObject root = Make.Node(name, parent);
            root.SetActive(false);
            return new GameLevel.Player
            {
                root = root,
                name = Make.Text("Name", root.transform),
                score = Make.Text("Score", root.transform, "0"),
                image = Make.Image("Image", root.transform, "player"),
            };
        }

        /// <summary>A style whose animator shows its Label for a moment when its trigger is set.</summary>
        public static T Style<T>(string name, Transform parent, string label) where T : AnimatorStyle
        {
            // The style gets its own Animator with two states: Idle, and Show. Show is entered on
            // the "Show" trigger, lasts 1.5, then goes back to Idle, and lists "Label" to show.
            T style = Make.Node<T>(name, parent);
            Animator animator = style.gameObject.AddComponent<Animator>();
            animator.states = new[]
            {
                new Animator.State { name = "Idle" },
                new Animator.State { name = "Show", triggers = new[] { "Show" }, length = 1.5f, next = "Idle", show = new[] { "Label" } },
            };
            style.animator = animator;
            style.trigger = "Show";
            // The label starts hidden, so the style shows nothing until its trigger is set.
            Make.Text("Label", style.transform, label).gameObject.SetActive(false);
            return style;
        }

        static GameObject Panel(string name, Transform parent, string text)
        {
            // The panel is a single text, hidden until a win or a loss turns it on.
            GameObject panel = Make.Text(name, parent, text).gameObject;
            panel.SetActive(false);
            return panel;
        }

        /// <summary>The gift pack offered after the match: buy it, or close the offer to leave the level.</summary>
        static GameObject Gifts(Transform parent)
        {
            // The panel and the pack are linked through fields that Make.Set fills by name: the
            // pay script holds the gifts script, which holds the panel and the pack.
            GameObject panel = Make.Image("Gifts", parent).gameObject;
            panel.SetActive(false);
            SceneGifs gifs = panel.AddComponent<SceneGifs>();
            GameObject pack = Make.Image("Pack", panel.transform).gameObject;
            pack.AddComponent<TypeID>();
            SceneGiftsPay pay = pack.AddComponent<SceneGiftsPay>();
            Make.Set(pay, "sceneGifts", gifs);
            Make.Set(gifs, "GiftsPanel", panel);
            Make.Set(gifs, "GiftsGroup", pack.transform);
            // Buy calls the pack's Pay_btn, and Close calls OnClick_CloseGiftsPanel on the gifts
            // script.
            Make.Button("Buy", panel.transform, pay, "Pay_btn");
            Make.Button("Close", panel.transform, gifs, "OnClick_CloseGiftsPanel");
            return panel;
        }
    }
}

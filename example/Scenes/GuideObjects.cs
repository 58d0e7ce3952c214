// The host's part: the tutorial's objects in the venues' level scene, as a designer lays them out. The guide
// (GameGuide, inactive until GameClientMenu starts a phase) with its tuning and both actors' parts, the court's
// anchors it puts the actors on, its hint animators (the challenge and tournament prompts, the miss) and the
// Next buttons, which also show the HUD and its drag area the guide plays on.
using UnityEngine;

namespace Example
{
    public static class GuideObjects
    {
        /// <summary>Goals the challenge phase asks for.</summary>
        public const int GoalCount = 3;

        /// <summary>The shooting position the guide throws from (its camera trigger and its GameServerData range).</summary>
        public const int PositionIndex = 0;

        public static GameGuide Build(GameLevel level, GameScene scene)
        {
            GameObject root = Make.Node("Guide", level.transform);
            root.SetActive(false);
            GameGuide guide = root.AddComponent<GameGuide>();
            level.guide = guide;

            // The thrower stands on the position's spot; the catcher between it and the hoop; the other
            // player watches the challenge from the side.
            Transform spot = scene.positions[PositionIndex].transform;
            Vector3 shooter = LevelScene.Positions[PositionIndex];
            Vector3 toHoop = LevelScene.Hoop - shooter;
            toHoop.y = 0f;
            guide.challenge.local = spot;
            guide.challenge.opponent = Anchor("GuideBench", scene.transform, new Vector3(-2.5f, 0f, -6f));
            guide.tournament.player = spot;
            guide.tournament.catcher = Anchor("GuideCatcher", scene.transform, shooter + toHoop.normalized * 1.5f);

            guide.challenge.goalCount = GoalCount;
            guide.challenge.next = Hint("ChallengeHint", root.transform, level, guide, "Swipe up to the marker to shoot",
                "Press Next, then swipe up and let go at the marker. Score " + GoalCount + " goals, then press Next.");
            guide.challenge.fail = LevelScene.Style<AnimatorStyle>("Miss", root.transform, "Missed! Try again");
            guide.tournament.next = Hint("TournamentHint", root.transform, level, guide, "Your move",
                "Next, swipe up: the catcher blocks. Next, swipe sideways, then up and score: the roles swap. " +
                "Next, swipe up to block. Swipe down to steal, twice. Double-tap a side to turn. Next to finish.");
            guide.tournament.next.gameObject.SetActive(false);
            guide.challenge.next.gameObject.SetActive(false);

            guide.positionIndex = PositionIndex;
            guide.shootTime = 0.3f;
            guide.breakTime = 1f;
            guide.jumpTime = 1f;
            guide.catchTime = 1f;
            guide.throwTime = 1f;
            guide.turnTime = 1f;
            guide.moveTime = 1.2f;
            guide.actionThreshold = 30f * 30f;
            // The same shot as a match's from this position (ServerBoot's GameServerData and GameServerController):
            // a drag to the marker, half the slider, throws on target.
            guide.offset = 0.004f;
            guide.range = new Rect(-0.5f, 0.5f, 1f, 1f);
            guide.accuracy = 0.06f;
            guide.localPartNames = new[] { "ball_classic", "hair_short", "shirt_blue", "pants_black", "shoes_white" };
            guide.opponentPartNames = new[] { "ball_classic", "hair_long", "shirt_red", "pants_white", "shoes_red", "band_red" };
            return guide;
        }

        static Transform Anchor(string name, Transform court, Vector3 position)
        {
            Transform anchor = Make.Node(name, court, false).transform;
            anchor.localPosition = position;
            return anchor;
        }

        /// <summary>A prompt: its animator flashes the line on each of the guide's triggers; Next shows the HUD and steps the guide.</summary>
        static AnimatorStyle Hint(string name, Transform parent, GameLevel level, GameGuide guide, string line, string tip)
        {
            AnimatorStyle hint = LevelScene.Style<AnimatorStyle>(name, parent, line);
            Make.Text("Tip", hint.transform, tip);
            UnityEngine.UI.Button next = Make.Button("Next", hint.transform, level.root, "SetActive", "true");
            next.onClick.AddPersistentListener(level.controller.root, "SetActive", "true");
            next.onClick.AddPersistentListener(guide, "Next");
            return hint;
        }
    }
}

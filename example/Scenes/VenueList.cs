// The host's part: the main menu's venue list. A horizontal carousel (ScrollRect with GameScrollRectHandler)
// whose content holds the inactive SceneStyle template the menu copies once per stage of the match server:
// picture, prize, admission, players, time and score, the download part (button and progress bar), the mode
// marks and the play button. The menu's Challenge and Tournament buttons fill it; Back empties it.
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
    public static class VenueList
    {
        /// <summary>Builds this part of the main scene under the scene's canvas and wires the menu to it.</summary>
        public static void Build(Transform canvas)
        {
            GameClientMenu menu = canvas.GetComponentInChildren<GameClientMenu>(true);
            GameObject venues = Make.Node("Venues", canvas);
            ScrollRect scroll = venues.AddComponent<ScrollRect>();
            scroll.vertical = false;
            GameScrollRectHandler handler = venues.AddComponent<GameScrollRectHandler>();
            handler.axis = RectTransform.Axis.Horizontal;
            handler.cellSize = 300f;
            handler.smoothTime = 0.2f;
            handler.maxSpeed = 5000f;
            handler.scale = 1.2f;
            scroll.viewport = (RectTransform)Make.Node("Viewport", venues.transform).transform;
            scroll.viewport.sizeDelta = new Vector2(600f, 400f);
            scroll.content = (RectTransform)Make.Node("Content", scroll.viewport).transform;
            scroll.content.sizeDelta = new Vector2(900f, 400f);

            SceneStyle style = Make.Node<SceneStyle>("Venue", scroll.content);
            style.gameObject.SetActive(false);
            Transform t = style.transform;
            style.image = Make.Image("Picture", t);
            style.prize = Label("Prize", t);
            style.admission = Label("Admission", t);
            style.players = Label("Players", t);
            style.time = Label("Time", t);
            style.score = Label("Score", t);
            style.challenge = Mark("Challenge", t);
            style.tournament = Mark("Tournament", t);
            style.load = Make.Button("Play", t);

            style.download.root = Make.Node("Download", t);
            style.download.root.SetActive(false);
            style.download.button = Make.Button("Get", style.download.root.transform);
            style.download.progressbarRoot = Make.Node("Progress", style.download.root.transform);
            style.download.progressbarRoot.SetActive(false);
            style.download.progressbar = Make.Node<Progressbar>("Bar", style.download.progressbarRoot.transform);

            Make.Button("Back", venues.transform, menu, "Quit");

            GameObject fail = Make.Text("NotEnoughMoney", canvas, "Not enough money for this venue").gameObject;
            fail.SetActive(false);
            Make.Button("Close", fail.transform, fail, "SetActive", "false");
            if (menu != null)
            {
                menu.sceneStyle = style;
                menu.onFail.AddPersistentListener(fail, "SetActive", "true");
            }
        }

        /// <summary>A caption and the value the menu writes (a second Text under it).</summary>
        static Text Label(string name, Transform parent)
        {
            return Make.Text("Value", Make.Text(name, parent, name + ":").transform);
        }

        static GameObject Mark(string name, Transform parent)
        {
            GameObject mark = Make.Text(name, parent, name).gameObject;
            mark.SetActive(false);
            return mark;
        }
    }
}

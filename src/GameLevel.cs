/*
 * Holds the level's scene references (UI panels, slider, controllers, score styles and the guide)
 * and exposes the enabled level through a static field that the guide reads. Quit either flags the
 * client as finished or returns to the main scene. Start appends the current scene's money value
 * to the money label.
 */
using UnityEngine;
using UnityEngine.UI;

using System;

using UnityEngine.Events;

public class GameLevel : MonoBehaviour
{
    [Serializable]
    public struct Controller
    {
        public GameObject root;

        public GameController gameController;
        public RectTransformDragHandler rectTransformDragHandler;
    }

    [Serializable]
    public struct Power
    {
        public UnityEvent onEnable;
        public UnityEvent onDisable;

        public GameObject root;
        public Progressbar progressbar;
    }

    [Serializable]
    public struct Info
    {
        public GameObject root;
        public Slider slider;
        public RectTransform handle;

        public Power power;
    }

    [Serializable]
    public struct Player
    {
        public GameObject root;
        public Text score;
        public Text name;
        public Image image;
    }

    public static GameLevel instance = null;

    public UnityEvent win;
    public UnityEvent lose;

    public GameObject start;
    public GameObject root;

    public Player local;
    public Player opponent;

    public Info info;

    public Controller controller;

    public Text money;
    public Text timer;

    public ScoreStyle normal;
    public ScoreStyle swish;
    public ScoreStyle rebound;

    public AnimatorStyle crit;

    public AnimatorStyle reset;

    public AnimatorStyle jumpBlock;
    public AnimatorStyle squatBlock;

    public GameGuide guide;

    [NonSerialized]
    public bool isFinish;

    /// <summary>
    /// Once isFinish is set, quitting only flags the client; otherwise it loads the main scene
    /// directly.
    /// </summary>
    public void Quit()
    {
        var main = GameClientMain.instance;

        if (main == null) return;

        if (isFinish)
        {
            var client = main.client;

            if (client != null) client.isFinish = true;
        }
        else
        {
            main.LoadMainScene(null);
        }
    }

    private void Start()
    {
        if(money != null)
        {
            var main = GameClientMain.instance;

            var client = main == null ? null : main.client;

            var infos = client == null ? null : client.sceneInfos;

            if (infos != null)
            {
                var index = client.sceneIndex;

                // += keeps the label's existing text as a prefix; an index outside the array
                // leaves the label unchanged.
                if (index >= 0 && index < infos.Length) money.text += infos[index].data.money.ToString();
            }
        }
    }

    /// <summary>
    /// Only the first enabled level becomes instance; another stays unregistered unless it is
    /// enabled after this one clears the field.
    /// </summary>
    private void OnEnable()
    {
        if (instance == null)
        {
            instance = this;
        }
    }

    /// <summary>
    /// Clears instance only if this object holds it, so disabling another level leaves the field in
    /// place.
    /// </summary>
    private void OnDisable()
    {
        if (instance == this)
        {
            instance = null;
        }
    }
}

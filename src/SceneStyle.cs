/*
 * Holds inspector-assigned references to one scene entry's UI (download controls, load button,
 * image, text fields, mode objects) and contains no logic of its own.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
public class SceneStyle : MonoBehaviour
{
    /// <summary>
    /// Serializable so Unity shows and saves these grouped download references within the
    /// component.
    /// </summary>
    [System.Serializable]
    public struct Download
    {
        public GameObject root;
        public GameObject progressbarRoot;
        public Progressbar progressbar;
        public Button button;
    }
    public Download download;
    public Button load;
    public Image image;
    public Text prize;
    public Text admission;
    public Text players;
    public Text time;
    public Text score;
    public GameObject challenge;
    public GameObject tournament;
}

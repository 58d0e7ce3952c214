/*
 * Exposes scene references through a static instance, claimed by the first enabled copy and
 * released on disable. While enabled it caps the screen width at width and keeps the aspect ratio,
 * so 1280x720 becomes 640x360 for a width of 640. On disable it restores the recorded size.
 */
using UnityEngine;

public class GameScene : MonoBehaviour
{
    [System.Serializable]
    public struct Position
    {
        public Transform transform;
        public string trigger;
    }

    public Transform local;
    public Transform opponent;
    public Transform target;
    public Collider top;
    public Collider bottom;
    public Cloth net;
    public GameBackboard backboard;
    public Position[] positions;
    public int width = 640;

    private int __width;
    private int __height;

    public static GameScene instance = null;

    private void OnEnable()
    {
        if (instance == null)
            instance = this;

        __width = Screen.width;
        __height = Screen.height;

        if (width > 0 && __width > width)
            Screen.SetResolution(width, Mathf.RoundToInt((width * 1.0f / Screen.width) * Screen.height), Screen.fullScreen);
    }
    private void OnDisable()
    {
        if (instance == this)
            instance = null;

        Screen.SetResolution(__width, __height, Screen.fullScreen);
    }
}

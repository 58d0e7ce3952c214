/*
 * Extends the avatar UI with eight stat slots, each pairing an object to show or hide with the
 * Text that holds its value.
 */
using UnityEngine;
using UnityEngine.UI;

public class AvatarPartStyle : AvatarStyle
{
    [System.Serializable]
    public struct Info
    {
        public GameObject gameObject;
        public Text text;
    }
    public Info accuracy;
    public Info speed;
    public Info luck;
    public Info energy;
    public Info shootTime;
    public Info jumpTime;
    public Info catchRate;
    public Info holdRate;
}

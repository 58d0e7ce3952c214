/*
 * Component storing an avatar name, label and build flag.
 */
using UnityEngine;

public class AvatarPart : MonoBehaviour {
    public string avatarName;

    public string avatarLabel;

    public bool isBuild = true;
}

/*
 * Data asset holding a path, GameObject and bone path strings.
 */
using UnityEngine;

public class AvatarInfo : ScriptableObject {
	public string path;
	public GameObject gameObject;
	public string[] bonePaths;
}

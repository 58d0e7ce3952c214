/*
 * Asset listing scene names, each paired with a sprite.
 */
using UnityEngine;

public class GameSceneDatabase : ScriptableObject
{
    [System.Serializable]
    public struct Scene
    {
        public string sceneName;
        public Sprite sprite;
    }

    public Scene[] scenes;
}

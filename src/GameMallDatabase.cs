/*
 * Stores goods as an asset list, each with an id, a time text and an image name.
 */
using UnityEngine;

using System;

public class GameMallDatabase : ScriptableObject
{
    [Serializable]
    public struct Good
    {
        public int id;
        public string time;
        public string imageName;
    }

    public enum Type
    {
        Shop,
        Package
    }

    public Good[] goods;
}

/*
 * Static state kept across scenes: the gift rotation index, and whether the bundle last shown has
 * capacity left.
 */
using UnityEngine;

public class SceneGiftsNUM : MonoBehaviour
{
    public static bool isOver;
    public static int Gifts_NUM = 0;
}

/*
 * Holds one position's depth, score, time, offset and range as inspector-set values.
 */
using UnityEngine;

public class GameServerPosition :
   MonoBehaviour
{
   public int depth;
   public int score;
   public float time;
   public float offset;
   public Rect range;
}

/*
 * Holds the Text that a timer display writes to.
 */
using UnityEngine;
using UnityEngine.UI;

public class TimerStyle : MonoBehaviour
{
    public Text text;
}

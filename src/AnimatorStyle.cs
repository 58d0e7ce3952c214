/*
 * Holds an Animator and a trigger name for subclasses to fire.
 */
using UnityEngine;
using UnityEngine.UI;

public class AnimatorStyle : MonoBehaviour
{
    public System.String trigger;
    public Animator animator;
}

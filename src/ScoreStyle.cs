/*
 * Fires the inherited trigger and writes a score, skipping whichever part is unassigned.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScoreStyle : AnimatorStyle
{
    public Text text;
    public void Set(int score)
    {
        if (animator != null)
            animator.SetTrigger(trigger);
        if (text != null)
            text.text = score.ToString();
    }
}

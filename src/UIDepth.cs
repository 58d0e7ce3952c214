/*
 * Sets draw order once at start, either through its own Canvas with sorting overridden or on every
 * Renderer beneath it.
 */
using UnityEngine;

public class UIDepth : MonoBehaviour
{
    public int order;
    public bool isUI = true;

    void Start()
    {
        if (isUI)
        {
            var canvas = GetComponent<Canvas>();
            if (canvas == null)
                canvas = gameObject.AddComponent<Canvas>();
            canvas.overrideSorting = true;
            canvas.sortingOrder = order;
        }
        else
        {
            // Includes this object's own Renderer; inactive children are skipped by default.
            Renderer[] renders = GetComponentsInChildren<Renderer>();
            foreach (var render in renders)
            {
                render.sortingOrder = order;
            }
        }
    }
}

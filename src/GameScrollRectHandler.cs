/*
 * Extends a scroll rect snapping handler. GetIndex enlarges the two content children around the
 * scroll position in proportion to how close each is. After each enable it also steers the snap to
 * an arena chosen from the user's money, until the list reaches that arena or the user finishes a
 * drag.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class GameScrollRectHandler : ScrollRectHandler
{
    public float scale;

    private bool __isInit;

    public override float GetIndex(float index)
    {
        // The index is shifted by one to address content children, and the shift is undone on
        // return.
        float nearest = Mathf.Round(index = index + 1);
        float neighbour = nearest > index ? nearest - 1 : nearest + 1;

        ScrollRect scrollRect = this.scrollRect;
        RectTransform rectTransform = ((scrollRect == null) ? null : scrollRect.content);

        if (rectTransform != null)
        {
            int count = rectTransform.childCount;
            int value = (int)neighbour;

            Transform child = (value >= 0 && value < count) ? rectTransform.GetChild(value) : null;

            if (child != null)
            {
                // A child's scale runs from 1 up to scale as it nears the centre: with scale 1.5
                // at shifted index 2.3, child 2 gets 1.35 and child 3 gets 1.15.
                float scale = (this.scale - 1) * Mathf.Abs(nearest - index) + 1;
                Vector3 localScale = child.localScale;

                localScale.x = scale;
                localScale.y = scale;

                child.localScale = localScale;
            }

            value = (int)nearest;

            child = (value >= 0 && value < count) ? rectTransform.GetChild(value) : null;

            if (child != null)
            {
                float scale = (this.scale - 1) * Mathf.Abs(neighbour - index) + 1;
                Vector3 localScale = child.localScale;

                localScale.x = scale;
                localScale.y = scale;

                child.localScale = localScale;
            }
        }

        if (__isInit)
        {
            GameClientMain gameClientMain = GameClientMain.instance;
            GameClient gameClient = (gameClientMain == null) ? null : gameClientMain.client;
            GameSceneInfo[] sceneInfos = (gameClient == null) ? null : gameClient.sceneInfos;

            if (sceneInfos != null)
            {
                GameUserData data = GameUserData.instance;

                if (data != null)
                {
                    int value = 1;
                    int money = data.money;

                    // Counts leading arenas the user can afford, stopping at the first too costly;
                    // assumes ascending price. The count starts at 1, so value is the child index
                    // (past the list's template) of the first arena the money can't cover.
                    foreach (GameSceneInfo sceneInfo in sceneInfos)
                    {
                        if (money < sceneInfo.data.money)
                            break;

                        value++;
                    }

                    // When every arena is affordable, the count reaches Length + 1 and is capped
                    // at Length, the last arena.
                    value = Mathf.Min(Mathf.Max(value, 0), sceneInfos.Length);

                    // Once the snap reaches the chosen arena the steering stops, which leaves
                    // later scrolling free.
                    if (Mathf.RoundToInt(nearest) == value)
                    {
                        __isInit = false;
                    }
                    else
                    {
                        nearest = value;
                    }
                }
            }
        }

        return nearest - 1;
    }
    public override void OnEndDrag(PointerEventData eventData)
    {
        __isInit = false;

        base.OnEndDrag(eventData);
    }
    void Start()
    {
        base.Start();

        LayoutRebuilder.MarkLayoutForRebuild(this.transform as RectTransform);
    }
    void OnEnable()
    {
        // Each enable re-arms the steering toward the chosen arena.
        __isInit = true;
    }
}

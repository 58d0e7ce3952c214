/*
 * Shows the user's money and gold in two text labels, shortened by a tier table: the last tier in
 * array order whose threshold lies below the amount scales it by digit over threshold and appends
 * the tier name. Awake, and each login while enabled, writes both labels at once from
 * GameUserData. Collect instead starts one coroutine per label that eases the shown number toward
 * the stored one with SmoothDamp, one step per frame.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Serialization;

public class GameResources : MonoBehaviour
{
    /// <summary>
    /// One display tier: an amount above threshold is shown as amount times digit over threshold,
    /// followed by name, so threshold 1000, digit 1 and name K turn 2400 into 2K.
    /// </summary>
    [System.Serializable]
    public struct Resource
    {
        public string name;
        [FormerlySerializedAs("value")]
        public int threshold;
        public int digit;
    }

    public float smoothTime;
    public float maxSpeed;
    public Text money;
    public Text gold;
    public Resource[] resources;

    /// <summary>
    /// Orders tiers by ascending threshold for sorting; the formatting loops take the last
    /// qualifying tier in array order, which is the highest only when the array is sorted this way.
    /// </summary>
    public static int Comparison(Resource x, Resource y)
    {
        return x.threshold - y.threshold;
    }

    public static IEnumerator Set(int value, float smoothTime, float maxSpeed, Text text, Resource[] resources)
    {
        if (text == null)
            yield break;

        float target = value;
        float velocity = 0.0f;
        float current;

        // The animation starts from the number currently shown; once a label carries a tier suffix
        // the parse fails and the target is written in one step instead.
        if (int.TryParse(text.text, out value))
        {
            current = value;
        }
        else
        {
            // The default tier, digit 1 and threshold 1 with no name, leaves the amount unscaled
            // when no tier matches.
            Resource resource = new Resource { digit = 1, threshold = 1 };

            foreach (Resource r in resources)
                if (r.threshold < target)
                    resource = r;

            text.text = Mathf.RoundToInt((target * resource.digit) / resource.threshold) + resource.name;

            yield break;
        }

        while (!Mathf.Approximately(current, target))
        {
            current = Mathf.SmoothDamp(current, target, ref velocity, smoothTime, maxSpeed);

            Resource resource = new Resource { digit = 1, threshold = 1 };

            if (resources != null)
            {
                foreach (Resource r in resources)
                    if (r.threshold < current)
                        resource = r;
            }

            text.text = Mathf.RoundToInt((current * resource.digit) / resource.threshold) + resource.name;

            yield return null;
        }
    }
    public void Collect()
    {
        GameUserData data = GameUserData.instance;

        if (data != null)
        {
            StartCoroutine(Set(data.money, smoothTime, maxSpeed, money, resources));
            StartCoroutine(Set(data.gold, smoothTime, maxSpeed, gold, resources));
        }
    }
    private void __Init()
    {
        GameUserData data = GameUserData.instance;

        if (data != null)
        {
            if (money != null)
            {
                Resource resource = new Resource { digit = 1, threshold = 1 };

                if (resources != null)
                {
                    foreach (Resource x in resources)
                        if (x.threshold < data.money)
                            resource = x;
                }

                money.text = Mathf.RoundToInt((data.money * resource.digit * 1.0f) / resource.threshold) + resource.name;
            }

            if (gold != null)
            {
                Resource resource = new Resource { digit = 1, threshold = 1 };

                if (resources != null)
                {
                    foreach (Resource x in resources)
                        if (x.threshold < data.gold)
                            resource = x;
                }

                gold.text = Mathf.RoundToInt((data.gold * resource.digit * 1.0f) / resource.threshold) + resource.name;
            }
        }
    }
    private void Awake()
    {
        __Init();
    }
    private void OnEnable()
    {
        GameClientMain client = GameClientMain.instance;

        // OnEnable and OnDisable pair the subscription, so the handler is added once per enable
        // and removed when the component goes inactive.
        if (client != null)
            client.onLogin += __Init;
    }
    private void OnDisable()
    {
        GameClientMain client = GameClientMain.instance;

        if (client != null)
            client.onLogin -= __Init;
    }
}

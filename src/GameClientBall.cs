/*
 * Detects goals and the end of play for a thrown ball and plays the matching effects.
 * OnTriggerEnter counts a goal only after the scene's top trigger and then its bottom trigger are
 * entered. OnCollisionEnter records whether anything, or a backboard, was hit, and ends play on a
 * collider tagged finishTag. At the goal, crit and power bursts are added to a rebound, normal or
 * net burst chosen from those records, and then onGoal reports both records. isPower and isCrit
 * keep their on/off state in the effects' playOnAwake flags and raise events only on change, and
 * Start adds the ball's sphere collider to the scene net's cloth.
 */
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// 게임 축구공을 담당한다.
/// </summary>
[RequireComponent(typeof(Rigidbody))]
public class GameClientBall : MonoBehaviour
{
    /// <summary>
    /// 골 이벤트
    /// </summary>
    [System.Serializable]
    public class GoalEvent : UnityEvent<bool, bool>
    {
    }

    /// <summary>
    /// 축구공 골 이벤트
    /// </summary>
    public GoalEvent onGoal;

    /// <summary>
    /// 끝났을 때 이벤트
    /// </summary>
    public UnityEvent onEnd;

    /// <summary>
    /// 백보드에 튕겼을 때 이벤트
    /// </summary>
    public UnityEvent onRebound;

    /// <summary>
    /// 파워 효과가 나오기 시작할 때
    /// </summary>
    public UnityEvent onPowerEnable;

    /// <summary>
    /// 파워 효과가 사라질 때
    /// </summary>
    public UnityEvent onPowerDisable;

    /// <summary>
    /// 크리티컬 효과 시작 이벤트
    /// </summary>
    public UnityEvent onCritEnable;

    /// <summary>
    /// 크리티컬 효과가 끊길 때 이벤트
    /// </summary>
    public UnityEvent onCritDisable;

    /// <summary>
    /// 끝났는지 여부
    /// </summary>
    [System.NonSerialized]
    public bool isEnd;

    /// <summary>
    /// 끝났을 때 태그
    /// </summary>
    public string finishTag;

    /// <summary>
    /// 일반 골대 골 효과
    /// </summary>
    public ParticleSystem normalGoal;

    /// <summary>
    /// 크로스 바 골 효과
    /// </summary>
    public ParticleSystem reboundGoal;

    /// <summary>
    /// 그물 골 효과
    /// </summary>
    public ParticleSystem netGoal;

    /// <summary>
    /// 파워 골 효과
    /// </summary>
    public ParticleSystem powerGoal;

    /// <summary>
    /// 파워 효과
    /// </summary>
    public ParticleSystem powerEffect;

    /// <summary>
    /// 크리티컬 효과
    /// </summary>
    public ParticleSystem critEffect;
    
    /// <summary>
    /// 크리티컬 골 효과
    /// </summary>
    public ParticleSystem critGoal;

    /// <summary>
    /// 크리티컬 텍스쳐
    /// </summary>
    public Texture critTexture;

    /// <summary>
    /// Texture of the material copy made on the first crit switch-on, restored when crit is
    /// switched off.
    /// </summary>
    Texture __normalTexture;

    /// <summary>
    /// First backboard hit. Once set it is never replaced, so onRebound fires at most once.
    /// </summary>
    GameBackboard __backboard;
    /// <summary>
    /// True after any collision, including a finish-tagged one; it picks the normal burst over the
    /// net burst.
    /// </summary>
    bool __isCollision;
    /// <summary>
    /// Set by entering the top trigger; the bottom trigger counts only after it.
    /// </summary>
    bool __isTriggered;
    /// <summary>
    /// Once true, further triggers are ignored, so a ball scores at most once.
    /// </summary>
    bool __isGoal;
    /// <summary>
    /// Guards End so that onEnd is raised once.
    /// </summary>
    bool __isEnd;

    /// <summary>
    /// 파워 효과 플레이 여부
    /// </summary>
    public bool isPower
    {
        get
        {
            // playOnAwake doubles as the stored state, and a missing effect reads as false.
            return powerEffect && powerEffect.playOnAwake;
        }
        set
        {
            // Setting the current value does nothing, so the events fire only on a real change.
            if (value == isPower)
            {
                return;
            }

            // Without an effect the state cannot be stored, so no event fires.
            if (powerEffect == null)
            {
                return;
            }

            if (value)
            {
                powerEffect.Play();
                powerEffect.playOnAwake = true;
                if (!ReferenceEquals(onPowerEnable, null))
                {
                    onPowerEnable.Invoke();
                }
            }
            else
            {
                powerEffect.Stop();
                powerEffect.playOnAwake = false;
                if (!ReferenceEquals(onPowerDisable, null))
                {
                    onPowerDisable.Invoke();
                }
            }
        }
    }

    /// <summary>
    /// 크리티컬 효과 플레이 여부
    /// </summary>
    public bool isCrit
    {
        get
        {
            return critEffect && critEffect.playOnAwake;
        }
        set
        {
            if (value == isCrit)
            {
                return;
            }

            var renderer = GetComponent<Renderer>();
            var material = renderer != null ? renderer.material : null;
            if (material != null)
            {
                if (value)
                {
                    // The first switch-on swaps in a material copy and caches its texture. Later
                    // switch-ons reuse that copy, and switch-off restores the cached texture.
                    if (__normalTexture == null)
                    {
                        material = renderer.material = new Material(material);
                        __normalTexture = material.mainTexture;
                    }
                    material.mainTexture = critTexture;
                }
                else if (__normalTexture != null)
                {
                    material.mainTexture = __normalTexture;
                }
            }

            if (critEffect != null)
            {
                if (value)
                {
                    critEffect.Play();
                    critEffect.playOnAwake = true;
                }
                else
                {
                    critEffect.Stop();
                    critEffect.playOnAwake = false;
                }
            }
           
            // Unlike isPower, these events fire even when critEffect is missing.
            if (value)
            {
                if (!ReferenceEquals(onCritEnable, null))
                {
                    onCritEnable.Invoke();
                }
            }
            else
            {
                if (!ReferenceEquals(onCritDisable, null))
                {
                    onCritDisable.Invoke();
                }
            }
        }
    }

    /// <summary>
    /// 끝낸다.
    /// </summary>
    public void End()
    {
        if (__isEnd)
        {
            return;
        }

        if (!ReferenceEquals(onEnd, null))
        {
            onEnd.Invoke();
        }
        __isEnd = true;
    }

    /// <summary>
    /// Adds the collider's position to the burst's own position, so a prefab placed at an offset
    /// appears that far from the goal collider. The burst is destroyed after its duration.
    /// </summary>
    void __Goal(ParticleSystem particleSystem, Transform transform)
    {
        if (particleSystem == null)
        {
            return;
        }

        var particleSystemTransform = particleSystem.transform;
        if (particleSystemTransform != null && transform != null)
        {
            particleSystemTransform.position += transform.position;
        }

        particleSystem.Play();
        Destroy(particleSystem.gameObject, particleSystem.duration);
    }

    void OnTriggerEnter(Collider collider)
    {
        if (__isGoal)
        {
            return;
        }

        var scene = GameScene.instance;
        if (scene != null)
        {
            // With a scene, entering the top trigger arms the check and returns, and after that
            // only the bottom trigger counts; any other collider is ignored. Without a scene, any
            // trigger scores.
            if (__isTriggered)
            {
                if (scene.bottom != collider)
                {
                    return;
                }
            }
            else
            {
                if (scene.top == collider)
                {
                    __isTriggered = true;
                }
                return;
            }
        }
        __isGoal = true;
        var transform = collider.transform;
        ParticleSystem particleSystem = null;

        // Crit and power effects stack: each effect that is on adds its own burst on top of the
        // rebound, normal or net burst.
        if (isCrit)
        {
            particleSystem = critGoal == null ? null : Instantiate(critGoal);
        }

        if (particleSystem != null)
        {
            __Goal(particleSystem, transform);
        }

        particleSystem = null;

        if (isPower)
        {
            particleSystem = powerGoal == null ? null : Instantiate(powerGoal);
        }

        if (particleSystem != null)
        {
            __Goal(particleSystem, transform);
        }

        particleSystem = null;

        // The third burst is the rebound one if a backboard was hit, otherwise the normal one if
        // anything was touched, otherwise the net one.
        if (__backboard != null)
        {
            particleSystem = reboundGoal == null ? null : Instantiate(reboundGoal);
        }
        else
        {
            if (__isCollision)
            {
                particleSystem = normalGoal == null ? null : Instantiate(normalGoal);
            }
            else
            {
                particleSystem = netGoal == null ? null : Instantiate(netGoal);
            }
        }

        if (particleSystem != null)
        {
            __Goal(particleSystem, transform);
        }

        if (!ReferenceEquals(onGoal, null))
        {
            // A ball that bounced off a backboard reports (true, true); one that touched nothing
            // reports (false, false).
            onGoal.Invoke(__isCollision, __backboard != null);
        }
    }

    void OnCollisionEnter(Collision collision)
    {
        var collider = collision?.collider;
        if (collider == null)
        {
            return;
        }

        // A finish-tagged hit ends play; otherwise the first collider carrying GameBackboard is
        // recorded.
        if (collider.tag.Equals(finishTag))
        {
            End();
        }
        else if (__backboard == null)
        {
            __backboard = collider.GetComponent<GameBackboard>();
            if (__backboard != null)
            {
                if (!ReferenceEquals(onRebound, null))
                {
                    onRebound.Invoke();
                }
            }
        }
        __isCollision = true;
    }

    // Use this for initialization
    void Start()
    {
        var scene = GameScene.instance;
        var cloth = scene == null ? null : scene.net;
        if (cloth != null)
        {
            var collider = GetComponent<SphereCollider>();
            if (collider != null)
            {
                var colliders = cloth.sphereColliders;
                var count = colliders != null ? colliders.Length : 0;
                // Array.Resize creates a one-element array when the net has none, so the new pair
                // goes at index count. The array is then assigned back to the property.
                System.Array.Resize(ref colliders, count + 1);
                colliders[count].first = collider;
                cloth.sphereColliders = colliders;
            }
        }
    }

    void OnDestroy()
    {
        // End itself checks __isEnd, so onEnd is still raised at most once.
        if (isEnd)
        {
            End();
        }
    }
}

// Stand-in for Unity's built-in components that the scripts hold as data: audio, particles, renderers,
// materials, textures, sprites, the line renderer, cameras, physics bodies and colliders.
namespace UnityEngine
{
    public class ScriptableObject : Object
    {
    }

    /// <summary>A blank placeholder for art: only its name.</summary>
    public class Texture : Object
    {
    }

    /// <summary>A blank placeholder for art: only its name.</summary>
    public class Sprite : Object
    {
    }

    public class Material : Object
    {
        public Material(Material source)
        {
            mainTexture = source.mainTexture;
            color = source.color;
            name = source.name;
        }

        internal Material()
        {
        }

        public Texture mainTexture;
        public Color color = Color.white;
    }

    public class Renderer : Component
    {
        public Material material = new Material();
        public int sortingOrder;
    }

    public class SkinnedMeshRenderer : Renderer
    {
        public Transform[] bones = new Transform[0];
    }

    public class LineRenderer : Renderer
    {
        public bool useWorldSpace = true;

        public void SetVertexCount(int count)
        {
        }

        public void SetPosition(int index, Vector3 position)
        {
        }
    }

    public class Canvas : Behaviour
    {
        public bool overrideSorting;
        public int sortingOrder;
    }

    public class AudioClip : Object
    {
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;

        public bool isPlaying { get; private set; }

        public void Play()
        {
            isPlaying = clip != null;
        }
    }

    public class ParticleSystem : Component
    {
        public float duration = 1f;
        public bool playOnAwake = true;

        public bool isPlaying { get; private set; }

        public void Play()
        {
            isPlaying = true;
        }

        public void Stop()
        {
            isPlaying = false;
        }
    }

    /// <summary>A camera: Camera.main is the first enabled one tagged MainCamera; screen points map to a plane in front of it.</summary>
    public class Camera : Behaviour
    {
        public float nearClipPlane = 0.3f;
        public float fieldOfView = 60f;

        public static Camera main
        {
            get
            {
                foreach (GameObject go in GameObject.FindGameObjectsWithTag("MainCamera"))
                {
                    Camera c = go.GetComponent<Camera>();
                    if (c != null && c.enabled)
                    {
                        return c;
                    }
                }
                return null;
            }
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            float h = 2f * position.z * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            float w = h * Screen.width / Screen.height;
            Vector3 local = new Vector3((position.x / Screen.width - 0.5f) * w, (position.y / Screen.height - 0.5f) * h, position.z);
            return transform.TransformPoint(local);
        }
    }
}

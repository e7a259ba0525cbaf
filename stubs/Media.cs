// Stand-in for the Unity engine's audio, rendering, animation and gizmo parts (UnityEngine): they play
// and draw nothing, and keep the state a host or a test can read. Not Unity's code.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>A named asset that the host makes.</summary>
    public class AudioClip : Object
    {
        public AudioClip(string name) { this.name = name; }
    }

    /// <summary>A named asset that the host makes.</summary>
    public class Sprite : Object
    {
        public Sprite(string name) { this.name = name; }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public bool loop;
        public bool playOnAwake = true;

        public bool isPlaying { get; private set; }

        private void Awake()
        {
            if (playOnAwake && clip != null)
            {
                Play();
            }
        }

        public void Play() => isPlaying = true;
        public void Pause() => isPlaying = false;
        public void Stop() => isPlaying = false;

        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume = 1f) => EngineHost.clipsPlayedAtPoint.Add(clip);
    }

    public class Renderer : Behaviour
    {
        public string sortingLayerName = "Default";
        public int sortingOrder;
        public Material material;
    }

    public class SpriteRenderer : Renderer
    {
        public Color color = Color.white;
        public Sprite sprite;
    }

    public class TrailRenderer : Renderer
    {
        public bool emitting = true;

        public int clearCount { get; private set; }

        public void Clear() => clearCount++;
    }

    public class LineRenderer : Renderer
    {
        private Vector3[] positions = new Vector3[2];

        public float startWidth = 1f;
        public float endWidth = 1f;
        public Color startColor = Color.white;
        public Color endColor = Color.white;

        public int positionCount
        {
            get { return positions.Length; }
            set { System.Array.Resize(ref positions, value); }
        }

        public void SetPosition(int index, Vector3 position)
        {
            if (index < 0 || index >= positions.Length)
            {
                Debug.LogError($"LineRenderer.SetPosition index out of bounds! ({index} of {positions.Length})");
                return;
            }
            positions[index] = position;
        }

        public Vector3 GetPosition(int index) => positions[index];
    }

    public class Shader : Object
    {
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Material : Object
    {
        public Material(Shader shader) { name = shader?.name; }
    }

    public class ParticleSystem : Component
    {
        public struct MainModule
        {
            public float duration { get; internal set; }
        }

        public bool isPlaying { get; private set; }
        public MainModule main => new MainModule { duration = 5f };

        public void Play() => isPlaying = true;
    }

    // A store of the parameters an animator controller would set; the scene sets them.
    public class Animator : Behaviour
    {
        private readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
        private readonly Dictionary<string, float> floats = new Dictionary<string, float>();

        public void SetBool(string name, bool value) => bools[name] = value;
        public bool GetBool(string name) => bools.TryGetValue(name, out bool v) && v;
        public void SetFloat(string name, float value) => floats[name] = value;
        public float GetFloat(string name) => floats.TryGetValue(name, out float v) ? v : 0f;
    }

    // There is no editor view: the colour and matrix are kept, and where each wire cube would be drawn.
    public static class Gizmos
    {
        public static Color color { get; set; }
        public static Matrix4x4 matrix { get; set; }

        /// <summary>The world-space centre of each wire cube drawn, through the matrix.</summary>
        public static readonly List<Vector3> wireCubeCenters = new List<Vector3>();

        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawRay(Vector3 from, Vector3 direction) { }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
        public static void DrawCube(Vector3 center, Vector3 size) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) => wireCubeCenters.Add(matrix.MultiplyPoint3x4(center));
    }
}

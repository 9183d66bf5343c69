// Stand-in for the Unity engine (UnityEngine, UnityEngine.Rendering): renderers and materials as
// plain data (nothing is drawn), lights, render settings, the camera, ray casts, the cursor, the
// application and the log.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Shader : Object
    {
        private static readonly Dictionary<string, int> s_ids = new Dictionary<string, int>();

        /// <summary>
        /// Any name gives a new shader here, even one that matches no shader; Unity's Shader.Find
        /// returns null when it can't find the shader.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };

        public static int PropertyToID(string name)
        {
            if (!s_ids.TryGetValue(name, out int id)) s_ids[name] = id = s_ids.Count + 1;
            return id;
        }
    }

    public class Material : Object
    {
        private readonly Dictionary<int, Color> _colors = new Dictionary<int, Color>();

        public Material(Shader shader)
        {
            name = shader?.name;
        }

        internal Material(Material source)
        {
            name = source.name;
            _colors = new Dictionary<int, Color>(source._colors);
        }

        /// <summary>The main colour, which the URP Lit shader keeps in _BaseColor.</summary>
        public Color color
        {
            get => GetColor("_BaseColor");
            set => SetColor("_BaseColor", value);
        }

        public void SetColor(string name, Color value) => SetColor(Shader.PropertyToID(name), value);
        public void SetColor(int nameID, Color value) => _colors[nameID] = value;
        public Color GetColor(string name) => _colors.TryGetValue(Shader.PropertyToID(name), out Color c) ? c : Color.black;
        /// <summary>Keywords only pick shader variants, and nothing is drawn here.</summary>
        public void EnableKeyword(string keyword)
        {
        }
    }

    public class Renderer : Component
    {
        private Material _material = new Material(Shader.Find("Universal Render Pipeline/Lit"));
        private bool _instanced;
        internal Bounds localBounds;

        /// <summary>The first read makes a copy owned by this renderer alone, as the engine does.</summary>
        public Material material
        {
            get
            {
                if (!_instanced) _material = new Material(_material);
                _instanced = true;
                return _material;
            }
            set
            {
                _material = value;
                _instanced = true;
            }
        }

        /// <summary>World-space box around the mesh's local bounds, following the transform.</summary>
        public Bounds bounds
        {
            get
            {
                Vector3 e = localBounds.extents;
                Vector3 min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
                Vector3 max = -min;
                for (int i = 0; i < 8; i++)
                {
                    var corner = new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z);
                    Vector3 p = transform.TransformPoint(localBounds.center + corner);
                    min = new Vector3(Math.Min(min.x, p.x), Math.Min(min.y, p.y), Math.Min(min.z, p.z));
                    max = new Vector3(Math.Max(max.x, p.x), Math.Max(max.y, p.y), Math.Max(max.z, p.z));
                }
                return new Bounds((min + max) * 0.5f, max - min);
            }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
    }

    /// <summary>Collides with the bounds of the object's mesh.</summary>
    public class MeshCollider : Collider
    {
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
    }

    public static class Physics
    {
        /// <summary>Nearest hit along the ray against the world bounds of enabled colliders on active objects.</summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo)
        {
            hitInfo = default;
            float best = float.MaxValue;
            // Each enabled collider is tested as the axis-aligned world box of its renderer, not
            // its own shape; a collider with no renderer counts as a point at its position. A ray
            // starting inside a box hits it at distance 0, whereas Unity's Raycast reports no hit
            // on a collider that contains the ray's origin.
            foreach (Collider c in Object.FindObjectsOfType<Collider>().Where(c => c.enabled))
            {
                Renderer r = c.GetComponent<Renderer>();
                Bounds b = r != null ? r.bounds : new Bounds(c.transform.position, Vector3.zero);
                if (HitDistance(ray, b, out float d) && d < best)
                {
                    best = d;
                    hitInfo = new RaycastHit { collider = c };
                }
            }
            return hitInfo.collider != null;
        }

        private static bool HitDistance(Ray ray, Bounds b, out float distance)
        {
            float near = 0f;
            float far = float.MaxValue;
            float[] o = { ray.origin.x, ray.origin.y, ray.origin.z };
            float[] d = { ray.direction.x, ray.direction.y, ray.direction.z };
            float[] lo = { b.min.x, b.min.y, b.min.z };
            float[] hi = { b.max.x, b.max.y, b.max.z };
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(d[i]) < 1e-8f)
                {
                    if (o[i] < lo[i] || o[i] > hi[i]) near = float.MaxValue;
                    continue;
                }
                float t1 = (lo[i] - o[i]) / d[i];
                float t2 = (hi[i] - o[i]) / d[i];
                near = Math.Max(near, Math.Min(t1, t2));
                far = Math.Min(far, Math.Max(t1, t2));
            }
            distance = near;
            return near <= far;
        }
    }

    public class Camera : Behaviour
    {
        // The stand-in screen the host renders to.
        internal const float ScreenWidth = 1920f;
        internal const float ScreenHeight = 1080f;

        // The engine's default vertical field of view, in degrees.
        internal const float FieldOfView = 60f;

        /// <summary>The first enabled camera tagged MainCamera on an active object.</summary>
        public static Camera main =>
            Object.FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled && c.gameObject.tag == "MainCamera");

        /// <summary>Ray from the camera through a pixel, from the vertical field of view and the screen's aspect.</summary>
        public Ray ScreenPointToRay(Vector3 pos)
        {
            float tan = (float)Math.Tan(FieldOfView * Math.PI / 360.0);
            var local = new Vector3((pos.x / ScreenWidth * 2f - 1f) * tan * ScreenWidth / ScreenHeight,
                (pos.y / ScreenHeight * 2f - 1f) * tan, 1f);
            // The ray starts at the camera's position, where Unity starts it on the near clip
            // plane; the field of view and screen size are fixed here rather than read from the
            // camera.
            return new Ray(transform.position, transform.rotation * local);
        }
    }

    public enum LightType
    {
        Point = 2,
    }

    public class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
        public float range { get; set; } = 10f;
    }

    public enum FogMode
    {
        Linear = 1,
        ExponentialSquared = 3,
    }

    public static class RenderSettings
    {
        public static AmbientMode ambientMode { get; set; }
        public static Color ambientLight { get; set; }
        public static float ambientIntensity { get; set; }
        public static bool fog { get; set; }
        public static FogMode fogMode { get; set; }
        public static Color fogColor { get; set; }
        public static float fogStartDistance { get; set; }
        public static float fogEndDistance { get; set; }

        static RenderSettings() => Reset();

        /// <summary>The settings of a new scene.</summary>
        internal static void Reset()
        {
            ambientMode = AmbientMode.Skybox;
            ambientLight = new Color(0.212f, 0.227f, 0.259f);
            ambientIntensity = 1f;
            fog = false;
            fogMode = FogMode.ExponentialSquared;
            fogColor = new Color(0.5f, 0.5f, 0.5f);
            fogStartDistance = 0f;
            fogEndDistance = 300f;
        }
    }

    public enum CursorLockMode
    {
        None,
        Locked,
    }

    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }
        public static bool visible { get; set; } = true;
    }

    public enum LogType
    {
        Warning = 2,
        Log = 3,
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event Action quitting;
        public static event LogCallback logMessageReceived;

        /// <summary>The host decides what quitting means; the engine only announces it.</summary>
        public static void Quit() => quitting?.Invoke();

        internal static void Log(string message, LogType type) => logMessageReceived?.Invoke(message, string.Empty, type);

        internal static void Reset()
        {
            quitting = null;
            logMessageReceived = null;
        }
    }

    public static class Debug
    {
        public static void Log(object message) => Application.Log(message?.ToString(), LogType.Log);
        public static void LogWarning(object message) => Application.Log(message?.ToString(), LogType.Warning);
    }
}

namespace UnityEngine.Rendering
{
    public enum AmbientMode
    {
        Skybox = 0,
        Flat = 3,
    }
}

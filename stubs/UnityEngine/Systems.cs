// Stand-in for the Unity engine (not the engine itself): time, input, saved settings, and
// rendering, audio, physics and UI kept as plain state. Nothing is drawn, played or simulated.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Time
    {
        public static float time => (float)EngineHost.time;
        public static float deltaTime { get; internal set; }
    }

    public struct Touch { public int fingerId; }

    /// <summary>Down and up are true on the frame the host's pointer or key state changed.</summary>
    public static class Input
    {
        internal static bool pointer, pointerBefore, pointerNow;
        internal static HashSet<KeyCode> keys = new HashSet<KeyCode>(), keysBefore = new HashSet<KeyCode>(), keysNow = new HashSet<KeyCode>();

        internal static void BeginFrame()
        {
            pointerBefore = pointerNow; pointerNow = pointer;
            keysBefore = keysNow; keysNow = new HashSet<KeyCode>(keys);
        }

        internal static void Clear() { pointer = pointerBefore = pointerNow = false; keys.Clear(); keysBefore.Clear(); keysNow.Clear(); }

        public static bool GetKey(KeyCode key) => keysNow.Contains(key);
        public static bool GetKeyDown(KeyCode key) => keysNow.Contains(key) && !keysBefore.Contains(key);
        /// <summary>
        /// The button number is ignored here: every button reads the one host pointer, unlike
        /// Unity, which reports each mouse button on its own.
        /// </summary>
        public static bool GetMouseButtonDown(int button) => pointerNow && !pointerBefore;
        public static bool GetMouseButtonUp(int button) => !pointerNow && pointerBefore;
        /// <summary>
        /// A held pointer counts here as one touch with finger 0, while Unity reports no touches
        /// for a mouse.
        /// </summary>
        public static Touch[] touches => pointerNow ? new[] { new Touch { fingerId = 0 } } : new Touch[0];
    }

    /// <summary>Kept in a key=value file whose path the host sets; in memory only without one.</summary>
    public static class PlayerPrefs
    {
        static string path;
        static Dictionary<string, int> values = new Dictionary<string, int>();

        public static void UseFile(string file)
        {
            path = file;
            values = File.Exists(file) ? File.ReadAllLines(file).Select(l => l.Split('=')).ToDictionary(p => p[0], p => int.Parse(p[1])) : new Dictionary<string, int>();
        }

        public static int GetInt(string key, int defaultValue = 0) => values.TryGetValue(key, out var v) ? v : defaultValue;
        public static void SetInt(string key, int value) { values[key] = value; Save(); }
        public static void DeleteAll() { values.Clear(); Save(); }
        public static void Save() { if (path != null) File.WriteAllLines(path, values.Select(kv => kv.Key + "=" + kv.Value)); }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
    }

    public static class Application
    {
        public static bool isPlaying => true;
        public static NetworkReachability internetReachability =>
            EngineHost.internetReachable ? NetworkReachability.ReachableViaLocalAreaNetwork : NetworkReachability.NotReachable;
    }

    public sealed class Shader : Object
    {
        static Dictionary<string, int> ids = new Dictionary<string, int>();
        public static Shader Find(string shaderName) => EngineHost.shaders.Contains(shaderName) ? new Shader { name = shaderName } : null;
        public static int PropertyToID(string property)
        {
            if (!ids.TryGetValue(property, out var id)) ids[property] = id = ids.Count + 1;
            return id;
        }
    }

    public class Material : Object
    {
        public Shader shader;
        Dictionary<int, object> properties = new Dictionary<int, object>();
        HashSet<string> keywords = new HashSet<string>();

        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            properties = new Dictionary<int, object>(source.properties);
            keywords = new HashSet<string>(source.keywords);
        }

        T Get<T>(int id) => properties.TryGetValue(id, out var v) ? (T)v : default(T);
        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public Color GetColor(string property) => Get<Color>(Shader.PropertyToID(property));
        public void SetColor(string property, Color value) => properties[Shader.PropertyToID(property)] = value;
        public float GetFloat(int id) => Get<float>(id);
        public void SetFloat(int id, float value) => properties[id] = value;
        public Vector2 GetTextureOffset(string property) => Get<Vector2>(Shader.PropertyToID(property + "_Offset"));
        public void SetTextureOffset(string property, Vector2 value) => properties[Shader.PropertyToID(property + "_Offset")] = value;
        public Vector2 GetTextureScale(string property) => Get<Vector2>(Shader.PropertyToID(property + "_Scale"));
        public void SetTextureScale(string property, Vector2 value) => properties[Shader.PropertyToID(property + "_Scale")] = value;
        public void EnableKeyword(string keyword) => keywords.Add(keyword);
        public void DisableKeyword(string keyword) => keywords.Remove(keyword);
        public bool IsKeywordEnabled(string keyword) => keywords.Contains(keyword);
    }

    public class Renderer : Component
    {
        public Material sharedMaterial;
        Material own;

        /// <summary>The renderer's own copy, made from the shared material on first use.</summary>
        public Material material
        {
            get { return own ?? (own = sharedMaterial == null ? null : new Material(sharedMaterial)); }
            set { own = value; }
        }
        public Material[] materials => material == null ? new Material[0] : new[] { material };
    }

    public sealed class Light : Behaviour { public Color color = Color.white; }

    public sealed class Animator : Behaviour
    {
        Dictionary<string, bool> parameters = new Dictionary<string, bool>();
        public void SetTrigger(string trigger) => parameters[trigger] = true;
        public void SetBool(string parameter, bool value) => parameters[parameter] = value;
        public bool GetBool(string parameter) => parameters.TryGetValue(parameter, out var v) && v;
    }

    public sealed class Camera : Behaviour
    {
        public static Camera main => FindObjectsOfType<Camera>().FirstOrDefault(c => c.tag == "MainCamera");
    }

    public static class RenderSettings { public static Material skybox; }

    public sealed class Sprite : Object { }

    public static class RectTransformUtility
    {
        /// <summary>
        /// The camera is ignored here and the world x and y are used as they are, while Unity
        /// projects the point through the camera.
        /// </summary>
        public static Vector2 WorldToScreenPoint(Camera camera, Vector3 worldPoint) => new Vector2(worldPoint.x, worldPoint.y);
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera camera, out Vector2 localPoint)
        {
            localPoint = screenPoint - (Vector2)rect.position;
            return true;
        }
    }

    public sealed class AudioClip : Object { }

    public sealed class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public bool isPlaying { get; private set; }
        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
        /// <summary>
        /// Does nothing in this stub, while Unity plays the clip once.
        /// </summary>
        public void PlayOneShot(AudioClip oneShot, float volumeScale = 1f) { }
    }

    public static class AudioListener { public static float volume = 1f; }

    public sealed class Rigidbody : Component
    {
        public bool isKinematic;
        public float maxAngularVelocity = 7f;
        public Vector3 angularVelocity;

        public void AddRelativeTorque(Vector3 torque, ForceMode mode)
        {
            // The mode is ignored here and the torque is added straight to the angular velocity,
            // while Unity applies it in local space and by the body's inertia.
            angularVelocity = angularVelocity + torque * Time.deltaTime;
            if (angularVelocity.magnitude > maxAngularVelocity) angularVelocity = angularVelocity * (maxAngularVelocity / angularVelocity.magnitude);
        }

        public void AddExplosionForce(float force, Vector3 position, float radius, float upwardsModifier) { }
    }

    public class Collider : Component
    {
        public bool isTrigger;
        public float radius = 0.5f;
    }

    public sealed class MeshCollider : Collider { public bool convex; }

    public sealed class CanvasGroup : Behaviour { public float alpha = 1f; }
}

namespace UnityEngine.UI
{
    public class Text : MonoBehaviour
    {
        public string text = "";
        public Color color = Color.white;
    }

    public class Image : MonoBehaviour
    {
        public Sprite sprite;
        public Color color = Color.white;
        public float fillAmount = 1f;
    }

    public class Button : MonoBehaviour { }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current => FindObjectOfType<EventSystem>();

        // There is no real pointer, so it is never over a UI object.
        public bool IsPointerOverGameObject() => false;
        public bool IsPointerOverGameObject(int pointerId) => false;
    }
}

// Stand-in for the Unity engine's services: time, input, screen, camera, files through WWW, textures,
// audio, animators, renderers, the Android bridge and UI. Plain: only what src/, player/ and the
// tests call (see README).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using StbImageSharp;
using StbImageWriteSharp;

namespace UnityEngine
{
    public static class Time
    {
        public static float time;
        public static float deltaTime = 1f / 30;
    }

    public enum TouchPhase { Began, Moved, Ended }

    public struct Touch
    {
        public Vector2 position;
        public TouchPhase phase;
    }

    public static class Input
    {
        static Touch[] current = new Touch[0];
        static Vector2 moved;

        public static int touchCount => current.Length;
        public static Touch[] touches => current;

        public static Touch GetTouch(int index) => current[index];

        // A tenth of the first finger's movement in pixels since the last frame.
        public static float GetAxis(string axisName) => (axisName == "Mouse X" ? moved.x : moved.y) / 10;

        internal static void Set(Touch[] next)
        {
            moved = next.Length > 0 && current.Length > 0
                ? new Vector2(next[0].position.x - current[0].position.x, next[0].position.y - current[0].position.y)
                : new Vector2(0, 0);
            current = next;
        }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.Error.WriteLine(message);

        public static void LogError(object message) => Console.Error.WriteLine("Error: " + message);
    }

    public enum ScreenOrientation { Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, AutoRotation }

    public enum DeviceOrientation { Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight }

    public static class Screen
    {
        public static readonly int width = 1080, height = 1920;
        public static bool fullScreen = true;
        public static ScreenOrientation orientation;
    }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60;
        public float aspect => (float)Screen.width / Screen.height;
        public static Camera main => GameObject.FindGameObjectWithTag("MainCamera")?.GetComponent<Camera>();
    }

    public static class Application
    {
        public static string persistentDataPath;

        // A blank PNG of the screen's size: there is no renderer to take a picture of.
        public static void CaptureScreenshot(string filename)
        {
            using (FileStream file = File.Create(Path.Combine(persistentDataPath, filename)))
            {
                new ImageWriter().WritePng(new byte[Screen.width * Screen.height * 3], Screen.width, Screen.height,
                    StbImageWriteSharp.ColorComponents.RedGreenBlue, file);
            }
        }
    }

    public static class Resources
    {
        public static void UnloadUnusedAssets() { }
    }

    public static class Caching
    {
        public static void CleanCache() { }
    }

    /// <summary>
    /// Reads file:// URLs at once: text, texture (PNG, JPEG: size), audio clip (WAV: length) and asset
    /// bundle. A missing file sets error; what does not decode gives null.
    /// </summary>
    public class WWW : IDisposable
    {
        readonly string path;
        readonly byte[] data;
        public readonly string error;

        public WWW(string url)
        {
            path = url.StartsWith("file://") ? url.Substring(7) : url;
            try
            {
                data = File.ReadAllBytes(path);
            }
            catch (Exception e)
            {
                error = e.Message;
            }
        }

        public int bytesDownloaded => data?.Length ?? 0;
        public string text => data == null ? string.Empty : Encoding.UTF8.GetString(data);

        public Texture2D texture
        {
            get
            {
                ImageInfo? info = data == null ? null : ImageInfo.FromStream(new MemoryStream(data));
                return info == null ? null : new Texture2D(info.Value.Width, info.Value.Height);
            }
        }

        // The length of a WAV file: the data chunk's size over the fmt chunk's byte rate.
        public AudioClip audioClip
        {
            get
            {
                if (data == null || data.Length < 12 || Encoding.ASCII.GetString(data, 8, 4) != "WAVE") return null;
                int byteRate = 0;
                for (int i = 12; i + 8 <= data.Length; i += 8 + BitConverter.ToInt32(data, i + 4))
                {
                    string chunk = Encoding.ASCII.GetString(data, i, 4);
                    if (chunk == "fmt ") byteRate = BitConverter.ToInt32(data, i + 16);
                    if (chunk == "data" && byteRate > 0) return new AudioClip { length = (float)BitConverter.ToInt32(data, i + 4) / byteRate };
                }
                return null;
            }
        }

        public AssetBundle assetBundle => data == null ? null : new AssetBundle(Path.GetFileNameWithoutExtension(path), text);

        public void Dispose() { }
    }

    /// <summary>
    /// The stand-in format: a text file, one animator transition a line, "FROM TRIGGER TO". Its one
    /// prefab is named after the file and holds an Animator on those states.
    /// </summary>
    public class AssetBundle : Object
    {
        readonly GameObject prefab;

        internal AssetBundle(string name, string text)
        {
            prefab = World.Prefab(name);
            prefab.AddComponent<Animator>().transitions = text.Split('\n')
                .Select(l => l.Split(' ', StringSplitOptions.RemoveEmptyEntries)).Where(t => t.Length == 3).ToList();
        }

        public AssetBundleRequest LoadAllAssetsAsync<T>() => new AssetBundleRequest { asset = prefab };

        // Nothing is held apart from the prefab, so there is nothing to free.
        public void Unload(bool unloadAllLoadedObjects) { }
    }

    public class AssetBundleRequest
    {
        public bool isDone = true;
        public Object asset;
    }

    public class Texture : Object
    {
        public int width, height;
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
    }

    public class AudioClip : Object
    {
        public float length;
    }

    /// <summary>
    /// Time runs while playing; at the clip's end it stops with time equal to the length.
    /// </summary>
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool playOnAwake;
        public float time;
        public bool isPlaying { get; private set; }

        public void Play() => isPlaying = clip != null;

        public void Pause() => isPlaying = false;

        void Update()
        {
            if (!isPlaying) return;
            time = Math.Min(time + Time.deltaTime, clip.length);
            isPlaying = time < clip.length;
        }
    }

    public struct AnimatorStateInfo
    {
        public int shortNameHash;
        public float normalizedTime;
    }

    /// <summary>
    /// States joined by the bundle's transitions; every state plays for one second, so normalized
    /// time counts seconds. A trigger "-" fires when that second is over; "*" is any state.
    /// </summary>
    public class Animator : Behaviour
    {
        public List<string[]> transitions = new List<string[]>();
        readonly HashSet<string> triggers = new HashSet<string>();
        string state;
        float stateTime;

        string current => state ?? transitions[0][0];

        public static int StringToHash(string name) => name.GetHashCode();

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) =>
            new AnimatorStateInfo { shortNameHash = StringToHash(current), normalizedTime = stateTime };

        public bool IsInTransition(int layerIndex) => false;

        public void SetTrigger(string name) => triggers.Add(name);

        public void ResetTrigger(string name) => triggers.Remove(name);

        // A hash that names no state replays the current one.
        public void Play(int stateNameHash, int layer, float normalizedTime)
        {
            state = transitions.SelectMany(t => new[] { t[0], t[2] }).FirstOrDefault(s => StringToHash(s) == stateNameHash) ?? current;
            stateTime = normalizedTime;
        }

        void Update()
        {
            stateTime += Time.deltaTime;
            foreach (string[] t in transitions)
            {
                if ((t[0] == current || t[0] == "*") && (t[1] == "-" ? stateTime >= 1 : triggers.Remove(t[1])))
                {
                    state = t[2];
                    stateTime = 0;
                    return;
                }
            }
        }
    }

    public class Animation : Behaviour
    {
        public void Stop() { }

        public void Play() { }
    }

    public class Shader : Object
    {
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Material : Object
    {
        public Shader shader;
        readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();

        public Texture mainTexture => textures.GetValueOrDefault("_MainTex");

        public void SetTexture(string name, Texture value) => textures[name] = value;
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        Material own;

        // Each renderer has a material of its own.
        public Material material => own ?? (own = new Material());
    }

    public class MeshRenderer : Renderer { }

    public class Mesh : Object
    {
        public Bounds bounds;
    }

    public class MeshFilter : Component
    {
        public Mesh mesh;
    }

    public class AndroidJavaObject
    {
        // A call on the host's activity: the host receives "method arg arg", here on standard output.
        public void Call(string methodName, params object[] args) =>
            Console.WriteLine(string.Join(" ", new object[] { methodName }.Concat(args)));
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) { }

        public T GetStatic<T>(string fieldName) => (T)(object)new AndroidJavaObject();
    }

    public class HideInInspector : Attribute { }
}

namespace UnityEngine.UI
{
    public class Text : MonoBehaviour
    {
        public string text;
    }

    public class RawImage : MonoBehaviour
    {
        public Texture texture;
    }

    public class Slider : MonoBehaviour
    {
        public float maxValue = 1;
        float current;

        public SliderEvent onValueChanged { get; } = new SliderEvent();

        // A new value is told to the listeners.
        public float value
        {
            get => current;
            set
            {
                if (value == current) return;
                current = value;
                onValueChanged.Invoke(value);
            }
        }

        public class SliderEvent
        {
            readonly List<Action<float>> listeners = new List<Action<float>>();

            public void AddListener(Action<float> call) => listeners.Add(call);

            public void RemoveAllListeners() => listeners.Clear();

            internal void Invoke(float value) => listeners.ToList().ForEach(l => l(value));
        }
    }
}

// Stand-in for the Unity engine (UnityEngine), which can't be had here: objects, components,
// resources, audio state, player prefs and the few engine settings that the game calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Keeps every GameObject in one list, with components on each object, alongside audio playback
    /// state, resources read from beside the program and player prefs kept in a text file. It plays
    /// no sound and renders nothing.
    /// </summary>
    public enum HideFlags { HideAndDontSave = 61 }
    public enum RuntimeInitializeLoadType { AfterSceneLoad = 0 }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class RuntimeInitializeOnLoadMethodAttribute : Attribute
    {
        public RuntimeInitializeOnLoadMethodAttribute(RuntimeInitializeLoadType loadType) { }
    }

    /// <summary>
    /// There is no overloaded == here, so a destroyed object does not compare equal to null as it
    /// does in Unity.
    /// </summary>
    public class Object
    {
        /// <summary>Every live GameObject, roots and children, in creation order.</summary>
        internal static readonly List<GameObject> Scene = new List<GameObject>();
        public string name { get; set; } = "";
        public HideFlags hideFlags { get; set; }

        /// <summary>
        /// Removal happens at once and sends no OnDisable or OnDestroy, while Unity delays
        /// destruction until after the current frame's update.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj is GameObject go) { foreach (Transform child in go.transform.Children.ToList()) Destroy(child.gameObject); go.transform.SetParent(null, false); Scene.Remove(go); }
            else if (obj is Component c && c.gameObject != null) c.gameObject.Components.Remove(c);
        }
        public static T FindAnyObjectByType<T>() where T : Object
        {
            foreach (GameObject go in Scene)
            {
                if (go is T found) return found;
                foreach (Component c in go.Components) if (c is T component) return component;
            }
            return null;
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> Components = new List<Component>();
        public Transform transform { get; }
        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform(this);
            Components.Add(transform);
            Scene.Add(this);
        }
        /// <summary>Adds the component, then calls its Awake and OnEnable, as Unity does.</summary>
        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            Components.Add(component);
            component.SendMessage("Awake");
            component.SendMessage("OnEnable");
            return component;
        }
        public T GetComponent<T>() where T : Component => Components.OfType<T>().FirstOrDefault();
        public T[] GetComponents<T>() where T : Component => Components.OfType<T>().ToArray();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();
        public T[] GetComponents<T>() where T : Component => gameObject.GetComponents<T>();
        /// <summary>Calls the method of that name on the component, public or not, as Unity's messages do.</summary>
        internal void SendMessage(string method, params object[] args)
        {
            // Only this component's method is called. Unity's SendMessage calls it on every
            // MonoBehaviour of the GameObject.
            MethodInfo found = GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (found != null && found.GetParameters().Length == args.Length) found.Invoke(this, args);
        }
    }

    public sealed class Transform : Component
    {
        internal readonly List<Transform> Children = new List<Transform>();
        private Transform parent;
        internal Transform(GameObject owner) { gameObject = owner; }
        public Transform Find(string n) => Children.FirstOrDefault(child => child.gameObject.name == n);
        /// <summary>
        /// Only the hierarchy changes. worldPositionStays is ignored, since no positions are kept.
        /// </summary>
        public void SetParent(Transform p, bool worldPositionStays)
        {
            parent?.Children.Remove(this);
            parent = p;
            p?.Children.Add(this);
        }
    }

    public class Behaviour : Component { }
    public class MonoBehaviour : Behaviour { }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    public enum TextureFormat { RGBA32 = 4 }

    public sealed class Texture2D : Texture
    {
        private readonly Color[] pixels;
        private static Texture2D white;
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width; this.height = height; pixels = new Color[width * height];
        }
        internal Texture2D(string name, int width, int height) { this.name = name; this.width = width; this.height = height; }
        /// <summary>
        /// The pixels stay at default(Color), which is transparent black, while Unity's
        /// whiteTexture is white.
        /// </summary>
        public static Texture2D whiteTexture => white ??= new Texture2D(4, 4, TextureFormat.RGBA32, false);
        public void SetPixel(int x, int y, Color color) { if (pixels != null && x >= 0 && y >= 0 && x < width && y < height) pixels[y * width + x] = color; }
        public void Apply() { }
    }

    public sealed class Font : Object { }

    public sealed class AudioClip : Object
    {
        public float length { get; }
        internal AudioClip(string name, float length) { this.name = name; this.length = length; }
    }

    /// <summary>Keeps a source's state and advances its playback with the frames; no sound is made.</summary>
    public sealed class AudioSource : Behaviour
    {
        /// <summary>Every Play and PlayOneShot since the player last asked: clip and volume.</summary>
        internal static readonly List<string> Started = new List<string>();
        private bool pausedWhilePlaying;
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float spatialBlend { get; set; }
        public float time { get; set; }
        public bool isPlaying { get; private set; }
        public void Play()
        {
            if (clip == null) return;
            isPlaying = true; pausedWhilePlaying = false;
            Started.Add(string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0} volume {1:F2}", clip.name, volume));
        }
        public void Stop() { isPlaying = pausedWhilePlaying = false; time = 0; }
        public void Pause() { if (isPlaying) { isPlaying = false; pausedWhilePlaying = true; } }
        public void UnPause() { if (pausedWhilePlaying) { isPlaying = true; pausedWhilePlaying = false; } }
        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip != null) Started.Add(string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0} volume {1:F2} (one-shot)", clip.name, volume * volumeScale));
        }
        /// <summary>Moves the playhead; a clip that isn't looping stops at its end.</summary>
        internal void Advance(float dt)
        {
            if (!isPlaying || clip == null || clip.length <= 0) return;
            time += dt * pitch;
            if (time < clip.length) return;
            if (loop) time %= clip.length; else Stop();
        }
    }

    /// <summary>Reads the Resources/ folder that the build copies beside the program.</summary>
    public static class Resources
    {
        private static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();
        internal static string Folder => Path.Combine(AppContext.BaseDirectory, "Resources");
        public static T Load<T>(string path) where T : Object
        {
            string key = typeof(T).Name + ":" + path;
            if (!loaded.TryGetValue(key, out Object found))
            {
                string file = Path.Combine(Folder, path);
                if (typeof(T) == typeof(Texture2D) && File.Exists(file + ".png"))
                {
                    // The PNG header holds the width and height, big-endian, at bytes 16 and 20.
                    byte[] head = new byte[24];
                    using (var stream = File.OpenRead(file + ".png")) stream.ReadExactly(head, 0, 24);
                    found = new Texture2D(path, head[16] << 24 | head[17] << 16 | head[18] << 8 | head[19], head[20] << 24 | head[21] << 16 | head[22] << 8 | head[23]);
                }
                else if (typeof(T) == typeof(AudioClip) && File.Exists(file + ".wav")) found = new AudioClip(Path.GetFileName(path), WaveLength(File.ReadAllBytes(file + ".wav")));
                loaded[key] = found;
            }
            return found as T;
        }
        /// <summary>Seconds of a PCM WAV file: the data chunk's size over the byte rate.</summary>
        private static float WaveLength(byte[] wav)
        {
            int byteRate = BitConverter.ToInt32(wav, 28);
            for (int at = 12; at + 8 <= wav.Length; at += 8 + BitConverter.ToInt32(wav, at + 4))
                if (wav[at] == 'd' && wav[at + 1] == 'a' && wav[at + 2] == 't' && wav[at + 3] == 'a') return BitConverter.ToInt32(wav, at + 4) / (float)byteRate;
            return 0f;
        }
    }

    /// <summary>Kept in a plain text file beside the program, one key=value a line.</summary>
    public static class PlayerPrefs
    {
        private static Dictionary<string, int> values;
        internal static string File => Path.Combine(AppContext.BaseDirectory, "PlayerPrefs.txt");
        private static Dictionary<string, int> Values
        {
            get
            {
                if (values != null) return values;
                values = new Dictionary<string, int>();
                if (System.IO.File.Exists(File))
                    foreach (string line in System.IO.File.ReadAllLines(File))
                    {
                        int split = line.LastIndexOf('=');
                        if (split > 0 && int.TryParse(line.Substring(split + 1), out int value)) values[line.Substring(0, split)] = value;
                    }
                return values;
            }
        }
        /// <summary>Forgets what was read, so the next read comes from the file, as after a restart.</summary>
        internal static void Reload() { values = null; }
        public static int GetInt(string key, int defaultValue) => Values.TryGetValue(key, out int value) ? value : defaultValue;
        public static void SetInt(string key, int value) { Values[key] = value; }
        /// <summary>
        /// Values reach the file only here. Unity also writes PlayerPrefs to disk when the
        /// application quits.
        /// </summary>
        public static void Save() { System.IO.File.WriteAllLines(File, Values.Select(pair => pair.Key + "=" + pair.Value)); }
    }

    public static class Screen
    {
        public static int width { get; internal set; } = 1280;
        public static int height { get; internal set; } = 720;
    }

    public static class Time
    {
        public static float unscaledDeltaTime { get; internal set; }
    }

    public static class Application
    {
        public static int targetFrameRate { get; set; } = -1;
    }

    public static class Debug
    {
        public static void LogWarning(object message) { Console.Error.WriteLine("Warning: " + message); }
    }
}

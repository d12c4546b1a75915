// Stand-in for the Unity player, which can't be had here: it boots the game's assembly and runs
// frames as Unity's player loop does, with the input of each typed command.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.InputSystem;
using Object = UnityEngine.Object;

namespace FlyPlayer
{
    public sealed class Player
    {
        private const float FrameTime = 1f / 60f;
        private Vector2 pointer = new Vector2(640f, 360f);
        private bool focused = true;

        /// <summary>A fresh start: an empty scene, no input, prefs read again from their file.</summary>
        public Player()
        {
            foreach (GameObject go in Object.Scene.ToList()) Object.Destroy(go);
            Keyboard.current.Release(); Mouse.current.leftButton.wasPressedThisFrame = false; Mouse.current.delta.Value = Vector2.zero;
            GUI.Forget(); AudioSource.Started.Clear(); PlayerPrefs.Reload();
            UnityEngine.Screen.width = 1280; UnityEngine.Screen.height = 720;
        }

        /// <summary>Calls the assembly's [RuntimeInitializeOnLoadMethod] methods, as after the scene loads.</summary>
        public void Boot(Assembly game)
        {
            // Every [RuntimeInitializeOnLoadMethod] method is called here in reflection order,
            // whatever load type it names; Unity runs each at the phase its attribute gives.
            foreach (Type type in game.GetTypes())
                foreach (MethodInfo method in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                    if (method.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>() != null) method.Invoke(null, null);
        }

        private static List<MonoBehaviour> Behaviours() => Object.Scene.ToList().SelectMany(go => go.GetComponents<MonoBehaviour>()).ToList();

        /// <summary>One frame: Update on each behaviour, then OnGUI for the input event and for Repaint.</summary>
        public void Frame(Event input = null, string key = null, string typed = null)
        {
            // The frame time is fixed at 1/60 s, whereas Unity measures the real time of each
            // frame.
            Time.unscaledDeltaTime = FrameTime;
            if (key != null) Keyboard.current.Key(key).wasPressedThisFrame = true;
            if (input != null)
            {
                Mouse.current.delta.Value = input.mousePosition - pointer;
                Mouse.current.leftButton.wasPressedThisFrame = input.type == EventType.MouseDown;
                pointer = input.mousePosition;
            }
            GUI.Typed = typed;
            // Only Update and then OnGUI are sent, with no Layout event before them. Unity also
            // calls Start, FixedUpdate and LateUpdate, and sends OnGUI a Layout event before each
            // other event.
            foreach (MonoBehaviour behaviour in Behaviours()) behaviour.SendMessage("Update");
            var events = new List<Event>();
            if (input != null) events.Add(input);
            events.Add(new Event { type = EventType.Repaint, mousePosition = pointer });
            foreach (Event e in events)
                foreach (MonoBehaviour behaviour in Behaviours()) { GUI.BeginPass(e); behaviour.SendMessage("OnGUI"); }
            foreach (GameObject go in Object.Scene.ToList()) foreach (AudioSource source in go.GetComponents<AudioSource>()) source.Advance(FrameTime);
            Keyboard.current.Release(); Mouse.current.leftButton.wasPressedThisFrame = false; Mouse.current.delta.Value = Vector2.zero; GUI.Typed = null;
        }
        public void Frames(int count) { for (int i = 0; i < count; i++) Frame(); }
        public void Move(float x, float y) { Frame(new Event { type = EventType.MouseMove, mousePosition = new Vector2(x, y) }); }
        public void Click(float x, float y) { Frame(new Event { type = EventType.MouseDown, mousePosition = new Vector2(x, y) }); }
        public void Key(string name) { Frame(key: name); }
        public void Type(string text) { Frame(typed: text); }
        public void Focus(bool on)
        {
            if (on != focused) { focused = on; foreach (MonoBehaviour behaviour in Behaviours()) behaviour.SendMessage("OnApplicationFocus", on); }
            Frame();
        }
        public void Size(int width, int height) { UnityEngine.Screen.width = width; UnityEngine.Screen.height = height; Frame(); }

        /// <summary>Each text and each named texture that the last frame drew, with its screen rectangle.</summary>
        public List<string> Screen() => new List<string>(GUI.Drawn);

        /// <summary>The sources playing, then what started since the last call.</summary>
        public List<string> Sounds()
        {
            var lines = new List<string>();
            foreach (GameObject go in Object.Scene)
                foreach (AudioSource s in go.GetComponents<AudioSource>())
                    if (s.isPlaying) lines.Add(string.Format(CultureInfo.InvariantCulture, "playing {0} volume {1:F3} pitch {2:F2}{3}", s.clip.name, s.volume, s.pitch, s.loop ? " loop" : ""));
            lines.AddRange(AudioSource.Started.Select(started => "started " + started));
            AudioSource.Started.Clear();
            return lines;
        }

        /// <summary>Runs one typed command; false on quit.</summary>
        public bool Command(string line, TextWriter output)
        {
            string[] words = line.Trim().Split(' ', 2);
            string[] args = words.Length > 1 ? words[1].Split(' ', StringSplitOptions.RemoveEmptyEntries) : new string[0];
            float Number(int i) => float.Parse(args[i], CultureInfo.InvariantCulture);
            switch (words[0])
            {
                case "": break;
                case "frames": Frame(); for (int i = 1; i < Number(0); i++) Frame(); break;
                case "move": Move(Number(0), Number(1)); break;
                case "click": Click(Number(0), Number(1)); break;
                case "key": if (Keyboard.current.Key(args[0]) == null) output.WriteLine("unknown key: " + args[0]); else Key(args[0]); break;
                case "type": Type(words.Length > 1 ? words[1] : ""); break;
                case "focus": Focus(args[0] == "on"); break;
                case "size": Size((int)Number(0), (int)Number(1)); break;
                case "screen": foreach (string drawn in Screen()) output.WriteLine(drawn); break;
                case "sounds": foreach (string sound in Sounds()) output.WriteLine(sound); break;
                case "quit": return false;
                default: output.WriteLine("unknown command: " + words[0]); break;
            }
            return true;
        }
    }

    public static class Program
    {
        public static int Main()
        {
            var player = new Player();
            player.Boot(Assembly.Load("FlyPrototype"));
            Console.WriteLine("FLY player ready: frames N · move X Y · click X Y · key NAME · type TEXT · focus on|off · size W H · screen · sounds · quit");
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                try { if (!player.Command(line, Console.Out)) break; }
                catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException) { Console.WriteLine("bad command: " + line); }
            }
            return 0;
        }
    }
}

// Stand-in for the Unity engine's built-in components and services (audio, animation, camera,
// renderers, 2D colliders, input, time, PlayerPrefs), with only the members that the game's
// scripts and the host call. Nothing is drawn or heard: each keeps the state it was given.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public class AudioClip : Object { }
    public class Sprite : Object { }

    public class Material : Object
    {
        public Color color = Color.white;
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool isPlaying;
        float level = 1f;

        /// <summary>From 0 to 1.</summary>
        public float volume
        {
            get { return level; }
            set { level = Mathf.Clamp(value, 0f, 1f); }
        }

        public void Play() { isPlaying = true; }
        public void Pause() { isPlaying = false; }
        public void UnPause() { isPlaying = true; }
        public void Stop() { isPlaying = false; }
    }

    /// <summary>Remembers the state played last; Stop leaves none.</summary>
    public class Animator : Behaviour
    {
        public string state;

        public void Play(string stateName) { state = stateName; }
        public void Stop() { state = null; }
    }

    public class Camera : Behaviour
    {
        public Color backgroundColor;
        public float orthographicSize = 5f;

        public static Camera main { get { return FindObjectOfType<Camera>(); } }
    }

    public class MeshRenderer : Component
    {
        public Material material;
    }

    public class SpriteRenderer : Component
    {
        public Sprite sprite;
    }

    public class TextMesh : Component
    {
        public string text = "";
    }

    /// <summary>A box of one cell around its object's position.</summary>
    public class Collider2D : Behaviour
    {
        /// <summary>Whether a box of the given width around center overlaps this one.</summary>
        internal bool Touches(Vector2 center, float width)
        {
            Vector2 position = transform.position;
            return Mathf.Abs(center.x - position.x) * 2f < 1f + width && Mathf.Abs(center.y - position.y) * 2f < 1f + width;
        }
    }

    public static class Physics2D
    {
        public static Collider2D OverlapPoint(Vector2 point, int layerMask)
        {
            return Engine.Colliders().FirstOrDefault(c => (layerMask & 1 << c.gameObject.layer) != 0 && c.Touches(point, 0f));
        }
    }

    public enum KeyCode { Escape, UpArrow, DownArrow, LeftArrow, RightArrow }

    /// <summary>Fed by the host: the keys held, and those pressed in this frame.</summary>
    public static class Input
    {
        public static HashSet<KeyCode> held = new HashSet<KeyCode>(), pressed = new HashSet<KeyCode>();

        public static bool GetKey(KeyCode key) { return held.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return pressed.Contains(key); }
    }

    public static class Time
    {
        /// <summary>Scaled by timeScale, as is time.</summary>
        public static float deltaTime, time, timeScale = 1f;
    }

    public static class Screen
    {
        public static int width = 1920, height = 1080;
    }

    public static class Application
    {
        public static bool quitting;

        public static void Quit()
        {
            Console.WriteLine("[quit]");
            quitting = true;
        }

        public static void OpenURL(string url) { Console.WriteLine("[open] " + url); }
    }

    /// <summary>Kept in PlayerPrefs.txt in the working folder, one key=value a line.</summary>
    public static class PlayerPrefs
    {
        const string file = "PlayerPrefs.txt";

        static Dictionary<string, string> Load()
        {
            Dictionary<string, string> prefs = new Dictionary<string, string>();
            if (!File.Exists(file)) return prefs;
            foreach (string line in File.ReadAllLines(file))
            {
                int equals = line.IndexOf('=');
                if (equals > 0) prefs[line.Substring(0, equals).Trim()] = line.Substring(equals + 1).Trim();
            }
            return prefs;
        }

        public static bool HasKey(string key) { return Load().ContainsKey(key); }

        public static string GetString(string key) { return Load().TryGetValue(key, out string value) ? value : ""; }

        public static int GetInt(string key) { return int.TryParse(GetString(key), out int value) ? value : 0; }

        public static void SetString(string key, string value)
        {
            Dictionary<string, string> prefs = Load();
            prefs[key] = value;
            File.WriteAllLines(file, prefs.Select(p => p.Key + "=" + p.Value));
        }

        public static void SetInt(string key, int value) { SetString(key, value.ToString()); }
    }
}

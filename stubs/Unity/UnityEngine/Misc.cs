// Stand-in for the Unity engine: Debug, value types, Random, Mathf, assets, Animator, Camera, Screen, attributes, PlayerPrefs, SystemInfo, Application and empty imported namespaces.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace UnityEngine
{
    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Debug
    {
        // Host API: called with every line written.
        public static Action<string> logged;

        static void Write(string line)
        {
            Console.WriteLine(line);
            logged?.Invoke(line);
        }
        static string Text(object message) => message?.ToString() ?? "Null";
        public static void Log(object message) => Write(Text(message));
        public static void LogWarning(object message) => Write("[Warning] " + Text(message));
        public static void LogError(object message) => Write("[Error] " + Text(message));
        public static void LogException(Exception exception) => Write("[Exception] " + exception);
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static Vector2 zero => new Vector2(0f, 0f);
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 zero => new Vector3(0f, 0f, 0f);
        public static Vector3 one => new Vector3(1f, 1f, 1f);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b) : this(r, g, b, 1f) { }
        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color white => new Color(1f, 1f, 1f);
        public static Color gray => new Color(0.5f, 0.5f, 0.5f);
        public static Color cyan => new Color(0f, 1f, 1f);
        public static Color yellow => new Color(1f, 1f, 0f);
    }

    public struct Color32
    {
        public byte r, g, b, a;
        public Color32(byte r, byte g, byte b, byte a) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static implicit operator Color(Color32 c) => new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);
        public static implicit operator Color32(Color c) => new Color32(B(c.r), B(c.g), B(c.b), B(c.a));
        static byte B(float v) => (byte)Math.Round(Math.Clamp(v, 0f, 1f) * 255f);
    }

    public static class Random
    {
        static System.Random rng = new System.Random();
        // Host API: a fixed seed makes a run repeatable.
        public static void InitState(int seed) => rng = new System.Random(seed);
        public static float value => (float)rng.NextDouble();
        public static int Range(int min, int max) => max <= min ? min : rng.Next(min, max);
    }

    public static class Mathf
    {
        public static float Round(float f) => (float)Math.Round(f);
    }

    public class Sprite : Object { }
    public class AudioClip : Object { }
    public class Event { }

    // No animation: the speed is kept and the last trigger recorded (lastTrigger is stand-in only).
    public class Animator : Behaviour
    {
        float m_Speed = 1f;
        public float speed { get => m_Speed; set => m_Speed = value; }
        public string lastTrigger { get; private set; }
        public void SetTrigger(string name) => lastTrigger = name;
    }

    public class Camera : Behaviour
    {
        // The first active, enabled camera in the scene; null if none.
        public static Camera main
        {
            // Any enabled camera can be returned here, whatever its tag; Unity's Camera.main only
            // returns an enabled camera tagged "MainCamera".
            get { foreach (Camera c in Find(typeof(Camera), false)) if (c.enabled) return c; return null; }
        }
        // A fixed 100 pixels per world unit, the world origin at the screen's centre.
        public Vector3 WorldToScreenPoint(Vector3 position) =>
            new Vector3(position.x * 100f + Screen.width / 2f, position.y * 100f + Screen.height / 2f, position.z);
    }

    // Host settings: a portrait phone by default.
    public static class Screen
    {
        public static int width { get; set; } = 720;
        public static int height { get; set; } = 1280;
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class MultilineAttribute : Attribute
    {
        public readonly int lines;
        public MultilineAttribute() : this(3) { }
        public MultilineAttribute(int lines) { this.lines = lines; }
    }

    // Kept in memory for the run.
    public static class PlayerPrefs
    {
        static readonly Dictionary<string, object> store = new Dictionary<string, object>();
        public static int GetInt(string key, int defaultValue = 0) => store.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
        public static string GetString(string key, string defaultValue = "") => store.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
        public static void SetString(string key, string value) => store[key] = value ?? "";
        public static void DeleteAll() => store.Clear();
        /// <summary>
        /// Save does nothing here, since values live only in memory for the run; Unity writes the
        /// stored values to disk.
        /// </summary>
        public static void Save() { }
    }

    public static class SystemInfo
    {
        /// <summary>
        /// These are fixed strings that the host may overwrite; Unity reports the real device's
        /// identifier and model.
        /// </summary>
        public static string deviceUniqueIdentifier { get; set; } = "device-0000";
        public static string deviceModel { get; set; } = "StandInDevice";
    }

    public static class Application
    {
        /// <summary>
        /// The path defaults to a folder under the system temp directory and can be reassigned;
        /// Unity's persistentDataPath is read-only and set per platform.
        /// </summary>
        static string m_PersistentDataPath = Path.Combine(Path.GetTempPath(), "UnityStandIn");
        public static string lastOpenedURL;
        public static bool quitRequested;

        // Created on first read.
        public static string persistentDataPath
        {
            get { Directory.CreateDirectory(m_PersistentDataPath); return m_PersistentDataPath; }
            set => m_PersistentDataPath = value;
        }
        public static void OpenURL(string url)
        {
            // The URL is only recorded and logged; Unity opens it in the system browser or
            // handler.
            lastOpenedURL = url;
            Debug.Log("OpenURL: " + url);
        }
        public static void Quit()
        {
            // Only a flag is set and logged, so the process keeps running; Unity closes the
            // player.
            quitRequested = true;
            Debug.Log("Application.Quit");
        }
    }
}

// Namespaces that the scripts import without using anything from them.
namespace sp { internal static class NamespaceMarker { } }
namespace Spine.Unity { internal static class NamespaceMarker { } }
namespace MilkShake { internal static class NamespaceMarker { } }
namespace Encrypt { internal static class NamespaceMarker { } }
namespace MFGame { internal static class NamespaceMarker { } }
namespace Utils { internal static class NamespaceMarker { } }
namespace UnityEngine.Profiling { internal static class NamespaceMarker { } }

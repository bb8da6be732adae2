// Stand-in of the Unity engine (UnityEngine, UnityEngine.SceneManagement): value types, console,
// clipboard, paths, JSON and scene loading, with only the members the theatre's scripts call.
using System;
using System.Linq;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x;
        public float y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color red => new Color(1, 0, 0);
        public static Color green => new Color(0, 1, 0);
        public static Color yellow => new Color(1, 0.92f, 0.016f);
        public static Color cyan => new Color(0, 1, 1);
        public static Color magenta => new Color(1, 0, 1);
        public static Color black => new Color(0, 0, 0);
        public override string ToString() => $"RGBA({r}, {g}, {b}, {a})";
    }

    public class Sprite : Object
    {
    }

    public static class Screen
    {
        public static int width = 1920;
        public static int height = 1080;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogError(object message) => Console.Error.WriteLine(message);
        public static void LogException(Exception e) => Console.Error.WriteLine(e);
    }

    public static class Application
    {
        /// <summary>Set by the host.</summary>
        public static string streamingAssetsPath = "";
    }

    public static class GUIUtility
    {
        /// <summary>The clipboard; the host reads it.</summary>
        public static string systemCopyBuffer = "";
    }

    public static class JsonUtility
    {
        /// <summary>The public fields by name; a null string is written as "".</summary>
        public static string ToJson(object obj)
        {
            return "{" + string.Join(",", obj.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public)
                .Select(f => JsonSerializer.Serialize(f.Name) + ":" + JsonSerializer.Serialize(f.GetValue(obj) ?? (f.FieldType == typeof(string) ? "" : null)))) + "}";
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        /// <summary>Hands the index to the host at the end of the frame.</summary>
        public static void LoadScene(int sceneBuildIndex)
        {
            Engine.pendingscene = sceneBuildIndex;
        }
    }
}

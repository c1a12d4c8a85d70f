// Stand-in for Unity: the plain types and services of UnityEngine that the scripts call.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a = 1)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color white => new Color(1, 1, 1);
    }

    public struct Color32
    {
        public byte r, g, b, a;

        public Color32(byte r, byte g, byte b, byte a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static implicit operator Color32(Color c)
        {
            return new Color32(Byte(c.r), Byte(c.g), Byte(c.b), Byte(c.a));
        }

        static byte Byte(float v)
        {
            return (byte)Math.Round(Math.Clamp(v, 0, 1) * 255);
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.Error.WriteLine(message);
        }

        public static void LogError(object message)
        {
            Console.Error.WriteLine("Error: " + message);
        }

        public static void LogException(Exception exception)
        {
            Console.Error.WriteLine("Exception: " + exception);
        }
    }

    public static class Application
    {
        static Assembly scripts => Assembly.Load("Assembly-CSharp");

        public static string productName => scripts.GetCustomAttribute<AssemblyProductAttribute>()?.Product ?? "";
        /// <summary>
        /// Taken from the informational version of Assembly-CSharp, cut at "+"; Unity gives the
        /// version set in Player Settings.
        /// </summary>
        public static string version => (scripts.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion ?? "").Split('+')[0];
        public static string streamingAssetsPath => Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
    }

    public enum ScreenOrientation
    {
        Portrait = 1,
        PortraitUpsideDown = 2,
        LandscapeLeft = 3,
        LandscapeRight = 4
    }

    public static class Screen
    {
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
    }

    public enum KeyCode
    {
        Tab = 9
    }

    public static class Input
    {
        public static bool GetKeyDown(KeyCode key)
        {
            return Engine.keys.Contains(key);
        }
    }

    public static class JsonUtility
    {
        public static string ToJson(object obj)
        {
            return JsonSerializer.Serialize(obj, obj.GetType(), new JsonSerializerOptions { IncludeFields = true });
        }
    }

    public class AudioSource : Behaviour
    {
        /// <summary>
        /// Plays nothing in this stub; Unity plays the source's clip.
        /// </summary>
        public void Play()
        {
        }
    }

    public class Canvas : Behaviour
    {
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public int buildIndex;
    }

    public static class SceneManager
    {
        static Scene active;

        /// <summary>
        /// Clears all objects and coroutines at once and builds nothing; Unity completes the load
        /// in the next frame and creates the scene's objects.
        /// </summary>
        public static void LoadScene(int sceneBuildIndex)
        {
            Engine.Clear();
            active = new Scene { buildIndex = sceneBuildIndex };
        }

        public static Scene GetActiveScene()
        {
            return active;
        }
    }
}

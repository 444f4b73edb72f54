// Stand-in for Unity's Application, SystemInfo, Debug, Screen, Cursor, Gizmos and Time (DrainPlan runs without Unity).
using System;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform { OSXPlayer, WindowsPlayer, LinuxPlayer }

    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

    public enum OperatingSystemFamily { Other, MacOSX, Windows, Linux }

    public static class Application
    {
        /// <summary>Set by Quit; the engine then runs OnApplicationQuit and stops.</summary>
        internal static bool QuitRequested;

        /// <summary>The folder of the running program.</summary>
        public static string dataPath => AppContext.BaseDirectory.TrimEnd('/', '\\');

        /// <summary>DRAINPLAN_DATA when set, else ~/.local/share/DrainPlan; made if missing.</summary>
        public static string persistentDataPath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("DRAINPLAN_DATA");
                if (string.IsNullOrEmpty(path))
                {
                    string home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
                    path = Path.Combine(home, ".local", "share", "DrainPlan");
                }
                Directory.CreateDirectory(path);
                return path;
            }
        }

        /// <summary>The program is built for Windows.</summary>
        public static RuntimePlatform platform => RuntimePlatform.WindowsPlayer;

        public static NetworkReachability internetReachability => NetworkReachability.ReachableViaLocalAreaNetwork;

        public static void OpenURL(string url)
        {
            Debug.Log("OpenURL: " + url);
        }

        public static void Quit()
        {
            QuitRequested = true;
        }
    }

    public static class SystemInfo
    {
        /// <summary>The program is built for Windows.</summary>
        public static OperatingSystemFamily operatingSystemFamily => OperatingSystemFamily.Windows;

        /// <summary>Memory in megabytes.</summary>
        public static int systemMemorySize => (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024));
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Write("", message);
        }

        public static void LogWarning(object message)
        {
            Write("Warning: ", message);
        }

        public static void LogError(object message)
        {
            Write("Error: ", message);
        }

        private static void Write(string prefix, object message)
        {
            Console.Out.WriteLine(prefix + (message == null ? "Null" : message.ToString()));
        }
    }

    public static class Screen
    {
        public static int width => 1920;

        public static int height => 1080;
    }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
    }

    /// <summary>Gizmos are drawn only in the editor, which is not here.</summary>
    public static class Gizmos
    {
        public static Color color
        {
            set { }
        }

        public static void DrawWireSphere(Vector3 center, float radius)
        {
        }
    }

    public static class Time
    {
        private static int frameCount;

        /// <summary>Game time in seconds: 1/60 s per frame.</summary>
        public static float time { get; internal set; }

        public static float deltaTime { get; internal set; } = 1f / 60f;

        /// <summary>Called by the engine once a frame.</summary>
        internal static void Advance()
        {
            frameCount++;
            time = frameCount / 60f;
            deltaTime = 1f / 60f;
        }
    }
}

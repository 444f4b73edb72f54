// Runs the program as the host does (same scene, same commands) inside a test, with its own data folder.
using System;
using System.IO;
using System.Linq;
using DrainPlan.Host;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DrainPlan.Tests
{
    public sealed class Host : IDisposable
    {
        readonly TextWriter console = Console.Out;
        public readonly StringWriter Log = new StringWriter();
        public readonly string Data = Path.Combine(Path.GetTempPath(), "drainplan-test-" + Guid.NewGuid().ToString("N"));
        public readonly Session Session;

        public Host()
        {
            Directory.CreateDirectory(Data);
            Environment.SetEnvironmentVariable("DRAINPLAN_DATA", Data);
            // No version service in these tests: its host points at a closed port on this machine.
            Environment.SetEnvironmentVariable("DRAINPLAN_HOSTS", "version-service.example=http://127.0.0.1:9");
            PlayerPrefs.Reload();
            Console.SetOut(Log);
            Session = new Session(Log);
        }

        public Host Run(params string[] commands)
        {
            foreach (var c in commands) Session.Run(c);
            return this;
        }

        public string Tree(string path = "")
        {
            var before = Log.ToString().Length;
            Session.Run("tree " + path);
            return Log.ToString().Substring(before);
        }

        /// <summary>Runs frames and gathers every text that the message prompt shows meanwhile.</summary>
        public System.Collections.Generic.HashSet<string> Prompts(int frames = 900)
        {
            var seen = new System.Collections.Generic.HashSet<string>();
            var prompt = Find<MessagePromptScript>().prompt;
            for (int i = 0; i < frames; i++)
            {
                Session.Frames(1);
                seen.Add(prompt.text);
            }
            return seen;
        }

        /// <summary>Runs frames until the condition holds: web answers arrive in real time, not in frames (20 s at most).</summary>
        public Host Until(Func<bool> condition)
        {
            var watch = System.Diagnostics.Stopwatch.StartNew();
            while (!condition() && watch.Elapsed.TotalSeconds < 20) Session.Frames(1);
            return this;
        }

        public string[] Errors => Log.ToString().Split('\n').Where(l => l.StartsWith("Error:")).ToArray();

        /// <summary>The errors but the version check's (no version service in these tests).</summary>
        public string[] Faults => Errors.Where(e => !e.Contains("fetching latest version")).ToArray();

        public T Find<T>() where T : UnityEngine.Object => UnityEngine.Object.FindFirstObjectByType<T>();

        public void Dispose()
        {
            Session.Quit();
            Console.SetOut(console);
            try { Directory.Delete(Data, true); } catch (IOException) { }
        }
    }
}

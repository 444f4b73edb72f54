// Runs the program as the host does (same scene, same commands) inside a test, with its own data folder.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using DrainPlan.Host;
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

        /// <summary>The web services are the stand-in ones at <paramref name="services"/>; by default a closed port on this machine.</summary>
        public Host(string services = "http://127.0.0.1:9")
        {
            Directory.CreateDirectory(Data);
            Environment.SetEnvironmentVariable("DRAINPLAN_DATA", Data);
            Environment.SetEnvironmentVariable("DRAINPLAN_HOSTS", $"version-service.example={services},maps.googleapis.com={services}");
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

    /// <summary>The stand-in services (stubs/Services) on a free port of 127.0.0.1: the map services, and the version
    /// service answering from its folder of release zips. Its log holds the requests.</summary>
    public sealed class Services : IDisposable
    {
        readonly Process process;
        readonly List<string> log = new List<string>();
        public readonly string Releases = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "drainplan-releases-" + Guid.NewGuid().ToString("N"))).FullName;
        public readonly string Url;

        public Services()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            string port = ((IPEndPoint)probe.LocalEndpoint).Port.ToString();
            probe.Stop();
            Url = "http://127.0.0.1:" + port;
            process = Process.Start(new ProcessStartInfo("dotnet") { ArgumentList = { Path.Combine(AppContext.BaseDirectory, "Services.dll"), port, Releases }, RedirectStandardOutput = true });
            var ready = new ManualResetEventSlim();
            process.OutputDataReceived += (_, e) =>
            {
                if (e.Data == null) return;
                lock (log) log.Add(e.Data);
                if (e.Data.StartsWith("Listening")) ready.Set();
            };
            process.BeginOutputReadLine();
            if (!ready.Wait(TimeSpan.FromSeconds(30))) throw new TimeoutException("the stand-in services did not start");
        }

        public string[] Lines(string start)
        {
            lock (log) return log.Where(l => l.StartsWith(start)).ToArray();
        }

        public void Dispose()
        {
            process.Kill(true);
            process.WaitForExit(5000);
            process.Dispose();
            Directory.Delete(Releases, true);
        }
    }
}

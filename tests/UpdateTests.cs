using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Versioning;
using System.Text.Json;
using System.Threading;
using DrainPlan.Updater;
using UnityEngine;
using Xunit;

namespace DrainPlan.Tests
{
    public class UpdateTests
    {
        [Fact]
        public void J24_UpdateCheckAtStartAndOnUKey()
        {
            using var service = new VersionService("1.0");
            using var host = new Host();
            Environment.SetEnvironmentVariable("DRAINPLAN_HOSTS", "version-service.example=" + service.Url);
            var updates = host.Find<UpdateManager>();
            WaitFor(host, () => updates.statusText.text != "");
            Assert.Equal("Up to date. Version: 1.0", updates.statusText.text);
            Assert.True(updates.tickIcon.activeSelf);

            service.AddRelease("1.1");
            host.Run("key U");
            WaitFor(host, () => updates.statusText.text.StartsWith("Update"));
            Assert.Equal("Update Available (1.1)", updates.statusText.text);
            Assert.Equal("GearAnimation", updates.gearIcon.GetComponent<Animator>().CurrentState);
            Assert.True(updates.UpdateMenu.activeSelf);
            Assert.False(updates.tickIcon.activeSelf);
            Assert.Equal("1.1", updates.LatestVersionText.text);
        }

        [Fact]
        [UnsupportedOSPlatform("windows")]
        public void J25_UpdaterDownloadsTheReleaseAndStartsTheProgramAgain()
        {
            using var service = new VersionService("1.1");
            Environment.SetEnvironmentVariable("DRAINPLAN_HOSTS", "version-service.example=" + service.Url);
            string program = Temp();
            string restart = Path.Combine(program, "DrainPlan.exe");
            File.WriteAllText(restart, "#!/bin/sh\ntouch \"$(dirname \"$0\")/started\"\n");
            File.SetUnixFileMode(restart, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);

            var updater = StartUpdater(program, "1.1", service.LatestLink());
            UpdaterPlayer.Run();

            Assert.True(Application.QuitRequested);
            Assert.Equal("DrainPlan 1.1", File.ReadAllText(Path.Combine(program, "marker.txt")));
            Assert.False(Directory.Exists(Path.Combine(program, "update")));
            Assert.False(File.Exists(Path.Combine(program, "temp.zip")));
            Assert.Contains("%)", updater.progressText.text);
            Assert.True(SpinWait.SpinUntil(() => File.Exists(Path.Combine(program, "started")), 5000));
            Directory.Delete(program, true);
        }

        [Fact]
        public void UpdaterShowsAFailedDownloadAndLeavesTheProgramAlone()
        {
            Environment.SetEnvironmentVariable("DRAINPLAN_HOSTS", "version-service.example=http://127.0.0.1:9");
            string program = Temp();
            var updater = StartUpdater(program, "1.1", "https://version-service.example/releases/DrainPlan-1.1.zip");
            UpdaterPlayer.Run();

            Assert.False(Application.QuitRequested);
            Assert.Equal("Update failed.", updater.progressText.text);
            Assert.Equal(0f, updater.downloadProgressSlider.value);
            Assert.Empty(Directory.GetFileSystemEntries(program));
            Directory.Delete(program, true);
        }

        [Fact]
        public void StartUpdateProcessAsksToSaveThenPromptsAndQuits()
        {
            using var host = new Host().Run("frames 2", "call UpdateManager.StartUpdateProcess");
            Assert.Contains("Updating DrainPlan...", host.Prompts(300));
            Assert.Contains("Dialog 'Save Drawing' -> cancelled", host.Log.ToString());
            // The test runner's folder holds no Updater/DrainPlanUpdater.exe, so nothing is started.
            Assert.Contains("Error: Updater not found.", host.Errors);
            Assert.True(host.Session.Ended);
        }

        /// <summary>The updater's scene in this process, given what its Start reads from the updater's own
        /// command line and folder (here those are the test runner's), with its download under way.</summary>
        static DrainPlanUpdater StartUpdater(string program, string version, string link)
        {
            var updater = UpdaterPlayer.Build();
            updater.enabled = false;
            foreach (var (field, value) in new[] { ("version", version), ("pathToDrainPlan", program), ("DrainPlanExecutable", Path.Combine(program, "DrainPlan.exe")) })
                typeof(DrainPlanUpdater).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(updater, value);
            var download = typeof(DrainPlanUpdater).GetMethod("DownloadAndReplaceUpdate", BindingFlags.Instance | BindingFlags.NonPublic);
            updater.StartCoroutine((IEnumerator)download.Invoke(updater, new object[] { version, link }));
            return updater;
        }

        static void WaitFor(Host host, Func<bool> done)
        {
            for (int i = 0; i < 500 && !done(); i++)
            {
                host.Run("frames 1");
                Thread.Sleep(10);
            }
        }

        static string Temp()
        {
            string folder = Path.Combine(Path.GetTempPath(), "drainplan-update-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>The stand-in version service (stubs/Services) on a free port, serving a folder of release zips.</summary>
        sealed class VersionService : IDisposable
        {
            readonly Process process;
            readonly string releases = Temp();
            public readonly string Url;

            public VersionService(string version)
            {
                AddRelease(version);
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                int port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                Url = "http://127.0.0.1:" + port;
                var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true };
                foreach (var arg in new[] { Path.Combine(AppContext.BaseDirectory, "Services.dll"), port.ToString(), releases }) start.ArgumentList.Add(arg);
                process = Process.Start(start);
                Assert.StartsWith("Listening on", process.StandardOutput.ReadLine());
            }

            /// <summary>DrainPlan-version.zip holding update/marker.txt.</summary>
            public void AddRelease(string version)
            {
                using var zip = ZipFile.Open(Path.Combine(releases, "DrainPlan-" + version + ".zip"), ZipArchiveMode.Create);
                using var writer = new StreamWriter(zip.CreateEntry("update/marker.txt").Open());
                writer.Write("DrainPlan " + version);
            }

            /// <summary>The download link that the service gives for its latest release.</summary>
            public string LatestLink()
            {
                using var client = new HttpClient();
                var json = client.GetStringAsync(Url + "/getLatestAppVersion").Result;
                return JsonDocument.Parse(json).RootElement.GetProperty("directDownloadLink").GetString();
            }

            public void Dispose()
            {
                process.Kill();
                process.WaitForExit();
                Directory.Delete(releases, true);
            }
        }
    }
}

/*
 * Checks the version check and the updater end to end. A local Services instance publishes release
 * zips holding update/marker.txt, and the host checks that service at start and when U is pressed.
 * The updater tests run the updater of a temp copy of the host's build as a separate process, read
 * its output and then delete the copy.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Net.Http;
using System.Text.Json;
using System.Threading;
using Xunit;

namespace DrainPlan.Tests
{
    public class UpdateTests
    {
        [Fact]
        public void J24_UpdateCheckAtStartAndOnUKey()
        {
            using var service = new Services();
            // Release 1.0 is published before the host starts, matching the local version, so the
            // startup check reports up to date.
            Release(service, "1.0");
            using var host = new Host(service.Url);
            var updates = host.Find<UpdateManager>();
            host.Until(() => updates.statusText.text != "");
            Assert.Equal("Up to date. Version: 1.0", updates.statusText.text);
            Assert.True(updates.tickIcon.activeSelf);

            // A newer release is only seen when U asks again; the wait ends once the status starts
            // with Update.
            Release(service, "1.1");
            host.Run("key U").Until(() => updates.statusText.text.StartsWith("Update"));
            Assert.Equal("Update Available (1.1)", updates.statusText.text);
            Assert.True(updates.UpdateMenu.activeSelf);
            Assert.False(updates.tickIcon.activeSelf);
            Assert.Equal("1.1", updates.LatestVersionText.text);
        }

        [Fact]
        public void J25_UpdaterDownloadsTheReleaseAndStartsTheProgramAgain()
        {
            using var service = new Services();
            Release(service, "1.1");
            // The link comes from the same JSON answer the program reads, so the updater is given
            // exactly what the service advertises.
            string link = JsonDocument.Parse(new HttpClient().GetStringAsync(service.Url + "/getLatestAppVersion").Result).RootElement.GetProperty("directDownloadLink").GetString();
            // The restarted program reads the updater's standard input: it switches autosave off, and writes that on quit.
            var (program, _) = Update(service.Url, "1.1", link, "frames 2\ncall Toolbar.ToggleAutoSaveState\n");

            // The zip's update/marker.txt ends up at the top of the program folder, and both the
            // unpacked update folder and temp.zip are removed.
            Assert.Equal("DrainPlan 1.1", File.ReadAllText(Path.Combine(program, "marker.txt")));
            Assert.False(Directory.Exists(Path.Combine(program, "update")));
            Assert.False(File.Exists(Path.Combine(program, "temp.zip")));
            string prefs = Path.Combine(program, "playerprefs.json");
            // The restarted program keeps running after the updater ends, so its prefs file is
            // polled for up to 20 s.
            Assert.True(SpinWait.SpinUntil(() => File.Exists(prefs) && File.ReadAllText(prefs).Contains("\"AutoSaveEnabled\": 0"), 20000));
            Directory.Delete(program, true);
        }

        [Fact]
        public void UpdaterShowsAFailedDownloadAndLeavesTheProgramAlone()
        {
            // The service host is mapped to a local port where the download fails; the updater
            // reports this and neither writes the marker nor leaves temp.zip behind.
            var (program, log) = Update("http://127.0.0.1:9", "1.1", "https://version-service.example/releases/DrainPlan-1.1.zip", "");
            Assert.Contains("Error: Error downloading updated files", log);
            Assert.False(File.Exists(Path.Combine(program, "marker.txt")) || File.Exists(Path.Combine(program, "temp.zip")));
            Directory.Delete(program, true);
        }

        [Fact]
        public void StartUpdateProcessAsksToSaveThenPromptsAndQuits()
        {
            using var host = new Host();
            // The queued dialog answer is a file path, and the drawing takes its name without the
            // extension.
            host.Run("frames 2", "dialog " + Path.Combine(host.Data, "site.drainage"), "call UpdateManager.StartUpdateProcess");
            Assert.Equal("site", host.Find<DrawingManager>().FileName);
            Assert.Contains("Updating DrainPlan...", host.Prompts(300));
            // The test runner's folder holds no Updater/DrainPlanUpdater.exe, so nothing is started.
            Assert.Contains("Error: Updater not found.", host.Errors);
            // The session ends even though the updater was not found.
            Assert.True(host.Session.Ended);
        }

        /// <summary>DrainPlan-version.zip holding update/marker.txt, in the service's releases.</summary>
        static void Release(Services service, string version)
        {
            // Entries under update/ are the ones that J25 expects the updater to move into the
            // program folder.
            using var zip = ZipFile.Open(Path.Combine(service.Releases, "DrainPlan-" + version + ".zip"), ZipArchiveMode.Create);
            using var writer = new StreamWriter(zip.CreateEntry("update/marker.txt").Open());
            writer.Write("DrainPlan " + version);
        }

        /// <summary>
        /// A copy of the program as the host's build places it (DrainPlan.exe, Updater/DrainPlanUpdater.exe), whose updater
        /// is started as UpdateManager.StartUpdateProcess starts it: the version and the link on its command line. The web
        /// services are at <paramref name="services"/>, the data folder is the program's and <paramref name="input"/> is the
        /// updater's standard input. Gives the program folder and the updater's output.
        /// </summary>
        static (string, string) Update(string services, string version, string link, string input)
        {
            // From an output folder such as tests/bin/<configuration>/<framework>, four levels up
            // is the folder holding tests, and the host's output for the same configuration and
            // framework is used.
            string bin = AppContext.BaseDirectory.TrimEnd('/', '\\');
            string build = Path.GetFullPath(Path.Combine(bin, "../../../../host/bin", Path.GetFileName(Path.GetDirectoryName(bin)), Path.GetFileName(bin)));
            // A new GUID-named temp folder per call keeps runs apart, and each file keeps its
            // relative path, so Updater/DrainPlanUpdater.exe stays beside the program.
            string program = Path.Combine(Path.GetTempPath(), "drainplan-update-" + Guid.NewGuid().ToString("N"));
            foreach (var file in Directory.GetFiles(build, "*", SearchOption.AllDirectories))
            {
                string copy = Path.Combine(program, Path.GetRelativePath(build, file));
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy);
            }
            var start = new ProcessStartInfo(Path.Combine(program, "Updater", "DrainPlanUpdater.exe"), $"\"{version}\" \"{link}\"") { RedirectStandardInput = true, RedirectStandardOutput = true };
            // DRAINPLAN_HOSTS sends version-service.example to the test service, and
            // DRAINPLAN_DATA makes the copy the data folder, which is where J25 looks for the
            // prefs file.
            start.Environment["DRAINPLAN_HOSTS"] = $"version-service.example={services}";
            start.Environment["DRAINPLAN_DATA"] = program;
            using var updater = Process.Start(start);
            updater.StandardInput.Write(input);
            // Closing standard input ends it after the given commands.
            updater.StandardInput.Close();
            bool ended = updater.WaitForExit(60000);
            // A hung updater is killed before the assertion fails, so the process does not outlive
            // the test.
            if (!ended) updater.Kill();
            Assert.True(ended, "the updater did not end");
            return (program, updater.StandardOutput.ReadToEnd());
        }
    }
}

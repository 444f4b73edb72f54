// Stand-in for DrainPlan's version service (the cloud functions getLatestAppVersion and getLatestMacVersion),
// which can't be had here. It answers from the release zips in the folder given as the second argument:
// the highest version among the files named DrainPlan-<version>.zip, with a link to that file, which it
// also serves.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;

static partial class Program
{
    static partial void AddVersionRoutes(string[] args)
    {
        if (args.Length < 2)
        {
            return;
        }
        string releases = Path.GetFullPath(args[1]);
        routes["/getLatestAppVersion"] = context => AnswerLatestVersion(context, releases);
        routes["/getLatestMacVersion"] = context => AnswerLatestVersion(context, releases);
    }

    /// <summary>{"latestVersion": …, "directDownloadLink": …} for the newest zip, whose path is served from now on.</summary>
    static void AnswerLatestVersion(HttpListenerContext context, string releases)
    {
        var latest = Directory.GetFiles(releases, "DrainPlan-*.zip")
            .Select(file => (file, version: Path.GetFileNameWithoutExtension(file).Substring("DrainPlan-".Length)))
            .Where(release => release.version.Split('.').All(part => int.TryParse(part, out _)))
            .OrderByDescending(release => release.version, Comparer<string>.Create(CompareVersions))
            .FirstOrDefault();
        if (latest.file == null)
        {
            Answer(context, 404, "text/plain", Encoding.UTF8.GetBytes("no release in " + releases));
            return;
        }
        string path = "/releases/" + Path.GetFileName(latest.file);
        routes[path] = download => Answer(download, 200, "application/zip", File.ReadAllBytes(latest.file));
        string link = new Uri(context.Request.Url, path).ToString();
        string json = JsonSerializer.Serialize(new { latestVersion = latest.version, directDownloadLink = link });
        Answer(context, 200, "application/json", Encoding.UTF8.GetBytes(json));
    }

    /// <summary>Compares dotted version numbers part by part ("1.10" is above "1.9").</summary>
    static int CompareVersions(string a, string b)
    {
        int[] x = a.Split('.').Select(int.Parse).ToArray();
        int[] y = b.Split('.').Select(int.Parse).ToArray();
        for (int i = 0; i < Math.Min(x.Length, y.Length); i++)
        {
            if (x[i] != y[i])
            {
                return x[i].CompareTo(y[i]);
            }
        }
        return x.Length.CompareTo(y.Length);
    }
}

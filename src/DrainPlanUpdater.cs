/*
 * Updates an installed DrainPlan from the command line. Start reads a version and an archive URL,
 * works out the install folder and executable for Windows or macOS, and closes any running
 * DrainPlan processes before starting the download coroutine. The coroutine updates the slider and
 * text each frame, then writes the archive into the install folder, extracts it there, and moves
 * the contents of its "update" subfolder up into the install root. On macOS it then runs chmod
 * over the install folder, and finally it launches the new executable and quits. The coroutine
 * relies on the path fields that Start sets, so Start must run first.
 */
using Ookii.Dialogs;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

public class DrainPlanUpdater : MonoBehaviour
{
    // UI Elements
    public TextMeshProUGUI progressText;
    public Slider downloadProgressSlider;
    public TextMeshProUGUI UpdateVersionText;
    public TextMeshProUGUI downloadLinkText;

    // Runtime Variables
    private string version;
    private string downloadLink;
    /// <summary>
    /// Install root: the temporary zip is written here, the archive is extracted here, and the
    /// "update" contents are moved here.
    /// </summary>
    private string pathToDrainPlan;
    private string DrainPlanExecutable;
    /// <summary>
    /// Set only on the macOS branch, and checked after extraction to decide whether to run chmod.
    /// </summary>
    private bool isMacOS = false;

    /// <summary>
    /// Unity calls this once. It fills the fields, blocks while DrainPlan shuts down, then hands
    /// off to the coroutine.
    /// </summary>
    void Start()
    {
        // Get command line arguments to display update info
        string[] args = System.Environment.GetCommandLineArgs();

        // args[0] is the updater's own path, so the version and the link need at least three
        // entries. With fewer, nothing is downloaded.
        if (args.Length >= 3)
        {
            version = args[1];
            downloadLink = args[2];

            UpdateVersionText.text = version;
            downloadLinkText.text = downloadLink;

            // Determine OS-specific paths
            if (SystemInfo.operatingSystemFamily == OperatingSystemFamily.Windows)
            {
                Debug.Log("OS: Windows");

                pathToDrainPlan = Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName);

                // Goes one level above the updater's own folder. For example,
                // C:\App\Updater\Updater.exe gives C:\App.
                pathToDrainPlan = Path.GetDirectoryName(pathToDrainPlan);

                DrainPlanExecutable = Path.Combine(pathToDrainPlan, "DrainPlan.exe");

                Debug.Log("Path to Drainplan Dir: " + pathToDrainPlan);

                Debug.Log("Path to Drainplan executable: " + DrainPlanExecutable);

                isMacOS = false;


            }
            else if (SystemInfo.operatingSystemFamily == OperatingSystemFamily.MacOSX)
            {
                Debug.Log("OS: MacOS");
                
                pathToDrainPlan = Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName);

                pathToDrainPlan = Path.GetDirectoryName(pathToDrainPlan);
                // With the first call, this climbs five levels from the executable. For example,
                // /A/B/C/D/E/F/Updater becomes /A/B, and the executable resolves to
                // /A/B/Contents/MacOS/DrainPlan.
                pathToDrainPlan = Path.GetDirectoryName(pathToDrainPlan);
                pathToDrainPlan = Path.GetDirectoryName(pathToDrainPlan);
                pathToDrainPlan = Path.GetDirectoryName(pathToDrainPlan);

                DrainPlanExecutable = Path.Combine(pathToDrainPlan, "Contents", "MacOS", "DrainPlan");

                Debug.Log("Path to Drainplan: " + pathToDrainPlan);
                Debug.Log("Path to Drainplan executable: " + DrainPlanExecutable);

                isMacOS = true;

            }
            else
            {
                // On other platforms, pathToDrainPlan and DrainPlanExecutable stay null, but the
                // close step and the coroutine below still run.
                Debug.LogError("Unsupported platform for updater.");
            }


            // Check and close DrainPlan if it is running
            CheckAndCloseDrainPlan();

            // Download the files and replace existing ones
            StartCoroutine(DownloadAndReplaceUpdate(version, downloadLink));
        }
        else
        {
            Debug.LogError("Invalid command line arguments.");
        }
    }

    /// <summary>
    /// Runs synchronously inside Start. WaitForExit has no timeout, so the updater's frame stays
    /// blocked until each matching process has exited after being asked to close.
    /// </summary>
    void CheckAndCloseDrainPlan()
    {
        Process[] runningProcesses = Process.GetProcessesByName("DrainPlan");

        if (runningProcesses.Length > 0)
        {
            Debug.Log("DrainPlan is currently running. Closing it...");

            foreach (Process process in runningProcesses)
            {
                try
                {
                    process.CloseMainWindow();  // Try gracefully closing the main window
                    process.WaitForExit();  // Wait for the process to close
                    Debug.Log("DrainPlan closed successfully.");
                }
                catch (System.Exception e)
                {
                    Debug.LogError("Error closing DrainPlan: " + e.Message);
                }
            }
        }
        else
        {
            Debug.Log("DrainPlan is not currently running.");
        }
    }


    /// <summary>
    /// Downloads the whole archive into memory, then does every file step within a single frame
    /// once the request finishes.
    /// </summary>
    private System.Collections.IEnumerator DownloadAndReplaceUpdate(string updateVersion, string downloadLink)
    {

        UnityWebRequest downloadRequest = UnityWebRequest.Get(downloadLink);

        downloadRequest.downloadHandler = new DownloadHandlerBuffer();

        UnityWebRequestAsyncOperation operation = downloadRequest.SendWebRequest();

        // This name is relative. It is combined with the install root only after a successful
        // download.
        string tempZipFileName = "temp.zip";

        // The loop yields one frame per pass, so the slider and text refresh while the request
        // runs.
        while (!operation.isDone)
        {
            float progress = Mathf.Clamp01(operation.progress / 0.9f); // 0.9 cause 90% of the progress is downloading and 10% is extracting the files.
            downloadProgressSlider.value = progress;

            string progressDisplay = Mathf.Round(progress * 100f).ToString();
            string statusMessage = "";

            // Example: a raw progress of 0.45 becomes 0.5, which shows "Halfway there... (50%)". A
            // value of 0.3 falls through to the "Extracting files..." branch. Any raw progress of
            // 0.9 or more clamps to 100%.
            if (progress < 0.25f)
            {
                statusMessage = "Getting V" + version + " packages...";
            }
            else if (progress >= 0.5f && progress < 0.75f)
            {
                statusMessage = "Halfway there...";
            }
            else if (progress < 0.75f)
            {
                statusMessage = "Extracting files...";
            }
            else
            {
                statusMessage = "Almost done...";
            }

            progressText.text = statusMessage + " (" + progressDisplay + "%)";


            yield return null;
        }

        if (downloadRequest.result == UnityWebRequest.Result.Success)
        {
            Debug.Log("Download Complete successfully!");

            string tempZipPath = Path.Combine(pathToDrainPlan, tempZipFileName);
            // The buffered bytes have to be on disk because ZipFile.ExtractToDirectory reads from
            // a file path.
            File.WriteAllBytes(tempZipPath, downloadRequest.downloadHandler.data);

            try
            {

                Debug.Log("Beginning Extraction!");

                // The third argument lets the extracted entries overwrite files that already
                // exist.
                ZipFile.ExtractToDirectory(tempZipPath, pathToDrainPlan, true);
                File.Delete(tempZipPath);

                Debug.Log("Extraction and deletion successful.");

                // extract what we need

                string updateFolder = Path.Combine(pathToDrainPlan, "update");

                // Move top-level files
                string[] files = Directory.GetFiles(updateFolder);
                // If the archive has no top-level "update" folder, this throws. The catch below
                // then shows "Update failed."
                string[] directories = Directory.GetDirectories(updateFolder);


                foreach (string file in files)
                {
                    string destFile = Path.Combine(pathToDrainPlan, Path.GetFileName(file));
                    // The existing file is deleted first, because File.Move in this form throws
                    // when the destination exists.
                    if (File.Exists(destFile))
                    {
                        File.Delete(destFile);
                    }
                    File.Move(file, destFile);
                }


                // Move all directories

                foreach (string directory in directories)
                {
                    string destDir = Path.Combine(pathToDrainPlan, Path.GetFileName(directory));
                    // The whole existing folder is removed, so any files found only in the old
                    // folder are lost rather than merged.
                    if (Directory.Exists(destDir))
                    {
                        Directory.Delete(destDir, true);
                    }
                    Directory.Move(directory, destDir);
                }

                
                Debug.Log("File move successful.");

                // Delete now empty "update" folder

                if (Directory.GetFileSystemEntries(updateFolder).Length == 0)
                {
                    // This runs only when every entry was moved out, so a non-empty folder is left
                    // in place.
                    Directory.Delete(updateFolder);
                    Debug.Log("Deleted 'update' folder.");
                }

                Debug.Log("Update transfered successfully...");

                // Gives the extracted files read, write and execute rights recursively, so the
                // moved executable can be launched on macOS.
                if (isMacOS)
                {

                    Debug.Log($"Changing permissions...");

                    Process process = new Process
                    {
                        StartInfo = new ProcessStartInfo
                        {
                            FileName = "/bin/chmod",
                            Arguments = "-R 777 \"" + pathToDrainPlan + "\"",
                            UseShellExecute = false,
                            RedirectStandardOutput = true,
                            RedirectStandardError = true,
                            CreateNoWindow = true
                        }
                    };
                    process.Start();

                    // Both streams are read to the end before WaitForExit, so chmod cannot stall
                    // on a full output pipe. The error text is logged even when it is empty.
                    string output = process.StandardOutput.ReadToEnd();
                    string error = process.StandardError.ReadToEnd();
                    process.WaitForExit();
                    Debug.Log("Output: " + output);
                    Debug.LogError("Error: " + error);



                }


                // Launch the new DrainPlan
                ProcessStartInfo startInfo = new ProcessStartInfo
                {
                    FileName = DrainPlanExecutable,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    UseShellExecute = false,
                    CreateNoWindow = true
                };

                Process drainPlanProcess = new Process();
                drainPlanProcess.StartInfo = startInfo;
                // The new process is started before Application.Quit, so DrainPlan is already
                // launching as the updater exits.
                drainPlanProcess.Start();
                Application.Quit();
            }
            catch (System.Exception ex)
            {
                // Any exception during extraction, moving, chmod or launch lands here. The slider
                // is reset and the updater stays open showing the failure.
                Debug.LogError("Error completing update: " + ex.Message);
                downloadProgressSlider.value = 0f;
                progressText.text = "Update failed.";
            }
        }
        else
        {
            // A network or HTTP failure leaves the existing install untouched, because nothing was
            // written to disk.
            Debug.LogError("Error downloading updated files: " + downloadRequest.error);
            downloadProgressSlider.value = 0f;
            progressText.text = "Update failed.";
        }
    }
}

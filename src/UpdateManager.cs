using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using System.Collections;
using System.Collections.Generic;
using System;
using System.IO;
using System.IO.Compression;
using System.Diagnostics;
using TMPro;
using Debug = UnityEngine.Debug;

public class UpdateManager : MonoBehaviour
{
    //The firebaseversionurl refers to a cloud function which, when called, returns a json with the relevant latest version, plus a download link 
    private string firebaseVersionUrl = "https://version-service.example/getLatestAppVersion";

    public TextMeshProUGUI statusText;
    public TextMeshProUGUI LatestVersionText;
    public GameObject gearIcon;
    public GameObject tickIcon;
    public GameObject ErrorIcon;
    public GameObject UpdateMenu;


    [Header("Version Manager")]
    public string Windows_Version = "1.0";
    public string Mac_Version = "1.0";

    public GameObject ReleaseNotes;
    public TextMeshProUGUI ReleaseNotesHeader;

    private string LocalVersion;
    private string downloadLink;
    private string drainPlanDirectory;
    private string updaterExePath; // Path to Updater executable within DrainPlan folder

    private SaveManager savemanager;
    private MessagePromptScript promptmessage;

    [Header("")]
    public GameObject[] LicenseOverlays;


    

    void Start()
    {
        #region "Identifying OS"
        {
            string OS = "";


            //We use the operatingSystemFamily to determine what operating system (windows or mac) the application is compiled to (or being played to in editor)
            if (SystemInfo.operatingSystemFamily == OperatingSystemFamily.Windows)
            {
                firebaseVersionUrl = "https://version-service.example/getLatestAppVersion";
                LocalVersion = Windows_Version;
                OS = "Windows";
                // On Windows, the updater is expected in an Updater folder next to the running
                // executable. drainPlanDirectory is only set on this path.
                drainPlanDirectory = Path.GetDirectoryName(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName);
                updaterExePath = Path.Combine(drainPlanDirectory, "Updater", "DrainPlanUpdater.exe");
            }
            else if (SystemInfo.operatingSystemFamily == OperatingSystemFamily.MacOSX)
            {
                firebaseVersionUrl = "https://version-service.example/getLatestMacVersion";
                LocalVersion = Mac_Version;
                OS = "Mac";

                // On Mac, the updater app is expected inside the folder given by
                // Application.dataPath.
                string appDirectory = Path.Combine(Application.dataPath);
                updaterExePath = Path.Combine(appDirectory, "Updater.app", "Contents", "MacOS", "DrainPlanUpdater");
                
            }
            else
            {
                // LocalVersion stays null on this path, yet the check below still starts with the
                // Windows URL.
                Debug.LogError("Unsupported platform for update check.");
            }
            #endregion

            #region "Initialize UI VISUALS"
            //Putting these scripts at the end of the if check to see if we are running MAC OR Windows.
            //For Mac and Windows:
            UpdateMenu.SetActive(false);
            gearIcon.SetActive(false);
            tickIcon.SetActive(false);
            StartCoroutine(CheckForUpdates());

            Debug.Log("Current OS: " + OS);
            Debug.Log("Local Version: " + LocalVersion);
            Debug.Log("Updater Path: " + updaterExePath);


            #endregion
        }

    }

    void Update()
    {
        //DEBUG
        if (Input.GetKeyDown(KeyCode.U))
        {
            // Each key press starts another independent check, and these can overlap.
            StartCoroutine(CheckForUpdates());
        }
    }

    private IEnumerator CheckForUpdates()
    {
        using (UnityWebRequest www = UnityWebRequest.Get(firebaseVersionUrl))
        {
            #region Error checks
            yield return www.SendWebRequest();

            // Other failed results, such as a data processing error, are not caught here and go on
            // to parsing.
            if (www.result == UnityWebRequest.Result.ConnectionError || www.result == UnityWebRequest.Result.ProtocolError)
            {
                Debug.LogError("Error fetching latest version: " + www.error);
                statusText.text = "No Internet!\nVersion: " + LocalVersion;
                ErrorIcon.SetActive(true);
                tickIcon.SetActive(false);
                gearIcon.SetActive(false);
                yield break;
            }
            #endregion
            #region main Code
            // Surrounding whitespace is trimmed before the response is parsed.
            string json = www.downloadHandler.text.Trim();
            //We assume that the downloaded file will have a content like this: {"latestVersion":"1.0","directDownloadLink":""}
            // We will extract the information from the json using the nested LatestVersionResponse class
            LatestVersionResponse response = JsonUtility.FromJson<LatestVersionResponse>(json);
            

            // JsonUtility leaves missing fields null, and a null latestVersion would make
            // CompareVersions fail at Split.
            if (response != null)
            {
                Debug.Log("Latest Version: " + response.latestVersion);

                if (CompareVersions(response.latestVersion, LocalVersion) > 0)
                {
                    
                    Debug.Log("Update available: " + response.latestVersion);
                    statusText.text = "Update Available (" + response.latestVersion + ")";
                    downloadLink = response.directDownloadLink;
                    gearIcon.SetActive(true);
                    tickIcon.SetActive(false);
                    ErrorIcon.SetActive(false);
                    gearIcon.GetComponent<Animator>().Play("GearAnimation");
                    UpdateMenu.SetActive(true);
                    // StartUpdateProcess reads this text back as the version argument for the
                    // updater.
                    LatestVersionText.text = response.latestVersion;
                    


                }
                else if (CompareVersions(response.latestVersion, LocalVersion) == 0)
                {
                    Debug.Log("Up to date. Version: " + LocalVersion);
                    statusText.text = "Up to date. Version: " + LocalVersion;
                    gearIcon.SetActive(false);
                    tickIcon.SetActive(true);
                    ErrorIcon.SetActive(false);

                    ReleaseNotes.SetActive(true);
                    ReleaseNotesHeader.text = LocalVersion + " Release Notes";
                    
                }
                else
                {
                    Debug.Log("Local version is ahead of the latest version.");
                    statusText.text = "Local version is ahead of the latest version.";
                    gearIcon.SetActive(false);
                    tickIcon.SetActive(true);
                    ErrorIcon.SetActive(false);
                }
            }
            else
            {
                Debug.LogError("Failed to parse latest version response JSON: " + json);
                statusText.text = "Failed to parse latest version response JSON: " + json;
            }
            #endregion
        }
    }

    private int CompareVersions(string version1, string version2)
    {
        //compares local and latest versions so that we know whether we need to update the app or not.
        string[] v1 = version1.Split('.');
        string[] v2 = version2.Split('.');

        for (int i = 0; i < Mathf.Min(v1.Length, v2.Length); i++)
        {
            // int.Parse throws on any non-numeric part, such as "1.0b" or an empty part from
            // "1..0", so both versions must be plain dot-separated integers.
            int num1 = int.Parse(v1[i]);
            int num2 = int.Parse(v2[i]);

            if (num1 > num2)
                return 1;
            if (num1 < num2)
                return -1;
        }

        // When all shared parts are equal, the version with more parts counts as newer. "1.10" vs
        // "1.9" gives 1 because 10 > 9, and "1.0.1" vs "1.0" gives 1, but "1.0" vs "1.0.0" also
        // gives -1.
        return v1.Length.CompareTo(v2.Length);
    }

    public void StartUpdateProcess()
    {
        //To prevent user data loss when updating (restarting). We will invoke save actions before we actually run the updater program 

        savemanager = FindFirstObjectByType<SaveManager>();
        promptmessage = FindFirstObjectByType<MessagePromptScript>();

        bool overlaysActive = false;
        foreach (GameObject overlay in LicenseOverlays)
        {
            if (overlay.activeSelf)
            {
                overlaysActive = true;
            }
        }

        // While a license overlay is showing, the save is skipped and the update goes straight to
        // the delay.
        if (overlaysActive)
        {
            StartCoroutine(DelayBeforeUpdate());
        }
        else
        {
            SaveDrawing(true);
        }
        UpdateMenu.SetActive(false);
    }
    public void SaveDrawing(bool save)
    {
        

        //Diagram will save
        if(save && savemanager != null)
        {
            // If no SaveManager exists in the scene, the update still proceeds, just without
            // saving.
            savemanager.SaveDrawing(false);
        }
        StartCoroutine(DelayBeforeUpdate());
        
    }

    //Wraps a value as a single quoted command line argument
    private static string QuoteArgument(string value)
    {
        // Strips embedded quotes and trailing backslashes, since a backslash just before the
        // closing quote would escape it in Windows argument parsing. For example C:\dir\ becomes
        // "C:\dir", and null becomes "".
        return "\"" + (value ?? string.Empty).Replace("\"", string.Empty).TrimEnd('\\') + "\"";
    }


    //After the chosen save action is retrieved (either canceled, or completed), execute update process
    private IEnumerator DelayBeforeUpdate()
    {
        // Both paths through StartUpdateProcess arrive here, so every update waits 3.5 s in total
        // before the updater launches.
        yield return new WaitForSeconds(1.5f);
        
        
        // This depends on StartUpdateProcess having found a MessagePromptScript, because this
        // field is only set there.
        promptmessage.SendPrompt("Updating DrainPlan...", false);
        Debug.Log("Updating Now");

        //optional small delay. This lets the UI update before the updater actually runs
        yield return new WaitForSeconds(2f);

        #region "Windows"
        if (SystemInfo.operatingSystemFamily == OperatingSystemFamily.Windows)
        {
            if (File.Exists(updaterExePath))
            {
                // Both arguments come from the last check that found an update. Without one, the
                // link is null and is passed as "". The runas verb asks Windows for an elevated
                // start.
                System.Diagnostics.Process.Start(new ProcessStartInfo(updaterExePath, QuoteArgument(LatestVersionText.text) + " " + QuoteArgument(downloadLink)) { Verb = "runas" });
            }
            else
            {
                Debug.LogError("Updater not found.");
            }
        }
        #endregion

        #region "MacOS"
        else if (SystemInfo.operatingSystemFamily == OperatingSystemFamily.MacOSX)
        {
            if (File.Exists(updaterExePath))
            {
                Debug.Log("Updater executable found at: " + updaterExePath);

                // Prepare arguments for the updater
                string arguments = QuoteArgument(LatestVersionText.text) + " " + QuoteArgument(downloadLink);

                // Prepare START INFO for the updater executable
                ProcessStartInfo startInfo = new ProcessStartInfo
                {
                    FileName = updaterExePath,
                    Arguments = arguments,
                    UseShellExecute = false,
                    CreateNoWindow = true
                };

                // Start the Updater process
                System.Diagnostics.Process process = new System.Diagnostics.Process { StartInfo = startInfo };
                // With UseShellExecute off, the updater binary inside the app bundle is started
                // directly without a window.
                process.Start();

                // Quit the current application to ensure the updater can replace files
                if (Application.platform == RuntimePlatform.OSXPlayer)
                {
                    Debug.Log("Quitting application on macOS.");
                    UnityEngine.Application.Quit();
                }
            }
            else
            {
                Debug.LogError("Updater not found at: " + updaterExePath);
            }
        }
        #endregion

        else
        {
            Debug.LogError("Unsupported platform for update execution.");
        }

        // Every platform branch falls through to here, including the ones where the updater was
        // not found, so the application always quits at the end of this coroutine.
        UnityEngine.Application.Quit();
    }

    //This is a replica held within the cloud functions script. It is an object that holds 2 strings: the latest version and the download link 
    [System.Serializable]
    public class LatestVersionResponse
    {
        public string latestVersion;
        public string directDownloadLink;
    }
}

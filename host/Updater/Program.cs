// The updater's start: what Unity's player does for the second program, DrainPlanUpdater. It builds the
// updater's scene (one DrainPlanUpdater with its progress text, slider and labels) and runs the frames,
// about 60 a second, until the updater quits. When nothing is left running (the download failed or the
// command line was wrong) its window would only wait to be closed: the program ends then.
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DrainPlan.Updater
{
    public static class UpdaterPlayer
    {
        public static int Main()
        {
            Build();
            Run();
            return 0;
        }

        /// <summary>The updater's scene: a canvas holding the DrainPlanUpdater, its texts and its slider.</summary>
        public static DrainPlanUpdater Build()
        {
            Engine.Reset();
            Application.QuitRequested = false;
            Engine.BeginLoad();
            var canvas = new GameObject("Canvas", true);
            canvas.AddComponent<Canvas>();
            var updater = Ui("DrainPlanUpdater", canvas.transform).AddComponent<DrainPlanUpdater>();
            updater.progressText = Ui("ProgressText", updater.transform).AddComponent<TextMeshProUGUI>();
            updater.downloadProgressSlider = Ui("DownloadProgressSlider", updater.transform).AddComponent<Slider>();
            updater.UpdateVersionText = Ui("UpdateVersionText", updater.transform).AddComponent<TextMeshProUGUI>();
            updater.downloadLinkText = Ui("DownloadLinkText", updater.transform).AddComponent<TextMeshProUGUI>();
            Engine.EndLoad();
            return updater;
        }

        /// <summary>Runs frames until the updater quits or has nothing left running.</summary>
        public static void Run()
        {
            do
            {
                Engine.Frame();
                Thread.Sleep(16);
            }
            while (!Application.QuitRequested && Engine.HasCoroutines);
            Engine.Quit();
        }

        static GameObject Ui(string name, Transform parent)
        {
            var go = new GameObject(name, true);
            go.transform.SetParent(parent, false);
            return go;
        }
    }
}

// Stand-in for the StandaloneFileBrowser (SFB) file dialogs (DrainPlan runs without Unity or a desktop).
using System.Collections.Generic;

namespace SFB
{
    public struct ExtensionFilter
    {
        public string Name;
        public string[] Extensions;

        public ExtensionFilter(string filterName, params string[] filterExtensions)
        {
            Name = filterName;
            Extensions = filterExtensions;
        }
    }

    /// <summary>
    /// Each dialog answers with the next path that the host queued; null, "" or an empty queue
    /// means the user cancelled.
    /// </summary>
    public static class StandaloneFileBrowser
    {
        internal static readonly Queue<string> Answers = new Queue<string>();

        /// <summary>The chosen path in an array, or an empty array when cancelled.</summary>
        public static string[] OpenFilePanel(string title, string directory, string extension, bool multiselect)
        {
            string path = Answer();
            return path == "" ? new string[0] : new[] { path };
        }

        /// <summary>The chosen path, or "" when cancelled.</summary>
        public static string SaveFilePanel(string title, string directory, string defaultName, string extension)
        {
            return Answer();
        }

        public static string SaveFilePanel(string title, string directory, string defaultName, ExtensionFilter[] extensions)
        {
            return Answer();
        }

        private static string Answer()
        {
            string path = Answers.Count > 0 ? Answers.Dequeue() : null;
            if (string.IsNullOrEmpty(path))
            {
                path = "";
            }
            return path;
        }
    }
}

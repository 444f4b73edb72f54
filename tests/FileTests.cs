/*
 * Drives a scripted Host through drawing, labelling, saving, opening, recent-drawing and quit
 * scenarios, then checks the files written to disk, the object tree and the stored preferences.
 * Each script is a list of command strings (frames, mouse, click, key, call, dialog, pointer, type
 * and others) passed to Run, and the shared scripts are run in a fixed order: Start first, then
 * the runs, then Labels, then Objects. A "dialog" command with no path stands for a cancelled file
 * dialog; with a path it answers the next file dialog. Drawings compared across a save and an open
 * go through Shown, AsLoaded and Settled, which strip what legitimately differs between a drawn
 * and a reloaded drawing.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using DrainPlan.Host;
using TMPro;
using UnityEngine;
using Xunit;

namespace DrainPlan.Tests
{
    /// <summary>
    /// xUnit creates a new instance for each test, so every test gets its own folder, made by the
    /// constructor and removed by Dispose.
    /// </summary>
    public sealed class FileTests : IDisposable
    {
        /// <summary>
        /// Every host that draws runs this first; the later scripts assume it has already run.
        /// </summary>
        static readonly string[] Start = { "frames 120", "pointer PenCanvas PointerEnter" };

        // A foul run MH1, MH2 (circle: M M), bend B1, MH3 (outfall: O) and a storm run S1, S2 (rainwater pipe: R).
        static readonly string[] FoulRun =
        {
            "call Toolbar.FoulLine", "mouse 760 800", "click 0", "mouse 960 800", "key M", "key M", "click 0", "mouse 960 650", "click 1",
            "mouse 1160 650", "key O", "click 0", "key Return", "frames 20",
        };

        /// <summary>
        /// Its two chambers first appear as SW0 and SW1, the names that Labels renames to S1 and
        /// S2.
        /// </summary>
        static readonly string[] StormRun =
        {
            "call Toolbar.StormLine", "mouse 760 300", "click 0", "mouse 960 300", "key R", "click 0", "key Escape", "frames 20",
        };

        /// <summary>
        /// Foul first, then storm, so chambers are created in the order FW0, FW1, FW2, FW3, SW0,
        /// SW1; the tests that list chambers expect that order under their new names.
        /// </summary>
        static readonly string[] Runs = FoulRun.Concat(StormRun).ToArray();

        /// <summary>
        /// The "N" format gives the GUID as 32 hex digits without hyphens, so concurrently running
        /// tests never share a folder.
        /// </summary>
        readonly string folder = Path.Combine(Path.GetTempPath(), "drainplan-files-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// The folder must exist before any save writes into it.
        /// </summary>
        public FileTests() => Directory.CreateDirectory(folder);

        /// <summary>
        /// Deleting recursively also removes every drawing, PNG and backup a test wrote there.
        /// </summary>
        public void Dispose() => Directory.Delete(folder, true);

        /// <summary>Selects the chamber, types its label (which names it) and leaves it.</summary>
        static string[] Label(string chamber, string text) =>
            new[] { $"call Chambers/{chamber}:ChamberProperties.ChamberSelect", "frames 2", $"type Chambers/{chamber}/ReferenceText/ReferenceInputField {text}",
                $"call Chambers/{text}:ChamberProperties.HideRefs" };

        /// <summary>
        /// Each label's last call uses the typed text as the path, because typing the label renames
        /// the chamber's object. After the six renames, MH1 is selected again, its invert level is
        /// typed, and a click away from it at 1500,900 leaves it.
        /// </summary>
        static readonly string[] Labels = new[] { ("FW0", "MH1"), ("FW1", "MH2"), ("FW2", "B1"), ("FW3", "MH3"), ("SW0", "S1"), ("SW1", "S2") }
            .SelectMany(l => Label(l.Item1, l.Item2)).Concat(new[] { "call Chambers/MH1:ChamberProperties.ChamberSelect", "frames 2",
                "type Chambers/MH1/ReferenceText/ILInputField IL 23.50", "mouse 1500 900", "click 0", "frames 5" }).ToArray();

        // A defect on the pipe MH1-MH2, a square, a line shape, a text box, a plot, a bush, a road, a dimension along the
        // square's top with its length typed, and a circle filled green (left selected).
        static readonly string[] Objects =
        {
            "pointer PenCanvas PointerExit", "pointer Lines/line:3/Overlays/Overlay[1] PointerDown 1", "pointer Lines/line:3/Overlays/Overlay[1] PointerUp 1",
            "pointer PropertiesManager/LineProperties/AddDefect PointerClick", "pointer PenCanvas PointerEnter", "mouse 860 780", "frames 2", "click 0",
            "type Defect(Clone)/Textbox Root intrusion", "call PropertiesManager.CloseAll",
            "call Toolbar.Square", "mouse 1300 300", "down 0", "mouse 1480 390", "frames 2", "up 0",
            "call Toolbar.Line", "mouse 300 300", "click 0", "mouse 400 300", "click 0", "mouse 400 400", "click 0", "key Return",
            "call Toolbar.TextBox", "mouse 300 600", "down 0", "mouse 480 660", "frames 2", "up 0", "type TextBoxes/TextBox/InputField Site entrance",
            "mouse 1500 150", "click 0",
            "call Toolbar.Plottool", "mouse 1300 700", "click 0", "mouse 1480 700", "click 0", "mouse 1480 850", "click 0", "key Return",
            "call Toolbar.AddBush", "mouse 300 900", "frames 2", "click 0", "key Return",
            "call Toolbar.Road_Straight", "mouse 600 150", "frames 2", "click 0", "key Return",
            "call Toolbar.DimensionTool", "pointer PenCanvas PointerExit", "pointer Squares/Square/ScalePoints/TopLeft PointerClick",
            "pointer Squares/Square/ScalePoints/TopRight PointerClick", "type Dimensions/Dimension/Text 10.26 m",
            "call Toolbar.Circle", "pointer PenCanvas PointerEnter", "mouse 1550 300", "down 0", "mouse 1640 390", "frames 2", "up 0", "pointer PenCanvas PointerExit",
            "pointer Circles/Circle PointerDown", "call ShapeEditorScript.SetInfilColour", "type ColorSelector/hexInputField #00FF00", "frames 10",
            "call ColorSelector.SelectColor", "frames 5",
        };

        /// <summary>
        /// What the tree shows of the drawing, leaving out the label fields' empty placeholders and the points of line
        /// shapes and plots: their renderers' points show where they are, and a loaded one is named after its prefab copy
        /// (a loaded line point also keeps the prefab's size).
        /// </summary>
        static string Shown(Host host, string path) =>
            string.Join("\n", host.Tree(path).Split('\n').Where(l => !new[] { "Placeholder", "LinePointScript", "MoveWithGridScript" }.Any(l.Contains)));

        /// <summary>
        /// Resolved through Session.Path, so this reads from whichever Host is current; after
        /// Labels, the names are the typed labels.
        /// </summary>
        static ChamberProperties Chamber(string name) => Session.Path("Chambers/" + name).GetComponent<ChamberProperties>();

        /// <summary>
        /// The first SaveAs is cancelled and the second writes a file, so the test checks both
        /// outcomes on the same drawing.
        /// </summary>
        [Fact]
        public void J18_SaveAsWritesTheDrawingNamesItAndListsIt()
        {
            string path = Path.Combine(folder, "site.drainage");
            using var host = new Host().Run(Start).Run("call Toolbar.FoulLine", "mouse 760 800", "click 0", "mouse 960 800", "click 0", "key Return",
                "frames 20", "call MenuScript.File", "dialog", "pointer FileMenu/SaveAs PointerClick");
            // A cancelled dialog writes nothing and renames nothing.
            Assert.Empty(Directory.GetFiles(folder));
            // The default name stays in place because the cancelled dialog gave no path.
            Assert.Equal("Untitled", host.Find<DrawingManager>().FileName);

            host.Run("dialog " + path, "pointer FileMenu/SaveAs PointerClick");
            var saved = JsonUtility.FromJson<SaveManager.Serializablelist>(File.ReadAllText(path));
            // The two chambers of the one foul run are saved as drawing-wide dots, in creation
            // order, under the codes their ChamberProperties carry.
            Assert.Equal(new[] { "FW0", "FW1" }.Select(n => Chamber(n).code), saved.Dots.Select(d => d.code));
            // The single line refers to its chambers by code, in the same order as the dots.
            Assert.Equal(saved.Dots.Select(d => d.code), saved.Lines.Single().dotCodes);
            // The stored drawing name is the file name without its extension.
            Assert.Equal("site", saved.Drawinging.Single().filename);
            // Re-serialising the parsed file with pretty printing gives back the exact text, so
            // the file is written in JsonUtility's indented format.
            Assert.Equal(JsonUtility.ToJson(saved, true), File.ReadAllText(path));
            Assert.Contains("  site (DrawingManager)", host.Tree("Camera"));
            Assert.Equal("site", host.Find<MenuManager>().Drawingnametext.text);
            Assert.Equal(path, host.Find<DrawingManager>().FilePath);
            Assert.Contains("site (Image, Button, RDFieldBttn)", host.Tree("RecentDrawings"));
            // The recent list stores the full path, which is what lets a row reopen its drawing.
            Assert.Contains(path, File.ReadAllText(Path.Combine(host.Data, "recentDrawings.json")));

            // Ctrl+S needs the licence: after a change it leaves the file as it was and opens no save dialog.
            host.Run("call GridSettings.SetDotGrid", "dialog " + Path.Combine(folder, "other.drainage"), "hold LeftControl", "key S", "release LeftControl");
            // The change from SetDotGrid is not written, and the folder still holds one file, so
            // other.drainage was never created.
            Assert.Equal(JsonUtility.ToJson(saved, true), File.ReadAllText(path));
            Assert.Single(Directory.GetFiles(folder));
        }

        [Fact]
        public void SaveAsThatCannotWriteSaysSo()
        {
            // The "gone" folder does not exist, so writing fails and the user is told by a prompt.
            using var host = new Host().Run(Start).Run(FoulRun).Run("dialog " + Path.Combine(folder, "gone", "site.drainage"), "call MenuManager.SaveAs");
            Assert.Contains("Unable To Save 'site'!", host.Prompts());
        }

        [Fact]
        public void J19_OpenRestoresWhatWasSaved()
        {
            string path = Path.Combine(folder, "site.drainage"), png = Path.Combine(folder, "site.png");
            // A 64×32 PNG is written for AddReferenceImage to load through the next dialog.
            File.WriteAllBytes(png, new Texture2D(64, 32).EncodeToPNG());
            string saved, drawing, view, aco = Path.Combine(folder, "aco.drainage");

            // An Aco channel opens with the one run it was saved with.
            using (new Host().Run(Start).Run("call Toolbar.AddAco", "frames 20", "mouse 1400 800", "frames 2", "click 0", "key Return", "dialog " + aco, "call MenuManager.SaveAs")) { }
            // A fresh Host loads the Aco file and should show exactly one child under Lines.
            using (new Host().Run("frames 2", "dialog " + aco, "call MenuManager.Load", "frames 60"))
                Assert.Single(Session.Path("Lines").transform.Cast<Transform>());

            // Builds a drawing that uses most features: a reference image with opacity 0.6, a dot
            // grid at opacity 0.4 with the guide toggled, a view moved by holding RightArrow, both
            // runs, the labels and every object in Objects.
            using (var host = new Host().Run(Start).Run("dialog " + png, "call Toolbar.AddReferenceImage", "call OverlaySettings.ResetPosition",
                "slider ImageOpacitySlider 0.6", "call GridSettings.SetDotGrid", "slider GridSlider 0.4", "call GridSettings.ToggleGuide",
                "hold RightArrow", "frames 10", "release RightArrow", "frames 30").Run(Runs).Run(Labels).Run(Objects))
            {
                host.Run("dialog " + path, "call MenuManager.SaveAs");
                // The file and both trees are captured inside the block, before the host is
                // disposed and a fresh one opens the file.
                saved = File.ReadAllText(path);
                (drawing, view) = (AsLoaded(Shown(host, "DrawingCanvas")), host.Tree("Camera"));
            }

            // The circle is selected again, as it was when saved (its scale points and rotation ring show).
            using var opened = new Host().Run("frames 2", "dialog " + path, "call MenuManager.Load", "frames 60", "pointer Circles/Circle PointerDown");
            // The expected tree went through AsLoaded, so loader-specific naming and label sizes
            // match.
            Assert.Equal(drawing, Shown(opened, "DrawingCanvas"));
            Assert.Equal(view, opened.Tree("Camera"));
            Assert.Equal("00FF00", Session.Path("Circles/Circle").GetComponent<ShapeScript>().GetInfilColourAsHex());
            Assert.True(Chamber("MH2").FMH_Circle_Style && Chamber("MH3").outfall_style && Chamber("S2").RWP_Style && Chamber("B1").isBend);
            Assert.True(Chamber("B1").ChamberFoul && Chamber("S1").ChamberStorm);
            Assert.Equal((FontStyles.Normal, "IL 23.50"), (Chamber("MH1").ReferenceInputField.textComponent.fontStyle, Chamber("MH1").ILInputField.text));
            Assert.True(opened.Find<GridManager>().isDot && !opened.Find<GridManager>().GridLines.activeSelf);
            // The last argument is a precision of 3 decimal places, allowing for float round-off
            // in the stored opacity.
            Assert.Equal(0.4f, opened.Find<OverlayManager>().GridOpacity, 3);

            // A cancelled open leaves the drawing as it is.
            opened.Run("dialog", "call MenuManager.Load", "frames 30");
            // The same Shown tree as before the cancelled Load proves that nothing was cleared or
            // replaced.
            Assert.Equal(drawing, Shown(opened, "DrawingCanvas"));

            opened.Run("call MenuManager.Save");
            // Save writes back to the opened path; Settled drops the fields the program recomputes
            // on opening before the two files are compared.
            Assert.Equal(Settled(saved), Settled(File.ReadAllText(path)));
            // A clean run also requires that no faults were recorded during the load and save.
            Assert.Empty(opened.Faults);
        }

        /// <summary>
        /// The drawn tree as the loaded drawing shows it: a pipe label's box is fitted to its area once it is shown (80
        /// high), a loaded text box keeps its prefab copy's name, and a loaded dimension label gets no DragScriptWorld
        /// (the tool adds one).
        /// </summary>
        static string AsLoaded(string tree) =>
            tree.Replace("x20\n", "x80\n").Replace("TextBox [TextBox]", "TextBoxPrefab(Clone) [TextBox]").Replace(", DragScriptWorld, EventTrigger)", ")");

        /// <summary>
        /// The file without what the program itself redoes on opening: pipe label boxes are fitted anew, and a drawing
        /// saved without title block rows gets the default rows.
        /// </summary>
        static string Settled(string json)
        {
            // Expects a top-level Lines array whose entries each have a RefOverlays array.
            var file = JsonNode.Parse(json);
            // Drops refobjscale from every pipe label, because label boxes are refitted on
            // opening.
            foreach (var label in file["Lines"].AsArray().SelectMany(l => l["RefOverlays"].AsArray())) label.AsObject().Remove("refobjscale");
            // Drops TitleBlocks, because default rows are added on opening when none were saved.
            file.AsObject().Remove("TitleBlocks");
            return file.ToJsonString();
        }

        /// <summary>
        /// Eleven saves overflow the list, and a new Host must read the list written by the old
        /// one.
        /// </summary>
        [Fact]
        public void RecentListKeepsTenAcrossStartsAndARowOpensItsDrawing()
        {
            string list;
            using (var host = new Host().Run(Start).Run(Runs).Run(Labels))
            {
                // Saves d0 through d10; each SaveAs puts the new name at the head of the recent
                // list.
                for (int i = 0; i < 11; i++) host.Run("dialog " + Path.Combine(folder, $"d{i}.drainage"), "call MenuManager.SaveAs");
                list = File.ReadAllText(Path.Combine(host.Data, "recentDrawings.json"));
            }

            using var next = new Host();
            // Written before the first frames run, so the list is in place when the new Host
            // starts up and builds its rows.
            File.WriteAllText(Path.Combine(next.Data, "recentDrawings.json"), list);
            next.Run("frames 2");
            var rows = Session.Path("RecentDrawings").transform;
            // Newest first, with d0, the oldest of the eleven, dropped to keep ten.
            Assert.Equal(new[] { "d10", "d9", "d8", "d7", "d6", "d5", "d4", "d3", "d2", "d1" }, rows.Cast<Transform>().Select(r => r.name));

            // Clicking a row opens its drawing, which renames the DrawingManager object and
            // restores the six labelled chambers.
            next.Run("call MenuScript.File", "pointer RecentDrawings/d3 PointerClick", "frames 30");
            Assert.Contains("  d3 (DrawingManager)", next.Tree("Camera"));
            Assert.Equal(new[] { "MH1", "MH2", "B1", "MH3", "S1", "S2" }, Session.Path("Chambers").transform.Cast<Transform>().Select(c => c.name));
            // Opening d3 moves it to the head of both the shown rows and the stored list.
            Assert.Equal("d3", rows.GetChild(0).name);
            Assert.StartsWith("{\"Drawings\":[{\"DrawingName\":\"d3\"", File.ReadAllText(Path.Combine(next.Data, "recentDrawings.json")));
        }

        [Fact]
        public void J20_QuitSavesInPlaceOrToABackupKeepingTen()
        {
            string path = Path.Combine(folder, "site.drainage");
            // Only the foul run has been saved, so the file holds four dots while the host is
            // still running.
            using (var host = new Host().Run(Start).Run(FoulRun).Run("dialog " + path, "call MenuManager.SaveAs").Run(StormRun))
                Assert.Equal(4, JsonUtility.FromJson<SaveManager.Serializablelist>(File.ReadAllText(path)).Dots.Count);
            // By now the disposed host has written the storm run into the same file, giving six
            // dots.
            Assert.Equal(6, JsonUtility.FromJson<SaveManager.Serializablelist>(File.ReadAllText(path)).Dots.Count);

            using var backup = new Host();
            string backups = Directory.CreateDirectory(Path.Combine(backup.Data, "AutoSaveBackUp")).FullName;
            // Ten existing backups fill the folder to its limit before an unsaved drawing is quit.
            for (int i = 0; i < 10; i++) File.WriteAllText(Path.Combine(backups, $"AutoSave_2020010{i}.drainage"), "{}");
            backup.Run(Start).Run(Runs).Run("quit");
            var files = Directory.GetFiles(backups);
            // Still ten files, so writing the new backup removed an old one.
            Assert.Equal(10, files.Length);
            // The new backup is the one file whose name lacks the seeded "AutoSave_2020" prefix.
            var written = Assert.Single(files, f => !Path.GetFileName(f).StartsWith("AutoSave_2020"));
            Assert.Equal(6, JsonUtility.FromJson<SaveManager.Serializablelist>(File.ReadAllText(written)).Dots.Count);
        }

        [Fact]
        public void AutosaveSwitchedOffWritesNothingAndIsRemembered()
        {
            // Autosave is turned off before drawing, so quitting has nothing to back up.
            using var host = new Host().Run(Start).Run("call Toolbar.ToggleAutoSaveState").Run(Runs).Run("quit");
            Assert.False(Directory.Exists(Path.Combine(host.Data, "AutoSaveBackUp")));
            // The preference is stored as 0, so a later start reads autosave as off.
            Assert.Contains("\"AutoSaveEnabled\": 0", File.ReadAllText(Path.Combine(host.Data, "playerprefs.json")));
        }

        [Fact]
        public void OldFormatWithDotsInsideEachLineIsConverted()
        {
            string path = Path.Combine(folder, "old.drainage");
            using (var host = new Host().Run(Start).Run(Runs).Run(Labels).Run("dialog " + path, "call MenuManager.SaveAs"))
            {
            }
            // The older layout: no drawing-wide dots; every line carries copies of its own chambers.
            var file = JsonNode.Parse(File.ReadAllText(path));
            var dots = file["Dots"].AsArray().ToDictionary(d => (string)d["code"], d => d);
            foreach (var line in file["Lines"].AsArray())
            {
                // DeepClone is needed because a System.Text.Json node can belong to only one
                // parent, and a dot may also be listed by another line.
                line["dots"] = new JsonArray(line["dotCodes"].AsArray().Select(c => dots[(string)c].DeepClone()).ToArray());
                line.AsObject().Remove("dotCodes");
            }
            // An empty Dots array, together with the per-line dots, makes the loader treat the
            // file as the old layout.
            file["Dots"] = new JsonArray();
            File.WriteAllText(path, file.ToJsonString());

            using var opened = new Host().Run("frames 2", "dialog " + path, "call MenuManager.Load", "frames 60");
            Assert.Contains("Old Save File Detected! Converting Data structure!", opened.Log.ToString());
            Assert.Equal(new[] { "MH1", "MH2", "B1", "MH3", "S1", "S2" }, Session.Path("Chambers").transform.Cast<Transform>().Select(c => c.name));
            // The converted foul line lists its four chambers in drawing order, taken from the
            // per-line copies.
            Assert.Equal(new[] { "MH1", "MH2", "B1", "MH3" }, Chamber("MH3").line.dots.Select(d => d.name));
            // The foul pipe's points are rebuilt from the chambers' saved positions.
            Assert.Contains("points=(-113.40, 145.80, 0.00) (0.00, 145.80, 0.00) (0.00, 59.40, 0.00) (113.40, 59.40, 0.00)", opened.Tree("Lines"));
        }
    }
}

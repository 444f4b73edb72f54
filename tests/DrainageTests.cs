/*
 * Checks the drawing of drainage runs: a Toolbar tool is chosen, the mouse moves, clicks place
 * chambers, and Return, Escape or a right click ends or bends a run. Every test runs `Start`
 * first, which waits 120 frames and enters PenCanvas so that clicks land on the drawing canvas.
 * Results are read through `Session.Path` under "Chambers" and "Lines", from ChamberProperties
 * flags, lineController dots and the text `Tree`. Most tests finish by requiring `host.Faults` to
 * be empty. Chamber names such as FW0 and SW1 carry the run type and the order of placement, as
 * the assertions show.
 */
using System.Linq;
using DrainPlan.Host;
using UnityEngine;
using Xunit;

namespace DrainPlan.Tests
{
    public class DrainageTests
    {
        /// <summary>
        /// Shared opening commands for every test in this class.
        /// </summary>
        static readonly string[] Start = { "frames 120", "pointer PenCanvas PointerEnter" };

        // A storm run SW0 (-113.4, -135), SW1 (0, -135), SW2 (113.4, -135), ended with Escape.
        static readonly string[] StormRun =
        {
            "call Toolbar.StormLine", "mouse 760 300", "click 0", "mouse 960 300", "click 0", "mouse 1160 300", "click 0", "key Escape", "frames 20",
        };

        /// <summary>
        /// Paths are relative to the Chambers parent, e.g. "SW1" or "Aco/0".
        /// </summary>
        static ChamberProperties Chamber(string path) => Session.Path("Chambers/" + path).GetComponent<ChamberProperties>();

        [Fact]
        public void J3_FoulRunOfThreeChambersWithABend()
        {
            // The right click at 960, 650 places a bend, and the mouse then moves on to 1160, 650
            // for one frame so the ghost chamber can follow it.
            using var host = new Host().Run(Start).Run("call Toolbar.FoulLine", "mouse 760 800", "click 0", "mouse 960 800", "click 0",
                "mouse 960 650", "click 1", "mouse 1160 650", "frames 1");
            // The ghost chamber must sit exactly on the grid cursor.
            Assert.Equal(host.Find<GridManager>().cursor.transform.localPosition, host.Find<GhostMH>().GhostMH_.transform.localPosition);
            host.Run("click 0", "key Return", "frames 20");

            // Screen x 760, 960 and 1160 map to -113.4, 0 and 113.4; screen y 800 and 650 map to
            // 145.8 and 59.4.
            Assert.Contains("points=(-113.40, 145.80, 0.00) (0.00, 145.80, 0.00) (0.00, 59.40, 0.00) (113.40, 59.40, 0.00)", host.Tree("Lines"));
            // Both ends of the run get square foul chambers, while the right-clicked FW2 becomes a
            // bend with no style.
            Assert.True(Chamber("FW0").FMH_Square_Style && Chamber("FW0").ChamberFoul && Chamber("FW3").FMH_Square_Style);
            Assert.True(Chamber("FW2").isBend && Chamber("FW2").none_style);
            var line = Chamber("FW3").line;
            Assert.Equal(host.Find<LineOptions>().DefaultFoul, line.ThisLineRenderer.startColor);
            // Return ends line mode.
            Assert.False(host.Find<Toolbar>().linemode);
            Assert.Empty(host.Faults);
        }

        [Fact]
        public void J3_GhostHotKeysPickTheNextStyleAndLightTheirKey()
        {
            using var host = new Host().Run(Start).Run("call Toolbar.FoulLine", "mouse 760 800", "key G", "frames 10");
            // On a foul line G is the sink gully, the second style under G.
            Assert.Equal("G<sub>2</sub>", Session.Path("ChamberStyleManager/KeyG/G/Text").GetComponent<TMPro.TextMeshProUGUI>().text);
            host.Run("key Q", "click 0", "mouse 960 800", "key M", "key M", "click 0", "frames 10");
            Assert.True(Chamber("FW0").SinkGully_Style);
            // After Q, the placed FW0 stands at 315 degrees.
            Assert.Equal(315, Chamber("FW0").Chamber.transform.rotation.eulerAngles.z, 1);
            // M pressed twice steps past the first style under M to the circle manhole.
            Assert.True(Chamber("FW1").FMH_Circle_Style);
        }

        [Fact]
        public void J3_RightClickOrEnterWithNoLineDoesNothing()
        {
            using var host = new Host().Run(Start).Run("click 1", "key Return", "call Toolbar.FoulLine", "key Return", "click 1", "frames 5");
            // Each Tree prints a single line, the parent alone, so no chamber or line was made.
            Assert.Single(host.Tree("Chambers").Trim().Split('\n'));
            Assert.Single(host.Tree("Lines").Trim().Split('\n'));
            Assert.False(host.Find<Toolbar>().linemode);
            Assert.Empty(host.Faults);
        }

        [Fact]
        public void J4_BranchOffAStormChamber()
        {
            using var host = new Host().Run(Start).Run(StormRun);
            var start = Chamber("SW1");
            // The pointer rests on SW1 for 15 frames before StartBranch, and the branch ends at
            // screen 960, 450.
            host.Run("pointer Chambers/SW1/Chamber PointerEnter", "frames 15", "call Toolbar.StartBranch", "pointer Chambers/SW1/Chamber PointerExit",
                "mouse 960 450", "click 0", "key Return", "frames 20");

            // SW1 lists two controllers: the storm run it belongs to and the new branch.
            var branch = start.LineControllers.Single(l => l != start.line);
            // The new chamber at the branch's end is also named SW1.
            Assert.Equal(new[] { start.gameObject.name, "SW1" }, branch.dots.Select(d => d.name));
            // Screen y 450 maps to y -48.6.
            Assert.Equal(-48.6f, branch.dots[1].transform.position.y, 2);
            Assert.True(branch.isbranched && branch.arrowlinerenderer.flipDirection && branch.dots[1].SMH_Square_Style);
            Assert.Equal(host.Find<LineOptions>().DefaultStorm, branch.ThisLineRenderer.startColor);
            Assert.Empty(host.Faults);
        }

        [Fact]
        public void J4_RunJoinsAChamberOrWithShiftMergesBesideIt()
        {
            // The foul run is finished by clicking while the pointer is over SW2.
            using var host = new Host().Run(Start).Run(StormRun).Run("call Toolbar.FoulLine", "mouse 960 700", "click 0", "mouse 1160 310",
                "pointer Chambers/SW2/Chamber PointerEnter", "click 0", "pointer Chambers/SW2/Chamber PointerExit");
            var target = Chamber("SW2");
            var joined = Chamber("FW0").line;
            // The run's last dot is SW2 itself, not a new chamber, and SW2 lists the run.
            Assert.Same(target, joined.dots.Last());
            Assert.Contains(joined, target.LineControllers);
            Assert.False(host.Find<Toolbar>().linemode);

            host.Run("call Toolbar.FoulLine", "mouse 760 700", "click 0", "pointer Chambers/SW0/Chamber PointerEnter", "hold LeftShift", "click 0",
                "release LeftShift", "pointer Chambers/SW0/Chamber PointerExit");
            var merge = host.Find<DrainageTool>().CurrentLine.dots.Last();
            // With Shift held, a new chamber is placed 2.5, 2.5 from SW0 instead of joining it,
            // and line mode continues.
            Assert.Equal(Chamber("SW0").transform.localPosition + new Vector3(2.5f, 2.5f, 0), merge.transform.localPosition);
            Assert.True(merge.none_style && host.Find<Toolbar>().linemode);
        }

        [Fact]
        public void J4_BlindConnectionOntoAPipe()
        {
            // Pressing the second pipe's overlay (SW1 to SW2) while drawing ends the storm line on
            // that pipe.
            using var host = new Host().Run(Start).Run(StormRun).Run("call Toolbar.StormLine", "mouse 1060 700", "click 0", "mouse 1070 310",
                "pointer Lines/line:2/Overlays/Overlay[2] PointerEnter", "pointer Lines/line:2/Overlays/Overlay[2] PointerDown", "frames 20", "up 0", "frames 20",
                "pointer Lines/line:2/Overlays/Overlay[3] PointerEnter", "pointer Lines/line:2/Overlays/Overlay[3] PointerExit", "frames 20");

            var core = Chamber("SW0").line;
            var blind = core.dots[2];
            // The blind junction is named "1" and inserted into the core run between SW1 and SW2.
            Assert.Equal(new[] { "SW0", "SW1", "1", "SW2" }, core.dots.Select(d => d.name));
            Assert.True(blind.ChamberBlind && blind.none_style);
            // The junction lies at x 61.11, between SW1 at 0 and SW2 at 113.4.
            Assert.Equal(61.11f, blind.transform.position.x, 2);
            // The new storm line ends on the junction and is marked as a blind line.
            Assert.Contains(blind.LineControllers, l => l != core && l.dots.Last() == blind && l.blindline);
            Assert.Empty(host.Faults);
        }

        [Fact]
        public void J5_GullyJoinsTheRunAndAnAcoChannelIsPlaced()
        {
            using var host = new Host().Run(Start).Run(StormRun).Run("call Toolbar.AddGully", "mouse 1360 450", "click 0", "mouse 1170 310",
                "pointer Chambers/SW2/Chamber PointerEnter", "click 0", "pointer Chambers/SW2/Chamber PointerExit", "frames 20");
            // The gully is the fourth child, after SW0 to SW2.
            var gully = Session.Path("Chambers").transform.GetChild(3).GetComponent<ChamberProperties>();
            Assert.True(gully.gully_style && gully.ChamberStorm && gully.line.isgullyline);
            Assert.Equal("G", gully.ReferenceInputField.text);
            Assert.Same(Chamber("SW2"), gully.line.dots.Last());
            // The gully tool stays armed for the next gully.
            Assert.True(host.Find<DrainageTool>().isgully && host.Find<Toolbar>().linemode);

            host.Run("key Return", "call Toolbar.AddAco", "frames 20", "mouse 1400 800", "frames 2", "click 0", "key Return", "frames 5");
            var tree = host.Tree("Chambers");
            // A single Aco placed at screen 1400, 800 lands at 245.70, 143.10, is 300x30, and
            // holds one child chamber named "0".
            Assert.Contains("  Aco [Aco] (Image, Button, DrainScript, MoveObject) @(245.70, 143.10, 0.00) size=300x30", tree);
            Assert.Contains("    0 [Aco] (ChamberProperties)", tree);
            Assert.DoesNotContain("(ghost)", tree);
            // The Aco's own line has one dot.
            Assert.Single(Chamber("Aco/0").line.dots);

            // An outfall run ends at its second dot.
            host.Run("call Toolbar.AddOutfall", "mouse 760 800", "click 0", "mouse 960 800", "click 0", "mouse 960 650", "click 0", "frames 20");
            // The newest line is the last child of the line parent.
            var outfall = host.Find<DrainageTool>().lineparent.transform.Cast<Transform>().Last().GetComponent<lineController>();
            // Three clicks were given, but the outfall run keeps two dots and leaves line mode.
            Assert.True(outfall.dots.Count == 2 && outfall.dots[0].outfall_style && !host.Find<Toolbar>().linemode);
            Assert.Empty(host.Faults);
        }

        [Fact]
        public void J5_PlacedFittingHidesTheGhostAndEachAcoSnapsToTheSquares()
        {
            using var host = new Host().Run(Start).Run("call Toolbar.AddGully", "mouse 1360 450", "click 0", "mouse 1200 500", "frames 2");
            // Once the gully is placed, the ghost is hidden even though the mouse has moved away.
            Assert.False(host.Find<GhostMH>().GhostMH_.activeSelf);
            host.Run("key Return", "call Toolbar.AddAco", "frames 20", "mouse 1400 800", "frames 2", "click 0", "mouse 1400 700", "frames 2", "click 0", "key Return");
            // The Aco placed at screen y 700 lands at y 89.10.
            Assert.Contains("  Aco [Aco] (Image, Button, DrainScript, MoveObject) @(245.70, 89.10, 0.00)", host.Tree("Chambers"));
        }

        [Fact]
        public void J4_OutfallKeyOnABranchTurnedDownstreamFromAnOpenedChamber()
        {
            // A GUID names the temp file so runs don't collide; the file is deleted once loaded.
            string file = System.IO.Path.Combine(System.IO.Path.GetTempPath(), System.Guid.NewGuid().ToString("N") + ".drainage");
            // The saving Host is disposed at once, so the second Host only sees the file.
            using (new Host().Run(Start).Run(StormRun).Run("dialog " + file, "call MenuManager.SaveAs")) { }
            // Space and O are pressed on a branch started from a chamber of the loaded drawing;
            // the test only requires no faults.
            using var host = new Host().Run("frames 120", "dialog " + file, "call MenuManager.Load", "frames 60", "pointer PenCanvas PointerEnter",
                "pointer Chamber PointerEnter", "frames 15", "call Toolbar.StartBranch", "pointer Chamber PointerExit", "mouse 960 450", "key Space", "key O");
            System.IO.File.Delete(file);
            Assert.Empty(host.Faults);
        }

        [Fact]
        public void J9_LeavingAnotherSegmentOfASelectedLineShapeKeepsItLit()
        {
            const string buttons = "LineShapes/LineShape(Clone)/LineButtons";
            using var host = new Host().Run(Start).Run("call Toolbar.Line", "mouse 700 300", "click 0", "mouse 800 300", "click 0", "mouse 800 400", "click 0",
                "key Return", "pointer PenCanvas PointerExit", $"pointer {buttons}/LineSegment(Clone) PointerClick");
            // Both segments are named LineSegment(Clone), so the second is renamed to give it its
            // own path.
            Session.Path(buttons).transform.GetChild(1).name = "Second";
            host.Run($"pointer {buttons}/Second PointerEnter", $"pointer {buttons}/Second PointerExit");
            // Hovering and leaving the second segment must not clear the selected first segment's
            // highlight.
            Assert.NotEqual(0, Session.Path(buttons + "/LineSegment(Clone)").GetComponent<LineSegmentScript>().Image.color.a);
        }

        /// <summary>
        /// Hover, press and release with the given button, then leave.
        /// </summary>
        static string[] Pressed(string path, int button = 0) =>
            new[] { $"pointer {path} PointerEnter", $"pointer {path} PointerDown {button}", $"pointer {path} PointerUp {button}", $"pointer {path} PointerExit" };

        /// <summary>
        /// Counts occurrences by splitting on the text: "a X b X" gives three parts, so 2.
        /// </summary>
        static int Count(string tree, string what) => tree.Split(what).Length - 1;

        [Fact]
        public void PipeLabels_TakeTheirPipesLength_AShortPipeHidesOnlyItsOwnArrows()
        {
            // A 5.4 pipe without a label before a 108 pipe with arrows and a 16.2 pipe too short for them.
            using var host = new Host().Run(Start).Run("call Toolbar.FoulLine", "mouse 660 800", "click 0", "mouse 670 800", "click 1",
                "mouse 860 800", "click 0", "mouse 890 800", "click 0", "key Return", "frames 20");
            // Only the 108 pipe carries arrows, two of them.
            Assert.Equal(2, Count(host.Tree("Lines/line:3/Arrows"), "Arrow (Image)"));

            host.Run(StormRun).Run("pointer PenCanvas PointerExit", "pointer Chambers/SW2/Chamber PointerDown", "pointer Chambers/SW2/Chamber BeginDrag",
                "mouse 1360 300", "frames 3", "pointer Chambers/SW2/Chamber EndDrag", "pointer Chambers/SW2/Chamber PointerUp", "frames 20");
            var pipe = Chamber("SW2").line;
            // Dragging SW2 to screen x 1360 lengthens the SW1 to SW2 pipe past x 200.
            Assert.True(pipe.ThisLineRenderer.GetPosition(2).x > 200);
            // The second label's width equals the length of the pipe it belongs to, to 2 decimals.
            Assert.Equal(Vector3.Distance(pipe.ThisLineRenderer.GetPosition(1), pipe.ThisLineRenderer.GetPosition(2)),
                ((RectTransform)pipe.ReferenceParent.GetChild(1)).sizeDelta.x, 2);
        }

        [Fact]
        public void DeletingTheSecondPipeOfACorner_KeepsTheFirst()
        {
            // The second overlay is the pipe from FW1 to FW2.
            using var host = new Host().Run(Start).Run("call Toolbar.FoulLine", "mouse 660 800", "click 0", "mouse 960 500", "click 0", "mouse 660 500", "click 0",
                "key Return", "frames 20", "pointer PenCanvas PointerExit").Run(Pressed("Lines/line:2/Overlays/Overlay[2]")).Run("key Delete", "frames 90");
            // FW2 goes with its pipe, and the first pipe FW0 to FW1 stays.
            Assert.Equal(new[] { "FW0", "FW1" }, Chamber("FW0").line.dots.Select(d => d.name));
        }

        [Fact]
        public void ALineCutShort_GetsOverlaysAgainWhenItGainsPoints()
        {
            // Deleting the second pipe of a four-chamber run leaves FW0 to FW1 on line:3.
            using var host = new Host().Run(Start).Run("call Toolbar.FoulLine", "mouse 660 800", "click 0", "mouse 960 800", "click 0", "mouse 1260 800", "click 0",
                "mouse 1560 800", "click 0", "key Return", "frames 20", "pointer PenCanvas PointerExit").Run(Pressed("Lines/line:3/Overlays/Overlay[2]"))
                .Run("key Delete", "frames 90");
            // Interceptors at both ends of what is left route it through their attach points: four points, three pipes.
            foreach (var chamber in new[] { "FW1", "FW0" })
                host.Run(Pressed($"Chambers/{chamber}/Chamber", 1)).Run("pointer PropertiesManager/ChamberPropertiesUI/FoulStyles/Interceptor PointerClick",
                    "call PropertiesManager.CloseAll", "frames 20");
            // Two end chambers plus two interceptor attach points give 4 positions.
            Assert.Equal(4, Chamber("FW0").line.ThisLineRenderer.positionCount);
            // Three overlays, one for each pipe.
            Assert.Equal(3, Count(host.Tree("Lines/line:3/Overlays"), "(OverlayLine"));
            Assert.Empty(host.Faults);
        }
    }
}

/*
 * Exercises undo and redo by drawing foul and storm runs, squares and a branch. After each Z, Y or
 * button press it compares a text view of the chambers and pipe runs, the squares tree and the
 * buttons' interactable flags. Each test starts a fresh host, waits 120 frames and hovers the pen
 * canvas before its own commands.
 */
using System.Linq;
using DrainPlan.Host;
using UnityEngine;
using Xunit;

namespace DrainPlan.Tests
{
    /// <summary>Undo and redo (J17): Z / Y and the undo and redo buttons, through the host.</summary>
    public class UndoTests
    {
        static Host Start(params string[] commands) =>
            new Host().Run("frames 120", "pointer PenCanvas PointerEnter").Run(commands);

        /// <summary>
        /// Three clicks 200 px apart and then Return lay a three-chamber run, which the tests
        /// expect at x -113.4, 0 and 113.4, y 145.8.
        /// </summary>
        static readonly string[] FoulRun =
        {
            "call Toolbar.FoulLine", "mouse 760 800", "click 0", "mouse 960 800", "click 0", "mouse 1160 800", "click 0", "key Return", "frames 20",
        };

        /// <summary>
        /// A press, drag and release over 180 by 90 px draws one square, which counts as a single
        /// undo step.
        /// </summary>
        static readonly string[] Square = { "call Toolbar.Square", "mouse 960 540", "down 0", "mouse 1140 630", "frames 2", "up 0", "frames 2" };

        // Each step waits for the pipe overlays, which are rebuilt 0.2 s after a change.
        static readonly string[] Z = { "key Z", "frames 20" };
        static readonly string[] Y = { "key Y", "frames 20" };

        /// <summary>Where the chambers are and the points their pipe runs through, as the tree shows them.</summary>
        static string Drainage(Host host) => string.Join("\n", (host.Tree("Chambers") + host.Tree("Lines")).Split('\n')
            .Where(l => l.Contains("[Chamber]") || l.Contains("lineController")).Select(l => l.Substring(l.IndexOf('@')).Split(" colour=")[0]));

        [Fact]
        public void J17_ZTakesARunAndASquareAwayInReverseAndYPutsThemBack()
        {
            // The leading Z, pressed before anything is drawn, checks that an empty history does
            // no harm; after the run and the square, undo is offered and redo is not.
            using var host = Start("key Z").Run(FoulRun).Run(Square);
            var buttons = host.Find<UndoRedoButtonScript>();
            var drawn = Drainage(host);
            var square = host.Tree("Squares");
            Assert.True(buttons.UndoBttn.interactable);
            Assert.False(buttons.RedoAttn.interactable);

            host.Run(Z);
            Assert.DoesNotContain("Square [Shape]", host.Tree("Squares"));
            Assert.Equal(drawn, Drainage(host));
            Assert.True(buttons.RedoAttn.interactable);
            // Each further step takes the last chamber: after this one the run stops at (0,
            // 145.8), and after the next only the first chamber and a one-point run are left.
            host.Run(Z);
            Assert.Equal("@(-113.40, 145.80, 0.00) size=100x100\n@(0.00, 145.80, 0.00) size=100x100\n"
                + "@(-113.40, 145.80, 0.00) size=100x100 points=(-113.40, 145.80, 0.00) (0.00, 145.80, 0.00)", Drainage(host));
            host.Run(Z);
            Assert.Equal("@(-113.40, 145.80, 0.00) size=100x100\n@(-113.40, 145.80, 0.00) size=100x100 points=(-113.40, 145.80, 0.00)", Drainage(host));
            // The undo button acts as Z does; once it has taken the first chamber and its run,
            // undo is no longer offered and another Z changes nothing.
            host.Run("pointer UndoRedoButtonScript/UndoBttn PointerClick", "frames 20");
            Assert.Equal("", Drainage(host));
            Assert.False(buttons.UndoBttn.interactable);
            host.Run(Z);
            Assert.Equal("", Drainage(host));

            // Three redos rebuild the run chamber by chamber, and the waits let the overlays
            // return; the FW1-FW2 overlay lies midway, at (0 + 113.4) / 2 = 56.7.
            host.Run(Y).Run(Y).Run(Y);
            Assert.Equal(drawn, Drainage(host));
            Assert.Contains("Overlay[2] (OverlayLine, EventTrigger) @(56.70, 145.80, 0.00) size=113.4x15", host.Tree("Lines"));
            // The square comes back last because it was drawn last; after that, redo is off and a
            // further Y leaves the squares unchanged.
            host.Run("pointer UndoRedoButtonScript/RedoBttn PointerClick", "frames 2");
            Assert.Equal(square, host.Tree("Squares"));
            Assert.True(buttons.UndoBttn.interactable);
            Assert.False(buttons.RedoAttn.interactable);
            host.Run(Y);
            Assert.Equal(square, host.Tree("Squares"));
            Assert.Empty(host.Faults);
        }

        [Fact]
        public void ALinesFirstChamberTakesTheLineAwayAndBringsItBackWithItsLabels()
        {
            // A two-chamber storm run ended by Escape, whose second chamber is taken away at once
            // by Z.
            using var host = Start("call Toolbar.StormLine", "mouse 760 300", "click 0", "mouse 960 300", "click 0", "key Escape", "frames 20").Run(Z);
            // The pipe label of the undone segment stays on the line, hidden.
            var hidden = host.Find<lineController>().ReferenceParent.GetChild(0).GetComponent<ReferenceScript>();
            // Both the hidden label's size and its Reference's size are kept so they can be
            // compared after the line is undone and redone.
            var sizes = (((RectTransform)hidden.transform).sizeDelta, ((RectTransform)hidden.Reference).sizeDelta);
            host.Run(Z);
            Assert.Equal("", Drainage(host));

            host.Run(Y);
            var line = host.Find<lineController>();
            // Redoing the first chamber brings the line back as a storm line in the default storm
            // colour, with its single chamber in square style and the label still hidden at its
            // old sizes.
            Assert.True(line.Storm);
            Assert.Equal(ColorUtility.ToHtmlStringRGB(host.Find<LineOptions>().DefaultStorm), line.GetLineColorAsHEX());
            Assert.True(line.dots.Single().SMH_Square_Style);
            var label = line.ReferenceParent.GetChild(0).GetComponent<ReferenceScript>();
            Assert.False(label.gameObject.activeSelf);
            Assert.Equal(sizes, (((RectTransform)label.transform).sizeDelta, ((RectTransform)label.Reference).sizeDelta));

            host.Run(Y);
            Assert.Equal("@(-113.40, -135.00, 0.00) size=100x100\n@(0.00, -135.00, 0.00) size=100x100\n"
                + "@(-113.40, -135.00, 0.00) size=100x100 points=(-113.40, -135.00, 0.00) (0.00, -135.00, 0.00)", Drainage(host));
            // The chamber that comes back is tied to the same line object, not to a new one.
            Assert.Same(line, host.Find<ChamberProperties>().line);
            Assert.Empty(host.Faults);
        }

        [Fact]
        public void ABranchStartThatIsLeftItsLinesOnlyChamberIsUndoneAndRedoneWithTheBranch()
        {
            // A three-chamber storm run, then a branch started from the hovered middle chamber
            // SW1, with one more click and Return to end it.
            using var host = Start("call Toolbar.StormLine", "mouse 760 300", "click 0", "mouse 960 300", "click 0", "mouse 1160 300", "click 0",
                "key Escape", "frames 20", "pointer Chambers/SW1/Chamber PointerEnter", "frames 15", "call Toolbar.StartBranch",
                "pointer Chambers/SW1/Chamber PointerExit", "mouse 960 450", "click 0", "key Return", "frames 20");
            var start = Session.Path("Chambers/SW1").GetComponent<ChamberProperties>();
            var run = start.line;

            host.Run(Z);
            Assert.Equal(new[] { run }, start.LineControllers);
            Assert.Equal(3, host.Tree("Chambers").Split('\n').Count(l => l.Contains("[Chamber]")));
            Assert.Single(host.Tree("Lines").Split('\n'), l => l.Contains("lineController"));

            host.Run(Y);
            // Once redone, the branch runs from SW1 to a new chamber 48.6 below it, flipped and
            // branched, and the action list holds five entries.
            var branch = start.LineControllers.Single(l => l != run);
            Assert.Equal(2, branch.dots.Count);
            Assert.Same(start, branch.dots[0]);
            Assert.Equal(-48.6f, branch.dots[1].transform.localPosition.y, 2);
            Assert.True(branch.isbranched && branch.arrowlinerenderer.flipDirection);
            Assert.Equal(ColorUtility.ToHtmlStringRGB(host.Find<LineOptions>().DefaultStorm), branch.GetLineColorAsHEX());
            Assert.Equal(5, host.Find<ActionManager>().ActionList.Count);
            Assert.Empty(host.Faults);
        }

        [Fact]
        public void ALineShapeDrawnAfterASquareLeavesOneStepToUndo()
        {
            // After a square and then a two-click line shape, one Z removes the square and leaves
            // nothing to undo, so the line shape adds no step of its own.
            using var host = Start(Square).Run("call Toolbar.Line", "mouse 700 300", "click 0", "mouse 800 300", "click 0", "key Return").Run(Z);
            Assert.DoesNotContain("Square [Shape]", host.Tree("Squares"));
            Assert.False(host.Find<UndoRedoButtonScript>().UndoBttn.interactable);
        }
    }
}

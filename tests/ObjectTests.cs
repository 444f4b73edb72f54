/*
 * Exercises the drawing tools through the Host harness: each test starts a host that runs 120
 * frames and puts the pointer on the drawing surface, then replays tool calls, pointer events and
 * keys and checks the printed object tree or component fields. Drag, Click and PickColour build
 * the command lists for a mouse drag, a left click and a colour chosen by hex. FourPointPlot is a
 * shared plot whose misplaced point is taken back with a right click. Presses on objects are
 * usually bracketed by PenCanvas PointerExit and PointerEnter, as the pointer leaves the surface
 * for the object and comes back. Expected positions follow from the screen-to-world scale and 5.4
 * grid given below.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace DrainPlan.Tests
{
    /// <summary>Shapes, text boxes, plots, dimensions, bushes and roads (J9 to J13), drawn through the host.</summary>
    public class ObjectTests
    {
        // Screen pixels: the camera shows 600 world units over 1080 pixels, centred on (960, 540); the grid snaps to 5.4.
        static string[] Drag(int x1, int y1, int x2, int y2) =>
            new[] { $"mouse {x1} {y1}", "down 0", $"mouse {x2} {y2}", "frames 2", "up 0", "frames 2" };

        static string[] Click(int x, int y) => new[] { $"mouse {x} {y}", "click 0" };

        /// <summary>
        /// Opens the picker through the given ShapeEditorScript setter, types the hex into its
        /// field, waits 10 frames, then confirms with SelectColor.
        /// </summary>
        static string[] PickColour(string setter, string hex) =>
            new[] { "call ShapeEditorScript." + setter, "type ColorSelector/hexInputField " + hex, "frames 10", "call ColorSelector.SelectColor" };

        /// <summary>
        /// The 120 frames let the scene start, and entering PenCanvas puts the pointer on the
        /// drawing surface before the given commands run.
        /// </summary>
        static Host Start(params string[] commands) =>
            new Host().Run("frames 120", "pointer PenCanvas PointerEnter").Run(commands);

        /// <summary>
        /// Clicks at (1300, 700), (1480, 700) and (1480, 850) snap to (189, 86.4), (286.2, 86.4)
        /// and (286.2, 172.8): for example 340 px is 188.9 units, 34.98 steps, rounded to 35,
        /// giving 189. The point from (1390, 900) is not among the four J11 asserts, so the right
        /// click after it removed it; (1300, 850) gives the fourth point, (189, 172.8).
        /// </summary>
        static readonly string[] FourPointPlot = new[] { "call Toolbar.Plottool" }
            .Concat(Click(1300, 700)).Concat(Click(1480, 700)).Concat(Click(1480, 850)).Concat(Click(1390, 900))
            .Concat(new[] { "click 1" }).Concat(Click(1300, 850)).Concat(new[] { "key Return" }).ToArray();

        [Fact]
        public void J9_ShapesAreDrawnColouredMovedScaledRotatedAndDeleted()
        {
            using var host = Start(new[] { "call Toolbar.Square" }.Concat(Drag(960, 540, 1140, 630))
                .Concat(new[] { "call Toolbar.Circle" }).Concat(Drag(600, 540, 690, 630))
                .Concat(new[] { "call Toolbar.Line" }).Concat(Click(700, 300)).Concat(Click(800, 300)).Concat(Click(800, 400))
                .Concat(new[] { "key Return" }).ToArray());
            // The square's 180x90 px drag is 100x50 units, 18.5 and 9.26 grid steps, rounded to 19
            // and 9: 102.6x48.6, centred at half of that from the press at the origin, (51.3,
            // 24.3). The circle's press at x -200 units snaps to -199.8, so its centre is -199.8 +
            // 24.3 = -175.5.
            Assert.Contains("Square [Shape] (Image, ShapeScript, RotationScript, ScalePointScaler, ObjEditScript, EventTrigger) @(51.30, 24.30, 0.00) size=102.6x48.6", host.Tree("Squares"));
            Assert.Contains("Circle [Shape] (Image, ShapeScript, RotationScript, ScalePointScaler, ObjEditScript, EventTrigger) @(-175.50, 24.30, 0.00) size=48.6x48.6", host.Tree("Circles"));
            // Three clicks give three points with two segments between them; Return ends the line.
            Assert.Equal(3, host.Find<LineDrawController>().Points.Count);
            Assert.Equal(2, host.Tree("LineShapes").Split('\n').Count(l => l.Contains("LineSegment")));

            var shape = DrainPlan.Host.Session.Path("Squares/Square").GetComponent<ShapeScript>();
            const string segment = "LineShapes/LineShape(Clone)/LineButtons/LineSegment(Clone)";
            host.Run(new[] { "pointer PenCanvas PointerExit", $"pointer {segment} PointerDown", $"pointer {segment} PointerUp", $"pointer {segment} PointerClick",
                "pointer Squares/Square PointerDown" }
                .Concat(PickColour("SetOutLineColour", "#FF0000")).Concat(PickColour("SetInfilColour", "#00FF00")).ToArray());
            Assert.Equal("FF0000", shape.GetOutLineColourAsHex());
            Assert.Equal("00FF00", shape.GetInfilColourAsHex());
            host.Run("call ShapeEditorScript.SetNoLine");
            Assert.False(shape.IsOutLine());

            host.Run("mouse 1050 585", "pointer Squares/Square BeginDrag", "mouse 1140 675", "frames 2", "pointer Squares/Square EndDrag");
            // The square moves by the gap between the snapped cursor points: in x, 1050 and 1140
            // px snap to 48.6 and 102.6, a step of 54; in y, 585 and 675 px snap to 27 and 75.6, a
            // step of 48.6; hence (105.3, 72.9).
            Assert.Contains("Square [Shape] (Image, ShapeScript, RotationScript, ScalePointScaler, ObjEditScript, EventTrigger) @(105.30, 72.90, 0.00) size=102.6x48.6", host.Tree("Squares"));
            host.Run("pointer Squares/Square/ScalePoints/TopRight BeginDrag", "mouse 1300 700", "frames 2", "pointer Squares/Square/ScalePoints/TopRight EndDrag");
            // Dragging the TopRight handle changes only the size; the centre stays at (105.3,
            // 72.9).
            Assert.Contains("@(105.30, 72.90, 0.00) size=171.22x84.77", host.Tree("Squares"));
            host.Run("pointer Squares/Square PointerDown", "mouse 1500 625", "pointer Squares/Square/RotatePrompt/rotateArea/RotateButton BeginDrag",
                "frames 2", "pointer Squares/Square/RotatePrompt/rotateArea/RotateButton EndDrag");
            Assert.Contains("@(105.30, 72.90, 0.00) rot=255 size=171.22x84.77", host.Tree("Squares"));
            host.Run("key Delete", "frames 2");
            Assert.DoesNotContain("Square [Shape]", host.Tree("Squares"));
            // The line shape pressed before the square was deselected by that press, so it stays.
            Assert.Contains("LineSegment", host.Tree("LineShapes"));
            Assert.Empty(host.Faults);
        }

        [Fact]
        public void J10_TextBoxIsDraggedAndTypedInto()
        {
            using var host = Start(new[] { "call Toolbar.TextBox" }.Concat(Drag(960, 300, 1140, 360))
                .Concat(new[] { "type TextBoxes/TextBox/InputField Site entrance and the access road" }).ToArray());
            var tree = host.Tree("TextBoxes");
            // The press at y 300 is -240 px, -133.3 units, -24.7 steps, rounded to -25, so -135.
            // The 60 px height is 33.3 units, rounded to 6 steps, 32.4. The centre is -135 + 16.2
            // = -118.8.
            Assert.Contains("TextBox [TextBox] (Image, Button, TextBoxScript) @(51.30, -118.80, 0.00) size=", tree);
            Assert.Contains("Text (TextMeshProUGUI) @(51.30, -118.80, 0.00) size=", tree);
            Assert.Contains("text=\"Site entrance and the access road\"", tree);
            // The box, dragged 102.6x32.4 (font size 16.2), has grown as wide as the text and its margins of 5 need.
            Assert.Contains("size=277.3x32.4", tree);
            Assert.Contains("Border", tree);
            // A click elsewhere on the surface deselects the box, which takes its Border away.
            host.Run(Click(500, 500));
            Assert.DoesNotContain("Border", host.Tree("TextBoxes"));
        }

        [Fact]
        public void J11_PlotIsDrawnMovedRotatedLockedAndDeleted()
        {
            using var host = Start(FourPointPlot);
            var points = host.Tree("Plots").Split('\n').Where(l => l.Contains("Point (")).Select(l => l.Split('@')[1].Split(" size")[0]);
            Assert.Equal(new[] { "(189.00, 86.40, 0.00)", "(286.20, 86.40, 0.00)", "(286.20, 172.80, 0.00)", "(189.00, 172.80, 0.00)" }, points);

            // The press is held 15 frames before the move; 75 px down is -41.7 units, 7.7 steps,
            // rounded to 8, giving -43.2 in y.
            host.Run("mouse 1390 775", "down 0", "frames 15", "mouse 1390 700", "frames 3", "up 0");
            Assert.Contains("Plot [Plot] (LineRenderer, LineGenerator, MeshClickHandler) @(0.00, -43.20, 0.00)", host.Tree("Plots"));
            host.Run("pointer PenCanvas PointerExit", "mouse 1700 730", "pointer Plots/Plot/RotationButton BeginDrag", "frames 2",
                "pointer Plots/Plot/RotationButton EndDrag", "pointer PenCanvas PointerEnter");
            var tree = host.Tree("Plots");
            Assert.Contains("Plot [Plot] (LineRenderer, LineGenerator, MeshClickHandler) @(108.00, 324.00, 0.00) rot=270", tree);
            Assert.Contains("Point (Image, Button, MoveWithGridScript, EventTrigger) @(194.40, 37.80, 0.00) rot=270", tree);

            host.Run("call Toolbar.LockPlot");
            var plot = host.Find<MeshClickHandler>();
            Assert.True(plot.islocked);
            Assert.All(plot.lineGenerator.Points, p => Assert.False(p.GetComponent<Image>().enabled));
            Assert.DoesNotContain("RotationButton", host.Tree("Plots"));
            // After unlocking, a point is pressed and then the plot clicked at (1388, 696), so
            // Delete targets the whole plot and asks first.
            host.Run("call Toolbar.UnlockPlot", "pointer PenCanvas PointerExit", "pointer Plots/Plot/Point PointerDown", "pointer Plots/Plot/Point PointerUp",
                "pointer PenCanvas PointerEnter", "mouse 1388 696", "click 0", "key Delete");
            Assert.True(host.Find<Toolbar>().PlotDeleteCheck.activeSelf);
            // The point pressed before the click in the plot was deselected by it, so Delete took no point.
            Assert.Equal(4, plot.lineGenerator.Points.Count);
            // Only the confirmation removes the plot.
            host.Run("call Toolbar.PlotConfirmDelete", "frames 2");
            Assert.DoesNotContain("Plot [Plot]", host.Tree("Plots"));
            Assert.Empty(host.Faults);
        }

        [Fact]
        public void J12_TwoPointClicksMakeADimension()
        {
            using var host = Start(new[] { "call Toolbar.Square" }.Concat(Drag(960, 540, 1140, 630)).Concat(new[] {
                "call Toolbar.DimensionTool", "pointer PenCanvas PointerExit",
                "pointer Squares/Square/ScalePoints/TopLeft PointerClick", "pointer Squares/Square/ScalePoints/TopRight PointerClick",
                "type Dimensions/Dimension/Text 10.26 m", "pointer Dimensions/Dimension/Text PointerDown", "pointer Dimensions/Dimension/Text PointerUp",
                "pointer PenCanvas PointerEnter", "mouse 700 900", "click 0" }).ToArray());
            var tree = host.Tree("Dimensions");
            // TopLeft and TopRight both sit at y 48.6, so the line is drawn 15 above them at 63.6
            // and the label 10 higher at 73.6, spanning x 0 to 102.6 with its midpoint at 51.3.
            Assert.Contains("B1 (Image, Button, DimensionHandler, EventTrigger) @(0.00, 63.60, 0.00) size=1x10", tree);
            Assert.Contains("B2 (Image, Button, DimensionHandler, EventTrigger) @(102.60, 63.60, 0.00) size=1x10", tree);
            Assert.Contains("Line (Image, Button, DimensionHandler, EventTrigger) @(51.30, 63.60, 0.00) size=102.6x1", tree);
            Assert.Contains("Text [Dimension] (Image, TMP_InputField, TextInputScript, MoveObject, EventTrigger, DragScriptWorld, EventTrigger) @(51.30, 73.60, 0.00) size=28x10.74 text=\"10.26 m\"", tree);
            Assert.Contains("Area (Image, Button, DimensionHandler, EventTrigger) @(51.30, 73.60, 0.00) size=102.6x100", tree);
            // Picking the second point turns the dimension tool off.
            Assert.False(host.Find<DimensionTool>().isDimensionTool);
            // The label, pressed, then a click on the drawing surface: it is deselected and leaves the plots clickable.
            Assert.DoesNotContain("Border", tree);
            Assert.False(host.Find<PlotTool>().PlotInteractOverride);
        }

        [Fact]
        public void J13_BushAndSnappedRoadsArePlacedMovedRotatedAndDeleted()
        {
            using var host = Start(new[] { "call Toolbar.AddBush", "mouse 700 800", "frames 2", "click 0", "key Return",
                "call Toolbar.Road_Straight", "mouse 960 540", "frames 2", "click 0", "mouse 970 690", "frames 3", "click 0", "key Return", "frames 2" });
            // The bush click at (700, 800) is 260 px left of and above the centre: 144.4 units,
            // 26.7 steps, rounded to 27, giving (-145.8, 145.8).
            Assert.Contains("Bush [Asset] (Image, ShapeScript, RotationScript, ScalePointScaler, ObjEditScript, EventTrigger) @(-145.80, 145.80, 0.00) size=50x50", host.Tree("Bushes"));
            Assert.Equal("Bush", host.Find<ShapeScript>().GetComponent<Image>().sprite.name);
            // The second road is pulled from the cursor (5.4, 81) onto the first one's end.
            var roads = host.Tree("Roads").Split('\n').Where(l => l.StartsWith("  Road_Straight [Road]")).ToArray();
            Assert.Equal(2, roads.Length);
            Assert.Contains("@(0.00, 0.00, 0.00) size=80x80", roads[0]);
            Assert.Contains("@(0.00, 80.00, 0.00) size=80x80", roads[1]);

            host.Run("pointer PenCanvas PointerExit", "pointer Roads/Road_Straight PointerDown", "mouse 960 540", "down 0",
                "pointer Roads/Road_Straight BeginDrag", "mouse 1060 440", "frames 3", "up 0", "pointer Roads/Road_Straight EndDrag",
                "pointer Roads/Road_Straight PointerDown", "mouse 1300 386", "pointer Roads/Road_Straight/RotatePrompt/rotateArea/RotateButton BeginDrag",
                "frames 2", "pointer Roads/Road_Straight/RotatePrompt/rotateArea/RotateButton EndDrag");
            Assert.Contains("Road_Straight [Road] (Button, RoadScript, RotationScript, EventTrigger) @(108.00, -108.00, 0.00) rot=285", host.Tree("Roads"));
            host.Run("pointer PenCanvas PointerEnter", "mouse 500 300", "click 0");
            // A click on the drawing surface deselects the road: no outline, move or rotate prompt.
            Assert.DoesNotContain("Outline", host.Tree("Roads"));
            Assert.DoesNotContain("Prompt", host.Tree("Roads"));
            // Deleting the reselected road leaves the other road in place.
            host.Run("pointer PenCanvas PointerExit", "pointer Roads/Road_Straight PointerDown", "key Delete", "frames 2");
            Assert.Single(host.Tree("Roads").Split('\n'), l => l.StartsWith("  Road_Straight [Road]"));
            Assert.Empty(host.Faults);
        }

        [Fact]
        public void PlotFinishedWithFewerThanThreePointsKeepsTwoAsAnOutlineAndDropsOne()
        {
            // Two points enclose no area, so the plot gets no mesh and its renderer is off. The
            // next plot, a single point, is dropped on Return, leaving the first plot as the only
            // one.
            using var host = Start(new[] { "call Toolbar.Plottool" }.Concat(Click(1300, 700)).Concat(Click(1480, 700)).Concat(new[] { "key Return" }).ToArray());
            var plot = host.Find<LineGenerator>();
            Assert.Equal(2, plot.Points.Count);
            Assert.Null(plot.mesh);
            Assert.False(plot.GetComponentInChildren<MeshRenderer>().enabled);
            host.Run(new[] { "call Toolbar.Plottool" }.Concat(Click(1300, 300)).Concat(new[] { "key Return", "frames 2" }).ToArray());
            Assert.Single(host.Tree("Plots").Split('\n'), l => l.Contains("Plot [Plot]"));
            Assert.Same(plot, host.Find<LineGenerator>());
        }

        [Fact]
        public void LockedPlotStaysWhereItIsWhenDragged()
        {
            // The plot is clicked to select it and then locked before J11's held drag is repeated.
            using var host = Start(FourPointPlot.Concat(new[] { "mouse 1390 775", "click 0", "call Toolbar.LockPlot",
                "down 0", "frames 15", "mouse 1390 700", "frames 3", "up 0" }).ToArray());
            Assert.NotNull(host.Find<LineGenerator>().mesh);
            // The drag pans the view (the panel with the plots) but moves nothing within it.
            Assert.Equal(Vector3.zero, host.Find<LineGenerator>().transform.localPosition);
        }

        [Fact]
        public void DimensionLabelIsDraggedAcrossTheDrawingCanvas()
        {
            using var host = Start(new[] { "call Toolbar.Square" }.Concat(Drag(960, 540, 1140, 630)).Concat(new[] {
                "call Toolbar.DimensionTool", "pointer PenCanvas PointerExit",
                "pointer Squares/Square/ScalePoints/TopLeft PointerClick", "pointer Squares/Square/ScalePoints/TopRight PointerClick",
                "mouse 1052 672", "call Dimensions/Dimension/Text:DragScriptWorld.Drag", "mouse 1100 700", "frames 2",
                "call Dimensions/Dimension/Text:DragScriptWorld.Drop" }).ToArray());
            // The label starts at (51.3, 73.6) and the cursor moves 48 px right and 28 px up,
            // 26.67 and 15.56 units, with no grid snapping: 51.3 + 26.67 = 77.97 and 73.6 + 15.56
            // = 89.16.
            Assert.Contains("Text [Dimension] (Image, TMP_InputField, TextInputScript, MoveObject, EventTrigger, DragScriptWorld, EventTrigger) @(77.97, 89.16, 0.00)", host.Tree("Dimensions"));
        }

        [Fact]
        public void RevertingAPickedColourRestoresADashedLineShape()
        {
            using var host = Start(new[] { "call Toolbar.Line" }.Concat(Click(700, 300)).Concat(Click(800, 300)).Concat(new[] { "key Return",
                "pointer PenCanvas PointerExit", "pointer LineShapes/LineShape(Clone)/LineButtons/LineSegment(Clone) PointerClick",
                "call ShapeEditorScript.SetDashedLine", "call ShapeEditorScript.SetOutLineColour",
                "type ColorSelector/hexInputField #0000FF", "frames 10" }).ToArray());
            var line = host.Find<LineDrawController>();
            Assert.Equal("#0000FFFF", line.GetColAsHex());
            // The typed blue is already on the line before SelectColor; RevertColor afterwards
            // brings back the line's black.
            host.Run("call ColorSelector.SelectColor", "call ShapeEditorScript.RevertColor");
            Assert.Equal("#000000FF", line.GetColAsHex());
        }

        [Fact]
        public void DimensionPickCancelledWithReturnStartsOverWhenTheToolIsReopened()
        {
            using var host = Start(new[] { "call Toolbar.Square" }.Concat(Drag(960, 540, 1140, 630)).Concat(new[] {
                "call Toolbar.DimensionTool", "pointer PenCanvas PointerExit", "pointer Squares/Square/ScalePoints/TopLeft PointerClick", "key Return",
                "call Toolbar.DimensionTool", "pointer Squares/Square/ScalePoints/BottomLeft PointerClick",
                "pointer Squares/Square/ScalePoints/BottomRight PointerClick" }).ToArray());
            // The Return drops the TopLeft pick: the new line sits 15 above the two bottom
            // corners, 0 + 15 = 15, not between a top and a bottom corner.
            Assert.Contains("Line (Image, Button, DimensionHandler, EventTrigger) @(51.30, 15.00, 0.00) size=102.6x1", host.Tree("Dimensions"));
        }

        [Fact]
        public void ChoosingARoadTypeAgainLeavesNoUnplacedPreviewBehind()
        {
            // One road is placed with a click; choosing Road_Bend_90 twice and pressing Return
            // must leave only that road, with no preview left behind.
            using var host = Start("call Toolbar.Road_Straight", "mouse 960 540", "frames 2", "click 0",
                "call Toolbar.Road_Bend_90", "call Toolbar.Road_Bend_90", "key Return", "frames 2");
            Assert.Single(host.Tree("Roads").Split('\n'), l => l.Contains("[Road]"));
        }

        [Fact]
        public void RotatingAShapeHoldsTheViewAfterThePointerLeavesTheHandle()
        {
            const string handle = "Squares/Square/RotatePrompt/rotateArea/RotateButton";
            using var host = Start(new[] { "call Toolbar.Square" }.Concat(Drag(960, 540, 1140, 630)).Concat(new[] {
                "pointer PenCanvas PointerExit", "pointer Squares/Square PointerDown", "mouse 1500 625", $"pointer {handle} PointerEnter",
                $"pointer {handle} BeginDrag", $"pointer {handle} PointerExit", "pointer PenCanvas PointerEnter",
                "hold RightArrow", "frames 5", "release RightArrow", $"pointer {handle} EndDrag" }).ToArray());
            // RightArrow is held for 5 frames while the rotate drag is still open and the pointer
            // is back over PenCanvas; the pan panel must stay at zero.
            Assert.Equal(Vector3.zero, host.Find<PanScript>().transform.localPosition);
        }

        [Fact]
        public void DeleteTypedInTheHexFieldKeepsTheSelectedShape()
        {
            using var host = Start(new[] { "call Toolbar.Square" }.Concat(Drag(960, 540, 1140, 630)).Concat(new[] {
                "pointer PenCanvas PointerExit", "pointer Squares/Square PointerDown", "call ShapeEditorScript.SetOutLineColour",
                "call ColorSelector/hexInputField:TMP_InputField.ActivateInputField", "key Delete", "frames 2" }).ToArray());
            // Delete pressed while the hex field has focus goes to the field, so the square
            // survives.
            Assert.Contains("Square [Shape]", host.Tree("Squares"));
        }

        [Fact]
        public void SquareToolTakesOverFromTheTextBoxTool()
        {
            // Picking the square tool right after the text-box tool means the drag draws a square
            // and no text box.
            using var host = Start(new[] { "call Toolbar.TextBox", "call Toolbar.Square" }.Concat(Drag(960, 540, 1140, 630)).ToArray());
            Assert.Contains("Square [Shape]", host.Tree("Squares"));
            Assert.DoesNotContain("TextBox [TextBox]", host.Tree("TextBoxes"));
        }

        [Fact]
        public void ColourPickerKeepsOnlyTheCurrentHuesTexture()
        {
            using var host = Start(new[] { "call Toolbar.Square" }.Concat(Drag(960, 540, 1140, 630))
                .Concat(new[] { "pointer PenCanvas PointerExit", "pointer Squares/Square PointerDown", "call ShapeEditorScript.SetOutLineColour" }).ToArray());
            var picker = host.Find<ColorSelector>();
            var before = picker.MainSelector.texture;
            host.Run("type ColorSelector/hexInputField #FF0000", "frames 10");
            Assert.NotSame(before, picker.MainSelector.texture);
            // The old hue texture has been destroyed: Unity's == reports a destroyed object as
            // null while the C# reference itself is not, so Assert.Null would not detect it.
            Assert.True(before == null);
        }

        [Fact]
        public void TopmostOfOverlappingPlotsTakesTheClickAndIsDraggedOnceSelected()
        {
            // Each call draws a four-point plot 180x150 px from (x, y).
            static string[] Square(int x, int y) => new[] { "call Toolbar.Plottool" }.Concat(Click(x, y)).Concat(Click(x + 180, y))
                .Concat(Click(x + 180, y + 150)).Concat(Click(x, y + 150)).Concat(new[] { "key Return" }).ToArray();
            using var host = Start(Square(1300, 700).Concat(Square(1340, 720)).Concat(Square(1360, 740)).Concat(Click(1420, 800))
                .Concat(new[] { "down 0", "frames 15", "mouse 1420 725", "frames 3", "up 0" }).ToArray());
            var plots = host.Tree("Plots").Split('\n').Where(l => l.Contains("Plot [Plot]")).Select(l => l.Split('@')[1].Split(" size")[0]);
            // The click at (1420, 800) lies inside all three plots, yet only the third listed, the
            // topmost, moves by the 75 px drag, -43.2 in y.
            Assert.Equal(new[] { "(0.00, 0.00, 0.00)", "(0.00, 0.00, 0.00)", "(0.00, -43.20, 0.00)" }, plots);
        }
    }
}

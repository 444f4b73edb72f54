/*
 * Checks view and selection behaviour through the host. It covers zoom by wheel, keys, slider and
 * buttons together with its bounds, panning by arrows and drag, and grid, snap and guide settings
 * as the coordinate readout shows them. It also covers box selection and layer toggles, the zoom
 * tool, Ctrl+D copy and paste, menus and cursor tools. Most tests wait 120 frames, hover the pen
 * canvas, then compare positions, sizes and flags in the host's text tree.
 */
using System.Linq;
using DrainPlan.Host;
using UnityEngine;
using Xunit;

namespace DrainPlan.Tests
{
    public class ViewTests
    {
        static readonly string[] Start = { "frames 120", "pointer PenCanvas PointerEnter" };

        // A foul run FW0 (-113.4, 145.8), FW1 (0, 145.8), FW2 (113.4, 145.8).
        static readonly string[] FoulRun =
        {
            "call Toolbar.FoulLine", "mouse 760 800", "click 0", "mouse 960 800", "click 0", "mouse 1160 800", "click 0", "key Return", "frames 20",
        };

        /// <summary>
        /// The readout gives the cursor's canvas coordinates as X [x] Y [y], with two decimals.
        /// </summary>
        static string Readout(Host host) => host.Find<Toolbar>().TextCoordinates.text;

        [Fact]
        public void J14_WheelAndSliderZoomWithinBoundsArrowsAndDragPan()
        {
            // Starting from zoom 300, two wheel steps of 25 in and one keypad step out end at 275,
            // and the slider follows the camera.
            using var host = new Host().Run(Start).Run("scroll 1", "scroll 1", "key KeypadMinus");
            Assert.Contains("zoom=275", host.Tree("Camera"));
            Assert.Contains("value=275", host.Tree("ZoomSlider"));

            // At zoom 300 the arrows pan 5 units a frame; the panel moves against the key.
            host.Run("slider ZoomSlider 300", "hold RightArrow", "frames 9", "release RightArrow", "hold UpArrow", "frames 3", "release UpArrow");
            Assert.Contains("DrawingCanvas (Canvas, DrainageTool, PanScript, GridManager, MeshRenderer) @(-50.00, -20.00, 0.00)", host.Tree("DrawingCanvas"));
            host.Run("mouse 1000 600");
            Assert.Equal("X [70.20] Y [54.00]", Readout(host));

            // A held press drags the panel with the mouse: 180 px at zoom 300 is 100 units.
            host.Run("mouse 960 540", "down 0", "frames 10", "mouse 1140 540", "up 0");
            // Moving the panel by 100 units takes its x from -50 to 50.
            Assert.Contains("@(50.00, -20.00, 1.00)", host.Tree("DrawingCanvas"));

            // The slider's 60 less a wheel step of 25 would be 35, so 50 is the lower bound;
            // CenterCam then returns the panel to the origin.
            host.Run("slider ZoomSlider 60", "scroll 1", "call Toolbar.CenterCam");
            Assert.Contains("zoom=50", host.Tree("Camera"));
            Assert.Contains("@(0.00, 0.00, 0.00)", host.Tree("DrawingCanvas"));
            host.Run("call Toolbar.TargetCanvas");
            Assert.Contains("zoom=723", host.Tree("Camera"));
            Assert.Empty(host.Faults);
        }

        [Fact]
        public void J14_ButtonZoomIsClampedOnlyOnceTheCanvasOrSliderIsHovered()
        {
            // With nothing hovered, two ZoomOut calls leave CurrentZoom at 1002 while the camera
            // shows 1000, and the wheel leaves it there.
            using var host = new Host().Run("frames 120", "slider ZoomSlider 1000", "call Toolbar.ZoomOut", "call Toolbar.ZoomOut", "scroll 1");
            var pan = host.Find<PanScript>();
            Assert.Equal(1002, pan.CurrentZoom);
            Assert.Contains("zoom=1000", host.Tree("Camera"));

            // Hovering the slider clamps the stored zoom back to 1000, after which the wheel steps
            // it by 25.
            host.Run("pointer ZoomSlider PointerEnter");
            Assert.Equal(1000, pan.CurrentZoom);
            host.Run("scroll 1");
            Assert.Equal(975, pan.CurrentZoom);
        }

        [Fact]
        public void J14_FocusDrawingFramesTheChambers()
        {
            using var host = new Host().Run(Start).Run("call Toolbar.FoulLine", "mouse 760 800", "click 0", "mouse 1160 400", "click 0", "key Return",
                "frames 20", "call Toolbar.FocusDrawing", "frames 1");
            // Chambers at (-113.4, 145.8) and (113.4, -75.6): their middle comes to the origin, zoom is half the larger side plus 50.
            Assert.Contains("@(0.00, -35.10, 0.00)", host.Tree("DrawingCanvas"));
            // The width of 226.8 is larger than the height of 221.4, so zoom is 113.4 + 50 =
            // 163.4, shown as 163, and the panel moves by minus the middle, (0, 35.1).
            Assert.Contains("zoom=163", host.Tree("Camera"));
        }

        [Fact]
        public void J15_FineDotGridWithSnapOffLetsTheCursorFollowTheMouse()
        {
            using var host = new Host().Run(Start).Run("call GridSettings.SetNormalGrid", "mouse 1003 611");
            Assert.Equal("X [21.60] Y [43.20]", Readout(host));
            Assert.Contains("GuideLine @(-864.00, 0.00, 0.00)", host.Tree("GridLines"));

            host.Run("call GridSettings.SetFineGrid", "call GridSettings.SetDotGrid", "call GridSettings.SnapToggle", "mouse 1003 611");
            // With snap off, the readout is the raw offset from the screen centre (960, 540) at
            // 1.8 px per unit for zoom 300: 43 / 1.8 = 23.89 and 71 / 1.8 = 39.44.
            Assert.Equal("X [23.89] Y [39.44]", Readout(host));
            var canvas = host.Tree("DrawingCanvas");
            // With the dot grid, the canvas mesh uses the DotGrid material and no GridLines object
            // remains.
            Assert.Contains("MeshRenderer) @(0.00, 0.00, 0.00) size=1920x1080 material=DotGrid", canvas);
            Assert.DoesNotContain("GridLines", canvas);
            Assert.Contains("text=\"Snap Off\"", host.Tree("GridSettings/GridsnapToggle"));
            Assert.Equal(200, host.Find<GridManager>().SquaresY);

            host.Run("call GridSettings.SnapToggle", "mouse 1003 612");
            Assert.Equal("X [21.60] Y [37.80]", Readout(host));
        }

        [Fact]
        public void J15_SmallFittingsSnapToTheMiddleOfASquare()
        {
            using var host = new Host().Run(Start).Run("call Toolbar.AddGully", "frames 20", "mouse 1003 611");
            // Compared with the plain snapped point 21.6, 37.8 read after Escape, the gully
            // readout is 2.7 further on each axis, half of a 5.4 square.
            Assert.Equal("X [24.30] Y [40.50]", Readout(host));
            host.Run("key Escape", "frames 20", "mouse 1003 612");
            Assert.Equal("X [21.60] Y [37.80]", Readout(host));
        }

        [Fact]
        public void J15_GridAndGuideTogglesHideAndShowTheirParts()
        {
            using var host = new Host().Run(Start).Run("call GridSettings.ToggleGrid", "call GridSettings.ToggleGuide");
            var canvas = host.Tree("DrawingCanvas");
            // Turning the grid off keeps the grid mesh but marks it hidden, while turning the
            // guide off removes the guide line from the tree; each toggle's label follows.
            Assert.Contains("material=SquareGrid (Instance) hidden", canvas);
            Assert.DoesNotContain("GuideLine", canvas);
            Assert.Contains("text=\"Guide Off\"", host.Tree("GridSettings/GridGuideToggle"));

            host.Run("call GridSettings.ToggleGrid", "call GridSettings.ToggleGuide");
            canvas = host.Tree("DrawingCanvas");
            Assert.DoesNotContain("hidden", canvas);
            Assert.Contains("GuideLine", canvas);
        }

        [Fact]
        public void J16_BoxSelectTwoChambersDeleteThemAndHideTheDrainageLayer()
        {
            // The box from (700, 900) to (1000, 700) covers the chambers clicked at x 760 and 960
            // but not the one at 1160, so FW0 and FW1 are selected in that order.
            using var host = new Host().Run(Start).Run(FoulRun).Run("call SelectionManager.SelectionMode", "mouse 700 900", "down 0", "mouse 1000 700",
                "up 0");
            Assert.Equal(new[] { "FW0", "FW1" }, host.Find<SelectionManager>().Selected.Select(s => s.name));
            // Once the button is up, the ZoomSelect box is gone from the canvas.
            Assert.DoesNotContain("ZoomSelect", host.Tree("DrawingCanvas"));
            host.Run("key Delete", "frames 2");
            var chambers = host.Tree("Chambers");
            Assert.DoesNotContain("FW0", chambers);
            Assert.DoesNotContain("FW1", chambers);
            Assert.Contains("FW2", chambers);

            // Turning the drainage layer off takes the Chambers object out of the canvas tree.
            host.Run("toggle LayerScript/drainageToggle off");
            Assert.DoesNotContain("Chambers", host.Tree("DrawingCanvas"));
            // A drainage tool shows the layer again.
            host.Run("call Toolbar.StormLine");
            Assert.Contains("FW2", host.Tree("DrawingCanvas"));
            Assert.Contains("drainageToggle (Image, Toggle) @(0.00, 0.00, 0.00) size=100x100 on", host.Tree("LayerScript"));
            Assert.Empty(host.Faults);
        }

        [Fact]
        public void J16_HiddenLayersAreNotBoxSelected()
        {
            // A defect on FW0-FW1, a dimension over a square's top edge (from 960 654 on screen) and a bush, all in the box too.
            using var host = new Host().Run(Start).Run(FoulRun).Run("pointer PenCanvas PointerExit", "pointer Lines/line:2/Overlays/Overlay[1] PointerDown 1",
                "pointer Lines/line:2/Overlays/Overlay[1] PointerUp 1", "pointer LineProperties/AddDefect PointerClick", "pointer PenCanvas PointerEnter",
                "mouse 860 780", "frames 2", "click 0", "call Toolbar.Square", "mouse 960 540", "down 0", "mouse 1140 630", "frames 2", "up 0", "frames 2",
                "call Toolbar.DimensionTool", "pointer PenCanvas PointerExit", "pointer Squares/Square/ScalePoints/TopLeft PointerClick",
                "pointer Squares/Square/ScalePoints/TopRight PointerClick", "pointer PenCanvas PointerEnter", "call Toolbar.AddBush", "mouse 900 850", "frames 2", "click 0",
                "key Return", "toggle LayerScript/drainageToggle off", "toggle LayerScript/dimensionsToggle off", "toggle LayerScript/environmentToggle off", "call SelectionManager.SelectionMode", "mouse 700 900", "down 0", "mouse 1000 640", "up 0");
            // With the drainage, dimensions and environment layers off, the same box selects
            // nothing; one defect, one dimension and one bush remain, which shows each was made.
            Assert.Empty(host.Find<SelectionManager>().Selected);
            Assert.Equal(1, Session.Path("Defects").transform.childCount);
            Assert.Equal(1, Session.Path("Dimensions").transform.childCount);
            Assert.Equal(1, Session.Path("Bushes").transform.childCount);
        }

        [Fact]
        public void J16_ZoomToolZoomsToTheBoxAndRightClickResets()
        {
            using var host = new Host().Run(Start).Run("call SelectionManager.ZoomTool", "mouse 1060 640", "down 0", "mouse 1380 820", "up 0", "frames 1");
            Assert.True(host.Find<CursorManager>().isZoomMode);
            // A box 320 px wide (177.8 units) centred at (1220, 730): zoom 177.8 / (16/9), the box centre to the middle.
            Assert.Contains("zoom=100", host.Tree("Camera"));
            // The box centre is 260 by 190 px from the screen centre, which at 1.8 px per unit is
            // 144.44 by 105.56 units, and the panel moves by minus that.
            Assert.Contains("@(-144.44, -105.56, 0.00)", host.Tree("DrawingCanvas"));
            // A right click resets to zoom 1000 at the origin, not to the 300 the session started
            // with.
            host.Run("click 1");
            Assert.Contains("zoom=1000", host.Tree("Camera"));
            Assert.Contains("@(0.00, 0.00, 0.00)", host.Tree("DrawingCanvas"));
        }

        [Fact]
        public void J16_CtrlDCopiesNoChamberButPastesAShapeAtTheCursor()
        {
            using var host = new Host().Run(Start).Run(FoulRun).Run("call Chambers/FW0:ChamberProperties.ChamberSelect", "hold LeftControl",
                "key D", "release LeftControl", "frames 20");
            var select = host.Find<ObjectSelectManager>();
            // Ctrl+D with a chamber selected copies nothing: FW0 stays selected, CopyTarget stays
            // null and all three chambers remain.
            Assert.Equal("FW0", select.Selected.name);
            Assert.Null(select.CopyTarget);
            Assert.Equal(3, Session.Path("Chambers").transform.childCount);

            // A drawn square, selected by a click on it; the paste puts its top-left corner at the cursor.
            host.Run("call Toolbar.Square", "mouse 960 540", "down 0", "mouse 1140 630", "frames 2", "up 0", "frames 2",
                "pointer PenCanvas PointerExit", "pointer Squares/Square PointerDown", "mouse 1003 611", "hold LeftControl", "key D",
                "release LeftControl", "frames 20");
            var squares = host.Tree("Squares");
            // The square is 102.6 by 48.6 with its centre at (51.3, 24.3); putting its top-left
            // corner at the cursor (21.6, 37.8) gives a new centre of (21.6 + 51.3, 37.8 - 24.3) =
            // (72.9, 13.5).
            Assert.Contains("ObjEditScript, EventTrigger) @(51.30, 24.30, 0.00) size=102.6x48.6", squares);
            Assert.Contains("ObjEditScript, EventTrigger) @(72.90, 13.50, 0.00) size=102.6x48.6", squares);
        }

        [Fact]
        public void MenusOpenOneAtATime()
        {
            // Opening View while File is open closes File, and calling View again closes View,
            // leaving no menu in the tree.
            using var host = new Host().Run("frames 2", "call MenuScript.File", "call MenuScript.View");
            Assert.Contains("ViewMenu", host.Tree("MenuScript"));
            Assert.DoesNotContain("FileMenu", host.Tree("MenuScript"));
            host.Run("call MenuScript.View");
            Assert.DoesNotContain("Menu ", host.Tree("MenuScript"));
        }

        [Fact]
        public void CursorToolsSetTheirOwnPivotAndResetPanReappliesTheActiveTools()
        {
            using var host = new Host().Run("frames 2", "call CursorManager.AddMode", "call CursorManager.Move");
            // After AddMode and then Move, the cursor image pivots on its top-left corner, (0, 1),
            // and Zoom moves the pivot to the centre.
            var pivot = host.Find<CursorManager>().Cursor_.GetComponent<RectTransform>();
            Assert.Equal(new Vector2(0, 1), pivot.pivot);
            host.Run("call CursorManager.Zoom");
            Assert.Equal(new Vector2(0.5f, 0.5f), pivot.pivot);

            // Released over Move, the pan keeps its own sprite; a lone precision tool is applied again, not dropped.
            host.Run("call CursorManager.Move", "call CursorManager.Pan", "call CursorManager.ResetPan");
            Assert.Contains("sprite=PanTexture", host.Tree("CursorImage"));
            host.Run("call CursorManager.Precision", "call CursorManager.ResetPan");
            Assert.True(host.Find<CursorManager>().isprecision);
        }

        [Fact]
        public void J16_CtrlDPastesARotatedShapeWithItsTopLeftCornerAtTheCursor()
        {
            // The square is selected, the mouse is placed beside it and the rotate button is
            // dragged over two frames; the square is then selected again and Ctrl+D pastes the
            // turned copy.
            using var host = new Host().Run(Start).Run("call Toolbar.Square", "mouse 960 540", "down 0", "mouse 1140 630", "frames 2", "up 0", "frames 2",
                "pointer PenCanvas PointerExit", "pointer Squares/Square PointerDown", "mouse 1500 625", "pointer Squares/Square/RotatePrompt/rotateArea/RotateButton BeginDrag",
                "frames 2", "pointer Squares/Square/RotatePrompt/rotateArea/RotateButton EndDrag", "pointer Squares/Square PointerDown", "mouse 1003 611",
                "hold LeftControl", "key D", "release LeftControl", "frames 20");
            // Turned 270 degrees, the corner (-51.3, 24.3) from the centre lies at (24.3, 51.3): the cursor (21.6, 37.8) less that.
            Assert.Contains("ObjEditScript, EventTrigger) @(-2.70, -13.50, 0.00) rot=270 size=102.6x48.6", host.Tree("Squares"));
        }
    }
}

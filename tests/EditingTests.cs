/*
 * Checks edits to a drawn foul run: chamber styles, labels, rotation, moving and deleting, and
 * pipe labels, colours, line types and defects. Most tests start with `FoulRun`, which draws FW0
 * to FW2 and leaves the canvas. `Press` clicks objects, and button 1 opens the properties panels
 * under `Panel` or `LinePanel`. `Drag` moves objects, and `Pick` chooses a colour in the colour
 * selector. Two tests carry state between Hosts through files: the prefs json copied into a second
 * Host, and a .drainage file saved by one Host and loaded by another.
 */
using System.IO;
using System.Linq;
using DrainPlan.Host;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace DrainPlan.Tests
{
    public class EditingTests
    {
        // A foul run FW0 (-167.4, 145.8), FW1 (0, 145.8), FW2 (167.4, 145.8), ended with Enter.
        static readonly string[] FoulRun =
        {
            "frames 120", "pointer PenCanvas PointerEnter", "call Toolbar.FoulLine", "mouse 660 800", "click 0", "mouse 960 800", "click 0",
            "mouse 1260 800", "click 0", "key Return", "frames 20", "pointer PenCanvas PointerExit",
        };

        /// <summary>
        /// Path prefixes for the chamber and pipe properties panels.
        /// </summary>
        const string Panel = "PropertiesManager/ChamberPropertiesUI/";
        const string LinePanel = "PropertiesManager/LineProperties/";

        /// <summary>Hover, press and release an object with a mouse button (0 left: select, 1 right: properties).</summary>
        static string[] Press(string path, int button = 0) =>
            new[] { $"pointer {path} PointerEnter", $"pointer {path} PointerDown {button}", $"pointer {path} PointerUp {button}", $"pointer {path} PointerExit" };

        /// <summary>
        /// The mouse moves between BeginDrag and EndDrag, and 3 frames pass so the move is applied
        /// before the drag ends.
        /// </summary>
        static string[] Drag(string path, string mouse) =>
            new[] { $"pointer {path} PointerDown", $"pointer {path} BeginDrag", mouse, "frames 3", $"pointer {path} EndDrag", $"pointer {path} PointerUp" };

        /// <summary>
        /// The hex is typed, then Select is clicked, with frames in between so the selector takes
        /// each step.
        /// </summary>
        static string[] Pick(string hex) => new[] { "type ColorSelector/hexInputField " + hex, "frames 10", "pointer ColorSelector/Select PointerClick", "frames 30" };

        static ChamberProperties Chamber(string name) => Session.Path("Chambers/" + name).GetComponent<ChamberProperties>();

        static lineController Line(string name) => Session.Path("Lines/" + name).GetComponent<lineController>();

        [Fact]
        public void J6_ChamberRestyledLabelledRotatedMovedAndDeleted()
        {
            using var host = new Host().Run(FoulRun).Run(Press("Chambers/FW1/Chamber", 1))
                .Run($"pointer {Panel}StormTab PointerClick", $"pointer {Panel}StormStyles/SMH.Square PointerClick", "frames 15");
            var chamber = Chamber("FW1");
            Assert.True(chamber.SMH_Square_Style && chamber.ChamberStorm);
            // The button of the current style is disabled.
            Assert.False(Session.Path(Panel + "StormStyles/SMH.Square").GetComponent<Button>().interactable);

            // Typing G1 as the reference renames the chamber, so later paths use "G1/...".
            host.Run($"pointer {Panel}StormStyles/gully PointerClick", "frames 15", $"type {Panel}ILField IL 23.40",
                "pointer FW1/ReferenceText/ReferenceInputField Select", "type FW1/ReferenceText/ReferenceInputField G1",
                $"pointer {Panel}ChamberColour PointerClick").Run(Pick("#0000FF"))
                .Run($"pointer {Panel}ChamberColour PointerClick", "type ColorSelector/hexInputField #FF0000", "frames 10", $"pointer {Panel}Close PointerClick", "frames 5");
            Assert.True(chamber.gully_style);
            // Closing the panel undoes the red preview that was never selected.
            Assert.Equal(new Color(0, 0, 1, 1), chamber.ChamberColor);
            Assert.Equal(("G1", "G1", "IL 23.40"), (chamber.name, chamber.ReferenceInputField.text, chamber.ILInputField.text));
            // The reference field stays the text editor's current field after the panel closes.
            Assert.Same(chamber.ReferenceInputField, host.Find<TextEditorScript>().CurrentInputField);

            // The handle turns the chamber in 15 degree steps, in 1 degree steps with Shift held.
            const string handle = "G1/RotatePrompt/rotateArea/rotateButton";
            host.Run(Press("G1/Chamber")).Run($"pointer {handle} PointerDown", $"pointer {handle} BeginDrag", "mouse 1100 950");
            // Dragging the handle to 1100, 950 snaps the chamber to 315 degrees.
            Assert.Equal(315, chamber.Chamber.transform.rotation.eulerAngles.z, 1);
            host.Run("hold LeftShift", "frames 1", $"pointer {handle} EndDrag", "release LeftShift", $"pointer {handle} PointerUp");
            // Releasing with Shift held refines the angle to 317 degrees.
            Assert.Equal(317, chamber.Chamber.transform.rotation.eulerAngles.z, 1);

            host.Run(Drag("G1/Chamber", "mouse 960 600")).Run("frames 20");
            Assert.Equal("(2.70, 35.10, 0.00)", chamber.transform.position.ToString());
            // The pipe's second position follows the moved chamber.
            Assert.Equal(chamber.transform.position, chamber.line.ThisLineRenderer.GetPosition(1));

            host.Run(Press("Chambers/FW2/Chamber")).Run("key Delete", "frames 20");
            // The run keeps FW0 and G1 after its end chamber is deleted.
            Assert.Equal(new[] { "FW0", "G1" }, chamber.line.dots.Select(d => d.name));
            Assert.DoesNotContain("FW2", host.Tree("Chambers"));
            Assert.Empty(host.Faults);
        }

        [Fact]
        public void J7_PipeLabelledTurnedRecolouredDashedWithADefect()
        {
            const string overlay = "Lines/line:2/Overlays/Overlay[1]";
            // Right-pressing the first overlay opens the panel for the pipe FW0 to FW1.
            using var host = new Host().Run(FoulRun).Run(Press(overlay, 1)).Run($"type {LinePanel}SizeField 150", $"type {LinePanel}MaterialField PVC",
                $"type {LinePanel}LengthField 12.5", $"pointer {LinePanel}Direction PointerClick", $"pointer {LinePanel}LineColour PointerClick").Run(Pick("#FF0000"));
            // The recoloured pipe is split off as a line named Segment holding FW0 and FW1.
            var pipe = Line("Segment");
            Assert.Equal(new[] { "FW0", "FW1" }, pipe.dots.Select(d => d.name));
            Assert.Equal(Color.red, pipe.ThisLineRenderer.startColor);
            Assert.True(pipe.arrowlinerenderer.flipDirection);
            // After Direction is clicked every arrow points along negative x.
            Assert.True(pipe.arrowlinerenderer.arrows.All(a => (a.transform.rotation * Vector3.right).x < -0.99f));
            // The label joins size, material and length with two spaces between them.
            Assert.Contains("text=\"150Ø  PVC  12.5M\"", host.Tree("Lines/Segment/References"));
            // The panel left open edits the recoloured segment.
            host.Run($"type {LinePanel}LengthField 13");
            Assert.Contains("text=\"150Ø  PVC  13M\"", host.Tree("Lines/Segment/References"));
            // The run left after the recoloured segment, a new line, shows its arrows.
            Assert.Contains("Arrow (Image)", host.Tree("Line(Clone)/Arrows"));

            host.Run(Press("Lines/Segment/Overlays/Overlay[1]", 1)).Run($"pointer {LinePanel}LineTypeScript/CurrentLineType PointerClick",
                $"pointer {LinePanel}LineTypeScript/ScrollView/Content/Dashed.Line/Line PointerClick", "frames 90");
            // Fetched again so the later checks read the object now found at Lines/Segment rather
            // than the one held before the line type change.
            pipe = Line("Segment");
            Assert.True(pipe.isDashed && !pipe.isDefault);
            // The dashed material carries the red in its emission colour.
            Assert.Equal(Color.red, pipe.ThisLineRenderer.sharedMaterial.GetColor("_EmissionColor"));
            // "\r" is removed so the check holds with either line ending.
            Assert.Contains("colour=#FF0000 material=DashedLine\n", host.Tree("Lines/Segment").Replace("\r", ""));

            host.Run(Press("Lines/Segment/Overlays/Overlay[1]", 1)).Run($"toggle {LinePanel}Arrows off", $"pointer {LinePanel}AddDefect PointerClick",
                "pointer PenCanvas PointerEnter", "mouse 800 780", "frames 2", "click 0", "pointer PenCanvas PointerExit", "type Defect(Clone)/Textbox Root intrusion");
            Assert.Empty(pipe.arrowlinerenderer.arrows);
            var defect = host.Find<DefectScript>();
            // The click at screen y 780 places the defect on the pipe at y 145.8.
            Assert.Equal("(-88.89, 145.80, 0.00)", defect.transform.position.ToString());
            // Default textbox size and colours: pale yellow box, black text.
            Assert.Equal(new Vector2(67.5f, 18.2f), ((RectTransform)defect.TextBoxFill.transform).sizeDelta);
            Assert.Equal(("#FFFF99", "#000000"), (defect.GetBoxColourAsHex(), defect.GetTextColorAsHex()));

            host.Run(Press("Line(Clone)/Overlays/Overlay[1]")).Run("key Delete", "frames 20");
            // Deleting the rest of the run leaves one child under the line parent.
            Assert.Single(host.Find<DrainageTool>().lineparent.transform.Cast<Transform>());
            // Only the code's own log of a clean-up on the segment the line type replaced.
            Assert.Equal(new[] { "Error: lineController component not found on LineRenderer's game object." }, host.Faults);
        }

        [Fact]
        public void J8_DefaultFoulColourIsSavedAndReadByTheNextRun()
        {
            // 0xAA / 255 is 170 / 255, about 0.667.
            var green = new Color(0, 0xAA / 255f, 0, 1);
            string prefs;
            using (var first = new Host().Run(FoulRun).Run("pointer LineOptions/Foul/Colour PointerClick").Run(Pick("#00AA00"))
                .Run("pointer LineOptions/Apply PointerClick", "pointer LineOptions/ApplyToProject PointerClick", "pointer LineOptions/Foul/Default PointerClick"))
            {
                Assert.Equal(green, Line("line:2").ThisLineRenderer.startColor);
                Assert.Equal("Foul Color Saved", first.Find<MessagePromptScript>().prompt.text);
                // The prefs file is read while the first Host is still open.
                prefs = File.ReadAllText(Path.Combine(first.Data, "playerprefs.json"));
            }

            using var second = new Host();
            // Written before the second Host runs, so FoulRun draws with the saved green.
            File.WriteAllText(Path.Combine(second.Data, "playerprefs.json"), prefs);
            second.Run(FoulRun);
            var options = second.Find<LineOptions>();
            Assert.Equal(green, Line("line:2").ThisLineRenderer.startColor);
            Assert.True(options.ResetFoulButton.interactable);

            second.Run("pointer LineOptions/Foul/Revert PointerClick", "pointer LineOptions/ApplyToProject PointerClick");
            Assert.Equal(options.DefaultFoul, Line("line:2").ThisLineRenderer.startColor);
            // After the revert the Default button is enabled again and Reset is disabled.
            Assert.True(options.FoulDefaultBttn.interactable && !options.ResetFoulButton.interactable);
        }

        [Fact]
        public void StyleButtons_TheCurrentIsDisabled_ASepticTankOnlyAtTheEndOfARun()
        {
            using var host = new Host().Run(FoulRun).Run(Press("Chambers/FW1/Chamber", 1));
            Button Style(string name) => Session.Path(Panel + "FoulStyles/" + name).GetComponent<Button>();
            Assert.False(Style("FMH.Square").interactable);
            Assert.True(Style("FMH.Circle").interactable);
            // FW1 is mid-run, so the septic tank is refused and outlined red.
            Assert.False(Style("SepticTank").interactable);
            Assert.Equal(Color.red, Style("SepticTank").GetComponent<Outline>().effectColor);

            host.Run("call PropertiesManager.CloseAll").Run(Press("Chambers/FW2/Chamber", 1)).Run($"pointer {Panel}FoulStyles/SepticTank PointerClick", "frames 5");
            // FW2 ends the run, so the septic tank is allowed; once it is the current style its
            // button is disabled and its outline turns black.
            Assert.True(Chamber("FW2").SepticTank_Style);
            Assert.False(Style("SepticTank").interactable);
            Assert.Equal(Color.black, Style("SepticTank").GetComponent<Outline>().effectColor);
        }

        [Fact]
        public void AnEmptyReferenceIsTaken_TheChamberKeepsItsName()
        {
            using var host = new Host().Run(FoulRun).Run(Press("Chambers/FW1/Chamber")).Run("type FW1/ReferenceText/ReferenceInputField MH1");
            var field = host.Find<PropertiesManager>().ReferenceField;
            Assert.Equal("MH1", field.text);
            // Typing with no text clears the reference, and the click on the canvas deselects the
            // chamber.
            host.Run("type MH1/ReferenceText/ReferenceInputField", "pointer PenCanvas PointerEnter", "click 0", "frames 2");
            // The chamber keeps the name MH1 while both fields are empty.
            Assert.Equal(("MH1", "", ""), (Chamber("MH1").name, Chamber("MH1").ReferenceInputField.text, field.text));
            // With reference and IL empty the deselected chamber shows no label.
            Assert.False(Chamber("MH1").ReferenceText.activeSelf);
        }

        [Fact]
        public void DeletingAChamber_ARunKeepsItsOtherChambers_APipeOfTwoGoes()
        {
            using var host = new Host().Run(FoulRun).Run(Press("Chambers/FW1/Chamber", 1)).Run($"pointer {Panel}Delete PointerClick", "frames 20");
            var line = Line("line:2");
            Assert.Equal(new[] { "FW0", "FW2" }, line.dots.Select(d => d.name));
            // The run closes over the gap, so FW0 joins FW2 directly with 2 positions.
            Assert.Equal(2, line.ThisLineRenderer.positionCount);

            host.Run(Press("Chambers/FW2/Chamber")).Run("key Delete", "frames 5");
            // The pipe of two chambers is destroyed; Unity's == reports a destroyed object as
            // null, which Assert.Null would not see.
            Assert.True(line == null);
            Assert.Empty(Chamber("FW0").LineControllers);
        }

        [Fact]
        public void DefectLabel_FollowsItsPipe_EnterCancelsOne()
        {
            using var host = new Host().Run(FoulRun).Run(Press("Lines/line:2/Overlays/Overlay[1]", 1))
                .Run($"pointer {LinePanel}AddDefect PointerClick", "pointer PenCanvas PointerEnter", "mouse 800 780", "frames 2", "click 0", "pointer PenCanvas PointerExit");
            var defect = host.Find<DefectScript>();
            host.Run(Drag("Chambers/FW0/Chamber", "mouse 660 500")).Run("frames 20");
            // Half way along the pipe before (-88.89 of -167.4..0) and after FW0 moved down to y -21.6.
            Assert.Equal("(-88.89, 56.91, 0.00)", defect.transform.position.ToString());

            host.Run(Press("Lines/line:2/Overlays/Overlay[1]", 1)).Run($"pointer {LinePanel}AddDefect PointerClick", "key Return", "frames 2");
            // Return cancels the second defect before it is placed, so only the first remains.
            Assert.Single(Session.Path("Defects").transform.Cast<Transform>());
            Assert.False(host.Find<PropertiesManager>().defectactive);
        }

        [Fact]
        public void QueuedPromptShows_AfterAnOverridingPromptCutTheQueue()
        {
            // A right click on a chamber while drawing ends the line with a queued prompt; turning the chamber at once
            // overrides it with the angle. The edit mode prompt of a later defect label must still show.
            const string handle = "FW1/RotatePrompt/rotateArea/rotateButton";
            // Take(7) stops after the second click, so the line is still being drawn when FW1 is
            // right-pressed; 400 frames pass before the defect is added.
            using var host = new Host().Run(FoulRun.Take(7).ToArray()).Run("pointer PenCanvas PointerExit").Run(Press("Chambers/FW1/Chamber", 1))
                .Run("call PropertiesManager.CloseAll").Run(Press("Chambers/FW1/Chamber"))
                .Run($"pointer {handle} PointerDown", $"pointer {handle} BeginDrag", "mouse 1100 900", $"pointer {handle} EndDrag", $"pointer {handle} PointerUp", "frames 400")
                .Run(Press("Lines/line:1/Overlays/Overlay[1]", 1)).Run($"pointer {LinePanel}AddDefect PointerClick", "frames 20");
            // The edit mode prompt shows even though the earlier queue was cut.
            Assert.Equal("[Edit Mode]", host.Find<MessagePromptScript>().prompt.text);
        }

        [Fact]
        public void ALabelDraggedToItsAreaEdge_FollowsTheCursorBack()
        {
            const string label = "FW1/ReferenceText";
            // The grab starts at 960, 1060; the cursor goes out to 1800 and comes back to 1060.
            using var host = new Host().Run(FoulRun).Run(Press("Chambers/FW1/Chamber")).Run("mouse 960 1060", $"pointer {label} PointerDown",
                $"pointer {label} BeginDrag", "mouse 1800 1060", "frames 3", "mouse 1060 1060", "frames 3", $"pointer {label} EndDrag");
            // Clamped at the area's edge (x 300) with the cursor at x 468.75, then back with the cursor 100 px (55.56) right of the grab point.
            Assert.Equal(55.56f, Session.Path(label).transform.position.x, 2);
        }

        [Fact]
        public void TankStyles_AreOpenedFromAFile()
        {
            string file = Path.Combine(Path.GetTempPath(), "drainplan-tanks-" + System.Guid.NewGuid().ToString("N") + ".drainage");
            string[] Style(string chamber, string tab, string style) => Press($"Chambers/{chamber}/Chamber", 1)
                .Concat(new[] { $"pointer {Panel}{tab}Tab PointerClick", $"pointer {Panel}{tab}Styles/{style} PointerClick", "frames 15", "call PropertiesManager.CloseAll" }).ToArray();
            // Take(9) stops after the third click, a fourth point at 1560 is added, and Skip(9)
            // finishes the run, giving FW0 to FW3.
            using (new Host().Run(FoulRun.Take(9).Concat(new[] { "mouse 1560 800", "click 0" }).Concat(FoulRun.Skip(9)).ToArray()).Run(Style("FW0", "Storm", "Soakaway"))
                .Run(Style("FW1", "Storm", "HydroBrake")).Run(Style("FW2", "Foul", "Interceptor")).Run(Style("FW3", "Foul", "SepticTank")).Run($"dialog {file}", "call MenuManager.SaveAs")) { }
            using var host = new Host().Run("frames 120", $"dialog {file}", "call MenuManager.Load", "frames 30");
            File.Delete(file);
            // The loaded chambers keep their order and each restores its tank style.
            Assert.Equal(new[] { "Soakaway", "HydroBrake", "Interceptor", "SepticTank" },
                Session.Path("Chambers").transform.Cast<Transform>().Select(t => t.GetComponent<ChamberProperties>().GetStyleName()));
            Assert.Empty(host.Faults);
        }
    }
}

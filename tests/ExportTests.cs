/*
 * Drives export mode through the Host harness: each test replays scripted commands (pointer
 * events, clicks, keys, file-dialog answers, method calls), then inspects scene objects, the
 * printed object tree and any PNG written to the host's data folder. FoulRun and StormRun each
 * draw a two-point line so the legend has something to list. Row hovers a title-block row and
 * presses one of its menu buttons. Expected PNG sizes come from Landscape, so they depend on the
 * memory of the machine running the tests.
 */
using System;
using System.IO;
using System.Linq;
using DrainPlan.Host;
using UnityEngine;
using Xunit;

namespace DrainPlan.Tests
{
    public class ExportTests
    {
        // A foul run FW0 (FMH.Square) - FW1, ended with Return.
        static readonly string[] FoulRun =
        {
            "frames 120", "pointer PenCanvas PointerEnter", "call Toolbar.FoulLine", "mouse 760 800", "click 0", "mouse 960 800", "click 0",
            "key Return", "frames 20",
        };

        /// <summary>
        /// Drawn like FoulRun but with the storm tool and higher on the canvas; it has no leading
        /// "frames 120" and is only replayed on a host that has already run FoulRun.
        /// </summary>
        static readonly string[] StormRun =
        {
            "pointer PenCanvas PointerEnter", "call Toolbar.StormLine", "mouse 760 300", "click 0", "mouse 960 300", "click 0", "key Return", "frames 20",
        };

        /// <summary>
        /// Entering the row stands for hovering it before one of its ManageBlockMenu buttons is
        /// clicked; where a row's name can't go into a path, a test switches that menu on by hand
        /// instead.
        /// </summary>
        static string[] Row(string row, string button) =>
            new[] { $"pointer Blocks/{row} PointerEnter", $"pointer Blocks/{row}/ManageBlockMenu/{button} PointerClick" };

        static (int, int) PngSize(string path)
        {
            // The 2x2 size is only a placeholder: LoadImage replaces it with the PNG's own size,
            // and its false result on bytes that don't decode fails the assertion.
            var texture = new Texture2D(2, 2);
            Assert.True(texture.LoadImage(File.ReadAllBytes(path)));
            return (texture.width, texture.height);
        }

        // The export's size by the machine's memory (MenuManager.ExportDrawing), landscape.
        static (int, int) Landscape => SystemInfo.systemMemorySize < 4096 ? (1920, 1080) : (3840, 2160);

        /// <summary>
        /// While export mode is open, the camera renders into the menu's texture, File is disabled
        /// and the export button reads "Exit"; saving must undo all three and close the menu.
        /// </summary>
        [Fact]
        public void J23_ExportModeWithTitleBlockLegendAndLogoWritesThePng()
        {
            using var host = new Host();
            string logo = Path.Combine(host.Data, "logo.png"), png = Path.Combine(host.Data, "plan.png");
            File.WriteAllBytes(logo, new Texture2D(40, 20).EncodeToPNG());
            host.Run(FoulRun).Run("call Toolbar.AddAco", "frames 20", "mouse 1400 500", "frames 2", "click 0", "pointer ExportButton PointerClick", "frames 2");
            var menu = host.Find<MenuManager>();
            Assert.Same(menu.cameraViewTexture, host.Find<Camera>().targetTexture);
            Assert.False(menu.FileButton.interactable);
            Assert.Equal("Exit", menu.ExportButton.GetComponentInChildren<TMPro.TextMeshProUGUI>().text);

            host.Run(Row("Block1", "Add")).Run("type Blocks/Block2/HeaderText Drawn by", "dialog " + logo, "pointer LogoButton PointerClick");
            string tree = host.Tree("TitleBlockScript");
            // The tree prints texts as text="...", so the closing quote on the last three makes
            // each match only a text ending with that name.
            foreach (var text in new[] { "Site Address", "Client", "\"Drawn by\"", "Revision", "Date", "Foul\"", "FMH.Square\"", "Aco\"" })
                Assert.Contains(text, tree);
            Assert.Equal(new[] { "Site Address", "Block1", "Block2", "Block3", "Block4", "LegendScript" },
                host.Find<TitleBlockScript>().blocks.Select(b => b.name));
            Assert.Equal(40, menu.Logo.sprite.texture.width);
            var saved = new Texture2D(2, 2);
            saved.LoadImage(Convert.FromBase64String(PlayerPrefs.GetString("LogoImage")));
            Assert.Equal(40, saved.width);

            host.Run("dialog " + png, "pointer SaveImage PointerClick");
            Assert.Equal(Landscape, PngSize(png));
            Assert.False(menu.ExportModeMenu.activeSelf);
            Assert.Null(host.Find<Camera>().targetTexture);
            Assert.True(menu.FileButton.interactable);
            Assert.Empty(host.Faults);
        }

        [Fact]
        public void TitleBlockHoldsAtMostEightBlocksAndKeepsOneBesideTheLegend()
        {
            // Five adds stop at eight list entries while Blocks holds seven children: the
            // LegendScript entry counts in the list but is not a child of Blocks.
            using var host = new Host().Run("frames 2", "call MenuManager.InitExportMode", "frames 2");
            var titleBlock = host.Find<TitleBlockScript>();
            for (int i = 0; i < 5; i++) host.Run(Row("Block1", "Add"));
            Assert.Equal(8, titleBlock.blocks.Count);
            Assert.Equal(7, Session.Path("Blocks").transform.childCount);

            for (int i = 0; i < 6; i++) host.Run(Row("Block1", "Remove"));
            Assert.Equal(new[] { "Site Address", "LegendScript" }, titleBlock.blocks.Select(b => b.name));
            // The row left is hovered (its name can't be typed in a path) and its Remove pressed.
            titleBlock.blocks[0].GetComponent<BlockScript>().ManageBlockMenu.SetActive(true);
            host.Run("pointer ManageBlockMenu/Remove PointerClick");
            // The last row's Remove is refused: the list keeps its two entries and Blocks its one
            // child.
            Assert.Equal(2, titleBlock.blocks.Count);
            Assert.Equal(1, Session.Path("Blocks").transform.childCount);
            Assert.Empty(host.Faults);
        }

        [Fact]
        public void EntryLoadsTheSavedLogoCancelWritesNothingAndPortraitTurnsThePage()
        {
            using var host = new Host();
            PlayerPrefs.SetString("LogoImage", Convert.ToBase64String(new Texture2D(40, 20).EncodeToPNG()));
            host.Run(FoulRun).Run("pointer ExportButton PointerClick", "toggle Portrait on");
            Assert.Equal(20, host.Find<MenuManager>().Logo.sprite.texture.height);
            // Portrait lays the page out 900 high and 900 × 9 / 16 = 506.25 wide, the size the
            // tree prints for ExportViewer.
            Assert.Equal("506.25x900", host.Tree("ExportViewer").Split(" size=")[1].Split(' ')[0]);
            // No dialog answer is queued before this press, unlike the other saves, so this is the
            // cancelled case: no PNG appears, yet export mode still closes.
            host.Run("pointer SaveImage PointerClick");
            Assert.Empty(Directory.GetFiles(host.Data, "*.png"));
            Assert.False(host.Find<MenuManager>().ExportModeMenu.activeSelf);

            // The legend is built once: a storm run drawn later gets no entry.
            string png = Path.Combine(host.Data, "portrait.png");
            host.Run(StormRun).Run("pointer ExportButton PointerClick", "dialog " + png, "pointer SaveImage PointerClick");
            // Portrait stays on from the first visit, so the PNG is the landscape size turned,
            // e.g. 1080x1920 on a machine under 4096 MB.
            Assert.Equal((Landscape.Item2, Landscape.Item1), PngSize(png));
            Assert.Equal(new[] { "Foul", "FMH.Square" }, host.Find<MenuManager>().legendScript.LegendList.Select(e => e.name));

            host.Run("pointer ExportButton PointerClick", "pointer ExportButton PointerClick");
            Assert.False(host.Find<MenuManager>().ExportModeMenu.activeSelf);
            Assert.Empty(host.Faults);
        }

        [Fact]
        public void TabAndShiftTabInTheOnlyBlockLeftStayInIt()
        {
            // A drawing saved before export mode was entered keeps no title block: opening it brings the default rows
            // back without the legend, so all but one can be removed.
            string path = Path.Combine(Path.GetTempPath(), "drainplan-blocks-" + Guid.NewGuid().ToString("N") + ".drainage");
            // InitExportMode runs twice after the save, entering and leaving export mode, then
            // once more after the load, so the title block shown is the one the loaded drawing
            // brings.
            using var host = new Host().Run(FoulRun).Run("dialog " + path, "call MenuManager.SaveAs", "call MenuManager.InitExportMode",
                "call MenuManager.InitExportMode", "dialog " + path, "call MenuManager.Load", "frames 60", "call MenuManager.InitExportMode");
            File.Delete(path);
            host.Run(Row("Block1", "Remove")).Run(Row("Block1", "Remove")).Run(Row("Date", "Remove"));
            Assert.Equal(new[] { "Site Address" }, host.Find<TitleBlockScript>().blocks.Select(b => b.name));
            host.Run("call \"Blocks/Site Address/ContentText\":TMP_InputField.ActivateInputField", "key Tab",
                "call \"Blocks/Site Address/HeaderText\":TMP_InputField.ActivateInputField", "hold LeftShift", "key Tab", "release LeftShift");
            Assert.True(host.Find<BlockScript>().ContentText.isFocused);
            Assert.Empty(host.Faults);
        }
    }
}

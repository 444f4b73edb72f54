/*
 * Drives the program through the test host with text commands and checks a new session. It covers
 * the startup drawing, the canvas parts and the default zoom, a version check that fails because
 * no service is given, and creating a named drawing or being refused one.
 */
using System.Linq;
using Xunit;

namespace DrainPlan.Tests
{
    public class StartTests
    {
        [Fact]
        public void J1_StartMakesUntitledDrawingAndChecksVersion()
        {
            using var host = new Host().Run("frames 120");
            // The version check ends asynchronously, so the test waits until the status text is no
            // longer empty before reading it.
            host.Until(() => host.Find<UpdateManager>().statusText.text != "");
            Assert.Contains("  Untitled (DrawingManager)", host.Tree("Camera"));
            Assert.Contains("DrawingCanvas (Canvas, DrainageTool, PanScript, GridManager", host.Tree("Canvas"));
            Assert.Equal(300, host.Find<PanScript>().CurrentZoom);
            Assert.Contains("Local Version: 1.0", host.Log.ToString());
            Assert.StartsWith("No Internet!", host.Find<UpdateManager>().statusText.text);
            // Only the first two colon-separated parts of each error are compared, so any detail
            // after them is ignored, and the list must hold exactly this one error.
            Assert.Equal(new[] { "Error: Error fetching latest version" }, host.Errors.Select(e => e.Split(':')[0] + ":" + e.Split(':')[1]));
        }

        [Fact]
        public void J2_NewDrawingReplacesTheOldOne()
        {
            using var host = new Host().Run("frames 2", "type MenuManager/Filename Site_A", "call MenuManager.CreateDrawing", "frames 2");
            var tree = host.Tree("Camera");
            Assert.Contains("  Site_A (DrawingManager)", tree);
            Assert.DoesNotContain("Untitled", tree);
            Assert.Equal("Site_A", host.Find<DrawingManager>().FileName);
        }

        [Fact]
        public void J2_EmptyNameOrNoTemplateIsRefusedWithAPrompt()
        {
            using var host = new Host().Run("frames 2", "type MenuManager/Filename", "call MenuManager.CreateDrawing");
            Assert.Contains("Drawing Name is empty!", host.Prompts());
            host.Run("type MenuManager/Filename Plan", "call MenuManager.BlankDrawingSelect", "call MenuManager.CreateDrawing");
            Assert.Contains("Select a template to create a drawing!", host.Prompts());
            Assert.Contains("  Untitled (DrawingManager", host.Tree("Camera"));
        }
    }
}

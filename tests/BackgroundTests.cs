/*
 * Checks the reference image overlay and the map background by driving the app through a Host with
 * text commands and then reading component fields or the text `Tree` of a scene path. Each test
 * builds a fresh Host and writes any input files into its `Data` folder before running commands.
 * The map tests hand a `Services` instance's Url to the Host and count the `staticmap` lines it
 * logs as requests. One test copies the map cache file from one Host into the next. `Shows` runs
 * commands and frames until the map's texture object is replaced.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace DrainPlan.Tests
{
    public class BackgroundTests
    {
        [Fact]
        public void J21_ReferenceImageIsShownEditedFadedAndRemoved()
        {
            using var host = new Host();
            // A 64x32 texture encoded as PNG gives the overlay a known size, which the Tree later
            // reports as image=64x32.
            string png = Path.Combine(host.Data, "site.png");
            File.WriteAllBytes(png, new Texture2D(64, 32).EncodeToPNG());
            // "dialog" with a path answers the next file dialog with that file; "dialog" alone
            // stands for a cancelled dialog, as in the cancelled-dialog test below.
            host.Run("frames 2", "dialog " + png, "call Toolbar.AddReferenceImage");
            var overlay = host.Find<DrawingManager>().overlayImage;
            // The overlay starts at z -10, filling 1920x1080, whatever the image's own size.
            Assert.Contains("OverlayImage (RawImage, RawImageInput, EventTrigger) @(0.00, 0.00, -10.00) size=1920x1080 image=64x32", host.Tree("Camera"));

            host.Run("call OverlaySettings.AdjustPosition", "slider ImageScaleSlider 3");
            // At scale 3 the visible window is 0.75 wide and centred, so its origin is (1 - 0.75)
            // / 2 = 0.125 on each axis.
            Assert.Equal(new Rect(0.125f, 0.125f, 0.75f, 0.75f), overlay.uvRect);
            // Dragging by +100, +60 pixels while in edit mode must move the window's origin below
            // 0.125 on both axes.
            host.Run("pointer OverlayImage PointerEnter", "mouse 900 500", "pointer OverlayImage BeginDrag", "mouse 1000 560", "pointer OverlayImage EndDrag");
            Assert.True(overlay.uvRect.x < 0.125f && overlay.uvRect.y < 0.125f);
            // One scroll step up zooms in, so the visible window narrows below 0.75.
            host.Run("scroll 1");
            Assert.True(overlay.uvRect.width < 0.75f);
            host.Run("call OverlaySettings.Done", "slider ImageOpacitySlider 0.5", "slider GridSlider 0.3");
            Assert.False(overlay.GetComponent<RawImageInput>().isEdit);
            Assert.Equal(0.5f, overlay.color.a);
            // For grid slider 0.3 the grid lines' alpha is 1 - 0.3 = 0.7, compared to 3 decimal
            // places.
            Assert.Equal(0.7f, host.Find<GridManager>().GridLines.GetComponent<MeshRenderer>().material.color.a, 3);

            host.Run("call OverlaySettings.ResetPosition");
            // Reset fits the 2:1 image to the 1920 width, so the height is 1920 / 2 = 960, and the
            // 0.5 opacity is kept.
            Assert.Contains("size=1920x960 image=64x32 alpha=0.5", host.Tree("OverlayImage"));
            host.Run("call Toolbar.RemoveReferenceImage");
            Assert.False(overlay.gameObject.activeSelf);
            Assert.Null(overlay.texture);
            // Any logged error fails the test unless it starts with the version-check message.
            Assert.DoesNotContain(host.Errors, e => !e.StartsWith("Error: Error fetching latest version"));
        }

        [Fact]
        public void J22_MapFindsAddressesMovesZoomsSwitchesTypeAndUsesItsCache()
        {
            using var service = new Services();
            // The Host gets the Services Url, so address lookups and static map images come from
            // that service.
            using var host = new Host(service.Url).Run("frames 2");
            var map = host.Find<GoogleMapsScript>();
            Shows(host, map, "call MapManager.ToggleMap");
            Assert.True(map.Display.gameObject.activeSelf);
            // The first map image is 640 pixels wide.
            Assert.Equal(640, map.Display.texture.width);

            // The address carries a double space and must still be found.
            Shows(host, map, "type Address 1 Example  Road", "type PostCode EX1 1AA", "call MapManager.SearchAddress");
            Assert.Equal((51.5007f, -0.1246f), (map.lat, map.lon));
            host.Run("type Address 9 Unknown Street", "call MapManager.SearchAddress");
            Assert.Contains("Location not found. Please check the address and postal code.", host.Prompts(1500));
            // A failed search must leave the previous coordinates in place.
            Assert.Equal((51.5007f, -0.1246f), (map.lat, map.lon));

            Shows(host, map, "type Latitude 51.5", "type Longitude -0.12", "call MapManager.SetLatLong");
            // The map starts locked, so ToggleLock must come before ZoomIn for the zoom to change
            // from 19 to 20.
            Shows(host, map, "call MapManager.ToggleLock", "call MapManager.ZoomIn");
            Shows(host, map, "call MapManager.SetSatelite");
            var satellite = map.Display.texture;
            host.Run("call MapManager.SetRoadMap");
            // Switching back to road map yields a new texture object, yet the five-line check
            // below shows no sixth request was made for it.
            Assert.NotSame(satellite, map.Display.texture);
            // Each logged line starts with the 10 characters of "staticmap "; the Substring keeps
            // what lies between that prefix and the last space, e.g. "0,0 zoom 19 roadmap".
            Assert.Equal(new[] { "0,0 zoom 19 roadmap", "51.5007,-0.1246 zoom 19 roadmap", "51.5,-0.12 zoom 19 roadmap", "51.5,-0.12 zoom 20 roadmap", "51.5,-0.12 zoom 20 satellite" },
                service.Lines("staticmap ").Select(l => l.Substring(10, l.LastIndexOf(' ') - 10)));
            string cache = File.ReadAllText(Path.Combine(host.Data, "cachedMapData.json"));
            // The first Host is disposed before the second one starts, so only the copied cache
            // file links the two runs.
            host.Dispose();

            // The next run shows the cached image without a request.
            using var next = new Host(service.Url);
            // The cache is written before the Host runs, so the map reads it on its first toggle.
            File.WriteAllText(Path.Combine(next.Data, "cachedMapData.json"), cache);
            next.Run("frames 2", "call MapManager.ToggleMap", "frames 300");
            Assert.Equal(640, next.Find<GoogleMapsScript>().Display.texture.width);
            // Still five requests after 300 frames, so the 640-wide image came from the cache.
            Assert.Equal(5, service.Lines("staticmap ").Length);
        }

        [Fact]
        public void MapZoomsOnlyWhenUnlockedWithin18To20AndStepsByZoom()
        {
            using var host = new Host().Run("frames 2", "call MapManager.ToggleMap", "call MapManager.ZoomIn");
            var map = host.Find<GoogleMapsScript>();
            // With the map locked, ZoomIn leaves the zoom at 19.
            Assert.Equal((19, true), (map.zoom, map.isLocked));
            host.Run("call MapManager.ToggleLock", "call MapManager.MoveUp", "call MapManager.ZoomIn", "call MapManager.ZoomIn", "call MapManager.MoveRight");
            // MoveUp at zoom 19 moves the latitude by 0.00025 and MoveRight at zoom 20 moves the
            // longitude by 0.0001, so the step shrinks as zoom grows; the third ZoomIn stays
            // capped at 20.
            Assert.Equal((20, 0.00025f, 0.0001f), (map.zoom, map.lat, map.lon));
            host.Run("call MapManager.ZoomOut", "call MapManager.ZoomOut", "call MapManager.ZoomOut");
            // Three ZoomOuts from 20 stop at the lower bound of 18.
            Assert.Equal(18, map.zoom);
        }

        [Fact]
        public void AddressSearchAsksForMissingFieldsAndReportsNoConnection()
        {
            // Both fields are empty, so one search must raise both prompts.
            using var host = new Host().Run("frames 2", "call MapManager.ToggleMap", "call MapManager.SearchAddress");
            var prompts = host.Prompts(1500);
            Assert.Contains("You must enter a postal/Zip code.", prompts);
            Assert.Contains("You must enter an address.", prompts);
            host.Run("type Address 1 Example Road", "type PostCode EX1 1AA", "call MapManager.SearchAddress");
            // This Host has no service Url, so a complete address reports a failed connection and
            // leaves the coordinates at 0, 0.
            Assert.Contains("Address search failed! Please check your internet connection.", host.Prompts(600));
            Assert.Equal((0f, 0f), (host.Find<GoogleMapsScript>().lat, host.Find<GoogleMapsScript>().lon));
        }

        [Fact]
        public void MapTemplateTurnsTheMapOnAndAReferenceImageTurnsItOff()
        {
            using var host = new Host();
            string png = Path.Combine(host.Data, "site.png");
            File.WriteAllBytes(png, new Texture2D(8, 8).EncodeToPNG());
            // Creating a drawing from the map template must open it with the map shown and locked
            // and the pan zoom at 1000.
            host.Run("frames 2", "type MenuManager/Filename Site_M", "call MenuManager.MapDrawingSelect", "call MenuManager.CreateDrawing", "frames 2");
            var maps = host.Find<MapManager>();
            Assert.Contains("  Site_M (DrawingManager", host.Tree("Camera"));
            Assert.True(maps.IsMap && maps.MapLocked && host.Find<GoogleMapsScript>().Display.gameObject.activeSelf);
            Assert.Equal(1000, host.Find<PanScript>().CurrentZoom);

            host.Run("dialog " + png, "call Toolbar.AddReferenceImage");
            // Adding a reference image switches the map off and marks the drawing as a custom map.
            Assert.False(maps.IsMap || host.Find<GoogleMapsScript>().Display.gameObject.activeSelf);
            Assert.True(maps.isCutomMap && host.Find<DrawingManager>().overlayImage.gameObject.activeSelf);
        }

        [Fact]
        public void ReferenceImageIgnoresACancelledDialogAndRefusesAFileThatIsNoImage()
        {
            using var host = new Host();
            string text = Path.Combine(host.Data, "notes.png");
            // A text file given a .png name must be refused by the image loader.
            File.WriteAllText(text, "not an image");
            // The first AddReferenceImage gets a cancelled dialog and must change nothing; the
            // second gets the text file.
            host.Run("frames 2", "dialog", "call Toolbar.AddReferenceImage", "dialog " + text, "call Toolbar.AddReferenceImage");
            Assert.Contains("Error: Failed to load the image. Make sure the file format is supported.", host.Errors);
            Assert.False(host.Find<DrawingManager>().overlayImage.gameObject.activeSelf);
            Assert.False(host.Find<MapManager>().isCutomMap);
        }

        /// <summary>Runs the commands and then frames until the map shows another image (bounded).</summary>
        static void Shows(Host host, GoogleMapsScript map, params string[] commands)
        {
            var before = map.Display.texture;
            // `Until` stops as soon as the texture object changes; the assertion after it fails
            // the test if the wait ended without a new image.
            host.Run(commands).Until(() => map.Display.texture != before);
            Assert.NotSame(before, map.Display.texture);
        }

        [Fact]
        public void ReferenceImageZoomedOutAtItsCornerStaysWithinTheImageAndTheGridFollowsItsSlider()
        {
            using var host = new Host();
            string png = Path.Combine(host.Data, "site.png");
            File.WriteAllBytes(png, new Texture2D(64, 32).EncodeToPNG());
            // The drag to 1900, 1060 pushes the window toward a corner, and scroll -1 then zooms
            // out.
            host.Run("frames 2", "dialog " + png, "call Toolbar.AddReferenceImage", "call OverlaySettings.AdjustPosition", "slider ImageScaleSlider 3",
                "pointer OverlayImage PointerEnter", "mouse 900 500", "pointer OverlayImage BeginDrag", "mouse 1900 1060", "pointer OverlayImage EndDrag", "scroll -1");
            var uv = host.Find<DrawingManager>().overlayImage.uvRect;
            // The zoomed-out window is clamped so that its origin stays at 0, 0 inside the image.
            Assert.Equal((0f, 0f), (uv.x, uv.y));
            Assert.True(uv.width > 0.75f);

            host.Run("call OverlaySettings.Done", "slider GridSlider 0.3");
            // Here the GridManager's own renderer is read, and its alpha equals the slider value
            // 0.3.
            Assert.Equal(0.3f, host.Find<GridManager>().GetComponent<MeshRenderer>().material.color.a, 3);
        }

        [Fact]
        public void LatitudeAndLongitudeWithADecimalPointReadTheSameOnACommaLocale()
        {
            var culture = System.Globalization.CultureInfo.CurrentCulture;
            // de-DE writes decimals with a comma, so parsing "51.5" with the current culture would
            // read it differently.
            System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try
            {
                using var host = new Host().Run("frames 2", "call MapManager.ToggleMap", "type Latitude 51.5", "type Longitude -0.12", "call MapManager.SetLatLong");
                var map = host.Find<GoogleMapsScript>();
                Assert.Equal((51.5f, -0.12f), (map.lat, map.lon));
            }
            finally { System.Globalization.CultureInfo.CurrentCulture = culture; }
        }
    }
}

// The scene's part for the backgrounds (J21 reference image, J22 map): the overlay's edit input and sliders,
// the map display and the map panels that MapManager drives.
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace DrainPlan.Host
{
    public static partial class SceneBuilder
    {
        static partial void BuildBackgrounds()
        {
            BuildReferenceImage();
            BuildMap();
        }

        /// <summary>
        /// The drawing's OverlayImage fills the drawing and takes drag and hover while it is edited; OverlayManager's
        /// sliders call their handlers with themselves, as the Inspector wires them.
        /// </summary>
        static void BuildReferenceImage()
        {
            var drawing = ((GameObject)Field(typeof(MenuManager), "BlankDrawingPrefab").GetValue(singletons[typeof(MenuManager)])).transform;
            var overlayImage = (RectTransform)drawing.Find("OverlayImage");
            overlayImage.anchorMin = Vector2.zero;
            overlayImage.anchorMax = new Vector2(1, 1);
            overlayImage.offsetMin = Vector2.zero;
            overlayImage.offsetMax = Vector2.zero;
            var input = overlayImage.GetComponent<RawImageInput>();
            Trigger(overlayImage.gameObject, input, (EventTriggerType.BeginDrag, "OnBeginDrag"), (EventTriggerType.EndDrag, "OnEndDrag"),
                (EventTriggerType.PointerEnter, "OnHover"), (EventTriggerType.PointerExit, "OnHoverExit"));

            var overlay = singletons[typeof(OverlayManager)];
            var settings = singletons[typeof(OverlaySettings)];
            var grid = Ui("GridSlider", overlay.transform).AddComponent<Slider>();
            grid.onValueChanged.AddPersistentListener(overlay, "UpdateGridOpacity");
            Set<OverlayManager>("GridSlider", grid);
            foreach (var name in new[] { "ImageScaleSlider", "ImageScaleSlider2" })
            {
                var scale = OverlaySlider(name, overlay.transform, 0.1f, 5f);
                scale.onValueChanged.AddPersistentListener(settings, "SetScale", scale);
                Set<OverlayManager>(name, scale);
            }
            foreach (var name in new[] { "ImageOpacitySlider", "ImageOpacitySlider2" })
            {
                var opacity = OverlaySlider(name, overlay.transform, 0f, 1f);
                opacity.onValueChanged.AddPersistentListener(overlay, "UpdateImageOpacity", opacity);
                Set<OverlayManager>(name, opacity);
            }
        }

        /// <summary>A CustomSlider at 1 with the input field that shows its value.</summary>
        static CustomSlider OverlaySlider(string name, Transform parent, float min, float max)
        {
            var go = Ui(name, parent);
            Placeholder(typeof(TMP_InputField), "Value", go.transform);
            var slider = go.AddComponent<CustomSlider>();
            slider.minValue = min;
            slider.maxValue = max;
            slider.SetValueWithoutNotify(1f);
            return slider;
        }

        /// <summary>
        /// The map display sits behind the drawing under the camera (hidden until the map is turned on, a blank
        /// texture as missing art until the first image comes); MapManager's options panel holds the search,
        /// coordinate, type and opacity rows that SortTabs stacks, its controls the arrows, zoom and lock.
        /// </summary>
        static void BuildMap()
        {
            var camera = Object.FindFirstObjectByType<Camera>().transform;
            var display = Ui("MapDisplay", camera);
            display.transform.SetAsFirstSibling();
            ((RectTransform)display.transform).sizeDelta = new Vector2(1280, 1280);
            display.AddComponent<RawImage>().texture = new Texture2D(4, 4);
            display.SetActive(false);
            Set<GoogleMapsScript>("Display", display);

            var map = singletons[typeof(MapManager)];
            var options = Ui("MapOptions", map.transform);
            Set<MapManager>("MapOptions", options);
            var search = Row("Search", options.transform, 90);
            Set<MapManager>("Addressfield", Placeholder(typeof(TMP_InputField), "Address", search));
            Set<MapManager>("PostCodeField", Placeholder(typeof(TMP_InputField), "PostCode", search));
            Set<MapManager>("CountryField", Placeholder(typeof(TMP_InputField), "Country", search));
            var coordinates = Row("Coordinates", options.transform, 60);
            Set<MapManager>("LatitudeInput", Placeholder(typeof(TMP_InputField), "Latitude", coordinates));
            Set<MapManager>("LongitudeInput", Placeholder(typeof(TMP_InputField), "Longitude", coordinates));
            var types = Row("MapType", options.transform, 30);
            Set<MapManager>("SateliteButton", Placeholder(typeof(Button), "Satellite", types));
            Set<MapManager>("RoadMapButton", Placeholder(typeof(Button), "RoadMap", types));
            var opacity = Ui("MapOpacity", Row("Opacity", options.transform, 30)).AddComponent<Slider>();
            opacity.SetValueWithoutNotify(1f);
            opacity.onValueChanged.AddPersistentListener(map, "SetMapOpacity", opacity);
            Ui("Close.Button", options.transform).AddComponent<Button>();

            var controls = Ui("MapControls", map.transform);
            Set<MapManager>("MapControls", controls);
            foreach (var name in new[] { "UpNav", "RightNav", "DownNav", "LeftNav" })
            {
                var nav = Ui(name, controls.transform);
                Set<MapManager>(name, nav.AddComponent<Image>());
                nav.AddComponent<Button>();
            }
            Set<MapManager>("ZoomInBttn", Placeholder(typeof(Button), "ZoomIn", controls.transform));
            Set<MapManager>("ZoomOutBttn", Placeholder(typeof(Button), "ZoomOut", controls.transform));
            Set<MapManager>("LockImage", Ui("Lock", controls.transform).AddComponent<Image>());
        }

        static Transform Row(string name, Transform panel, float height)
        {
            var row = (RectTransform)Ui(name, panel).transform;
            row.sizeDelta = new Vector2(100, height);
            return row;
        }
    }
}

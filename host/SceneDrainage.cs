// The host's scene, drainage part (J3-J5): the chamber, line, overlay, pipe label, Aco and ghost
// prefabs with the children and components that the drainage scripts look up, the chamber style
// sprites named after the ChamberProperties methods that DrainageTool.SetStyle invokes by name, the
// style keys, and the line colours.
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace DrainPlan.Host
{
    public static partial class SceneBuilder
    {
        static partial void BuildDrainage()
        {
            var chamber = ChamberPrefab();
            Share<DrainageTool>("ChamberPrefab", "DotPrefab", chamber);
            var line = LinePrefab();
            Share<DrainageTool>("lineprefab", "LinePrefab", line);
            var aco = AcoPrefab();
            Share<DrainageFeature>("AcoPrefab", "AcoPrefab", aco);

            var ghost = Prefab("GhostMH_prefab");
            ghost.AddComponent<Image>().color = new Color(1, 1, 1, 0.5f);
            Set<GhostMH>("GhostMH_prefab", ghost);
            Set<GhostMH>("ArrowPrefab", ArrowPrefab("GhostArrow"));

            StyleSprites();

            // The Inspector's line colours; LineOptions.Start hands them to DrainageTool.
            Set<LineOptions>("DefaultFoul", new Color(0.8f, 0.1f, 0.1f, 1));
            Set<LineOptions>("DefaultStorm", new Color(0.1f, 0.3f, 0.9f, 1));
            Set<LineOptions>("DefaultCombined", new Color(0.5f, 0.2f, 0.6f, 1));
        }

        /// <summary>
        /// ChamberStyleManager's sprites, each named after the ChamberProperties style method it stands
        /// for (GhostMH sets CurrentStyle to the sprite's name), and the hot key legend M, I, G, R, S, O, H.
        /// </summary>
        static void StyleSprites()
        {
            var styles = singletons[typeof(ChamberStyleManager)];
            foreach (var name in new[] { "SMH_Square", "FMH_Square", "SMH_Circle", "FMH_Circle", "SMH_Triangle", "FMH_Triangle",
                "FIC_Square", "FIC_Circle", "FIC_Rect", "SIC_Square", "SIC_Circle", "SIC_Rect", "RectOpen", "Outfall", "RWP", "Node",
                "SVP", "Point", "SinkGully", "HydroBrake", "Interceptor", "SepticTank" })
            {
                SetField(styles, name, Sprite.Blank(name));
            }
            SetField(styles, "Gully", Sprite.Blank("gully"));
            SetField(styles, "Soakway", Sprite.Blank("Soakaway"));
            SetField(styles, "RE", Sprite.Blank("RoddingEye"));

            var keys = ((ChamberStyleManager)styles).Keys = new System.Collections.Generic.List<GameObject>();
            foreach (var name in new[] { "M", "I", "G", "R", "S", "O", "H" })
            {
                var frame = Ui("Key" + name, styles.transform);
                frame.AddComponent<Image>().enabled = false;
                var key = Ui(name, frame.transform);
                Ui("Text", key.transform).AddComponent<TextMeshProUGUI>().text = name;
                keys.Add(key);
            }
        }

        /// <summary>The chamber (DrainageTool.ChamberPrefab, SaveManager.DotPrefab).</summary>
        static GameObject ChamberPrefab()
        {
            var chamber = Prefab("Chamber");
            chamber.tag = "Chamber";
            ChamberBody(chamber, new Vector2(100, 100));
            return chamber;
        }

        /// <summary>
        /// A chamber's children and ChamberProperties: the button that is hovered and clicked, the style
        /// image, the label (PropertiesScript with the reference and IL fields), the rotate ring and the
        /// attach points of rectangular and special chambers.
        /// </summary>
        static ChamberProperties ChamberBody(GameObject root, Vector2 size)
        {
            ((RectTransform)root.transform).sizeDelta = size;
            var props = root.AddComponent<ChamberProperties>();
            var area = Ui("Area", root.transform);
            ((RectTransform)area.transform).sizeDelta = new Vector2(600, 600);

            var button = Ui("Chamber", root.transform);
            Stretch(button);
            button.AddComponent<Image>();
            var colours = button.AddComponent<Button>().colors;
            colours.normalColor = Color.black;
            button.GetComponent<Button>().colors = colours;
            Trigger(button, props, (EventTriggerType.PointerEnter, "ChamberHover"), (EventTriggerType.PointerExit, "ChamberHoverExit"));
            var style = Ui("ChamberStyle", button.transform);
            Stretch(style);

            var label = Ui("ReferenceText", root.transform);
            label.transform.localPosition = new Vector3(0, 150, 0);
            var selected = Ui("TextSelected", label.transform);
            Stretch(selected);
            selected.AddComponent<Image>();
            var borders = Ui("Borders", label.transform);
            Stretch(borders);
            borders.SetActive(false);
            var reference = (TMP_InputField)Placeholder(typeof(TMP_InputField), "ReferenceInputField", label.transform);
            var il = (TMP_InputField)Placeholder(typeof(TMP_InputField), "ILInputField", label.transform);
            var labelScript = label.AddComponent<PropertiesScript>();
            labelScript.RefInputField = reference;
            labelScript.ILInputField = il;
            labelScript.cmproperties = props;
            labelScript.Area = area;
            labelScript.Selected = selected;

            var ring = Ui("RotatePrompt", root.transform);
            ring.AddComponent<Image>().enabled = false;
            ring.SetActive(false);
            var rotateArea = Ui("rotateArea", ring.transform);
            var rotateButton = Ui("rotateButton", rotateArea.transform);
            rotateButton.transform.localPosition = new Vector3(0, 400, 0);

            props.Chamber = button;
            props.ChamberStyle = style.AddComponent<Image>();
            props.Area = area;
            props.TextSelected = selected;
            props.ReferenceText = label;
            props.Borders = borders;
            props.ReferenceInputField = reference;
            props.ILInputField = il;
            props.RotatePrompt = ring;
            props.rotateArea = rotateArea;
            props.rotateButton = rotateButton.AddComponent<Image>();
            props.PivotPoint = Ui("PivotPoint", root.transform).transform;
            props.AttachPointA = AttachPoint("AttachPointA", root.transform);
            props.AttachPointB = AttachPoint("AttachPointB", root.transform);
            props.ChamberSelectedColor = new Color(0.2f, 0.6f, 1, 1);
            props.ChamberColor = Color.black;
            props.ButtonColors = ColorBlock.defaultColorBlock;
            return props;
        }

        static GameObject AttachPoint(string name, Transform parent)
        {
            var point = Ui(name, parent);
            ((RectTransform)point.transform).sizeDelta = new Vector2(20, 20);
            point.AddComponent<Image>().enabled = false;
            point.SetActive(false);
            return point;
        }

        /// <summary>
        /// The pipe run (DrainageTool.lineprefab, SaveManager.LinePrefab): lineController and its
        /// LineRenderer on the root, the arrows, the segment overlays and the pipe labels in children.
        /// </summary>
        static GameObject LinePrefab()
        {
            var line = Prefab("Line");
            var renderer = line.AddComponent<LineRenderer>();
            renderer.startWidth = renderer.endWidth = 3;
            var controller = line.AddComponent<lineController>();
            controller.ThisLineRenderer = renderer;

            var arrows = Ui("Arrows", line.transform).AddComponent<ArrowLineRenderer>();
            arrows.lineRenderer = renderer;
            arrows.arrowPrefab = ArrowPrefab("ArrowPrefab");
            arrows.arrowSpacing = 100;
            controller.arrowlinerenderer = arrows;

            var references = Ui("References", line.transform).transform;
            controller.ReferenceParent = references;
            var overlays = Ui("Overlays", line.transform).AddComponent<AddOverlayToLineRenderer>();
            overlays.lineRenderer = renderer;
            overlays.overlayPrefab = OverlayPrefab();
            overlays.ReferencePrefab = ReferencePrefab();
            overlays.ReferenceParent = references;
            controller.AddOverlaysScript = overlays;
            return line;
        }

        /// <summary>An arrow image that points along +X.</summary>
        static GameObject ArrowPrefab(string name)
        {
            var arrow = Prefab(name);
            ((RectTransform)arrow.transform).sizeDelta = new Vector2(20, 10);
            arrow.AddComponent<Image>();
            return arrow;
        }

        /// <summary>The clickable overlay on one pipe segment: hover, select and blind connections.</summary>
        static GameObject OverlayPrefab()
        {
            var overlay = Prefab("OverlayPrefab");
            var script = overlay.AddComponent<OverlayLine>();
            var glow = Ui("OverlayGlow", overlay.transform);
            Stretch(glow);
            glow.AddComponent<Image>();
            var colours = glow.AddComponent<Button>().colors;
            colours.normalColor = colours.disabledColor = new Color(0, 0, 0, 0);
            colours.highlightedColor = new Color(1, 0.8f, 0, 0.5f);
            glow.GetComponent<Button>().colors = colours;
            script.OverlayGlow = glow;
            script.OverlayBttn = glow.GetComponent<Button>();
            script.lineobj = overlay;
            script.SelectedColor = new Color(1, 0.8f, 0, 0.5f);
            script.DisabledColor = new Color(0, 0, 0, 0);
            var marker = Prefab("BlindPoint");
            ((RectTransform)marker.transform).sizeDelta = new Vector2(20, 20);
            marker.AddComponent<Image>();
            script.BlindPoint_Prefab = marker;
            Trigger(overlay, script, (EventTriggerType.PointerEnter, "PipeHover"), (EventTriggerType.PointerExit, "ExitPipeHover"),
                (EventTriggerType.PointerDown, "Click"));
            return overlay;
        }

        /// <summary>The pipe label on a segment (size, material, length), draggable within its Area.</summary>
        static GameObject ReferencePrefab()
        {
            var label = Prefab("ReferencePrefab");
            var script = label.AddComponent<ReferenceScript>();
            var area = Ui("Area", label.transform);
            var box = Ui("Reference", label.transform);
            box.AddComponent<Image>();
            var drag = box.AddComponent<DragScriptWorld>();
            drag.Area = area;
            script.PipeReference = (TMP_InputField)Placeholder(typeof(TMP_InputField), "PipeReference", box.transform);
            var border = Ui("Border", box.transform);
            Stretch(border);
            border.SetActive(false);
            script.Reference = box.transform;
            script.Area = area;
            script.Border = border;
            script.dragscript = drag;
            return label;
        }

        /// <summary>The Aco channel (DrainageFeature.AcoPrefab, SaveManager.AcoPrefab) with its connection point.</summary>
        static GameObject AcoPrefab()
        {
            var aco = Prefab("Aco");
            aco.tag = "Aco";
            ((RectTransform)aco.transform).sizeDelta = new Vector2(300, 30);
            aco.AddComponent<Image>();
            aco.AddComponent<Button>();
            var script = aco.AddComponent<DrainScript>();
            script.moveobj = aco.AddComponent<MoveObject>();

            var point = Ui("Point", aco.transform);
            point.tag = "Aco";
            point.transform.localPosition = new Vector3(130, 0, 0);
            script.Dot = ChamberBody(point, new Vector2(35, 35));
            script.Dot.ChamberStyle.sprite = script.Dot.DrainSprite = Sprite.Blank("DrainSprite");
            point.SetActive(false);
            script.Point = point;

            var scalePoints = Ui("ScalePoints", aco.transform);
            Stretch(scalePoints);
            script.ScalePoints = scalePoints;
            var corners = new (string name, Vector2 anchor)[]
            {
                ("TopLeft", new Vector2(0, 1)), ("Top", new Vector2(0.5f, 1)), ("TopRight", new Vector2(1, 1)), ("Right", new Vector2(1, 0.5f)),
                ("BottomRight", new Vector2(1, 0)), ("Bottom", new Vector2(0.5f, 0)), ("BottomLeft", new Vector2(0, 0)), ("Left", new Vector2(0, 0.5f)),
            };
            foreach (var (name, anchor) in corners)
            {
                var handle = Ui(name, scalePoints.transform);
                var rect = (RectTransform)handle.transform;
                rect.anchorMin = rect.anchorMax = anchor;
                handle.AddComponent<Image>();
                SetField(script, name, rect);
            }
            return aco;
        }

        /// <summary>Anchors a UI child to its parent's edges, so it takes the parent's size.</summary>
        static void Stretch(GameObject go)
        {
            var rect = (RectTransform)go.transform;
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = new Vector2(1, 1);
            rect.sizeDelta = Vector2.zero;
        }
    }
}

// The host's scene, part 5: the other drawing objects (shapes, line shapes, text boxes, plots,
// dimensions, bushes and roads), their prefabs and the editor panel they share (shared/scene.md).
// Each prefab carries what ShapeTool, PlotTool, DimensionTool, AssetTool, RoadTool, SaveManager and
// ActionManager look up on it; its EventTrigger entries call the handlers that Unity's scene wired.
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace DrainPlan.Host
{
    public static partial class SceneBuilder
    {
        /// <summary>
        /// Builds the drawing-object prefabs and hands each to the tool that spawns it. EditorPanel
        /// runs first because the line shapes and plots below are outlined with its default
        /// material, lineMaterials[0], so a new line shape or plot starts in the same material the
        /// shape editor treats as the default style.
        /// </summary>
        static partial void BuildObjects()
        {
            // SaveManager holds the parents (PlotParent, SquareParent, LineShapeParent) that the
            // plot manager and DimensionTool are attached to below.
            var save = (SaveManager)singletons[typeof(SaveManager)];
            var lineMaterials = EditorPanel();
            // The drawing canvas spans the screen: a dimension label may be dragged anywhere on it (DragScriptWorld).
            ((RectTransform)singletons[typeof(DrainageTool)].transform).sizeDelta = ((RectTransform)canvas).sizeDelta;

            // The second argument is the number of outline images: 4 gives the square one strip
            // per side, while 1 gives the circle a single Ring image over the whole rect (see
            // ShapePrefab's loop).
            var square = ShapePrefab("Square", 4);
            var circle = ShapePrefab("Circle", 1);
            // Share takes two field names and one object; here both names match, while the line
            // point's two names below differ.
            Share<ShapeTool>("SquarePrefab", "SquarePrefab", square);
            Share<ShapeTool>("CirclePrefab", "CirclePrefab", circle);

            // Line shapes and plots both take the editor's first material, the default line, so
            // their outline starts undashed.
            var (lineBase, linePoint) = LineShapePrefabs(lineMaterials[0]);
            Share<ShapeTool>("LineBasePrefab", "LineBasePrefab", lineBase);
            Share<ShapeTool>("PointPrefab", "LinePointPrefab", linePoint);

            Share<ShapeTool>("TextBoxPrefab", "TextBoxPrefab", TextBoxPrefab());

            // The plot base and its point come back as one tuple, since both are built together
            // and go to PlotTool side by side.
            var (plot, plotPoint) = PlotPrefabs(lineMaterials[0]);
            Share<PlotTool>("plotBasePrefab", "PlotBasePrefab", plot);
            Share<PlotTool>("pointPrefab", "PointPrefab", plotPoint);
            // PlotManager goes on the same PlotParent object that DimensionTool is given as
            // Plotparent below.
            save.PlotParent.gameObject.AddComponent<PlotManager>();
            LockPlotOption();

            // The bracket is DimensionTool's BracketPrefab and the text label its TextInputPrefab;
            // the label's drag area is left as itself until a dimension is made.
            var (bracket, dimensionText) = DimensionPrefabs();
            Share<DimensionTool>("BracketPrefab", "BracketPrefab", bracket);
            Share<DimensionTool>("TextInputPrefab", "TextPrefab_Dim", dimensionText);
            Set<DimensionTool>("Plotparent", save.PlotParent);
            Set<DimensionTool>("SquareParent", save.SquareParent);
            Set<DimensionTool>("LineParent", save.LineShapeParent);

            // The bush is a circle-shaped ShapePrefab (one ring outline); its own Image sprite is
            // cleared and the blank "Bush" sprite is handed to AssetTool separately.
            var bushSprite = Sprite.Blank("Bush");
            var bush = ShapePrefab("AssetPrefab", 1);
            // Overrides the "Shape" tag that ShapePrefab set, so the bush carries the Asset tag
            // instead.
            bush.tag = "Asset";
            bush.GetComponent<Image>().sprite = null;
            Share<AssetTool>("AssetPrefab", "AssetPrefab", bush);
            Share<AssetTool>("Bush", "BushSprite", bushSprite);

            // Each tuple is the prefab name, the two field names it is shared under, and its snap
            // offsets. Every end sits 40 from the centre, half of the 80×80 road, so on an edge;
            // the 45° bend's second end (28.28, 28.28) is also 40 away, along the diagonal, since
            // 40/√2 ≈ 28.28.
            foreach (var (name, toolField, saveField, snaps) in new[]
            {
                ("Road_Straight", "Straight_Road", "Road_Straight", new[] { new Vector2(0, 40), new Vector2(0, -40) }),
                ("Road_T_Junction", "T_Junction_Road", "Road_T_Junction", new[] { new Vector2(0, 40), new Vector2(0, -40), new Vector2(40, 0) }),
                ("Road_bend_90", "Bend_90_Road", "Road_Bend_90", new[] { new Vector2(0, -40), new Vector2(40, 0) }),
                ("Road_bend_45", "Bend_45_Road", "Road_Bend_45", new[] { new Vector2(0, -40), new Vector2(28.28f, 28.28f) }),
                ("Cross_Intersection_Road", "Cross_Intersection_Road", "Road_CrossRoad",
                    new[] { new Vector2(0, 40), new Vector2(0, -40), new Vector2(40, 0), new Vector2(-40, 0) }),
            })
                Share<RoadTool>(toolField, saveField, RoadPrefab(name, snaps));
        }

        /// <summary>
        /// ShapeEditorScript's panel: each line style image sits in a button of its own (the dashed
        /// and dotted buttons are hidden for squares and circles), and the three line materials are
        /// named as the style check reads them. Returns the default, dashed and dotted materials.
        /// </summary>
        static Material[] EditorPanel()
        {
            // The panel is built under the editor's own object and stored as ShapeEditor_;
            // everything below hangs off it.
            var editor = (ShapeEditorScript)singletons[typeof(ShapeEditorScript)];
            var panel = Ui("ShapeEditorPanel", editor.transform);
            editor.ShapeEditor_ = panel;
            // Returns the inner Image, not the button, so the editor's line image fields hold the
            // picture inside each button while the outer Image serves as the button's background
            // and hit area.
            Image StyleButton(string name)
            {
                var button = Ui(name, panel.transform);
                button.AddComponent<Image>();
                button.AddComponent<Button>();
                return Ui("Image", button.transform).AddComponent<Image>();
            }
            // The None option shows text rather than a line picture, so it is built apart from
            // StyleButton and the editor keeps its text component.
            var noLine = Ui("NoLine", panel.transform);
            noLine.AddComponent<Image>();
            noLine.AddComponent<Button>();
            editor.NoLineText = Ui("Text", noLine.transform).AddComponent<TextMeshProUGUI>();
            editor.NoLineText.text = "None";
            editor.DefaultLineImage = StyleButton("DefaultLine");
            editor.DashedImage = StyleButton("DashedLine");
            editor.DottedImage = StyleButton("DottedLine");
            var outline = Ui("OutLineColour", panel.transform);
            outline.AddComponent<Image>();
            editor.OutLineColour = outline.AddComponent<Button>();
            editor.InfilColour = Ui("InfilColour", panel.transform).AddComponent<Image>();
            editor.outlineOptions = Ui("outlineOptions", panel.transform);
            editor.LineTypeDrop = Ui("LineTypeDrop", panel.transform);
            // Two tints for the options: opaque white, and white at 0.3 alpha.
            editor.SelectedColour = Color.white;
            editor.Deselected = new Color(1, 1, 1, 0.3f);

            // Dashed and dotted line shapes keep their colour in the emission colour.
            var materials = new[] { new Material("DeafultLine"), new Material("DashedLine"), new Material("DottedLine") };
            // All three materials, the default one included, start with a black emission colour,
            // matching the black start and end colours BlackLine gives new lines.
            foreach (var material in materials) material.SetColor("_EmissionColor", Color.black);
            editor.DefaultLine = materials[0];
            editor.DashedLine = materials[1];
            editor.DottedLine = materials[2];
            // Callers rely on this order: index 0 is passed on as the default line material.
            return materials;
        }

        /// <summary>
        /// A square, circle or bush: RectTransform, outline Image, ShapeScript with its infill, eight
        /// scale points and an outline of `lines` images, RotationScript with its ring and handle,
        /// ScalePointScaler, and ObjEditScript, whose ScaleDrag/ScaleDrop the scale points call.
        /// </summary>
        static GameObject ShapePrefab(string name, int lines)
        {
            // Shared by squares, circles and bushes; the tag set here is changed afterwards for
            // the bush.
            var shape = Prefab(name);
            shape.tag = "Shape";
            ((RectTransform)shape.transform).sizeDelta = new Vector2(50, 50);
            // The root carries a black Image; Infil and Outline below are stretched over the same
            // 50×50 rect, so they resize with the shape.
            shape.AddComponent<Image>().color = Color.black;
            var script = shape.AddComponent<ShapeScript>();
            var rotation = shape.AddComponent<RotationScript>();
            shape.AddComponent<ScalePointScaler>();
            var edit = shape.AddComponent<ObjEditScript>();

            script.Infil = Stretched("Infil", shape.transform).AddComponent<Image>();
            script.Outline = Stretched("Outline", shape.transform).transform;
            // Each side is a name, anchorMin, anchorMax and sizeDelta; the anchors pin a strip
            // along one edge and the size delta makes it 1 unit thick. For example Top spans
            // anchors (0,1) to (1,1), full width, with size (0,1), one unit high.
            var sides = new[] { ("Top", new Vector2(0, 1), new Vector2(1, 1), new Vector2(0, 1)), ("Right", new Vector2(1, 0), new Vector2(1, 1), new Vector2(1, 0)),
                ("Bottom", new Vector2(0, 0), new Vector2(1, 0), new Vector2(0, 1)), ("Left", new Vector2(0, 0), new Vector2(0, 1), new Vector2(1, 0)) };
            // The shown calls pass 4 or 1; with 1 the side table is ignored and one Ring fills the
            // Outline with zero size delta, giving a circle a single outline image.
            for (int i = 0; i < lines; i++)
            {
                var (side, min, max, size) = lines == 1 ? ("Ring", Vector2.zero, new Vector2(1, 1), Vector2.zero) : sides[i];
                var line = Ui(side, script.Outline);
                var rect = (RectTransform)line.transform;
                rect.anchorMin = min;
                rect.anchorMax = max;
                rect.sizeDelta = size;
                line.AddComponent<Image>().color = Color.black;
            }

            // The same ScalePoints object goes to ShapeScript and ObjEditScript, so both work on
            // one set of handles.
            var points = Stretched("ScalePoints", shape.transform);
            script.ScalePoints = points;
            edit.ScalePoints = points;
            // Each handle is a 7.5 square anchored at a fraction of the shape's rect; a click
            // passes the handle itself to SelectPoint, while its drag goes to ObjEditScript.
            RectTransform Point(string point, float x, float y)
            {
                var go = Ui(point, points.transform);
                var rect = (RectTransform)go.transform;
                rect.anchorMin = rect.anchorMax = new Vector2(x, y);
                rect.sizeDelta = new Vector2(7.5f, 7.5f);
                go.AddComponent<Image>();
                go.AddComponent<Button>().onClick.AddPersistentListener(script, nameof(ShapeScript.SelectPoint), go);
                Trigger(go, edit, (EventTriggerType.BeginDrag, "ScaleDrag"), (EventTriggerType.EndDrag, "ScaleDrop"));
                return rect;
            }
            // Eight handles clockwise from the top-left: corners use 0 and 1, edge midpoints 0.5,
            // so Right at (1, 0.5) sits halfway up the right edge.
            script.TopLeft = Point("TopLeft", 0, 1);
            script.Top = Point("Top", 0.5f, 1);
            script.TopRight = Point("TopRight", 1, 1);
            script.Right = Point("Right", 1, 0.5f);
            script.BottomRight = Point("BottomRight", 1, 0);
            script.Bottom = Point("Bottom", 0.5f, 0);
            script.BottomLeft = Point("BottomLeft", 0, 0);
            script.Left = Point("Left", 0, 0.5f);

            RotationHandle(shape, rotation);
            // The body's own events go to ShapeScript; EndDrag calls NoDrag, not Drop.
            Trigger(shape, script, (EventTriggerType.PointerDown, "Select"), (EventTriggerType.BeginDrag, "Drag"), (EventTriggerType.EndDrag, "NoDrag"),
                (EventTriggerType.PointerEnter, "Hover"), (EventTriggerType.PointerExit, "HoverExit"));
            // PointerDown gets a second listener, so one press both selects the shape and runs
            // EnableRotate, which shows the rotate ring.
            On(shape, EventTriggerType.PointerDown, rotation, nameof(RotationScript.EnableRotate));
            return shape;
        }

        /// <summary>RotationScript's ring (RotatePrompt, hidden until EnableRotate), the area that turns with the object, and its drag handle.</summary>
        static void RotationHandle(GameObject owner, RotationScript rotation)
        {
            // With the prompt inactive, the rotate area and handle beneath it are hidden too,
            // since they are its descendants.
            var prompt = Ui("RotatePrompt", owner.transform);
            prompt.AddComponent<Image>();
            prompt.SetActive(false);
            var area = Ui("rotateArea", prompt.transform);
            var handle = Ui("RotateButton", area.transform);
            ((RectTransform)handle.transform).anchoredPosition = new Vector2(0, 40);
            handle.AddComponent<Image>();
            rotation.RotatePrompt = prompt;
            rotation.rotateArea = area;
            rotation.Button = handle;
            Trigger(handle, rotation, (EventTriggerType.BeginDrag, "RotateDrag"), (EventTriggerType.EndDrag, "RotateDrop"),
                (EventTriggerType.PointerEnter, "RotateHover"), (EventTriggerType.PointerExit, "RotateHoverExit"));
        }

        /// <summary>
        /// ShapeTool.LineBasePrefab (tag LineShape, as ShapeEditorScript reads the line through it) with
        /// its LineRenderer, the segment buttons' parent and the segment prefab two levels below, and the
        /// line point prefab.
        /// </summary>
        static (GameObject, GameObject) LineShapePrefabs(Material defaultLine)
        {
            // Both the line base and the line point are tagged LineShape.
            var line = Prefab("LineShape");
            line.tag = "LineShape";
            // BlackLine sets only the material and colours; no positions are added here.
            var renderer = BlackLine(line, defaultLine);
            var controller = line.AddComponent<LineDrawController>();
            controller.lr = renderer;
            // The controller starts with an empty point list and marked as default.
            controller.Points = new System.Collections.Generic.List<GameObject>();
            controller.isDefault = true;
            controller.linebttnParent = Ui("LineButtons", line.transform).transform;

            // The segment is a prefab of its own, not a child of the line; the controller keeps it
            // as lineSegmentPrefab, while buttons go under linebttnParent.
            var segment = Prefab("LineSegment");
            var segmentScript = segment.AddComponent<LineSegmentScript>();
            segmentScript.Image = segment.AddComponent<Image>();
            segment.AddComponent<Button>();
            // The hover highlight is the same blue as a selected line point but at half opacity.
            segmentScript.highlightCol = new Color(0, 0.6f, 1, 0.5f);
            // Segments select on PointerClick, where the line points and shapes use PointerDown.
            Trigger(segment, segmentScript, (EventTriggerType.PointerClick, "SelectLine"), (EventTriggerType.Deselect, "DeselectLine"),
                (EventTriggerType.PointerEnter, "Hover"), (EventTriggerType.PointerExit, "HoverExit"));
            controller.lineSegmentPrefab = segment;

            var point = Prefab("LinePoint");
            point.tag = "LineShape";
            point.AddComponent<Image>();
            point.AddComponent<Button>();
            var pointScript = point.AddComponent<LinePointScript>();
            pointScript.selected = new Color(0, 0.6f, 1, 1);
            Trigger(point, pointScript, (EventTriggerType.PointerDown, "Select"), (EventTriggerType.BeginDrag, "Drag"), (EventTriggerType.EndDrag, "Drop"),
                (EventTriggerType.PointerEnter, "Hover"), (EventTriggerType.PointerExit, "Exit"));
            return (line, point);
        }

        /// <summary>A black LineRenderer in the default line material, with no points yet.</summary>
        static LineRenderer BlackLine(GameObject go, Material material)
        {
            // Only the material and the start and end colours are set; the renderer's point count
            // is left untouched.
            var renderer = go.AddComponent<LineRenderer>();
            renderer.material = material;
            renderer.startColor = renderer.endColor = Color.black;
            return renderer;
        }

        /// <summary>
        /// The text box: a clear Button whose click selects it, the input field over the whole box
        /// (its Image is the highlight, clear until set), the border and the scale points.
        /// </summary>
        static GameObject TextBoxPrefab()
        {
            var box = Prefab("TextBoxPrefab");
            box.tag = "TextBox";
            // A clear Image still takes raycasts, so the invisible box can receive the button's
            // clicks.
            box.AddComponent<Image>().color = Color.clear;
            var button = box.AddComponent<Button>();
            var script = box.AddComponent<TextBoxScript>();
            button.onClick.AddPersistentListener(script, nameof(TextBoxScript.TextBoxClick));

            // The input field fills the box; its clear Image is the highlight that stays invisible
            // until a colour is set.
            var field = Stretched("InputField", box.transform);
            field.AddComponent<Image>().color = Color.clear;
            var input = field.AddComponent<TMP_InputField>();
            input.textComponent = Stretched("Text", field.transform).AddComponent<TextMeshProUGUI>();
            input.textComponent.color = Color.black;
            var placeholder = Stretched("Placeholder", field.transform).AddComponent<TextMeshProUGUI>();
            placeholder.text = "Enter text...";
            input.placeholder = placeholder;
            // The field's own rect serves as the text viewport, so text is bounded by the box.
            input.textViewport = (RectTransform)field.transform;

            // The border and scale points both start inactive.
            var border = Stretched("Border", box.transform);
            border.AddComponent<Image>();
            border.SetActive(false);
            var points = Stretched("ScalePoints", box.transform);
            // Text boxes get only four corner handles, and unlike the shapes' no listeners are
            // attached to them here.
            foreach (var (name, x, y) in new[] { ("TopLeft", 0f, 1f), ("TopRight", 1f, 1f), ("BottomRight", 1f, 0f), ("BottomLeft", 0f, 0f) })
            {
                var rect = (RectTransform)Ui(name, points.transform).transform;
                rect.anchorMin = rect.anchorMax = new Vector2(x, y);
                rect.sizeDelta = new Vector2(7.5f, 7.5f);
                rect.gameObject.AddComponent<Image>();
            }
            points.SetActive(false);
            // These three references are set by name through SetField rather than by direct
            // assignment.
            SetField(script, "TextBoxField", input);
            SetField(script, "ScalePoints", points);
            SetField(script, "border", border);
            return box;
        }

        /// <summary>
        /// SaveManager.PlotBasePrefab (tag Plot): LineGenerator with its outline (no positions yet),
        /// the fill's MeshRenderer in a child, the rotation handle and orbit, and MeshClickHandler;
        /// and the plot point: RectTransform, Image, Button, MoveWithGridScript.
        /// </summary>
        static (GameObject, GameObject) PlotPrefabs(Material defaultLine)
        {
            var plot = Prefab("PlotBase");
            plot.tag = "Plot";
            // The plot outline is a black LineRenderer in the default material, with no positions
            // yet.
            var renderer = BlackLine(plot, defaultLine);
            var generator = plot.AddComponent<LineGenerator>();
            var handler = plot.AddComponent<MeshClickHandler>();
            handler.lineGenerator = generator;
            // The fill is a MeshRenderer on a child, in a green material at half opacity, so the
            // outline drawn by the parent's LineRenderer stays separate from it.
            var fill = Ui("Fill", plot.transform).AddComponent<MeshRenderer>();
            fill.material = new Material("PlotFill") { color = new Color(0.5f, 0.8f, 0.5f, 0.5f) };
            // The 10×10 rotation button starts hidden; its drags go to LineGenerator, not
            // RotationScript.
            var button = Ui("RotationButton", plot.transform);
            ((RectTransform)button.transform).sizeDelta = new Vector2(10, 10);
            button.AddComponent<Image>();
            button.SetActive(false);
            Trigger(button, generator, (EventTriggerType.BeginDrag, "RotateDrag"), (EventTriggerType.EndDrag, "RotateDrop"));
            // The orbit also starts hidden; the generator gets the renderer, button and orbit by
            // reference.
            var orbit = Ui("RotationOrbit", plot.transform);
            orbit.AddComponent<Image>();
            orbit.SetActive(false);
            generator.LR = renderer;
            generator.RotationButton = button;
            generator.RotationOrbit = orbit;

            var point = Prefab("PlotPoint");
            ((RectTransform)point.transform).sizeDelta = new Vector2(10, 10);
            point.AddComponent<Image>();
            point.AddComponent<Button>();
            var move = point.AddComponent<MoveWithGridScript>();
            // Selected plot points use the same opaque blue as selected line points.
            move.selected = new Color(0, 0.6f, 1, 1);
            // A press calls Selected, not Select as on the other objects.
            Trigger(point, move, (EventTriggerType.PointerDown, "Selected"), (EventTriggerType.Deselect, "Deselect"), (EventTriggerType.BeginDrag, "Drag"),
                (EventTriggerType.EndDrag, "Drop"), (EventTriggerType.PointerEnter, "Hover"), (EventTriggerType.PointerExit, "HoverExit"));
            return (plot, point);
        }

        /// <summary>Toolbar.LockPlotOption: the lock switch is a Button whose Image shows the lock state.</summary>
        static void LockPlotOption()
        {
            var toolbar = (Toolbar)singletons[typeof(Toolbar)];
            var option = Ui("LockPlotOption", toolbar.transform);
            option.AddComponent<Image>();
            // The lock switch is a plain Button whose click calls Toolbar.LockPlot.
            option.AddComponent<Button>().onClick.AddPersistentListener(toolbar, nameof(Toolbar.LockPlot));
            toolbar.LockPlotOption = option;
            // The lock text is a child of the switch, so it shows and hides with it.
            toolbar.lockprompt = Ui("lockprompt", option.transform).AddComponent<TextMeshProUGUI>();
        }

        /// <summary>
        /// The dimension bracket (also stretched into the line and used as the label's area):
        /// RectTransform, Image and DimensionHandler; and the label (tag Dimension): TextInputScript
        /// with its input field and border, and MoveObject.
        /// </summary>
        static (GameObject, GameObject) DimensionPrefabs()
        {
            var bracket = Prefab("Bracket");
            ((RectTransform)bracket.transform).sizeDelta = new Vector2(1, 10);
            bracket.AddComponent<Image>().color = Color.black;
            bracket.AddComponent<Button>();
            var handler = bracket.AddComponent<DimensionHandler>();
            // The bracket's Button lets it be selected; its events go to DimensionHandler.
            Trigger(bracket, handler, (EventTriggerType.PointerDown, "Select"), (EventTriggerType.Deselect, "Deselect"), (EventTriggerType.PointerEnter, "Hover"),
                (EventTriggerType.PointerExit, "HoverExit"));

            var label = Prefab("DimensionText");
            label.tag = "Dimension";
            ((RectTransform)label.transform).sizeDelta = new Vector2(40, 12);
            label.AddComponent<Image>().color = Color.clear;
            var input = label.AddComponent<TMP_InputField>();
            input.textComponent = Stretched("Text", label.transform).AddComponent<TextMeshProUGUI>();
            input.textComponent.fontSize = 8;
            input.textComponent.color = Color.black;
            var placeholder = Stretched("Placeholder", label.transform).AddComponent<TextMeshProUGUI>();
            placeholder.text = "Text";
            input.placeholder = placeholder;
            input.textViewport = (RectTransform)label.transform;
            // TextInputScript keeps references to the input field, the mover and the border.
            var script = label.AddComponent<TextInputScript>();
            var move = label.AddComponent<MoveObject>();
            script.inputField = input;
            script.moveobj = move;
            script.border = Stretched("Border", label.transform);
            script.border.AddComponent<Image>();
            // DimensionTool and SaveManager give the label its area; until then it is bounded by itself.
            move.Area = label;
            Trigger(label, script, (EventTriggerType.PointerDown, "Select"), (EventTriggerType.Deselect, "Deselect"));
            // BeginDrag passes true to MoveObject.Drag, while EndDrag calls Drop with no argument;
            // selection stays with TextInputScript.
            On(label, EventTriggerType.BeginDrag, move, nameof(MoveObject.Drag), true);
            On(label, EventTriggerType.EndDrag, move, nameof(MoveObject.Drop));
            return (bracket, label);
        }

        /// <summary>
        /// A road piece named as RoadTool and SaveManager match it: RoadScript with its graphic, outline,
        /// move prompt and two scale points, RotationScript, and one direct child per end with
        /// SnapPointScript and a box collider tagged SnapPoint.
        /// </summary>
        static GameObject RoadPrefab(string name, Vector2[] snaps)
        {
            var road = Prefab(name);
            road.tag = "Road";
            ((RectTransform)road.transform).sizeDelta = new Vector2(80, 80);
            road.AddComponent<Button>();
            var script = road.AddComponent<RoadScript>();
            var rotation = road.AddComponent<RotationScript>();
            script.code = "";
            var graphic = Stretched("Graphic", road.transform);
            graphic.AddComponent<Image>().color = new Color(0.5f, 0.5f, 0.5f, 1);
            // Each piece has a single grey graphic filling its rect.
            script.RoadGraphics = new System.Collections.Generic.List<GameObject> { graphic };
            script.Outline = Stretched("Outline", road.transform);
            script.Outline.AddComponent<Image>();
            // The outline starts hidden; the move prompt is left active.
            script.Outline.SetActive(false);
            script.MovePrompt = Ui("MovePrompt", road.transform);
            script.MovePrompt.AddComponent<Image>();
            script.ScalePoints = Stretched("ScalePoints", road.transform);
            // Roads have only two scale handles, Right and Left, both under ScalePoints.
            script.Right = (RectTransform)Ui("Right", script.ScalePoints.transform).transform;
            script.Left = (RectTransform)Ui("Left", script.ScalePoints.transform).transform;
            script.SnapPoints = new System.Collections.Generic.List<SnapPointScript>();
            // Ends are named from SnapPoint1. For the T junction this gives SnapPoint1 at (0,40),
            // SnapPoint2 at (0,-40) and SnapPoint3 at (40,0), and SnapPoint holds SnapPoint1.
            for (int i = 0; i < snaps.Length; i++)
            {
                var snap = Ui("SnapPoint" + (i + 1), road.transform);
                snap.tag = "SnapPoint";
                snap.transform.localPosition = snaps[i];
                ((RectTransform)snap.transform).sizeDelta = new Vector2(10, 10);
                // The collider matches the 10×10 rect, so the hit area equals the visible marker.
                snap.AddComponent<BoxCollider2D>().size = new Vector2(10, 10);
                script.SnapPoints.Add(snap.AddComponent<SnapPointScript>());
                if (i == 0) script.SnapPoint = snap.transform;
            }
            // The rotation ring is added after the snap ends, so it comes after them among the
            // road's children.
            RotationHandle(road, rotation);
            // The road's EndDrag calls NoDrag, as on the shapes.
            Trigger(road, script, (EventTriggerType.PointerDown, "Select"), (EventTriggerType.Deselect, "Deselect"), (EventTriggerType.BeginDrag, "Drag"),
                (EventTriggerType.EndDrag, "NoDrag"), (EventTriggerType.PointerEnter, "Hover"), (EventTriggerType.PointerExit, "HoverExit"));
            return road;
        }

        /// <summary>A UI child that fills its parent's rect.</summary>
        static GameObject Stretched(string name, Transform parent)
        {
            // With anchors at 0 and 1 and a zero size delta, the child's rect equals the parent's,
            // as long as its anchored position is zero.
            var go = Ui(name, parent);
            var rect = (RectTransform)go.transform;
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = new Vector2(1, 1);
            rect.sizeDelta = Vector2.zero;
            return go;
        }
    }
}

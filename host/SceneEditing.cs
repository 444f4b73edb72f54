// The host's scene, editing part (J6-J8): the chamber's select, move, rotate and label events, the
// properties panels with the style buttons named as ChamberProperties.GetStyleName returns, the line
// type rows of LineTypeScript, the colour picker, the line colour options and the defect label.
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace DrainPlan.Host
{
    public static partial class SceneBuilder
    {
        static partial void BuildEditing()
        {
            ChamberEvents((GameObject)Field(typeof(DrainageTool), "ChamberPrefab").GetValue(singletons[typeof(DrainageTool)]));
            ColourPicker();
            ChamberPanel();
            LinePanel();
            LineColourOptions();

            var defect = DefectPrefab();
            Share<PropertiesManager>("DefectPrefab", "DefectPrefab", defect);
            // The tool's defect parent is the one SaveManager saves and loads.
            Set<DrainageTool>("DefectParent", ((SaveManager)singletons[typeof(SaveManager)]).DefectParent);
        }

        /// <summary>
        /// What the chamber's parts call, as wired in the Inspector: a press on the chamber selects it (right
        /// button: properties), a drag moves it; a drag on the rotate handle turns it; the label is hovered,
        /// dragged and selected, and an edited reference names the chamber.
        /// </summary>
        static void ChamberEvents(GameObject chamber)
        {
            var props = chamber.GetComponent<ChamberProperties>();
            Trigger(props.Chamber, props, (EventTriggerType.PointerDown, "ChamberSelect"), (EventTriggerType.BeginDrag, "Drag"), (EventTriggerType.EndDrag, "Drop"));
            Trigger(props.rotateButton.gameObject, props, (EventTriggerType.PointerEnter, "RotateHover"), (EventTriggerType.PointerExit, "RotateHoverExit"),
                (EventTriggerType.BeginDrag, "RotateDrag"), (EventTriggerType.EndDrag, "RotateDrop"));

            var label = props.ReferenceText.GetComponent<PropertiesScript>();
            Trigger(label.gameObject, label, (EventTriggerType.PointerEnter, "Hover"), (EventTriggerType.PointerExit, "ExitHover"),
                (EventTriggerType.PointerDown, "BoxClick"), (EventTriggerType.BeginDrag, "Drag"), (EventTriggerType.EndDrag, "Drop"));
            Trigger(label.RefInputField.gameObject, label, (EventTriggerType.Select, "RefInputSelect"), (EventTriggerType.Select, "TextSelect"),
                (EventTriggerType.Deselect, "RefInputDeselect"));
            Trigger(label.ILInputField.gameObject, label, (EventTriggerType.Select, "ILInputSelect"), (EventTriggerType.Deselect, "ILInputDeselect"));
            label.RefInputField.onEndEdit.AddPersistentListener(label, "SetChamberObjName");
        }

        /// <summary>A button whose click calls target's method (with a fixed argument, if given).</summary>
        static Button Click(string name, Transform parent, Object target, string method, object argument = null)
        {
            var button = (Button)Placeholder(typeof(Button), name, parent);
            button.onClick.AddPersistentListener(target, method, argument);
            return button;
        }

        static TMP_InputField InputField(string name, Transform parent) => (TMP_InputField)Placeholder(typeof(TMP_InputField), name, parent);

        static GameObject Panel(string name, Transform parent, Vector2 size)
        {
            var panel = Ui(name, parent);
            ((RectTransform)panel.transform).sizeDelta = size;
            panel.AddComponent<Image>();
            return panel;
        }

        /// <summary>
        /// The colour picker (inactive until a colour button opens it): the saturation/brightness square with its
        /// cursor and pointer events, the hue strip and slider, the opacity slider and gradient, the preview, the
        /// hex field, and the buttons that copy, paste and choose.
        /// </summary>
        static void ColourPicker()
        {
            var picker = (ColorSelector)singletons[typeof(ColorSelector)];
            ((RectTransform)picker.transform).sizeDelta = new Vector2(300, 420);
            picker.MainSelector = Ui("MainSelector", picker.transform).AddComponent<RawImage>();
            picker.MainSelector.rectTransform.sizeDelta = new Vector2(256, 256);
            Trigger(picker.MainSelector.gameObject, picker, (EventTriggerType.PointerEnter, "OnPointerEnter"), (EventTriggerType.PointerExit, "OnPointerExit"),
                (EventTriggerType.PointerDown, "OnPointerDown"), (EventTriggerType.Drag, "OnDrag"), (EventTriggerType.PointerUp, "OnPointerUp"));
            picker.cursorImage = (RectTransform)Ui("Cursor", picker.MainSelector.transform).transform;
            picker.cursorImage.sizeDelta = new Vector2(10, 10);
            picker.cursorImage.gameObject.AddComponent<Image>();
            picker.sliderBackground = Ui("HueStrip", picker.transform).AddComponent<RawImage>();
            picker.HueSlider = Ui("HueSlider", picker.sliderBackground.transform).AddComponent<Slider>();
            picker.OpacityGradient = Ui("OpacityGradient", picker.transform).AddComponent<Image>();
            picker.OpacitySlider = Ui("OpacitySlider", picker.OpacityGradient.transform).AddComponent<Slider>();
            picker.OpacitySlider.value = 1;
            picker.colorPreview = Ui("Preview", picker.transform).AddComponent<Image>();
            picker.hexInputField = InputField("hexInputField", picker.transform);
            Click("Copy", picker.transform, picker, "copyHexCode");
            Click("Paste", picker.transform, picker, "PasteHexCode");
            Click("Select", picker.transform, picker, "SelectColor");
            picker.gameObject.SetActive(false);
        }

        /// <summary>
        /// The chamber tab of PropertiesManager: reference and IL fields, colour, delete and branch buttons, and the
        /// foul and storm style tabs. Each style button is named as GetStyleName returns for its style (the current
        /// one is disabled) and calls ChangeStyle with the name ChangeStyle knows.
        /// </summary>
        static void ChamberPanel()
        {
            var manager = (PropertiesManager)singletons[typeof(PropertiesManager)];
            var panel = Panel("ChamberPropertiesUI", manager.transform, new Vector2(300, 400)).transform;
            manager.ChamberPropertiesUI = panel.gameObject;
            manager.ReferenceField = InputField("ReferenceField", panel);
            manager.ILField = InputField("ILField", panel);
            manager.ChamberColorButton = Click("ChamberColour", panel, manager, "ChangeChamberColor");
            Click("DefaultColour", panel, manager, "SetDefaultChamberCol");
            Click("Delete", panel, manager, "DeleteChamber");
            Click("AddBranch", panel, manager, "AddBranch");
            Click("Close", panel, manager, "CloseAll");
            manager.FoulButton = Click("FoulTab", panel, manager, "FoulStyleTab").gameObject;
            manager.StormButton = Click("StormTab", panel, manager, "StormStyleTab").gameObject;

            manager.FoulStyleContent = Ui("FoulStyles", panel);
            foreach (var (name, style) in new[] { ("FMH.Square", "Foul_MH_Square"), ("FMH.Circle", "Foul_MH_Circle"), ("FMH.Triangle", "Foul_MH_Triangle"),
                ("FIC.Square", "Foul_IC_Square"), ("FIC.Circle", "Foul_IC_Circle"), ("FIC.Rect", "Foul_IC_Rect"), ("Node", "Node"), ("SVP", "SVP"),
                ("Point", "Point"), ("SK", "SK"), ("WC", "WC"), ("SinkGully", "SinkGully"), ("Interceptor", "Interceptor"), ("SepticTank", "SepticTank"),
                ("RE", "RE"), ("none", "None") })
            {
                manager.FoulStyles.Add(StyleButton(name, manager.FoulStyleContent.transform, manager, style));
            }
            manager.StormStyleContent = Ui("StormStyles", panel);
            foreach (var (name, style) in new[] { ("SMH.Square", "Storm_MH_Square"), ("SMH.Circle", "Storm_MH_Circle"), ("SMH.Triangle", "Storm_MH_Triangle"),
                ("SIC.Square", "Storm_IC_Square"), ("SIC.Circle", "Storm_IC_Circle"), ("SIC.Rect", "Storm_IC_Rect"), ("gully", "Gully"), ("RWP", "RWP"),
                ("HydroBrake", "HydroBrake"), ("Soakaway", "Soakaway"), ("outfall", "Outfall"), ("none", "None") })
            {
                manager.StormStyles.Add(StyleButton(name, manager.StormStyleContent.transform, manager, style));
            }
        }

        /// <summary>A style button with its outline (GetCurrentFoulStyle colours the septic tank's and soakaway's).</summary>
        static Button StyleButton(string name, Transform parent, PropertiesManager manager, string style)
        {
            var button = Click(name, parent, manager, "ChangeStyle", style);
            button.gameObject.AddComponent<Outline>();
            return button;
        }

        /// <summary>
        /// The line tab of PropertiesManager: size, material and length fields with the size symbol, the line colour
        /// button, the arrows toggle, direction, delete and defect buttons, and LineTypeScript with its current type
        /// button and the ScrollRect whose rows are named as SetLineType reads them.
        /// </summary>
        static void LinePanel()
        {
            var manager = (PropertiesManager)singletons[typeof(PropertiesManager)];
            var panel = Panel("LineProperties", manager.transform, new Vector2(300, 250)).transform;
            manager.LineProperties = panel.gameObject;
            manager.SizeField = InputField("SizeField", panel);
            manager.Symbol = Ui("Symbol", manager.SizeField.transform);
            Ui("Text", manager.Symbol.transform).AddComponent<TextMeshProUGUI>().text = "Ø";
            manager.MaterialField = InputField("MaterialField", panel);
            manager.LengthField = InputField("LengthField", panel);
            manager.LineColorButton = Click("LineColour", panel, manager, "ChangeLineColor");
            Click("DefaultColour", panel, manager, "SetDefaultLineCol");
            manager.isArrowsToggle = (Toggle)Placeholder(typeof(Toggle), "Arrows", panel);
            manager.isArrowsToggle.SetIsOnWithoutNotify(true);
            manager.isArrowsToggle.onValueChanged.AddPersistentListener(manager, "ToggleArrows");
            Click("Direction", panel, manager, "ChangeLineDirection");
            Click("Delete", panel, manager, "DeleteLine");
            Click("AddDefect", panel, manager, "AddLineDefect");
            Click("Close", panel, manager, "CloseAll");

            var types = (LineTypeScript)singletons[typeof(LineTypeScript)];
            types.transform.SetParent(panel, false);
            types.propertiesManager = manager;
            types.CurrentLineType = Click("CurrentLineType", types.transform, types, "LineTypeDropDown").image;
            var scroll = (ScrollRect)Placeholder(typeof(ScrollRect), "ScrollView", types.transform);
            types.ScrollView = scroll.gameObject;
            GameObject Row(string name)
            {
                var row = Ui(name, scroll.content);
                var line = Ui("Line", row.transform).AddComponent<Image>();
                line.gameObject.AddComponent<Button>().onClick.AddPersistentListener(types, "SetLineType", line);
                return row;
            }
            types.DefaultType = Row("Default.Line");
            types.DashedType = Row("Dashed.Line");
            types.DottedType = Row("Dotted.Line");
            types.DashDottedType = Row("DashDot.Line");
            foreach (var name in new[] { "DefaultSprite", "DashedSprite", "DotteddSprite", "DashDotteddSprite" }) SetField(types, name, Sprite.Blank(name));
            foreach (var name in new[] { "DefaultLine", "DashedLine", "DottedLine", "DashDotLine" }) SetField(types, name, new Material(name));
            // A new run is drawn with the default line type's material.
            ((SaveManager)singletons[typeof(SaveManager)]).LinePrefab.GetComponent<LineRenderer>().material = types.DefaultLine;
        }

        /// <summary>
        /// LineOptions' panel: per line type a colour button that opens the picker, a button that saves it as the
        /// default and one that reverts it; Apply takes the picked colour, ApplyToProject recolours drawn lines.
        /// </summary>
        static void LineColourOptions()
        {
            var options = (LineOptions)singletons[typeof(LineOptions)];
            ((RectTransform)options.transform).sizeDelta = new Vector2(300, 200);
            foreach (var kind in new[] { "Foul", "Storm", "Combined" })
            {
                var row = Ui(kind, options.transform).transform;
                SetField(options, kind + "LineColorBttn", Click("Colour", row, options, "Set" + kind + "LineCol"));
                SetField(options, kind + "DefaultBttn", Click("Default", row, options, "SetDefault" + kind + "Line"));
                SetField(options, "Reset" + kind + "Button", Click("Revert", row, options, "Revert" + kind + "Line"));
                SetField(options, kind + "LineIcon", Ui("Icon", row).AddComponent<Image>());
            }
            Click("Apply", options.transform, options, "ApplyColor");
            Click("ApplyToProject", options.transform, options, "ApplyToProject");
        }

        /// <summary>The defect label (PropertiesManager and SaveManager DefectPrefab): the text field with its fill behind the text.</summary>
        static GameObject DefectPrefab()
        {
            var defect = Prefab("Defect");
            ((RectTransform)defect.transform).sizeDelta = new Vector2(10, 10);
            var script = defect.AddComponent<DefectScript>();
            var box = Ui("Textbox", defect.transform);
            box.transform.localPosition = new Vector3(0, 30, 0);
            var fill = Ui("TextBoxFill", box.transform);
            fill.AddComponent<Image>().color = new Color(1, 1, 0.6f, 1);
            var input = box.AddComponent<TMP_InputField>();
            input.textComponent = Ui("Text", box.transform).AddComponent<TextMeshProUGUI>();
            input.textComponent.fontSize = 8.5f;
            input.textComponent.color = Color.black;
            input.placeholder = Ui("Placeholder", box.transform).AddComponent<TextMeshProUGUI>();
            input.textViewport = (RectTransform)box.transform;
            SetField(script, "Textbox", box);
            SetField(script, "TextBoxFill", fill);
            return defect;
        }
    }
}

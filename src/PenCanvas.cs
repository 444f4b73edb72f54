using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The drawing surface behind the drawing's objects. An EventTrigger on this object calls
/// PointerEnter and PointerExit, so ishovering is true while the pointer is over the empty
/// surface. A left press there raises OnPenCanvasLeftClickEvent, which deselects objects and
/// closes menus.
/// </summary>
public class PenCanvas : MonoBehaviour
{
    public System.Action OnPenCanvasLeftClickEvent;

    public bool ishovering;

    void Update()
    {
        if (ishovering && Input.GetMouseButtonDown(0))
        {
            OnPenCanvasLeftClickEvent?.Invoke();
        }
    }

    public void PointerEnter()
    {
        ishovering = true;
    }

    public void PointerExit()
    {
        ishovering = false;
    }

    /// <summary>
    /// Shows the hints for the surface under the tool in use: the line tool, a shape tool, the
    /// plot tool, the selection or zoom tool, or else panning.
    /// </summary>
    public void SetHelpTexts()
    {
        HelperTextScript helpText = FindFirstObjectByType<HelperTextScript>();
        Toolbar toolbar = FindFirstObjectByType<Toolbar>();
        ShapeTool shapeTool = FindFirstObjectByType<ShapeTool>();
        PlotTool plotTool = FindFirstObjectByType<PlotTool>();
        SelectionManager selection = FindFirstObjectByType<SelectionManager>();
        // The shape tool flags count only while AllowDraw is set (ShapeTool.Update).
        bool drawingShape = shapeTool != null && shapeTool.AllowDraw;

        if (toolbar != null && toolbar.linemode)
        {
            helpText.AddHelpText(new KeyValuePair<Sprite, string>(helpText.LeftMouseButton, "[Place]"),
                new KeyValuePair<Sprite, string>(helpText.RightMouseButton, "[Add Bend]"),
                new KeyValuePair<Sprite, string>(helpText.RotateKey, "[Rotate]"),
                new KeyValuePair<Sprite, string>(helpText.EnterKey, "[Finish Line]"));
        }
        else if (drawingShape && shapeTool.SquareTool)
        {
            helpText.AddHelpText(new KeyValuePair<Sprite, string>(helpText.LeftMouseButton, "[Drag Square]"));
        }
        else if (drawingShape && shapeTool.CircleTool)
        {
            helpText.AddHelpText(new KeyValuePair<Sprite, string>(helpText.LeftMouseButton, "[Drag Circle]"));
        }
        else if (drawingShape && shapeTool.LineTool)
        {
            helpText.AddHelpText(new KeyValuePair<Sprite, string>(helpText.LeftMouseButton, "[Place Point]"),
                new KeyValuePair<Sprite, string>(helpText.RightMouseButton, "[Finish Loop]"));
        }
        else if (drawingShape && shapeTool.TextBox)
        {
            helpText.AddHelpText(new KeyValuePair<Sprite, string>(helpText.LeftMouseButton, "[Drag TextBox]"));
        }
        else if (plotTool != null && plotTool.PlotCreate)
        {
            helpText.AddHelpText(new KeyValuePair<Sprite, string>(helpText.LeftMouseButton, "[Place Point]"),
                new KeyValuePair<Sprite, string>(helpText.RightMouseButton, "[Undo Point]"),
                new KeyValuePair<Sprite, string>(helpText.EnterKey, "[Finish Plot]"));
        }
        else if (selection != null && selection.isSelectionMode)
        {
            helpText.AddHelpText(new KeyValuePair<Sprite, string>(helpText.LeftMouseButton, "[Hold] Select Area"));
        }
        else if (selection != null && selection.is_zoomtool)
        {
            helpText.AddHelpText(new KeyValuePair<Sprite, string>(helpText.LeftMouseButton, "[Hold] Select Area"),
                new KeyValuePair<Sprite, string>(helpText.RightMouseButton, "[Reset Zoom]"));
        }
        else
        {
            // PanScript highlights these three rows while the view is being panned.
            helpText.AddHelpText(new KeyValuePair<Sprite, string>(helpText.LeftMouseButton, "[Hold] Pan"),
                new KeyValuePair<Sprite, string>(helpText.MiddleMouseButton, "[Hold] Pan"),
                new KeyValuePair<Sprite, string>(helpText.ArrowButtons, "[Pan]"));
        }
    }
}

// The scene's part for the view (J14 pan and zoom, J15 grid, J16 selection and layers): the zoom box that the
// zoom and selection tools draw, the grid's square and dot materials and its switch buttons, the layer toggles
// and the top menus.
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DrainPlan.Host
{
    public static partial class SceneBuilder
    {
        static partial void BuildView()
        {
            // The box that the zoom and selection tools draw over the panel, hidden until a drag starts.
            var pan = singletons[typeof(PanScript)];
            var box = Ui("ZoomSelect", pan.transform);
            box.AddComponent<Image>().color = new Color(0.2f, 0.6f, 1, 0.2f);
            box.SetActive(false);
            Set<PanScript>("zoomSelect", box);

            // The edit mode prompt shows only while a tool is in use; dragging pans only while it is hidden.
            var editPrompt = Ui("EditPrompt", singletons[typeof(Toolbar)].transform);
            editPrompt.SetActive(false);
            Set<Toolbar>("EditPrompt", editPrompt);

            // The grid shows the square material until GridSettings swaps in the dots.
            var square = new Material("SquareGrid");
            Set<GridSettings>("SquareGridMat", square);
            Set<GridSettings>("DotGridMat", new Material("DotGrid"));
            pan.GetComponent<MeshRenderer>().material = square;
            var grid = singletons[typeof(GridSettings)];
            foreach (var (field, label) in new[] { ("GridsnapToggle", "Snap On"), ("GridShowToggle", "Grid On"), ("GridGuideToggle", "Guide On") })
            {
                var button = (Button)Placeholder(typeof(Button), field, grid.transform);
                button.GetComponentInChildren<TextMeshProUGUI>().text = label;
                SetField(grid, field, button.gameObject);
            }
            Set<GridSettings>("Toggleselected", new Color(0.2f, 0.6f, 1, 1));
            Set<GridSettings>("ToggleDeselected", new Color(0.5f, 0.5f, 0.5f, 1));

            // One toggle per layer, on, as Unity's toggles start.
            var layers = singletons[typeof(LayerScript)];
            foreach (var field in new[] { "drainageToggle", "shapesToggle", "textToggle", "plotsToggle", "dimensionsToggle", "environmentToggle" })
            {
                var toggle = (Toggle)Placeholder(typeof(Toggle), field, layers.transform);
                toggle.isOn = true;
                SetField(layers, field, toggle);
            }

            // The top menus are closed until their button opens one.
            var menus = singletons[typeof(MenuScript)];
            foreach (var field in new[] { "FileMenu", "EditMenu", "ViewMenu", "HelpMenuUI" })
            {
                var menu = Ui(field, menus.transform);
                menu.SetActive(false);
                SetField(menus, field, menu);
            }
        }
    }
}

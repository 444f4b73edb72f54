// The host's scene, files part (J18-J20): the File menu with its Save, Save As and Open buttons, the
// recent drawings list with its row prefab, the pipe label prefab that SaveManager loads and the grid
// switches that a loaded drawing sets. (The title block rows that a drawing loads are the export part's;
// the chamber label's end of edit that names the chamber is the editing part's.)
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DrainPlan.Host
{
    public static partial class SceneBuilder
    {
        static partial void BuildFiles()
        {
            var menus = singletons[typeof(MenuManager)];
            var fileMenu = Ui("FileMenu", canvas);
            Set<MenuManager>("FileMenu", fileMenu);
            Set<MenuScript>("FileMenu", fileMenu);
            foreach (var (name, method) in new[] { ("Save", "Save"), ("SaveAs", "SaveAs"), ("Open", "Load") })
                Placeholder(typeof(Button), name, fileMenu.transform).GetComponent<Button>().onClick.AddPersistentListener(menus, method);

            var recent = singletons[typeof(RecentDrawingScript)];
            Set<RecentDrawingScript>("LogParent", Ui("RecentDrawings", recent.transform));
            Set<RecentDrawingScript>("RDFieldPrefab", RecentRow());

            // The pipe labels that a loaded run gets are the ones its overlays make.
            var line = (GameObject)Field(typeof(SaveManager), "LinePrefab").GetValue(singletons[typeof(SaveManager)]);
            Set<SaveManager>("refprefab", line.GetComponentInChildren<AddOverlayToLineRenderer>().ReferencePrefab);

            // The grid type that a drawing starts with (saved with it; a file without one loads the square grid).
            Set<OverlayManager>("gridType", "Square");

            // A loaded drawing sets the grid's snap, show and guide switches (unless the view part made them).
            var grid = singletons[typeof(GridSettings)];
            foreach (var name in new[] { "GridsnapToggle", "GridShowToggle", "GridGuideToggle" })
                if (Field(typeof(GridSettings), name).GetValue(grid) == null)
                    Set<GridSettings>(name, Placeholder(typeof(Button), name, grid.transform));
        }

        /// <summary>A recent drawing (RecentDrawingScript.RDFieldPrefab): a button that opens its file, with the drawing's name.</summary>
        static GameObject RecentRow()
        {
            var row = Prefab("RDField");
            ((RectTransform)row.transform).sizeDelta = new Vector2(300, 30);
            row.AddComponent<Image>();
            var button = row.AddComponent<Button>();
            button.onClick.AddPersistentListener(row.AddComponent<RDFieldBttn>(), "LoadDrawing");
            Ui("Text", row.transform).AddComponent<TextMeshProUGUI>();
            return row;
        }
    }
}

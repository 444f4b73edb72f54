// The export's part of the scene (J23): the Export button, the export view (ExportModeMenu, hidden until export
// mode) with the camera's preview, the title block and its legend, the company logo, the toggles and the
// portrait switch, the overlay under the camera that the export copies them into, and the title block's row
// and legend entry prefabs.
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace DrainPlan.Host
{
    public static partial class SceneBuilder
    {
        static partial void BuildExport()
        {
            var menu = singletons[typeof(MenuManager)];
            var exportButton = ExportButton("ExportButton", canvas, "Export", menu, "InitExportMode");
            Set<MenuManager>("ExportButton", exportButton);

            var view = Ui("ExportModeMenu", canvas);
            view.SetActive(false);
            ((RectTransform)view.transform).sizeDelta = new Vector2(Screen.width, Screen.height);
            Set<MenuManager>("ExportModeMenu", view);
            var preview = new RenderTexture(Screen.width, Screen.height, 24, RenderTextureFormat.Default);
            Set<MenuManager>("cameraViewTexture", preview);
            var viewer = Ui("ExportViewer", view.transform);
            ((RectTransform)viewer.transform).sizeDelta = new Vector2(1600, 900);
            viewer.AddComponent<RawImage>().texture = preview;
            Set<MenuManager>("ExportViewer", viewer);

            var camera = Object.FindFirstObjectByType<Camera>().transform;
            var overlay = Ui("DrawingOverlay", camera);
            ((RectTransform)overlay.transform).sizeDelta = new Vector2(Screen.width, Screen.height);
            overlay.AddComponent<Canvas>();
            Set<MenuManager>("DrawingOverlay", overlay);

            // The title block stacks its rows (Blocks) and then the legend up from the view's bottom-right corner; the
            // legend sits beside Blocks, at the same place, so that both stack in one frame. BlockScript's AdjustRow makes
            // a row 80 wider than its parent, so the rows' parent is 80 narrower than the title block.
            var titleBlock = singletons[typeof(TitleBlockScript)].transform;
            titleBlock.SetParent(view.transform, false);
            var titleRect = (RectTransform)titleBlock;
            titleRect.anchorMin = titleRect.anchorMax = new Vector2(1, 0);
            titleRect.pivot = new Vector2(0.5f, 0);
            titleRect.sizeDelta = new Vector2(300, 0);
            titleRect.anchoredPosition = new Vector2(-150, 0);
            var blocks = Ui("Blocks", titleBlock);
            Stretch((RectTransform)blocks.transform, -80, 0);
            Set<TitleBlockScript>("TitleblockParent", blocks.transform);
            Set<TitleBlockScript>("prefab", BlockPrefab());
            Set<MenuManager>("TittleBlock", titleBlock.gameObject);

            var legend = singletons[typeof(LegendScript)];
            legend.gameObject.tag = "Legend";
            legend.transform.SetParent(titleBlock, false);
            Stretch((RectTransform)legend.transform, 0, 0);
            Set<LegendScript>("EntryParent", legend.transform);
            Set<LegendScript>("EntryPrefab", LegendEntryPrefab());

            var logo = Ui("CompanyLogo", view.transform);
            var logoRect = (RectTransform)logo.transform;
            logoRect.anchorMin = logoRect.anchorMax = logoRect.pivot = Vector2.zero;
            logoRect.sizeDelta = new Vector2(200, 100);
            Set<MenuManager>("CompanyLogo", logo);
            Set<MenuManager>("Logo", logo.AddComponent<Image>());
            var logoButton = ExportButton("LogoButton", view.transform, "Logo", menu, "SetCompanyLogo");
            logoButton.GetComponent<Button>().onClick.AddPersistentListener(menu, "SaveLogo");
            Set<MenuManager>("LogoButton", logoButton.GetComponent<Image>());
            ExportButton("SaveImage", view.transform, "Save Image", menu, "ExportDrawing");

            foreach (var name in new[] { "istitleBlock", "isLogo", "isLegend" })
            {
                var toggle = (Toggle)Placeholder(typeof(Toggle), name, view.transform);
                toggle.SetIsOnWithoutNotify(true);
                Set<MenuManager>(name, toggle);
            }
            var navigator = singletons[typeof(ExportModeNavigator)];
            var portrait = (Toggle)Placeholder(typeof(Toggle), "Portrait", view.transform);
            portrait.onValueChanged.AddPersistentListener(navigator, "InitExportModeNavigation");
            Set<ExportModeNavigator>("PortraitToggle", portrait);
            Set<ExportModeNavigator>("ExportView", viewer.transform);
        }

        /// <summary>A button with its label that calls a method of the target, as its OnClick list does.</summary>
        static GameObject ExportButton(string name, Transform parent, string label, Object target, string method)
        {
            var button = (Button)Placeholder(typeof(Button), name, parent);
            button.GetComponentInChildren<TextMeshProUGUI>().text = label;
            button.onClick.AddPersistentListener(target, method);
            return button.gameObject;
        }

        /// <summary>
        /// TitleBlockScript.prefab: a row stretched across the title block with its header and content fields; the
        /// pointer over it shows its menu (hiding the others'), whose buttons add a row after it or remove it.
        /// </summary>
        static GameObject BlockPrefab()
        {
            var row = Prefab("Block");
            Stretch((RectTransform)row.transform, 80, 30);
            var block = row.AddComponent<BlockScript>();
            block.rect = (RectTransform)row.transform;
            block.HeaderText = (TMP_InputField)Placeholder(typeof(TMP_InputField), "HeaderText", row.transform);
            block.ContentText = (TMP_InputField)Placeholder(typeof(TMP_InputField), "ContentText", row.transform);
            var manage = Ui("ManageBlockMenu", row.transform);
            manage.SetActive(false);
            block.ManageBlockMenu = manage;
            ((Button)Placeholder(typeof(Button), "Add", manage.transform)).onClick.AddPersistentListener(block, "AddBlock", row);
            ((Button)Placeholder(typeof(Button), "Remove", manage.transform)).onClick.AddPersistentListener(block, "RemoveBlock", row);

            var trigger = row.AddComponent<EventTrigger>();
            var enter = new EventTrigger.Entry { eventID = EventTriggerType.PointerEnter };
            enter.callback.AddPersistentListener(manage, "SetActive", true);
            enter.callback.AddPersistentListener(block, "HideOtherPrompt", manage);
            trigger.triggers.Add(enter);
            return row;
        }

        /// <summary>A legend entry: the kind's symbol in its colour, and its name.</summary>
        static GameObject LegendEntryPrefab()
        {
            var entry = Prefab("LegendEntry");
            var rect = (RectTransform)entry.transform;
            rect.anchorMin = new Vector2(0, 1);
            rect.anchorMax = new Vector2(1, 1);
            rect.pivot = new Vector2(0.5f, 1);
            rect.sizeDelta = new Vector2(0, 24);
            var symbol = Ui("Symbol", entry.transform);
            ((RectTransform)symbol.transform).sizeDelta = new Vector2(20, 20);
            symbol.AddComponent<Image>();
            Ui("Label", entry.transform).AddComponent<TextMeshProUGUI>();
            return entry;
        }

        /// <summary>Across the parent's width (plus extra), from its bottom, at the given height.</summary>
        static void Stretch(RectTransform rect, float extra, float height)
        {
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = new Vector2(1, 0);
            rect.pivot = new Vector2(0.5f, 0);
            rect.sizeDelta = new Vector2(extra, height);
        }
    }
}

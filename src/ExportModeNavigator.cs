using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The export view's page orientation. isPortrait picks the export size (MenuManager.ExportDrawing);
/// InitExportModeNavigation gives the view the export's 16:9 shape, upright when portrait.
/// </summary>
public class ExportModeNavigator : MonoBehaviour
{
    [Header("Orientation")]
    public Toggle PortraitToggle;

    [Header("Export View")]
    public RectTransform ExportView;

    public bool isPortrait => PortraitToggle.isOn;

    /// <summary>
    /// The view keeps its height, so turning the page narrows or widens it.
    /// </summary>
    public void InitExportModeNavigation()
    {
        float height = ExportView.sizeDelta.y;
        float width = isPortrait ? height * 9f / 16f : height * 16f / 9f;
        ExportView.sizeDelta = new Vector2(width, height);
    }
}

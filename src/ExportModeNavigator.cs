using UnityEngine;

/// <summary>
/// The export view's page orientation. isPortrait picks the export size (MenuManager.ExportDrawing);
/// InitExportModeNavigation shows the page frame for that orientation.
/// </summary>
public class ExportModeNavigator : MonoBehaviour
{
    [Header("Orientation")]
    [SerializeField] private bool portrait;

    [Header("Page Frames")]
    [SerializeField] private GameObject landscapeFrame;
    [SerializeField] private GameObject portraitFrame;

    public bool isPortrait => portrait;

    public void InitExportModeNavigation()
    {
        landscapeFrame.SetActive(!portrait);
        portraitFrame.SetActive(portrait);
    }
}

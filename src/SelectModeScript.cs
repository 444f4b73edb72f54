using UnityEngine;

/// <summary>
/// Chooses which tool tab the toolbar shows. DrainTool shows the drainage tools and hides the
/// environment tools.
/// </summary>
public class SelectModeScript : MonoBehaviour
{
    public void DrainTool()
    {
        Toolbar toolbar = FindFirstObjectByType<Toolbar>();
        toolbar.DrainTools.SetActive(true);
        toolbar.EnvironmentTools.SetActive(false);
    }
}

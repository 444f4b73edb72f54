/*
 * Loads the recent drawing at filePath by handing it, as a one-element array, to the menu manager,
 * then passes the path to the parent list's UpdateList.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class RDFieldBttn : MonoBehaviour
{
    public string filePath;
    MenuManager menumanager;
    RecentDrawingScript recentdrawingscript;
    public void Start()
    {
        menumanager = FindFirstObjectByType<MenuManager>();
        recentdrawingscript = this.GetComponentInParent<RecentDrawingScript>();
    }
    public void LoadDrawing()
    {
        string[] filePaths = {filePath};
        menumanager.LoadRecentDrawing(filePaths);
        recentdrawingscript.UpdateList(filePath);
    }
}

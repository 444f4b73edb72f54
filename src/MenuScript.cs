/*
 * Runs a menu bar of four dropdowns. Each of File, Edit, View and HelpMenu toggles its own panel:
 * if the panel is open, only that one is closed; otherwise it is opened, the other three are
 * closed, and its is-flag is set while the rest are cleared.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class MenuScript : MonoBehaviour
{
    public GameObject FileMenu;
    public GameObject EditMenu;
    public GameObject ViewMenu;
    public GameObject HelpMenuUI;

    /// <summary>
    /// Set to true only for the panel this script opened last; closing that panel with its own
    /// button clears just that flag.
    /// </summary>
    public bool isFile;
    public bool isEdit;
    public bool isView;
    public bool isHelp;

    public void File()
    {
        // activeSelf reads the panel's own flag, so a panel switched off by other code counts as
        // closed and the next click opens it.
        if (FileMenu.activeSelf)
        {
            FileMenu.SetActive(false);
            isFile = false;
        }
        else
        {
            FileMenu.SetActive(true);
            EditMenu.SetActive(false);
            ViewMenu.SetActive(false);
            HelpMenuUI.SetActive(false);

            isFile = true;
            isEdit = false;
            isView = false;
            isHelp = false;
        }

    }
    public void Edit()
    {
        if (EditMenu.activeSelf)
        {
            EditMenu.SetActive(false);
            isEdit = false;
        }
        else
        {
            FileMenu.SetActive(false);
            EditMenu.SetActive(true);
            ViewMenu.SetActive(false);
            HelpMenuUI.SetActive(false);

            isFile = false;
            isEdit = true;
            isView = false;
            isHelp = false;
        }
    }
    public void View()
    {
        if (ViewMenu.activeSelf)
        {
            ViewMenu.SetActive(false);
            isView = false;
        }
        else
        {
            FileMenu.SetActive(false);
            EditMenu.SetActive(false);
            ViewMenu.SetActive(true);
            HelpMenuUI.SetActive(false);

            isFile = false;
            isEdit = false;
            isView = true;
            isHelp = false;
        }
    }

    public void HelpMenu()
    {
        if (HelpMenuUI.activeSelf)
        {
            HelpMenuUI.SetActive(false);
            isHelp = false;
        }
        else
        {
            FileMenu.SetActive(false);  
            EditMenu.SetActive(false);
            ViewMenu.SetActive(false);
            HelpMenuUI.SetActive(true);

            isFile = false;
            isEdit = false;
            isView = false;
            isHelp = true;
        }

    }
}

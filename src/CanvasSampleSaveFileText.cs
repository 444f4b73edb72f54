/*
 * Writes a fixed sample string to a file the user picks: clicking the required Button opens a save
 * panel that suggests "sample" with the "txt" extension. A cancelled panel returns an empty path,
 * and then nothing is written.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.IO;
using SFB;

[RequireComponent(typeof(Button))]
public class CanvasSampleSaveFileText : MonoBehaviour, IPointerDownHandler
{
    public Text output;

    private string _data = "Example text created by StandaloneFileBrowser";

    public void OnPointerDown(PointerEventData eventData)
    {
    }

    void Start()
    {
        GetComponent<Button>().onClick.AddListener(OnClick);
    }

    public void OnClick()
    {
        string path = StandaloneFileBrowser.SaveFilePanel("Title", "", "sample", "txt");
        if (!string.IsNullOrEmpty(path))
        {
            File.WriteAllText(path, _data);
        }
    }
}

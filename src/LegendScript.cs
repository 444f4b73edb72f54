using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The title block's legend: one entry per kind of drainage line and chamber that the drawing holds,
/// named as the drawing names them (lineController.LineType, ChamberProperties.GetChamberType) and
/// coloured as it colours them. Entries stack downwards and the legend takes their height, so the
/// title block stacks it like any block.
/// </summary>
public class LegendScript : MonoBehaviour
{
    [Header("Entries")]
    public GameObject EntryPrefab;
    public RectTransform EntryParent;

    private readonly List<GameObject> legendList = new List<GameObject>();

    public List<GameObject> LegendList => legendList;

    public void ConfigureLegend()
    {
        DrainageTool drainTool = FindFirstObjectByType<DrainageTool>();

        foreach (Transform child in drainTool.lineparent)
        {
            lineController line = child.GetComponent<lineController>();
            line.GetLineType();
            AddEntry(line.LineType, null, line.ThisLineRenderer.startColor);
        }

        foreach (Transform child in drainTool.dotparent)
        {
            ChamberProperties chamber = child.GetComponent<ChamberProperties>();
            // Bends and hidden start points are drawn without a symbol, so they have no entry.
            if (chamber.GetChamberType() != "None")
            {
                AddEntry(chamber.GetChamberType(), chamber.ChamberStyle.sprite, chamber.ChamberColor);
            }
        }

        float entryHeight = EntryPrefab.GetComponent<RectTransform>().sizeDelta.y;
        EntryParent.sizeDelta = new Vector2(EntryParent.sizeDelta.x, legendList.Count * entryHeight);
    }

    /// <summary>
    /// A kind that already has an entry, or has no name, adds nothing.
    /// </summary>
    private void AddEntry(string kind, Sprite symbol, Color colour)
    {
        if (string.IsNullOrEmpty(kind) || legendList.Exists(entry => entry.name == kind))
        {
            return;
        }

        GameObject newEntry = Instantiate(EntryPrefab, EntryParent);
        newEntry.name = kind;

        Image image = newEntry.GetComponentInChildren<Image>();
        image.sprite = symbol;
        image.color = colour;
        newEntry.GetComponentInChildren<TextMeshProUGUI>().text = kind;

        RectTransform rect = newEntry.GetComponent<RectTransform>();
        rect.anchoredPosition = new Vector2(0, -legendList.Count * rect.sizeDelta.y);

        legendList.Add(newEntry);
    }
}

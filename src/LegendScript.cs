using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The title block's legend: one entry per kind of drainage line and chamber that the drawing holds,
/// named as the drawing names them (lineController.LineType, ChamberProperties.GetChamberType, an
/// Aco by its tag) and coloured as it colours them. Entries stack downwards and the legend takes
/// their height, so the title block stacks it like any block.
/// </summary>
public class LegendScript : MonoBehaviour
{
    [Header("Entries")]
    public GameObject EntryPrefab;
    public RectTransform EntryParent;

    public List<GameObject> LegendList = new List<GameObject>();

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
            // An Aco has its ChamberProperties on its Point child, shown once the Aco is placed (one
            // being placed has no entry), and no chamber type: its tag names it.
            ChamberProperties chamber = child.GetComponentInChildren<ChamberProperties>();
            if (chamber == null) continue;
            string kind = chamber.gameObject.tag == "Aco" ? "Aco" : chamber.GetChamberType();
            // Bends and hidden start points are drawn without a symbol, so they have no entry.
            if (kind != "None")
            {
                AddEntry(kind, chamber.ChamberStyle.sprite, chamber.ChamberColor);
            }
        }

        float entryHeight = EntryPrefab.GetComponent<RectTransform>().sizeDelta.y;
        EntryParent.sizeDelta = new Vector2(EntryParent.sizeDelta.x, LegendList.Count * entryHeight);
    }

    /// <summary>
    /// A kind that already has an entry, or has no name, adds nothing.
    /// </summary>
    private void AddEntry(string kind, Sprite symbol, Color colour)
    {
        if (string.IsNullOrEmpty(kind) || LegendList.Exists(entry => entry.name == kind))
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
        rect.anchoredPosition = new Vector2(0, -LegendList.Count * rect.sizeDelta.y);

        LegendList.Add(newEntry);
    }
}

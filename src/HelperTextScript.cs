using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The hint bar: one row per prompt, a key icon and a short text. AddHelpText replaces the rows
/// shown. HighlightPrompt colours the rows of one key: with flash true (a key press) the colour
/// goes back after a moment, with flash false (a held button) it stays until UnHighlightAll.
/// While active is false the rows stay as they are: AddHelpText and ClearHelpTexts do nothing.
/// </summary>
public class HelperTextScript : MonoBehaviour
{
    [Header("Key Icons")]
    public Sprite ArrowButtons;
    public Sprite DeleteKey;
    public Sprite Duplicate;
    public Sprite EnterKey;
    public Sprite LeftMouseButton;
    public Sprite MiddleMouseButton;
    public Sprite RightMouseButton;
    public Sprite Rkey;
    public Sprite RotateKey;
    public Sprite Shift;
    public Sprite SpaceBar;

    [Header("Rows")]
    public GameObject rowPrefab;
    public Transform rowParent;

    [Header("Colours")]
    public Color normalColor = Color.white;
    public Color highlightColor = Color.yellow;
    public float flashTime = 0.25f;

    private List<GameObject> rows = new List<GameObject>();
    public bool active = true;

    public void AddHelpText<T>(T prompts) where T : IEnumerable<KeyValuePair<Sprite, string>>
    {
        if (!active)
        {
            return;
        }

        RemoveRows();
        foreach (KeyValuePair<Sprite, string> prompt in prompts)
        {
            AddRow(prompt.Key, prompt.Value);
        }
    }

    public void AddHelpText(KeyValuePair<Sprite, string> first, params KeyValuePair<Sprite, string>[] rest)
    {
        List<KeyValuePair<Sprite, string>> prompts = new List<KeyValuePair<Sprite, string>> { first };
        prompts.AddRange(rest);
        AddHelpText(prompts);
    }

    public void ClearHelpTexts()
    {
        if (active)
        {
            RemoveRows();
        }
    }

    public void HighlightPrompt(Sprite key, bool flash)
    {
        foreach (GameObject row in rows)
        {
            if (row.GetComponent<Image>().sprite == key)
            {
                SetRowColour(row, highlightColor);
                if (flash)
                {
                    StartCoroutine(UnHighlightLater(row));
                }
            }
        }
    }

    public void UnHighlightAll()
    {
        foreach (GameObject row in rows)
        {
            SetRowColour(row, normalColor);
        }
    }

    private IEnumerator UnHighlightLater(GameObject row)
    {
        yield return new WaitForSeconds(flashTime);
        // The row may have been replaced in the meantime.
        if (row != null)
        {
            SetRowColour(row, normalColor);
        }
    }

    private void AddRow(Sprite key, string text)
    {
        GameObject row = Instantiate(rowPrefab, rowParent);
        row.GetComponent<Image>().sprite = key;
        row.GetComponentInChildren<TextMeshProUGUI>().text = text;
        SetRowColour(row, normalColor);
        row.SetActive(true);
        rows.Add(row);
    }

    private void SetRowColour(GameObject row, Color colour)
    {
        row.GetComponent<Image>().color = colour;
        row.GetComponentInChildren<TextMeshProUGUI>().color = colour;
    }

    private void RemoveRows()
    {
        foreach (GameObject row in rows)
        {
            Destroy(row);
        }
        rows.Clear();
    }
}

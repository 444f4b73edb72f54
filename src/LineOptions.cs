/*
 * Lets the user choose colours for foul, storm and combined drainage lines and shows each choice
 * on its swatch button and icon. It also copies each choice to a DrainageTool in the scene when
 * one exists, and stores chosen colours in PlayerPrefs as RGBA hex strings. Start loads any saved
 * colour, falling back to the Inspector default, and sets the reset buttons from that. A
 * Set...LineCol call marks which line is being edited and opens the shared ColorSelector;
 * ApplyColor later writes the picked colour into that line. ApplyToProject recolours lines already
 * drawn.
 */
using UnityEngine;
using UnityEngine.UI;

public class LineOptions : MonoBehaviour
{
    [Header("")]
    public Color FoulLine;
    public Color CombinedLine;
    public Color StormLine;
    /// <summary>
    /// Scratch copy of a button's ColorBlock. ColorBlock is a struct, so each Apply method reads
    /// it, edits the copy and assigns it back for the change to reach the button.
    /// </summary>
    ColorBlock colblock;

    [Header("Buttons")]
    public Button FoulLineColorBttn;
    public Button CombinedLineColorBttn;
    public Button StormLineColorBttn;
    public Button FoulDefaultBttn;
    public Button StormDefaultBttn;
    public Button CombinedDefaultBttn;
    public Button ResetFoulButton;
    public Button ResetStormButton;
    public Button ResetCombinedButton;

    [Header("Color")]
    public ColorSelector colorSelector;

    [Header("Default Colours")]
    public Color DefaultFoul;
    public Color DefaultCombined;
    public Color DefaultStorm;

    [Header("Icons")]
    public Image FoulLineIcon;
    public Image CombinedLineIcon;
    public Image StormLineIcon;

    /// <summary>
    /// The Set...LineCol methods set exactly one of these flags so that ApplyColor knows which line
    /// the open picker is editing. Until one of those methods runs, all three are false and
    /// ApplyColor changes nothing.
    /// </summary>
    bool isfoulline;
    bool iscombinedline;
    bool isstormline;

    MessagePromptScript prompt;

    // KEYS
    const string FoulColorKey = "FoulColor";
    const string CombinedColorKey = "CombinedColor";
    const string StormColorKey = "StormColor";

    private void Start()
    {
        // Colours are compared as hex strings, which round each channel to 8 bits. A saved colour
        // equal to the default at that precision leaves the reset button disabled.
        if (PlayerPrefs.HasKey(FoulColorKey))
        {
            FoulLine = GetSavedColor(FoulColorKey);
            string col = GetColString(FoulLine);
            string def = GetColString(DefaultFoul);
            if (col == def)
            {
                ResetFoulButton.interactable = false;
            }
            else
            {
                ResetFoulButton.interactable = true;
            }

        }
        else { FoulLine = DefaultFoul; 
            ResetFoulButton.interactable = false;
        }
        if (PlayerPrefs.HasKey(CombinedColorKey))
        {
            CombinedLine = GetSavedColor(CombinedColorKey);
            string col = GetColString(CombinedLine);
            string def = GetColString(DefaultCombined);
            if (col == def)
            {
                ResetCombinedButton.interactable = false;
            }
            else
            {
                ResetCombinedButton.interactable = true;
            }
        }
        else 
        { 
            CombinedLine = DefaultCombined; 
            ResetCombinedButton.interactable = false; 
        }
        if (PlayerPrefs.HasKey(StormColorKey))
        {
            StormLine = GetSavedColor(StormColorKey);
            string col = GetColString(StormLine);
            string def = GetColString(DefaultStorm);
            if (col == def)
            {
                ResetStormButton.interactable = false;
            }
            else 
            { 
                ResetStormButton.interactable = true; 
            }

        }
        else { StormLine = DefaultStorm; ResetStormButton.interactable = false; }

        // Save-as-default buttons start disabled because nothing has changed since loading;
        // ApplyColor and the Revert methods enable them.
        FoulDefaultBttn.interactable = false;
        StormDefaultBttn.interactable = false;
        CombinedDefaultBttn.interactable = false;

        // Pushes the loaded colours to the swatches, the icons and the tool before any edit is
        // made.
        ApplyFoulLineCol();
        ApplyCombinedLineCol();
        ApplyStormLineCol();

        prompt = FindFirstObjectByType<MessagePromptScript>();
    }

    /// <summary>
    /// Called once the picker has a colour. It copies colorSelector.selectedCol into whichever line
    /// the flags mark and enables that line's save and reset buttons.
    /// </summary>
    public void ApplyColor()
    {
        if (isfoulline)
        {
            FoulLine = colorSelector.selectedCol;
            ApplyFoulLineCol();
            FoulDefaultBttn.interactable = true;
            ResetFoulButton.interactable = true;
        }

        if (isstormline)
        {
            StormLine = colorSelector.selectedCol;
            ApplyStormLineCol();
            StormDefaultBttn.interactable = true;
            ResetStormButton.interactable = true;
        }
        if (iscombinedline)
        {
            CombinedLine = colorSelector.selectedCol;
            ApplyCombinedLineCol();
            CombinedDefaultBttn.interactable = true;
            ResetCombinedButton.interactable = true;
        }
    }

    /// <summary>
    /// Highlighted and disabled states use the same colour at 0.7 alpha, while normal and selected
    /// states use it unchanged. For example, red (1,0,0,1) shows as (1,0,0,0.7) when highlighted.
    /// </summary>
    void ApplyFoulLineCol()
    {
        Color targetcol = FoulLine;
        targetcol.a = 0.7f;
        colblock = FoulLineColorBttn.colors;

        colblock.normalColor = FoulLine;
        colblock.highlightedColor = targetcol;
        colblock.selectedColor = FoulLine;
        colblock.disabledColor = targetcol;

        FoulLineColorBttn.colors = colblock;
        FoulLineIcon.color = FoulLine;

        // The tool's colour is set only when a DrainageTool exists in the scene; without one, only
        // the swatch and icon change.
        DrainageTool tool = FindFirstObjectByType<DrainageTool>();
        if (tool != null)
        {
            tool.FoulColour = FoulLine;
        }
    }

    /// <summary>
    /// Same scheme as ApplyFoulLineCol, applied to the combined swatch, icon and tool colour.
    /// </summary>
    void ApplyCombinedLineCol()
    {

        Color targetcol = CombinedLine;
        targetcol.a = 0.7f;
        colblock = CombinedLineColorBttn.colors;

        colblock.normalColor = CombinedLine;
        colblock.highlightedColor = targetcol;
        colblock.selectedColor = CombinedLine;
        colblock.disabledColor = targetcol;

        CombinedLineColorBttn.colors = colblock;

        CombinedLineIcon.color = CombinedLine;

        DrainageTool tool = FindFirstObjectByType<DrainageTool>();
        if (tool != null)
        {
            tool.CombinedColour = CombinedLine;
        }
    }
    /// <summary>
    /// Same scheme as ApplyFoulLineCol, applied to the storm swatch, icon and tool colour.
    /// </summary>
    void ApplyStormLineCol()
    {

        Color targetcol = StormLine;
        targetcol.a = 0.7f;
        colblock = StormLineColorBttn.colors;

        colblock.normalColor = StormLine;
        colblock.highlightedColor = targetcol;
        colblock.selectedColor = StormLine;
        colblock.disabledColor = targetcol;

        StormLineColorBttn.colors = colblock;

        StormLineIcon.color = StormLine;

        DrainageTool tool = FindFirstObjectByType<DrainageTool>();
        if (tool != null)
        {
            tool.StormColour = StormLine;
        }
    }

    /// <summary>
    /// Marks the foul line as the one being edited, then opens the picker at this object's
    /// position, seeded with the current foul colour.
    /// </summary>
    public void SetFoulLineCol()
    {
        isfoulline = true;
        iscombinedline = false;
        isstormline = false;
        colorSelector.OpenColorPicker(transform.position, FoulLine);
    }
    public void SetCombinedLineCol()
    {

        isfoulline = false;
        iscombinedline = true;
        isstormline = false;
        colorSelector.OpenColorPicker(transform.position, CombinedLine);
    }
    public void SetStormLineCol()
    {

        isfoulline = false;
        iscombinedline = false;
        isstormline = true;
        colorSelector.OpenColorPicker(transform.position, StormLine);
    }

    /// <summary>
    /// Stores the current foul colour, not DefaultFoul, under its key and writes PlayerPrefs to
    /// disk, so the next Start loads it. The button stays disabled until another edit.
    /// </summary>
    public void SetDefaultFoulLine()
    {
        string col = ColorUtility.ToHtmlStringRGBA(FoulLine);
        PlayerPrefs.SetString(FoulColorKey, col);
        PlayerPrefs.Save();
        prompt.SendPrompt("Foul Color Saved", true);
        FoulDefaultBttn.interactable = false;
    }
    /// <summary>
    /// Same as SetDefaultFoulLine, for the combined colour and its key.
    /// </summary>
    public void SetDefaultCombinedLine()
    {
        string col = ColorUtility.ToHtmlStringRGBA(CombinedLine);
        PlayerPrefs.SetString(CombinedColorKey, col);
        PlayerPrefs.Save();
        prompt.SendPrompt("Combined Color Saved", true);
        CombinedDefaultBttn.interactable = false;
    }
    /// <summary>
    /// Same as SetDefaultFoulLine, for the storm colour and its key.
    /// </summary>
    public void SetDefaultStormLine()
    {
        string col = ColorUtility.ToHtmlStringRGBA(StormLine);
        PlayerPrefs.SetString(StormColorKey, col);
        PlayerPrefs.Save();
        prompt.SendPrompt("Storm Color Saved", true);
        StormDefaultBttn.interactable = false;

    }

    /// <summary>
    /// Restores the Inspector default, refreshes the swatch and tool, and disables reset. Saving is
    /// enabled unless the stored colour already equals the default; unlike Start, this compares
    /// Color values directly rather than hex strings.
    /// </summary>
    public void RevertFoulLine()
    {
        FoulLine = DefaultFoul;
        ApplyFoulLineCol();
        DrainageTool tool = FindFirstObjectByType<DrainageTool>();
        if (tool != null)
        {
            tool.FoulColour = FoulLine;
        }
        prompt.SendPrompt("Foul Color Reverted", true);

        FoulDefaultBttn.interactable = true;
        ResetFoulButton.interactable = false;

        Color savedcol = GetSavedColor(FoulColorKey);
         if (DefaultFoul == savedcol)
        {
            Debug.Log("Is Same As Default!");
            FoulDefaultBttn.interactable = false;
        }

    }
    /// <summary>
    /// Same sequence as RevertFoulLine, using the combined default and key.
    /// </summary>
    public void RevertCombinedLine()
    {
        CombinedLine = DefaultCombined;
        ApplyCombinedLineCol();
        DrainageTool tool = FindFirstObjectByType<DrainageTool>();
        if (tool != null)
        {
            tool.CombinedColour = CombinedLine;
        }
        prompt.SendPrompt("Combined Color Reverted", true);

        CombinedDefaultBttn.interactable = true;
        ResetCombinedButton.interactable = false;

        Color savedcol = GetSavedColor(CombinedColorKey);
        if (DefaultCombined == savedcol)
        {
            Debug.Log("Is Same As Default!");
            CombinedDefaultBttn.interactable = false;
        }
    }
    /// <summary>
    /// Same sequence as RevertFoulLine, using the storm default and key.
    /// </summary>
    public void RevertStormLine()
    {
        StormLine = DefaultStorm;
        ApplyStormLineCol();
        DrainageTool tool = FindFirstObjectByType<DrainageTool>();
        if (tool != null)
        {
            tool.StormColour = StormLine;
        }
        prompt.SendPrompt("Storm Color Reverted", true);

        StormDefaultBttn.interactable = true;
        ResetStormButton.interactable = false;

        Color savedcol = GetSavedColor(StormColorKey);
        if (DefaultStorm == savedcol)
        {
            Debug.Log("Is Same As Default!");
            StormDefaultBttn.interactable = false;
        }
    }

    /// <summary>
    /// Prepends '#' to the stored hex string so that TryParseHtmlString accepts it. The parse
    /// result is not checked; the out colour is returned either way.
    /// </summary>
    Color GetSavedColor(string key)
    {
        string loadedhex = PlayerPrefs.GetString(key);
        ColorUtility.TryParseHtmlString("#" + loadedhex, out Color col);
        return col;
    }

    string GetColString(Color col)
    {
        return ColorUtility.ToHtmlStringRGBA(col);
    }

    /// <summary>
    /// Recolours every child of the tool's lineparent according to its lineController flags. Each
    /// child must carry a lineController. The checks run foul, storm, combined in that order, so a
    /// line with several flags ends in the last match; for example, Foul and Combined both set
    /// gives CombinedLine. Nothing happens without a DrainageTool.
    /// </summary>
    public void ApplyToProject()
    {
        DrainageTool tool = FindFirstObjectByType<DrainageTool>();
        if(tool != null)
        {
            foreach(Transform line in tool.lineparent.transform)
            {
                lineController lc = line.GetComponent<lineController>();
                if (lc.Foul) 
                {
                    lc.ThisLineRenderer.startColor = FoulLine;
                    lc.ThisLineRenderer.endColor = FoulLine;
                }
                if (lc.Storm)
                {
                    lc.ThisLineRenderer.startColor = StormLine;
                    lc.ThisLineRenderer.endColor = StormLine;
                }
                if (lc.Combined)
                {
                    lc.ThisLineRenderer.startColor = CombinedLine;
                    lc.ThisLineRenderer.endColor = CombinedLine;
                }
            }
        }
    }

}

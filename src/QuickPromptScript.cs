/*
 * Places floating action prompts and their delayed tooltips. A chamber gets Add Branch and Chamber
 * Properties prompts at its screen position, and a line gets Line Properties at the mouse, each
 * shifted through its pivot by a zoom-based amount. The hover handlers share one ishovering flag
 * and one set of coroutines. Entering a button cancels any pending tooltip, shows its own after
 * half a second and writes a help line that the matching exit clears.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class QuickPromptScript : MonoBehaviour
{
    [Header("Prompts")]
    public GameObject AddBranchPrompt;
    public GameObject ChamberPropertiesPrompt;
    public GameObject LinePropertiesPrompt;

    [Header("Tool Tips")]
    public GameObject AddBranchToolTip;
    public GameObject ChamberPropertiesToolTip;
    public GameObject LinePropertiesToolTip;
    HelperTextScript helptext;

    /// <summary>
    /// Shared by all three buttons. ShowToolTipLater reads it when its wait ends.
    /// </summary>
    private bool ishovering;    
    public void Start()
    {
        helptext = FindFirstObjectByType<HelperTextScript>();
    }
    
    public void InitChamberPrompts(Vector3 ChamberPos, float currentZoom)
    {
        SetAllToolTipsFalse();
        // Converts world to screen with Z zeroed, because the prompts are positioned by screen
        // coordinates.
        Vector3 screenPosition = Camera.main.WorldToScreenPoint(ChamberPos);
        screenPosition.z = 0f;

        // Convert the normalized zoom to the range between 1 and 3
        float pivotY = 3f - Mathf.Pow((currentZoom - 50f) / (1000f - 50f), 0.1f) * 2f;

        // Clamp the value between 1.5 and 3
        pivotY = Mathf.Clamp(pivotY, 1.5f, 3);

        // pivotY = 3 − 2·t^0.1 with t = (zoom − 50) / 950. Zoom 50 gives 3 and zoom 100 about 1.5, so
        // most zooms hit the 1.5 floor. Expects zoom within 50–1000.
        RectTransform rectTransformAddBranch = AddBranchPrompt.GetComponent<RectTransform>();
        RectTransform rectTransformChamberProperties = ChamberPropertiesPrompt.GetComponent<RectTransform>();

        // Store the original pivot values to preserve the X value
        rectTransformAddBranch.pivot = new Vector2(rectTransformAddBranch.pivot.x, pivotY);
        // A pivot y above 1 puts the prompt below the placed point, with its top (pivotY − 1) rect
        // heights under it. This prompt sits a further 0.75 of its height lower.
        rectTransformChamberProperties.pivot = new Vector2(rectTransformChamberProperties.pivot.x, pivotY + 0.75f);

        AddBranchPrompt.SetActive(true);
        ChamberPropertiesPrompt.SetActive(true);
        // Both prompts sit on the same point, and only their pivots separate them on screen.
        AddBranchPrompt.transform.position = screenPosition;
        ChamberPropertiesPrompt.transform.position = screenPosition;
    }

    /// <summary>
    /// Uses the same pivot rule as InitChamberPrompts, but is anchored at the mouse and has one
    /// prompt, so there is no extra offset.
    /// </summary>
    public void InitLinePrompt(float currentZoom)
    {
        SetAllToolTipsFalse();
        Vector3 screenPosition = Input.mousePosition;
        screenPosition.z = 0f;

        // Convert the normalized zoom to the range between 1 and 3
        float pivotY = 3f - Mathf.Pow((currentZoom - 50f) / (1000f - 50f), 0.1f) * 2f;

        // Clamp the value between 1.5 and 3
        pivotY = Mathf.Clamp(pivotY, 1.5f, 3);

        RectTransform rectTransformLineProperties = LinePropertiesPrompt.GetComponent<RectTransform>();

        rectTransformLineProperties.pivot = new Vector2(rectTransformLineProperties.pivot.x, pivotY);

        LinePropertiesPrompt.SetActive(true);
        LinePropertiesPrompt.transform.position = screenPosition;
    }

    public void AddBranchHover()
    {
        // Stops any tooltip still waiting from an earlier hover, so only the latest button's
        // tooltip can appear.
        StopAllCoroutines();
        ishovering = true;
        SetAllToolTipsFalse();
        StartCoroutine(ShowToolTipLater(AddBranchToolTip));
        helptext.AddHelpText(new KeyValuePair<Sprite, string>(helptext.LeftMouseButton, "[Add New Line]"));

    }

    public void AddBranchHoverExit()
    {
        // Clearing the flag stops a pending tooltip from showing when its wait ends.
        ishovering = false;
        AddBranchToolTip.SetActive(false);
        helptext.ClearHelpTexts();
    }
    public void ChamberPropertiesHover()
    {
        StopAllCoroutines();
        ishovering = true;
        SetAllToolTipsFalse();
        StartCoroutine(ShowToolTipLater(ChamberPropertiesToolTip));
        helptext.AddHelpText(new KeyValuePair<Sprite, string>(helptext.LeftMouseButton, "[Chamber Properties]"));
    }

    public void ChamberPropertiesHoverExit()
    {
        ishovering = false;
        ChamberPropertiesToolTip.SetActive(false);
        helptext.ClearHelpTexts();
    }

    public void LinePromptHover()
    {
        StopAllCoroutines();
        ishovering = true;
        SetAllToolTipsFalse();
        StartCoroutine(ShowToolTipLater(LinePropertiesToolTip));
        helptext.AddHelpText(new KeyValuePair<Sprite, string>(helptext.LeftMouseButton, "[Line Properties]"));

    }

    public void LinePromptHoverExit()
    {
        ishovering = false;
        LinePropertiesToolTip.SetActive(false);
        helptext.ClearHelpTexts();
    }

    /// <summary>
    /// Hides every prompt and tooltip but leaves the help text as it is.
    /// </summary>
    public void HideAllPrompts()
    {
        SetAllToolTipsFalse();
        AddBranchPrompt.SetActive(false);
        ChamberPropertiesPrompt.SetActive(false);
        LinePropertiesPrompt.SetActive(false);
    }

    /// <summary>
    /// Shows the tooltip after 0.5 s, but only if a button is still hovered at that point.
    /// </summary>
    private IEnumerator ShowToolTipLater(GameObject tooltip)
    {
        yield return new WaitForSeconds(0.5f);
        if (ishovering)
        {
            tooltip.SetActive(true);
        }
    }

    private void SetAllToolTipsFalse()
    {
        AddBranchToolTip.SetActive(false);
        ChamberPropertiesToolTip.SetActive(false);
        LinePropertiesToolTip.SetActive(false);
    }

}

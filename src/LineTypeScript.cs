/*
 * Keeps a four-way line style choice (default, dashed, dotted, dash-dot) in sync between a
 * drop-down UI and a line's lineController. GetLineType copies a line's flags into this script and
 * updates the drop-down. SetLineType records the option the user clicked and calls
 * PropertiesManager.ChangeLineSegmentType. ChangeLineType writes the stored flags back to a line
 * and gives its renderer a matching material. GetLineType and SetLineType show the chosen style on
 * CurrentLineType and hide its option, so the list offers only the other styles.
 */
using UnityEngine;
using UnityEngine.UI;

public class LineTypeScript : MonoBehaviour
{
    // line type selection
    public Image CurrentLineType;

    [Header("Type objs")]
    public GameObject DefaultType;
    public GameObject DashedType;
    public GameObject DottedType;
    public GameObject DashDottedType;

    [Header("Sprites")]
    public Sprite DefaultSprite;
    public Sprite DashedSprite;
    public Sprite DotteddSprite;
    public Sprite DashDotteddSprite;

    [Header("Line Type")]
    public bool isDefault;
    public bool isDashed;
    public bool isDotted;
    public bool isDashDot;

    [Header("")]
    public PropertiesManager propertiesManager;

    [Header("Line Type Materials")]
    public Material DefaultLine;
    public Material DashedLine;
    public Material DottedLine;
    public Material DashDotLine;

    [Header("")]
    public GameObject ScrollView;

    public void GetLineType(lineController lc)
    {
        if (lc.gameObject != null) {
            // The checks are separate ifs, so if the line has several flags set, the last match
            // wins and dash-dot takes precedence.
            if (lc.isDefault)
            {
                isDefault = true;
                isDashed = false;
                isDotted = false;
                isDashDot = false;

                CurrentLineType.sprite = DefaultSprite;

                DefaultType.gameObject.SetActive(false);
                DashedType.gameObject.SetActive(true);
                DottedType.gameObject.SetActive(true);
                DashDottedType.gameObject.SetActive(true);

            }
            if (lc.isDashed)
            {
                isDefault = false;
                isDashed = true;
                isDotted = false;
                isDashDot = false;

                CurrentLineType.sprite = DashedSprite;

                DefaultType.gameObject.SetActive(true);
                DashedType.gameObject.SetActive(false);
                DottedType.gameObject.SetActive(true);
                DashDottedType.gameObject.SetActive(true);
            }
            if (lc.isDotted)
            {
                isDefault = false;
                isDashed = false;
                isDotted = true;
                isDashDot = false;

                CurrentLineType.sprite = DotteddSprite;

                DefaultType.gameObject.SetActive(true);
                DashedType.gameObject.SetActive(true);
                DottedType.gameObject.SetActive(false);
                DashDottedType.gameObject.SetActive(true);
            }
            if (lc.isDashDot)
            {
                isDefault = false;
                isDashed = false;
                isDotted = false;
                isDashDot = true;

                CurrentLineType.sprite = DashDotteddSprite;

                DefaultType.gameObject.SetActive(true);
                DashedType.gameObject.SetActive(true);
                DottedType.gameObject.SetActive(true);
                DashDottedType.gameObject.SetActive(false);
            }
        }
    }

    public void SetLineType(Image line)
    {
        // determining the selected line
        if (line.transform.parent.gameObject.name == "Default.Line")
        {
            isDefault = true;
            isDashed = false;
            isDotted = false;
            isDashDot = false;

            CurrentLineType.sprite = DefaultSprite;
        }
        // determining the selected line
        if (line.transform.parent.gameObject.name == "Dashed.Line")
        {
            isDefault = false;
            isDashed = true;
            isDotted = false;
            isDashDot = false;

            CurrentLineType.sprite = DashedSprite;
        }
        // determining the selected line
        if (line.transform.parent.gameObject.name == "Dotted.Line")
        {
            isDefault = false;
            isDashed = false;
            isDotted = true;
            isDashDot = false;

            CurrentLineType.sprite = DotteddSprite;
        }
        // determining the selected line
        if (line.transform.parent.gameObject.name == "DashDot.Line")
        {
            isDefault = false;
            isDashed = false;
            isDotted = false;
            isDashDot = true;

            CurrentLineType.sprite = DashDotteddSprite;
        }

        line.transform.parent.gameObject.SetActive(false);

        // Re-enables the other options after the chosen one is hidden.
        ShowLineTypesExcept(line.transform.parent.gameObject);

        propertiesManager.ChangeLineSegmentType();
    }

    void ShowLineTypesExcept(GameObject linetype)
    {
        // Without includeInactive, this finds the ScrollRect only while the drop-down is active;
        // otherwise nothing is re-enabled.
        ScrollRect ScrollContent = gameObject.transform.GetComponentInChildren<ScrollRect>();
        if (ScrollContent != null)
        {
            foreach (Transform child in ScrollContent.content.transform)
            {
                // Options are compared by name, so any other child sharing the chosen name is not
                // re-enabled either.
                if (child.gameObject.name != linetype.gameObject.name)
                {
                    child.gameObject.SetActive(true);
                }
            }
        }
    }

    public void ChangeLineType(lineController lc)
    {
        Material newMat;
        // The else-if chain gives Default the highest priority, the opposite of GetLineType; with
        // no flag set, the line is left unchanged.
        if (isDefault)
        {
            // Copying the template gives each line its own material, so setting the emission
            // colour does not alter the shared asset.
            newMat = new Material(DefaultLine);
            lc.isDefault = true;
            lc.isDashed = false;
            lc.isDotted = false;
            lc.isDashDot = false;
        }
        else if (isDashed)
        {
            newMat = new Material(DashedLine);
            lc.isDefault = false;
            lc.isDashed = true;
            lc.isDotted = false;
            lc.isDashDot = false;
        }
        else if (isDotted)
        {
            newMat = new Material(DottedLine);
            lc.isDefault = false;
            lc.isDashed = false;
            lc.isDotted = true;
            lc.isDashDot = false;
        }
        else if (isDashDot)
        {
            newMat = new Material(DashDotLine);
            lc.isDefault = false;
            lc.isDashed = false;
            lc.isDotted = false;
            lc.isDashDot = true;
        }
        else return;
        newMat.SetColor("_EmissionColor", lc.ThisLineRenderer.startColor);
        // Emission is tinted with the renderer's start colour and switched on through the
        // _EMISSION keyword for the copied material only.
        newMat.EnableKeyword("_EMISSION");
        lc.ThisLineRenderer.material = newMat;
    }

    public void LineTypeDropDown()
    {
        if (ScrollView.gameObject.activeSelf)
        {
            ScrollView.gameObject.SetActive(false);
        }
        else
        {
            ScrollView.gameObject.SetActive(true);
        }
    }
}

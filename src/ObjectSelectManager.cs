using System.Collections;
using UnityEngine;

/// <summary>
/// Holds the single selected object and a hidden clone for Ctrl+D duplicate.
/// </summary>
public class ObjectSelectManager : MonoBehaviour
{
    [Header("Currently Selected")]
    public GameObject Selected;
    public GameObject CopyTarget;

    private string ObjectName;

    GridManager grid;
    MessagePromptScript prompt;

    // Start is called once before the first execution of Update after the MonoBehaviour is created
    void Start()
    {
        grid = FindFirstObjectByType<GridManager>();
        prompt = FindFirstObjectByType<MessagePromptScript>();
    }

    /// <summary>
    /// Picking a new target discards any pending copy, so a paste never brings back an older item.
    /// </summary>
    public void SetTarget(GameObject target)
    {
        if (target != null)
        {
            Selected = target;

            if (CopyTarget != null)
            {
                Destroy(CopyTarget.gameObject);
                CopyTarget = null;
            }
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (Input.GetKey(KeyCode.RightControl) || Input.GetKey(KeyCode.LeftControl))
        {
            if (Input.GetKeyDown(KeyCode.D))
            {
                StartCoroutine(PasteObject());
            }
        }
    }

    /// <summary>
    /// Duplicate always copies first, then pastes 0.2 s later.
    /// </summary>
    IEnumerator PasteObject()
    {
        Copy();
        yield return new WaitForSeconds(0.2f);
        Past();
    }

    private void Copy()
    {
        // Chambers are never copied, and a paste then finds no CopyTarget.
        if (Selected != null && Selected.gameObject.tag != "Chamber")
        {
            if (CopyTarget != null)
            {
                Destroy(CopyTarget);
            }
            ObjectName = Selected.name;
            CopyTarget = Instantiate(Selected, Selected.transform.localPosition, Selected.transform.rotation, Selected.gameObject.transform.parent.transform);
            CopyTarget.transform.localPosition = Selected.transform.localPosition;
            // The clone stays inactive under the same parent and serves as the template for paste.
            CopyTarget.SetActive(false);
            prompt.SendPrompt(Selected.name + " Copied", true);
        }
    }

    private void Past()
    {
        if (CopyTarget != null)
        {
            GameObject obj = Instantiate(CopyTarget, CopyTarget.transform.localPosition, Quaternion.identity, CopyTarget.gameObject.transform.parent.transform);
            Vector3 position = CopyTarget.transform.localPosition;
            position.z = 0;           
            obj.name = ObjectName;
            obj.transform.rotation = CopyTarget.transform.rotation;

            prompt.SendPrompt(obj.name + " Pasted", true);
            
            // Set Active
            obj.SetActive(true);

            // The pivot is set to the top-left before placing at the cursor so the cursor marks
            // that corner; the item is then shifted and the pivot set back to the centre.
            if (obj.gameObject.tag == "Shape" || obj.gameObject.tag == "TextBox")
            {
                // Update pivot points
                obj.gameObject.GetComponent<RectTransform>().pivot = new Vector2(0f, 1f);
                obj.transform.localPosition = grid.cursor.transform.localPosition;
                AdjustForPivotChange(obj.gameObject.GetComponent<RectTransform>().pivot.x, obj.gameObject.GetComponent<RectTransform>().pivot.y, obj.gameObject.GetComponent<RectTransform>());
                obj.gameObject.GetComponent<RectTransform>().pivot = new Vector2(0.5f, 0.5f);
            }

            else if (obj.gameObject.tag == "Asset" || obj.gameObject.tag == "Road")
            {
                obj.transform.localPosition = grid.cursor.transform.localPosition;
            }

            else if (obj.gameObject.tag == "Plot")
            {
                // The first assignment is overwritten at once, so plots land at the cursor.
                obj.transform.localPosition = position;
                obj.transform.localPosition = grid.cursor.transform.localPosition;
            }
        }
    }

    /// <summary>
    /// Moves the rect by its half size per unit of pivot offset, scaled and rotated; a pivot of
    /// (0,1) on 100 by 40 shifts by (50,-20) before rotation.
    /// </summary>
    void AdjustForPivotChange(float anchorX, float anchorY, RectTransform rect)
    {
        Vector2 pivotOffset = new Vector2(.5f - anchorX, .5f - anchorY);
        Vector3 adjustment = new Vector3(pivotOffset.x * rect.rect.width * rect.localScale.x, pivotOffset.y * rect.rect.height * rect.localScale.y, 0f);
        // Rotation is taken from the rect itself, so a rotated item turns its offset with it.
        adjustment = Quaternion.Euler(0f, 0f, rect.eulerAngles.z) * adjustment;

        rect.position += adjustment;
    }
}

/*
 * Duplicates the currently selected scene object when Ctrl+D is pressed. SetTarget records the
 * object to copy, and Update starts a coroutine that first makes a hidden clone of it under the
 * same parent, waits 0.2 seconds, then instantiates a visible copy from that hidden clone and
 * moves it to the grid cursor. The hidden clone stays in CopyTarget as the template until the next
 * copy or a new target replaces it.
 */
using System.Collections;
using UnityEngine;

public class ObjectSelectManager : MonoBehaviour
{
    [Header("Currently Selected")]
    public GameObject Selected;
    /// <summary>
    /// Inactive clone kept as the paste template; Paste builds each visible copy from it.
    /// </summary>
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

    public void SetTarget(GameObject target)
    {
        if (target != null)
        {
            Selected = target;

            // A new target discards the template built from the old one.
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
                StartCoroutine(DuplicateSelected());
            }
        }
    }

    IEnumerator DuplicateSelected()
    {
        Copy();
        // Paste runs 0.2 seconds after Copy, so the two prompts are sent one after the other.
        yield return new WaitForSeconds(0.2f);
        Paste();
    }

    private void Copy()
    {
        // Chamber objects are never copied; if nothing is copied, Paste still uses any template
        // left from an earlier copy.
        if (Selected != null && Selected.gameObject.tag != "Chamber")
        {
            if (CopyTarget != null)
            {
                Destroy(CopyTarget);
            }
            ObjectName = Selected.name;
            CopyTarget = Instantiate(Selected, Selected.transform.localPosition, Selected.transform.rotation, Selected.gameObject.transform.parent.transform);
            CopyTarget.transform.localPosition = Selected.transform.localPosition;
            // Hidden so the template itself is not seen; copies made from it also start inactive
            // until Paste activates them.
            CopyTarget.SetActive(false);
            prompt.SendPrompt(Selected.name + " Copied", true);
        }
    }

    private void Paste()
    {
        if (CopyTarget != null)
        {
            GameObject pasted = Instantiate(CopyTarget, CopyTarget.transform.localPosition, Quaternion.identity, CopyTarget.gameObject.transform.parent.transform);
            Vector3 position = CopyTarget.transform.localPosition;
            position.z = 0;           
            // Restores the source name, since Instantiate names the copy after the template with a
            // suffix.
            pasted.name = ObjectName;
            pasted.transform.rotation = CopyTarget.transform.rotation;

            prompt.SendPrompt(pasted.name + " Pasted", true);
            
            // Set Active
            pasted.SetActive(true);

            if (pasted.gameObject.tag == "Shape" || pasted.gameObject.tag == "TextBox")
            {
                // Update pivot points
                pasted.gameObject.GetComponent<RectTransform>().pivot = new Vector2(0f, 1f);
                pasted.transform.localPosition = grid.cursor.transform.localPosition;
                // Example: a 100 by 40 rect at scale 1, no rotation, pivot (0,1) gets moved by
                // (50,-20); after the pivot is reset to the centre below, the centre sits 50 right
                // and 20 down of the cursor, so the top-left corner lands on the cursor.
                AdjustForPivotChange(pasted.gameObject.GetComponent<RectTransform>().pivot.x, pasted.gameObject.GetComponent<RectTransform>().pivot.y, pasted.gameObject.GetComponent<RectTransform>());
                pasted.gameObject.GetComponent<RectTransform>().pivot = new Vector2(0.5f, 0.5f);
            }

            else if (pasted.gameObject.tag == "Asset" || pasted.gameObject.tag == "Road")
            {
                pasted.transform.localPosition = grid.cursor.transform.localPosition;
            }

            else if (pasted.gameObject.tag == "Plot")
            {
                pasted.transform.localPosition = position;
                pasted.transform.localPosition = grid.cursor.transform.localPosition;
            }
        }
    }

    /// <summary>
    /// Moves the rect's world position by the distance from the given pivot to the centre, scaled
    /// by the rect's size and local scale and turned by its z rotation.
    /// </summary>
    void AdjustForPivotChange(float pivotX, float pivotY, RectTransform rect)
    {
        Vector2 pivotOffset = new Vector2(.5f - pivotX, .5f - pivotY);
        Vector3 adjustment = new Vector3(pivotOffset.x * rect.rect.width * rect.localScale.x, pivotOffset.y * rect.rect.height * rect.localScale.y, 0f);
        // Rotation is taken from the rect itself, so a rotated item turns its offset with it.
        adjustment = Quaternion.Euler(0f, 0f, rect.eulerAngles.z) * adjustment;

        rect.position += adjustment;
    }
}

/*
 * Lets the user rotate this UI object by dragging a ring around it, snapping to 15° steps, or to
 * 1° while Shift is held. EnableRotate shows the ring and sizes it from the object and the current
 * pan zoom. RotateHover and RotateDrag claim PanScript.InteractingObj for this object, and
 * RotateDrop and RotateHoverExit release it. While rotatedragging is set, Update turns the object
 * toward the mouse each frame and shows the angle on the message prompt and the cursor. The ring's
 * Image stays hidden at rest, and its alpha marks the idle, hover and drag states.
 */
using UnityEngine;

public class RotationScript : MonoBehaviour
{
    [Header("RotationUI")]
    public GameObject RotatePrompt;
    public GameObject rotateArea;
    public GameObject Button;

    [Header("Data")]
    public bool isHovering;
    public bool isDragging;

    private Quaternion targetRotation;

    private UnityEngine.UI.Image RotateShell;

    private bool rotatedragging;

    float prevRotation;

    ShapeTool shapeTool;
    HelperTextScript helpText;
    ActionManager actionManager;
    PanScript panScript;
    MessagePromptScript messagePrompt;
    CursorManager cursorManager;


    /// <summary>
    /// The other handlers use the managers found here and RotateShell, so Start must run first;
    /// RotatePrompt must carry a UI Image.
    /// </summary>
    public void Start()
    {
        shapeTool = FindFirstObjectByType<ShapeTool>();
        helpText = FindFirstObjectByType<HelperTextScript>();
        actionManager = FindFirstObjectByType<ActionManager>();
        panScript = FindFirstObjectByType<PanScript>();
        messagePrompt = FindFirstObjectByType<MessagePromptScript>();
        cursorManager = FindFirstObjectByType<CursorManager>();

        RotateShell = RotatePrompt.GetComponent<UnityEngine.UI.Image>();
        RotateShell.enabled = false; 
        targetRotation = transform.rotation;
        SetShellOpacity(0.2f);

    }

    public void Update()
    {
        if (rotatedragging)
        {
            Vector3 mouseWorldPos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
            mouseWorldPos.z = 0f;

            Vector3 direction = mouseWorldPos - transform.position;

            float angle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;
            // Atan2 measures from +x, so subtracting 90 makes 0° mean the mouse is straight above
            // the object, turning its up axis toward the pointer; a mouse directly to the right
            // gives 0 - 90 = -90.
            angle = angle - 90f;

            float intervalSize = 15f;
            if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
            {
                intervalSize = 1f; 
            }

            // Snaps to the nearest step: 37° / 15 = 2.47, which rounds to 2, giving 30°.
            // DeltaAngle wraps the range of -270..90 into -180..180, so -255 becomes 105, and the
            // final Round removes float error.
            float newRotation = Mathf.Round(angle / intervalSize) * intervalSize;
            newRotation = Mathf.DeltaAngle(0f, newRotation);
            newRotation = Mathf.Round(newRotation);

            targetRotation = Quaternion.Euler(new Vector3(0, 0, newRotation));
            transform.rotation = targetRotation;
            // The ring turns with the object, while the button is reset to zero world rotation so
            // it stays upright.
            rotateArea.gameObject.transform.rotation = transform.rotation;
            Button.transform.rotation = Quaternion.Euler(0, 0, 0);

            // The angle is shown negated, so a clockwise turn (negative z) reads as a positive
            // number of degrees.
            string promptString = Mathf.RoundToInt(newRotation * -1).ToString() + "°";
            messagePrompt.SendPrompt(promptString, true );

            cursorManager.RotateCursor(newRotation);

        }
    }

    public void EnableRotate()
    {
        RotatePrompt.SetActive(true);
        // Lines the ring up with the object's current z rotation before it is shown.
        rotateArea.transform.rotation = Quaternion.Euler(0, 0, gameObject.transform.rotation.eulerAngles.z);
        SetHeight();
    }

    public void DisableRotate()
    {
        RotatePrompt.SetActive(false);
    }

    public void RotateDrag()
    {
        prevRotation = gameObject.transform.rotation.eulerAngles.z;

        // Claims the pan lock for the whole drag; RotateHoverExit leaves it in place while
        // isDragging is set.
        panScript.InteractingObj = gameObject;
        isDragging = true;
        rotatedragging = true;
        RotateShell.enabled = true;
        SetShellOpacity(0.4f);

        // Only the Shift hint is shown during a drag; RotateHover skips its own hint while
        // dragging.
        helpText.AddHelpText(new(helpText.Shift, "[Smooth Rotate]"));
    }

    public void RotateDrop()
    {
        isDragging = false;
        // Releases the lock only if this object still holds it, so a lock taken by another object
        // is left alone.
        if (panScript.InteractingObj == gameObject)
        {
            panScript.InteractingObj = null;
        }

        rotatedragging = false;
        SetShellOpacity(0.2f);
        RotateShell.enabled = false;
        messagePrompt.ClearPrompt();
        helpText.ClearHelpTexts();
        cursorManager.Default();
    }

    public void RotateHover()
    {
        panScript.InteractingObj = gameObject;

        isHovering = true;
        SetShellOpacity(0.5f);

        if (!isDragging)
            helpText.AddHelpText(new(helpText.LeftMouseButton, "[Rotate]"));
    }

    public void RotateHoverExit()
    {
        // During a drag the pan lock is kept until the drop.
        if (panScript.InteractingObj == gameObject && !isDragging)
        {
            panScript.InteractingObj = null;
        }

        isHovering = false;
        // While dragging, the drag opacity stays until RotateDrop resets it.
        if (!rotatedragging)
            SetShellOpacity(0.2f);

        if (!isDragging)
            helpText.ClearHelpTexts();
    }

    private void SetShellOpacity(float opacity)
    {
        var col = RotateShell.color;
        col.a = opacity;
        RotateShell.color = col; 
    }

    /// <summary>
    /// Ring side is the larger of width and height, plus 20, plus zoom / 10, capped at 250. For a
    /// 100x60 object at zoom 50 that is 100 + 20 + 5 = 125. The button is then 125 / 30 + 5 / 7 ≈
    /// 4.9, clamped to between 4 and 40.
    /// </summary>
    private void SetHeight()
    {
        var size = transform.GetComponent<RectTransform>().sizeDelta;
        float maxSize = Mathf.Max(size.x, size.y);

        float margin = 20f;
        float panZoom = panScript.CurrentZoom / 10;

        float ringSize = maxSize + margin + panZoom;

        float maxSizeClamp = 250;
        ringSize = Mathf.Min(ringSize, maxSizeClamp);

        Vector2 outSize = new(ringSize, ringSize);
        RotatePrompt.GetComponent<RectTransform>().sizeDelta = outSize;

        float buttonSize = (outSize.x / 30f) + (panZoom / 7f);
        buttonSize = Mathf.Clamp(buttonSize, 4f, 40f);
        Vector2 buttonSizeDelta = new(buttonSize, buttonSize);
        Button.gameObject.GetComponent<RectTransform>().sizeDelta = buttonSizeDelta;
    }

    private void OnDestroy()
    {
        rotatedragging = false;
    }
}

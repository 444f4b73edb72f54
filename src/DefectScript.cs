using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A defect label on a pipe: Textbox holds the TMP_InputField with the text, TextBoxFill the
/// Image behind it, sized to the text as it is typed. Drainline is the pipe the label belongs to:
/// the label keeps its place along the pipe when the pipe's points move. Colours are given as
/// "#RRGGBB".
/// </summary>
public class DefectScript : MonoBehaviour
{
    [Header("Label")]
    public GameObject Textbox;
    public GameObject TextBoxFill;
    [SerializeField] private float padding = 4;

    [System.NonSerialized] public LineRenderer Drainline;
    // The label's place on the pipe (none yet: -1): the segment, how far along it (0..1) and its end points then.
    private int segment = -1;
    private float along;
    private Vector3 segmentStart;
    private Vector3 segmentEnd;

    void Start()
    {
        Textbox.GetComponent<TMP_InputField>().onValueChanged.AddListener(text => UpdateSize());
        UpdateSize();
    }

    /// <summary>
    /// When the segment's end points have moved since the last frame, the label goes to the same
    /// place along it; then its place is noted again on the nearest segment.
    /// </summary>
    void LateUpdate()
    {
        if (Drainline == null || Drainline.positionCount < 2)
            return;

        if (segment >= 0 && segment < Drainline.positionCount - 1)
        {
            Vector3 start = Drainline.GetPosition(segment);
            Vector3 end = Drainline.GetPosition(segment + 1);
            if (start != segmentStart || end != segmentEnd)
                transform.position = Vector3.Lerp(start, end, along);
        }

        float nearest = float.MaxValue;
        for (int i = 0; i < Drainline.positionCount - 1; i++)
        {
            Vector3 start = Drainline.GetPosition(i);
            Vector3 end = Drainline.GetPosition(i + 1);
            float length = Vector3.Distance(start, end);
            float t = length > 0 ? Mathf.Clamp01(Vector3.Dot(transform.position - start, end - start) / (length * length)) : 0;
            float distance = Vector3.Distance(transform.position, Vector3.Lerp(start, end, t));
            if (distance < nearest)
            {
                nearest = distance;
                segment = i;
                along = t;
                segmentStart = start;
                segmentEnd = end;
            }
        }
    }

    public string GetBoxColourAsHex()
    {
        return "#" + ColorUtility.ToHtmlStringRGB(TextBoxFill.GetComponent<Image>().color);
    }

    public string GetTextColorAsHex()
    {
        TMP_Text text = Textbox.GetComponent<TMP_InputField>().textComponent;
        return "#" + ColorUtility.ToHtmlStringRGB(text.color);
    }

    /// <summary>
    /// Fits the box and its fill to the text with padding on each side.
    /// </summary>
    public void UpdateSize()
    {
        Vector2 size = Textbox.GetComponent<TMP_InputField>().textComponent.GetPreferredValues() + new Vector2(2 * padding, 2 * padding);
        Textbox.GetComponent<RectTransform>().sizeDelta = size;
        TextBoxFill.GetComponent<RectTransform>().sizeDelta = size;
    }
}

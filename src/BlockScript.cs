/*
 * Each block is one row inside a parent TitleBlockScript, which owns the shared list of blocks and
 * their layout. Add, remove and hide requests are passed on to that parent after checks made here.
 * AdjustRow fits the row height to its content text and asks the parent to re-lay the rows when
 * the height changes. Update moves keyboard focus with Tab and Shift+Tab, first between a block's
 * header and content fields and then across blocks. It also keeps the content placeholder visible
 * only while the content is blank. Start must run first, since it caches the parent that the other
 * methods use.
 */
using System.Linq;
using TMPro;
using UnityEngine;

public class BlockScript : MonoBehaviour {
    [Header("")]
    public GameObject ManageBlockMenu;

    [Header("")]
    public TMP_InputField HeaderText;
    public TMP_InputField ContentText;
    public RectTransform rect;

    /// <summary>
    /// Found once in Start; AddBlock, RemoveBlock, the field-navigation methods, Select and
    /// Deselect all read it.
    /// </summary>
    private TitleBlockScript titleblockscript;

    public void Start() {
        titleblockscript = GetComponentInParent<TitleBlockScript>();
    }

    public void AddBlock(GameObject block) {
        // The parent list is capped at 8 entries, so a ninth add does nothing, and a null block is
        // ignored.
        if (block != null && titleblockscript.blocks.Count < 8) {
            titleblockscript.AddBlock(block);
        }
    }

    public void HideOtherPrompt(GameObject Prompt) {
        titleblockscript.HideAllExcept(Prompt);
    }

    public void RemoveBlock(GameObject block) {
        // Fewer than 2 entries means nothing is removed. With exactly 2, the removal is also
        // refused if either block is tagged "Legend". The block leaves the list before
        // repositioning so the layout no longer counts it, and it is destroyed last.
        if (titleblockscript.blocks.Count >= 2) {
            if (titleblockscript.blocks.Count == 2) {
                if (titleblockscript.blocks.Any(b => b.CompareTag("Legend"))) {
                    return;
                }
            }
            titleblockscript.blocks.Remove(block);
            titleblockscript.Repositionblocks();

            Destroy(block);
        }
    }

    public void AdjustRow() {
        float contentHeight = ContentText.textComponent.GetPreferredValues().y;
        // Preferred text height, plus one font size, plus 14 padding. For example, content 40 high
        // with font 12 gives 66. An empty field with font 10 gives 24, which the floor raises to
        // 30. The width is always set to 80.
        float totalHeight = contentHeight + ContentText.textComponent.fontSize + 14;
        float currentHeight = rect.sizeDelta.y;

        totalHeight = Mathf.Max(totalHeight, 30);

        rect.sizeDelta = new Vector2(80, totalHeight);

        RectTransform contentRect = ContentText.textComponent.gameObject.GetComponent<RectTransform>();

        // Zero offsets put the text area's edges exactly on its anchors.
        contentRect.offsetMin = new Vector2(0, 0);
        contentRect.offsetMax = new Vector2(0, 0);

        // The rows are only repositioned when the height actually changed, so keys that leave the
        // size alone cost no relayout.
        if (currentHeight != totalHeight) {
            TitleBlockScript resizeTitleBlock = GetComponentInParent<TitleBlockScript>();
            if (resizeTitleBlock != null) {
                resizeTitleBlock.Repositionblocks();
            }
        }
    }


    public void Update() {
        if (ContentText != null) {
            if (HeaderText.isFocused || ContentText.isFocused) {
                // Tab goes header to content, then content to the next block's header. Shift+Tab
                // goes content to header, then header to the previous block's content.
                if (Input.GetKeyDown(KeyCode.Tab)) {

                    if (Input.GetKey(KeyCode.LeftShift)) {
                        if (!HeaderText.isFocused) {
                            ContentText.DeactivateInputField();
                            if (string.IsNullOrWhiteSpace(ContentText.text)) {
                                ContentText.text = string.Empty;
                                ContentText.placeholder.enabled = true;
                            }
                            else {
                                ContentText.placeholder.enabled = false;
                            }
                            HeaderText.ActivateInputField();
                        }
                        else {
                            PreviousBlockField();
                        }
                    }
                    else {
                        if (!ContentText.isFocused) {
                            HeaderText.DeactivateInputField();
                            ContentText.ActivateInputField();

                            if (string.IsNullOrWhiteSpace(ContentText.text)) {
                                ContentText.text = string.Empty;
                                ContentText.placeholder.enabled = true;
                            }
                            else {
                                ContentText.placeholder.enabled = false;
                            }
                        }
                        else {
                            NextblockField();
                        }
                    }
                    // Returning here skips the placeholder check below for the frame that handled
                    // Tab.
                    return;
                }
                else if (Input.GetKey(KeyCode.Return) || Input.GetKey(KeyCode.Backspace)) {
                    AdjustRow();
                }
            }
        }

        // Check if placeholder is valid
        if (ContentText != null && ContentText.placeholder != null) {
            // This runs every frame. Content made only of whitespace is cleared to empty at once,
            // and the placeholder is shown.
            if (string.IsNullOrWhiteSpace(ContentText.text)) {
                ContentText.text = string.Empty;
                ContentText.placeholder.enabled = true;
            }
            else {
                ContentText.placeholder.enabled = false;
            }
        }

    }
    void NextblockField() {

        ContentText.DeactivateInputField();
        // Unlike Update, this test is exact, so whitespace-only text hides the placeholder here.
        if (ContentText.text == string.Empty) {
            ContentText.placeholder.enabled = true;
        }
        else {
            ContentText.placeholder.enabled = false;
        }

        // Find the index of the current key and determine the next key
        int currentIndex = titleblockscript.blocks.IndexOf(gameObject);
        // "Next" is the lower index, wrapping; from index 0 it goes to Count-2, e.g. 3 of 5, not
        // 4, or to itself when it is the only one.
        int nextIndex = (currentIndex - 1 + titleblockscript.blocks.Count) % titleblockscript.blocks.Count;
        if (currentIndex == 0) {
            nextIndex = titleblockscript.blocks.IndexOf(titleblockscript.blocks[Mathf.Max(titleblockscript.blocks.Count - 2, 0)]);
        }


        Debug.Log(currentIndex);

        // Focus lands on the target's header field. If the target has no BlockScript, no field is
        // focused.
        BlockScript next = titleblockscript.blocks[nextIndex].GetComponent<BlockScript>();
        if (next != null) {
            next.HeaderText.ActivateInputField();
        }
    }
    public void PreviousBlockField() {

        HeaderText.DeactivateInputField();

        // Find the index of the current key and determine the previous key
        int currentIndex = titleblockscript.blocks.IndexOf(gameObject);
        // "Previous" is the higher index; from Count-2 it wraps to 0, so the last entry is skipped
        // both ways (an only entry goes to itself).
        int previousIndex = (currentIndex + 1 + titleblockscript.blocks.Count) % titleblockscript.blocks.Count;
        if (currentIndex == titleblockscript.blocks.IndexOf(titleblockscript.blocks[Mathf.Max(titleblockscript.blocks.Count - 2, 0)])) {
            previousIndex = titleblockscript.blocks.IndexOf(titleblockscript.blocks[0]);
        }

        Debug.Log(currentIndex);

        BlockScript Previous = titleblockscript.blocks[previousIndex].GetComponent<BlockScript>();
        if (Previous != null) {
            // Moving backward lands in the previous block's content field, while moving forward
            // lands in a header.
            Previous.ContentText.ActivateInputField();
        }
    }

    public void Select() {
        // This flag lives on the parent and is shared by every block, so one block's Deselect
        // clears it for all.
        titleblockscript.isEditing = true;
    }
    public void Deselect() {
        titleblockscript.isEditing = false;
    }
}

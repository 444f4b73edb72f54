/*
 * Keeps an ordered list of title block panels under TitleblockParent and stacks them vertically,
 * placing each at the previous one's local y plus its height. Start collects existing children and
 * appends the legend. AddBlock inserts a new prefab block after a given one and restacks, while
 * ImportBlock appends a filled block without restacking. DestroyBlocks removes every block except
 * the Legend-tagged one. The Hide methods close the blocks' ManageBlockMenu panels.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;

public class TitleBlockScript : MonoBehaviour
{
    public GameObject prefab;
    public Transform TitleblockParent;
    public bool isEditing;

    [Header("")]
    public List<GameObject> blocks = new();
    [Header("")]
    public LegendScript legendScript;

    public void Start()
    {
        
        // With no children, nothing is collected and the legend is not added here.
        if (TitleblockParent.childCount > 0)
        {
            foreach (Transform child in TitleblockParent)
            {
                if (!blocks.Contains(child.gameObject))
                {
                    blocks.Add(child.gameObject);
                }
            }

            // The legend is appended after the children, so it ends up at the end of the stack.
            AddLegend();
            Repositionblocks();
        }
    }

    public void AddBlock(GameObject currentBlock)
    {

        float xPos = currentBlock != null ? currentBlock.transform.localPosition.x : 0;
        // The new block starts one block height above the one it is added after (at the origin
        // without one); Repositionblocks then restacks them all.
        float yPos = currentBlock != null ? currentBlock.transform.localPosition.y + currentBlock.GetComponent<RectTransform>().sizeDelta.y : 0;
        Vector3 position = new Vector3(xPos, yPos);
        // A null currentBlock leaves index at 0, so the new block goes in after the first entry. A
        // block missing from the list gives IndexOf -1, so the new block is inserted at the front.
        int index = 0;

        if (currentBlock != null)
            index = blocks.IndexOf(currentBlock);

        GameObject block = Instantiate(prefab, position, Quaternion.identity, TitleblockParent);

        block.transform.localPosition = position;
        block.name = "Block";
        blocks.Insert(index + 1, block);

        int blockindex = blocks.IndexOf(block);
        // The name uses the block's position after insertion; Repositionblocks may rename it.
        block.name = "Block" + blockindex.ToString();

        if (currentBlock != null)
        {
            currentBlock.GetComponent<BlockScript>().ManageBlockMenu.SetActive(false);
        }
        // Only the new block's menu is left open.
        block.GetComponent<BlockScript>().ManageBlockMenu.SetActive(true);
        Repositionblocks();

    }

    public void ImportBlock(string HeaderText, string ContentText, bool isplaceholder)
    {
        // Appended at the local origin; it stays there until Repositionblocks runs.
        GameObject block = Instantiate(prefab, TitleblockParent.localPosition, Quaternion.identity, TitleblockParent);
        blocks.Add(block);
        block.transform.localPosition = new Vector3(0, 0, 0);

        BlockScript blockScript = block.GetComponent<BlockScript>();

        // Placeholder mode fills the input fields' placeholder graphics, leaving the fields
        // themselves empty.
        if (isplaceholder)
        {
            blockScript.HeaderText.placeholder.GetComponent<TextMeshProUGUI>().text = HeaderText;
            blockScript.ContentText.placeholder.GetComponent<TextMeshProUGUI>().text = ContentText;
        }
        else
        {
            blockScript.HeaderText.text = HeaderText;
            blockScript.ContentText.text = ContentText;


        }

        block.name = HeaderText;

    }

    public void HideAllPrompt()
    {
        foreach (GameObject block in blocks)
        {
            BlockScript blockScript = block.GetComponent<BlockScript>();

            if (blockScript != null)
            {
                blockScript.ManageBlockMenu.SetActive(false);
            }
        }
    }

    public void HideAllExcept(GameObject Prompt)
    {
        foreach (GameObject block in blocks)
        {
            BlockScript blockScript = block.GetComponent<BlockScript>();

            // Closes every menu except the one passed in.
            if (blockScript != null && blockScript.ManageBlockMenu.gameObject != Prompt)
            {
                blockScript.ManageBlockMenu.SetActive(false);
            }
        }
    }

    public void Repositionblocks()
    {
        int childCount = blocks.Count;
        if (childCount > 0 && blocks != null)
        {
            var firstRT = blocks[0].GetComponent<RectTransform>();
            // The first block is pinned to y = 0 and keeps its x, and every later block stacks
            // from it.
            firstRT.localPosition = new Vector3(firstRT.localPosition.x, 0f);
            for (int i = 1; i < childCount; i++)
            {
                GameObject block = blocks[i];
                GameObject previousBlock = blocks[i - 1];

                RectTransform currentRT = block.GetComponent<RectTransform>();
                RectTransform prevRT = previousBlock.GetComponent<RectTransform>();

                float xPos = prevRT.localPosition.x;
                float yPos = prevRT.localPosition.y + prevRT.sizeDelta.y;
                Vector3 position = new Vector3(xPos, yPos);

                // Entries 1 to Count-2 are renamed by index; the first and last entries keep their
                // names.
                if (i < childCount - 1)
                {
                    block.name = "Block" + i.ToString();
                }

                currentRT.localPosition = position;
            }
        }
    }

    public void AddLegend()
    {
        // The Contains check keeps the legend from being listed twice.
        if (blocks != null && !blocks.Contains(legendScript.gameObject))
        {
            blocks.Add(legendScript.gameObject);
        }
    }

    public void DestroyBlocks()
    {
        foreach (GameObject block in blocks)
        {
            // The Legend-tagged object survives, but the list is cleared, so AddLegend must run
            // again to put it back in the stack.
            if (block.tag != "Legend")
            {
                Destroy(block);
            }
        }
        blocks.Clear();
    }

}

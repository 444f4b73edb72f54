using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Places Aco channels on the square grid: a faint ghost follows the cursor, a left click places
/// it, Q and E rotate it and Return ends placing.
/// </summary>
public class DrainageFeature : MonoBehaviour
{
    public GameObject AcoPrefab;
    public Transform DrainsParent;
    private bool isAcoSelected;
    public bool isPlacingObject;
    private bool iscreated;

    [Header("CurrentOBJ")]
    public GameObject Obj;

    private GridManager grid;
    private Toolbar tb;
    private HelperTextScript helpPrompt;

    private void Start()
    {
        grid = FindFirstObjectByType<GridManager>();
        tb = FindFirstObjectByType<Toolbar>();
        helpPrompt = FindFirstObjectByType<HelperTextScript>();
    }

    public void SelectAco()
    {
        isAcoSelected = true;
        isPlacingObject = true;
        iscreated = false;

        StartCoroutine(EditMode());
    }

    /// <summary>
    /// The short wait lets the click that chose the tool finish before edit focus changes; the
    /// ghost has set square snapping already.
    /// </summary>
    IEnumerator EditMode()
    {
        yield return new WaitForSeconds(0.2f);
        grid.SnapToSquareMode();
        tb.EditFocus();

        helpPrompt.AddHelpText(
            new KeyValuePair<Sprite, string>(helpPrompt.LeftMouseButton, "[Place Aco]"),
            new KeyValuePair<Sprite, string>(helpPrompt.RotateKey, "[Rotate Aco]"),
            new KeyValuePair<Sprite, string>(helpPrompt.EnterKey, "[Finish Placing]")
            );
        // Setting active false after adding the texts keeps these prompts in place while placing.
        helpPrompt.active = false;
    }

    public void Update()
    {
        if (isAcoSelected)
        {
            // Return leaves the tool and restores the toolbar and snap mode, and destroys any
            // ghost not yet placed. It stops an EditMode still waiting, which would set them again.
            if (Input.GetKeyDown(KeyCode.Return))
            {
                StopAllCoroutines();
                isAcoSelected = false;
                iscreated = false;
                isPlacingObject = false;
                helpPrompt.active = true;
                tb.EditFocusExit();
                grid.DefaultSnapMode();
                if (Obj != null)
                {
                    Destroy(Obj);
                }
            }

            // iscreated stops a second ghost in the same frame; PlaceGameObject clears it so the
            // next frame makes a fresh ghost.
            if (Obj == null)
            {
                if (!iscreated) { CreateGhostOBJ(AcoPrefab); }
            }
            else
            {
                // The ghost follows the snapped cursor every frame.
                Obj.transform.localPosition = grid.cursor.transform.localPosition;
                if (Input.GetMouseButtonDown(0))
                {
                    PlaceGameObject();
                   helpPrompt.HighlightPrompt(helpPrompt.LeftMouseButton, true);
                }
            }
        }

        if (isPlacingObject && Obj != null)
        {
            // Q turns the ghost 45 degrees anticlockwise about the view axis and E turns it 45
            // degrees clockwise.
            if (Input.GetKeyDown(KeyCode.Q))
            {
                RotateObject(45);
                helpPrompt.HighlightPrompt(helpPrompt.RotateKey, true);
            }
            else if (Input.GetKeyDown(KeyCode.E))
            {
                RotateObject(-45);
                helpPrompt.HighlightPrompt(helpPrompt.RotateKey, true);
            }
        }
    }

    private void CreateGhostOBJ(GameObject prefab)
    {
        iscreated = true;
        // A placed channel's point ends its own one-dot line, which resets snapping, so each new
        // ghost sets square snapping again.
        grid.SnapToSquareMode();
        Obj = Instantiate(prefab, grid.cursor.transform.localPosition,
                          Quaternion.identity, DrainsParent);

        // The "(ghost)" name marks an object that has not been placed; placing renames it to
        // "Aco".
        Obj.name = prefab.name + "(ghost)";
        SetAcoAlpha(0.4f);
    }

    // Allows Placing of that certain GameObject Creation
    public void PlaceGameObject()
    {
        GameObject place = Obj;
        SetAcoAlpha(1f);
        // Obj is cleared before the rest runs, so the next Update spawns a new ghost and this
        // object is no longer moved or rotated.
        Obj = null;
        place.name = "Aco";
        iscreated = false;

        DrainScript script = place.GetComponent<DrainScript>();
        if (script != null) { 
            // Showing the connection point only after placing keeps drains from joining a ghost.
            script.Point.SetActive(true);
        }
    }

    private void RotateObject(float amount)
    {
        if (Obj != null)
        {
            Obj.transform.Rotate(Vector3.forward, amount);
        }
    }

    private void SetAcoAlpha(float alpha)
    {
        if (Obj != null)
        {
            // Expects the prefab's Button target graphic to be an Image; anything else throws
            // here.
            Image objImage = Obj.GetComponent<Button>().targetGraphic as Image;
            Color color = objImage.color;
            color.a = alpha;
            objImage.color = color;
        }
    }
}

using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The drawing's grid. The grid area is this object's rect, split into SquaresY squares from
/// bottom to top: 200 is the fine grid and 100 the normal one.
/// The square pattern or dots are the material on mshrenderer; the guide lines, one every
/// GuideInterval squares, are made as children of GridLines. Each frame the cursor follows the
/// mouse, snapped while snapping is on: the default mode snaps to the grid line crossings, the
/// square mode (small fittings) to the middle of a square.
/// </summary>
public class GridManager : MonoBehaviour
{
    [Header("Grid")]
    public float SquaresY = 200;
    public bool GridState = true;
    public bool isSqaure = true;

    [Header("Guide Lines")]
    public GameObject GridLines;
    public GameObject guideLinePrefab;
    public int guideInterval = 10;
    public float guideWidth = 1;

    [Header("Objects")]
    public GameObject cursor;
    public MeshRenderer mshrenderer;

    public bool GridGuide = true;
    public bool isDot;
    /// <summary>
    /// The mouse in world space, not snapped.
    /// </summary>
    public Vector3 worldPosition;

    private bool snapOn = true;
    private bool squareSnap;
    private Rect area;
    private float squareSize;
    private List<GameObject> guideLines = new List<GameObject>();

    /// <summary>
    /// The current drawing's overlay image (DrawingManager.overlayImage).
    /// </summary>
    public RawImage overlayImage => FindFirstObjectByType<DrawingManager>().overlayImage;

    void Awake()
    {
        SetGridSquares();
        UpdateGrid();
        AddGridPoints();
    }

    void Update()
    {
        worldPosition = Camera.main.ScreenToWorldPoint(Input.mousePosition);

        // Snapping is worked out in the grid's own space, so it follows the drawing when it pans.
        Vector3 local = transform.InverseTransformPoint(worldPosition);
        if (snapOn)
        {
            local = Snap(local);
        }

        Vector3 target = transform.TransformPoint(local);
        target.z = cursor.transform.position.z;
        cursor.transform.position = target;
    }

    /// <summary>
    /// Square mode moves the snap points by half a square, to the middle of each square.
    /// </summary>
    private Vector3 Snap(Vector3 local)
    {
        float offset = squareSnap ? squareSize / 2 : 0;
        local.x = Mathf.Round((local.x - offset) / squareSize) * squareSize + offset;
        local.y = Mathf.Round((local.y - offset) / squareSize) * squareSize + offset;
        return local;
    }

    /// <summary>
    /// Works out the square size from SquaresY, e.g. a 1080 high area with 200 squares gives 5.4.
    /// </summary>
    public void SetGridSquares()
    {
        area = GetComponent<RectTransform>().rect;
        squareSize = area.height / SquaresY;
    }

    /// <summary>
    /// Tiles the grid material once per square. GridSettings calls this again after it swaps the
    /// square and dot materials.
    /// </summary>
    public void UpdateGrid()
    {
        mshrenderer.material.mainTextureScale = new Vector2(area.width / squareSize, SquaresY);
    }

    /// <summary>
    /// Rebuilds the guide lines under GridLines, one every guideInterval squares, through the
    /// grid points that fall on multiples of that spacing.
    /// </summary>
    public void AddGridPoints()
    {
        foreach (GameObject line in guideLines)
        {
            Destroy(line);
        }
        guideLines.Clear();

        float spacing = squareSize * guideInterval;
        float middleX = (area.xMin + area.xMax) / 2;
        float middleY = (area.yMin + area.yMax) / 2;

        for (int i = Mathf.CeilToInt(area.xMin / spacing); i * spacing <= area.xMax; i++)
        {
            AddGuideLine(new Vector3(i * spacing, middleY, 0), new Vector2(guideWidth, area.height));
        }

        for (int i = Mathf.CeilToInt(area.yMin / spacing); i * spacing <= area.yMax; i++)
        {
            AddGuideLine(new Vector3(middleX, i * spacing, 0), new Vector2(area.width, guideWidth));
        }
    }

    private void AddGuideLine(Vector3 localCentre, Vector2 size)
    {
        GameObject line = Instantiate(guideLinePrefab, GridLines.transform);
        line.name = "GuideLine";
        line.transform.position = transform.TransformPoint(localCentre);

        line.GetComponent<RectTransform>().sizeDelta = size;

        guideLines.Add(line);
    }

    public void SnapOn()
    {
        snapOn = true;
    }

    public void SnapOFF()
    {
        snapOn = false;
    }

    public void SnapToSquareMode()
    {
        squareSnap = true;
    }

    public void DefaultSnapMode()
    {
        squareSnap = false;
    }

    /// <summary>
    /// Shows or hides the grid pattern as GridState says; callers set GridState first.
    /// </summary>
    public void ToggleGrid()
    {
        mshrenderer.enabled = GridState;
    }

    /// <summary>
    /// Shows or hides the guide lines as GridGuide says; callers set GridGuide first.
    /// </summary>
    public void ToggleGuide()
    {
        GridLines.SetActive(GridGuide);
    }

    /// <summary>
    /// Shows the sprite behind the drawing on the overlay image.
    /// </summary>
    public void AddOverlayToBG(Sprite sprite)
    {
        overlayImage.texture = sprite.texture;
        overlayImage.gameObject.SetActive(true);
    }

    public void RemoveOverlay()
    {
        overlayImage.texture = null;
        overlayImage.gameObject.SetActive(false);
    }
}

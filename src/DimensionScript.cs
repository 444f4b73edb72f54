/*
 * Shows a dimension's highlight by setting the alpha of B1, B2 and Line: 1 when highlighted, 0.5
 * otherwise. Text and Area are never changed. Hover always highlights, HoverExit dims only when
 * not selected, and pressing Delete destroys the whole dimension object while it is selected.
 */
using UnityEngine;
using UnityEngine.UI;

public class DimensionScript : MonoBehaviour
{
    [Header("")]
    public GameObject B1;
    public GameObject B2;
    public GameObject Line;
    public GameObject Text;
    public GameObject Area;

    [Header("")]
    public bool isSelected;

    public void Update()
    {
        if (Input.GetKeyDown(KeyCode.Delete) && isSelected)
        {
            Destroy(this.gameObject);
        }
    }

    public void Select()
    {
        isSelected = true;

        SetDimensionHighlight(true);
    }
    public void Deselect()
    {
        isSelected = false;

        SetDimensionHighlight(false);
    }

    public void Hover()
    {
        SetDimensionHighlight(true);
    }
    public void HoverExit()
    {
        if (!isSelected)
        {
            SetDimensionHighlight(false);
        }
    }

    private void SetDimensionHighlight(bool set)
    {
        if (set)
        {
            SetObjectTransparency(B1, 1);
            SetObjectTransparency(B2, 1);
            SetObjectTransparency(Line, 1);
        }
        else
        {
            SetObjectTransparency(B1, 0.5f);
            SetObjectTransparency(B2, 0.5f);
            SetObjectTransparency(Line, 0.5f);
        }
    }

    private void SetObjectTransparency(GameObject obj, float amount)
    {
        // Each of B1, B2 and Line needs an Image component; only its alpha is changed, and its RGB
        // is kept.
        Image image = obj.gameObject.GetComponent<Image>();
        Color color = image.color;
        color.a = amount;
        image.color = color;
    }
}

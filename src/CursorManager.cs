/*
 * Replaces the system pointer with a UI image whose sprite shows the active tool, and tracks that
 * tool in a set of flags. Each tool setter hides the system cursor, turns the image on, and sets
 * its pivot, sprite, rotation and its own flag. Default brings the system pointer back and hides
 * the image. Disable and Enable hide and restore the image without touching the flags, and
 * ResetPan uses the flags to re-apply the last chosen tool. Start must run before ResetPan, since
 * it looks up the SelectionManager that ResetPan falls back on.
 */
using UnityEngine;
using UnityEngine.UI;

public class CursorManager : MonoBehaviour
{
    public GameObject Cursor_;
    public Sprite moveCursorTexture;
    public Sprite PrecisionTexture;
    public Sprite PanTexture;
    public Sprite AddTexture;

    public Sprite ZoomTexture;

    public Sprite CircleTexture;
    public Sprite scale;
    public Sprite RotateTexture;

    public bool isDefault;
    public bool isMove;
    public bool isprecision;
    public bool isAddMode;
    public bool ispanmode;
    public bool isZoomMode;
    public bool isCircleMode;
    public bool isScaleMode;
    public bool isRotateMode;

    /// <summary>
    /// Identity rotation that every non-rotating tool applies, so leaving scale or rotate mode
    /// straightens the image again.
    /// </summary>
    private Quaternion DefaultRotation;

    

    public Image CursorImage;

    private SelectionManager selectmngr;
    void Start()
    {
        DefaultRotation = Quaternion.Euler(0,0,0);

        selectmngr = FindFirstObjectByType<SelectionManager>();
        
        Default();
       
    }

    public void Move()
    {
        
        if(Cursor.visible == true) Cursor.visible = false;
        if (CursorImage.enabled == false) 
        {
            Cursor_.gameObject.GetComponent<Image>().enabled = true;
        }
        // Top-left pivot puts the hotspot at the sprite corner, the way an arrow points; it is set
        // on every call, so entering Move from another tool does not keep that tool's pivot.
        Cursor_.GetComponent<RectTransform>().anchorMin = Cursor_.GetComponent<RectTransform>().anchorMax = Cursor_.GetComponent<RectTransform>().pivot = new Vector2(0, 1);

       

        Cursor_.GetComponent<Image>().sprite = moveCursorTexture;
        
        Cursor_.gameObject.transform.rotation = DefaultRotation;

        isDefault = false;
        isMove = true;
        isprecision = false;
        isAddMode = false;
        ispanmode = false;
         isZoomMode = false;
        isCircleMode = false;
        isScaleMode = false;
        isRotateMode = false;

    }

    public void Precision()
    {
        
        if(Cursor.visible == true) Cursor.visible = false;
        if (CursorImage.enabled == false) 
        {
            Cursor_.gameObject.GetComponent<Image>().enabled = true;
        }
        // A centred pivot makes the middle of the sprite the hotspot; the anchors stay wherever an
        // earlier Move call left them.
        Cursor_.GetComponent<RectTransform>().pivot = new Vector2(.5f, .5f);
        Cursor_.GetComponent<Image>().sprite = PrecisionTexture;
        
        Cursor_.gameObject.transform.rotation = DefaultRotation;

        isDefault = false;
        isMove = false;
        isprecision = true;
        isAddMode = false;
        ispanmode = false;
         isZoomMode = false;
        isCircleMode = false;
        isScaleMode = false;
        isRotateMode = false;

    }

    public void AddMode()
    {
        
        if(Cursor.visible == true) Cursor.visible = false;
        if (CursorImage.enabled == false) 
        {
            Cursor_.gameObject.GetComponent<Image>().enabled = true;
        }
        Cursor_.GetComponent<RectTransform>().pivot = new Vector2(.5f, .5f);
        Cursor_.GetComponent<Image>().sprite = AddTexture;
        
        Cursor_.gameObject.transform.rotation = DefaultRotation;

        isDefault = false;
        isMove = false;
        isprecision = false;
        isAddMode = true;
        ispanmode = false;
         isZoomMode = false;
        isCircleMode = false;
        isScaleMode = false;
        isRotateMode = false;
    }

    public void Pan()
    {
        if(Cursor.visible == true) 
        {
            Cursor.visible = false;
        }
        Cursor_.GetComponent<RectTransform>().pivot = new Vector2(.5f, .5f);
        if (CursorImage.enabled == false) 
        {
            Cursor_.gameObject.GetComponent<Image>().enabled = true;

        }
        Cursor_.GetComponent<Image>().sprite = PanTexture;
        
        Cursor_.gameObject.transform.rotation = DefaultRotation;
        

        // Unlike the other setters, only isDefault and the pan flag change here. The previous
        // tool's flag therefore stays set beside the pan flag, and ResetPan later reads both.
        isDefault = false;
        ispanmode = true;
    }

    public void Zoom()
    {
        
        if(Cursor.visible == true) 
        {
            Cursor.visible = false;
        }
        Cursor_.GetComponent<RectTransform>().pivot = new Vector2(.5f, .5f);
        if (CursorImage.enabled == false) 
        {
            Cursor_.gameObject.GetComponent<Image>().enabled = true;
        }
        Cursor_.GetComponent<Image>().sprite = ZoomTexture;
        
        Cursor_.gameObject.transform.rotation = DefaultRotation;


        isDefault = false;
        isMove = false;
        isprecision = false;
        isAddMode = false;
        ispanmode = false;
        isZoomMode = true;
        isCircleMode = false;
        isScaleMode = false;
        isRotateMode = false;
    }

    public void Circle()
    {
        
        if(Cursor.visible == true) 
        {
            Cursor.visible = false;
        }
        Cursor_.GetComponent<RectTransform>().pivot = new Vector2(.5f, .5f);
        if (CursorImage.enabled == false) 
        {
            Cursor_.gameObject.GetComponent<Image>().enabled = true;
        }
        Cursor_.GetComponent<Image>().sprite = CircleTexture;
        
        Cursor_.gameObject.transform.rotation = DefaultRotation;
        
        // isRotateMode is left as it was.
        isDefault = false;
        isMove = false;
        isprecision = false;
        isAddMode = false;
        ispanmode = false;
         isZoomMode = false;
        isCircleMode = true;
        isScaleMode = false;
    }

    /// <summary>
    /// Tilts the image by angle degrees about the screen axis; an angle of 90 turns the sprite a
    /// quarter turn counterclockwise. Any other tool setter removes the tilt.
    /// </summary>
    public void scaleCursor(float angle)
    {
        
        if(Cursor.visible == true) 
        {
            Cursor.visible = false;
        }
        Cursor_.GetComponent<RectTransform>().pivot = new Vector2(.5f, .5f);

        Quaternion targetRotation = Quaternion.Euler(0, 0, angle);
        
        Cursor_.gameObject.transform.rotation = targetRotation;
        
        if (CursorImage.enabled == false) 
        {
            Cursor_.gameObject.GetComponent<Image>().enabled = true;
        }
        Cursor_.GetComponent<Image>().sprite = scale;
        

        isDefault = false;
        isMove = false;
        isprecision = false;
        isAddMode = false;
        ispanmode = false;
         isZoomMode = false;
        isCircleMode = false;
        isScaleMode = true;
        isRotateMode = false;

    }

     /// <summary>
     /// Works like scaleCursor, but uses the rotate sprite and sets the rotate flag instead.
     /// </summary>
     public void RotateCursor(float angle)
    {
        
        if(Cursor.visible == true) 
        {
            Cursor.visible = false;
        }
        Cursor_.GetComponent<RectTransform>().pivot = new Vector2(.5f, .5f);

         Quaternion targetRotation = Quaternion.Euler(0, 0, angle);
        
        Cursor_.gameObject.transform.rotation = targetRotation;
        
        if (CursorImage.enabled == false) 
        {
            Cursor_.gameObject.GetComponent<Image>().enabled = true;
        }
        Cursor_.GetComponent<Image>().sprite = RotateTexture;
        
        
        isDefault = false;
        isMove = false;
        isprecision = false;
        isAddMode = false;
        ispanmode = false;
        isZoomMode = false;
        isCircleMode = false;
        isScaleMode = false;
         isRotateMode = true;
       
    }

    /// <summary>
    /// Leaves isRotateMode unchanged. While the image is hidden, its sprite, pivot and rotation
    /// stay as the last tool set them.
    /// </summary>
    public void Default()
    {
       
        if(Cursor.visible == false) 
        {
            Cursor.visible = true;

        }
        if (CursorImage.enabled == true) 
        {
            Cursor_.gameObject.GetComponent<Image>().enabled = false;
        }
        

        isDefault = true;
        isMove = false;
        isprecision = false;
        isAddMode = false;
        ispanmode = false;
         isZoomMode = false;
        isCircleMode = false;
        isScaleMode = false;
    }

    /// <summary>
    /// Hides only the system pointer; the image and the flags are untouched.
    /// </summary>
    public void HideCursor()
    {
        Cursor.visible = false;
    }

    /// <summary>
    /// Shows the system pointer and hides the image but keeps the flags, so Enable can bring back
    /// the same tool.
    /// </summary>
    public void Disable()
    {
        if(Cursor.visible == false) Cursor.visible = true;
        Cursor_.gameObject.GetComponent<Image>().enabled = false;
    }

    public void Enable()
    {
         // Only these six modes bring the image back; in scale mode, rotate mode or Default, the
         // system pointer stays visible.
         if(isMove || isprecision || isAddMode || ispanmode || isZoomMode || isCircleMode)
        {
            if(Cursor.visible == true) Cursor.visible = false;
            Cursor_.gameObject.GetComponent<Image>().enabled = true;
        }
    }

     public void ResetPan()//Select Tool patch fix
    {
        // The pan flag is read first, since each tool's setter clears it.
        bool pan = ispanmode;
        // Example: after Move and then Pan, both isMove and ispanmode are true. Move() runs and
        // clears the pan flag, then the saved value makes Pan() run last. The pan sprite ends up
        // shown and both flags are true again.
        if(isMove || isprecision || isAddMode || ispanmode || isZoomMode || isCircleMode) 
        {
            if(isMove) Move();
            if(isprecision) Precision();
            if(isAddMode) AddMode();
            if(isZoomMode) Zoom();
            if(isCircleMode) Circle();
            if (pan) Pan();
        }
        else
        {
            // No listed mode is active, which includes scale and rotate mode, so the pointer
            // returns to default and the selection tool is chosen.
            Default();
            selectmngr.SelectTool();
        }
    }
}

/*
 * Turns the object about z so its x axis points at the mouse while a drag is active; Drag and Drop
 * switch the flag that Update reads.
 */
using UnityEngine;

public class RotateSlider : MonoBehaviour
{
    private bool isDragging = false;

    private void Update()
    {
        if (isDragging)
        {
            Vector2 mousePos = Input.mousePosition;
            Vector2 diff = (Vector2)(Camera.main.ScreenToWorldPoint(new Vector3(mousePos.x, mousePos.y, Mathf.Abs(Camera.main.transform.position.z))) - transform.position);
            // Atan2 gives the angle from the object to the mouse, so a mouse straight above gives
            // 90 degrees.
            float rotZ = Mathf.Atan2(diff.y, diff.x) * Mathf.Rad2Deg;
            transform.rotation = Quaternion.Euler(0f, 0f, rotZ);
        }
    }

    public void Drag()
    {
        isDragging = true;
    }

    public void Drop()
    {
        isDragging = false;
    }
}

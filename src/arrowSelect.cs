/*
 * Lets other code remove the whole GameObject this component sits on by calling its parameterless
 * Destroy method.
 */
using UnityEngine;

public class arrowSelect : MonoBehaviour
{
    ArrowLineRenderer arrowLineRenderer;

    public void Destroy()
    {
        Destroy(gameObject);
    }
}

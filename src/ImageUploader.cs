/*
 * Holds a public reference to a UI Image and nothing else.
 */
using UnityEngine;
using UnityEngine.UI;

public class ImageUploader : MonoBehaviour
{
    public Image image;
    
}

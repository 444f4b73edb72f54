/*
 * Listens to the size, distance and material input fields so that any edit in one of them calls
 * UpdateLineProperties; the Toolbar is looked up once in Start.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class LineProperties : MonoBehaviour
{
    public TMP_InputField SizeInput;
    public TMP_InputField DistanceInput;
    public TMP_InputField MaterialInput;

    Toolbar toolbar;
    ReferenceScript Current;

    private void Start()
    {
        toolbar = FindFirstObjectByType<Toolbar>();
        

        // Each listener reads its own field's text when it fires, so the value passed is the text
        // after the edit.
        SizeInput.onValueChanged.AddListener(delegate { OnValueChanged(SizeInput.text); });
        DistanceInput.onValueChanged.AddListener(delegate { OnValueChanged(DistanceInput.text); });
        MaterialInput.onValueChanged.AddListener(delegate { OnValueChanged(MaterialInput.text); });

    }

    private void OnValueChanged(string value)
    {
      
        UpdateLineProperties();
    }

    public void UpdateLineProperties()
    {
    }

  

   
}

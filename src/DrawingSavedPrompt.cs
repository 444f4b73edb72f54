using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;

/// <summary>
/// Shows a save confirmation that hides itself after 2 seconds.
/// </summary>
public class DrawingSavedPrompt : MonoBehaviour
{
    public TextMeshProUGUI prompt_text;
    public GameObject Prompt;

    void Start()
    {
        Prompt.SetActive(false);
    }
    public void InitPrompt(string filename)
    {
        Prompt.SetActive(true);

        prompt_text.text = "'"+filename + "' Saved Successfully";
        // The earlier timer is stopped, so a save within 2 seconds of another still shows for 2 seconds.
        StopAllCoroutines();
        StartCoroutine(DisablePrompt());
    }

    public IEnumerator DisablePrompt()
    {
        yield return new WaitForSeconds(2f);
        Prompt.SetActive(false);
    }
}

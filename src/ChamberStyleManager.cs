/*
 * Holds the sprites for the chamber symbols and a list of key objects, and highlights one key at a
 * time. A key is highlighted by enabling the Image on its parent and rewriting its label.
 * HighlightKey resets every key first, then waits briefly before marking each key whose object
 * name matches.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ChamberStyleManager : MonoBehaviour {

    [Header("MH's")]
    public Sprite SMH_Square;
    public Sprite FMH_Square;
    public Sprite SMH_Circle;
    public Sprite FMH_Circle;
    public Sprite SMH_Triangle;
    public Sprite FMH_Triangle;

    [Header("IC's")]
    public Sprite FIC_Square;
    public Sprite FIC_Circle;
    public Sprite FIC_Rect;
    public Sprite SIC_Square;
    public Sprite SIC_Circle;
    public Sprite SIC_Rect;

    [Header("")]
    public Sprite RectOpen;
    public Sprite Gully;
    public Sprite Outfall;
    public Sprite RWP;
    public Sprite Node;

    public Sprite SVP;
    public Sprite Point;
    public Sprite SinkGully;
    public Sprite HydroBrake;
    public Sprite Interceptor;
    public Sprite SepticTank;
    public Sprite Soakway;
    public Sprite RE;

    [Header("")]
    public List<GameObject> Keys;

    public void UnHighlightAll() {
        for (int a = 0; a < Keys.Count; a++) {
            Keys[a].gameObject.transform.parent.GetComponent<Image>().enabled = false;
            // Each label is restored to the object name, the same name the coroutine later matches
            // against.
            Keys[a].GetComponentInChildren<TextMeshProUGUI>().text = Keys[a].gameObject.name;
        }
    }

    public void HighlightKey(string Key, int _counter) {
        // A highlight still waiting from an earlier call is dropped, so only this key is shown.
        StopAllCoroutines();
        StartCoroutine(HighlightKeyCoroutine(Key,_counter));

    }

    /// <summary>
    /// Each call stops the previous one's coroutine and starts its own; it clears all keys, then
    /// highlights 0.1 s later.
    /// </summary>
    IEnumerator HighlightKeyCoroutine(string _Key, int _counter) {
        UnHighlightAll();
        yield return new WaitForSeconds(0.1f);
        for (int i = 0; i < Keys.Count; i++) {
            if (Keys[i].gameObject.name == _Key) {
                Keys[i].gameObject.transform.parent.GetComponent<Image>().enabled = true;

                // The counter is zero-based but shown one-based: counter 2 on a key named X shows
                // X with subscript 3. A negative counter highlights the key and leaves its plain
                // name.
                if (_counter >= 0) {
                    Keys[i].GetComponentInChildren<TextMeshProUGUI>().text = $"{_Key}<sub>{_counter + 1}</sub>";
                }
            }
        }


    }



}

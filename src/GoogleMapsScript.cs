using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The map background: Display shows the map for lat, lon, zoom and mapType. While isLocked the
/// map controls are off. Moving the map changes lat or lon and runs GetGoogleMap again.
/// </summary>
public class GoogleMapsScript : MonoBehaviour
{
    public enum MapType { Roadmap, Satellite, Hybrid }

    [Header("Display")]
    [SerializeField] private RawImage display;

    [Header("Map")]
    public MapType mapType = MapType.Roadmap;
    public bool isLocked;
    public float lat;
    public float lon;
    public int zoom = 19;

    public RawImage Display => display;

    public IEnumerator GetGoogleMap()
    {
        yield break;
    }

    public IEnumerator SearchLocation(string query)
    {
        yield break;
    }

    public Texture GetMapAsTexture()
    {
        return display.texture;
    }

    public bool IsEnabled()
    {
        return display.gameObject.activeSelf;
    }

    public void LockMap()
    {
        isLocked = true;
    }

    public void UnlockMap()
    {
        isLocked = false;
    }

    public void MoveUp(float amount)
    {
        lat += amount;
        StartCoroutine(GetGoogleMap());
    }

    public void MoveDown(float amount)
    {
        lat -= amount;
        StartCoroutine(GetGoogleMap());
    }

    public void MoveLeft(float amount)
    {
        lon -= amount;
        StartCoroutine(GetGoogleMap());
    }

    public void MoveRight(float amount)
    {
        lon += amount;
        StartCoroutine(GetGoogleMap());
    }

    public void SetRoadMap()
    {
        mapType = MapType.Roadmap;
    }

    public void SetSatelite()
    {
        mapType = MapType.Satellite;
    }

    /// <summary>
    /// Unlike road map and satellite, whose callers fetch or load the image themselves, the hybrid
    /// map is fetched here.
    /// </summary>
    public void SetHybrid()
    {
        mapType = MapType.Hybrid;
        StartCoroutine(GetGoogleMap());
    }

    public void SetMapOpacity(float opacity)
    {
        Color colour = display.color;
        colour.a = opacity;
        display.color = colour;
    }
}

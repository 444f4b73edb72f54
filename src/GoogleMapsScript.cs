using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

/// <summary>
/// The map background: Display shows the map for lat, lon, zoom and mapType. While isLocked the
/// map controls are off. Moving the map changes lat or lon and runs GetGoogleMap again.
/// The image comes from the static map service and an address from the geocoding service; each
/// fetched image is handed to MapManager, which caches it under the position, zoom and type it
/// was asked for.
/// </summary>
public class GoogleMapsScript : MonoBehaviour
{
    public enum MapType { Roadmap, Satellite, Hybrid }

    [Header("Display")]
    public RawImage Display;

    [Header("Map")]
    public MapType mapType = MapType.Roadmap;
    public bool isLocked;
    public float lat;
    public float lon;
    public int zoom = 19;

    [Header("Service")]
    [SerializeField] private string apiKey;
    [SerializeField] private int mapSize = 640;

    private const string StaticMapUrl = "https://maps.googleapis.com/maps/api/staticmap";
    private const string GeocodeUrl = "https://maps.googleapis.com/maps/api/geocode/json";

    /// <summary>
    /// Asks for a square image of mapSize pixels (640 is the largest the service gives).
    /// Position, zoom and type are taken when the request is sent, so a move made meanwhile does
    /// not change the key the answer is cached under.
    /// </summary>
    public IEnumerator GetGoogleMap()
    {
        float mapLat = lat;
        float mapLon = lon;
        int mapZoom = zoom;
        MapType type = mapType;
        string url = StaticMapUrl + "?center=" + mapLat.ToString(CultureInfo.InvariantCulture) + "," + mapLon.ToString(CultureInfo.InvariantCulture)
            + "&zoom=" + mapZoom + "&size=" + mapSize + "x" + mapSize
            + "&maptype=" + type.ToString().ToLowerInvariant() + "&key=" + apiKey;

        using (UnityWebRequest request = UnityWebRequest.Get(url))
        {
            yield return request.SendWebRequest();

            if (request.result != UnityWebRequest.Result.Success)
            {
                Debug.LogError("Map request failed: " + request.error);
                yield break;
            }

            Texture2D texture = new Texture2D(2, 2);
            if (!texture.LoadImage(request.downloadHandler.data))
            {
                Debug.LogError("The map service did not answer with an image.");
                yield break;
            }

            Display.texture = texture;
            FindFirstObjectByType<MapManager>().SaveCurrentMapImage(mapLat, mapLon, mapZoom, type.ToString());
        }
    }

    /// <summary>
    /// Moves the map to the first place the geocoding service gives for the query. An unknown
    /// address (ZERO_RESULTS) or any other status leaves the map where it is and says so.
    /// </summary>
    public IEnumerator SearchLocation(string query)
    {
        string address = query.Trim();
        string url = GeocodeUrl + "?address=" + Uri.EscapeDataString(address) + "&key=" + apiKey;
        MessagePromptScript message = FindFirstObjectByType<MessagePromptScript>();

        using (UnityWebRequest request = UnityWebRequest.Get(url))
        {
            yield return request.SendWebRequest();

            if (request.result != UnityWebRequest.Result.Success)
            {
                Debug.LogError("Address search failed: " + request.error);
                message.SendPrompt("Address search failed! Please check your internet connection.", false);
                yield break;
            }

            GeocodeAnswer answer = JsonUtility.FromJson<GeocodeAnswer>(request.downloadHandler.text);
            if (answer.status != "OK" || answer.results.Count == 0)
            {
                Debug.LogWarning("No location found for " + address + " (" + answer.status + ")");
                message.SendPrompt("Location not found. Please check the address and postal code.", false);
                yield break;
            }

            GeocodeLocation location = answer.results[0].geometry.location;
            lat = location.lat;
            lon = location.lng;
            Debug.Log("Found " + answer.results[0].formatted_address + ": " + lat + ", " + lon);
            message.SendPrompt("Location found: " + answer.results[0].formatted_address, false);
            StartCoroutine(GetGoogleMap());
        }
    }

    public Texture GetMapAsTexture()
    {
        return Display.texture;
    }

    public bool IsEnabled()
    {
        return Display.gameObject.activeSelf;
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
        Color colour = Display.color;
        colour.a = opacity;
        Display.color = colour;
    }

    // The parts of the geocoding answer that are read.
    [Serializable]
    private class GeocodeAnswer
    {
        public string status;
        public List<GeocodeResult> results;
    }

    [Serializable]
    private class GeocodeResult
    {
        public string formatted_address;
        public GeocodeGeometry geometry;
    }

    [Serializable]
    private class GeocodeGeometry
    {
        public GeocodeLocation location;
    }

    [Serializable]
    private class GeocodeLocation
    {
        public float lat;
        public float lng;
    }
}

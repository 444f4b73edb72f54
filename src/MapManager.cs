/*
 * Drives the map panel's UI. It turns a streamed map display on and off, switches between a Google
 * Maps tab and a custom-map tab, and passes address or coordinate searches and pan, zoom, lock and
 * map-type changes to the GoogleMapsScript in the scene, keeping button labels, colours and
 * interactability in step. Before each fetch triggered by ToggleMap, zooming or a map-type change,
 * CheckLocalMapData looks for a cached image with the same latitude, longitude, zoom and type, and
 * GetGoogleMap starts only on a miss. The cache is a list of base64 PNG entries capped at 30,
 * loaded from a JSON file at Start and rewritten whole by SaveCurrentMapImage. Some handlers look
 * up the map script again themselves, while ZoomIn, ZoomOut, SetLatLong, the map-type setters and
 * the hold-to-pan code in Update use the mapscript field an earlier call left behind.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MapManager : MonoBehaviour
{
    [Header("")]
    public GameObject MapControls;
    /// <summary>
    /// The address, postcode and country fields form a Tab cycle in Update, and Return in any of
    /// them runs SearchAddress.
    /// </summary>
    public TMP_InputField Addressfield;
    public TMP_InputField PostCodeField;
    public TMP_InputField CountryField;
    /// <summary>
    /// Toggle button whose label and ColorBlock switch between "Google Maps" with AddColor and
    /// "Remove Map" with RemoveColor; SetReconnectButton tints its Image instead.
    /// </summary>
    public Button GoogleMapsButton;

    [Header("")]
    public TMP_InputField LongitudeInput;
    public TMP_InputField LatitudeInput;

    [Header("")]
    public GameObject MapOptions;
    public GameObject CustomMapoptions;
    public Button EditMapButton;

    [Header("")]
    public bool IsMap = false;
    public bool isCutomMap = false;

    [Header("Button Colors")]
    public ColorBlock AddColor;
    public ColorBlock RemoveColor;
    [Header("")]
    public bool MoveUpHolding = false;
    public bool MoveDownHolding = false;
    public bool MoveLeftHolding = false;
    public bool MoveRightHolding = false;
    /// <summary>
    /// Cached scene references; mapscript and panscript stay null until a handler looks them up.
    /// </summary>
    GoogleMapsScript mapscript;
    PanScript panscript;
    MessagePromptScript message;
    Toolbar tb;
    /// <summary>
    /// False until an online ToggleMap or InitGoogleMapsTab sets it, and false again after
    /// SetReconnectButton; while false, the next ToggleMap always turns the map on.
    /// </summary>
    public bool ConnectionStatus = false;
    [Header("")]
    public bool MapLocked;
    public Sprite LockedIcon;
    public Sprite UnLockedIcon;
    public Image LockImage;
    [Header("")]
    public Button ZoomInBttn;
    public Button ZoomOutBttn;
    [Header("")]
    public Image UpNav;
    public Image RightNav;
    public Image DownNav;
    public Image LeftNav;
    [Header("")]
    public Button SateliteButton;
    public Button RoadMapButton;

    /// <summary>
    /// The toolbar and message prompt are found before anything uses them, the options panel is
    /// laid out, and the cache is read from disk so the first CheckLocalMapData can already hit.
    /// </summary>
    public void Start()
    {
        tb = FindFirstObjectByType<Toolbar>();
        message = FindFirstObjectByType<MessagePromptScript>();
        SortTabs();
        LoadCachedDataFromFile();
    }
    /// <summary>
    /// Does nothing when neither flag is set; the Google branch also clears mapscript.isLocked
    /// directly, without the UI changes ToggleLock makes.
    /// </summary>
    public void EditMapOptions()
    {
        if (isCutomMap == true)
        {
            CustomMapoptions.SetActive(true);
            MapOptions.SetActive(false);
        }
        else if (IsMap == true)
        {
            UnlockMap();
            MapOptions.SetActive(true);
            CustomMapoptions.SetActive(false);
        }
    }
    /// <summary>
    /// Offline, it only warns and clears ConnectionStatus; online, it needs both the map script and
    /// the pan script in the scene, and otherwise returns silently.
    /// </summary>
    public void ToggleMap()
    {
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            Debug.LogWarning("No internet connection!");
            message.SendPrompt("No internet connection! Please connect to the internet to use Google Maps...", true);
            ConnectionStatus = false;
            return;
        }

        mapscript = FindFirstObjectByType<GoogleMapsScript>();
        panscript = FindFirstObjectByType<PanScript>();
        if (mapscript != null && panscript != null)
        {

            // After a lost connection, the display is hidden first so the activeSelf test below
            // always falls into the turn-on branch and the map is fetched again instead of being
            // removed.
            if (ConnectionStatus == false)
            {
                ConnectionStatus = true;
                mapscript.Display.gameObject.SetActive(false);
            }
            // Whether the display object is active decides the direction of the toggle.
            if (mapscript.Display.gameObject.activeSelf == true) //Turn Off Map
            {
                IsMap = false;
                mapscript.Display.gameObject.SetActive(false);
                mapscript.enabled = false;
                MapOptions.SetActive(false);
                MapControls.SetActive(false);
                // In custom-map mode the edit button stays visible, because it also opens the
                // custom options.
                if (isCutomMap == false)
                {
                    EditMapButton.gameObject.SetActive(false);
                }
                GoogleMapsButton.GetComponentInChildren<TextMeshProUGUI>().text = "Google Maps";
                GoogleMapsButton.colors = AddColor;

                // Clears the overlay that was fed the map texture when the map was turned on.
                OverlayManager om = FindFirstObjectByType<OverlayManager>();
                om.Reset();
            }
            else //Turn On Map
            {
                mapscript.enabled = true;
                IsMap = true;
                mapscript.Display.gameObject.SetActive(true);
                MapOptions.SetActive(true);
                MapControls.SetActive(true);

                // A cache hit puts the stored texture on the display; only a miss starts a network
                // fetch.
                if (!CheckLocalMapData(mapscript.lat, mapscript.lon, mapscript.zoom, mapscript.mapType.ToString()))
                {
                    mapscript.StartCoroutine(mapscript.GetGoogleMap());
                }

                // Forces isLocked to false so that ToggleLock takes its lock branch: the map
                // always starts locked, with arrows and zoom buttons disabled.
                mapscript.isLocked = false;
                ToggleLock();
                panscript.SetZoom(1000);
                Addressfield.ActivateInputField();
                EditMapButton.gameObject.SetActive(true);
                // In custom-map mode the toolbar also gets a reference image while the Google map
                // is on.
                if (isCutomMap == true)
                {
                    tb.AddReferenceImage();
                }
                

                GoogleMapsButton.GetComponentInChildren<TextMeshProUGUI>().text = "Remove Map";
                GoogleMapsButton.colors = RemoveColor;

                OverlayManager om = FindFirstObjectByType<OverlayManager>();

                om.SetOverlayViewer(mapscript.GetMapAsTexture());

                message.SendPrompt("Google Maps Activated. Please Enter a location...\n(You can use an address or latitude and longitude coordinates)", false);
            }
        }
    }
    /// <summary>
    /// Marks the Google tab as active without touching the display or MapControls, and sets
    /// ConnectionStatus so the next ToggleMap decides by the display state.
    /// </summary>
    public IEnumerator InitGoogleMapsTab()
    {
        yield return new WaitForSeconds(0.5f);

        mapscript = FindFirstObjectByType<GoogleMapsScript>();
        panscript = FindFirstObjectByType<PanScript>();
        ConnectionStatus = true;

        tb.ResetCustomMapTab();
        IsMap = true;
        isCutomMap = false;
        EditMapButton.gameObject.SetActive(true);
        EditMapButton.interactable = true;

        GoogleMapsButton.GetComponentInChildren<TextMeshProUGUI>().text = "Remove Map";
        GoogleMapsButton.colors = RemoveColor;

        OverlayManager om = FindFirstObjectByType<OverlayManager>();
        om.SetOverlayViewer(mapscript.GetMapAsTexture());
    }
    /// <summary>
    /// Clears IsMap and restores the "Google Maps" label, but leaves isCutomMap, the display object
    /// and MapControls as they are.
    /// </summary>
    public IEnumerator DisableGoogleMapsTab()
    {
        yield return new WaitForSeconds(0.5f);

        mapscript = FindFirstObjectByType<GoogleMapsScript>();
        panscript = FindFirstObjectByType<PanScript>();

        tb.ResetCustomMapTab();

        IsMap = false;
        MapOptions.SetActive(false);
        EditMapButton.gameObject.SetActive(false);
        GoogleMapsButton.GetComponentInChildren<TextMeshProUGUI>().text = "Google Maps";
        GoogleMapsButton.colors = AddColor;
    }
    /// <summary>
    /// Also looks up the toolbar again, clears the overlay and switches the flags to custom mode
    /// before tb.SetCustomMapTab, which is called last.
    /// </summary>
    public IEnumerator InitCustomMapTab()
    {
        yield return new WaitForSeconds(0.5f);

        mapscript = FindFirstObjectByType<GoogleMapsScript>();
        panscript = FindFirstObjectByType<PanScript>();
        tb = FindFirstObjectByType<Toolbar>();

        MapOptions.SetActive(false);
        GoogleMapsButton.GetComponentInChildren<TextMeshProUGUI>().text = "Google Maps";
        GoogleMapsButton.colors = AddColor;

        OverlayManager om = FindFirstObjectByType<OverlayManager>();
        om.Reset();

        IsMap = false;
        isCutomMap = true;
        panscript.SetZoom(1000);
        EditMapButton.interactable = true;

        tb.SetCustomMapTab();
    }
    /// <summary>
    /// Address and postcode are required and country is optional; the parts are joined with spaces
    /// and each run of whitespace becomes one space, so "12  Main St", "1000" and an empty country
    /// give "12 Main St 1000 ", trailing space included.
    /// </summary>
    public void SearchAddress()
    {
        mapscript = FindFirstObjectByType<GoogleMapsScript>();
        if (mapscript != null)
        {
            if (PostCodeField.text != string.Empty && Addressfield.text != string.Empty)
            {
                string search = Addressfield.text + " " + PostCodeField.text + " " + CountryField.text;
                search = Regex.Replace(search, @"\s+", " ");
                Debug.Log("Searching Address: " + search);
                message.SendPrompt("Searching Address: " + search, false);
                mapscript.StartCoroutine(mapscript.SearchLocation(search));
            }
            else
            {
                // Both checks run, so with both fields empty two prompts are sent one after the
                // other.
                if (PostCodeField.text == string.Empty)
                {
                    message.SendPrompt("You must enter a postal/Zip code.", false);
                }
                if (Addressfield.text == string.Empty)
                {
                    message.SendPrompt("You must enter an address.", false);
                }
            }
        }
    }
    public void SetLatLong()
    {
        // Convert.ToSingle parses with the invariant culture, so a decimal point reads the same on
        // any system locale, and throws a FormatException on text that is not a number.
        if (LongitudeInput.text != string.Empty && LatitudeInput.text != string.Empty)
        {
            // Uses the cached mapscript without a new lookup, so nothing happens and no prompt
            // appears if no earlier call has set it.
            if (mapscript != null)
            {
                float lat = Convert.ToSingle(LatitudeInput.text, System.Globalization.CultureInfo.InvariantCulture);
                float lon = Convert.ToSingle(LongitudeInput.text, System.Globalization.CultureInfo.InvariantCulture);

                mapscript.lat = lat;
                mapscript.lon = lon;
                // Coordinate searches always use zoom 19 and skip the cache, always starting a
                // fetch.
                mapscript.zoom = 19;

                mapscript.StartCoroutine(mapscript.GetGoogleMap());

                // string.Format uses the current culture here, so the prompt may show a decimal
                // comma even though parsing above used the invariant culture.
                string prompt = string.Format("Searching for {0}, {1}", lat, lon);
                message.SendPrompt(prompt, false);
            }
        }
        else
        {
            message.SendPrompt("Please Input both Longitude & Latitude!", false);
            Debug.LogWarning("Please Input both Longitude & Latitude!");
        }
    }
    /// <summary>
    /// Panning works only at zoom 18 to 20; the step comes from CalculateMoveAmount, for example
    /// 0.00025 at zoom 19. The other three Move methods follow the same pattern.
    /// </summary>
    public void MoveUp()
    {
        mapscript = FindFirstObjectByType<GoogleMapsScript>();
        if (mapscript != null)
        {
            if (mapscript.zoom >= 18 && mapscript.zoom <= 20)
            {
                float moveAmount = CalculateMoveAmount(mapscript.zoom);
                mapscript.MoveUp(moveAmount);
            }
        }
    }
    public void MoveDown()
    {
        mapscript = FindFirstObjectByType<GoogleMapsScript>();
        if (mapscript != null)
        {
            if (mapscript.zoom >= 18 && mapscript.zoom <= 20)
            {
                float moveAmount = CalculateMoveAmount(mapscript.zoom);
                mapscript.MoveDown(moveAmount);
            }
        }
    }
    public void MoveLeft()
    {
        mapscript = FindFirstObjectByType<GoogleMapsScript>();
        if (mapscript != null)
        {
            if (mapscript.zoom >= 18 && mapscript.zoom <= 20)
            {
                float moveAmount = CalculateMoveAmount(mapscript.zoom);
                mapscript.MoveLeft(moveAmount);
            }
        }
    }
    public void MoveRight()
    {
        mapscript = FindFirstObjectByType<GoogleMapsScript>();
        if (mapscript != null)
        {
            if (mapscript.zoom >= 18 && mapscript.zoom <= 20)
            {
                float moveAmount = CalculateMoveAmount(mapscript.zoom);
                mapscript.MoveRight(moveAmount);
            }
        }
    }
    /// <summary>
    /// Each branch applies a full visual state: the dark tint with interactable arrows and zoom
    /// buttons when unlocking, the light tint with all of them disabled when locking. A colour that
    /// fails to parse falls back to white.
    /// </summary>
    public void ToggleLock()
    {
        Color unlockedColour;
        if (ColorUtility.TryParseHtmlString("#1D1D1D", out unlockedColour) == false)
            unlockedColour = Color.white;

        Color lockedColour;
        if (ColorUtility.TryParseHtmlString("#F3F3F3", out lockedColour) == false)
            lockedColour = Color.white;

        mapscript = FindFirstObjectByType<GoogleMapsScript>();
        if (mapscript != null)
        {
            // The branch depends on the map script's flag, so calling this twice in a row returns
            // to the starting state only if LockMap and UnlockMap on the script update isLocked.
            if (mapscript.isLocked)
            {
                MapLocked = false;
                mapscript.UnlockMap();
                LockImage.sprite = UnLockedIcon;

                UpNav.color = unlockedColour;
                RightNav.color = unlockedColour;
                DownNav.color = unlockedColour;
                LeftNav.color = unlockedColour;
                ZoomInBttn.gameObject.GetComponent<Image>().color = unlockedColour;
                ZoomOutBttn.gameObject.GetComponent<Image>().color = unlockedColour;
                UpNav.gameObject.GetComponent<Button>().interactable = true;
                RightNav.gameObject.GetComponent<Button>().interactable = true;
                DownNav.gameObject.GetComponent<Button>().interactable = true;
                LeftNav.gameObject.GetComponent<Button>().interactable = true;

                ZoomInBttn.interactable = true;
                ZoomOutBttn.interactable = true;
            }
            else
            {
                MapLocked = true;
                mapscript.LockMap();
                LockImage.sprite = LockedIcon;

                UpNav.color = lockedColour;
                RightNav.color = lockedColour;
                DownNav.color = lockedColour;
                LeftNav.color = lockedColour;
                ZoomInBttn.gameObject.GetComponent<Image>().color = lockedColour;
                ZoomOutBttn.gameObject.GetComponent<Image>().color = lockedColour;
                ZoomInBttn.interactable = false;
                ZoomOutBttn.interactable = false;
                UpNav.gameObject.GetComponent<Button>().interactable = false;
                RightNav.gameObject.GetComponent<Button>().interactable = false;
                DownNav.gameObject.GetComponent<Button>().interactable = false;
                LeftNav.gameObject.GetComponent<Button>().interactable = false;
            }
        }
    }
    /// <summary>
    /// Does nothing while locked; zoom can rise from 18 or 19 by one step, capping at 20, so 19
    /// becomes 20 and a call at 20 is ignored.
    /// </summary>
    public void ZoomIn()
    {
        if (mapscript != null && mapscript.isLocked == false)
        {
            if (mapscript.zoom < 20 && mapscript.zoom >= 18)
            {
                int z = mapscript.zoom;
                z++;
                mapscript.zoom = z;
                if (!CheckLocalMapData(mapscript.lat, mapscript.lon, z, mapscript.mapType.ToString()))
                {
                    mapscript.StartCoroutine(mapscript.GetGoogleMap());
                }
            }
        }
    }
    /// <summary>
    /// Mirror of ZoomIn with a floor of 18: 20 becomes 19, and a call at 18 is ignored.
    /// </summary>
    public void ZoomOut()
    {
        if (mapscript != null && mapscript.isLocked == false)
        {
            if (mapscript.zoom > 18 && mapscript.zoom <= 20)
            {
                int z = mapscript.zoom;
                z--;
                mapscript.zoom = z;
                if (!CheckLocalMapData(mapscript.lat, mapscript.lon, z, mapscript.mapType.ToString()))
                {
                    mapscript.StartCoroutine(mapscript.GetGoogleMap());
                }
            }
        }
    }
    /// <summary>
    /// Sets only the script's flag; unlike ToggleLock it changes no icon, colour or button state.
    /// </summary>
    public void LockMap()
    {
        if (mapscript != null)
        {
            mapscript.isLocked = true;
        }
    }
    public void UnlockMap()
    {
        if (mapscript != null)
        {
            mapscript.isLocked = false;
        }
    }
    /// <summary>
    /// The button for the active type is disabled so it can't be pressed again, and the cache is
    /// checked under the enum name as text, such as "Satellite".
    /// </summary>
    public void SetSatelite()
    {
        if (mapscript != null)
        {
            SateliteButton.interactable = false;
            RoadMapButton.interactable = true;

            mapscript.mapType = GoogleMapsScript.MapType.Satellite;
            if (!CheckLocalMapData(mapscript.lat, mapscript.lon, mapscript.zoom, mapscript.mapType.ToString()))
            {
                mapscript.StartCoroutine(mapscript.GetGoogleMap());
            }
        }
    }
    public void SetRoadMap()
    {
        if (mapscript != null)
        {
            SateliteButton.interactable = true;
            RoadMapButton.interactable = false;

            mapscript.mapType = GoogleMapsScript.MapType.Roadmap;
            if (!CheckLocalMapData(mapscript.lat, mapscript.lon, mapscript.zoom, mapscript.mapType.ToString()))
            {
                mapscript.StartCoroutine(mapscript.GetGoogleMap());
            }
        }
    }
    /// <summary>
    /// Unlike the other two type setters, this changes no button state and doesn't check the cache.
    /// </summary>
    public void SetHybrid()
    {
        if (mapscript != null)
        {
            mapscript.SetHybrid();
        }
    }
    /// <summary>
    /// The slider's value is passed through unscaled.
    /// </summary>
    public void SetMapOpacity(Slider slider)
    {
        if (mapscript != null)
        {
            mapscript.SetMapOpacity(slider.value);
        }
    }
    /// <summary>
    /// Active children other than the one named "Close.Button" are stacked downward by their
    /// heights; with heights 30 and 40 they sit at y 0 and -30, and the panel becomes 100 wide and
    /// 30 + 40 + 18 = 88 high. Inactive children are skipped, so this needs calling again after a
    /// child is shown or hidden.
    /// </summary>
    public void SortTabs()
    {
        float YOffset = 0;
        foreach (Transform child in MapOptions.gameObject.transform)
        {
            // Check if the child's GameObject is active

            if (child.gameObject.activeSelf == true)
            {
                if (child.gameObject.name != "Close.Button")
                {
                    RectTransform rec = child.GetComponent<RectTransform>();
                    rec.anchoredPosition = new Vector2(0, -YOffset);
                    YOffset = YOffset + rec.sizeDelta.y;
                }
            }
        }
        RectTransform trans = MapOptions.gameObject.GetComponent<RectTransform>();
        trans.sizeDelta = new Vector2(100, YOffset + 18);
    }
    /// <summary>
    /// Clearing ConnectionStatus makes the next ToggleMap turn the map on; the tint goes on the
    /// button's Image, not on its ColorBlock.
    /// </summary>
    public void SetReconnectButton()
    {
        Debug.Log("Setting button");
        GoogleMapsButton.gameObject.GetComponentInChildren<TextMeshProUGUI>().text = "Reconnect Map";
        Color reconnectColour;
        if (ColorUtility.TryParseHtmlString("#00A9FF", out reconnectColour) == false)
            reconnectColour = Color.white;
        GoogleMapsButton.gameObject.GetComponent<Image>().color = reconnectColour;
        ConnectionStatus = false;
    }
    /// <summary>
    /// Restores the label and Image tint but leaves ConnectionStatus alone.
    /// </summary>
    public void SetToggleButtonNormal()
    {
        GoogleMapsButton.gameObject.GetComponentInChildren<TextMeshProUGUI>().text = "Google Maps";
        Color normalColour;
        if (ColorUtility.TryParseHtmlString("#FFFFFF", out normalColour) == false)
            normalColour = Color.white;
        GoogleMapsButton.gameObject.GetComponent<Image>().color = normalColour;
    }
    /// <summary>
    /// Held arrows move the map by a fixed 0.00001 each frame whatever the zoom, so the speed
    /// follows the frame rate; the else-if chain moves in only one direction per frame.
    /// </summary>
    public void Update()
    {
        if (MoveUpHolding == true)
        {
            if (mapscript != null)
            {
                mapscript.MoveUp(0.00001f);
            }
        }
        else if (MoveDownHolding == true)
        {
            if (mapscript != null)
            {
                mapscript.MoveDown(0.00001f);
            }
        }
        else if (MoveLeftHolding == true)
        {
            if (mapscript != null)
            {
                mapscript.MoveLeft(0.00001f);
            }
        }
        else if (MoveRightHolding == true)
        {
            if (mapscript != null)
            {
                mapscript.MoveRight(0.00001f);
            }
        }

        // Tab cycles address, postcode, country and back to address; with either Shift key held
        // the cycle runs backwards.
        if (Input.GetKeyDown(KeyCode.Tab)) // Check if the Tab key is pressed
        {
            // Check if Shift key is pressed
            if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
            {
                // Go backwards through input fields and navigate through the list
                if (Addressfield.isFocused)
                {
                    Addressfield.DeactivateInputField();
                    CountryField.ActivateInputField();
                }
                else if (PostCodeField.isFocused)
                {
                    PostCodeField.DeactivateInputField();
                    Addressfield.ActivateInputField();
                }
                else if (CountryField.isFocused)
                {
                    CountryField.DeactivateInputField();
                    PostCodeField.ActivateInputField();
                }
            }
            else
            {
                // Move to the next input field or navigate through the list
                if (Addressfield.isFocused)
                {
                    Addressfield.DeactivateInputField();
                    PostCodeField.ActivateInputField();
                }
                else if (PostCodeField.isFocused)
                {
                    PostCodeField.DeactivateInputField();
                    CountryField.ActivateInputField();
                }
                else if (CountryField.isFocused)
                {
                    CountryField.DeactivateInputField();
                    Addressfield.ActivateInputField();
                }
            }
        }

        // Return searches only when one of the three address fields has focus.
        if (Input.GetKeyDown(KeyCode.Return)) // Check if the Return key is pressed
        {
            if (Addressfield.isFocused)
            {
                SearchAddress();
            }
            else if (PostCodeField.isFocused)
            {
                SearchAddress();

            }
            else if (CountryField.isFocused)
            {
                SearchAddress();

            }
        }
    }
    /// <summary>
    /// Zoom 19 gives 0.00025, zoom 20 gives 0.0001, and any other zoom, in practice 18, gets the
    /// standard 0.0001.
    /// </summary>
    float CalculateMoveAmount(int currentZoom)
    {
        float zoom19MoveSpeed = 0.00025f;
        float zoom20MoveSpeed = 0.0001f;

        float standardMoveSpeed = 0.0001f;

        float finalMovementAmount = standardMoveSpeed;

        if (currentZoom == 19)
        {
            finalMovementAmount = zoom19MoveSpeed;
        }
        else if (currentZoom == 20)
        {
            finalMovementAmount = zoom20MoveSpeed;
        }

        return finalMovementAmount;
    }

    //For Map Local Caching
    [Serializable]
    private class MapDataWrapper
    {
        /// <summary>
        /// JsonUtility can't serialize a bare list as the top-level value, so the cache list is
        /// wrapped in this class for saving and loading.
        /// </summary>
        public List<MapImageData> MapDataList;

        public MapDataWrapper(List<MapImageData> mapDataList)
        {
            MapDataList = mapDataList;
        }
    }

    /// <summary>
    /// One cache entry; its public fields are what JsonUtility writes, and ImageData holds the PNG
    /// bytes as base64 text.
    /// </summary>
    [Serializable]
    public class MapImageData
    {
        public float Latitude;
        public float Longitude;
        public int ZoomFactor;
        public string MapType;
        public string ImageData;

        public MapImageData(float _Latitude, float _longitude, int _zoom, string _maptype, string _imagedata)
        {
            Latitude = _Latitude;
            Longitude = _longitude;
            ZoomFactor = _zoom;
            MapType = _maptype;
            ImageData = _imagedata;
        }
    }

    /// <summary>
    /// Adding a 31st entry evicts the oldest, so the list never stays above 30.
    /// </summary>
    private const int MaxCachedImages = 30;
    /// <summary>
    /// Kept in insertion order, so index 0 is always the oldest entry; loading replaces the whole
    /// list with the file's contents.
    /// </summary>
    private List<MapImageData> cachedMapData = new List<MapImageData>();
    /// <summary>
    /// Stored under Application.persistentDataPath.
    /// </summary>
    private const string MapDataFileName = "cachedMapData.json";
    /// <summary>
    /// Matches by exact float equality, so coordinates that differ even slightly miss.
    /// SaveCurrentMapImage adds without checking for an existing entry, so duplicates can exist and
    /// Find returns the earliest. On a hit the stored image is put on the display, and callers then
    /// skip the fetch.
    /// </summary>
    public bool CheckLocalMapData(float latitude, float longitude, int zoomFactor, string mapType)
    {
        MapImageData mapData = cachedMapData.Find(data =>
            data.Latitude == latitude &&
            data.Longitude == longitude &&
            data.ZoomFactor == zoomFactor &&
            data.MapType == mapType
        );

        if (mapData != null)
        {
            // Map data found, load the image
            LoadImageTexture(mapData.ImageData);
            return true;
        }

        return false; // Map data not found
    }
    /// <summary>
    /// Encodes whatever texture the display shows at the moment of the call, so it belongs after
    /// the new image is on screen; the keys given are stored as they are.
    /// </summary>
    public void SaveCurrentMapImage(float latitude, float longitude, int zoomFactor, string mapType)
    {
        string imageData = SaveRawImageTextureAsBase64();

        // Create new MapImageData
        MapImageData newMapData = new MapImageData(latitude, longitude, zoomFactor, mapType, imageData);

        // Save the new MapImageData to the cachedMapData list
        cachedMapData.Add(newMapData);

        // Check if the number of cached images exceeds the limit
        if (cachedMapData.Count > MaxCachedImages)
        {
            // Remove the oldest cached map image
            cachedMapData.RemoveAt(0);
            Debug.Log("Removed old cached map image.");
        }
        int size = GetTotalSizeOfCache();
        SaveCachedDataToFile();
    }
    /// <summary>
    /// Writes the whole list on every call, overwriting the previous file.
    /// </summary>
    private void SaveCachedDataToFile()
    {
        string filePath = Path.Combine(Application.persistentDataPath, MapDataFileName);
        string json = JsonUtility.ToJson(new MapDataWrapper(cachedMapData));
        File.WriteAllText(filePath, json);
    }
    /// <summary>
    /// Without a file, the list stays as the empty list it was created with.
    /// </summary>
    private void LoadCachedDataFromFile()
    {
        string filePath = Path.Combine(Application.persistentDataPath, MapDataFileName);
        if (File.Exists(filePath))
        {
            string json = File.ReadAllText(filePath);
            MapDataWrapper wrapper = JsonUtility.FromJson<MapDataWrapper>(json);
            cachedMapData = wrapper.MapDataList;
            int size = GetTotalSizeOfCache();
        }
    }
    /// <summary>
    /// Each hit decodes into a new Texture2D that replaces the display's texture.
    /// </summary>
    private void LoadImageTexture(string base64String)
    {
        Texture2D texture = LoadTextureFromBase64(base64String);

        if (texture != null && mapscript.Display != null)
        {
            mapscript.Display.texture = texture;
        }
    }
    /// <summary>
    /// Returns null when the display or its texture is missing.
    /// </summary>
    private string SaveRawImageTextureAsBase64()
    {
        if (mapscript.Display != null && mapscript.Display.texture != null)
        {
            // The copy is only needed for the encoding, so it is destroyed straight after.
            Texture2D copy = ToTexture2D(mapscript.Display.texture);
            string base64 = Convert.ToBase64String(copy.EncodeToPNG());
            Destroy(copy);
            return base64;
        }
        return null;
    }
    /// <summary>
    /// The display texture may not be readable from the CPU, so it is blitted into a temporary
    /// RenderTexture, made active because ReadPixels reads from the active render target, and
    /// copied out. The previous active target is restored and the temporary released before
    /// returning.
    /// </summary>
    private Texture2D ToTexture2D(Texture texture)
    {
        var tmp = RenderTexture.GetTemporary(
            texture.width,
            texture.height,
            0,
            RenderTextureFormat.Default,
            RenderTextureReadWrite.Default);

        Graphics.Blit(texture, tmp);

        var previous = RenderTexture.active;
        RenderTexture.active = tmp;

        var myTexture2D = new Texture2D(texture.width, texture.height);
        myTexture2D.ReadPixels(new Rect(0, 0, tmp.width, tmp.height), 0, 0);
        myTexture2D.Apply();

        RenderTexture.active = previous;
        RenderTexture.ReleaseTemporary(tmp);

        return myTexture2D;
    }
    /// <summary>
    /// Empty or null input gives null.
    /// </summary>
    private Texture2D LoadTextureFromBase64(string base64String)
    {
        if (!string.IsNullOrEmpty(base64String))
        {
            byte[] imageBytes = Convert.FromBase64String(base64String);
            Texture2D texture = new Texture2D(1, 1); // Temporary size, will be adjusted to fit the image size
            texture.LoadImage(imageBytes);
            return texture;
        }
        return null;
    }
    /// <summary>
    /// Sums the decoded byte lengths of all entries; a base64 string of length 4n decodes to at
    /// most 3n bytes.
    /// </summary>
    private int GetTotalSizeOfCache()
    {
        int totalSize = 0;

        foreach (var mapData in cachedMapData)
        {
            totalSize += GetSizeOfMapData(mapData);
        }

        return totalSize;
    }
    private int GetSizeOfMapData(MapImageData mapData)
    {
        if (mapData != null && !string.IsNullOrEmpty(mapData.ImageData))
        {
            byte[] imageBytes = Convert.FromBase64String(mapData.ImageData);
            return imageBytes.Length;
        }
        return 0;
    }

    /// <summary>
    /// Stops the device location service when this component is destroyed.
    /// </summary>
    private void OnDestroy()
    {
        Input.location.Stop();
    }
}

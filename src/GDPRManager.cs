/*
 * Decides whether ads may be personalized, saves that decision across launches, and then starts
 * the ad SDK. Start restores three saved flags, and if a decision already exists, ads start at
 * once. Otherwise Update polls connectivity each frame, and once the device is online a coroutine
 * asks a geolocation endpoint for the continent. A non-Europe answer records consent and starts
 * ads. A Europe answer shows the consent popup, and SendUserConsentResponse later stores the
 * player's choice and starts ads. When the SDK reports it is initialized, the stored answer is
 * sent to it again for European players.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GDPRManager : SingeltonClass<GDPRManager>
{
    /// <summary>
    /// Set when connectivity is first seen, which stops Update from starting another lookup;
    /// nothing here resets it to false.
    /// </summary>
    [HideInInspector] bool isInternetAvailable = false;
    public GameObject gdprPopup;
    /// <summary>
    /// True once any decision exists, whether it was saved, set for a non-Europe player or given
    /// through the popup; while it is false, Update keeps polling.
    /// </summary>
    public bool isConsentGiven = false;
    public bool userConsentResponse = false;
    bool isEuropeRegion = false;

    public string ipstackApiKey = "YOUR_IPSTACK_API_KEY";
    public string baseApi = "https://api.ipstack.com/check?access_key=";

    /// <summary>
    /// Holds the one field read from the geolocation reply; JsonUtility fills fields by name, so
    /// other keys are ignored and a reply without this key leaves it null.
    /// </summary>
    class ContinentName
    {
        public string continent_name = null;
    }

    private void OnEnable()
    {
        MoPubManager.OnSdkInitalizedEvent += OnSdkInitializedEvent;
    }

    private void OnDisable()
    {
        MoPubManager.OnSdkInitalizedEvent -= OnSdkInitializedEvent;
    }

    /// <summary>
    /// For European players this sends the stored answer to the SDK's partner consent once the SDK
    /// is ready; nothing is sent for other regions.
    /// </summary>
    private void OnSdkInitializedEvent(string adUnitId)
    {
        if (isEuropeRegion)
        {
            if (userConsentResponse)
            {
                GrantConsent();
            }
            else
            {
                RevokeConsent();
            }
        }
    }

    void Start()
    {
        Debug.Log("mopub >> GDPR manager start called");
        // Keeps the manager across scene loads, so the SDK event subscription and the per-frame
        // polling survive scene changes.
        DontDestroyOnLoad(this);
        LoadFromPlayerPrefs();
        Debug.Log("mopub >> isConsentGiven in start = " + isConsentGiven);

        // With a saved decision the network lookup is skipped, and the saved region flag decides
        // whether partner consent is sent before the SDK starts.
        if (isConsentGiven)
        {
            Debug.Log("Init ads from start");
            InitializeAds(isEuropeRegion);
        }
    }

    void Update()
    {
        // If the device is offline at launch, this branch runs every frame and only logs until
        // connectivity appears or a decision is made.
        if (!isInternetAvailable && !isConsentGiven)
        {
            Debug.Log("mopub >> Inside update if codition");
            CheckInternetStatus();
        }
    }


    void CheckInternetStatus()
    {
        Debug.Log("mopub >> CheckInternetStatus called");

        if (Application.internetReachability != NetworkReachability.NotReachable)
        {
            // Play stays paused until the lookup ends in a non-Europe result, an error or a consent
            // answer.
            Time.timeScale = 0;
            isInternetAvailable = true;
            DetectLocation();
            Debug.Log("mopub >> Internet Available");
        }
        else
        {
            Debug.Log("mopub >> Internet not Available");
        }
    }

    void DetectLocation()
    {
        StartCoroutine("DetectLocationCoroutine");
    }

    IEnumerator DetectLocationCoroutine()
    {

        Debug.Log("mopub >> DetectLocationCalled");

        string api = baseApi + ipstackApiKey;
        WWW webRequest = new WWW(api);
        yield return webRequest;

        // On a request error, play resumes, but no flag is saved and ads are not started; because
        // isInternetAvailable stays true, Update does not start the lookup again.
        if (webRequest.error != null)
        {
            Time.timeScale = 1;
            yield break;
        }

        ContinentName continentName = JsonUtility.FromJson<ContinentName>(webRequest.text);
        Debug.Log("mopub >> Continent name: " + continentName.continent_name);

        // This is an exact string comparison, so any other continent name, or null from a reply
        // without the key, takes the non-Europe branch.
        if (continentName.continent_name == "Europe")
        {
            Debug.Log("mopub >> DetectLocationCalled:Europe Country");
            isEuropeRegion = true;
            SaveInPlayerPrefs();
            DisplayConsetPanel_FirstTime();
        }
        else
        {
            Debug.Log("Initialize from DetectLocationCoroutine not Europian Country");
            Debug.Log("mopub >> DetectLocationCalled:Not Europe Country");
            isConsentGiven = true;
            userConsentResponse = true;
            SaveInPlayerPrefs();
            InitializeAds();
            Time.timeScale = 1;

        }
        Debug.Log(continentName.continent_name);
    }

    public void DisplayConsetPanel_FirstTime()
    {
        Debug.Log("mopub >> DisplayConsetPanel_FirstTime called");
        Debug.Log("mopub >> isConsent Given = " + isConsentGiven);

        // This guard keeps a player who has already decided from seeing the popup on this path;
        // ShowConsetPanel has no such check.
        if (!isConsentGiven)
        {
            Debug.Log("mopub >> Show GDPRpanel");
            gdprPopup.SetActive(true);
            Time.timeScale = 0;
            Debug.Log("Display Consent Panel");
        }
    }


    /// <summary>
    /// Always calls InitializeAds as European, so the answer goes to the SDK both as partner
    /// consent and as the init mode.
    /// </summary>
    public void SendUserConsentResponse(bool userConsent)
    {
        isConsentGiven = true;
        userConsentResponse = userConsent;
        SaveInPlayerPrefs();
        Debug.Log("Initialize from SendUserConsentResponseToTapdaq Europian country");
        InitializeAds(true);
    }

    private void InitializeAds(bool isEU = false)
    {
        Debug.Log("mopub >> Inside initialize ads");
        Debug.Log("InitializeAds : " + userConsentResponse);
        if (isEU)
        {
            if (userConsentResponse)
            {
                GrantConsent();
            }
            else
            {
                RevokeConsent();
            }
        }

        if (isEU)
        {
            InitializeMopub(isEU && userConsentResponse);
        }
        else
        {
            InitializeMopub(userConsentResponse);
        }                          
    }

    void RevokeConsent()
    {
        Debug.Log("Mopub: RevokeConsent");
        MoPubAndroid.PartnerApi.RevokeConsent();
    }

    void GrantConsent()
    {
        Debug.Log("Mopub: GrantConsent");
        MoPubAndroid.PartnerApi.GrantConsent();
    }

    public void SaveInPlayerPrefs()
    {
        // Each flag is stored as 1 or 0. LoadFromPlayerPrefs reads the same keys with a default of
        // 0, so a first launch reads all three as false.
        PlayerPrefs.SetInt("isConsentGiven", isConsentGiven == true ? 1 : 0);
        PlayerPrefs.SetInt("userConsentResponse", userConsentResponse == true ? 1 : 0);
        PlayerPrefs.SetInt("isEuropeRegion", isEuropeRegion == true ? 1 : 0);
    }

    void LoadFromPlayerPrefs()
    {
        isConsentGiven = PlayerPrefs.GetInt("isConsentGiven", 0) == 1 ? true : false;
        userConsentResponse = PlayerPrefs.GetInt("userConsentResponse", 0) == 1 ? true : false;
        isEuropeRegion = PlayerPrefs.GetInt("isEuropeRegion", 0) == 1 ? true : false;
    }

    public bool CanShowConsentDialogue()
    {
        return isEuropeRegion;
    }

    public void ShowConsetPanel()
    {
        // Clears isClickOnce on the popup's GDPRConsentConfirmation component before showing the
        // popup again.
        gdprPopup.GetComponent<GDPRConsentConfirmation>().isClickOnce = false;
        gdprPopup.SetActive(true);
        Debug.Log("Show Consent Panel");
    }

    public void InitializeMopub(bool canGrantConsent)
    {
        Debug.Log("Initialize Mopub : canGrantConsent :" + canGrantConsent);

        // Once the SDK is running, a later call, such as one from the popup after a saved start,
        // returns here, though InitializeAds has already sent the new partner consent.
        if (MoPubAndroid.IsSdkInitialized)
        {
            return;
        }

        // Replace with your ad unit ID.
        var adunitIdsUsPrd = new[] { "YOUR_MOPUB_AD_UNIT_ID" };
        var adunitIdsUsDev = new[] { "YOUR_MOPUB_DEV_AD_UNIT_ID" };


        // With consent, the SDK starts from the plain ad unit and analytics starts too. Without
        // consent, the AdMob setting npa=1 asks for non-personalized ads, and analytics is not
        // started.
        if (canGrantConsent == true)
        {
            Debug.Log("Initializing Mopub with consent grant");
            MoPubAndroid.InitializeSdk(adunitIdsUsPrd[0]);
            Debug.Log("Initializing GA");
            GameAnalyticsSDK.GameAnalytics.Initialize();
        }
        else
        {
            Debug.Log("Initializing Mopub without consent");
            var sdkConfiguration = new MoPubBase.SdkConfiguration
            {
                AdUnitId = adunitIdsUsPrd[0],
                MediationSettings = new[]
                {
                    new MoPubBase.MediationSetting.AdMob { { "npa", "1" } }
                }
            };
            MoPubAndroid.InitializeSdk(sdkConfiguration);
        }

        // Both branches load interstitial plugins for the same ad unit list.
        MoPubAndroid.LoadInterstitialPluginsForAdUnits(adunitIdsUsPrd);
    }
}

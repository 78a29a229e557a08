/*
 * Each test starts from cleared static state: no PlayerPrefs file, time scale 1, a reset MoPub
 * stub, GameAnalytics not started and the network reachable. A background task answers every
 * lookup request with the current status and answer fields and counts the requests. Launch builds
 * the popup and the manager the way the example program does and runs one Start and one Update.
 * The tests then check the popup, the time scale, the stored prefs and the SDK stubs.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using GameAnalyticsSDK;
using UnityEngine;
using Xunit;

// One class, so no two tests share the engine's static state at once. The lookup is answered by
// a listener on 127.0.0.1.
public class GDPRManagerTests : IDisposable
{
    readonly HttpListener lookup = new HttpListener();
    string answer = "{\"continent_name\":\"Europe\"}";
    const string Url = "http://127.0.0.1:5081/";
    /// <summary>
    /// The listener task reads status and writes requests. A test changes status before the request
    /// that should get it, and reads requests only after the manager's call has returned.
    /// </summary>
    int status = 200, requests;
    GameObject popup, manager;

    public GDPRManagerTests()
    {
        // File.Delete does nothing when the file is absent, so the first test runs as well, and
        // every test begins with no stored answer.
        File.Delete("PlayerPrefs.txt");
        Time.timeScale = 1;
        MoPubAndroid.Reset();
        GameAnalytics.Initialized = false;
        // Reachability is static and one test sets it to NotReachable, so each test puts it back.
        Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        // xUnit builds a new instance for every test, so every test binds the same prefix again;
        // Dispose closes the listener so the next test can bind it.
        lookup.Prefixes.Add(Url);
        lookup.Start();
        Task.Run(async () =>
        {
            while (true)
            {
                var context = await lookup.GetContextAsync();
                // The count goes up before the response is sent, so it is already updated when the
                // caller's blocking fetch returns.
                requests++;
                context.Response.StatusCode = status;
                context.Response.Close(Encoding.UTF8.GetBytes(answer), false);
            }
        });
    }

    public void Dispose()
    {
        // Destroying both objects takes them out of the stub's live list, so FindObjectOfType in a
        // later test cannot return this test's manager or popup.
        UnityEngine.Object.Destroy(manager);
        UnityEngine.Object.Destroy(popup);
        lookup.Close();
    }

    GDPRManager Launch()
    {
        popup = new GameObject();
        popup.AddComponent(typeof(GDPRConsentConfirmation));
        // The popup is created active, so its component is awakened and enabled, and then it is
        // hidden before the manager starts.
        popup.SetActive(false);
        manager = new GameObject();
        var gdpr = (GDPRManager)manager.AddComponent(typeof(GDPRManager));
        gdpr.gdprPopup = popup;
        gdpr.baseApi = Url + "check?access_key=";
        manager.SendMessage("Start");
        manager.SendMessage("Update");
        return gdpr;
    }

    void Click(bool yes) => popup.GetComponent<GDPRConsentConfirmation>().OnConsentButtonClick(yes);

    static void Store(int consentGiven, int response, int europe)
    {
        PlayerPrefs.SetInt("isConsentGiven", consentGiven);
        PlayerPrefs.SetInt("userConsentResponse", response);
        PlayerPrefs.SetInt("isEuropeRegion", europe);
    }

    [Fact]
    public void InEuropeThePopupAsksOnceAndADeclineStartsAdsWithoutPersonalisation()
    {
        Launch();
        Assert.True(popup.activeSelf);
        Assert.Equal(0, Time.timeScale);
        Assert.False(MoPubAndroid.IsSdkInitialized);

        // The second click must be ignored, so the stored response stays 0 from the first click.
        Click(false);
        Click(true);
        Assert.Equal(0, PlayerPrefs.GetInt("userConsentResponse", -1));
        Assert.Equal(1, PlayerPrefs.GetInt("isConsentGiven", -1));
        Assert.Equal(1, PlayerPrefs.GetInt("isEuropeRegion", -1));
        Assert.False(MoPubAndroid.PartnerApi.Consent);
        // The declined answer is expected to reach MoPub as an "npa" mediation setting of "1".
        Assert.Equal("1", MoPubAndroid.Configuration.MediationSettings[0]["npa"]);
        Assert.False(GameAnalytics.Initialized);
        Assert.Equal(new[] { MoPubAndroid.Configuration.AdUnitId }, MoPubAndroid.InterstitialAdUnits);
        Assert.False(popup.activeSelf);
        Assert.Equal(1, Time.timeScale);
    }

    [Fact]
    public void OutsideEuropeConsentIsStoredAsYesAndAdsStartWithoutAsking()
    {
        answer = "{\"continent_name\":\"Asia\"}";
        Launch();
        Assert.False(popup.activeSelf);
        Assert.Equal(1, PlayerPrefs.GetInt("isConsentGiven", -1));
        Assert.Equal(1, PlayerPrefs.GetInt("userConsentResponse", -1));
        Assert.Null(MoPubAndroid.Configuration.MediationSettings);
        Assert.True(GameAnalytics.Initialized);
        Assert.Equal(1, Time.timeScale);
    }

    [Fact]
    public void AFailedLookupSavesNothingResumesPlayAndIsNotRetried()
    {
        Application.internetReachability = NetworkReachability.NotReachable;
        Launch();
        // With no network, the first Update is expected to make no request at all.
        Assert.Equal(0, requests);

        Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        status = 500;
        manager.SendMessage("Update");
        manager.SendMessage("Update");
        // Two Updates with the network back give only one request, and that request gets a 500.
        Assert.Equal(1, requests);
        Assert.False(File.Exists("PlayerPrefs.txt"));
        Assert.Equal(1, Time.timeScale);
    }

    [Fact]
    public void ALaterLaunchStartsAdsFromTheStoredAnswerAndThePanelReopens()
    {
        Store(1, 1, 1);
        var gdpr = Launch();
        Assert.Equal(0, requests);
        Assert.True(MoPubAndroid.PartnerApi.Consent);
        Assert.True(GameAnalytics.Initialized);

        Click(true); // sets the click guard, which ShowConsetPanel must reset
        Assert.True(gdpr.CanShowConsentDialogue());
        gdpr.ShowConsetPanel();
        Assert.True(popup.activeSelf);
        Click(false);
        Assert.False(MoPubAndroid.PartnerApi.Consent);
        Assert.Null(MoPubAndroid.Configuration.MediationSettings);
    }

    [Fact]
    public void TheSdkInitializedEventAppliesTheStoredAnswerInEurope()
    {
        Store(1, 0, 1);
        Launch();
        // Clearing the consent first shows that the event itself applies the stored decline.
        MoPubAndroid.PartnerApi.Consent = null;
        MoPubManager.SdkInitialized("unit");
        Assert.False(MoPubAndroid.PartnerApi.Consent);
    }

    [Fact]
    public void TheFirstManagerIsTheInstanceAndASecondDestroysItsOwnObject()
    {
        var hidden = GDPRManager.Instance;
        Assert.Equal(HideFlags.HideAndDontSave, hidden.gameObject.hideFlags);
        // Destroying the hidden instance's object lets the next manager become the first one.
        UnityEngine.Object.Destroy(hidden.gameObject);

        manager = new GameObject();
        var first = manager.AddComponent(typeof(GDPRManager));
        var second = new GameObject();
        second.AddComponent(typeof(GDPRManager));

        // The stub's == treats a destroyed object as null; Assert.Null would fail here because the
        // reference itself is not null.
        Assert.True(second == null);
        Assert.Same(first, GDPRManager.Instance);
    }
}

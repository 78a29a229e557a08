// Stand-in for the MoPub ads SDK: it serves no ads; it logs and keeps what it was told, where a
// test can read and reset it, and reports its start through OnSdkInitalizedEvent.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class MoPubManager
{
    public static event Action<string> OnSdkInitalizedEvent;

    // Raised by the SDK once it has started.
    public static void SdkInitialized(string adUnitId) => OnSdkInitalizedEvent?.Invoke(adUnitId);
}

public class MoPubBase
{
    public class SdkConfiguration
    {
        public string AdUnitId;
        public MediationSetting[] MediationSettings;
    }

    public class MediationSetting : Dictionary<string, object>
    {
        public class AdMob : MediationSetting { }
    }
}

public static class MoPubAndroid
{
    public static bool IsSdkInitialized => Configuration != null;
    public static MoPubBase.SdkConfiguration Configuration;
    public static readonly List<string> InterstitialAdUnits = new List<string>();

    public static class PartnerApi
    {
        // The consent last granted (true) or revoked (false); null before either call.
        public static bool? Consent;

        public static void GrantConsent() => Debug.Log("MoPub stand-in: consent granted = " + (Consent = true));

        public static void RevokeConsent() => Debug.Log("MoPub stand-in: consent granted = " + (Consent = false));
    }

    public static void InitializeSdk(string adUnitId) => InitializeSdk(new MoPubBase.SdkConfiguration { AdUnitId = adUnitId });

    public static void InitializeSdk(MoPubBase.SdkConfiguration configuration)
    {
        var settings = (configuration.MediationSettings ?? new MoPubBase.MediationSetting[0]).SelectMany(s => s);
        Debug.Log("MoPub stand-in: started for " + configuration.AdUnitId + " with settings [" + string.Join(", ", settings) + "]");
        Configuration = configuration;
        MoPubManager.SdkInitialized(configuration.AdUnitId);
    }

    public static void LoadInterstitialPluginsForAdUnits(string[] adUnitIds)
    {
        Debug.Log("MoPub stand-in: interstitials loaded for " + string.Join(", ", adUnitIds));
        InterstitialAdUnits.AddRange(adUnitIds);
    }

    public static void Reset()
    {
        Configuration = null;
        PartnerApi.Consent = null;
        InterstitialAdUnits.Clear();
    }
}

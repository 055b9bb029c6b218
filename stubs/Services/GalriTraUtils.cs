// Stands in for the GalriTra ad SDK: a rewarded video plays at once and reports handleReward(type); a test sets AdsLoaded = false to have no ad loaded.
using System;
using UnityEngine;

public class GalriTraUtils : MonoBehaviour
{
    public static GalriTraUtils THIS;
    public static bool AdsLoaded = true;

    public event Action<int> handleReward;
    public event Action handleFalse;

    public bool isVideoLoaded => AdsLoaded;
    public bool isFullLoaded => AdsLoaded;

    private void Awake()
    {
        if (THIS == null)
        {
            THIS = this;
            DontDestroyOnLoad(gameObject);
        }
        else if (THIS != this)
        {
            Destroy(gameObject);
        }
    }

    public void CallShowVideoReward(int type)
    {
        if (AdsLoaded)
        {
            Debug.Log("Ads: rewarded video " + type + " watched");
            handleReward?.Invoke(type);
        }
        else
        {
            Debug.Log("Ads: rewarded video " + type + " not loaded");
            handleFalse?.Invoke();
        }
    }

    public void ShowAdsInterstitial()
    {
        Debug.Log("Ads: interstitial shown");
    }
}

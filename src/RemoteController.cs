/*
 * Holds three ad-tuning values in a singleton that survives scene loads. The values come from
 * PlayerPrefs first and are then replaced by Firebase Remote Config once Firebase's dependency
 * check passes. On success, InitData seeds Remote Config defaults from the cached values and calls
 * Fetch. Fetch's callback activates the result, copies it into the fields and saves it back to
 * PlayerPrefs. Until the asynchronous check calls back, the fields stay at 0, 0 and false.
 */
using System.Collections.Generic;
using Firebase;
using Firebase.Extensions;
using Firebase.RemoteConfig;
using UnityEngine;

public class RemoteController : MonoBehaviour
{
    public static RemoteController instance;
    
    //property
    [System.NonSerialized] public int adsRate;
    [System.NonSerialized] public int adsDelay;
    [System.NonSerialized] public bool forceAds;

    void Awake()
    {
        // Later copies destroy themselves and return early so they never start a second Firebase
        // check.
        if (instance == null)
        {
            instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else if (instance != this)
        {
            Destroy(gameObject);
            return;
        }
        
        FirebaseApp.CheckAndFixDependenciesAsync().ContinueWithOnMainThread(task => {
            var dependencyStatus = task.Result;
            if (dependencyStatus == DependencyStatus.Available) {
                InitData();
            } else {
                LoadDefaultValue();
            }
        });
    }

    void InitData()
    {
        LoadDefaultValue();
        
        // The defaults come from LoadDefaultValue: the last saved values, or 3, 120 and false on
        // first run.
        System.Collections.Generic.Dictionary<string, System.Object> defaults =
            new System.Collections.Generic.Dictionary<string, System.Object>();
 
        // These are the values that are used if we haven't fetched data from the
        // server
        // yet, or if we ask for values that the server doesn't have:
        defaults.Add("adsRate", adsRate);
        defaults.Add("adsDelay", adsDelay);
        defaults.Add("forceAds", forceAds);
 
        FirebaseRemoteConfig.SetDefaults(defaults);
        
        Fetch();
    }

    public void Fetch()
    {
        ConfigSettings configSettings = FirebaseRemoteConfig.Settings;
        configSettings.IsDeveloperMode = true;
        FirebaseRemoteConfig.Settings = configSettings;
        // A zero cache expiration asks the server for fresh values on every call.
        System.Threading.Tasks.Task fetchTask = FirebaseRemoteConfig.FetchAsync(System.TimeSpan.Zero);
        fetchTask.ContinueWithOnMainThread(task => {
            if (task.IsCanceled || task.IsFaulted) {
                // Handle failure
                Debug.Log("Fetch failed.");
            } else {
                // The fetch and update have succeeded, write desired code here.
                Debug.Log("Fetch completed.");
            }
 
            // Load up the freshly downloaded values:
            FirebaseRemoteConfig.ActivateFetched();
            // This also runs after a failed fetch, so the fields take whatever is active, else the
            // defaults from InitData.
            RefrectProperties();
        });
    }

    public static ConfigValue GetValue(string key)
    {
        return FirebaseRemoteConfig.GetValue(key);
    }

    /// <summary>
    /// Numbers arrive as doubles and the cast truncates them, so 2.9 becomes 2.
    /// </summary>
    void RefrectProperties()
    {
        // == インターバル広告を許可するフラグ ==
        forceAds = FirebaseRemoteConfig.GetValue("forceAds").BooleanValue;

        // == リワード広告を何回に1回出すか決める ==
        adsRate = (int)FirebaseRemoteConfig.GetValue("adsRate").DoubleValue;

        // == リワード広告を起動してから何秒に表示出来るように ==
        adsDelay = (int)FirebaseRemoteConfig.GetValue("adsDelay").DoubleValue;
        
        //  == post ==
        SaveDefaultValue();
    }

    private void LoadDefaultValue()
    {
        adsRate = PlayerPrefs.GetInt("adsRate", 3);
        adsDelay = PlayerPrefs.GetInt("adsDelay", 120);
        // forceAds is stored as "True" or "False" by bool.ToString, and Convert.ToBoolean reads
        // either.
        forceAds = System.Convert.ToBoolean(PlayerPrefs.GetString("forceAds", "false"));
    }

    private void SaveDefaultValue()
    {
        PlayerPrefs.SetInt("adsRate", adsRate);
        PlayerPrefs.SetInt("adsDelay", adsDelay);
        PlayerPrefs.SetString("forceAds", forceAds.ToString());
    }
}

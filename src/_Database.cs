/*
 * Keeps one persistent store for save data and for event time taken from a server. Awake sets the
 * single instance and loads Data from PlayerPrefs JSON. Start requests the server time, and
 * resuming retries while none has been obtained. Callers receive Data as a struct copy and must
 * pass changes back through SetData, which saves at once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class _Database : MonoBehaviour
{
    public static _Database instance;
    Data data;
    bool actived;
    DateTime current;
    [SerializeField] string dataName, endEventTime;
    /// <summary>
    /// The response body is read as seconds since the Unix epoch.
    /// </summary>
    [SerializeField] string timeUrl = "http://mega.lantenia.vn/index.php?index=get_time";

    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
            // The first instance survives scene loads; later copies destroy themselves.
            DontDestroyOnLoad(gameObject);

        }
        else if (instance != this)
            Destroy(gameObject);
        // When nothing is saved yet, the default value is the JSON of an empty Data, so a fresh
        // struct loads.
        data = JsonUtility.FromJson<Data>(PlayerPrefs.GetString(dataName, JsonUtility.ToJson(data)));
    }

    private void Start()
    {
        StartCoroutine(GetCurrentTimeFromInternet());
        if (data.completed)
            data.completed = false;
    }

    IEnumerator GetCurrentTimeFromInternet()
    {
        using WWW www = new WWW(timeUrl);
        yield return www;
        if (www.error == null)
        {
            current = new DateTime(1970, 1, 1, 0, 0, 0, 0, System.DateTimeKind.Utc);
            // Subtracting the realtime clock at arrival stores a base that GetCurrentTime moves
            // forward again. Example: server 1,000,000 s at realtime 5 stores 999,995 s; at
            // realtime 65 the current time is 1,000,060 s.
            current = current.AddSeconds(Convert.ToDouble(www.text) - Time.realtimeSinceStartup).ToLocalTime();
            actived = true;
        }
        else
            actived = false;
    }

    private void OnApplicationPause(bool paused)
    {
        // Retries only while no server time has been obtained.
        if (!paused && !actived)
            StartCoroutine(GetCurrentTimeFromInternet());
    }

    public bool Actived
    {
        get { return actived; }
    }

    public void SetData(Data data)
    {
        this.data = data;
        PlayerPrefs.SetString(dataName, JsonUtility.ToJson(data));
    }
    public DateTime GetEndEventTime
    {
        // Parsed with the current culture's rules; an unparsable string makes Convert throw a
        // FormatException.
        get { return Convert.ToDateTime(endEventTime); }
    }

    public DateTime GetCurrentTime
    {
        get
        {
            return current.AddSeconds(Time.realtimeSinceStartup).ToLocalTime();
        }
    }

    public Data GetData
    {
        get { return data; }
    }

    [Serializable]
    public struct Data
    {
        public double cash, idleCash;
        public string offline;
        public int fenceIndex, currentUnlocked, adsBoostRemaining, elevatorRecruitment, warehouseRecruitment, mineShaftRecruitment;
        public List<Profile> profile;
        public _EventFence.Properties fence;
        public _EventElevator.Properties elevator;
        public _EventWarehouse.Properties warehouse;
        public List<_EventMineShaft.Properties> mineShaft;

        public bool onGoing, completed;
        public int eventPoints, missionUnlocked;
        public MissionTYPE missionTYPE;
        public List<int> rewardedClaim;

        /// <summary>
        /// Resets progress and building state only; the event fields (onGoing, completed,
        /// eventPoints, missionUnlocked, missionTYPE, rewardedClaim) keep their values.
        /// </summary>
        public void Initialize()
        {
            cash = 0;
            idleCash = 0;
            fenceIndex = 0;
            currentUnlocked = 0;
            adsBoostRemaining = 0;
            offline = string.Empty;
            elevatorRecruitment = 0;
            warehouseRecruitment = 0;
            mineShaftRecruitment = 0;
            profile = new List<Profile>();
            fence = new _EventFence.Properties();
            elevator = new _EventElevator.Properties();
            warehouse = new _EventWarehouse.Properties();
            mineShaft = new List<_EventMineShaft.Properties>();
        }
    }
}

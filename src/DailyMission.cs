/*
 * Runs one mission a day, using the server's time. Initialize fetches that time and, on a new
 * date, clears a completed mission so another can be started. OpenDailyMissionPopup lists each
 * mission tier's rewards, scaled by the total idle cash across all mines. StartMission freezes the
 * chosen tier's rewards into the shared Properties before handing control to the controller.
 * Property must be assigned before Initialize, which reads properties.lastMissionTime.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DailyMission : MonoBehaviour
{
    #region Privates Variables

    private DateTime current;
    private DateTime lastQuest;
    private string description = "Today number of daily mission : ";
    /// <summary>
    /// Refreshed from Controller.instance.Data each time GetIdleCash runs. OpenDailyMissionPopup
    /// relies on that call happening before it reads data.mine.
    /// </summary>
    private Database.Data data;
    private Properties properties;

    #endregion

    #region Serialized Variables

    [SerializeField] private Graphic graphic;
    [SerializeField] private Setting setting;
    [SerializeField] private Text descriptionLabel;
    [SerializeField] private GameObject missiontComplete;
    [SerializeField] private GameObject dailyMissionButton;
    [SerializeField] private MissionElement[] missionElement;
    [SerializeField] private string timeUrl = "http://time-server.example/index.php?index=get_time";

    #endregion

    #region Properties
    public Properties Property { get =>  properties; set => properties = value; }

    #endregion

    #region Events
    public void Initialize()
    {
        StartCoroutine(Initializing());
    }

    IEnumerator Initializing()
    {
        using WWW www = new WWW(timeUrl);
        yield return www;

        if (www.error == null)
        {
            dailyMissionButton.SetActive(true);
            current = new DateTime(1970, 1, 1, 0, 0, 0, 0, System.DateTimeKind.Utc);
            current = current.AddSeconds(Convert.ToDouble(www.text)).ToLocalTime();
            // An empty value is replaced by the text of a default DateTime so that
            // Convert.ToDateTime has a date to parse.
            if(properties.lastMissionTime == string.Empty)
            {
                properties.lastMissionTime = new DateTime().ToString();
            }
            lastQuest = Convert.ToDateTime(properties.lastMissionTime);
            if (lastQuest.Date != current.Date)
            {
                // Only a completed mission is reset on a new date. A received or unstarted mission
                // carries over unchanged.
                if (properties.missionState == MissionState.Complete)
                {
                    properties.Initialize();
                }
            }
        }
    }

    public void OpenDailyMissionPopup()
    {
        for(int i =0;i<missionElement.Length;i++)
        {
            missionElement[i].bonusCash.text = Utilities.ConvertCash(GetIdleCash() * setting.missionReward[i].rewardTime);
            missionElement[i].bonusSuperCash.text = setting.missionReward[i].superCashBonus.ToString();
            // Tiers at or beyond the mine count show a notification and stay locked. With 2 mines,
            // tiers 0 and 1 can start and tier 2 shows the notification.
            missionElement[i].notification.SetActive(i>=data.mine.Count);
            missionElement[i].startButton.interactable =i < data.mine.Count && properties.missionState != MissionState.Complete;
        }
        // Shows the missions remaining today: "1/1" until one is completed, then "0/1".
        descriptionLabel.text = description + (properties.missionState!=MissionState.Complete? "1/1" : "0/1");
        missiontComplete.SetActive(properties.missionState== MissionState.Complete);
        graphic.ShowPopup(true, Graphic.Dialog.DailyMission);
    }

    public void StartMission(int missionID)
    {
        // Rewards are fixed when the mission starts, as total idle cash times the tier's
        // rewardTime. A mission ID outside 0 to 2 leaves missionTYPE unchanged.
        properties.cashBonus = GetIdleCash() * setting.missionReward[missionID].rewardTime;
        properties.superCashBonus = setting.missionReward[missionID].superCashBonus;
        properties.currentMissionTime = current.ToString();
        properties.missionState = MissionState.Received;
        switch (missionID)
        {
            case 0:
                properties.missionTYPE = MissionTYPE.Beginner;
                break;
            case 1:
                properties.missionTYPE = MissionTYPE.Intermediate;
                break;
            case 2:
                properties.missionTYPE = MissionTYPE.Advanced;
                break;
        }

        Controller.instance.ComeInMission();
    }

    public void CloseDailyMissionPopup()
    {
        graphic.ShowPopup(false, Graphic.Dialog.DailyMission);
    }

    /// <summary>
    /// Sums the stored idle cash of every mine, except the target mine, which uses the controller's
    /// live value. Example: mines 100, 200 and 300 with target 1 and a live value of 250 give 650.
    /// </summary>
    private double GetIdleCash()
    {
        double totalCash = 0;

        data = Controller.instance.Data;

        for (int i = 0; i < data.mine.Count; i++)
        {
            if (i != data.targetMine)
            {
                totalCash += data.mine[i].idleCash;
            }
            else
            {
                totalCash += Controller.instance.GetIdleCash();
            }
        }


        return totalCash;
    }

    #endregion

    #region Structs, Enum

    

    [Serializable]
    public struct MissionElement
    {
        public Button startButton;
        public Text bonusCash;
        public Text bonusSuperCash;
        public GameObject notification;
    }

    [Serializable]
    public struct Properties
    {
        public double cashBonus;
        public int superCashBonus;

        public string lastMissionTime;
        public string currentMissionTime;

        public MissionTYPE missionTYPE;
        public MissionState missionState;

        /// <summary>
        /// Clears only the bonuses and the state. The mission times and missionTYPE keep their
        /// values.
        /// </summary>
        public void Initialize()
        {
            cashBonus = 0;
            superCashBonus = 0;

            missionState = MissionState.None;
        }
    }

    #endregion
}

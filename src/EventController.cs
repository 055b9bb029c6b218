/*
 * Runs the timed event screens: it checks whether the event is live, counts down the time left,
 * fills the mission and reward popups from inspector arrays, and grants claimed rewards. Start
 * caches save data and calls CheckEvent, which starts the Remaining countdown once per live
 * period. Pausing clears available and stops every coroutine, and resuming calls CheckEvent again.
 * Save data is a struct copy read from _Database and written back with SetData after each change.
 * Reward and mission items match eventReward and eventMission by index, and the code relies on a
 * fixed child order inside each item.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;
using TMPro;

public class EventController : MonoBehaviour
{
    [SerializeField] FlyCam flyCam;
    [SerializeField] Gacha gacha;
    [SerializeField] Graphic graphic;
    [SerializeField] Network network;
    [SerializeField] Text rewardPoints;
    [SerializeField] GameObject overlay, worldMap, notifyIcon, eventPopup, rewardPopup, eventPackPopup;
    [SerializeField] LoadingFake loadingFake;
    [SerializeField] Text[] remainingTime;
    [SerializeField] GameObject[] eventPack;
    /// <summary>
    /// rewardItems[i] reads eventReward[i] and eventItems[i] reads eventMission[i], so neither UI
    /// array may be longer than its data array.
    /// </summary>
    [SerializeField] GameObject[] eventItems, rewardItems;
    [SerializeField] EventReward[] eventReward;
    [SerializeField] EventMission[] eventMission;
    /// <summary>
    /// True while a countdown runs; it keeps CheckEvent from starting a second one and gates the
    /// mission buttons and the notify icon.
    /// </summary>
    bool available;
    int totalSeconds;
    _Database.Data data;
    WaitForSeconds waitForSeconds;
    string eventNotAvailable = "Event not available";
    string notification = "Claim reward successfully";

    public enum RewardTYPE
    {
        Chest, Boost, SuperCash, ManagerCard
    }

    [Serializable]
    public struct EventReward
    {
        public RewardTYPE rewardTYPE;
        public int rewardValue;
        public int rewardCount;
        public int eventPointToClaim;
        public Sprite rewardImage;
    }

    [Serializable]
    public struct LoadingFake
    {
        public Image loadingBar;
        public float loadingTime;
        public GameObject screen;
    }

    [Serializable]
    public struct EventMission
    {
        public MissionTYPE missionTYPE;
        public int eventRewardMidPoints;
    }

    void Start()
    {
        data = _Database.instance.GetData;
        // Saves made before the claim list existed load with it null, so an empty list is
        // assigned.
        if (data.rewardedClaim == null)
        {
            data.rewardedClaim = new List<int>();
        }
        // With loadingTime 2, each step waits 0.02 s, so the 101 steps of Loading take about 2 s.
        waitForSeconds = new WaitForSeconds(loadingFake.loadingTime / 100);
        CheckEvent();
    }

    public void OpenEventPackPopup()
    {
        eventPopup.SetActive(false);
        eventPackPopup.SetActive(true);
    }

    public void BuyEventPackOnBanner()
    {
        // Runs only after a completed purchase: it reads fresh save data, adds 20000 event points,
        // saves, then grants a 20-card warehouse manager.
        Action eventPackPurchase = delegate
        {
            Notify.instance.ShowNotification("Purchase Complete.");
            _Database.Data data = _Database.instance.GetData;
            data.eventPoints += 20000;
            _Database.instance.SetData(data);
            ManagerCard manager = new ManagerCard();
            manager.position = Position.Warehouse;
            manager.addCard = manager.leftCard = 20;
            manager.skill = Skill.GiftPigAppearRate;
            manager.level = 0;
            Manager.instance.AddManagerCard(manager);
            Sound.instance.Play("Purchased");
            CloseAllPopup();
            Tracking.instance.IAP("EventPack");
        };

        Action buyProduct = delegate
        {
            InAppPurchase.instance.BuyProduct(11, eventPackPurchase);
        };
        // The connection check runs buyProduct, which requests product 11 and passes
        // eventPackPurchase as the completion callback.
        network.CheckInternetConnection(buyProduct);
    }

    //CHECK EVENT ON COMING OR NOT
    void CheckEvent()
    {
        if (_Database.instance.Actived)
        {
            DateTime current = _Database.instance.GetCurrentTime;
            DateTime endTime = _Database.instance.GetEndEventTime;
            // Example: end 20:00:00 and now 19:58:30 give 90 seconds; a past end time gives zero
            // or less, so no countdown starts.
            totalSeconds = (int)endTime.Subtract(current).TotalSeconds;
            if (totalSeconds > 0 && !available)
            {
                available = true;
                StartCoroutine(Remaining(totalSeconds));
            }
        }
        else
        {
            // Without server time, every label shows the not-available text and every event pack
            // banner is hidden.
            for (int i = 0; i < remainingTime.Length; i++)
                remainingTime[i].text = eventNotAvailable;
            for (int j = 0; j < eventPack.Length; j++)
                eventPack[j].SetActive(false);
        }
    }

    public void RewardPopupDisplay()
    {
        data = _Database.instance.GetData;
        int points = data.eventPoints;
        rewardPoints.text = points.ToString();
        for (int i = 0; i < rewardItems.Length; i++)
        {
            // Child 0/0 holds the threshold label, child 1 the claim button, child 2 the claimed
            // marker, and child 3/0 the reward image with its count text.
            rewardItems[i].transform.GetChild(0).GetChild(0).GetComponent<Text>().text = "Get  <color=#F1FF00FF>" + Utilities.ConvertCash(eventReward[i].eventPointToClaim) + "</color>  Event Points";
            // An unclaimed reward's button is enabled only once points reach its threshold; a
            // claimed one hides the button and shows the marker.
            if (!data.rewardedClaim.Contains(i))
                rewardItems[i].transform.GetChild(1).GetComponent<Button>().interactable = points >= eventReward[i].eventPointToClaim;
            else
            {
                rewardItems[i].transform.GetChild(1).gameObject.SetActive(false);
                rewardItems[i].transform.GetChild(2).gameObject.SetActive(true);
            }
            rewardItems[i].transform.GetChild(3).GetChild(0).GetComponent<Image>().sprite = eventReward[i].rewardImage;
            // SuperCash shows its value and every other type shows its count.
            rewardItems[i].transform.GetChild(3).GetChild(0).GetChild(0).GetComponent<Text>().text = eventReward[i].rewardTYPE == RewardTYPE.SuperCash ? eventReward[i].rewardValue.ToString() : eventReward[i].rewardCount.ToString();
        }
        eventPopup.SetActive(false);
        rewardPopup.SetActive(true);
        Sound.instance.Play("Popup");
    }

    public void EventPopupDisplay()
    {
        for (int i = 0; i < eventItems.Length; i++)
        {
            eventItems[i].transform.GetChild(2).GetChild(0).GetChild(0).GetComponent<Text>().text = eventMission[i].eventRewardMidPoints.ToString();
            Button selectEventOption = eventItems[i].transform.GetChild(3).GetComponent<Button>();
            // While a mission runs, only its own button is enabled; otherwise every index up to
            // missionUnlocked is. Example: missionUnlocked 1 and nothing ongoing enable items 0
            // and 1. Both cases also need available.
            if (data.onGoing)
                selectEventOption.interactable = ((int)data.missionTYPE == i && available);
            else
                selectEventOption.interactable = (i <= data.missionUnlocked && available);
            // Compares the mission enum's integer value with the item index to mark the running
            // mission.
            eventItems[i].transform.GetChild(0).GetChild(0).gameObject.SetActive(((int)data.missionTYPE == i) && data.onGoing);
        }
        // Camera dragging stays off while the popup is open; CloseAllPopup turns it back on.
        flyCam.CanDrag = false;
        graphic.PopupIsShow = true;
        overlay.SetActive(true);
        eventPopup.SetActive(true);
        CheckNotification();
        Sound.instance.Play("Popup");
    }

    IEnumerator Remaining(int seconds)
    {
        totalSeconds = seconds;
        // This local one-second wait is separate from the loading-step field of the same name.
        WaitForSeconds waitForSeconds = new WaitForSeconds(1f);
        while (totalSeconds > 0)
        {
            // Labels are written before the wait, so the full remaining time shows for the first
            // second.
            for (int j = 0; j < remainingTime.Length; j++)
                remainingTime[j].text = "Time left: " + "<color=#FFEE00FF>" + Utilities.ConvertTime(totalSeconds) + "</color>";
            yield return waitForSeconds;
            if (totalSeconds > 0)
                totalSeconds--;
        }
        // Once the count reaches zero, the labels switch to the not-available text.
        for (int i = 0; i < remainingTime.Length; i++)
            remainingTime[i].text = eventNotAvailable;
    }

    public void CloseEventRewardPopup()
    {
        CheckNotification();
        eventPopup.SetActive(true);
        rewardPopup.SetActive(false);
    }

    public void CloseAllPopup()
    {
        // While the world map is active, camera dragging and the popup flag are left unchanged.
        if (!worldMap.activeInHierarchy)
        {
            flyCam.CanDrag = true;
            graphic.PopupIsShow = false;
        }
        overlay.SetActive(false);
        eventPopup.SetActive(false);
        rewardPopup.SetActive(false);
        eventPackPopup.SetActive(false);
    }

    void CheckNotification()
    {
        if (!available)
            return;
        data = _Database.instance.GetData;
        int points = data.eventPoints;
        // The icon shows at the first reward that is reachable and unclaimed. If none qualifies,
        // it is hidden at the last index. Example: with 500 points, thresholds 100 and 1000, and
        // reward 0 claimed, the icon is hidden.
        for (int i = 0; i < eventReward.Length; i++)
        {
            if (points >= eventReward[i].eventPointToClaim && !data.rewardedClaim.Contains(i))
            {
                notifyIcon.SetActive(true);
                break;
            }
            else if (i == eventReward.Length - 1)
                notifyIcon.SetActive(false);
        }

    }

    //Select option event
    public void SelectEventMine(int index)
    {
        data = _Database.instance.GetData;
        switch (index)
        {
            case 0:
                data.missionTYPE = MissionTYPE.Beginner;
                break;
            case 1:
                data.missionTYPE = MissionTYPE.Intermediate;
                break;
            case 2:
                data.missionTYPE = MissionTYPE.Advanced;
                break;
        }
        data.onGoing = true;
        _Database.instance.SetData(data);

        StartCoroutine(Loading());
    }

    IEnumerator Loading()
    {
        loadingFake.screen.SetActive(true);
        // Steps 0 to 100 fill the bar from 0 to 1. After the last step the event mine is entered.
        for (int i = 0; i < 101; i++)
        {
            loadingFake.loadingBar.fillAmount = i / 100f;
            yield return waitForSeconds;
        }
        Controller.instance.ComeInEventMine();
    }
    public void ClaimReward(int index)
    {
        data = _Database.instance.GetData;
        // The index is saved before the reward is granted, so the popups treat it as claimed from
        // now on.
        data.rewardedClaim.Add(index);
        _Database.instance.SetData(data);
        rewardItems[index].transform.GetChild(1).gameObject.SetActive(false);
        rewardItems[index].transform.GetChild(2).gameObject.SetActive(true);
        switch (eventReward[index].rewardTYPE)
        {
            case RewardTYPE.Boost:
                Item boostItem = new Item();
                // A boost item lasts 3600 seconds, with its strength and count taken from the
                // reward entry.
                boostItem.boostDuration = 3600;
                boostItem.boostEffective = eventReward[index].rewardValue;
                boostItem.itemCount = eventReward[index].rewardCount;
                boostItem.itemTYPE = ItemTYPE.BoostIncome;
                Inventory.instance.Add(boostItem);
                break;
            case RewardTYPE.SuperCash:
                Controller.instance.SetSuperCash(eventReward[index].rewardValue);
                break;
            case RewardTYPE.ManagerCard:
                ManagerCard manager = new ManagerCard();
                manager.position = Position.Elevator;
                manager.addCard = manager.leftCard = eventReward[index].rewardCount;
                manager.skill = Skill.MultiplyTotalTransportation;
                manager.level = 0;
                Manager.instance.AddManagerCard(manager);
                break;
            case RewardTYPE.Chest:
                gacha.OpenBoxEventReward();
                break;
        }
        Notify.instance.ShowNotification(notification);
        Sound.instance.Play("Rewarded");
        // Every fifth reward is reported with its 1-based number: 5, 10, 15 or 20.
        if (index == 4 || index == 9 || index == 14 || index == 19)
            Tracking.instance.EventRewarded(index + 1);
    }

    private void OnApplicationPause(bool paused)
    {
        if (paused)
        {
            // Pausing stops both the countdown and the fake loading. Clearing available lets
            // CheckEvent restart the countdown on resume.
            available = false;
            StopAllCoroutines();
        }
        else
        {
            CheckEvent();
            // An interrupted fake loading restarts from an empty bar.
            if (loadingFake.screen.activeSelf)
                StartCoroutine(Loading());
        }
    }
}

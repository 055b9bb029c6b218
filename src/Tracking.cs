/*
 * Singleton that records analytics events: every method builds an event name and value and passes
 * them to Send, which only writes them to the Unity log. The first instance lasts across scenes
 * and copies destroy themselves. AdsCount counts ads for this run only, while DailyRewardCount and
 * EventCount are kept in PlayerPrefs across runs.
 */
using UnityEngine;

public class Tracking : MonoBehaviour
{
    public static Tracking instance;

    public int AdsCount { get; private set; }

    public int DailyRewardCount
    {
        get { return PlayerPrefs.GetInt("DailyRewardCount", 0); }
        set
        {
            // One assignment both saves the count and sends it as an event.
            PlayerPrefs.SetInt("DailyRewardCount", value);
            Send("DailyRewardCount", value.ToString());
        }
    }

    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else if (instance != this)
        {
            Destroy(gameObject);
        }
    }

    public void AdsRevenue(string placement)
    {
        AdsCount++;
        Send("AdsRevenue", placement + " (ads shown: " + AdsCount + ")");
    }

    public void SessionAction(string action, int firstOpen)
    {
        // Only firstOpen == 1 adds the first open note; any other value sends the action alone.
        Send("SeasionAction", action + (firstOpen == 1 ? " (first open)" : string.Empty));
    }

    public void IAP(string product)
    {
        Send("IAP", product);
    }

    public void EventDifficult(string difficult)
    {
        Send("EventDifficult", difficult);
    }

    public void EventCount()
    {
        // Saved before sending, so the first call ever sends 1.
        int count = PlayerPrefs.GetInt("EventCount", 0) + 1;
        PlayerPrefs.SetInt("EventCount", count);
        Send("EventCount", count.ToString());
    }

    public void EventRewarded(int reward)
    {
        Send("EventRewarded", reward.ToString());
    }

    public void SuperCashUseUnlockRoom(int superCash, int room)
    {
        // Example: room 3 for 50 super cash sends "UnlockRoom3: 50".
        Send("SuperCashUse", "UnlockRoom" + room + ": " + superCash);
    }

    public void SuperCashUseBuyBoost(int superCash, string boost)
    {
        Send("SuperCashUse", boost + ": " + superCash);
    }

    public void SuperCashUseBuyCash(int superCash, string cash)
    {
        Send("SuperCashUse", cash + ": " + superCash);
    }

    public void SuperCashUseBuyBox(int superCash, string box)
    {
        Send("SuperCashUse", box + ": " + superCash);
    }

    private void Send(string eventName, string value)
    {
        Debug.Log("Tracking " + eventName + ": " + value);
    }
}

/*
 * Keeps popup counters and pack purchase flags in PlayerPrefs behind a static instance set in
 * Awake. Each get reads the key and each set writes it at once, with 0 when no key exists.
 */
using UnityEngine;

public class PopupData : MonoBehaviour
{
    public static PopupData instance;

    public int hiredManagerByAds
    {
        get { return PlayerPrefs.GetInt("HiredManagerByAds", 0); }
        set { PlayerPrefs.SetInt("HiredManagerByAds", value); }
    }

    public int sessionCount
    {
        get { return PlayerPrefs.GetInt("SessionCount", 0); }
        set { PlayerPrefs.SetInt("SessionCount", value); }
    }

    private void Awake()
    {
        instance = this;
    }

    public bool IsBought(int productIndex)
    {
        // A pack counts as bought only when its key holds exactly 1.
        return PlayerPrefs.GetInt("BoughtPack" + productIndex, 0) == 1;
    }

    public void SetBought(int productIndex)
    {
        PlayerPrefs.SetInt("BoughtPack" + productIndex, 1);
    }
}

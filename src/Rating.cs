/*
 * Shows the rating dialog and keeps the answer in PlayerPrefs under "Rated": 1 after opening the
 * store link, 2 after declining. RateLater closes without saving, so Rated stays 0.
 */
using UnityEngine;

public class Rating : MonoBehaviour
{
    [SerializeField] private Graphic graphic;
    [SerializeField] private string storeURL;

    private string rated = "Rated";

    public int Rated
    {
        get { return PlayerPrefs.GetInt(rated, 0); }
    }

    public void RatingPopup(bool value)
    {
        graphic.ShowPopup(value, Graphic.Dialog.Rating);
    }

    public void RateNow()
    {
        PlayerPrefs.SetInt(rated, 1);
        Application.OpenURL(storeURL);
        RatingPopup(false);
    }

    public void RateLater()
    {
        RatingPopup(false);
    }

    public void NoThanks()
    {
        PlayerPrefs.SetInt(rated, 2);
        RatingPopup(false);
    }
}

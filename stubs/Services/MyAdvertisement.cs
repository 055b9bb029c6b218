// Stands in for the second ad SDK's MyAdvertisement: watchedAds (set by a test) spares the player forced interstitials.
public class MyAdvertisement
{
    public static MyAdvertisement instance = new MyAdvertisement();

    public bool watchedAds;
}

// Stands in for the second ad SDK's MyAdvertisement: watchedAds, which spares the player forced interstitials, stays false.
public class MyAdvertisement
{
    public static MyAdvertisement instance = new MyAdvertisement();

    public bool watchedAds;
}

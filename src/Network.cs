using System.Collections;
using UnityEngine;

public class Network : MonoBehaviour {
    public void CheckInternetConnection(System.Action hasConnected) {
        StartCoroutine(InternetChecking(hasConnected));
    }

    private IEnumerator InternetChecking(System.Action hasConnected) {
        WWW www = new WWW("https://www.google.com");

        yield return www;

        if (www.error != null) {
            Notify.instance.ShowNotification("No internet connection.");
            Sound.instance.Play("Notification");
        } else {
            hasConnected();
        }
    }
}

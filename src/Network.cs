/*
 * Checks connectivity by requesting the configured URL in a coroutine; on any error it shows a
 * notification and plays a sound, otherwise it invokes the callback.
 */
using System.Collections;
using UnityEngine;

public class Network : MonoBehaviour {
    [SerializeField] private string checkUrl = "https://www.google.com";

    public void CheckInternetConnection(System.Action hasConnected) {
        StartCoroutine(InternetChecking(hasConnected));
    }

    private IEnumerator InternetChecking(System.Action hasConnected) {
        using WWW www = new WWW(checkUrl);

        yield return www;

        if (www.error != null) {
            Notify.instance.ShowNotification("No internet connection.");
            Sound.instance.Play("Notification");
        } else {
            hasConnected();
        }
    }
}

/*
 * Shows a one-line notification through a static instance set in Awake, stopping any running
 * animation so each message replays it from the start.
 */
using UnityEngine;
using UnityEngine.UI;

public class Notify : MonoBehaviour {
    [SerializeField]
    private Text notificationLabel;
    [SerializeField]
    private Animation animations;

    public static Notify instance;

    private void Awake() {
        instance = this;
    }

    public void ShowNotification(string notification) {
        notificationLabel.text = notification;

        if (animations.isPlaying) {
            animations.Stop();
        }

        animations.Play("Notification");
    }
}

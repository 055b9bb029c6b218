/*
 * Each time the object is enabled, shows one randomly picked configured message in the bubble
 * label.
 */
using UnityEngine;
using UnityEngine.UI;

public class Slogan : MonoBehaviour
{
    [SerializeField] private Text bubbleLabel;
    [SerializeField] private string[] notification;

    void OnEnable()
    {
        bubbleLabel.text = notification[Random.Range(0, notification.Length)];
    }
}

using UnityEngine;
using UnityEngine.UI;

#pragma warning disable 0168 // variable declared but not used.
#pragma warning disable 0219 // variable assigned but not used.
#pragma warning disable 0414 // private field assigned but not used.

public class Slogan : MonoBehaviour
{
    [SerializeField] private Text bubbleLabel;
    [SerializeField] private string[] notification;

    void OnEnable()
    {
        bubbleLabel.text = notification[Random.Range(0, notification.Length)];
    }
}

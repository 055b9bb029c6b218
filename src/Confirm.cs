/*
 * Shows a yes/no popup that holds one pending action; Yes runs it after closing, while No and
 * CloseConfirm drop it.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class Confirm : MonoBehaviour
{
    [SerializeField] private GameObject confirmPopup;
    [SerializeField] private Text messageLabel;

    private Action onYes;

    public bool isShowing;

    public static Confirm instance;

    private void Awake()
    {
        instance = this;
    }

    public void ShowConfirm(Action onYes, string message)
    {
        this.onYes = onYes;
        messageLabel.text = message;
        confirmPopup.SetActive(true);
        isShowing = true;
        Sound.instance.Play("Popup");
    }

    public void Yes()
    {
        // The action is copied first because CloseConfirm clears onYes; it then runs with the
        // popup already closed, so it may open a new confirm.
        var action = onYes;
        CloseConfirm();
        action();
    }

    public void No()
    {
        CloseConfirm();
    }

    public void CloseConfirm()
    {
        onYes = null;
        isShowing = false;
        confirmPopup.SetActive(false);
    }
}

/*
 * A sprite button whose click event fires only while it is interactable; the sprite colour shows
 * the normal or disabled state.
 */
using UnityEngine;
using UnityEngine.Events;

public class GUIButton : MonoBehaviour
{
    [SerializeField] private SpriteRenderer buttonRenderer;
    [SerializeField] private Color normalColor = Color.white;
    [SerializeField] private Color disableColor = Color.gray;

    private bool interactable = true;

    public UnityEvent onClicked = new UnityEvent();

    public void Interactable(bool value)
    {
        interactable = value;
        buttonRenderer.color = value ? normalColor : disableColor;
    }

    public void Click()
    {
        // Clicks made while the button is disabled are dropped, not queued.
        if (interactable)
            onClicked.Invoke();
    }
}

/*
 * At start, moves the top bar down by offset when the main camera's width-to-height ratio is at or
 * below notchAspect, e.g. 1080 by 2340 gives about 0.46.
 */
using UnityEngine;

public class RabbitEarFix : MonoBehaviour
{
    [SerializeField] private float notchAspect;
    [SerializeField] private float offset;
    [SerializeField] private RectTransform topBar;

    private void Start()
    {
        if (Camera.main.aspect <= notchAspect)
            topBar.anchoredPosition = new Vector2(topBar.anchoredPosition.x, topBar.anchoredPosition.y - offset);
    }
}

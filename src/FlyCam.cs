/*
 * Scrolls the camera up and down by mouse or touch drag. A press must be held for pressedTime
 * seconds before dragging starts. The drag distance in world units then sets a clamped target
 * height, and the camera eases toward that target every frame. Start sizes the orthographic view
 * from the screen aspect, and the CanDrag setter lets other code turn dragging off and clear its
 * state.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class FlyCam : MonoBehaviour
{
    [SerializeField]
    private float dragSpeed;

    [SerializeField]
    private float smoothTime;

    [SerializeField]
    private float cameraFixed;

    [SerializeField]
    private float pressedTime;

    [SerializeField]
    private float minPosition;

    [SerializeField]
    private float maxPosition;

    private float timer;
    private bool canDrag = true;
    private bool onDrag;

    private Vector3 offset;
    private Vector3 target;
    private Camera mainCamera;
    private Vector3 touchPosition;
    private Transform cacheTransform;
    private RabbitEarFix rabbitEarFix;

    private void Start()
    {
        mainCamera = Camera.main;
        cacheTransform = transform;
        rabbitEarFix = GetComponent<RabbitEarFix>();

        // Screens with an aspect of about 0.75 divide by a fixed value instead of their own
        // aspect.
        if (Mathf.Approximately(mainCamera.aspect, .75f))
        {
            mainCamera.orthographicSize = cameraFixed / 0.5625f;
        }
        else
        {
            mainCamera.orthographicSize = cameraFixed / mainCamera.aspect;
        }
    }

    public bool CanDrag
    {
        set
        {
            canDrag = value;

            if (!canDrag) Reset();
        }
    }

    private void Update()
    {
        if (!canDrag) return;

        if (!onDrag && Input.GetMouseButtonDown(0))
        {
            touchPosition = mainCamera.ScreenToWorldPoint(Input.mousePosition);
            timer = pressedTime;
        }

        // Dragging begins only once the press has lasted pressedTime seconds; a release before
        // that runs Reset and cancels it.
        if (timer > 0f)
        {
            timer -= Time.deltaTime ;
            if (timer <= 0f) onDrag = true;
        }

        if (onDrag && Input.GetMouseButton(0))
        {
            offset = mainCamera.ScreenToWorldPoint(Input.mousePosition) - touchPosition;

            offset *= dragSpeed;
            // Moving the pointer up lowers the camera: with bounds -10 and 0, a position.y of -2
            // and an offset.y of 3, the target becomes -5.
            float clampPosition = Mathf.Clamp(cacheTransform.position.y - offset.y, minPosition, maxPosition);
            target = new Vector3(cacheTransform.position.x, clampPosition, cacheTransform.position.z);
        }

        if (Input.GetMouseButtonUp(0)) Reset();

        // The target is never cleared after a drag, so the camera keeps easing toward the last
        // target even after release.
        if (target != Vector3.zero)
            cacheTransform.position = Vector3.Lerp(cacheTransform.position, target, Time.deltaTime * smoothTime);
    }

    private void Reset()
    {
        timer = 0f;
        onDrag = false;
        offset = touchPosition = Vector3.zero;
    }
}

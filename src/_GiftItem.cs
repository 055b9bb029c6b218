/*
 * Flies a gift at a fixed speed, first to position and then to target. On arrival it credits its
 * cash to _Events when that instance exists, otherwise to Controller, and then hides itself.
 */
using System.Collections;
using UnityEngine;

public class _GiftItem : MonoBehaviour
{
    [SerializeField] float speed = 10f;

    public void Initialize(double cash, Vector3 position, Transform target)
    {
        StartCoroutine(Fly(cash, position, target));
    }

    IEnumerator Fly(double cash, Vector3 position, Transform target)
    {
        while (transform.position != position)
        {
            transform.position = Vector3.MoveTowards(transform.position, position, Time.deltaTime * speed);
            yield return null;
        }

        // target.position is read every frame, so the gift follows a target that moves.
        while (transform.position != target.position)
        {
            transform.position = Vector3.MoveTowards(transform.position, target.position, Time.deltaTime * speed);
            yield return null;
        }

        if (_Events.instance != null)
            _Events.instance.SetCash(cash);
        else
            Controller.instance.SetCash(cash);

        gameObject.SetActive(false);
    }
}

/*
 * Moves one miner through a repeating coroutine cycle. The miner walks from its resting spot to a
 * dig point, digs for a time based on capacity and speed, and carries the load to the shaft's
 * gathering point. There it deposits cash and walks back to rest. If the shaft has a manager, the
 * cycle restarts on its own; if not, the miner goes idle, tells the shaft, and waits for
 * StartMining.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class _EventMiner : MonoBehaviour
{
    private Animator animator;
    private _EventMineShaft mineShaft;

    private bool isIdle = true;
    private Vector3 gatheringPoint;
    private Vector3 exploitedPoint;
    private Vector3 restingPosition;

    private Transform myselfTransform;
    private Transform animatorTransform;

    private float miningTime;
    private float walkingSpeed;

    public bool IsIdle { get { return isIdle; } }

    private void Awake()
    {
        myselfTransform = transform;
        restingPosition = myselfTransform.position;
        animator = GetComponentInChildren<Animator>();
        animatorTransform = animator.transform;
    }

    public void Initialize(_EventMineShaft mineShaft)
    {
        this.mineShaft = mineShaft;
        gatheringPoint = mineShaft.GatheringPoint;
        // The dig point keeps the miner's own offset: its current position shifted right by the
        // gap between exploit and gather points. For example, gather x 2 and exploit x 7 moves it
        // 5 units right.
        exploitedPoint = transform.position + Vector3.right * (mineShaft.ExploitedPoint.x - mineShaft.GatheringPoint.x);
    }

    public void StartMining()
    {
        isIdle = false;
        StartCoroutine(Mining());
    }

    private void Animate(string clip, float speed = 1.0f)
    {
        switch (clip)
        {
            case "Walk":
            case "Collect":
                walkingSpeed = mineShaft.Property.walkingSpeed * speed;
                break;

            case "Digging":
                // Dig time is capacity divided by boosted speed; for example, capacity 20 at speed
                // 5 with boost 2 takes 2 seconds.
                miningTime = (float)(mineShaft.Property.workerCapacity / (mineShaft.Property.miningSpeed * speed));
                break;
        }

        animator.speed = speed;
        animator.Play(clip);
    }

    IEnumerator Mining()
    {
        Animate("Walk", mineShaft.Boosts.walkingSpeed);

        // Exact comparison ends the loop because MoveTowards lands exactly on the target once it
        // is within one step.
        while (myselfTransform.position != exploitedPoint)
        {
            myselfTransform.position = Vector3.MoveTowards(myselfTransform.position, exploitedPoint, Time.deltaTime * walkingSpeed);
            yield return null;
        }

        Animate("Digging", mineShaft.Boosts.miningSpeed);
        yield return new WaitForSeconds(miningTime);
        // Turns the model around for the trip back, and turns it again after the deposit.
        animatorTransform.eulerAngles += Vector3.up * 180.0f;
        Animate("Collect", mineShaft.Boosts.walkingSpeed);

        while (myselfTransform.position != gatheringPoint)
        {
            myselfTransform.position = Vector3.MoveTowards(myselfTransform.position, gatheringPoint, Time.deltaTime * walkingSpeed);
            yield return null;
        }

        animatorTransform.eulerAngles += Vector3.up * 180.0f;
        mineShaft.SetCash(mineShaft.Property.workerCapacity);

        if (mineShaft.Profiles == null)
            Animate("Walk", mineShaft.Boosts.walkingSpeed);

        while (myselfTransform.position != restingPosition)
        {
            myselfTransform.position = Vector3.MoveTowards(myselfTransform.position, restingPosition, Time.deltaTime * walkingSpeed);
            yield return null;
        }

        // With a manager, a fresh Mining coroutine starts right away; without one, the miner stays
        // idle until StartMining is called again.
        if (mineShaft.Profiles == null)
        {
            isIdle = true;
            mineShaft.IdleMiner();
            Animate("Idle");
        }
        else StartCoroutine(Mining());
    }
}

/*
 * Runs one worker's repeating trip through a mine shaft as a coroutine: walk out to a work spot,
 * play a mining clip for a computed time, walk back to the shaft's gathering point, and deposit
 * cash there. Initialize must run before StartMining, because every step reads speeds, capacity
 * and boosts from the shaft it stores. After each deposit the worker either loops again or, when
 * the shaft's Profiles is null, walks back to the spot it started at and reports itself idle. Skin
 * choice and its earnings multiplier come from the Collectible singleton and are re-applied
 * whenever that singleton raises its skin-change event.
 */
using System.Collections;
using UnityEngine;

public class Miner : MonoBehaviour
{
    private Animator animator;
    private MineShaft mineShaft;

    private Vector3 gatheringPoint;
    private Vector3 exploitedPoint;
    private Vector3 restingPosition;

    private Transform myselfTransform;
    private Transform animatorTransform;

    private int skinID;

    private float miningTime;
    private float walkingSpeed;
    private float skinEffective;

    private bool isIdle = true;

    private void Awake()
    {
        // Resting position is captured here, before any movement, so the return trip goes back to
        // where the worker was placed in the scene.
        myselfTransform = transform;
        restingPosition = myselfTransform.position;
        animator = GetComponentInChildren<Animator>();
        animatorTransform = animator.transform;
    }

    public void Initialize(MineShaft mineShaft)
    {
        this.mineShaft = mineShaft;
        gatheringPoint = mineShaft.GatheringPoint;
        // The work spot keeps the worker's own offset and moves it right by the shaft's
        // exploited-to-gathering x gap: worker at x=2, gathering x=0, exploited x=5 gives x=7.
        exploitedPoint = transform.position + Vector3.right * (mineShaft.ExploitedPoint.x - mineShaft.GatheringPoint.x);
        // Subscribing keeps later skin changes in sync; the direct call then applies the current
        // skin right away.
        Collectible.instance.changeMinerSkin += ChangeSkin;
        ChangeSkin(Collectible.instance.Property.minerSkin);
    }

    private void ChangeSkin(int skinID)
    {
        this.skinID = skinID;

        // IDs outside 0 to 2 keep the present skin but still reset the pose and refresh
        // skinEffective.
        switch (skinID)
        {
            case 0:
                GetComponentInChildren<Spine.Unity.SkeletonAnimator>().skeleton.SetSkin("Miner1");
                break;
            case 1:
                GetComponentInChildren<Spine.Unity.SkeletonAnimator>().skeleton.SetSkin("miner1Epic");
                break;
            case 2:
                GetComponentInChildren<Spine.Unity.SkeletonAnimator>().skeleton.SetSkin("miner1Legend");
                break;
        }

        GetComponentInChildren<Spine.Unity.SkeletonAnimator>().skeleton.SetToSetupPose();
        skinEffective = Collectible.instance.GetSkinEffective(Collectible.SkinTYPE.Miner);
    }

    public void StartMining()
    {
        isIdle = false;
        StartCoroutine(Mining());
    }

    /// <summary>
    /// Clip speed also sets the matching game value: walk clips set walkingSpeed, mining clips set
    /// miningTime, and Idle changes neither.
    /// </summary>
    private void Animate(string clip, float speed)
    {
        switch (clip)
        {
            case "Walk":
            case "Collect":
                walkingSpeed = mineShaft.Property.walkingSpeed * speed;
                break;
            case "Pick":
            case "Digging":
                // Example: capacity 100, miningSpeed 20, boost 2 gives 100 / 40 = 2.5 seconds of
                // mining.
                miningTime = (float)(mineShaft.Property.workerCapacity / (mineShaft.Property.miningSpeed * speed));
                break;
        }

        animator.speed = speed;
        animator.Play(clip);
    }

    private IEnumerator Mining()
    {
        Animate("Walk", mineShaft.Boosts.walkingSpeed);
        // MoveTowards never overshoots and stops exactly on the target, so this loop ends once the
        // point is reached.
        while (myselfTransform.position != exploitedPoint)
        {
            myselfTransform.position = Vector3.MoveTowards(myselfTransform.position, exploitedPoint, Time.deltaTime * walkingSpeed);
            yield return null;
        }

        Animate(skinID == 1 ? "Pick" : "Digging", mineShaft.Boosts.miningSpeed);
        yield return new WaitForSeconds(miningTime);

        // Turns the sprite 180 degrees to face the way back; a second turn after arrival restores
        // it.
        animatorTransform.eulerAngles += Vector3.up * 180f;
        Animate("Collect", mineShaft.Boosts.walkingSpeed);
        while (myselfTransform.position != gatheringPoint)
        {
            myselfTransform.position = Vector3.MoveTowards(myselfTransform.position, gatheringPoint, Time.deltaTime * walkingSpeed);
            yield return null;
        }

        animatorTransform.eulerAngles += Vector3.up * 180f;
        // Example: capacity 100, skin multiplier 1.5, extraction bonus 2 deposits 300.
        mineShaft.SetCash(mineShaft.Property.workerCapacity * skinEffective * mineShaft.Boosts.bonusTotalExtraction);

        if (mineShaft.Profiles == null)
        {
            Animate("Walk", mineShaft.Boosts.walkingSpeed);
            while (myselfTransform.position != restingPosition)
            {
                myselfTransform.position = Vector3.MoveTowards(myselfTransform.position, restingPosition, Time.deltaTime * walkingSpeed);
                yield return null;
            }

            // isIdle becomes true only after the worker reaches its resting position, not when the
            // deposit is made.
            isIdle = true;
            mineShaft.IdleMiner();
            Animate("Idle", 1f);
        }
        else
            StartCoroutine(Mining());
    }

    public bool IsIdle => isIdle;
}

/*
 * Runs one miner's work cycle as a coroutine: it walks to its dig point, digs, carries the load to
 * the shaft's gathering point, and deposits it. It then loops again while the shaft has a manager;
 * otherwise it walks back to where it started and reports itself idle. Initialize must run before
 * StartMining, because Animate and Mining read the shaft.
 */
using System.Collections;
using UnityEngine;

public class _Miner : MonoBehaviour {
    
    private Animator animator;
	private _MineShaft mineShaft;
	
	private Vector3 gatheringPoint;
	private Vector3 exploitedPoint;
	private Vector3 restingPosition;
	
    /// <summary>
    /// True until StartMining is called, and set back to true only after the miner returns home
    /// with no manager present.
    /// </summary>
    private bool isIdle = true;
	
    private Transform myselfTransform;
    private Transform animatorTransform;

    private float miningTime;
    private float walkingSpeed;

    public bool IsIdle => isIdle;

	private void Awake() {
		myselfTransform = transform;
		// The scene position captured at wake-up becomes the home the miner returns to.
		restingPosition = myselfTransform.position;
		animator = GetComponentInChildren<Animator>();
		animatorTransform = animator.transform;
    }

	public void Initialize(_MineShaft mineShaft) {
		this.mineShaft = mineShaft;
		gatheringPoint = mineShaft.GatheringPoint;
		// Keeps the miner's own y and z and shifts x by the gap between the shaft's points.
		// Example: gathering x 2, exploited x 7 and a miner at (0, -3, 0) give (5, -3, 0).
		exploitedPoint = transform.position + Vector3.right * (mineShaft.ExploitedPoint.x - mineShaft.GatheringPoint.x);
	}

    public void StartMining() {
        isIdle = false;
        StartCoroutine(Mining());
    }

    /// <summary>
    /// Walk and Collect set the travel speed to base speed times boost. Digging sets miningTime to
    /// capacity divided by (miningSpeed times boost). Example: 100 / (20 × 2) = 2.5 s. Idle changes
    /// neither value.
    /// </summary>
    private void Animate(string clip, float speed = 1.0f) {
        switch (clip) {
            case "Walk":
            case "Collect":
                walkingSpeed = mineShaft.Property.walkingSpeed * speed;
                break;
                
            case "Digging":
                miningTime = (float)(mineShaft.Property.workerCapacity / (mineShaft.Property.miningSpeed * speed));
                break;
        }
		
        animator.speed = speed;
        animator.Play(clip);
    }
    
    private IEnumerator Mining() {
        Animate("Walk", mineShaft.Boosts.walkingSpeed);
        
        // The exact comparison ends because MoveTowards returns the target itself once it is
        // within one step.
        while (myselfTransform.position != exploitedPoint) {
            myselfTransform.position = Vector3.MoveTowards(myselfTransform.position, exploitedPoint, Time.deltaTime * walkingSpeed);
            yield return null;
        }
        
        Animate("Digging", mineShaft.Boosts.miningSpeed);
        yield return new WaitForSeconds(miningTime);
        
        // Turns the model around to face the way back.
        animatorTransform.eulerAngles += Vector3.up * 180.0f;
        Animate("Collect", mineShaft.Boosts.walkingSpeed);
        
        while (myselfTransform.position != gatheringPoint) {
            myselfTransform.position = Vector3.MoveTowards(myselfTransform.position, gatheringPoint, Time.deltaTime * walkingSpeed);
            yield return null;
        }
        
        animatorTransform.eulerAngles += Vector3.up * 180.0f;
        mineShaft.SetCash(mineShaft.Property.workerCapacity);
        
        // With a manager present, a new cycle starts and this coroutine ends at once; otherwise
        // the miner walks home.
        if (mineShaft.Profiles == null) Animate("Walk", mineShaft.Boosts.walkingSpeed);
        else {
            StartCoroutine(Mining());
            yield break;
        }
        
        while (myselfTransform.position != restingPosition) {
            myselfTransform.position = Vector3.MoveTowards(myselfTransform.position, restingPosition, Time.deltaTime * walkingSpeed);
            yield return null;
        }

        // Checked again because a manager may have been assigned during the walk home.
        if (mineShaft.Profiles == null) {
            isIdle = true;
            mineShaft.IdleMiner();
            Animate("Idle");
        } else {
            StartCoroutine(Mining());
        }
	}

}

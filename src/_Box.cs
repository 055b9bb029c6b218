/*
 * Runs one conveyor box that carries cash from the elevator to the warehouse as a coroutine loop.
 * Initialize must run before StartTransport, because Transport reads the elevator and warehouse
 * references and the warehouse's two points. Each trip moves the box to the exploited point, loads
 * up to the box capacity from the elevator, carries it to the gathering point and credits it with
 * warehouse.Cash. While warehouse.Profiles is non-null the trip starts again. Otherwise the box
 * returns to where it spawned, becomes idle and reports through warehouse.IdleBox.
 */
using System.Collections;
using UnityEngine;
using TMPro;

public class _Box : MonoBehaviour
{
    private _Elevator elevator;
    private _Warehouse warehouse;

    private bool isIdle = true;

    private Vector3 gatheringPoint;
    private Vector3 exploitedPoint;
    /// <summary>
    /// Captured in Awake from the spawn position; the box parks here when no profile is assigned.
    /// </summary>
    private Vector3 restingPosition;
    private Transform myselfTransform;
    private Transform animatorTransform;

    private float loadingTime = 0;
    private float conveyorSpeed = 0;
    /// <summary>
    /// Reset at each trip start, so a trip that finds no elevator cash unloads 0 and waits 0
    /// seconds at the gathering point.
    /// </summary>
    private double totalCashTransfer = 0;
    private double cashAfterTransfer = 0;
    private double cashBeforeTransfer = 0;

    public bool IsIdle => isIdle;

    [SerializeField]
    private GameObject mineral;

    [SerializeField]
    private GameObject cashIcon;

    [SerializeField]
    private TextMeshPro cashLabel;

    private void Awake()
    {
        myselfTransform = transform;
        restingPosition = myselfTransform.position;
    }

    public void Initialize(_Elevator elevator, _Warehouse warehouse)
    {
        this.elevator = elevator;
        this.warehouse = warehouse;

        gatheringPoint = warehouse.GatheringPoint;
        exploitedPoint = warehouse.ExploitedPoint;
    }

    public void StartTransport()
    {
        // Marked busy before the coroutine starts so IsIdle reads false at once.
        isIdle = false;
        StartCoroutine(Transport());
    }

    private IEnumerator Transport()
    {
        totalCashTransfer = 0;
        // Speed is sampled once per leg, so boost changes apply from the next leg on.
        conveyorSpeed = warehouse.Property.conveyorSpeed * warehouse.Boosts.conveyorSpeed;

        // MoveTowards never overshoots, so the box lands exactly on the target and the loop ends.
        while (myselfTransform.position != exploitedPoint)
        {
            myselfTransform.position = Vector3.MoveTowards(myselfTransform.position, exploitedPoint, Time.deltaTime * conveyorSpeed);
            yield return null;
        }

        cashBeforeTransfer = elevator.Property.cash;

        if (cashBeforeTransfer > 0)
        {
            elevator.Collect(true);

            // Capacity is loadPerBox * loadExpansion; the time is capacity or cash divided by the
            // boosted loading speed, whichever amount is smaller. E.g. capacity 100, rate 50, cash
            // 300 gives 2 s; cash 40 gives 0.8 s.
            loadingTime = (cashBeforeTransfer > warehouse.Property.loadPerBox * warehouse.Boosts.loadExpansion) ?
                (float)((warehouse.Property.loadPerBox * warehouse.Boosts.loadExpansion) / (warehouse.Property.loadingSpeed * warehouse.Boosts.loadingSpeed)) :
                (float)(cashBeforeTransfer / (warehouse.Property.loadingSpeed * warehouse.Boosts.loadingSpeed));

            yield return new WaitForSeconds(loadingTime);

            // Cash is read again after the wait because it can change during loading; the amount
            // taken is this later value capped at capacity.
            cashAfterTransfer = elevator.Property.cash;

            if (cashAfterTransfer > 0)
            {
                totalCashTransfer = (cashAfterTransfer > warehouse.Property.loadPerBox * warehouse.Boosts.loadExpansion) ?
                    warehouse.Property.loadPerBox * warehouse.Boosts.loadExpansion :
                    cashAfterTransfer;

                elevator.SetCash(-totalCashTransfer);

                cashIcon.SetActive(true);
                cashLabel.text = Utilities.ConvertCash(totalCashTransfer);
                mineral.SetActive(true);
            }

            elevator.Collect(false);
        }

        conveyorSpeed = warehouse.Property.conveyorSpeed * warehouse.Boosts.conveyorSpeed;

        while (myselfTransform.position != gatheringPoint)
        {
            myselfTransform.position = Vector3.MoveTowards(myselfTransform.position, gatheringPoint, Time.deltaTime * conveyorSpeed);
            yield return null;
        }

        // Unloading takes as long as loading the same amount at the boosted loading speed.
        yield return new WaitForSeconds((float)(totalCashTransfer / (warehouse.Property.loadingSpeed * warehouse.Boosts.loadingSpeed)));

        warehouse.Cash(totalCashTransfer);

        cashLabel.text = string.Empty;
        cashIcon.SetActive(false);
        mineral.SetActive(false);

        if (warehouse.Profiles != null)
        {
            StartCoroutine(Transport());
            yield break;
        }

        conveyorSpeed = warehouse.Property.conveyorSpeed * warehouse.Boosts.conveyorSpeed;

        while (myselfTransform.position != restingPosition)
        {
            myselfTransform.position = Vector3.MoveTowards(myselfTransform.position, restingPosition, Time.deltaTime * conveyorSpeed);
            yield return null;
        }

        // Checked again because a profile may be assigned while the box walks back.
        if(warehouse.Profiles == null) {
            isIdle = true;
            warehouse.IdleBox();
        } else {
            StartCoroutine(Transport());
        }
    }
}

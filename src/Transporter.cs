/*
 * Moves one warehouse transporter in a loop: walk to the exploited point, take cash from the
 * elevator, walk to the gathering point and pay the player. StartTransport marks it busy and
 * starts the loop. The loop repeats while the warehouse has a manager profile; otherwise it ends
 * after one trip. At the end it walks back to its resting position and reports idle to the
 * warehouse. Initialize must run first, since the points and references come from it.
 */
using System;
using System.Collections;
using UnityEngine;

public class Transporter : MonoBehaviour
{
    private Elevator elevator;
    private Warehouse warehouse;

    private Vector3 gatheringPoint;
    private Vector3 exploitedPoint;
    private Vector3 restingPosition;
    private Transform myselfTransform;

    private bool isIdle = true;

    public bool IsIdle => isIdle;

    private void Awake()
    {
        myselfTransform = transform;
    }

    public void Initialize(Warehouse warehouse, Elevator elevator)
    {
        this.elevator = elevator;
        this.warehouse = warehouse;

        restingPosition = myselfTransform.position;
        gatheringPoint = warehouse.GatheringPoint;
        exploitedPoint = warehouse.ExploitedPoint;
    }

    public void StartTransport()
    {
        isIdle = false;
        StartCoroutine(Transport());
    }

    /// <summary>
    /// Speed per second is walkingSpeed times the walking boost; MoveTowards never overshoots, so
    /// the exact equality check is reached.
    /// </summary>
    private IEnumerator Walk(Vector3 target)
    {
        while (myselfTransform.position != target)
        {
            myselfTransform.position = Vector3.MoveTowards(myselfTransform.position, target,
                Time.deltaTime * warehouse.Property.walkingSpeed * warehouse.Boosts.walkingSpeed);
            yield return null;
        }
    }

    private IEnumerator Transport()
    {
        // Each pass re-reads properties and boosts, so upgrades and manager skills apply from the
        // next trip.
        do
        {
            yield return Walk(exploitedPoint);

            var skin = Collectible.instance.GetSkinEffective(Collectible.SkinTYPE.Transporter);
            var load = warehouse.Property.loadPerTransporter * warehouse.Boosts.loadExpansion * skin;
            var loadingSpeed = warehouse.Property.loadingSpeed * warehouse.Boosts.loadingSpeed * skin;
            // Load and loading speed both scale by the skin factor; e.g. load 100 with 40 in the
            // elevator carries 40, and at speed 20 loading takes 2 seconds.
            var carried = Math.Min(elevator.Property.cash, load);

            if (carried > 0)
            {
                yield return new WaitForSeconds((float)(carried / loadingSpeed));
                // Recomputed after the wait because other transporters may have taken elevator
                // cash meanwhile; the wait itself used the earlier amount.
                carried = Math.Min(elevator.Property.cash, load);
                elevator.SetCash(-carried);
            }

            yield return Walk(gatheringPoint);
            // Unloading takes as long as loading, and no time when nothing was carried.
            yield return new WaitForSeconds((float)(carried / loadingSpeed));

            // The payout is multiplied by the global boost effective.
            if (carried > 0)
                Controller.instance.SetCash(carried * Boost.instance.BoostEffective);
        } while (warehouse.Profiles != null);

        yield return Walk(restingPosition);

        isIdle = true;
        warehouse.IdleTransporter();
    }
}

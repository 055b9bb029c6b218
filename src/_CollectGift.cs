/*
 * Spreads one cash amount over a pool of prebuilt gift objects that fly out one at a time. Start
 * fills the pool, so Collect must be called after Start. Collect splits the cash evenly, and
 * SpawnCash activates each object near the source and hands it its share, a scatter position and
 * the target.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;

public class _CollectGift : MonoBehaviour
{
    [SerializeField] int itemCount;
    [SerializeField] float minRange, maxRange, delayTime;
    [SerializeField] GameObject item;
    [SerializeField] Transform sourcePoint, targetPoint, poolsParent;
    List<GameObject> pools;
    WaitForSeconds waitForSeconds;

    void Start()
    {
        pools = new List<GameObject>();
        for (int i = 0; i < itemCount; i++)
        {
            GameObject gift = Instantiate(item);
            gift.transform.parent = poolsParent;
            gift.SetActive(false);
            pools.Add(gift);
        }
        waitForSeconds = new WaitForSeconds(delayTime);
    }

    public void Collect(double cash, Transform source = null)
    {
        // Example: 1000 cash over 10 items gives 100 per item. With itemCount 0 the spawn loop
        // never runs.
        StartCoroutine(SpawnCash(cash / itemCount, source != null ? source : sourcePoint));
    }
    IEnumerator SpawnCash(double cashPerItem, Transform source)
    {
        // The pool is used from the last object down to the first, with delayTime before each one.
        int i = itemCount;
        while (i > 0)
        {
            yield return waitForSeconds;
            i--;
            float distance = UnityEngine.Random.Range(minRange, maxRange);
            // A point inside a sphere of the chosen radius, flattened to the XY plane and shifted
            // to the source.
            Vector3 position = UnityEngine.Random.insideUnitSphere * distance;
            position.z = 0;
            position += source.position;
            pools[i].SetActive(true);
            pools[i].transform.position = source.position;
            pools[i].GetComponent<_GiftItem>().Initialize(cashPerItem, position, targetPoint);
        }
    }
}

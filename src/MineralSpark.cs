/*
 * When the controller's mineral matches this object's, turns on one randomly chosen spark group
 * and then switches on its animated children one at a time.
 */
using System.Collections;
using UnityEngine;

public class MineralSpark : MonoBehaviour
{
    [SerializeField] private Mineral mineral;
    [SerializeField] private GameObject[] goldSpark;

    private IEnumerator Start()
    {
        if (Controller.instance.GetMineral == mineral)
        {
            // The integer Random.Range excludes its upper bound, so index stays within the array.
            int index = Random.Range(0, goldSpark.Length);
            goldSpark[index].SetActive(true);

            // Passing true also returns inactive children, which these are until the loop below
            // enables them.
            Animation[] animation = goldSpark[index].GetComponentsInChildren<Animation>(true);
            for (int i = 0; i < animation.Length; i++)
            {
                // Each child waits a random 0 to 1 seconds after the previous one, so sparks start
                // out of step.
                yield return new WaitForSeconds(Random.Range(0f, 1f));
                animation[i].gameObject.SetActive(true);
            }
        }
    }
}

/*
 * Waits duration seconds, then loads the mission scene if the saved quest's mission state is
 * Received, and the main scene otherwise. Start runs as a coroutine, so Unity performs the wait
 * before loading.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

public class Splash : MonoBehaviour
{
    [SerializeField] private float duration = 1f;
    [SerializeField] private string mainScene = "Main";
    [SerializeField] private string missionScene = "Mission";

    private IEnumerator Start()
    {
        yield return new WaitForSeconds(duration);

        var received = Database.instance.GetData.quest.missionState == MissionState.Received;
        SceneManager.LoadScene(received ? missionScene : mainScene);
    }
}

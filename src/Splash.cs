using UnityEngine;
using UnityEngine.SceneManagement;

public class Splash : MonoBehaviour
{
    [SerializeField] private string mainScene = "Main";
    [SerializeField] private string missionScene = "Mission";

    private void Start()
    {
        var received = Database.instance.GetData.quest.missionState == MissionState.Received;
        SceneManager.LoadScene(received ? missionScene : mainScene);
    }
}

public enum MissionState
{
    None,
    Received,
    Complete
}

public enum MissionTYPE
{
    Beginner,
    Intermediate,
    Advanced
}

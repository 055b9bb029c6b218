/// <summary>
/// Manager experience ranks; Expert uses separate multipliers and keeps its skin.
/// </summary>
public enum Experience
{
    Expert,
    Executive,
    Senior,
    Junior
}

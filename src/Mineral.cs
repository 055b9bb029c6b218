/// <summary>
/// Mineral kinds; Environment picks the ground sprite by this value.
/// </summary>
public enum Mineral
{
    Coal,
    Copper,
    Iron,
    Silver,
    Gold
}

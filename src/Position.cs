/// <summary>
/// The workplaces a manager profile is assigned to; ProfileItem routes skills by this value.
/// </summary>
public enum Position
{
    Elevator,
    MineShaft,
    Warehouse
}

/// <summary>
/// Kinds of item: income boost, instant cash or super cash.
/// </summary>
public enum ItemTYPE
{
    BoostIncome,
    InstantCash,
    SuperCash
}

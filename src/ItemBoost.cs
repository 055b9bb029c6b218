/*
 * One running item boost: its multiplier and seconds left.
 */
using System;

[Serializable]
public class ItemBoost
{
    public int boostEffective;
    public int boostRemaining;
}

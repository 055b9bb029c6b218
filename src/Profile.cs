/*
 * Serializable record of one manager: skill, rank, workplace, and the cooldown and maintain timers
 * that other classes count down. skillAction is left out of serialization.
 */
using System;

[Serializable]
public class Profile
{
    public Skill skill;
    public Experience experience;
    public Position position;
    public int floor;
    public bool assign;
    public double price;
    public int cooldown;
    public int cooldownRemaining;
    public int maintain;
    public int maintainRemaining;
    public int effective;
    /// <summary>
    /// Empty means no timer start is saved; Warehouse compares this field with string.Empty.
    /// </summary>
    public string skillTime = string.Empty;

    [NonSerialized]
    public Action skillAction;
}

/*
 * Card data for a manager: position, skill, level and card counts.
 */
using System;

[Serializable]
public class ManagerCard
{
    public Position position;
    public Skill skill;
    public int level;
    public int leftCard;
    public int addCard;
}

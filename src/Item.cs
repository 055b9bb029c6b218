/*
 * Item definition: type, count, boost length in seconds and multiplier.
 */
using System;

[Serializable]
public class Item
{
    public ItemTYPE itemTYPE;
    public int itemCount;
    public int boostDuration;
    public int boostEffective;
}

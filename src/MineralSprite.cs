/*
 * Pairs a mineral with a sprite so it can be looked up by mineral.
 */
using System;
using UnityEngine;

[Serializable]
public struct MineralSprite
{
    public Mineral mineral;
    public Sprite sprite;
}

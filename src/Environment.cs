/*
 * Sets the ground sprite to the one listed for the given mineral.
 */
using System;
using UnityEngine;

public class Environment : MonoBehaviour
{
    [SerializeField] private SpriteRenderer ground;
    [SerializeField] private MineralSprite[] groundSprite;

    public void Initialize(Mineral mineral)
    {
        ground.sprite = Array.Find(groundSprite, target => target.mineral == mineral).sprite;
    }
}

/*
 * Sets the room and crate sprites to the entries whose mineral matches the controller's current
 * mineral.
 */
using System;
using UnityEngine;

public class MineralMine : MonoBehaviour
{
    [SerializeField] private SpriteRenderer room, crate;
    [SerializeField] private MineralSprite[] roomSprite, crateSprite;

    private void Start()
    {
        // Each array is searched separately, so both arrays need an entry for that mineral.
        room.sprite = Array.Find(roomSprite, delegate (MineralSprite target) { return target.mineral == Controller.instance.GetMineral; }).sprite;
        crate.sprite = Array.Find(crateSprite, delegate (MineralSprite target) { return target.mineral == Controller.instance.GetMineral; }).sprite;
    }
}

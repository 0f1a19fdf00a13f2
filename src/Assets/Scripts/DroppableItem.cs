/*
 * Pairs an item with the DropRate value used for it.
 */
using System;

[Serializable]
public class DroppableItem {
    public float DropRate;
    public Item Item;
}

/*
 * Extends a class with monster sprites, drops and behaviour, and derives XP, gold and item-drop
 * rate from a monster's level.
 */
using UnityEngine;
using System.Collections.Generic;

public class MonsterClass : CharacterClass {
    public Transform Monster;
    public string SpriteImageSet;
    public string SpritePalette;
    public string SpritePrefix;
    public string SpritePrefixSide;
    public string SpritePrefixRear;
    public CreatureAttributes BaseAttributes;
    public string Family;
    public int Level;

    public List<DroppableItem> DroppableItems;
    public MonsterSize Size = MonsterSize.Medium;

    public MonsterBehaviourSet Behaviour;

    public int GetXpValue(int monsterLevel) {
        int baseXp = (int) (Mathf.Pow(monsterLevel, 1.3f) * 25.0f);
        if (Size == MonsterSize.Boss) baseXp *= 25;
        // Example: level 10 gives 10^1.3 × 25 ≈ 498.8, truncated to 498; XpModifier 200 halves
        // that to 249. XpModifier must be nonzero for this integer division.
        baseXp = (baseXp * 100) / XpModifier;
        return baseXp;
    }

    public int GetGoldValue(int monsterLevel) {
        // reduce the influence of the player level to avoid over-scaling gold (within a reasonable amount)
        int gold = (int) ((1 + monsterLevel) * Mathf.Sqrt(monsterLevel * 2 + Mathf.Max(0, monsterLevel - 5)));
        if (Size == MonsterSize.Boss) gold *= 10;
        return gold;
    }

    public float GetItemDropRate(int monsterLevel) {
        return Mathf.Sqrt(monsterLevel) * 0.012f;
    }
}

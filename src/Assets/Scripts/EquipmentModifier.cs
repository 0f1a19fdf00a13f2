/*
 * A modifier asset renames an equippable item with a prefix or suffix and adds its state,
 * attribute and resistance bonuses to that item. Every modifier asset is loaded once from the
 * "EquipmentModifier" Resources folder and cached in a static array.
 */
using System;
using UnityEngine;

public class EquipmentModifier : ScriptableObject {
    public EquipmentModifierType Type = EquipmentModifierType.Any;
    public bool IsPrefix = true;
    public int Level;

    public CreatureState State;
    public CreatureAttributes Attributes;
    public CreatureResistances Resistances;

    public string Name {
        get { return this.name; }
    }

    private void ApplyName(Item item) {
        if (IsPrefix) {
            // Reads Name, which includes a stack count for stackable items, and writes the raw
            // asset name, so "Sharp" before "Sword" gives "Sharp Sword".
            item.name = Name + " " + item.Name;
        } else {
            item.name = item.Name + " " + Name;
        }
    }

    public void Apply(EquippableItem item) {
        ApplyName(item);
        ApplyEffect(item);
    }

    public virtual void ApplyEffect(EquippableItem item) {
        // Accumulates onto the item's existing values, so each modifier applied adds on top of
        // earlier ones.
        item.State += State;
        item.Attributes += Attributes;
        item.Resistances += Resistances;
    }

    private static EquipmentModifier[] s_modifiers;

    public static EquipmentModifier[] GetModifiers() {
        // Loads lazily on first call; later calls return the same cached array.
        if (s_modifiers == null) {
            EquipmentModifier[] modifiers =
                Array.ConvertAll(
                    Resources.LoadAll("EquipmentModifier", typeof(EquipmentModifier)),
                    (o) => (EquipmentModifier)o);

            s_modifiers = modifiers;
        }

        return s_modifiers;
    }
}

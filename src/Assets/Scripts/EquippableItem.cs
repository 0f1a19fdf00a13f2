/*
 * An equippable item holds the bonuses it gives a wearer and the body location it fits. CanEquip
 * first matches the location's slot against the requested slot, then checks the wearer's class
 * permissions for weapons and armor. GetToolTip lists each non-zero bonus as coloured text under
 * the item name.
 */
using System;
using System.Collections.Generic;
using Object = UnityEngine.Object;

public class EquippableItem : Item {
    public EquipmentType Location;

    public CreatureState State;
    public CreatureAttributes Attributes;
    public CreatureResistances Resistances;

    public List<EquipmentModifier> Modifiers = new List<EquipmentModifier>();

    public override string GetIconType() {
        // For example, Location Head gives "icon_head".
        return "icon_" + Location.ToString().ToLower();
    }

    /// <summary>
    /// Checks if an equippable item can be equipped by a character
    /// </summary>
    public bool CanEquip(Creature player, EquipmentSlots slotType) {
        // A slot mismatch decides the result; only Weapon and Armor subclasses get the extra class
        // check, other items pass on the slot alone.
        bool canEquip = GetSlot() == slotType;

        if (canEquip) {
            if (this is Weapon) {
                canEquip = player.Class.AllowedWeapons.Contains(((Weapon)this).WeaponClass);
            } else if (this is Armor) {
                canEquip = player.Class.AllowedArmor.Contains(((Armor)this).ArmorClass);
            }
        }

        return canEquip;
    }

    public EquipmentSlots GetSlot() {
        // Weapon and Weapon2H both map to MainHand; an unlisted location throws.
        switch (Location) {
            case EquipmentType.Head:
            return EquipmentSlots.Head;

        case EquipmentType.Torso:
            return EquipmentSlots.Torso;

        case EquipmentType.Hands:
            return EquipmentSlots.Hands;

        case EquipmentType.Feet:
            return EquipmentSlots.Feet;

        case EquipmentType.Accessory:
            return EquipmentSlots.Accessory;

        case EquipmentType.Weapon:
            return EquipmentSlots.MainHand;

        case EquipmentType.Shield:
            return EquipmentSlots.OffHand;

        case EquipmentType.Weapon2H:
            return EquipmentSlots.MainHand;

        default:
            throw new Exception();
        }
    }

    /// <summary>
    /// Formats a buff into colour texts as appropriate in the respective tooltip
    /// </summary>
    private string FormatBuff(string name, int value) {
        // Zero bonuses yield an empty string, so they are left out of the tooltip.
        if (value == 0) {
            return string.Empty;
        }

        string final = " <color=#00ff00ff>";
        if (value < 0) {
            final = " <color=#ff0000ff>";
        }

        // Positive values get a plus sign and negative values a minus, so FormatBuff("ATK", 5)
        // gives "ATK <color=#00ff00ff>+5</color> "; the zero section is never reached.
        return name + final + value.ToString("+#;-#;0,3") + "</color> ";
    }

    public override string GetToolTip() {
        string flavourText = string.Empty;

        //add states
        flavourText += FormatBuff("HP", State.MaxHP);
        flavourText += FormatBuff("MP", State.MaxMP);
        flavourText += FormatBuff("ATK", State.Attack);
        flavourText += FormatBuff("DEF", State.Defense);
        flavourText += FormatBuff("EVD", State.Dodge);

        //add attributes
        for (int i = 0; i < 6; ++i) {
            // Casts 0 through 5, covering the first six Attribute values.
            Attribute attr = (Attribute)i;
            int value = Attributes.GetAttribute(attr);
            flavourText += FormatBuff(PlayerInventoryHud.GetAttributeNameShort(attr), value);
        }

        //add resistances
        for (int i = 0; i < 7; ++i) {
            // Casts 0 through 6, covering the first seven DamageTypes values.
            DamageTypes res = (DamageTypes)i;
            int value = Resistances.GetResistance(res);
            flavourText += FormatBuff(PlayerInventoryHud.GetResistanceName(res), value);
        }

        string toolTip = Name + "\n" + flavourText;

        return toolTip;
    }
}

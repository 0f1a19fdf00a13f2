/*
 * Builds an armor icon key by appending the lowercased armor-class asset name.
 */
using UnityEngine;

public class Armor : EquippableItem {
    public ArmorClass ArmorClass;

    public override string GetIconType() {
        string type = base.GetIconType() + "_" + ArmorClass.name.ToLower();

        return type;
    }
}

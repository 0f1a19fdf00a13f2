/*
 * An equippable weapon whose icon id is 'icon_' plus its weapon class's asset name in lower case.
 */
using System;
using UnityEngine;

public class Weapon : EquippableItem {
    public WeaponClass WeaponClass;
    public DamageTypes DamageType;

    public override string GetIconType() {
        return "icon_" + WeaponClass.name.ToLower();
    }
}

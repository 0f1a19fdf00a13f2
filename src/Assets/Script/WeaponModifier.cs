/*
 * An equipment modifier that applies the base effect and then sets the weapon's damage type; the
 * cast requires the item to be a Weapon.
 */
using UnityEngine;

public class WeaponModifier : EquipmentModifier {
    public DamageTypes DamageType = DamageTypes.Neutral;

    public override void ApplyEffect( EquippableItem item ) {
        base.ApplyEffect( item );
        var weapon = (Weapon)item;
        weapon.DamageType = DamageType;
    }
}

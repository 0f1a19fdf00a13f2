/*
 * Flags for which equipment kinds a modifier applies to; Equipment means armor or accessory.
 */
using System;

[Serializable, Flags]
public enum EquipmentModifierType
{
	None = 0,
	Weapon = 1,
	Armor = 2,
	Accessory = 4,

	Equipment = Armor | Accessory,
	WeaponOrAccessory = Weapon | Accessory,
	Any = Weapon | Armor | Accessory,
}

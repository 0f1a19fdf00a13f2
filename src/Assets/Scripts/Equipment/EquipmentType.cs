/// <summary>
/// Kinds of equipment item, including shields and two-handed weapons.
/// </summary>
public enum EquipmentType
{
	Head,
	Torso,
	Hands,
	Feet,
	Accessory,
	Weapon,
	Shield,
	Weapon2H
}

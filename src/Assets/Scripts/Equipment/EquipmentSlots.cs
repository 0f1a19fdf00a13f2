/// <summary>
/// Equipment slots; the trailing Count is the number of slots, seven.
/// </summary>
public enum EquipmentSlots
{
	Head,
	Torso,
	Hands,
	Feet,
	MainHand,
	OffHand,
	Accessory,
	Count
}

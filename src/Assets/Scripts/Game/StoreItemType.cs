/// <summary>
/// Categories of store item, with None as zero for no category.
/// </summary>
public enum StoreItemType
{
	None = 0,
	Armor,
	Weapon,
	Accessories
}

/// <summary>
/// Inventory screen tabs; the trailing Count is the number of tabs, four.
/// </summary>
public enum InventoryTab
{
	Stats,
	Skills,
	Equip,
	Info,
	Count
}

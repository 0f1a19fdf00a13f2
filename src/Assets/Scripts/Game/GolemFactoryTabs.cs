/// <summary>
/// Golem factory screen tabs; the trailing Count is the number of tabs, two.
/// </summary>
public enum GolemFactoryTabs
{
	Stats,
	Skills,
	Count
}

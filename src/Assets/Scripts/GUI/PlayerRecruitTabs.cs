/// <summary>
/// Recruit screen tabs; the trailing Count is the number of tabs, two.
/// </summary>
public enum PlayerRecruitTabs
{
	Stats,
	Skills,
	Count
}

/// <summary>
/// Monster size classes, with Small as zero and Boss last.
/// </summary>
public enum MonsterSize
{
	Small = 0,
	Medium,
	Large,
	Boss,
}

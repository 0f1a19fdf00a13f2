/// <summary>
/// Lists the goals a mission can set, from clearing to a final boss.
/// </summary>
public enum MissionType
{
	Clear,
	ClearMini,
	FindExit,
	FindTreasure,
	FindArtifact,
	KillCreature,
	Rescue,
	FinalBoss,
}

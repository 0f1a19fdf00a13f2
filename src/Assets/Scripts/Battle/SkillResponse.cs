/// <summary>
/// Lists the responses a skill can show: none, flash or jump.
/// </summary>
public enum SkillResponse
{
	None,
	Flash,
	Jump,
}

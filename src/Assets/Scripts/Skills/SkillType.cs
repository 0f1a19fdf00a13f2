/*
 * Flags for where a skill can be used; the mixes combine combat, adventure and world.
 */
using System;

[Serializable, Flags]
public enum SkillType
{
	Adventure		= 1 << 0,
	Combat			= 1 << 1,
	World			= 1 << 2,

	// Mixes
	CombatAndAdventure	= Combat | Adventure,
	NonCombat			= Adventure | World,
	Anywhere			= Combat | Adventure | World
}

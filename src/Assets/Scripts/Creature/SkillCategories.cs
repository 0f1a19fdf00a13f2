/*
 * Bit flags for skill categories: four purpose bits, six element bits, element-purpose
 * combinations, Spell for every element, and Any setting every non-sign bit.
 */
using System;

[Serializable, Flags]
public enum SkillCategory
{
	None	= 0,
	Combat	= 1 << 0,
	Heal	= 1 << 1,
	Buff	= 1 << 2,
	Curse	= 1 << 3,

	Air		= 1 << 4,
	Earth	= 1 << 5,
	Fire	= 1 << 6,
	Water	= 1 << 7,
	Light	= 1 << 8,
	Dark	= 1 << 9,

	AirCombat = Air | Combat,
	EarthCombat = Earth | Combat,
	FireCombat = Fire | Combat,
	WaterCombat = Water | Combat,
	LightCombat = Light | Combat,
	DarkCombat = Dark | Combat,

	LightHeal = Light | Heal,

	Spell = Air | Earth | Fire | Water | Light | Dark,

	Any = int.MaxValue,
};

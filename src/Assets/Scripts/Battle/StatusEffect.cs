/*
 * Bit flags, one per status effect, so several can be combined in one value.
 */
using System;

[Serializable, Flags]
public enum StatusEffects
{
	None	= 0,
	Bless	= 1 << 0,
	Shield	= 1 << 1,
	Shell	= 1 << 2,
	Resist	= 1 << 3,
	Stun	= 1 << 4,
	Weak	= 1 << 5,
	Curse	= 1 << 6,
	Poison	= 1 << 7,
	Haste	= 1 << 8,
	Chill	= 1 << 9,
	Burn	= 1 << 10,
}

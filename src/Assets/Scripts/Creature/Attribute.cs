/*
 * Creature attributes; the trailing Count is the number of attributes, six.
 */
using System;

[Serializable]
public enum Attribute
{
	Strength,
	Endurance,
	Agility,
	Speed,
	Intelligence,
	Will,
	Count
}

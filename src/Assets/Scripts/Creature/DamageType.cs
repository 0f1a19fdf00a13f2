/*
 * Damage elements; the trailing Count is the number of real elements, seven.
 */
using System;

[Serializable]
public enum DamageTypes
{
	Neutral,
	Fire,
	Water,
	Air,
	Earth,
	Light,
	Dark,
	Count
}

/*
 * Creature life states, ordered from Alive through KO and Dead to Destroyed.
 */
using System;

[Serializable]
public enum CreatureStatus
{
	Alive,
	KO,
	Dead,
	Destroyed
}

/*
 * Wizard power kinds covering XP, gold, items, MP, HP, attack and defence.
 */
using System;

[Serializable]
public enum WizardPower
{
	XP,
	Gold,
	Items,
	MP,
	HP,
	ATK,
	DEF,
}

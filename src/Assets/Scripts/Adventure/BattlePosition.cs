/*
 * Battle side flags; Center (3) is Left and Right combined.
 */
using System;

[Flags]
public enum BattlePosition
{
	None = 0,
	Left = 1,
	Right = 2,
	Center = 3
}

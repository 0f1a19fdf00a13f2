/*
 * World terrain kinds; the trailing Count is the number of terrains, eight.
 */
using System;

[Serializable]
public enum TerrainType
{
	Water,
	Grass,
	Sand,
	Hills,
	Mountains,
	Forest,
	Swamp,
	Void,

	Count
}

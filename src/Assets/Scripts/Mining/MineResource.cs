/*
 * Resources a mine can yield: gold, crystal or stone.
 */
using System;

[Serializable]
public enum MineResource
{
	Gold,
	Crystal,
	Stone
}

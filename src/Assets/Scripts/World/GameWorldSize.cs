/*
 * World size settings, ordered from Tiny to Enormous.
 */
using System;

[Serializable]
public enum GameWorldSize
{
	Tiny,
	Small,
	Normal,
	Large,
	Huge,
	Enormous
}

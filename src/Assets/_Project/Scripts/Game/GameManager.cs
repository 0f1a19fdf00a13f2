/*
 * Layer numbers 10–12 and their bit masks, e.g. ItemMask = 1<<11 = 2048.
 */
using UnityEngine;

public class GameManager
{
	public enum Layers
	{
		Creature 		= 10,
		Item 			= 11,
		SolidItem 		= 12,		
		CreatureMask 	= 1<<Layers.Creature,
		ItemMask 		= 1<<Layers.Item,
		SolidItemMask 	= 1<<Layers.SolidItem,
		AnyItemMask 	= (1<<Layers.Item) | (1<<Layers.SolidItem),
	}
}

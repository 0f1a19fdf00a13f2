/*
 * A dungeon entrance that starts cleared and, while cleared, adds resources each turn according to
 * its mine type: 100 gold or 1 crystal. Completing the "Main Elements" quest reopens it, and
 * finishing its dungeon clears it again.
 */
using UnityEngine;
using System;

public class ForgeWorldObject : DungeonWorldObject
{
	public ForgeWorldObject()
	{
		
	}

	public ForgeWorldObject( WorldObjectType type, Point pos)
			: base( type, pos)
	{
		Cleared = true;
		Icon = 1;
	}

	WorldMineType MineType
	{
		get {
			return Type as WorldMineType;
		}
	}

	public override void NextTurn()
	{
		if( Cleared)
		{
			WorldMineType mt = Type as WorldMineType;
			switch( mt.MineType)
			{
				case MineResource.Gold:
					Game.World.Resources.Gold += 100;
					break;
				case MineResource.Crystal:
					Game.World.Resources.Crystal += 1;
					break;
			}
		}
	}

	public override void QuestComplete (Quest q)
	{
		base.QuestComplete (q);

		if( q.Type.name == "Main Elements")
		{
			Icon = 0;
			Cleared = false;
		}
	}

	protected override void DungeonExited( WorldParty party, AdventureResult success)
	{
		base.DungeonExited (party, success);

		if( success == AdventureResult.Completed)
		{
			Cleared = true; 
			Icon = 1;
		}
	}
}

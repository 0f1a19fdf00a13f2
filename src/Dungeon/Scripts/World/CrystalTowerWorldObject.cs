/*
 * Links several crystal tower dungeon entrances into one shared dungeon, which is climbed by one
 * party standing on each tower. The first crystal tower found in Game.World.Objects acts as the
 * primary. New towers copy its Level and Seed. Building, entering and exiting are all forwarded to
 * the primary, so a single dungeon is built with NumTowers set to the number of towers. Entry is
 * refused until every tower holds a party. Completing the dungeon copies the primary's cleared
 * state to every tower and ends the game through the victory path.
 */
using UnityEngine;
using System.Linq;

public class CrystalTowerWorldObject : DungeonWorldObject
{
	/// <summary>
	/// Set by GetEntranceRequirements; false while any tower lacks a party, which makes Description
	/// show the "all towers" warning instead of the base text.
	/// </summary>
	bool m_towersFull;

	public CrystalTowerWorldObject()
	{

	}

	public CrystalTowerWorldObject( WorldObjectType type, Point pos)
			: base( type, pos)
	{
		// This is a linked structure, copy the towers necessary info.

		var towers = Game.World.Objects.Where( wo => wo is CrystalTowerWorldObject);

		// With no crystal tower in the world yet, the seed and level rolled by the base
		// constructor are kept.
		if( towers.Count() > 0)
		{
			var tower = towers.First() as CrystalTowerWorldObject;

			Level = tower.Level;
			Seed = tower.Seed;
		}

		// Towers start cleared and closed; QuestBegun reopens them.
		Cleared = true;
		Icon = 1;
	}

	protected override bool GetEntranceRequirements( WorldParty party)
	{
		// All towers must be occupied.

		var towers = Game.World.Objects.Where( wo => wo is CrystalTowerWorldObject);

		m_towersFull = true;

		foreach( CrystalTowerWorldObject tower in towers)
		{
			WorldParty wp = Game.World.FindParty( tower.Position);

			// Stops at the first unoccupied tower, so the base requirement check only runs once
			// every tower is occupied.
			if( wp == null)
			{
				m_towersFull = false;
				return false;
			}
		}

		return base.GetEntranceRequirements( party);
	}

	protected override void SelectPartyAndEnterDungeon()
	{
		// All towers must be occupied.

		var towers = Game.World.Objects.Where( wo => wo is CrystalTowerWorldObject);
		var parties = new System.Collections.Generic.List<WorldParty>();

		// The parties are listed in tower order, and EnterDungeon binds parties[i] to dungeon
		// player i.
		foreach( CrystalTowerWorldObject tower in towers)
		{
			WorldParty wp = Game.World.FindParty( tower.Position);

			parties.Add( wp);
		}

		// Index into Game.World.Parties, which EnterDungeon uses to leave only the interacting
		// party's HUD enabled.
		int activeParty = Game.World.Parties.IndexOf( InteractingParty);

		NumTowers = towers.Count();
		var primary = towers.First() as CrystalTowerWorldObject;

		primary.EnterDungeon( parties, activeParty);
	}

	public override string Description {
		get {

			if( Cleared)
			{
				return Type.ClearDescription;
			}

			if( m_interacting && m_towersFull == false)
			{
				var towers = Game.World.Objects.Where( wo => wo is CrystalTowerWorldObject);

				string description = Type.Description 
						+ "\n\nGoal   : " + MissionManager.GetMissionGoal( CurrentMission.Mission)
						+ "\nDanger : " 
						+ string.Join( string.Empty, Enumerable.ToArray( Enumerable.Repeat( "X", Level+1)))
						+ (m_interactingLevel == -1 ? string.Empty : "\nRisk   : " + GetDangerLevel( Level, m_interactingLevel));

				description += "\n\nAll " + towers.Count() + " towers must be climed together.";

				return description;
			}

			return base.Description;
		}
	}

	protected override void BuildDungeon()
	{
		var towers = Game.World.Objects.Where( wo => wo is CrystalTowerWorldObject);

		NumTowers = towers.Count();
		var primary = towers.First() as CrystalTowerWorldObject;

		// Forwards to the primary so that only one Dungeon is built, whichever tower the party
		// entered from.
		if( this != primary)
		{
			primary.BuildDungeon();
		}
		else
		{
			base.BuildDungeon();
		}
	}

	protected override void DungeonExited( WorldParty party, AdventureResult result)
	{
		var towers = Game.World.Objects.Where( wo => wo is CrystalTowerWorldObject);

		var primary = towers.First() as CrystalTowerWorldObject;

		// Non-primary towers only drop their own interacting flag and hand the result to the
		// primary, which runs the shared base cleanup.
		if( this != primary)
		{
			m_interacting = false;

			primary.DungeonExited( party, result);
		}
		else
		{
			base.DungeonExited( party, result);

			if( result == AdventureResult.Completed)
			{
				// The loop includes the primary itself, so every tower shows the same cleared icon
				// and turn.
				foreach( CrystalTowerWorldObject tower in towers)
				{
					tower.Cleared = primary.Cleared;
					tower.TurnCleared = primary.TurnCleared;
					tower.Icon = primary.Icon;
				}

				Game.Victory();

				Game.SetMode( GameMode.Extro);
				Application.LoadLevel( "Extro");
			}
		}
	}

	public override void QuestBegun( Quest q)
	{
		base.QuestBegun( q);

		if( q.Type.name == "Crystal Quest")
		{
			Icon = 0;
			Cleared = false;
		}
	}
}

/*
 * Runs a ladder that moves the active player to another tower floor. A click that passes the turn,
 * lock and distance checks calls ClimbLadder, as does choosing "Climb" in Choice. A switch whose
 * TriggerId matches flips Locked through SwitchToggled. Destination, Locked and TriggerId are
 * saved after the base fields, in the same order they are read back.
 */
using UnityEngine;
using System.Xml;

public class Staircase : InteractiveObject
{
	public string Title;

	public Vector3 Destination;

	public bool Locked;

	public int TriggerId = -1;

	protected void Start()
	{
		base.Start();
		// Starting inactive lets OnMouseUpAsButton respond, since it acts only while Active is
		// false.
		Active = false;
        enabled = true;
    }

	protected virtual void SetState(bool locked)
	{
		Locked = locked;
	}

	private void SwitchToggled(object sender)
	{
		Switch switchObj = sender as Switch;
		if (switchObj != null && switchObj.TriggerId == TriggerId)
		{
			SetState(!Locked);
		}
	}

	protected virtual void Choice(string choice)
	{
		if (choice == "Climb")
		{
			ClimbLadder();
		}
		Active = false;
	}


	private void ClimbLadder()
	{

		var playerGrid = Dungeon.Instance.GetActivePlayer().GetComponent<GridTransform>();
		
		Point oldPos = playerGrid.Position;
		// Destination's x and z are truncated into a grid Point, so (4.0,0,7.0) becomes (4,7).
		Point newPos = new Point((int)Destination.x, (int)Destination.z);

		int oldIndex = Dungeon.Instance.GetTowerFloorIndex(oldPos);
		int newIndex = Dungeon.Instance.GetTowerFloorIndex(newPos);

		Debug.Log("ACTIVATE " + newIndex);

		// The target floor is activated before the player is moved on the grid, and the old floor
		// is deactivated only afterwards.
		Dungeon.Instance.ActivateFloor(newIndex);

		Debug.Log("Climb to " + Destination);
		
		m_grid.MoveTo(playerGrid, playerGrid.Position, newPos);

		Debug.Log("DEACTIVATE " + oldIndex);

		Dungeon.Instance.DeactivateFloor(oldIndex);

		playerGrid.transform.position = new Vector3(Destination.x, 0, Destination.z);
	}
	public override void OnMouseUpAsButton()
	{

		if (!Active)
		{
			if (TurnManager.CanInteract)
			{
				if (Locked)
				{
					MessageLog.AddMessage("The ladder is disabled. Find the switch.");
					return;
				}

				var playerT = Dungeon.Instance.GetActivePlayer();

				Vector3 pos1 = playerT.position;
			
				float dist = Vector3.Distance(pos1, new Vector3(transform.position.x, 0.0f, transform.position.z));
				Debug.Log("Distance " + dist);
				// The player must stand within 0.4 of the ladder's ground position, which in
				// practice means the same tile.
				if (dist < 0.4f)
				{
					ClimbLadder();
				}
				else
				{
					Debug.Log("Too far to act " + transform.position);
				}
			}
		}
	}

	public override void ReadXml(XmlReader reader)
	{
		base.ReadXml(reader);

		Destination = reader.Read<Vector3>();
		Locked = reader.Read<bool>();
		TriggerId = reader.Read<int>();
	}

	public override void WriteXml(XmlWriter writer)
	{
		base.WriteXml(writer);
		writer.Write(Destination);
		writer.Write(Locked);
		writer.Write(TriggerId);
	}
}

/*
 * Runs a tile that moves the active player to Destination when they step on it. Before moving, the
 * teleporter broadcasts Teleported, and any teleporter whose tile matches Destination sets
 * m_teleportTarget. When the player then enters that target, it clears the flag and does nothing,
 * so the player is not sent straight back. Leaving a tile re-activates it. Monsters never trigger
 * teleports, and Interact always refuses manual use.
 */
using System.Xml;
using UnityEngine;

public class Teleporter : InteractiveObject
{
	// The destination to teleport to
	public Vector3 Destination;
	public AudioClip TeleportSound;
	// Prevent the arrival position from triggering the same effect
	private bool m_teleportTarget = false;

	protected void Start()
	{
		base.Start();
		enabled = true;
		SetActive(true);
	}

	private void SetActive(bool active)
	{
		Active = active;

		// Toggle the particle effect
		Transform tFx = transform.FindChild("TeleporterEffect/sparklesRot");
		// Emission is toggled only if the named child and its particle system exist.
		if (null != tFx && null != tFx.particleSystem)
			tFx.particleSystem.enableEmission = Active;
	}

	public void PlayerActivateObject(object playerPostion)
	{
		Point p = (Point) playerPostion;
		if (p == m_gridTransform.Position)
		{
			TeleportPlayer(Dungeon.Instance.GetActivePlayer().GetComponent<GridTransform>());
		}
	}

	public override void OnPlayerExited(GameObject obj)
	{
		SetActive(true);
	}
	
	// If we were the target of the teleporter we need to disable ourselves
	public void Teleported(object sender)
	{
		Teleporter other = sender as Teleporter;
		Point p = new Point((int)other.Destination.x, (int)other.Destination.z);
		// The sender's Destination is truncated to grid coordinates the same way TeleportPlayer
		// does before comparing.
		if (other != null && other != this && m_gridTransform.Position == p)
		{
			m_teleportTarget = true;
			Debug.Log("Teleported to " + p + " from " + other.GetComponent<GridTransform>().Position);
			Debug.Log("Disable " + this.gameObject.GetInstanceID());
		}
	}

	// Teleporters can not be interacted with manually
	public override bool Interact(GameObject player)
	{
		return false;
	}
	
	public override void OnPlayerEntered(GameObject obj)
	{
		if (!Active)
			return;

		if (m_teleportTarget)
		{
			m_teleportTarget = false;
			Debug.Log("Enable " + this.gameObject.GetInstanceID());
			return;
		}

		Debug.Log("Entered " + this.gameObject.GetInstanceID());
		// A monster wandering onto the tile does not move the player.
		if ( obj.GetComponent<MonsterWander>() != null)
			return;

		var player = Dungeon.Instance.GetActivePlayer().GetComponent<GridTransform>();

		TeleportPlayer(player);
	}

	private void TeleportPlayer(GridTransform player)
	{
		audio.PlayOneShot(TeleportSound, FlowController.SoundVolume);
		Point newPos = new Point((int)Destination.x, (int)Destination.z);

		Debug.Log("Teleport to " + Destination + " from " + transform.position);

		// The broadcast comes before the move, so the teleporter at Destination has set its flag
		// before the player is placed on it.
		FindDungeon().BroadcastMessage("Teleported", this, SendMessageOptions.DontRequireReceiver);

		// Movement is stopped before the jump, then both the grid entry and the transform are set,
		// with height 0.
		player.GetComponent<BlockMoveController>().StopMoving();
		m_grid.MoveTo(player, player.Position, newPos);
		player.transform.position = new Vector3(Destination.x, 0.0f, Destination.z);
	}
	
	public override void ReadXml(XmlReader reader)
	{
		base.ReadXml(reader);
		Destination = reader.Read<Vector3>();
	}

	public override void WriteXml(XmlWriter writer)
	{
		base.WriteXml(writer);
		writer.Write(Destination);
	}
}

/*
 * Runs a door on the dungeon grid. A player click or a matching switch opens or closes it, which
 * moves its collider, plays its animation and updates IsOpen. On Start the door adds itself to the
 * enclosing dungeon's Doors list, and to SecretDoors when IsSecret is set. A click goes through
 * OnMouseUpAsButton to TriggerDoor, which checks the turn, the remote-switch rule, the player's
 * distance and the lock before calling SetDoor. Switches reach SwitchToggled by a broadcast.
 * ReadXml restores the saved state and jumps straight to the resting animation. It must read
 * fields in the same order WriteXml writes them.
 */
using System.Xml;
using UnityEngine;

public class MovingDoor : ClickableObject
{
	// Secret door
	public bool IsSecret;
	public bool IsOpen;
	public bool Locked;
	public bool RemoteSwitch = true;
	public AudioClip SoundOpen;
	public AudioClip SoundLocked;

	// Animations
	private Animation m_animation;
	public int TriggerId = -1;
	public string AnimationOpen = "Open";
	public string AnimationOpened = "Opened";
	public string AnimationClose = "Close";
	public string AnimationClosed = "Closed";

	private void Start()
	{
		m_animation = GetComponentInChildren<Animation>();
		// IsOpen already equals the argument here, so OpenDoor or CloseDoor only positions the
		// collider and skips the transition animation.
		SetDoor(IsOpen);

		Dungeon dungeon = FindDungeon();
		GridTransform gridObj = GetComponent<GridTransform>();

		dungeon.Doors.Add(gridObj);
		if (IsSecret)
			dungeon.SecretDoors.Add(gridObj);
	}

	/// <summary>
	/// IsOpen is assigned after OpenDoor or CloseDoor has run, because those methods compare
	/// against the old value to decide whether a transition animation is needed.
	/// </summary>
	private void SetDoor(bool state)
	{
		if (state)
			OpenDoor();
		else
			CloseDoor();

		IsOpen = state;
	}

	private void OpenDoor()
	{
		var collider = this.collider as BoxCollider;

		// While open, the collider centre is raised to a height of 0.8; CloseDoor puts it back at
		// 0.
		collider.center = new Vector3(collider.center.x, 0.8f, collider.center.z);

		if (!IsOpen)
			m_animation.CrossFade(AnimationOpen, 0.0f);
	}

	private void CloseDoor()
	{
		var collider = this.collider as BoxCollider;
		collider.center = new Vector3(collider.center.x, 0.0f, collider.center.z);

		if (IsOpen)
			m_animation.CrossFade(AnimationClose, 0.0f);
	}

	private void SetDoorAnimation(bool openState)
	{
		m_animation = GetComponentInChildren<Animation>();
		if (openState)
			m_animation.CrossFade(AnimationOpened, 0.0f);
		else
			m_animation.CrossFade(AnimationClosed, 0.0f);
	}

	private void SwitchToggled(object sender)
	{
		Switch switchObj = sender as Switch;
		if (switchObj != null && switchObj.TriggerId == TriggerId)
		{
			Locked = !Locked;
			// The lock is toggled for every matching switch, but the door itself only flips when
			// RemoteSwitch is set.
			if (RemoteSwitch)
				SetDoor(!IsOpen);
		}
	}

	private void OnMouseUpAsButton()
	{
		// A closed secret door ignores clicks; once open, it behaves like any other door.
		if (!IsSecret || IsOpen)
			TriggerDoor();
	}

	public void TriggerDoor()
	{
		if (TurnManager.CanInteract && !m_animation.isPlaying)
		{
			if (RemoteSwitch)
			{
				// Remote-switch doors cannot be worked by hand. A closed one reports that it is
				// stuck, an open one does nothing, and neither uses up the turn.
				if (!IsOpen)
                {
					MessageLog.AddMessage("The door does not budge. Find the switch.");
					this.audio.PlayOneShot(SoundLocked, FlowController.SoundVolume);
                }
				return;
			}

			var playerT = Dungeon.Instance.GetActivePlayer();

			// The door must lie half a unit in front of the player. For example, a player at
			// (3,0,5) facing +x gives (3.5,0,5), which matches a door at x 3.5, z 5 within 0.1.
			// The player's height is kept in this point, while the door's is set to 0.
			Vector3 doorPos = playerT.position + playerT.forward * 0.5f;

			Vector3 dist = new Vector3(transform.position.x, 0.0f, transform.position.z);
			
			if (Vector3.Distance(doorPos, dist) < 0.1f)
			{
				if (Locked && !IsOpen)
				{
					MessageLog.AddMessage("Door will not budge. You need a key.");
					this.audio.PlayOneShot(SoundLocked, FlowController.SoundVolume);
				}
				else
				{
					Debug.Log("Door Opened " + transform.position);
					SetDoor(!IsOpen);
					this.audio.PlayOneShot(SoundOpen, FlowController.SoundVolume);
					MessageLog.AddMessage("Door " + (IsOpen?"Opened":"Closed"));
				}
				// The turn is spent whether the door moved or was locked.
				TurnManager.Instance.UserActed();
			}
			else
			{
				Debug.Log("Door too far to open " + transform.position);
			}
		}
	}

	public override void ReadXml(XmlReader reader)
	{
		base.ReadXml(reader);

		IsOpen = reader.Read<bool>();
		Locked = reader.Read<bool>();
		RemoteSwitch = reader.Read<bool>();
		TriggerId = reader.Read<int>();

		// SetDoorAnimation looks up the Animation itself, because this can run before Start has
		// set m_animation.
		SetDoorAnimation(IsOpen);
	}

	public override void WriteXml(XmlWriter writer)
	{
		base.WriteXml(writer);

		writer.Write(IsOpen);
		writer.Write(Locked);
		writer.Write(RemoteSwitch);
		writer.Write(TriggerId);
	}
}

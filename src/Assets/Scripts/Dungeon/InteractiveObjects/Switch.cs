/*
 * Runs a lever that the player toggles from within a distance band. Toggling animates it, logs an
 * unlock message and broadcasts SwitchToggled through the dungeon hierarchy. Doors and staircases
 * with the same TriggerId respond to that broadcast. Start and ReadXml snap the animation to its
 * resting pose and only SetState plays transitions. The saved fields include the switch's local
 * rotation, and ReadXml restores them in the order WriteXml writes them.
 */
using System.Xml;
using UnityEngine;

public class Switch : ClickableObject
{
	// Is the switch open
	public bool State;

	// The id of the door
	public int TriggerId;

	// desired orientation
	public DungeonGenerator.Direction Dir;

	public AudioClip SoundSwitch;

	// How close you have to be to open a door
	public float InteractDistanceMin;
	public float InteractDistanceMax;

	private Animation m_animation;

	public string AnimationOpen = "Open";
	public string AnimationOpened = "Opened";
	public string AnimationClose = "Close";
	public string AnimationClosed = "Closed";

	private void Start()
	{
		SetAnimation(State);
		// State already equals the argument, so this plays no transition; it only keeps State as
		// it is.
		SetState(State);
	}

	private void ToggleSwitch()
	{
		SetState(!State);

		if (State)
		{
			// The message depends only on the id: values of 77000 or more are announced as
			// staircases.
			if (TriggerId >= 77000)
				MessageLog.AddMessage("A staircase has been unlocked");
			else
				MessageLog.AddMessage("A door has been unlocked");
		}

		this.audio.PlayOneShot(SoundSwitch, FlowController.SoundVolume);
		Debug.Log("SWITCH : " + TriggerId);
		// Receivers are optional, so a broadcast that no component handles is not an error.
		FindDungeon().BroadcastMessage("SwitchToggled", this, SendMessageOptions.DontRequireReceiver);
	}

	private void SetAnimation(bool openState)
	{
		m_animation = GetComponentInChildren<Animation>();
		if (openState)
			m_animation.CrossFade(AnimationOpened, 0.0f);
		else
			m_animation.CrossFade(AnimationClosed, 0.0f);
	}

	private void SetState(bool state)
	{
		// The transition only plays when no animation is running and the state changes, but State
		// is updated either way.
		if (!m_animation.isPlaying && state != State)
		{
			if (state)
				m_animation.CrossFade(AnimationOpen, 0.0f);
			else
				m_animation.CrossFade(AnimationClose, 0.0f);
		}

		State = state;
	}

	private void OnMouseUpAsButton()
	{
		if (TurnManager.CanInteract && !m_animation.isPlaying)
		{
			Transform playerT = Dungeon.Instance.GetActivePlayer();

			Vector3 pos1 = playerT.position;

			float dist = Vector3.Distance(pos1, new Vector3(transform.position.x, 0.0f, transform.position.z));

			Debug.Log("Distance " + dist);
			
			// The band excludes its minimum and includes its maximum. With Min 0.9 and Max 1.1, a
			// player exactly 0.9 away is too close.
			if (dist <= InteractDistanceMax && dist > InteractDistanceMin)
			{
				ToggleSwitch();
				TurnManager.Instance.UserActed();
			}
			else
			{
				Debug.Log(this.ToString() + " too far to open " + transform.position);
			}
		}
	}
		
	public override void ReadXml(XmlReader reader)
	{
		base.ReadXml(reader);

		State = reader.Read<bool>();
		Dir = reader.Read<DungeonGenerator.Direction>();
		TriggerId = reader.Read<int>();
		transform.localRotation = reader.Read<Quaternion>();

		SetAnimation(State);
	}

	public override void WriteXml(XmlWriter writer)
	{
		base.WriteXml(writer);

		writer.Write(State);
		writer.Write(Dir);
		writer.Write(TriggerId);
		writer.Write(transform.localRotation);
	}
}

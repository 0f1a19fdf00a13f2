/*
 * Base class for intro events. Begin records the start time and finds the player on the parent
 * object. Unless Static is set, Update calls End once Length seconds have passed, and End destroys
 * the event together with its children.
 */
using UnityEngine;

public class IntroEvent : MonoBehaviour
{
	public bool Static;
	public float Length;

	protected float StartTime;
	protected IntroAnimationPlayer Player;

	protected float ClipTime {
		get
		{
			return Time.time - StartTime;
		}
	}

	public virtual void Begin(string command, string parameter)
	{
		StartTime = Time.time;

		Player = transform.parent.GetComponent<IntroAnimationPlayer>();
	}

	public virtual void End()
	{
		foreach (Transform child in transform)
			Destroy(child.gameObject);

		Destroy(gameObject);
	}

	public virtual void Update()
	{
		if (!Static && Time.time - StartTime >= Length)
		{
			End();
		}
	}
}

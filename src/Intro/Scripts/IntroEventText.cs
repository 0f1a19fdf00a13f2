/*
 * Shows one line of intro text at the player's TextRect. The text drifts by Velocity pixels per
 * second and fades in and out over FadeTime at each end of Length.
 */
using System.Linq;
using UnityEngine;

public class IntroEventText : IntroEvent
{
	public string Text;
	public Rect Position;
	public Vector2 Velocity;
	public float FadeTime;

	private Color m_color;

	public override void Begin(string command, string parameter)
	{
		base.Begin(command, parameter);
		Text = parameter;
		Position = transform.parent.GetComponent<IntroAnimationPlayer>().TextRect;
	}

	public override void Update()
	{
		base.Update();

		// Fade-in from 0.0 to FadeTime
		// Stay Lit from FadeTime to (Length - FadeTime)
		// Fade-out from  (Length - FadeTime) to Length

		float t = Mathf.Clamp01(ClipTime / FadeTime);
		// Alpha is the lower of the two ramps. With Length 5 and FadeTime 1, a ClipTime of 0.5
		// gives 0.5, 2.5 gives 1 and 4.5 gives 0.5.
		float u = Mathf.Clamp01((Length - ClipTime) / FadeTime);
		float v = Mathf.Min(t, u);

		m_color = new Color(1, 1, 1, v);
	}

	public void OnGUI()
	{
		GameUI.Setup();

		GUI.contentColor = m_color;
		// The offset grows with elapsed time; a Velocity of (0, -10) moves the text 10 pixels up
		// each second.
		Rect r = new Rect(
			Position.x + ClipTime * Velocity.x,
			Position.y + ClipTime * Velocity.y,
			Position.width,
			Position.height);
		GameUI.Label(r, Text);
	}
}

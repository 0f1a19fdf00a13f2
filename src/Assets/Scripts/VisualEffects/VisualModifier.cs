/*
 * Per-creature visual effects. The flash variant toggles visibility every FlashRate seconds and
 * tints GUI.color, which becomes fully transparent while hidden.
 */
using UnityEngine;

class VisualModifier
{
	public Creature Target;
	public float StartTime;
	public float Duration;

	public virtual void Apply()
	{
	}
}

class VisualModifierFlash : VisualModifier
{
	public bool Visible;
	public float NextFlash;
	public float FlashRate;
	public Color Color;

	public override void Apply()
	{
		if (NextFlash <= Time.time)
		{
			Visible = !Visible;
			NextFlash += FlashRate;
		}
		var c = Color;
		c.a *= Visible ? 1.0f : 0.0f;
		GUI.color = c;
	}
}

/*
 * Shows a named image. Begin finds the entry in the player's Parts whose name equals the
 * parameter, clones it under this event and makes every renderer transparent. Update then raises
 * alpha from 0 to 1 over Length. ImageName is what the remove event matches against.
 */
using System;
using UnityEngine;

public class IntroEventImage : IntroEvent
{
	public string ImageName;
	public Color BaseColor = Color.white;

	public override void Begin(string command, string parameter)
	{
		base.Begin(command, parameter);

		var img = Player.Parts.Find(
			(p) =>
			p.name == parameter
		);
		if (null == img)
		{
			Debug.LogWarning("Missing Image : " + parameter);
			// A missing part only logs a warning, leaving ImageName unset, so no remove event can
			// match this one by name.
			return;
		}

		ImageName = parameter;

		img = UnityEngine.Object.Instantiate(img) as Transform;
		img.parent = transform;

		SetColor(transform, new Color(BaseColor.r, BaseColor.g, BaseColor.b, 0.0f));
	}

	/// <summary>
	/// Recurses through all descendants so that images made of several renderers fade together.
	/// </summary>
	private void SetColor(Transform t, Color clr)
	{
		if (t.renderer != null)
		{
			t.renderer.material.color = clr;
		}
		foreach (Transform r in t.transform)
		{
			SetColor(r, clr);
		}
	}

	public override void Update()
	{
		base.Update();

		float t = Mathf.Clamp01(ClipTime / Length);

		SetColor(transform, new Color(BaseColor.r, BaseColor.g, BaseColor.b, t));
	}
}

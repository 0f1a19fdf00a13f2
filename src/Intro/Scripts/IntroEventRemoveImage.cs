/*
 * Fades out image events already under the player. Begin takes all of them for "*", or only those
 * whose ImageName matches the parameter. Update lowers their alpha from 1 to 0 over Length.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class IntroEventRemoveImage : IntroEvent
{
	private List<IntroEventImage> m_images;

	public override void Begin(string command, string parameter)
	{
		base.Begin(command, parameter);
		m_images = Player.GetComponentsInChildren<IntroEventImage>().ToList();
		if (parameter != "*")
		{
			m_images.RemoveAll(
				(img) =>
				img.ImageName != parameter
			);
		}
	}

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

		float t = 1.0f - Mathf.Clamp01(ClipTime / Length);

		foreach (var im in m_images)
		{
			// Once fully faded, clearing Static and zeroing Length makes each image event end
			// itself on its own next Update.
			if (t == 0.0f)
			{
				im.Static = false;
				im.Length = 0.0f;
			}
			SetColor(im.transform, new Color(im.BaseColor.r, im.BaseColor.g, im.BaseColor.b, t));
		}
	}

	public override void End()
	{
		// The same release happens if this event ends early, for example after a click, so no
		// image is left stuck on screen.
		foreach (var im in m_images)
		{
			im.Static = false;
			im.Length = 0.0f;
		}
		base.End();
	}
}

/*
 * Draws a white texture tinted from StartColor to EndColor over Length seconds, one pixel larger
 * than the 320x240 GUI area.
 */
using UnityEngine;

public class IntroEventFade : IntroEvent
{
	public Color StartColor;
	public Color EndColor;

	public void OnGUI()
	{
		GameUI.Setup();

		Color c = Color.Lerp(StartColor, EndColor, Mathf.Clamp01((Time.time - StartTime) / Length));

		GUI.color = c;
		GUI.DrawTexture(new Rect(0, 0, 320 + 1, 240 + 1), GameUI.White);
	}
}

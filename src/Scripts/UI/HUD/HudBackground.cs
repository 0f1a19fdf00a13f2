/*
 * Draws a full-screen 320x240 background texture at GUIDepth; GameModeChanged keeps it enabled
 * only in Adventure and World modes.
 */
using UnityEngine;

public class HudBackground : MonoBehaviour
{
	public int GUIDepth;
	public Texture Background;

	private void GameModeChanged()
	{
		enabled = Game.CurrentMode == GameMode.Adventure || Game.CurrentMode == GameMode.World;
	}

	private void OnGUI()
	{
		GUI.depth = GUIDepth;
		
		GameUI.Setup();

		if (null != Background)
		{
			GUI.DrawTexture(new Rect(0, 0, 320, 240), Background);
		}
	}
}

using System;
using UnityEngine;

/// <summary>
/// Shows the name of a building and a description of it.
/// </summary>
public class FarmUI : BuildingDialogUI
{
	public Func<string> GetDescription;

	public Rect InfoRect;

	private void OnGUI()
	{
		GameUI.Setup();
		GUI.Box(InfoRect, string.Empty);
		GameUI.Label(new Rect(InfoRect.x + 4, InfoRect.y + 4, InfoRect.width - 8, 20), this.Building.Type.Name);
		Rect r = new Rect(InfoRect.x + 2, InfoRect.y + 22, InfoRect.width - 4, InfoRect.height - 24);
		// GetDescription is called every frame with no null check, so it must be assigned before
		// the first OnGUI.
		GUI.TextArea(r, GetDescription());

		// A callback that returns true closes the dialog. OnDone runs first, then the object is
		// destroyed.
		if (OnGuiCallback != null && OnGuiCallback())
		{
			if (OnDone != null)
				OnDone();
			Destroy(gameObject);
		}
	}
}

/*
 * Base for help tabs. OnGUI draws a header box with a centered title and an empty content box,
 * which subclasses fill after calling it. TabSelected is an empty hook that HelpMenuUI calls.
 */
using UnityEngine;

public class HelpTab : MonoBehaviour
{
	public Rect TabRegion = new Rect(40, 16, 240, 224);
	public Rect TitleRect = new Rect(40, 0, 240, 16);
	public string TabTitle;
	public ButtonInfo TabButton;

	public virtual void TabSelected()
	{
	}

	public string Title
	{
		get
		{
			return TabTitle;
		}
	}

	protected virtual void OnGUI()
	{
		GameUI.Setup();

		GUI.Box(TitleRect, string.Empty);
		GameUI.Label(TitleRect.x + TitleRect.width * 0.5f, TitleRect.y + 2, Title, TextAlignment.Center);

		GUI.Box(TabRegion, string.Empty);
	}
}

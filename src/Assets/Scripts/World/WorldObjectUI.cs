/*
 * Draws one world object's dialog on each GUI pass: a title box, an optional column with the first
 * frame of the object's icon animation, the description, and a button strip. A chosen button's
 * name goes to OnChoice, then OnDone runs and the dialog destroys itself.
 */
using System;
using UnityEngine;

// Dialog shown for a world object: its name as title, its map icon beside its description, and its choices
public class WorldObjectUI : UIDialog
{
	public Rect TitleArea;
	public Rect DialogArea;
	public Rect OptionsArea;

	public WorldObject WorldObject;
	public bool ShowIcon = true;

	public Action<string> OnChoice;

	public ButtonInfo[] Buttons { get; set; }

	void Start()
	{
		// Buttons set before Start are kept; otherwise the dialog offers just OK.
		if (Buttons == null)
			Buttons = new ButtonInfo[] { GameUI.OkButton };
	}

	private void ButtonClicked(ButtonInfo btn)
	{
		if (OnChoice != null) OnChoice(btn.Name);
		if (null != OnDone) OnDone();
		Destroy(gameObject);
	}

	void OnGUI()
	{
		GameUI.Setup();

		GUI.Box(TitleArea, string.Empty);
		GameUI.Label(TitleArea.x + TitleArea.width * 0.5f, TitleArea.y + 2, WorldObject.Name, TextAlignment.Center);

		Rect textArea = DialogArea;
		if (ShowIcon)
		{
			AnimatedTextureAtlas atlas = FlowController.Instance.WorldTextures;
			int frame = atlas.Animations[WorldObject.Type.IconAnimations[WorldObject.Icon]].Frames[0];
			// The icon column is the frame's width plus one ButtonSpacing, and the text area
			// starts after it.
			float iconWidth = atlas.Entries[frame].Rect.width + GameUI.ButtonSpacing;
			GUI.Box(new Rect(DialogArea.x, DialogArea.y, iconWidth, DialogArea.height), string.Empty);
			GameUI.DrawTexture(atlas, frame, DialogArea.x + iconWidth * 0.5f, DialogArea.y + GameUI.ButtonSpacing, TextAlignment.Center);
			textArea.xMin += iconWidth;
		}
		GUI.TextArea(textArea, WorldObject.Description);

		GameUIEx.ButtonStrip(OptionsArea, Buttons, ButtonClicked);

		// A lone button also answers to escape
		if (Buttons.Length == 1 && GameUI.KeyPressed(KeyCommand.Cancel))
			ButtonClicked(Buttons[0]);
	}
}

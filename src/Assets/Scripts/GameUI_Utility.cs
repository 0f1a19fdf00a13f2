/*
 * Provides the static drawing and input helpers the rest of the UI calls from OnGUI: character
 * portraits, stat bars, icon buttons with tooltips and shortcuts, shadowed labels, text fields,
 * rich-text colour tags and floating damage numbers. All coordinates are in the 320x240 UI space.
 * Setup installs the scale matrix and skin, and MousePosition converts the real cursor back into
 * that space, relative to the current group. Mouse and key checks consume the matching Unity
 * event, so within one GUI pass only the first caller sees a given click or key press. Several
 * helpers change GUI.color and reset it, to white or to its earlier value, before returning.
 */
using System;
using System.Linq;

using UnityEngine;

public partial class GameUI : MonoBehaviour
{
	public static float Scale
	{
		get { return s_uiScale; }
	}

	/// <summary>
	/// Cursor in UI units relative to the current group, floored to whole units so it compares
	/// cleanly with integer-aligned rectangles.
	/// </summary>
	public static Vector2 MousePosition
	{
		get
		{
			Vector2 screenPos = RealScreenToGame(Input.mousePosition);

			return new Vector2(Mathf.Floor(screenPos.x) - s_groupRect.x, Mathf.Floor(screenPos.y) - s_groupRect.y);
		}
	}

	/// <summary>
	/// Turns a group-local rectangle into full-screen UI coordinates by adding the current group
	/// origin.
	/// </summary>
	public static Rect ToGame(Rect r)
	{
		Rect r2 = new Rect(r.x + s_groupRect.x, r.y + s_groupRect.y, r.width, r.height);
		return r2;
	}

	/// <summary>
	/// Input.mousePosition has its origin at the bottom-left, so the offset and scale are removed
	/// and then y is flipped. At 1280x720 (scale 3, offset 160,0), pixel (640, 360) becomes (160,
	/// 120).
	/// </summary>
	public static Vector3 RealScreenToGame(Vector3 pos)
	{
		Vector3 converted = (pos - s_uiOffset);
		converted /= Scale;
		converted.y = ScreenHeight - converted.y;

		return converted;
	}

	public static float ProfileImageWidth
	{
		get { return s_profileImageWidth; }
	}

	public static float ProfileImageHeight
	{
		get { return s_profileImageHeight; }
	}

	public static float ProfileWidth
	{
		get { return s_profileImageWidth; }
	}

	public static float ProfileHeight
	{
		get { return s_profileImageHeight; }
	}

	public static float ProfilePadding
	{
		get { return 4; }
	}

	public static float BattleProfileOffsetX
	{
		get { return Instance.BattleProfileOffset.x; }
	}

	public static float BattleProfileOffsetY
	{
		get { return Instance.BattleProfileOffset.y; }
	}

	public static float BattleProfileWidth
	{
		get { return s_profileImageWidth; }
	}

	public static float BattleProfileHeight
	{
		get { return 60; }
	}

	public static float ButtonWidth
	{
		get { return 26; }
	}

	public static float ButtonHeight
	{
		get { return 26; }
	}

	public static float ButtonSpacing
	{
		get { return 4; }
	}

	private static float LabelSpacing
	{
		get { return 16; }
	}

    /// <summary>
    /// Call at the start of each GUI pass before drawing, so coordinates are scaled and the main
    /// skin is active.
    /// </summary>
    public static void Setup()
    {
        GUI.matrix = s_uiTransform;
        GUI.skin = s_uiSkin;
    }
    public static void Click()
    {
        // Plays on the AudioSource attached to the GameUI object, at the global sound volume.
        Instance.audio.PlayOneShot(Instance.ButtonClick, FlowController.SoundVolume);
    }
	
	public static bool DrawProfile(Character c, float x, float y)
	{
		return DrawProfile(c, x, y, ProfileButtonMode.Normal);
	}

	public static bool DrawProfile(Character c, float x, float y, ProfileButtonMode buttonMode)
	{
		return DrawProfile(c, x, y, buttonMode, true);
	}

	public static bool DrawProfile(Character c, float x, float y, ProfileButtonMode buttonMode, bool enabled)
	{
		return DrawProfile(c, x, y, buttonMode, enabled, null);
	}

	/// <summary>
	/// Draws a 40x40 portrait and returns true only when it was clicked this pass. The background
	/// tint, optional tooltip, cached background, cached portrait and click test are applied in
	/// that order.
	/// </summary>
	public static bool DrawProfile(Character c, float x, float y, ProfileButtonMode buttonMode, bool enabled, TextureAtlasEntry bg)
	{
		Rect r = new Rect(x, y, ProfileWidth, ProfileHeight);

		// Empty slot. It is a clickable button only when Empty is set and enabled is true;
		// otherwise it is a plain box. Either way the caption is cleared.
		if (c == null)
		{
			if ((buttonMode & ProfileButtonMode.Empty) == ProfileButtonMode.Empty && enabled)
			{
				if (GUI.Button(r, EmptyHeroText))
				{
					EmptyHeroText = string.Empty;
					Click();
					return true;
				}
				EmptyHeroText = string.Empty;

				return false;
			}
			else
			{
				GUI.Box(r, EmptyHeroText);
				EmptyHeroText = string.Empty;
				return false;
			}
		}

		GUI.color = Instance.PortraitActiveTintBG;
		
        if (!enabled || (buttonMode & ProfileButtonMode.Darkened) == ProfileButtonMode.Darkened)
		{
			GUI.color = Instance.PortraitInactiveTintBG;
		}

        if ((buttonMode & ProfileButtonMode.NoText) != ProfileButtonMode.NoText)
		{

			// Characters of the blank class get only their name as tooltip, with no class, level
			// or stats.
			if (c.Class != ClassManager.Instance.BlankClass)
			{
				ToolTipUI.SetToolTip(r, c.Name + "\n" + c.ClassName + " Lv " + c.Level + "\nHP " + c.Stats.HP + "/" + c.Stats.MaxHP + "\nMP " + c.Stats.MP + "/" + c.Stats.MaxMP);
			}
			else
			{
				ToolTipUI.SetToolTip(r, c.Name);
			}
		}

		if (bg == null)
		{
			// The class background is picked once and cached on the character.
			if(c.PortraitBackground == null)
			{
				c.PortraitBackground = PortraitGenerator.GetBackground(c.Class);
			}
			GUI.DrawTextureWithTexCoords(r, PortraitAtlas.Texture, c.PortraitBackground.UvRect);
		}
		else
		{
			// A caller-supplied background comes from the icon atlas, not the portrait atlas.
			GUI.DrawTextureWithTexCoords(r, Icons.Texture, bg.UvRect);
		}
		
        if ((buttonMode & ProfileButtonMode.DarkenedFG) == ProfileButtonMode.DarkenedFG)
		{
			GUI.color = Instance.PortraitInactiveTintBG;
		}
	
		// The generated portrait texture is cached on the character, so generation runs only on
		// first draw.
		if(c.PortraitTexture == null)
		{
            c.PortraitTexture = PortraitGenerator.GeneratePortrait(c.Portrait);
		}

		GUI.DrawTexture(r, c.PortraitTexture);

		bool pressed = false;
		// Clicks count only with the Normal flag, while enabled and over the portrait.
		// GetMouseButtonUp consumes the release so nothing else handles it.
		if ((buttonMode & ProfileButtonMode.Normal) == ProfileButtonMode.Normal && enabled && r.Contains(MousePosition) && GetMouseButtonUp(0))
		{
			Click();
			pressed = true;
		}

		GUI.color = Color.white;

		return pressed;
	}

	/// <summary>
	/// Splits area into a filled part and a remainder. With percent 0.3 and width 38, the fill is
	/// 11.4 wide and the empty part is 26.6 wide, starting at x + 11.4. Out-of-range percents are
	/// clamped to 0..1.
	/// </summary>
	public static void DrawPercentBar(float percent, Color fullColor, Color emptyColor, Rect area)
	{
		percent = Mathf.Clamp01(percent);

		Rect fullR = area;
		fullR.width *= percent;

		GUI.color = fullColor;
		GUI.DrawTexture(fullR, s_WhiteTexture);

		Rect emptyR = area;
		emptyR.width = (area.width - fullR.width);
		emptyR.x = fullR.xMax;

		GUI.color = emptyColor;
		GUI.DrawTexture(emptyR, s_WhiteTexture);
	}
	
	/// <summary>
	/// Defaults to clickable. Use the six-argument overload to show a selectable portrait that does
	/// not react to clicks.
	/// </summary>
	public static bool DrawBattleProfile(Character c, float x, float y, bool selectable, bool inBattle)
	{
		return DrawBattleProfile(c, x, y, selectable, inBattle, true);
	}

	public static bool DrawBattleProfile(Character c, float x, float y, bool selectable, bool inBattle, bool clickable)
	{
		// 40 wide and 60 tall: the 40x40 portrait plus two stat bars below it.
		Rect r = new Rect(x, y, BattleProfileWidth, BattleProfileHeight);

		if (c == null)
		{
			return false;
		}
		
		// The current background color
		GUI.color = Instance.PortraitInactiveTintBG;

		if (inBattle)
		{
			GUI.color = Instance.PortraitDeadTintBG;
		}

		if (c.Active && selectable)
		{
			GUI.color = Instance.PortraitActiveTintBG;
		}
		else
		{
			if (c.Status != CreatureStatus.Alive)
			{
				GUI.color = Instance.PortraitDeadTintBG;
			}
		}

		if (!inBattle && r.Contains(MousePosition) && selectable)
		{
			GUI.color = Instance.PortraitActiveTintBG;
		}


		// Draw the default "box"
		Rect r2 = new Rect(x, y, ProfileImageWidth, ProfileImageHeight);

		if (c.PortraitBackground == null)
		{
			c.PortraitBackground = PortraitGenerator.GetBackground(c.Class);
		}

		GUI.DrawTextureWithTexCoords(r2, PortraitAtlas.Texture, c.PortraitBackground.UvRect);

		// Foreground tint follows the same layering, but the final check wins: non-living or
		// unselectable characters are always drawn with the dead tint.
		GUI.color = Instance.PortraitInactiveTintFG;

		if (!inBattle)
		{
			GUI.color = Instance.PortraitActiveTintFG;
		}

		if (!inBattle && r.Contains(MousePosition) && selectable)
		{
			GUI.color = Instance.PortraitActiveTintFG;
		}
		else
		{
			if (c.Active && selectable)
			{
				GUI.color = Instance.PortraitActiveTintFG;
			}
		}

		if (c.Status != CreatureStatus.Alive || !selectable)
		{
			GUI.color = Instance.PortraitDeadTintFG;
		}
		

		if(c.PortraitTexture == null)
		{
			c.PortraitTexture = PortraitGenerator.GeneratePortrait(c.Portrait);
		}

		GUI.DrawTexture(r2, c.PortraitTexture);
		
		bool pressed = false;
		// The click region is the full 60-tall rectangle, bars included, not just the portrait.
		if (clickable && selectable && r.Contains(MousePosition) && GetMouseButtonUp(0))
		{
			Click();
			pressed = true;
		}

		// Height of each bar slot: (60 - 40) * 0.5 = 10. After a 1-unit inset each bar is 8 tall;
		// HP starts at y + 41 and MP at y + 51.
		float hpY = (BattleProfileHeight - ProfileImageHeight) * 0.5f;
	
		Color hpColor = new Color(1.0f, 0.1f, 0.1f);
		Color hpEmptyColor = new Color(0.2f, 0.05f, 0.05f);
		// At 25% HP or below the bar colour pulses toward the empty colour. Negative sine values
		// clamp to 0, so it stays solid for half of each cycle.
		if ((float)c.Stats.HP / (float)c.Stats.MaxHP <= 0.25f)
		{
			float blinkT = Mathf.Clamp01(Mathf.Sin(Time.time * 4f));
			hpColor = Color.Lerp(hpColor, hpEmptyColor, blinkT);
		}

		Rect rHp = new Rect(x + 1, y + ProfileImageHeight + 1, BattleProfileWidth - 2, hpY - 2);
		DrawPercentBar((float)c.Stats.HP / (float)c.Stats.MaxHP, hpColor, hpEmptyColor, rHp);

		Rect rMp = new Rect(x + 1, y + ProfileImageHeight + hpY + 1, BattleProfileWidth - 2, hpY - 2);
		DrawPercentBar((float)c.Stats.MP / (float)c.Stats.MaxMP, new Color(0.1f, 0.1f, 1.0f), new Color(0.05f, 0.05f, 0.2f), rMp);

		GUI.color = Color.white;
		GUI.contentColor = Color.white;

		// Draw the foreground portrait
		GUI.DrawTexture(r, Instance.ProfileOverlay);

		// Cleared when the cursor is over a status icon, so the general profile tooltip does not
		// replace that icon's tooltip.
		bool tooltipSet = true;

		// Walks flag bits 0 to 10. StatusEffectOffset needs at least 11 entries, and slots 40 to
		// 50 of the icon table must be filled.
		for (int i = 0; i < 11; ++i)
		{
			StatusEffects effect = (StatusEffects)(1 << i);

			if (effect == (c.StatusEffects & effect))
			{
				Vector2 offset = Instance.StatusEffectOffset[i];

				int icon = i + 40;
				DrawTexture(s_iconTexture, s_iconIndices[icon], x + offset.x, y + offset.y);

				TextureAtlasEntry e = s_iconTexture.Entries[s_iconIndices[icon]];
				Rect er = new Rect(x + offset.x, y + offset.y, e.Rect.width, e.Rect.height);

				if (er.Contains(MousePosition))
				{
					tooltipSet = false;

					string tooltip = effect.ToString();

					// The turn count comes from the first buff whose status skill carries exactly
					// this single flag; without one, only the effect name is shown.
					Buff b = c.Buffs.Find(delegate(Buff otherB) { return otherB.StatusSkill != null && otherB.StatusSkill.StatusEffects == effect; });
					if (b != null)
					{
						tooltip = effect.ToString() + " (" + b.Duration + " Turns)";
					}

					ToolTipUI.SetToolTip(er, tooltip);
				}
			}
		}

		if (tooltipSet && r.Contains(MousePosition))
		{
			ToolTipUI.SetToolTip(r, c.Name + "\n" + c.ClassName + " Lv " + c.Level + "\nHP " + c.Stats.HP + "/" + c.Stats.MaxHP + "\nMP " + c.Stats.MP + "/" + c.Stats.MaxMP);
		}

		return pressed;
	}

	public static DialogResult ShowPartySelection(out Party party)
	{
		party = null;
		
		return DialogResult.Ok;
	}

	/// <summary>
	/// Matches a raw key-down event and consumes it, so later checks in the same pass do not see
	/// it.
	/// </summary>
	public static bool KeyPressed(KeyCode key)
	{
		if (Event.current.isKey && Event.current.type == EventType.KeyDown)
		{
			if (key == Event.current.keyCode)
			{
				Event.current.Use();

				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Polls held state through Input, so it stays true every frame the key is held and consumes no
	/// event. Suited to Update rather than OnGUI.
	/// </summary>
	public static bool KeyPressedUpdate(KeyCommand command)
	{
		foreach (var key in GetKeys(command))
		{
			if (Input.GetKey(key))
			{
                return true;
			}
		}

		return false;
	}

	/// <summary>
	/// None never matches. For other commands any bound key counts, and the event is consumed, so
	/// when commands share a key only the first check made in a pass fires.
	/// </summary>
	public static bool KeyPressed(KeyCommand command)
	{
		if (command != KeyCommand.None && Event.current.isKey && Event.current.type == EventType.KeyDown && GetKeys(command).Contains(Event.current.keyCode))
		{
			Event.current.Use();

			return true;
		}

		return false;
	}

	/// <summary>
	/// Gathers wheel input for one rectangle and returns +1, -1 or 0. Slow scrolling builds up over
	/// frames until it reaches a whole step. For example, if inc is 0.5 and deltaTime is 0.02, each
	/// frame adds 0.25, so the fourth frame returns 1 and leaves 0.
	/// </summary>
	public static float GetMouseWheel(Rect rect)
	{
		float time = Time.time;
		
		// If it's been 1 second since we last did a mouse wheel event or the rectangle has changed, reset the mouse wheel accumulator
		if (time - s_lastMouseWheelTime > 1.0f || s_lastMouseWheelRect != rect)
		{
			s_lastMouseWheelTime = float.NegativeInfinity;
			s_mouseWheel = 0;
		}

		float inc = Input.GetAxis("Mouse ScrollWheel");

		// Moving the cursor out of the rectangle drops any partial amount. Alternating calls with
		// different rectangles also reset it each time.
		if (rect.Contains(MousePosition))
		{
            s_lastMouseWheelRect = rect;
            s_lastMouseWheelRect = rect;
			s_lastMouseWheelTime = time;
            s_mouseWheel += inc * Time.deltaTime * 25.0f;
		}
		else
		{
			s_lastMouseWheelTime = float.NegativeInfinity;
			s_mouseWheel = 0;
		}

		// This allows us to return direction for a scroll event that is slow
		if (s_mouseWheel >= 1.0f)
		{
			s_mouseWheel--;
			return 1.0f;
		}
		else if (s_mouseWheel <= -1.0f)
		{
			s_mouseWheel++;
			return -1.0f;
		}
		return 0.0f;
	}
	
	/// <summary>
	/// Consumes a matching mouse release, marks the current event Ignore, and pulls the next queued
	/// event off Unity's event queue into a throwaway Event. Only one caller per pass sees the
	/// click.
	/// </summary>
	public static bool GetMouseButtonUp(int button)
	{	
		bool up = (Event.current.type == EventType.MouseUp && Event.current.button == button);
		
		if (up)
		{
			Event.current.Use();
			
			Event.current.type = EventType.Ignore;
			Event evt = new Event();				
			Event.PopEvent(evt);
		}
		
		return up;
	}
	
	/// <summary>
	/// Consumes a matching mouse press so later controls in the pass do not react to it.
	/// </summary>
	public static bool GetMouseButtonDown(int button)
	{		
		bool down = Event.current.type == EventType.MouseDown && Event.current.button == button;
		
		if (down)
		{
			Event.current.Use();
		}
		
		return down;
	}
	
	public static void DrawTexture(TextureAtlas texture, int entry, float x, float y, TextAlignment halign)
	{
		TextureAtlasEntry te = texture.Entries[entry];

		DrawTexture(texture, te, x, y, halign);
	}

	/// <summary>
	/// Draws an atlas entry at its native size. halign sets which point x refers to: Right puts the
	/// image's right edge at x, Center puts its middle there.
	/// </summary>
	public static void DrawTexture(TextureAtlas texture, TextureAtlasEntry te, float x, float y, TextAlignment halign)
	{
		float px = x;
		float py = y;
		
		if (halign == TextAlignment.Right)
		{
			px = x - te.Rect.width;
		}
		else if (halign == TextAlignment.Center)
		{
			px = x - te.Rect.width / 2;
		}
		
		GUI.DrawTextureWithTexCoords(new Rect(px, py, te.Rect.width, te.Rect.height), texture.Texture, te.UvRect);
	}
	
	public static void DrawTexture(TextureAtlas texture, int entry, float x, float y)
	{
		DrawTexture(texture, entry, x, y, TextAlignment.Left);
	}
	
	public static void DrawTextureScale(TextureAtlas texture, int entry, float x, float y, float scale)
	{
		TextureAtlasEntry te = texture.Entries[entry];

		GUI.DrawTextureWithTexCoords(new Rect(x, y, te.Rect.width * scale, te.Rect.height * scale), texture.Texture, te.UvRect);
	}

	public static void DrawTextureSize(TextureAtlas texture, int entry, float x, float y, float w, float h)
	{
		TextureAtlasEntry te = texture.Entries[entry];

		GUI.DrawTextureWithTexCoords(new Rect(x, y, w, h), texture.Texture, te.UvRect);
	}

    public static void ShowWorldResources()
    {
        ShowWorldResources(Game.World.Resources, Instance.WorldGoldLocation.x, Instance.WorldGoldLocation.y, Instance.WorldCrystalLocation.x, Instance.WorldCrystalLocation.y);
    }

	/// <summary>
	/// The icon's right edge sits at x and the number's right edge at x - 16, so icons wider than
	/// 16 overlap the number.
	/// </summary>
	public static void ShowWorldGold(TownResources resources, float x, float y)
	{
		float labelOffset = 16;
		float iconOffset = 0;

		int index = s_iconIndices[(int)IconTypes.Gold];
		DrawTexture(s_iconTexture, index, x, y + iconOffset, TextAlignment.Right);
		Label(x - labelOffset, y, resources.Gold.ToString(), TextAlignment.Right);
	}

	/// <summary>
	/// Same layout with a 12-unit gap, at separate positions for gold and crystal.
	/// </summary>
	public static void ShowWorldResources(TownResources resources, float x1, float y1, float x2, float y2)
	{
		float labelOffset = 12;
		float iconOffset = 0f;
		int index = s_iconIndices[(int)IconTypes.Gold];
		DrawTexture(s_iconTexture, index, x1, y1 + iconOffset, TextAlignment.Right);
		Label(x1 - labelOffset, y1, resources.Gold.ToString(), TextAlignment.Right);

		index = s_iconIndices[(int)IconTypes.Crystal];
		DrawTexture(s_iconTexture, index, x2, y2 + iconOffset, TextAlignment.Right);
		Label(x2 - labelOffset, y2, resources.Crystal.ToString(), TextAlignment.Right);
	}

	/// <summary>
	/// Gold and crystal stacked 12 units apart, both right-aligned to x.
	/// </summary>
	public static void ShowWorldResources(TownResources resources, float x, float y)
	{
		float ySpacing = 12;
		float labelOffset = 12;
		float iconOffset = 0f;

		int index = s_iconIndices[(int)IconTypes.Gold];
		DrawTexture(s_iconTexture, index, x, y + iconOffset, TextAlignment.Right);
		Label(x - labelOffset, y, resources.Gold.ToString(), TextAlignment.Right);

		y += ySpacing;

		index = s_iconIndices[(int)IconTypes.Crystal];
		DrawTexture(s_iconTexture, index, x, y + iconOffset, TextAlignment.Right);
		Label(x - labelOffset, y, resources.Crystal.ToString(), TextAlignment.Right);
		y += ySpacing;
	}

    public static Rect CenterRect(float w, float h)
    {
        return CenterRect(w, h, ScreenWidth, ScreenHeight);
    }

    /// <summary>
    /// Example: 100x50 inside 320x240 gives x = 110, y = 95. The result is relative to the parent's
    /// origin.
    /// </summary>
    public static Rect CenterRect(float w, float h, float parentW, float parentH)
    {
        float x = (parentW - w) * 0.5f;
        float y = (parentH - h) * 0.5f;

        return new Rect(x, y, w, h);
    }

    /// <summary>
    /// Base overload; the others fill defaults and call this one. The tooltip gets key names
    /// appended right away, so later rebinding does not update it.
    /// </summary>
    public static ButtonInfo CreateButtonInfo(string name, string toolTip, TextureAtlas atlas, int atlasEntry, KeyCommand key)
    {
        ButtonInfo info = new ButtonInfo();
        info.Name = name;
        info.ToolInfo = CreateToolTip(toolTip, key);
        info.Atlas = atlas;
        info.AtlasEntry = atlasEntry;
        info.Key = key;
        return info;
    }

    /// <summary>
    /// Appends the bound keys in parentheses, e.g. "Help (F1, H)" for ShowHelp with the defaults. A
    /// command with no keys yields "Help ()"; None leaves the text as is.
    /// </summary>
    private static string CreateToolTip(string toolTip, KeyCommand keyCommand)
    {
        if (keyCommand == KeyCommand.None)
        {
            return toolTip;
        }
        else
        {
            toolTip = toolTip + " (";
            KeyCode[] keys = GetKeys(keyCommand);
            for (int i = 0; i < keys.Count(); ++i)
            {
                toolTip = toolTip + keys[i].ToString();
                if (i != keys.Count() - 1)
                {
                    toolTip = toolTip + ", ";
                }
            }
            toolTip = toolTip + ")";
            return toolTip;
        }
    }

	/// <summary>
	/// Built on first access, so InitTexture must already have run for the icon index to be valid.
	/// </summary>
	public static ButtonInfo ScrollUpButton
	{
		get
		{
			if (s_scrollUpButton == null)
			{
				s_scrollUpButton = CreateButtonInfo("Up", "Up", IconTypes.ScrollUp, KeyCommand.ScrollUp);
				s_scrollUpButton.Options = ButtonOptions.FitIconHeight;
			}
			return s_scrollUpButton;
		}
	}

	public static ButtonInfo ScrollDownButton
	{
		get
		{
			if (s_scrollDownButton == null)
			{
				s_scrollDownButton = CreateButtonInfo("Down", "Down", IconTypes.ScrollDown, KeyCommand.ScrollDown);
				s_scrollDownButton.Options = ButtonOptions.FitIconHeight;
			}
			return s_scrollDownButton;
		}
	}

    public static ButtonInfo OkButton
    {
        get
        {
            if (s_okButton == null)
            {
                s_okButton = CreateButtonInfo("Ok", "Ok", IconTypes.Ok, KeyCommand.Ok);
            }
            return s_okButton;
        }
    }

	public static ButtonInfo CancelButton
	{
		get
		{
			if (s_cancelButton == null)
			{
				s_cancelButton = CreateButtonInfo("Cancel", "Cancel", IconTypes.Cancel, KeyCommand.Cancel);
			}
			return s_cancelButton;
		}
	}

	public static ButtonInfo CreateButtonInfo(string name, string tt)
	{
		return CreateButtonInfo(name, tt, null, -1, KeyCommand.None);
	}

    public static ButtonInfo CreateButtonInfo(string name, string tt, KeyCommand key)
    {
        return CreateButtonInfo(name, tt, null, -1, key);
    }

    public static ButtonInfo CreateButtonInfo(TextureAtlas atlas, int atlasEntry, KeyCommand key)
    {
        return CreateButtonInfo(string.Empty, string.Empty, atlas, atlasEntry, key);
    }

    /// <summary>
    /// Looks the entry up by name in the given atlas; whatever FindIndex returns is used as the
    /// entry.
    /// </summary>
    public static ButtonInfo CreateButtonInfo(string tt, TextureAtlas atlas, string atlasEntry, KeyCommand key)
    {
        int entry = atlas.FindIndex(atlasEntry);
        return CreateButtonInfo(string.Empty, tt, atlas, entry, key);
    }

    public static ButtonInfo CreateButtonInfo(string name, string tt, IconTypes icon, KeyCommand key)
    {
        return CreateButtonInfo(name, tt, s_iconTexture, s_iconIndices[(int)icon], key);
    }

    public static ButtonInfo CreateButtonInfo(string name, string tt, IconTypes icon)
    {
        return CreateButtonInfo(name, tt, s_iconTexture, s_iconIndices[(int)icon], KeyCommand.None);
    } 

    public static ButtonInfo CreateButtonInfo(string tt, IconTypes icon, KeyCommand key)
    {
        return CreateButtonInfo(string.Empty, tt, s_iconTexture, s_iconIndices[(int)icon], key);
    }

    public static ButtonInfo CreateButtonInfo(string tt, IconTypes icon)
    {
        return CreateButtonInfo(string.Empty, tt, s_iconTexture, s_iconIndices[(int)icon], KeyCommand.None);
    }

	public static bool Button(float x, float y, ButtonInfo info)
	{
		// OR-ing in Normal, which is 0, leaves info.Options unchanged.
		return Button(x, y, info, info.Options | ButtonOptions.Normal);
	}

	public static bool Button(float x, float y, ButtonInfo info, bool enabled)
	{
		return Button(x, y, info, info.Options | (enabled ? ButtonOptions.Normal : ButtonOptions.Disabled));
	}

	/// <summary>
	/// The size comes from the passed options only, while the inner call ORs info.Options in again.
	/// Flags set on the ButtonInfo cannot be switched off by the caller.
	/// </summary>
	public static bool Button(float x, float y, ButtonInfo info, ButtonOptions options)
	{
		float w = ((options & ButtonOptions.FitIconWidth) == ButtonOptions.FitIconWidth) ? info.TextureEntry.Rect.width : ButtonWidth;
		float h = ((options & ButtonOptions.FitIconHeight) == ButtonOptions.FitIconHeight) ? info.TextureEntry.Rect.height : ButtonHeight;

		Rect r = new Rect(x, y, w, h);

		return Button(r, info, options | info.Options);
	}

	public static bool Button(Rect r, ButtonInfo info, ButtonOptions options)
	{
		bool pressed = false;
		// Only an exactly empty tooltip is filled, and the result is stored on the shared
		// ButtonInfo for later draws.
		if ((options & ButtonOptions.AutoToolTip) == ButtonOptions.AutoToolTip && info.ToolInfo == string.Empty)
		{
			info.ToolInfo = CreateToolTip(info.Name, info.Key);
		}

		bool disabled = (((int)options & (int)ButtonOptions.Disabled) == (int)ButtonOptions.Disabled);
		string contents = info.Name;

		if (info.HasIcon)
		{
			// Buttons with an icon draw the icon instead of their name.
			contents = string.Empty;
		}

		if (disabled)
		{
			GUI.color = Instance.ButtonDisabledTintBG;
			if ((options & ButtonOptions.ForceBackground) == ButtonOptions.ForceBackground)
			{
				GUI.color = new Color(GUI.color.r, GUI.color.g, GUI.color.b, 1f);
			}

			GUI.Box(r, contents);

			// Consumes a left release over a disabled button so nothing underneath reacts to it.
			if (r.Contains(MousePosition) && GetMouseButtonUp(0))
			{
			}
		}
		else
		{
			// A right release over the button consumes the event and returns false before anything
			// is drawn this pass.
			if (r.Contains(MousePosition) && GetMouseButtonUp(1))
			{
				return false;
			}

			GUI.color = Instance.ButtonTintBG;
			if ((options & ButtonOptions.ForceBackground) == ButtonOptions.ForceBackground)
			{
				GUI.color = new Color(GUI.color.r, GUI.color.g, GUI.color.b, 1f);
			}

			pressed = GUI.Button(r, string.Empty);

			if (!pressed)
			{
				// For Repeat buttons, each left press adds to the count and fires only once the
				// time since the last firing passes a shrinking delay.
				if ((((int)options & (int)ButtonOptions.Repeat) == (int)ButtonOptions.Repeat) && r.Contains(MousePosition) && GetMouseButtonDown(0))
				{
                    if (s_repeatButtonCount == 0)
                    {
                        s_lastButtonTime = Time.time;
                    }

                    s_repeatButtonCount++;

                    float repeatDelay = 0.5f;
                    // Counts 1 to 10 keep 0.5 s. At 30 the loop runs twice: 0.5 becomes 0.375 (i
                    // 20, c 15), then 0.28125 (i 5, c 22), then stops. Each band of presses is
                    // half again as long, and each step cuts the delay by a quarter.
                    for (int i = s_repeatButtonCount, c = 10; i > c && repeatDelay > 1.0f / 60.0f; repeatDelay *= 0.75f, i -= c, c = (c * 3) / 2)
                    {
                    }
                    repeatDelay = Mathf.Max(1.0f / 60.0f, repeatDelay);

                    if (Time.time - s_lastButtonTime > repeatDelay)
                    {
                        pressed = true;
                    }
				}
			}
			else
			{
				Event.current.Use();
                // A normal click ends a repeat run, so the next run starts again at the 0.5 s
                // delay.
                s_repeatButtonCount = 0;
			}
		}
		
		// The sound step comes before the shortcut check below, so a press made through the bound
		// key returns true without playing Click.
		if (pressed && (options & ButtonOptions.Silent) != ButtonOptions.Silent)
		{
			Click();
		}


		Color color = disabled ? Instance.ButtonDisabledTintFG : Instance.ButtonTintFG;
	
		if (r.Contains(MousePosition))
		{
			ToolTipUI.SetToolTip(r, info.ToolInfo);
		
			if (!disabled)
			{
				color = Instance.ButtonActiveTintFG;
			}
		}

		bool pulse = !disabled && (((int)options & (int)ButtonOptions.Pulse) == (int)ButtonOptions.Pulse);

		if (pulse)
		{
			float pulseSpeed = 5f;
			// Alpha is multiplied by a factor that moves between 0.5 and 1.0 at 5 radians per
			// second.
			color.a *= ((Mathf.Sin(pulseSpeed * Time.time) + 1.0f) * 0.25f + 0.5f);
		}
		
		GUI.color = color;
		
		if (info.HasIcon)
		{
			TextureAtlasEntry tae = info.TextureEntry;
			Rect ir = tae.Rect;

			// Centres the icon in the button. A 16x16 icon in a 26x26 button is drawn 5 units in
			// from each edge.
			Rect rCenter = CenterRect(ir.width, ir.height, r.width, r.height);

			DrawTexture(info.AtlasTexture, tae, r.x + rCenter.x, r.y + rCenter.y, TextAlignment.Left);
		}

		// Disabled buttons ignore their shortcut. An enabled button fires on its key even when the
		// cursor is elsewhere.
		if (!disabled && KeyPressed(info.Key))
		{
			pressed = true;
		}

		if (pressed)
        {
			s_lastButtonTime = Time.time;
		}

		GUI.color = Color.white;

        return pressed;
    }

    public static bool TextButton(float x, float y, string text, bool enabled)
    {
        Rect r = new Rect(x, y, ButtonWidth, ButtonHeight);

        return TextButton(r, text, enabled);
    }

    /// <summary>
    /// Disabled buttons are drawn as the skin's first custom style with a grey centred caption;
    /// their clicks are consumed.
    /// </summary>
    public static bool TextButton(Rect r, string text, bool enabled)
    {
        if (enabled)
        {
            if (GUI.Button(r, text))
            {
                Click();

                return true;
            }
        }
        else
        {
            GUI.Box(r, string.Empty, GUI.skin.customStyles[0]);

            GUI.color = Color.gray;
            CenteredLabel(r.x + r.width / 2, r.y + r.height / 2, text);
            GUI.color = Color.white;

            if (r.Contains(MousePosition) && GetMouseButtonUp(0))
            {
            }
        }

        return false;
    }

    /// <summary>
    /// The tooltip is set only while enabled.
    /// </summary>
    public static bool TextButton(Rect r, string text, string tooltip, bool enabled)
    {
		if (enabled)
		{
			ToolTipUI.SetToolTip(r, tooltip);
		}

        return TextButton(r, text, enabled);
    }
    
    /// <summary>
    /// Measures with the current GUI.skin, so results depend on which skin is active at the call.
    /// </summary>
    public static Vector2 MeasureText(string text)
    {
        return GUI.skin.GetStyle("Label").CalcSize(new GUIContent(text));
    }
	public static float MeasureTextHeight(string text, float width)
	{
		GUIContent content = new GUIContent(text);
		GUIStyle style = GUI.skin.GetStyle("Label");
		return style.CalcHeight(content, width);
	}

	/// <summary>
	/// Draws centred on (x, y) with the small skin, then sets GUI.skin back to the main skin, not
	/// to whatever skin was active before.
	/// </summary>
	public static Rect CenteredLabelSmall(float x, float y, string text)
	{
		GUIStyle style = Instance.UISkinSmall.GetStyle("Label");

		Vector2 sz = style.CalcSize(new GUIContent(text));

		Rect r = new Rect(x - sz.x / 2, y - sz.y / 2, sz.x, sz.y);

		Color c = GUI.color;

		GUI.skin = Instance.UISkinSmall;
		GUI.color = new Color(0, 0, 0, c.a);
		GUI.color = c;

		GUI.Label(r, text, style);

		GUI.skin = Instance.UISkin;

		return r;
	}

    public static Rect CenteredLabel(float x, float y, string text)
    {
        Vector2 sz = GUI.skin.GetStyle("Label").CalcSize(new GUIContent(text));

        Rect r = new Rect(x - sz.x / 2, y - sz.y / 2, sz.x, sz.y);

        Label(r, text);

        return r;
    }

    /// <summary>
    /// Draws a one-unit black drop shadow down and to the right, using the current alpha, then the
    /// text itself. The shadow uses tag-stripped text so it stays black; for example
    /// "&lt;color=#ff3228FF&gt;12&lt;/color&gt;" becomes "12".
    /// </summary>
    public static Rect Label(Rect r, string text)
    {

        Color color = GUI.color;

        GUI.color = new Color(0, 0, 0, color.a);

        // Remove rich text
        string noRichText = s_removeRichText.Replace(text, string.Empty);

        GUI.Label(new Rect(r.x + 1, r.y + 1, r.width, r.height), noRichText);
        GUI.color = color;


		GUI.Label(r, text);
		
		return r;
	}

	public static Rect LabelBlink(Rect r, string text)
	{
		Color colorOrig = GUI.color;

		// A square-wave blink: visible while the sine is non-negative, which is half of each
		// 2/3-second cycle. The caller's alpha is kept.
		float blinkA = Mathf.Sin(Mathf.PI * 2f * Time.time * 1.5f) >= 0f ? 1f : 0f;
		blinkA *= colorOrig.a;

		Color colorNew = new Color(colorOrig.r, colorOrig.g, colorOrig.b, blinkA);
		Color colorShadow = new Color(0, 0, 0, blinkA);

		GUI.color = colorShadow;
		GUI.Label(new Rect(r.x + 1, r.y + 1, r.width, r.height), text);
		GUI.color = colorNew;
		GUI.Label(r, text);
		GUI.color = colorOrig;

		return r;
	}

    public static Rect Label(float x, float y, string text)
    {
        return Label(x, y, text, TextAlignment.Left);
    }

	public static Rect Label(float x, float y, string text, TextAlignment halign)
    {
		return Label(x, y, text, halign, false);
    }

	/// <summary>
	/// x is where the chosen edge of the text lands. Right-aligned text 30 wide at x = 100 starts
	/// at 70.
	/// </summary>
	public static Rect Label(float x, float y, string text, TextAlignment halign, bool blink)
	{
		Vector2 sz = GUI.skin.GetStyle("Label").CalcSize(new GUIContent(text));

		if (halign == TextAlignment.Right)
		{
			x = x - sz.x;
		}
		else if (halign == TextAlignment.Center)
		{
			x = x - sz.x / 2;
		}

		Rect r = new Rect(x, y, sz.x, sz.y);

		if (blink)
		{
			LabelBlink(r, text);
		}
		else
		{
			Label(r, text);
		}

		return r;
	}

	/// <summary>
	/// The field is sized to the current text, so it grows as the user types, with a shadow drawn
	/// behind it.
	/// </summary>
	public static string TextField(float x, float y, string text, int maxLen, TextAlignment halign)
	{
		Vector2 sz = GUI.skin.GetStyle("Label").CalcSize(new GUIContent(text));

		if (halign == TextAlignment.Right)
		{
			x = x - sz.x;
		}
		else if (halign == TextAlignment.Center)
		{
			x = x - sz.x / 2;
		}

		Rect r = new Rect(x, y, sz.x, sz.y);

		Color color = GUI.color;

		GUI.color = new Color(0, 0, 0, color.a);

		GUI.Label(new Rect(r.x + 1, r.y + 1, r.width, r.height), text);
		GUI.color = color;


		string str = GUI.TextField(r, text);

		// Rejects an edit that would push text that fit past maxLen by returning the old text;
		// maxLen 0 or below means no limit. Text that was already too long is not trimmed.
		if (maxLen > 0 && text.Length <= maxLen && str.Length > maxLen)
		{
			return text;
		}
		else
		{
			return str;
		}
	}

	/// <summary>
	/// Lower-case hex with alpha fixed at FF. (255, 50, 40) gives "&lt;color=#ff3228FF&gt;".
	/// </summary>
	public static string FormatColor(string str, Color32 clr)
	{
		return "<color=#" + clr.r.ToString("x2") + clr.g.ToString("x2") + clr.b.ToString("x2") + "FF>" + str + "</color>";
	}

	public static string FormatColor(string str, Color color)
	{
		// Channels are scaled to 0-255 and truncated by the byte cast, so 0.5 gives 127, written
		// "7f".
		var r = ((byte)(color.r * 255)).ToString("x2");
		var g = ((byte)(color.g * 255)).ToString("x2");
		var b = ((byte)(color.b * 255)).ToString("x2");

		var start = "<color=#" + r + g + b + "ff>";
		var end = "</color>";

		return start + str + end;
	}

	public static string FormatCreatureName(Creature c)
	{
		if (c is Character)
		{
			// Characters are shown in light grey and monsters in yellow; any other creature's name
			// is returned untinted.
			return FormatColor(c.Name, new Color32(0xC0, 0xc0, 0xc0, 0xff));
		}
		else if (c is Monster)
		{
			return FormatColor(c.Name, Color.yellow);
		}

		return c.Name;
	}

	public static string FormatDamageString(string txt, DamageTypes dt)
	{
		return FormatColor(txt, DamageTypeColor[(int)dt]);
	}

	public static string FormatDamage(int dmg, DamageTypes dt)
	{
		Color32 clr = DamageTypeColor[(int)dt];
		return FormatColor(dmg.ToString(), clr);
	}

	/// <summary>
	/// Spawns a copy of the damage-text prefab, coloured by damage type. A negative amount is shown
	/// as its absolute value in green. The caller owns and positions the returned transform.
	/// </summary>
	public static Transform CreateDamageText(int damage, DamageTypes damageType)
	{
		Transform t = Instantiate(Instance.DamageText) as Transform;
		TextMesh tm = t.GetComponent<TextMesh>();

		Color color = DamageTypeColor[(int)damageType];
		BattleText battleText = t.GetComponent<BattleText>();

		if (damage < 0)
		{
			damage = -damage;
			color = Color.green;
		}
		

		tm.renderer.material.color = color;
		battleText.Color = color;
		tm.text = damage.ToString();

		return t;
	}

	/// <summary>
	/// Opens the shared dialog with Cancel then Ok buttons. The result of the cast is used as
	/// AdventureDialogUI, and onChoice receives the player's pick as a string.
	/// </summary>
	public static void ShowDialogYesNo(string title, string text, Action<string> onChoice)
	{
		AdventureDialogUI dialog = UIManager.ShowDialog(Instance.Dialog) as AdventureDialogUI;
		dialog.Title = title;
		dialog.Text = text;
		dialog.Buttons = new ButtonInfo[] { CancelButton, OkButton };
		dialog.OnChoice = onChoice;
	}
}

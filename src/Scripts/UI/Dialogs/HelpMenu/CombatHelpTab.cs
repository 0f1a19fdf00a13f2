/*
 * Help tab with four fixed pages of combat rules, chosen by a row of buttons; the selected
 * HelpMode indexes the Text array directly.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class CombatHelpTab : HelpTab
{
	private enum HelpMode
	{
		Combat,
		Melee,
		Skills,
		Resist,
		Count
	}

	public Rect TextRect;
	public Vector2 ButtonOffset;

	private HelpMode m_mode = HelpMode.Combat;

	/// <summary>
	/// Entries must stay in HelpMode order, without Count, because OnGUI indexes this array by the
	/// mode's integer value.
	/// </summary>
	private static string[] Text =
	{
		// HelpMode.Combat
		"In combat Heroes are divided into two columns, represented by the right and left sides of "
			+ "the screen. The side of a hero determines which column of monsters they can attack."
			+ "\n\nMonsters are divided into columns and rows. Melee attacks can only harm monsters "
			+ "in the front row, however monsters may attack from any position.",
		// HelpMode.Melee
		"Attack (ATK), Defense (DEF), and Evasion (EVD) are the most important stats for combat. "
		+ "ATK determines base damage, DEF reduces damage and EVD is the chance to dodge."
		+ "\n\nIf the attackers ATK is higher than the target DEF then damage is increased, if DEF "
		+ "is higher than ATK then damage is decreased.\n\n",
		// HelpMode.Skills
		"Skill are special attacks that require MP.  There are 2 basic types of skills: Combat "
		+ "and Spells."
		+ "\n\nCombat skills follow the Melee rules, but usually with a stronger attack or "
		+ "additional effect."
		+ "\n\nSpells usually inflict elemental damage, directly or over time. Spells ignore DEF and EVD. "
		+ "INT increases spell power."
		+ "\n\nMany skills don't inflict any damage, they heal or modify other attributes.",
		// HelpMode.Resist
		"Resistances provide protection from various elements: Neutral, Air, Earth, Fire, Water, Light and Dark."
		+ "\n\nMelee damage is Neutral, and spells inflict damage from one of the 6 other elements."
		+ "\n\nMany monsters are resistant to various elements, understanding their weakness is the key to victory.",
	};

	private void Start()
	{
	}
	
	protected override void OnGUI()
	{
		base.OnGUI();
	    
		// Buttons are placed inside TabRegion shrunk by the box style's border, so they sit within
		// the frame the base class draws.
		Rect r = GUI.skin.box.border.Remove(TabRegion);

		float x = r.x + ButtonOffset.x;
		float y = r.y + ButtonOffset.y;
		float mw = 48;
		for (int i = 0; i < (int)HelpMode.Count; ++i)
		{
			var mode = (HelpMode)i;
			if (GameUI.TextButton(
				new Rect(x, y, 48, 16),
				mode.ToString(),
				mode != m_mode))
			{
				m_mode = mode;
				// Returning right after a mode change skips drawing the old page in this pass.
				return;
			}
			// Each button advances horizontally by its 48-pixel width plus the shared button
			// spacing.
			x += GameUI.ButtonSpacing + mw;
		}

		GUI.TextArea(TextRect, Text[(int)m_mode]);
	}
}

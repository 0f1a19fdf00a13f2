/*
 * Help tab that browses character classes, leaving out the blank class. Previous and next buttons
 * wrap around the list. ClassChanged rebuilds the cached skill table and level-up stats text
 * whenever the class index changes. OnGUI draws the portrait background, the class name, the
 * allowed equipment icons and one of three panels picked by the mode buttons. Button handlers
 * return right after a state change, so the rest of that pass does not draw with the old
 * selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ClassHelpTab : HelpTab
{
	private enum ClassHelpMode
	{
		Info,
		Skills,
		Stats,
		/// <summary>
		/// Count is a sentinel that gives the number of modes for the button loop; it is not a
		/// panel.
		/// </summary>
		Count
	}

	public Rect ClassArea;
	public Rect ModeTabsRect;
	public Rect SkillListRect;
	public Rect ClassInfoRect;
	public Rect EquipIconRect;
	public ButtonInfo PrevClassButton;
	public Vector2 PrevClassButtonPos;
	public ButtonInfo NextClassButton;
	public Vector2 NextClassButtonPos;

	public AnimatedTextureAtlas PortraitAtlas;

	private ClassHelpMode m_mode;
	private List<CharacterClass> m_classes;
	private int m_currentClass;

	/// <summary>
	/// One row of the skill list: a level and the newline-joined names of every skill gained at
	/// that level.
	/// </summary>
	private class ClassSkillEntry
	{
		public int Level;

		public string Skills;
	}

	private string m_classStats;

	private CharacterClass CurrentClass
	{
		get
		{
			return m_classes[m_currentClass];
		}
	}

	public HeaderColumn[] SkillColumns;

	private List<ClassSkillEntry> m_skills;
	private int m_firstSkill;

	private void Start()
	{
		m_classes = new List<CharacterClass>(ClassManager.Instance.Classes);
		m_classes.Remove(ClassManager.Instance.BlankClass);

		ClassChanged();
	}

	private void ClassChanged()
	{
		m_skills = new List<ClassSkillEntry>();
		foreach (ClassSkill cs in CurrentClass.ClassSkills)
		{
			// Level 0 entries are skipped and never listed.
			if (cs.Level == 0)
				continue;

			var cse = m_skills.Find(
				delegate(ClassSkillEntry _cse)
				{
					return _cse.Level == cs.Level;
				}
			);

			if (cse == null)
			{
				cse = new ClassSkillEntry();
				cse.Level = cs.Level;
				cse.Skills = cs.Skill.Name;
				m_skills.Add(cse);
			}
			else
			{
				// Skills that share a level go into one row, one name per line.
				cse.Skills += "\n" + cs.Skill.Name;
			}
		}
		foreach (var cse in m_skills)
		{
			// Only names from ClassSkills get the grey rich-text tag, because it is applied before
			// the skill sets are merged in.
			cse.Skills = "<color=#afafafff>" + cse.Skills + "</color>";
		}
		foreach (ClassSkillSet cs in CurrentClass.ClassSkillSet)
		{
			if (cs.Level == 0)
				continue;

			var cse = m_skills.Find(
				(c) =>
				c.Level == cs.Level
			);

			if (cse == null)
			{
				cse = new ClassSkillEntry();
				cse.Level = cs.Level;
				cse.Skills = cs.Skills[0].Name;
				m_skills.Add(cse);
			}
			else
			{
				cse.Skills += "\n" + cs.Skills[0].Name;
			}

			// Together with the first name, every skill in the set lands in the row; a set [C, D]
			// at an existing level appends "\nC\nD" outside the grey tag.
			for (int i = 1; i < cs.Skills.Count; ++i)
				cse.Skills += "\n" + cs.Skills[i].Name;
		}
		// Rows are created in encounter order, so they are sorted by level once every source is
		// merged.
		m_skills = m_skills.OrderBy((x) => x.Level).ToList();

		// Resets the list scroll so that a new class starts at its first row.
		m_firstSkill = 0;

		m_classStats = "Changes on Level Up" +

			"\n\nHP  +" + CurrentClass.LevelUpBonus.MaxHP +
			"\nMP  +" + CurrentClass.LevelUpBonus.MaxMP +
			"\nATK +" + CurrentClass.LevelUpBonus.Attack +
			"\nDEF +" + CurrentClass.LevelUpBonus.Defense +
			"\nEVD +" + CurrentClass.LevelUpBonus.Dodge +
			"\n\nAttribute Points " + CurrentClass.StatPoints;
	}

	protected override void OnGUI()
	{
		base.OnGUI();

		// Class display.
		GUI.DrawTextureWithTexCoords(
			ClassArea,
			PortraitAtlas.Texture,
			PortraitGenerator.GetBackground(CurrentClass).UvRect
		);

		GameUI.Label(
			ClassArea.x + ClassArea.width * 0.5f,
			ClassArea.yMax + 2,
			CurrentClass.Name,
			TextAlignment.Center
		);

		// Previous and Next class buttons
		if (GameUI.Button(
			PrevClassButtonPos.x,
			PrevClassButtonPos.y,
			PrevClassButton))
		{
			// Adding Count before the modulo keeps the index non-negative: with 4 classes,
			// stepping back from 0 gives (0 - 1 + 4) % 4 = 3.
			m_currentClass = (m_currentClass - 1 + m_classes.Count) % m_classes.Count;
			ClassChanged();
			return;
		}
		if (GameUI.Button(
			NextClassButtonPos.x,
			NextClassButtonPos.y,
			NextClassButton))
		{
			m_currentClass = (m_currentClass + 1) % m_classes.Count;
			ClassChanged();
			return;
		}
		float x = ModeTabsRect.x;
		float y = ModeTabsRect.y;
		// Mode buttons are stacked 20 pixels apart, and the current mode's button receives false
		// as its last argument.
		for (int i = 0; i < (int)ClassHelpMode.Count; ++i)
		{
			var mode = (ClassHelpMode)i;
			if (GameUI.TextButton(
				new Rect(x, y, 48, 16),
				mode.ToString(),
				mode != m_mode))
			{
				m_mode = mode;
				return;
			}
			y += 20;
		}

		float iconX = EquipIconRect.x;
		float iconY = EquipIconRect.y;

		PlayerInventoryHud.DrawWeaponIcons(iconX, iconY, CurrentClass.AllowedWeapons);
		// Armor icons are drawn one 15-pixel row below the weapon icons.
		iconY += 15;

		PlayerInventoryHud.DrawArmorIcons(iconX, iconY, CurrentClass.AllowedArmor);

		switch (m_mode)
		{
		case ClassHelpMode.Info:
			GUI.TextArea(ClassInfoRect, CurrentClass.Description);
			break;
		case ClassHelpMode.Skills:
			GameUIEx.DrawList(
				GameUIEx.ListOptions.Default,
				SkillListRect,
				SkillColumns,
				delegate(HeaderColumn column, ClassSkillEntry cse)
				{
					if (column.Name == "Level")
						return cse.Level.ToString();
					if (column.Name == "Skills")
						return cse.Skills;
					return string.Empty;
				},
				null, // IconCallback
				m_skills,
				ref m_firstSkill,
				-1, // Selected
				null, // SelectCallback
				null, // DoubleClickCallback
				delegate(ClassSkillEntry cse)
				{
					// Filter callback
					return true;
				},
				null // TextCallback
			);
			break;
		case ClassHelpMode.Stats:
			GUI.TextArea(ClassInfoRect, m_classStats);
			break;
		}
	}
}

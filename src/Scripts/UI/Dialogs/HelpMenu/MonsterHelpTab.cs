/*
 * Help tab listing only monsters the world records as killed at least once, sorted by family and
 * then by level. It shows the current monster's idle animation, name, description and kill count.
 * MonsterChanged reloads the animation whenever the index changes. With no monsters a placeholder
 * is shown, and the previous and next buttons appear only when there are two or more.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class MonsterHelpTab : HelpTab
{
	public Rect MonsterInfoRect;
	public Rect MonsterArea;

	public AnimatedTextureAtlas MonsterAtlas;

	public ButtonInfo PrevButton;
	public ButtonInfo NextButton;

	private List<MonsterClass> m_monsters;
	private int m_currentMonster;

	private TextureAnimationEntry m_monsterAnimation;

	private MonsterClass CurrentMonster
	{
		get
		{
			return m_monsters[m_currentMonster];
		}
	}

	private void Start()
	{
		m_monsters = new List<MonsterClass>(ClassManager.Instance.Monsters);
		m_monsters.RemoveAll(
			delegate(MonsterClass m)
			{
				// hide the ones we haven't killed.
				return WorldDB.GetValue("# " + m.Name + " Killed") <= 0;
			}
		);
		m_monsters = m_monsters.OrderBy((x) => x.Family).ThenBy((x) => x.Level).ToList();

		MonsterChanged();
	}

	private void MonsterChanged()
	{
		// Guarded because an empty list has no current monster; OnGUI then returns before it reads
		// the animation.
		if (m_monsters.Count > 0)
		{
			string ani = CurrentMonster.SpritePrefix + "idle";
			m_monsterAnimation = MonsterAtlas.FindAnimation(ani);
		}
	}

	protected override void OnGUI()
	{
		base.OnGUI();
		
		if (m_monsters.Count == 0)
		{
			GameUI.Label(
				TabRegion.x + TabRegion.width / 2,
				TabRegion.y + TabRegion.height / 2,
				"No Monster Information",
				TextAlignment.Center
			);
			return;
		}

		// FrameRate is used as seconds per frame here: with FrameRate 0.25 and 4 frames, a time of
		// 1.6 gives floor(6.4) = 6, and 6 % 4 = frame 2.
		int kFrame = Mathf.FloorToInt(Time.time / m_monsterAnimation.FrameRate) % m_monsterAnimation.NumFrames;
		GUI.DrawTextureWithTexCoords(
			MonsterArea,
			MonsterAtlas.Texture,
			MonsterAtlas.Entries[m_monsterAnimation.Frames[kFrame]].UvRect
		);

		GameUI.Label(
			MonsterArea.x + MonsterArea.width * 0.5f,
			MonsterArea.yMax + 4, CurrentMonster.Name,
			TextAlignment.Center);

		// Reads the same WorldDB key that the Start filter used to admit this monster.
		int kills = WorldDB.GetValue("# " + CurrentMonster.Name + " Killed");

		if (m_monsters.Count > 1)
		{
			if (GameUI.Button(
				MonsterArea.x - GameUI.ButtonWidth - GameUI.ButtonSpacing,
				MonsterArea.y + MonsterArea.height * 0.5f - GameUI.ButtonHeight * 0.5f,
				PrevButton))
			{
				// Wraps backward; adding Count first keeps the modulo non-negative.
				m_currentMonster = (m_currentMonster - 1 + m_monsters.Count) % m_monsters.Count;
				MonsterChanged();
				return;
			}
			if (GameUI.Button(
				MonsterArea.xMax + GameUI.ButtonSpacing,
				MonsterArea.y + MonsterArea.height * 0.5f - GameUI.ButtonHeight * 0.5f,
				NextButton))
			{
				m_currentMonster = (m_currentMonster + 1) % m_monsters.Count;
				MonsterChanged();
				return;
			}
		}

		GUI.TextArea(
			MonsterInfoRect,
			CurrentMonster.Description + "\n\n" + kills + " Defeated"
		);
	}
}

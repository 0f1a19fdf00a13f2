/*
 * Lists a character's non-status skills with GameUIEx.DrawList, keeping scroll position and
 * selected row. Selection and use are forwarded to OnSelected and OnUsed, and an optional text
 * area shows the selected skill's full description.
 */
using UnityEngine;
using System;
using System.Collections.Generic;


public class PlayerSkillList
{		
	public List<Skill> Skills;
	private int m_firstItem = 0;
	
	private HeaderColumn[] m_columns;

	private Character m_player;
	private int m_selectedItem = -1;
	public Action<Skill> OnUsed;
	public Action<int> OnSelected;
	
	public PlayerSkillList(Character player, HeaderColumn[] columns) {
		m_player = player;
		Skills = new List<Skill>(player.Skills);
		
		// Status skills are removed from the copy only, not from the character.
		Skills.RemoveAll(s => s.IsStatus);
		
		m_columns = columns;
	}
	
	public void ClearSelection() {
		m_selectedItem = -1;
	}
	
	public void Show(Rect rect, Rect textRect)
	{
		Show(rect, textRect, true);
	}
	
	public void Show(Rect rect, Rect textRect, bool showText)
	{
		GameUIEx.DrawList(
			GameUIEx.ListOptions.Default,
			rect, 
			m_columns,
			delegate(HeaderColumn column, Skill skill)  {
				if (column.Name == "Index") {
					// Numbered from the first visible row, so the top visible skill shows 1
					// whatever the scroll position.
					return (Skills.IndexOf(skill) - m_firstItem + 1).ToString();
				}
				
				return skill.Name;
			},
			null,
			Skills, 
			ref m_firstItem,
			m_selectedItem,
			null,
			(int item) => {
				m_selectedItem = item;
				if (null != OnSelected) {
					OnSelected(m_selectedItem);
				}
			}, 
			delegate(Skill item) { return true; },
			OnUsed
		);
		
		
		if (showText) {
			// -1 shows empty text; any other value indexes Skills directly.
			GUI.TextArea(textRect, m_selectedItem == -1 ? string.Empty : Skills[m_selectedItem].GetFullDescription(m_player));
		}
	}	
}

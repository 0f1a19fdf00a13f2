/*
 * Shows a character's info-state keys in a list drawn by GameUIEx.DrawList. The column named
 * "Value" shows each key's current value, and every other column shows the key with camel case
 * split into words. Scroll position and selected row are kept here, and selection and use are
 * forwarded to OnSelected and OnUsed.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;


public class PlayerInfoList
{		
	public List<string> Info;
	private int m_firstItem = 0;
	
	private HeaderColumn[] m_columns;

	private Character m_player;
	/// <summary>
	/// -1 means no row is selected.
	/// </summary>
	private int m_selectedItem = -1;
	public Action<string> OnUsed;
	public Action<int> OnSelected;
	
	public PlayerInfoList(Character player, HeaderColumn[] columns) {
		m_player = player;
		// Keys are copied once, so keys added later do not appear.
		Info = player.Info.State.Keys.ToList();
		
		m_columns = columns;
	}
	
	public void ClearSelection() {
		m_selectedItem = -1;
	}
	
	public void Show(Rect rect)
	{
		GameUIEx.DrawList(
			GameUIEx.ListOptions.Default,
			rect, 
			m_columns,
			delegate(HeaderColumn column, string key)  {
				if (column.Name == "Value") {
					return m_player.Info.GetValue(key).ToString();
				}
				
				return StringEx.CamelToSpace(key);
			},
			null,
			Info, 
			ref m_firstItem,
			m_selectedItem,
			null,
			(int item) => {
				m_selectedItem = item;
				if (null != OnSelected) {
					OnSelected(m_selectedItem);
				}
			}, 
			delegate(string item) { return true; },
			OnUsed
		);
	}	
}

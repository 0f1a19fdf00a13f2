/*
 * A dialog that lists the message history newest first. It copies the dungeon history texts once
 * at Start, reverses them, and then prepends each later MessageLog message through the
 * OnNewMessage event. OnGUI draws the list through GameUIEx.DrawList and keeps its row caches
 * between frames. A mouse click outside MouseRect closes the dialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class MessageLogUI : UIDialog
{
	public int GUIDepth;
	public Rect LogRect;
	public Rect MouseRect;
	public HeaderColumn[] Columns;

	private int m_selected = -1;
	private List<string> m_log;
	private int m_first;

	private float[] m_cachedHeights;
	private float[] m_cachedOffsets;

	private void Start()
	{
		m_log = Dungeon.Instance.History.Messages.ConvertAll(l => l.Text);
		m_log.Reverse();
		MessageLog.Instance.OnNewMessage += delegate(LogMessage msg)
		{
			// Inserting at index 0 keeps the newest-first order that the reversal set up.
			m_log.Insert(0, msg.Text);
		};
	}

	private void OnGUI()
	{
		GUI.depth = GUIDepth;

		GameUI.Setup();

		// The arrays from the previous frame are passed in, and the callback stores the new ones
		// for the next frame.
		GameUIEx.DrawListCacheOffsets = true;
		GameUIEx.DrawListCachedHeights = m_cachedHeights;
		GameUIEx.DrawListCachedOffsets = m_cachedOffsets;
		GameUIEx.DrawListStoreCache = delegate(float[] heights, float[] offsets)
		{
			m_cachedHeights = heights;
			m_cachedOffsets = offsets;
		};

		GameUIEx.DrawList(GameUIEx.ListOptions.Default, LogRect, Columns, delegate(HeaderColumn h, string s)
		{
			return s;
		}, null, m_log, ref m_first, m_selected, null, delegate(int i)
		{
			m_selected = i;
		}, delegate(string s)
		{
			return true;
		}, null);

		if ((MouseRect.Contains(GameUI.MousePosition) == false) && GameUI.GetMouseButtonUp(0))
		{
			if (OnDone != null)
				OnDone();
			Destroy(gameObject);
		}
	}
}

/*
 * Dialog that hosts help tabs. Start clones each prefab in TabTypes as a disabled child and
 * enables the first one. Switching tabs disables the old tab, so only the current tab's OnGUI
 * runs. OnGUI draws a vertical column of tab buttons when there are two or more tabs, plus an OK
 * button in the bottom-right of the 320x240 area. The dialog closes when OK is pressed or when
 * OnGuiCallback returns true.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class HelpMenuUI : UIDialog
{
	public List<HelpTab> Tabs { get; set; }
	public Func<bool> OnGuiCallback;

	public List<HelpTab> TabTypes;
	public int CurrentTabIndex {
		get
		{
			return m_currentTab;
		}
		set
		{
			// The -1 sentinel means no tab has been enabled yet, so there is nothing to disable on
			// the first assignment.
			if (m_currentTab != -1)
			{
				Tabs[m_currentTab].enabled = false;
			}
			m_currentTab = value;
			Tabs[m_currentTab].enabled = true;
		}
	}
	public HelpTab CurrentTab {
		get
		{
			return m_currentTab == -1 ? null : Tabs[m_currentTab];
		}
		set
		{
			CurrentTabIndex = Tabs.IndexOf(value);
			// TabSelected runs only on this path, so the first tab, enabled by Start through
			// CurrentTabIndex, never receives it.
			CurrentTab.TabSelected();
		}
	}

	private int m_currentTab = -1;

	private void Start()
	{
		Tabs = new List<HelpTab>();
		foreach (HelpTab t in TabTypes)
		{
			HelpTab tab = UnityEngine.Object.Instantiate(t) as HelpTab;
			tab.enabled = false;
			tab.transform.parent = transform;
			Tabs.Add(tab);
		}
		CurrentTabIndex = 0;
	}

	public void CloseUI()
	{
		// OnDone is invoked before the dialog object is destroyed.
		if (OnDone != null)
			OnDone();

		Destroy(gameObject);
	}

	private void OnGUI()
	{
		GameUI.Setup();

		const float kOffset = 6;

		if (Tabs.Count > 1)
		{
		    float x = kOffset;
			float y = GameUI.ButtonSpacing;
			foreach (HelpTab t in Tabs)
			{
				if (GameUI.Button(x, y, t.TabButton, CurrentTab != t))
				{
					CurrentTab = t;
					return;
				}
			    y += GameUI.ButtonHeight + GameUI.ButtonSpacing;
			}
		}

		if (GameUI.Button(
				320.0f - GameUI.ButtonWidth - kOffset,
				240.0f - GameUI.ButtonHeight - kOffset,
				GameUI.OkButton,
				GameUI.ButtonOptions.ForceBackground
			))
		{
			CloseUI();
		}

		if (OnGuiCallback != null && OnGuiCallback())
		{
			CloseUI();
		}
	}
}

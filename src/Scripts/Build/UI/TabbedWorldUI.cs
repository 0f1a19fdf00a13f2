/*
 * Hosts a set of building tabs in one window. Start clones each TabTypes prefab as a disabled
 * child and selects the first; OnGUI draws a column of tab buttons, an OK button and an optional
 * caller callback. Only the current tab is enabled, switched through CurrentTabIndex. CloseUI
 * calls OnDone and then destroys the window, whether it is reached from OK or from OnGuiCallback
 * returning true.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TabbedWorldUI : MonoBehaviour
{
    public Action                   OnDone;
    public Func<bool>               OnGuiCallback;
    public Party                    InteractingParty;
    public InteractiveWorldObject   WorldObject;
    public WorldObjectType          WorldObjectType;
    public List<BuildingTab>        TabTypes;

    /// <summary>
    /// -1 means no tab has been selected yet; CurrentTab returns null in that case.
    /// </summary>
    private int m_currentTab = -1;

    public List<BuildingTab> Tabs { get; set; }
    public int CurrentTabIndex {
        get { return m_currentTab; }
        set {
            // The previous tab, if any, is disabled before the new one is enabled; value must be a
            // valid index into Tabs.
            if (m_currentTab != -1) {
                Tabs[m_currentTab].enabled = false;
            }
            m_currentTab = value;
            Tabs[m_currentTab].enabled = true;
        }
    }
    public BuildingTab CurrentTab {
        get { return m_currentTab == -1 ? null : Tabs[m_currentTab]; }
        set {
            // The tab must be in Tabs, since IndexOf gives -1 otherwise; TabSelected runs after
            // the switch, so the tab is already enabled when notified.
            CurrentTabIndex = Tabs.IndexOf(value);
            CurrentTab.TabSelected();
        }
    }

    private void Start()
    {
        Tabs = new List<BuildingTab>();
        foreach (BuildingTab tab in TabTypes) {
            BuildingTab tabClone = Instantiate(tab) as BuildingTab;
            tabClone.enabled = false;
            tabClone.transform.parent = transform;
            Tabs.Add(tabClone);
        }
        // Start needs at least one entry in TabTypes, since index 0 is enabled right away.
        CurrentTabIndex = 0;
    }

    public void CloseUI()
    {
        if (OnDone != null) {
            OnDone();
        }
        Destroy(gameObject);
    }

    #region UI callbacks

    private void OnGUI()
    {
        GameUI.Setup();

        // Tabs
        float left = 6;
        // Tab buttons appear only when there are two or more tabs.
        if (Tabs.Count > 1) {
            float x = left;
            float y = GameUI.ButtonSpacing;
            foreach (BuildingTab tab in Tabs) {
                if (GameUI.Button(x, y, tab.TabButton, CurrentTab != tab)) {
                    CurrentTab = tab;
                    // Returning stops drawing for this frame right after a tab switch.
                    return;
                }
                y += GameUI.ButtonHeight + GameUI.ButtonSpacing;
            }
        }

        // OK button
        if (GameUI.Button(320 - GameUI.ButtonWidth - left, 240 - GameUI.ButtonHeight - left, GameUI.OkButton)) {
            // The OK button sits at the bottom-right of a 320x240 layout, inset by left on both
            // axes.
            CloseUI();
        }

        // User UI callback. Returns true if the UI needs to be torn down.
        if (OnGuiCallback != null && OnGuiCallback()) {
            // A true return from OnGuiCallback closes the window the same way the OK button does.
            CloseUI();
        }
    }

    #endregion
}

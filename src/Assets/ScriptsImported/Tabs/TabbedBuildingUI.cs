/*
 * Shows a building's screen as a set of tabs. Start clones every prefab in TabTypes, parents the
 * clones under this object and enables only the first. Each GUI pass turns off TownUI and draws a
 * column of tab buttons when there is more than one tab. It then draws a title bar with the
 * building name and world gold, and runs OnGuiCallback, closing the dialog when that returns true.
 * Upgrade notices go to every tab.
 */
using UnityEngine;
using System.Collections.Generic;

// Screen for local buildings.  Includes some tabs with switchable views
public class TabbedBuildingUI : BuildingDialogUI {

    public List<BuildingTab> TabTypes;
    public List<BuildingTab> Tabs { get; set; }

    private int m_currentTab = -1;

    // Index of current Tab
    public int CurrentTabIndex {
        get { return m_currentTab; }
        // The old tab is disabled before the new one is enabled, so at most one clone is active.
        // Tabs must already be filled and value must be a valid index.
        set {
            if ( m_currentTab != -1 ) {
                Tabs[m_currentTab].enabled = false;
            }
            m_currentTab = value; 
            Tabs[m_currentTab].enabled = true;
        }
    }

    // Current tab
    public BuildingTab CurrentTab {
        get {
            return m_currentTab == -1 ? null : Tabs[m_currentTab];
        }
        set {
            // value must be in Tabs, because IndexOf gives -1 for a tab that isn't there.
            CurrentTabIndex = Tabs.IndexOf( value );
            CurrentTab.TabSelected();
        }
    }

    // Instantiate copies of all available tabs
    private void Start() {
        Tabs = new List<BuildingTab>();
        foreach ( BuildingTab t in TabTypes ) {
            BuildingTab tb = Instantiate( t ) as BuildingTab;
            tb.enabled = false;
            tb.transform.parent = transform;
            Tabs.Add( tb );
        }
        // Selecting the first tab here does not call TabSelected, which only the CurrentTab setter
        // does.
        CurrentTabIndex = 0;
    }

    // Notify tabs building has been upgraded, so they can make adjustments
    public override void BuildingUpgraded() {
        foreach ( BuildingTab t in Tabs ) {
            t.BuildingUpgraded();
        }
    }

    // Draw tabs and current building dialog
    private void OnGUI() {
        TownUI.enabled = false;

        GameUI.Setup();

        // Draw the tabs 
        if ( Tabs.Count > 1 ) {
            float x = GameUI.ButtonSpacing;
            float y = GameUI.ButtonSpacing;
            foreach ( BuildingTab t in Tabs ) {
                // Tabs above the building's level are skipped and leave no gap in the column.
                if ( t.BuildingLevel > Building.Level ) continue;
                GameUI.ButtonOptions flags = GameUI.ButtonOptions.ForceBackground;
                if ( CurrentTab == t ) flags |= GameUI.ButtonOptions.Disabled;
                bool selectTab = GameUI.Button( x, y, t.TabButton, flags );
                if ( selectTab ) {
                    CurrentTab = t;
                    // Returning stops the rest of this frame's drawing right after the switch.
                    return;
                }
                y += GameUI.ButtonHeight + GameUI.ButtonSpacing;
            }
        }

        // Draw building name
        Rect titleRect = GameUI.CenterRect( 240, 16 );
        titleRect.y = 0;
        GUI.Box( titleRect, string.Empty );
        GameUI.Label( titleRect.x + GameUI.ButtonSpacing, titleRect.y + 2, Building.Type.Name );

        GameUI.ShowWorldGold( Game.World.Resources, titleRect.xMax - GameUI.ButtonSpacing, 1 );  

        // Draw current tab UI
        if ( OnGuiCallback != null && OnGuiCallback() ) {
            if ( null != OnDone ) OnDone();
            Destroy( gameObject );
        }
    }
}

/*
 * Base for a tab inside a tabbed window, reading all its context from the parent object: a
 * TabbedBuildingUI means a town building, a TabbedWorldUI a world object. Each property looks the
 * parent components up again on every access, so a tab always reflects its current parent.
 */
using System;
using System.Xml.Serialization;
using UnityEngine;

public class BuildingTab : MonoBehaviour
{
    public string TabTitle;
    public int BuildingLevel;
    public ButtonInfo TabButton;
    public Rect TabRegion = new Rect(40f, 16f, 240f, 240f);
    public Rect TitleRect = new Rect(40f, 0f, 240f, 16f);

	public virtual void BuildingUpgraded() { }
    public bool IsTown { get { return null != transform.parent.GetComponent<TabbedBuildingUI>(); } }
    public bool IsWorld { get { return null != transform.parent.GetComponent<TabbedWorldUI>(); } }
    public virtual void TabSelected() { }
    public string Title 
    {
        get
        {
            // Only an empty string triggers the fallback; a null TabTitle is returned as is, and
            // with neither parent UI the empty title comes back.
            if (TabTitle == string.Empty)
            {
                TabbedBuildingUI bui = transform.parent.GetComponent<TabbedBuildingUI>();
                if (null != bui)
                {
                    return bui.Building.Type.Name;
                }
                TabbedWorldUI wui = transform.parent.GetComponent<TabbedWorldUI>();
                if (null != wui)
                {
                    return wui.WorldObject.Name;
                }
            }
            return TabTitle;
        }
    }
    public TownUI TownUI
    {
        get
        {
            TabbedBuildingUI tabb = transform.parent.GetComponent<TabbedBuildingUI>();
            if (null != tabb)
            {
                return tabb.TownUI;
            }
            return null;
        }
    }
    public WorldObject WorldObject 
    {
        get
        {
            TabbedBuildingUI tabb = transform.parent.GetComponent<TabbedBuildingUI>();
            if (null != tabb)
            {
                // For a building tab the world object is the building's town.
                return tabb.Building.GetTown();
            }
            TabbedWorldUI wui = transform.parent.GetComponent<TabbedWorldUI>();
            if (null != wui)
            {
                return wui.WorldObject;
            }
            return null;
        }
    }
    public Town Town { get { return (WorldObject as Town); } }
    public void EnableUI(bool enable)
    {
        // Switches whichever parent UI exists; for a building window the dialog flag is switched
        // too.
        TabbedBuildingUI tabb = transform.parent.GetComponent<TabbedBuildingUI>();
        if (null != tabb)
        {
            tabb.dialogEnabled = enable;
            tabb.enabled = enable;
        }
        TabbedWorldUI wui = transform.parent.GetComponent<TabbedWorldUI>();
        if (null != wui)
        {
            wui.enabled = enable;
        }
    }

    public Party InteractingParty
    {
        get
        {
            TabbedWorldUI wui = transform.parent.GetComponent<TabbedWorldUI>();
            // Only world windows have an interacting party; building tabs get null.
            if (null != wui) return wui.InteractingParty;
            else return null;
        }
    }
}

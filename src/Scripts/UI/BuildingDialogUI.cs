/*
 * Base for building dialogs, holding the building, a GUI callback and the scene's TownUI found on
 * Awake.
 */
using System;
using UnityEngine;
using System.Xml.Serialization;

public class BuildingDialogUI : UIDialog 
{
    public Func<bool> OnGuiCallback;
    public Building Building;

    public TownUI TownUI { get; set; }

    void Awake()
    {
        TownUI = GameObject.Find("TownUI").GetComponent<TownUI>();
    }

    public virtual void BuildingUpgraded() { }
}

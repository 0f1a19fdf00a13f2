/*
 * Dialog that pages through the building types the current town may construct, showing the
 * selected type's name, description, first cost entry and the world's resources, and passes the
 * chosen type to OnConstruct. m_buildingType indexes BuildingType.GetTypes(); Start and the
 * prev/next buttons move that index with wraparound until IsConstructable accepts the type. Each
 * move rebuilds the construct button from the type's world icon.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class ConstructionUI : BuildingDialogUI
{
    public Action<BuildingType> OnConstruct;
    public int Lot;

    public Rect InfoRect;
    public Rect TextRect;
    public Rect ButtonRect;
    public AnimatedTextureAtlas WorldTiles;
    public Vector2 WorldResourcePosition;
    public Vector2 ResourcePosition;

    int m_buildingType;

    public ButtonInfo PrevBuildingButton;
    public ButtonInfo NextBuildingButton;
    public ButtonInfo ConstructButton;

    TextureAtlasEntry m_buildingEntry;

    public Town Town
    {
        get { return Building.GetTown(); }
    }

    BuildingType CurrentType
    {
        get { return BuildingType.GetTypes()[m_buildingType]; }
    }

    /// <summary>
    /// All four checks must pass: enough fame, a constructable type, not a unique type the town
    /// already has, and availability in this town.
    /// </summary>
    bool IsConstructable(BuildingType bt)
    {
        // Building must be constructable, not already exist, and be available to the town
        return (Game.FameLv >= bt.FameLevel) && bt.Constructable && !Town.UniqueAndExists(bt) && Town.IsAvailable(bt);
    }

    void SetConstructButton()
    {
        AnimatedTextureAtlas atlas = WorldTiles;

        TextureAnimationEntry anim = WorldTiles.FindAnimation(CurrentType.WorldIconName);

        // The first animation frame serves as the still icon, and its rect height also places the
        // construct button.
        m_buildingEntry = atlas.Entries[anim.Frames[0]];

        ConstructButton = GameUI.CreateButtonInfo(string.Empty, CurrentType.Name, atlas, anim.Frames[0], KeyCommand.None);
    }

    void Start()
    {
        m_buildingType = 0;

        // Starts at index 0 and steps forward to the first type that passes.
        while (!IsConstructable(CurrentType))
        {
            m_buildingType = (m_buildingType + 1) % BuildingType.GetTypes().Length;
        }

        SetConstructButton();
    }

    void OnGUI()
    {
        GameUI.Setup();

        GUI.Box(InfoRect, string.Empty);
        GameUI.Label(InfoRect.x + InfoRect.width * 0.5f, InfoRect.y + 4, CurrentType.Name, TextAlignment.Center);

        GUI.TextArea(TextRect, CurrentType.Description);

        GameUI.ShowWorldResources(Game.World.Resources, WorldResourcePosition.x, WorldResourcePosition.y);

        // Only the first entry of the type's Costs is shown.
        GameUI.ShowWorldResources(CurrentType.Costs[0], ResourcePosition.x, ResourcePosition.y);

        GUI.Box(ButtonRect, string.Empty);

        RectOffset border = GUI.skin.box.border;
        Rect inner = border.Remove(ButtonRect);

        if (GameUI.Button(inner.x + GameUI.ButtonSpacing, inner.y + (inner.height - GameUI.ButtonWidth) / 2, PrevBuildingButton))
        {
            do
            {
                // Adding the type count before the modulo wraps index 0 back to the last type.
                m_buildingType = (m_buildingType - 1 + BuildingType.GetTypes().Length) % BuildingType.GetTypes().Length;
            } while (!IsConstructable(CurrentType));

            SetConstructButton();
        }
        else if (GameUI.Button(inner.xMax - GameUI.ButtonWidth - GameUI.ButtonSpacing, inner.y + (inner.height - GameUI.ButtonWidth) / 2, NextBuildingButton))
        {
            do
            {
                m_buildingType = (m_buildingType + 1) % BuildingType.GetTypes().Length;
            } while (!IsConstructable(CurrentType));

            SetConstructButton();
        }
        else if (GameUI.Button(inner.x + (inner.width - GameUI.ButtonWidth) / 2, inner.yMax - m_buildingEntry.Rect.height, ConstructButton, Town.CanConstruct(CurrentType)))
        {
            OnConstruct(CurrentType);
            TutorialManager.SetState("BuildingConstructed", true);
            if (OnDone != null)
                OnDone();
            Destroy(gameObject);
        }
        // OK closes the dialog without constructing anything.
        if (GameUI.Button(320 - GameUI.ButtonWidth - GameUI.ButtonSpacing, 240 - GameUI.ButtonHeight - GameUI.ButtonSpacing, GameUI.OkButton))
        {
            if (OnDone != null)
                OnDone();
            Destroy(gameObject);
        }
    }
}
